using System;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    /// <summary>
    /// Opaque native data reader handle. Equality compares only the wrapped pointer, and a zero
    /// pointer means no reader has been assigned.
    /// </summary>
    internal struct TorritroHDataReader
    {
        private IntPtr m_Handle;

        public TorritroHDataReader(IntPtr handle)
        {
            m_Handle = handle;
        }

        public static bool operator ==(TorritroHDataReader value1, TorritroHDataReader value2)
        {
            return value1.m_Handle == value2.m_Handle;
        }
        public static bool operator !=(TorritroHDataReader value1, TorritroHDataReader value2)
        {
            return value1.m_Handle != value2.m_Handle;
        }

        /// <summary>
        /// Wraps IntPtr.Zero, so comparing a handle against this value tells whether it has ever
        /// been set.
        /// </summary>
        public static readonly TorritroHDataReader Uninitialized = new TorritroHDataReader(IntPtr.Zero);
    }

    internal static class TorritroDataReader_InternalDefs
    {
        public static int TORRITRO_DATAREADER_GETOBJECTSINFO_API_LATEST = 1;
        public static int TORRITRO_DATAREADER_VISITATTRIBUTES_API_LATEST = 1;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroDataReaderGetObjectsInfoParams
    {
        public int apiVersion;

        /// <summary>
        /// This uses the objects-info version constant, so the version sent is always 1 until that
        /// constant changes.
        /// </summary>
        public static TorritroDataReaderGetObjectsInfoParams Default = new TorritroDataReaderGetObjectsInfoParams
        {
            apiVersion = TorritroDataReader_InternalDefs.TORRITRO_DATAREADER_GETOBJECTSINFO_API_LATEST,
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroDataReaderGetInfoParams
    {
        public int apiVersion;
        /// <summary>
        /// This also takes the objects-info version constant, not a constant of its own.
        /// </summary>
        public static TorritroDataReaderGetInfoParams Default = new TorritroDataReaderGetInfoParams
        {
            apiVersion = TorritroDataReader_InternalDefs.TORRITRO_DATAREADER_GETOBJECTSINFO_API_LATEST,
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroObjectsInfo
    {
        public int apiVersion;
        // Pointer to array of TorritroObjectInfo
        public IntPtr objects;
        public uint objectCount;
        /// <summary>
        /// We will create a new array of TorritroStateObject. That way,
        /// TorritroStateObject can hold a reference to the current
        /// TorritroStateObject objects pool and do all the object
        /// management in managed C#.
        /// </summary>
        /// <param name="objectsRecords"></param>
        public unsafe void ConvertToManaged(out TorritroStateObjectRestore[] objectsRecords)
        {
            // A count of zero gives an empty array and the loop reads no memory.
            objectsRecords = new TorritroStateObjectRestore[objectCount];
            var objectIdPtr = objects;
            // The native side owns the contiguous TorritroObjectInfo array. Each record is copied
            // out before moving on, so the returned array holds no native pointers.
            for (var i = 0; i < objectCount; ++i)
            {
                var nativeRecord = Marshal.PtrToStructure<TorritroObjectInfo>(objectIdPtr);
                var record = new TorritroStateObjectRestore(nativeRecord.objectId, nativeRecord.objectType);
                objectsRecords[i] = record;

                // The stride is the marshalled size of TorritroObjectInfo. With Pack = 1 this must
                // equal the native element size, or every record after the first is read from the
                // wrong offset.
                objectIdPtr = IntPtr.Add(objectIdPtr, Marshal.SizeOf(typeof(TorritroObjectInfo)));
            }
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroDataReaderVisitAttributesParams
    {
        public int apiVersion;
        public static readonly TorritroDataReaderVisitAttributesParams Default = new TorritroDataReaderVisitAttributesParams
        {
            apiVersion = TorritroDataReader_InternalDefs.TORRITRO_DATAREADER_VISITATTRIBUTES_API_LATEST,
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroDataReaderVisitAttributesCallbackParams
    {
        public IntPtr clientData;
        public IntPtr name;
        public TorritroDataType type;
        /// <summary>
        /// The name becomes a managed string copy, so the result stays valid after the native
        /// buffer goes away.
        /// </summary>
        internal void ConvertToManaged(out TorritroDataReaderVisitAttributesCallbackData managedData)
        {
            managedData.clientData = clientData;
            unsafe
            {
                managedData.name = Marshal.PtrToStringAnsi(name);
            }
            managedData.type = type;
        }
    }
} // namespace DrareRix.Internal
