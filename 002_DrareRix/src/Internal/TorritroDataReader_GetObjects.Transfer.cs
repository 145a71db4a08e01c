/*
 * Reads every object of a data reader into TorritroStateObjectRestore records. GetStateObjects
 * asks the wrapper for the objects info and converts the native TorritroObjectsInfo block into
 * managed records. It then visits each object's attributes through GetAttributesOfObject in the
 * partial class. A failing GetObjectsInfo raises an exception instead of returning the result, so
 * any returned value is Success.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal struct TorritroDataReaderVisitAttributesCallbackData
    {
        public IntPtr clientData;
        public string name;
        public TorritroDataType type;

        /// <summary>
        /// RetrieveGenericFromIntPtr frees the GCHandle behind clientData after reading it, so this
        /// can be called once per stored pointer; a zero pointer throws.
        /// </summary>
        public T GetClientData<T>() { return TorritroInternalHelpers.RetrieveGenericFromIntPtr<T>(clientData); }
    }

    internal static partial class TorritroDataReader_GetObjects
    {
        internal static TorritroResult GetStateObjects(TorritroHDataReader dataReaderHandle, out TorritroStateObjectRestore[] torritroStateObjectRecords)
        {
            TorritroDataReaderGetObjectsInfoParams torritroDataReaderGetObjectsInfoParams = TorritroDataReaderGetObjectsInfoParams.Default;
            TorritroResult torritroResult = m_torritroDataReaderWrapper.GetObjectsInfo(dataReaderHandle, ref torritroDataReaderGetObjectsInfoParams, out IntPtr torritroObjectInfosPtr);
            if (torritroResult == TorritroResult.Success)
            {
                Marshal.PtrToStructure<TorritroObjectsInfo>(torritroObjectInfosPtr).ConvertToManaged(out torritroStateObjectRecords);

                GetObjectsAttributes(torritroStateObjectRecords);

                return torritroResult;
            }
            else
            {
                throw new Exception("Failed to get state objects");
            }
        }


        private unsafe static void GetObjectsAttributes(TorritroStateObjectRestore[] torritroStateObjectRecords)
        {
            int objectCount = torritroStateObjectRecords.Length;

            uint totalAttributesCount = 0;
            for (int objectIndex = 0; objectIndex < objectCount; objectIndex++)
            {
                uint objectId = torritroStateObjectRecords[objectIndex].ObjectId;
                uint attributeCount = 0;
                // An object whose visit fails is skipped, and the loop goes on with the next one.
                if (GetAttributesOfObject(objectId, &attributeCount, torritroStateObjectRecords[objectIndex]) == TorritroResult.Success)
                {
                    totalAttributesCount += attributeCount;
                }
            }
        }
    }
}
