/*
 * Forwards object lifecycle calls and attribute values from managed state objects to a native data
 * writer through an injected wrapper. The static constructor fetches the wrapper from the core
 * interface. SetDataWriterHandle has to run before the other calls, or they pass a zero handle.
 * Reporting walks one object: it enters the object, sends the object's own attribute set, enters
 * and sends each component, then leaves. Each attribute set is emptied once it is sent. The file
 * also defines the writer handle type, the versioned parameter structs handed to native code, and
 * small marshalling helpers.
 */
using System;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal static class TorritroDataWriter
    {
        private static readonly string LOG_PREFIX = "[TorritroDataWriter]";
        /// <summary>
        /// Every method goes through this wrapper, and InjectImplementation can replace it;
        /// whichever wrapper was injected last is used by all later calls.
        /// </summary>
        private static ITorritroDataWriterWrapper m_dataWriterWrapper;

        /// <summary>
        /// Until SetDataWriterHandle runs, this holds the struct's default value, a zero pointer,
        /// which equals TorritroHDataWriter.Uninitialized.
        /// </summary>
        private static TorritroHDataWriter m_dataWriterHandle;

        /// <summary>
        /// Runs once, before the first use of the class, so the wrapper is in place before any
        /// method reaches it.
        /// </summary>
        static TorritroDataWriter()
        {
            InjectImplementation(TorritroUnityHelpers.TryGetTorritroCoreInterface().GetTorritroDataWriterWrapper());
        }

        internal static void InjectImplementation(ITorritroDataWriterWrapper dataWriterWrapper)
        {
            m_dataWriterWrapper = dataWriterWrapper;
        }

        /// <summary>
        /// Asks the native writer to create an object of the given type, and the wrapper writes the
        /// new id into newObjectId. On Success the type and id are wrapped in a new
        /// TorritroStateObject. Otherwise the out value is null and the failing result is returned.
        /// </summary>
        public static TorritroResult CreateObject(string objectType, out TorritroStateObject torritroStateObject)
        {
            var param = new TorritroDataWriter_InternalDefs.TorritroDataWriterCreateObjectParams(objectType);
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling CreatedObject: {objectType}");

            // Starts at 0 and is only used when the result is Success.
            UInt32 newObjectId = 0;

            TorritroResult result = m_dataWriterWrapper.CreateObject(m_dataWriterHandle, ref param, ref newObjectId);

            TorritroLogManager.LogVerbose($"{LOG_PREFIX} CreatedObject result: {result} with objectId: {newObjectId}");

            torritroStateObject = null;
            if (result == TorritroResult.Success)
            {
                torritroStateObject = new TorritroStateObject(objectType, newObjectId);
            }
            else
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} Failed to create object {objectType}!");
            }

            return result;
        }

        /// <summary>
        /// Fetches an object by passing its id through the same CreateObject wrapper call. objectId
        /// is passed by reference, so the wrapper may change it, and the state object is built from
        /// the id as it stands after the call. On failure the out value is null.
        /// </summary>
        public static TorritroResult GetObject(string objectType, UInt32 objectId, out TorritroStateObject torritroStateObject)
        {
            var param = new TorritroDataWriter_InternalDefs.TorritroDataWriterCreateObjectParams(objectType);
            TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling GetObject: {objectType}, id: {objectId}");

            var result = m_dataWriterWrapper.CreateObject(m_dataWriterHandle, ref param, ref objectId);

            TorritroLogManager.LogVerbose($"{LOG_PREFIX} GetObject/CreateObject result: {result} with objectId: {objectId}");
            torritroStateObject = null;
            if (result == TorritroResult.Success)
            {
                torritroStateObject = new TorritroStateObject(objectType, objectId);
            }
            else
            {   
                TorritroLogManager.LogError($"Failed to create object {objectType}!");
            }
            
            return result;
        }

        public static TorritroResult RemoveObject(UInt32 objectId)
        {
            // Wraps the id in versioned destroy parameters; the wrapper's result is returned as
            // is, with no logging.
            var param = new TorritroDataWriter_InternalDefs.TorritroDataWriterDestroyObjectParams(objectId);

            return m_dataWriterWrapper.DestroyObject(m_dataWriterHandle, ref param);
        }

        public static void SetDataWriterHandle(TorritroHDataWriter dataWriterHandle)
        {
            // The handle is stored before SetCurrent is tried, so later calls keep using it even
            // when SetCurrent fails; that failure is only logged.
            m_dataWriterHandle = dataWriterHandle;

            if (m_dataWriterWrapper.SetCurrent(dataWriterHandle) != TorritroResult.Success)
            {
                TorritroLogManager.LogError($"Failed to set current data writer!");
            }
        }

        public static TorritroResult SendAction(string playerId, string action)
        {
            // Player id and action travel together in one versioned struct, and the wrapper's
            // result is returned unchanged.
            var param = new TorritroDataWriter_InternalDefs.TorritroDataWriterSendActionParams(playerId, action);

            return m_dataWriterWrapper.SendAction(m_dataWriterHandle, ref param);
        }

        /// <summary>
        /// EnterObject and LeaveObject bracket the binding. If entering fails, LeaveObject is
        /// not called.
        /// </summary>
        public static TorritroDataWriter_InternalDefs.TorritroBool SetPlayerBinding(TorritroStateObject torritroStateObject, string playerId)
        {
            if (!m_dataWriterWrapper.EnterObject(torritroStateObject.ObjectId))
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} Failed to enter object {torritroStateObject.ObjectType}!");
                return TorritroDataWriter_InternalDefs.TorritroBool.TORRITRO_FALSE;
            }

            // When binding fails, the object is still left before returning, so every successful
            // EnterObject is matched by one LeaveObject.
            if (!m_dataWriterWrapper.SetPlayerBinding(playerId))
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} Failed to set player binding {playerId}!");
                m_dataWriterWrapper.LeaveObject();
                return TorritroDataWriter_InternalDefs.TorritroBool.TORRITRO_FALSE;
            }

            m_dataWriterWrapper.LeaveObject();

            // TorritroBool converts implicitly to bool, so callers can test this result directly.
            return TorritroDataWriter_InternalDefs.TorritroBool.TORRITRO_TRUE;
        }

        /// <summary>
        /// Sends the pending values of one object: its own attributes first, then each component
        /// inside its own enter and leave pair. If EnterObject fails, nothing is sent and no set is
        /// cleared, so the values stay buffered for a later report.
        /// </summary>
        public static void ReportObject(TorritroStateObject torritroStateObject)
        {
            if (!m_dataWriterWrapper.EnterObject(torritroStateObject.ObjectId))
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} Failed to enter object {torritroStateObject.ObjectType}!");
                return;
            }

            ReportAttributeSet(torritroStateObject.m_torritroAttributesSet);

            // Reporting components values
            if (torritroStateObject.m_torritroStateComponents.Count > 0)
            {
                // Components are sent in the dictionary's enumeration order while the object is
                // still entered, which is why LeaveObject comes after this loop.
                foreach (var component in torritroStateObject.m_torritroStateComponents.Values)
                {
                    ReportComponent(component);
                }
            }

            m_dataWriterWrapper.LeaveObject();
        }

        private static void ReportComponent(TorritroStateComponent torritroStateComponent)
        {
            // If a component cannot be entered, its values stay buffered, and ReportObject still
            // goes on to report the remaining components.
            if (!m_dataWriterWrapper.EnterComponent(torritroStateComponent.Name))
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} Failed to enter component {torritroStateComponent.Name}!");
                return;
            }

            ReportAttributeSet(torritroStateComponent.m_torritroAttributesSet);

            m_dataWriterWrapper.LeaveComponent();
        }

        #pragma warning disable

        /// <summary>
        /// IL2CPP null and array bounds checks are turned off for this method, so the loops depend
        /// on GetContent returning key and value arrays with at least count entries.
        /// </summary>
        [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.NullChecks, false)]
        [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.ArrayBoundsChecks, false)]
        private static void ReportAttributeSet(TorritroAttributesSet attributesSet)
        {
            // One keys variable serves every attribute type; each GetContent call overwrites it.
            string[] keys;
            // TORRITRO_ADD_ATTRIBUTE_INT
            // count is used for key, value, and 2 dynamic arrays
            int count;
            int[] ints;
            attributesSet.m_intAttributes.GetContent(out keys, out ints, out count);
            // Example: with keys hp and ammo and count 2, SetInt32 is called twice, once per key
            // with its matching value.
            for (var i = 0; i < count; i++)
            {
                m_dataWriterWrapper.SetInt32(keys[i], ints[i]);
            }
            // Clearing after sending means each report carries only the values set since this set
            // was last reported.
            attributesSet.m_intAttributes.Clear();

            // TORRITRO_ADD_ATTRIBUTE_FLOAT
            float[] floats;
            attributesSet.m_floatAttributes.GetContent(out keys, out floats, out count);
            for (var i = 0; i < count; i++)
            {
                m_dataWriterWrapper.SetFloat(keys[i], floats[i]);
            }
            attributesSet.m_floatAttributes.Clear();

            // TORRITRO_ADD_ATTRIBUTE_DOUBLE
            double[] doubles;
            attributesSet.m_doubleAttributes.GetContent(out keys, out doubles, out count);
            for (var i = 0; i < count; i++)
            {
                m_dataWriterWrapper.SetDouble(keys[i], doubles[i]);
            }
            attributesSet.m_doubleAttributes.Clear();

            // TORRITRO_ADD_ATTRIBUTE_BOOL
            bool[] bools;
            attributesSet.m_boolAttributes.GetContent(out keys, out bools, out count);
            for (var i = 0; i < count; i++)
            {
                m_dataWriterWrapper.SetBool(keys[i], bools[i]);
            }
            attributesSet.m_boolAttributes.Clear();

            // TORRITRO_ADD_ATTRIBUTE_VEC3F
            FixedVector3[] vector3;
            attributesSet.m_vector3Attributes.GetContent(out keys, out vector3, out count);
            for (var i = 0; i < count; i++)
            {
                // Only the Values member of each FixedVector3 is handed to the wrapper; the same
                // holds for FixedVector4 below.
                m_dataWriterWrapper.SetVec3Float(keys[i], vector3[i].Values);
            }
            attributesSet.m_vector3Attributes.Clear();

            // TORRITRO_ADD_ATTRIBUTE_VEC4F
            FixedVector4[] vector4;
            attributesSet.m_vector4Attributes.GetContent(out keys, out vector4, out count);
            for (var i = 0; i < count; i++)
            {
                m_dataWriterWrapper.SetVec4Float(keys[i], vector4[i].Values);
            }
            attributesSet.m_vector4Attributes.Clear();

            // String
            string[] strings;
            attributesSet.m_stringAttributes.GetContent(out keys, out strings, out count);
            for (var i = 0; i < count; i++)
            {
                m_dataWriterWrapper.SetString(keys[i], strings[i]);
            }
            // Types are always sent in the fixed order int, float, double, bool, vec3, vec4,
            // string.
            attributesSet.m_stringAttributes.Clear();
        }
    }

    //Internal handle
    internal struct TorritroHDataWriter
    {
        /// <summary>
        /// Equality compares only this raw pointer, and Uninitialized is the zero pointer.
        /// </summary>
        private IntPtr m_Handle;

        public TorritroHDataWriter(IntPtr handle)
        {
            m_Handle = handle;
        }

        public static bool operator ==(TorritroHDataWriter value1, TorritroHDataWriter value2)
        {
            return value1.m_Handle == value2.m_Handle;
        }
        public static bool operator !=(TorritroHDataWriter value1, TorritroHDataWriter value2)
        {
            return value1.m_Handle != value2.m_Handle;
        }

        public static readonly TorritroHDataWriter Uninitialized = new TorritroHDataWriter(IntPtr.Zero);
    }

    /// <summary>
    /// Version numbers and parameter structs for native data writer calls; each struct's
    /// constructor sets apiVersion from the matching constant.
    /// </summary>
    internal static class TorritroDataWriter_InternalDefs
    {
        //torritroDataWriter.setState
        public const int TORRITRO_SET_STATE_API_LATEST = 1;
        //torritroDataWriter.CreateObject
        public const int TORRITRO_CREATE_OBJECT_LATEST = 1;
        //torritroDataWriter.DestroyObject
        public const int TORRITRO_DESTROY_OBJECT_LATEST = 1;
        //torritroDataWriter.SendAction
        public const int TORRITRO_DATAWRITER_SENDACTION_API_LATEST = 1;

        /// <summary>
        /// An int-sized boolean for native structs: TRUE holds 1 and FALSE holds 0, and converting
        /// back to bool treats any nonzero value as true.
        /// </summary>
        internal struct TorritroBool
        {
            public static readonly TorritroBool TORRITRO_TRUE = new TorritroBool(1);
            public static readonly TorritroBool TORRITRO_FALSE = new TorritroBool(0);

            private int value;

            private TorritroBool(int value)
            {
                this.value = value;
            }

            public static implicit operator bool(TorritroBool myBool)
            {
                return myBool.value != 0;
            }

            public static implicit operator TorritroBool(bool myBool)
            {
                return myBool ? TORRITRO_TRUE : TORRITRO_FALSE;
            }
        }
        // Create object params
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TorritroDataWriterCreateObjectParams
        {
            /// <summary>
            /// apiVersion is the first field of every parameter struct in this file.
            /// </summary>
            public int apiVersion;
            public string objectTypeName;

            public TorritroDataWriterCreateObjectParams(string objectTypeName)
            {
                apiVersion = TORRITRO_CREATE_OBJECT_LATEST;
                this.objectTypeName = objectTypeName;
            }
        }

        // Destroy object params
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TorritroDataWriterDestroyObjectParams
        {
            public int apiVersion;
            public uint objectId;

            public TorritroDataWriterDestroyObjectParams(UInt32 objectId)
            {
                apiVersion = TORRITRO_DESTROY_OBJECT_LATEST;
                this.objectId = objectId;
            }
        }

        // Send action params
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TorritroDataWriterSendActionParams
        {
            public int apiVersion;
            public string player;
            public string action;

            public TorritroDataWriterSendActionParams(string player, string action)
            {
                apiVersion = TORRITRO_DATAWRITER_SENDACTION_API_LATEST;
                this.player = player;
                this.action = action;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TorritroDataWriterSetSendSettingsParams
        {
            private int apiVersion;

#pragma warning disable 169

            // How often to send attributes
            private uint sendInterval;

#pragma warning restore 169
        }

        #region Helper methods

        /// <summary>
        /// Copies a T out of native memory at Pointer, which must address at least Marshal.SizeOf
        /// of T bytes.
        /// </summary>
        public static T GetAs<T>(IntPtr Pointer)
            where T : unmanaged
        {
            return (T)Marshal.PtrToStructure(Pointer, typeof(T));
        }

        /// <summary>
        /// Allocates unmanaged memory the size of T and copies value into it. The caller owns the
        /// block and must release it with Free, since nothing else frees it.
        /// </summary>
        public static void SetAs<T>(T value, out IntPtr Pointer)
            where T : unmanaged
        {
            Pointer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            // false means there is no earlier content in the fresh block to release before
            // writing.
            Marshal.StructureToPtr(value, Pointer, false);
        }

        /// <summary>
        /// Releases a block allocated by SetAs, through FreeHGlobal.
        /// </summary>
        public static void Free(IntPtr Pointer)
        {
            Marshal.FreeHGlobal(Pointer);
        }

        #endregion Helper methods

        #region Local variable

        private static IntPtr m_intPtr = IntPtr.Zero;
        private static IntPtr m_floatPtr = IntPtr.Zero;
        private static IntPtr m_boolPtr = IntPtr.Zero;
        private static IntPtr m_vector3Ptr = IntPtr.Zero;
        private static IntPtr m_vector4Ptr = IntPtr.Zero;

        #endregion Local variable
    }
}
