/*
 * Drives a native data reader through its wrapper and keeps the entered object and component in
 * static fields, so successive reads move the native cursor only when the context changes.
 * SetCurrentObjectContext and SetCurrentObjectAndComponentContext set that context, leaving a
 * component before its object and an object before entering the next.
 * TryDisposeCurrentObjectAccess unwinds the context, and the GetAttribute overloads read one typed
 * value by name from whatever is entered. Separately, GetAttributesOfObject and two native
 * callbacks collect all attributes of an object into restore records, descending one level into
 * components.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    /// <summary>
    /// This class implements the expected behavior for any specific calls related to the data request flow: TorritroDataReader_* methods that return a collection of objects 
    /// </summary>
    internal static partial class TorritroDataReader_GetObjects
    {
        private static readonly string LOG_PREFIX = "[TorritroDataReader]";

        /// <summary>
        /// Set by the static constructor and replaceable through InjectImplementation; every native
        /// call in this class goes through it.
        /// </summary>
        private static ITorritroDataReaderWrapper m_torritroDataReaderWrapper;
        private static TorritroHDataReader m_dataReaderHandle;

        /// <summary>
        /// Zero means no object is entered. Leaving code calls LeaveObject only for a non-zero id.
        /// </summary>
        private static uint m_currentObjectId = 0;
        internal static uint CurrentObjectId { get { return m_currentObjectId; } }
        /// <summary>
        /// Null or empty means no component is entered inside the current object.
        /// </summary>
        private static string m_currentComponent;
        internal static string CurrentComponent { get { return m_currentComponent; } }

        /// <summary>
        /// These hold the record being filled while a native visit runs, because the callbacks
        /// receive only the attribute data and must find their target here.
        /// </summary>
        private static TorritroStateObjectRestore m_currentTorritroStateObjectRestore;
        private static TorritroStateComponentRestore m_currentTorritroStateComponentRestore;

        /// <summary>
        /// Runs on first use of the class and fetches the wrapper from the core interface, so reads
        /// go to that implementation unless InjectImplementation is called later.
        /// </summary>
        static TorritroDataReader_GetObjects()
        {
            var torritroCoreInterface = TorritroUnityHelpers.TryGetTorritroCoreInterface();
            var torritroDataReaderWrapper = torritroCoreInterface.GetTorritroDataReaderWrapper();
            InjectImplementation(torritroDataReaderWrapper);
        }

        internal static void InjectImplementation(ITorritroDataReaderWrapper torritroDataReaderWrapper)
        {
            m_torritroDataReaderWrapper = torritroDataReaderWrapper;
            // Only the object id is reset; m_currentComponent keeps its value.
            m_currentObjectId = 0;
        }

        /// <summary>
        /// Enters the object, visits its attributes through the callback, and leaves again. The
        /// native visit calls back synchronously into HandleInternalVisitAttributesObjectCallback,
        /// which reads m_currentTorritroStateObjectRestore.
        /// </summary>
        private static unsafe TorritroResult GetAttributesOfObject(uint objectId, uint* attributesCount,
            TorritroStateObjectRestore torritroStateObjectRestore)
        {
            TorritroLogManager.LogVeryVerbose(string.Format("GetAttributesOfObject {0}",objectId));
            // Enters the object directly on the wrapper without updating m_currentObjectId, so
            // this walk does not change the context tracked by SetCurrentObjectContext.
            m_torritroDataReaderWrapper.EnterObject(objectId);
            TorritroDataReaderVisitAttributesParams torritroDataReaderVisitAttributesParams = TorritroDataReaderVisitAttributesParams.Default;
            // Clearing first means a record that is visited twice holds only the attributes from
            // the latest visit.
            torritroStateObjectRestore.ClearAttributes();
            m_currentTorritroStateObjectRestore = torritroStateObjectRestore;
            TorritroResult result = m_torritroDataReaderWrapper.GetAttributesOfCurrentObject(
                ref torritroDataReaderVisitAttributesParams, attributesCount, IntPtr.Zero,
                HandleInternalVisitAttributesObjectCallback);
            // The object is left even when the visit failed, so enter and leave stay paired.
            m_torritroDataReaderWrapper.LeaveObject();

            return result;
        }

        [AOT.MonoPInvokeCallback(typeof(TorritroDataReaderVisitAttributesCallback))]
        private static unsafe TorritroDataWriter_InternalDefs.TorritroBool HandleInternalVisitAttributesObjectCallback(
            ref TorritroDataReaderVisitAttributesCallbackParams nativeOutParams)
        {
            TorritroLogManager.LogVeryVerbose("HandleInternalVisitAttributesObjectCallback");
            nativeOutParams.ConvertToManaged(out TorritroDataReaderVisitAttributesCallbackData visitAttributesCallbackData);
            TorritroStateObjectRestore torritroCurrentStateObjectRestore = m_currentTorritroStateObjectRestore;

            string attributeName = visitAttributesCallbackData.name;
            // A component is not a value. The callback enters it, adds a component record to the
            // object, runs a nested visit whose callback fills that record, and then leaves the
            // component.
            if (visitAttributesCallbackData.type == TorritroDataType.Component)
            {
                // GetComponent
                m_torritroDataReaderWrapper.EnterComponent(attributeName);
                torritroCurrentStateObjectRestore.AddComponent(attributeName, out TorritroStateComponentRestore torritroStateComponentRestore);
                // This must be set before the nested visit, because
                // HandleInternalVisitAttributesComponentCallback reads it.
                m_currentTorritroStateComponentRestore = torritroStateComponentRestore;
                TorritroDataReaderVisitAttributesParams torritroDataReaderVisitAttributesParams = TorritroDataReaderVisitAttributesParams.Default;
                uint attributesCount;
                // The nested count and result are not checked; the component is left either way.
                m_torritroDataReaderWrapper.GetAttributesOfCurrentObject(ref torritroDataReaderVisitAttributesParams, &attributesCount, IntPtr.Zero, HandleInternalVisitAttributesComponentCallback);
                m_torritroDataReaderWrapper.LeaveComponent();
            }
            else
            {
                ReadAndAddAttributeToCollection(attributeName, visitAttributesCallbackData.type, torritroCurrentStateObjectRestore);
            }

            // Returns true for every attribute, including components whose nested visit failed.
            return true;
        }

        [AOT.MonoPInvokeCallback(typeof(TorritroDataReaderVisitAttributesCallback))]
        private static TorritroDataWriter_InternalDefs.TorritroBool HandleInternalVisitAttributesComponentCallback(
            ref TorritroDataReaderVisitAttributesCallbackParams nativeOutParams)
        {
            TorritroLogManager.LogVeryVerbose("HandleInternalVisitAttributesComponentCallback");
            nativeOutParams.ConvertToManaged(out TorritroDataReaderVisitAttributesCallbackData visitAttributesCallbackData);
            TorritroStateComponentRestore torritroCurrentStateComponentRestore = m_currentTorritroStateComponentRestore;

            // A component inside a component only triggers a warning; its attributes are not read.
            if (visitAttributesCallbackData.type == TorritroDataType.Component)
            {
                //Nested Components, if ever happens
                TorritroLogManager.LogWarning(LOG_PREFIX + " Nested components not yet supported in wrapper (components within components).");
            }
            else
            {
                ReadAndAddAttributeToCollection(visitAttributesCallbackData.name, visitAttributesCallbackData.type, torritroCurrentStateComponentRestore);
            }

            return true;
        }

        private static void ReadAndAddAttributeToCollection(string attributeName, TorritroDataType dataType, TorritroAttributesCollection attributesCollection)
        {
            TorritroLogManager.LogVeryVerbose(LOG_PREFIX + " adding attribute: " + attributeName);

            // Only the types listed here are read. Any other TorritroDataType is silently skipped.
            // A failed read still adds the default value: 0, false, Vector3.zero,
            // Quaternion.identity, or whatever the wrapper leaves for a string.
            switch (dataType)
            {
                case TorritroDataType.Int32:
                    {
                        GetAttribute(attributeName, out int val);
                        attributesCollection.AddAttribute(attributeName, val);
                    }
                    break;
                case TorritroDataType.Float:
                    {
                        GetAttribute(attributeName, out float val);
                        attributesCollection.AddAttribute(attributeName, val);
                    }
                    break;
                case TorritroDataType.Double:
                    {
                        GetAttribute(attributeName, out double val);
                        attributesCollection.AddAttribute(attributeName, val);
                    }
                    break;
                case TorritroDataType.Bool:
                    {
                        GetAttribute(attributeName, out bool val);
                        attributesCollection.AddAttribute(attributeName, val);
                    }
                    break;
                case TorritroDataType.Vec3Float:
                    {
                        GetAttribute(attributeName, out Vector3 val);
                        attributesCollection.AddAttribute(attributeName, val);
                    }
                    break;
                case TorritroDataType.Vec4Float:
                    {
                        // A Vec4Float attribute is always stored as a Quaternion.
                        GetAttribute(attributeName, out Quaternion val);
                        attributesCollection.AddAttribute(attributeName, val);
                    }
                    break;
                case TorritroDataType.String:
                    {
                        GetAttribute(attributeName, out string val);
                        attributesCollection.AddAttribute(attributeName, val);
                    }
                    break;
            }
        }

        internal static bool SetCurrentObjectContext(uint objectId)
        {
            // Same object: nothing is re-entered. A component that is still entered is left, so the
            // object's own attributes are read.
            if (m_currentObjectId == objectId)
            {
                return LeaveCurrentComponent();
            }
            else
            {
                return SetObjectContext(objectId);
            }
        }

        /// <summary>
        /// Example: with object 5 and component "A" entered, asking for (5, "A") returns true with
        /// no native call. (5, "B") leaves A and enters B. (7, "A") leaves A, leaves 5, enters 7,
        /// then enters A.
        /// </summary>
        internal static bool SetCurrentObjectAndComponentContext(uint objectId, string componentName)
        {
            if (m_currentObjectId == objectId)
            {
                // String.Compare treats two nulls as equal, so a null name while no component is
                // entered also returns true without a native call.
                if (String.Compare(componentName, m_currentComponent) == 0)
                {
                    return true;
                }
                else
                {
                    return SetComponentContext(componentName);
                }
            }

            // SetObjectContext leaves any component of the previous object before the switch, so
            // SetComponentContext only enters the new one.
            return SetObjectContext(objectId) && SetComponentContext(componentName);
        }

        private static bool SetObjectContext(uint objectId)
        {
            // The component is left first, so the object is never left while a component inside it
            // is still entered.
            if (!LeaveCurrentComponent())
            {
                return false;
            }

            // The previous object is left only when one is entered. A failed leave returns here
            // with the old id still stored.
            if (m_currentObjectId > 0 && m_torritroDataReaderWrapper.LeaveObject() == false)
            {
                TorritroLogManager.LogError(string.Format("{0} Failed to leave objectId {1}!", LOG_PREFIX, objectId));
                return false;
            }

            if (m_torritroDataReaderWrapper.EnterObject(objectId) == false)
            {
                TorritroLogManager.LogError(string.Format("{0} Failed to enter objectId {1}!", LOG_PREFIX, objectId));
                return false;
            }

            // The id is stored only after EnterObject succeeds.
            m_currentObjectId = objectId;

            return true;
        }

        /// <summary>
        /// Leaves the entered component, if any, so the entered object itself is the context.
        /// </summary>
        private static bool LeaveCurrentComponent()
        {
            // The native leave runs only when an object is entered and a component name is
            // recorded.
            if (m_currentObjectId > 0 && !string.IsNullOrEmpty(m_currentComponent))
            {
                if (m_torritroDataReaderWrapper.LeaveComponent() == false)
                {
                    TorritroLogManager.LogError(LOG_PREFIX + " Failed to leave component " + m_currentComponent + "!");
                    return false;
                }
            }
            // This is reached whenever the method succeeds, even when no component was entered. On
            // a failed leave the method returns before this line, so the name stays.
            m_currentComponent = null;
            return true;
        }

        private static bool SetComponentContext(string componentName)
        {
            if (!LeaveCurrentComponent())
            {
                return false;
            }

            if (m_torritroDataReaderWrapper.EnterComponent(componentName) == false)
            {
                TorritroLogManager.LogError(LOG_PREFIX + " Failed to enter component " + componentName + "!");
                return false;
            }

            // The name is recorded only after the enter succeeds. Because LeaveCurrentComponent
            // already cleared it, a failed enter leaves the object itself as the context.
            m_currentComponent = componentName;
            return true;
        }

        internal static bool TryDisposeCurrentObjectAccess()
        {
            bool success = true;
            bool objectLeaveSuccess = true;

            // The component is left before the object, in the same order as SetObjectContext.
            if (!string.IsNullOrWhiteSpace(m_currentComponent)) { success = m_torritroDataReaderWrapper.LeaveComponent(); }
            if (m_currentObjectId > 0 ) { objectLeaveSuccess = m_torritroDataReaderWrapper.LeaveObject(); }

            // The fields are reset even when a leave failed, so later calls will not try to leave
            // again; the return value is the only sign of failure.
            m_currentComponent = null;
            m_currentObjectId = 0;

            return success && objectLeaveSuccess;
        }

        internal static void SetDataReaderHandle(TorritroHDataReader dataReaderHandle)
        {
            // The handle is stored for GetInfo even when SetCurrent fails; the failure is only
            // logged.
            m_dataReaderHandle = dataReaderHandle;

            if (m_torritroDataReaderWrapper.SetCurrent(dataReaderHandle) != TorritroResult.Success)
            {
                TorritroLogManager.LogError("Failed to set current data reader!");
            }
        }

        #region API methods

        public static bool GetAttribute(string name, out int value)
        {
            // Each read passes only the name to the wrapper, so the object or component it reads
            // from depends on the context set beforehand.
            return m_torritroDataReaderWrapper.GetInt(name, out value);
        }

        public static bool GetAttribute(string name, out float value)
        {
            return m_torritroDataReaderWrapper.GetFloat(name, out value);
        }

        public static bool GetAttribute(string name, out double value)
        {
            return m_torritroDataReaderWrapper.GetDouble(name, out value);
        }

        public static bool GetAttribute(string name, out bool value)
        {
            // The native TorritroBool is converted to a managed bool here.
            bool success = m_torritroDataReaderWrapper.GetBool(name, out TorritroDataWriter_InternalDefs.TorritroBool boolValue);
            value = boolValue;
            return success;
        }

        public static bool GetAttribute(string name, out Vector3 value)
        {
            // On success the returned array must hold at least three floats; on failure the array
            // is ignored and the result is Vector3.zero.
            bool success = m_torritroDataReaderWrapper.GetVector3(name, out float[] vector3FloatValues);

            if (success)
            {
                value = new Vector3()
                {
                    x = vector3FloatValues[0],
                    y = vector3FloatValues[1],
                    z = vector3FloatValues[2]
                };
            }
            else
            {
                value = Vector3.zero;
            }

            return success;
        }

        public static bool GetAttribute(string name, out Quaternion value)
        {
            // Indexes 0 to 3 map to x, y, z and w. A failed read gives identity rather than an
            // all-zero quaternion.
            bool success = m_torritroDataReaderWrapper.GetQuaternion(name, out float[] quaternionFloatValues);

            if (success)
            {
                value = new Quaternion()
                {
                    x = quaternionFloatValues[0],
                    y = quaternionFloatValues[1],
                    z = quaternionFloatValues[2],
                    w = quaternionFloatValues[3]
                };
            }
            else
            {
                value = Quaternion.identity;
            }

            return success;
        }

        public static unsafe bool GetAttribute(string name, out string value)
        {
            // Null is the result both when the size query fails and when the string read fails.
            value = null;
            // The size includes the terminating zero, so the buffer takes the whole native string.
            if (!m_torritroDataReaderWrapper.GetSize(name, out uint size))
            {
                return false;
            }

            // One byte more than the reported size is allocated; for example, a size of 6 gives a
            // 7-byte buffer.
            byte[] buffer = new byte[size + 1];
            // The array is pinned so the native code can write through bufferPtr while the garbage
            // collector cannot move it.
            fixed (byte* bufferPtr = buffer)
            {
                if (!m_torritroDataReaderWrapper.GetString(name, bufferPtr))
                {
                    return false;
                }
                // PtrToStringAnsi stops at the first zero byte, so only the text up to the
                // terminator becomes the string.
                value = Marshal.PtrToStringAnsi((IntPtr)bufferPtr);
            }
            return true;
        }

        #endregion API methods

        #region Handle internal calls

        public static TorritroResult GetInfo(ref TorritroDataReaderGetInfoParams torritroDataReaderGetInfoParams, out TorritroDataReaderInfo torritroDataReaderInfo)
        {
            IntPtr infoIntPtr = IntPtr.Zero;
            // The native call fills infoIntPtr. Its result is returned unchanged, whether or not
            // info came back.
            TorritroResult functionResult = m_torritroDataReaderWrapper.GetInfo(m_dataReaderHandle, ref torritroDataReaderGetInfoParams, ref infoIntPtr);

            // A zero pointer counts as no info: it is logged as an error and the out value is the
            // default struct.
            if (infoIntPtr != IntPtr.Zero)
            {
                TorritroDataReaderInfoNative torritroDataReaderInfoNative = Marshal.PtrToStructure<TorritroDataReaderInfoNative>(infoIntPtr);
                // Both strings are copied into managed strings before ReleaseInfo hands the block
                // back, so nothing kept afterward points into it.
                string torritroIdStr = Marshal.PtrToStringAnsi(torritroDataReaderInfoNative.torritroId);
                string playerIdStr = Marshal.PtrToStringAnsi(torritroDataReaderInfoNative.playerId);
                torritroDataReaderInfo = new TorritroDataReaderInfo() { apiVersion = torritroDataReaderInfoNative.apiVersion, torritroId = torritroIdStr, playerId = playerIdStr };
                m_torritroDataReaderWrapper.ReleaseInfo(ref infoIntPtr);
            }
            else
            {
                torritroDataReaderInfo = default;
                TorritroLogManager.LogError(LOG_PREFIX + " Failed to get reader info!");
            }

            return functionResult;
        }

        public static bool IsAttributeExists(string name, TorritroDataType expectedDataType)
        {
            // Returns false both when the name is missing and when it exists with another type;
            // either case is logged at Info level.
            if (m_torritroDataReaderWrapper.IsAttributeExists(name, out TorritroDataType typeOfAttribute) && expectedDataType == typeOfAttribute)
            { 
                return true;
            }

            TorritroLogManager.LogInfo($"{LOG_PREFIX} Attribute {name} of type {expectedDataType} was not found in this context!");

            return false;
        }

        public static bool IsAttributeExists(string name, out TorritroDataType typeOfAttribute)
        {
            // Unlike the overload above, a miss is logged as an error, and the found type is
            // passed out for the caller to check.
            if (m_torritroDataReaderWrapper.IsAttributeExists(name, out typeOfAttribute))
            {
                return true;
            }

            TorritroLogManager.LogError(LOG_PREFIX + " Attribute " + name + " was not found in this context!");

            return false;
        }

        #endregion Handle internal calls
    }
}
