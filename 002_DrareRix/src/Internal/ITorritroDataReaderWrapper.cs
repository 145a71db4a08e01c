/*
 * Declares the managed face of a native data reader. Calls that take a TorritroHDataReader act on
 * that reader directly. The rest take only an object id or a name, so they read from state chosen
 * by earlier calls: SetCurrent picks the reader, and EnterObject and EnterComponent narrow it to
 * an object and a component.
 */
using System;
using UnityEngine;

namespace DrareRix.Internal
{
    internal interface ITorritroDataReaderWrapper
    {
        TorritroResult GetObjectsInfo(TorritroHDataReader dataReaderHandle, ref TorritroDataReaderGetObjectsInfoParams dataReaderGetObjectsInfoParams, out IntPtr torritroObjectsInfo);
        void ObjectsInfoRelease(ref TorritroObjectsInfo info);
        TorritroResult SetCurrent(TorritroHDataReader dataReaderHandle);
        TorritroDataWriter_InternalDefs.TorritroBool EnterObject(uint objectId);
        TorritroDataWriter_InternalDefs.TorritroBool LeaveObject();
        TorritroDataWriter_InternalDefs.TorritroBool EnterComponent(string name);
        TorritroDataWriter_InternalDefs.TorritroBool LeaveComponent();
        TorritroResult DataReaderRelease(TorritroHDataReader dataReaderHandle);
        TorritroResult GetInfo(TorritroHDataReader dataReaderHandle, ref TorritroDataReaderGetInfoParams dataReaderVisitCallback,
        ref IntPtr dataReaderInfo);
        void ReleaseInfo(ref IntPtr info);
        TorritroDataWriter_InternalDefs.TorritroBool GetInt(string name, out int value);
        TorritroDataWriter_InternalDefs.TorritroBool GetFloat(string name, out float value);
        TorritroDataWriter_InternalDefs.TorritroBool GetDouble(string name, out double value);
        TorritroDataWriter_InternalDefs.TorritroBool GetBool(string name, out TorritroDataWriter_InternalDefs.TorritroBool value);

        /// <summary>
        /// No buffer length is passed, so the caller must supply memory large enough for whatever
        /// is written; GetSize is how a size is queried by attribute name.
        /// </summary>
        unsafe TorritroDataWriter_InternalDefs.TorritroBool GetString(string name, byte* value);
        TorritroDataWriter_InternalDefs.TorritroBool GetVector3(string name, out float[] value);
        TorritroDataWriter_InternalDefs.TorritroBool GetQuaternion(string name, out float[] value);
        TorritroDataWriter_InternalDefs.TorritroBool GetSize(string name, out uint size);
        /// <summary>
        /// Reports through out whether the attribute exists and its TorritroDataType, so a caller
        /// can choose the matching typed getter.
        /// </summary>
        TorritroDataWriter_InternalDefs.TorritroBool IsAttributeExists(string name, out TorritroDataType typeOfAttribute);
        unsafe TorritroResult GetAttributesOfCurrentObject(ref TorritroDataReaderVisitAttributesParams attributesParams, uint* outCount, IntPtr clientData,
        TorritroDataReaderVisitAttributesCallback callback);
    }
}
