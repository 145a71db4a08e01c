#define NOT_MANUAL_VALIDATION

namespace DrareRix.Internal
{
    using System;

    /// <summary>
    /// count gives the number of elements that entries points to; both may be left unset together.
    /// </summary>
    internal struct TorritroDataWriterSetValuesParams
    {
        public int apiVersion;              // INPUT: API version for which this structure is written

        public IntPtr entries;              // INPUT/OPTIONAL: A pointer to the array of entries to send
        public int count;                   // INPUT/OPTIONAL: The number of entries to send

    }
}
