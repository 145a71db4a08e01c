#define NOT_MANUAL_VALIDATION

using System;
using System.Runtime.InteropServices;
using AOT;

namespace DrareRix.Internal
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate TorritroDataWriter_InternalDefs.TorritroBool TorritroDataReaderVisitAttributesCallback(
    ref TorritroDataReaderVisitAttributesCallbackParams torritroDataReaderVisitAttributesCallbackParams);

    /// <summary>
    /// Native layout with string pointers; TorritroDataReaderInfo carries the same fields as managed
    /// strings.
    /// </summary>
    internal struct TorritroDataReaderInfoNative
    {
        public int apiVersion;          // STRUCTURE VERSION (input): the API version for which this structure was written

        // Torritro Information
        public IntPtr torritroId;
        public IntPtr playerId;
    }

    internal struct TorritroDataReaderInfo
    {
        public int apiVersion;          // STRUCTURE VERSION (input): the API version for which this structure was written

        // Torritro Information
        public string torritroId;
        public string playerId;
    }

    internal struct TorritroObjectInfo
    {
        public int apiVersion;          // STRUCTURE VERSION (input): the API version for which this structure was written

        // Object Information
        public uint objectId;
        public string objectType;
    }
}
