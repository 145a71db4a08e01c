using System;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    /// <summary>
    /// Thin pass-through from the SDK's data-reader interface to the native library, like the
    /// data-writer wrapper. The Enter/Leave/Get calls act on the reader made current by SetCurrent.
    /// </summary>
    internal class TorritroDataReaderWrapper : ITorritroDataReaderWrapper
    {
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataReader_GetObjectsInfo(TorritroHDataReader dataReaderHandle,
            ref TorritroDataReaderGetObjectsInfoParams dataReaderGetObjectsInfoParams, out IntPtr torritroObjectsInfo);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void torritro_DataReader_ObjectsInfoRelease(ref TorritroObjectsInfo info);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataReader_SetCurrent(TorritroHDataReader dataReaderHandle);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_EnterObject(uint objectId);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_LeaveObject();
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_EnterComponent(string name);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_LeaveComponent();
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataReader_Release(TorritroHDataReader dataReaderHandle);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataReader_GetInfo(TorritroHDataReader dataReaderHandle,
            ref TorritroDataReaderGetInfoParams getInfoParams, ref IntPtr dataReaderInfo);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void torritro_DataReader_ReleaseInfo(ref IntPtr info);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetInt32(string name, out int value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetFloat(string name, out float value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetDouble(string name, out double value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetBool(string name,
            out TorritroDataWriter_InternalDefs.TorritroBool value);
        /// <summary>
        /// Copies the string and its terminating zero into the caller's buffer; GetSize gives the
        /// size to allocate.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern unsafe TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetString(string name, byte* value);
        /// <summary>
        /// The vector getters fill the caller's array, which must hold three or four floats.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetVec3Float(string name, [Out] float[] value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetVec4Float(string name, [Out] float[] value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_GetSize(string name, out uint size);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataReader_IsAttributeExists(string name,
            out TorritroDataType typeOfAttribute);
        /// <summary>
        /// Visits the attributes of the entered object, or of the entered component, calling back
        /// during the call; the delegate need only live until it returns.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe TorritroResult torritro_DataReader_VisitAttributes(ref TorritroDataReaderVisitAttributesParams attributesParams,
            uint* outCount, IntPtr clientData, TorritroDataReaderVisitAttributesCallback callback);

        public TorritroResult GetObjectsInfo(TorritroHDataReader dataReaderHandle,
            ref TorritroDataReaderGetObjectsInfoParams dataReaderGetObjectsInfoParams, out IntPtr torritroObjectsInfo)
            => torritro_DataReader_GetObjectsInfo(dataReaderHandle, ref dataReaderGetObjectsInfoParams, out torritroObjectsInfo);

        public void ObjectsInfoRelease(ref TorritroObjectsInfo info) => torritro_DataReader_ObjectsInfoRelease(ref info);

        public TorritroResult SetCurrent(TorritroHDataReader dataReaderHandle) => torritro_DataReader_SetCurrent(dataReaderHandle);

        public TorritroDataWriter_InternalDefs.TorritroBool EnterObject(uint objectId) => torritro_DataReader_EnterObject(objectId);

        public TorritroDataWriter_InternalDefs.TorritroBool LeaveObject() => torritro_DataReader_LeaveObject();

        public TorritroDataWriter_InternalDefs.TorritroBool EnterComponent(string name) => torritro_DataReader_EnterComponent(name);

        public TorritroDataWriter_InternalDefs.TorritroBool LeaveComponent() => torritro_DataReader_LeaveComponent();

        public TorritroResult DataReaderRelease(TorritroHDataReader dataReaderHandle) => torritro_DataReader_Release(dataReaderHandle);

        public TorritroResult GetInfo(TorritroHDataReader dataReaderHandle, ref TorritroDataReaderGetInfoParams dataReaderVisitCallback,
            ref IntPtr dataReaderInfo)
            => torritro_DataReader_GetInfo(dataReaderHandle, ref dataReaderVisitCallback, ref dataReaderInfo);

        public void ReleaseInfo(ref IntPtr info) => torritro_DataReader_ReleaseInfo(ref info);

        public TorritroDataWriter_InternalDefs.TorritroBool GetInt(string name, out int value) => torritro_DataReader_GetInt32(name, out value);

        public TorritroDataWriter_InternalDefs.TorritroBool GetFloat(string name, out float value) => torritro_DataReader_GetFloat(name, out value);

        public TorritroDataWriter_InternalDefs.TorritroBool GetDouble(string name, out double value) => torritro_DataReader_GetDouble(name, out value);

        public TorritroDataWriter_InternalDefs.TorritroBool GetBool(string name, out TorritroDataWriter_InternalDefs.TorritroBool value)
            => torritro_DataReader_GetBool(name, out value);

        public unsafe TorritroDataWriter_InternalDefs.TorritroBool GetString(string name, byte* value) => torritro_DataReader_GetString(name, value);

        public TorritroDataWriter_InternalDefs.TorritroBool GetVector3(string name, out float[] value)
        {
            value = new float[3];
            return torritro_DataReader_GetVec3Float(name, value);
        }

        public TorritroDataWriter_InternalDefs.TorritroBool GetQuaternion(string name, out float[] value)
        {
            value = new float[4];
            return torritro_DataReader_GetVec4Float(name, value);
        }

        public TorritroDataWriter_InternalDefs.TorritroBool GetSize(string name, out uint size) => torritro_DataReader_GetSize(name, out size);

        public TorritroDataWriter_InternalDefs.TorritroBool IsAttributeExists(string name, out TorritroDataType typeOfAttribute)
            => torritro_DataReader_IsAttributeExists(name, out typeOfAttribute);

        public unsafe TorritroResult GetAttributesOfCurrentObject(ref TorritroDataReaderVisitAttributesParams attributesParams, uint* outCount,
            IntPtr clientData, TorritroDataReaderVisitAttributesCallback callback)
            => torritro_DataReader_VisitAttributes(ref attributesParams, outCount, clientData, callback);
    }
}
