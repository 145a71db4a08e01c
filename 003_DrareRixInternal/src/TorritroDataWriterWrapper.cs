/*
 * Forwards a data-writer API to the native DrareRix-Win64-Release.dll through P/Invoke, with one
 * instance method per exported function. Each method passes its arguments straight through and
 * returns the native result unchanged, with no checks and no state kept in the class. Calls that
 * take a TorritroHDataWriter return TorritroResult. The object, component, player-binding and
 * attribute calls take no handle and return TorritroBool, so any writer or object they affect is
 * held in native state rather than chosen here.
 */
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal class TorritroDataWriterWrapper : ITorritroDataWriterWrapper
    {
        /// <summary>
        /// The externs are public, so code in this assembly can call them directly and skip the
        /// ITorritroDataWriterWrapper interface. A ref struct parameter passes the address of the
        /// caller's struct rather than a copy of its value.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataWriter_SetSendSettings
        (TorritroHDataWriter dataWriterHandle, ref TorritroDataWriter_InternalDefs.TorritroDataWriterSetSendSettingsParams torritroDataWriterSetSendSettingsParams);
        /// <summary>
        /// outObjectId is passed by reference, so the native function receives the address of the
        /// caller's uint, and any ID it stores there is in the caller's variable once the call
        /// returns.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroResult torritro_DataWriter_CreateObject
        (TorritroHDataWriter dataWriterHandle, ref TorritroDataWriter_InternalDefs.TorritroDataWriterCreateObjectParams torritroDataWriterCreateObjectParams,ref uint outObjectId);
        /// <summary>
        /// Same shape as SetSendSettings: a handle plus a params struct by address, with the status
        /// returned as TorritroResult.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataWriter_DestroyObject
        (TorritroHDataWriter dataWriterHandle, ref TorritroDataWriter_InternalDefs.TorritroDataWriterDestroyObjectParams torritroDataWriterDestroyObjectParams);
        /// <summary>
        /// This is the only import whose sole argument is a writer handle. The handle-less Enter,
        /// Leave and Set imports below name no writer themselves.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataWriter_SetCurrent(TorritroHDataWriter dataWriterHandle);
        /// <summary>
        /// The @ prefix lets the keyword params serve as a parameter name and has no effect on
        /// marshalling.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroResult torritro_DataWriter_SendAction(TorritroHDataWriter dataWriterHandle,
            ref TorritroDataWriter_InternalDefs.TorritroDataWriterSendActionParams @params);
        /// <summary>
        /// Takes the same uint type that CreateObject writes out through outObjectId.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_EnterObject
        (uint objectId);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_LeaveObject();
        /// <summary>
        /// No CharSet is given, so the DllImport default of Ansi applies and the string crosses as
        /// a null-terminated ANSI copy that lasts only for the call. A null string passes a null
        /// pointer.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_EnterComponent
        (string name);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_LeaveComponent();
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetPlayerBinding
        (string playerId);
        /// <summary>
        /// Each setter passes attributeName as an ANSI string. [In] on a value-type parameter
        /// matches the default direction, so the value is copied into the call and nothing comes
        /// back through it.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetInt8(string attributeName,
            [In] sbyte value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetInt16(string attributeName,
            [In] short value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetInt32(string attributeName,
            [In] int value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetInt64(string attributeName,
            [In] long value);
        /// <summary>
        /// The TorritroBool enum crosses as its underlying integer, with no bool conversion.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetBool(string attributeName,
            [In] TorritroDataWriter_InternalDefs.TorritroBool value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetFloat(string attributeName,
            [In] float value);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetDouble(string attributeName,
            [In] double value);
        /// <summary>
        /// A float array is blittable, so it is pinned and passed as a pointer to element 0. No
        /// length crosses, so the caller's array must hold at least as many floats as the native
        /// function reads. A null array passes a null pointer.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetVec3Float(
            string attributeName, [In] float[] value);
        /// <summary>
        /// Marshalled the same way as SetVec3Float: a bare pointer to the first float, with no
        /// count.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetVec4Float(
            string attributeName, [In] float[] value);
        /// <summary>
        /// Both strings are converted to null-terminated ANSI copies for the call. Characters the
        /// system ANSI code page cannot represent do not arrive unchanged.
        /// </summary>
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern TorritroDataWriter_InternalDefs.TorritroBool torritro_DataWriter_SetString(
            string attributeName, [In] string value);
        /// <summary>
        /// Because the struct is forwarded by ref, anything the native side writes into it reaches
        /// the caller's own variable.
        /// </summary>
        public TorritroResult SetSendSettings(TorritroHDataWriter dataWriterHandle,
            ref TorritroDataWriter_InternalDefs.TorritroDataWriterSetSendSettingsParams torritroDataWriterSetSendSettingsParams)
            => torritro_DataWriter_SetSendSettings(dataWriterHandle, ref torritroDataWriterSetSendSettingsParams);

        /// <summary>
        /// After the call the caller's objectId holds whatever the native function stored there.
        /// The returned TorritroResult is the only status given, and it is not checked here.
        /// </summary>
        public TorritroResult CreateObject(TorritroHDataWriter dataWriterHandle,
            ref TorritroDataWriter_InternalDefs.TorritroDataWriterCreateObjectParams torritroDataWriterCreateObjectParams,
            ref uint objectId)
            => torritro_DataWriter_CreateObject(dataWriterHandle, ref torritroDataWriterCreateObjectParams, ref objectId);

        public TorritroResult SetCurrent(TorritroHDataWriter dataWriterHandle)
            => torritro_DataWriter_SetCurrent(dataWriterHandle);

        /// <summary>
        /// DestroyObject takes its own params struct type rather than an object ID argument.
        /// </summary>
        public TorritroResult DestroyObject(TorritroHDataWriter dataWriterHandle,
            ref TorritroDataWriter_InternalDefs.TorritroDataWriterDestroyObjectParams torritroDataWriterDestroyObjectParams)
            => torritro_DataWriter_DestroyObject(dataWriterHandle, ref torritroDataWriterDestroyObjectParams);

        /// <summary>
        /// The return value is the native TorritroBool, not a C# bool. Callers compare it to the
        /// enum's values.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool EnterObject(uint objectId)
            => torritro_DataWriter_EnterObject(objectId);

        /// <summary>
        /// Takes no arguments, so it relies entirely on whatever object state the native side
        /// holds.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool LeaveObject()
            => torritro_DataWriter_LeaveObject();

        public TorritroDataWriter_InternalDefs.TorritroBool EnterComponent(string attributeName)
            => torritro_DataWriter_EnterComponent(attributeName);

        public TorritroDataWriter_InternalDefs.TorritroBool LeaveComponent()
            => torritro_DataWriter_LeaveComponent();

        /// <summary>
        /// playerId is marshalled as an ANSI string, as in the import.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool SetPlayerBinding(string playerId)
            => torritro_DataWriter_SetPlayerBinding(playerId);

        /// <summary>
        /// sendActionParams is forwarded by ref, as with the other params structs.
        /// </summary>
        public TorritroResult SendAction(TorritroHDataWriter dataWriterHandle,
            ref TorritroDataWriter_InternalDefs.TorritroDataWriterSendActionParams sendActionParams)
            => torritro_DataWriter_SendAction(dataWriterHandle, ref sendActionParams);

        /// <summary>
        /// Each typed setter calls the native setter of matching width. For example, 300 fits
        /// SetInt16 as a 16-bit value but cannot be passed to SetInt8, whose sbyte range is -128 to
        /// 127.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool SetInt8(string attributeName, sbyte value)
            => torritro_DataWriter_SetInt8(attributeName, value);

        public TorritroDataWriter_InternalDefs.TorritroBool SetInt16(string attributeName, short value)
            => torritro_DataWriter_SetInt16(attributeName, value);

        public TorritroDataWriter_InternalDefs.TorritroBool SetInt32(string attributeName, int value)
            => torritro_DataWriter_SetInt32(attributeName, value);

        public TorritroDataWriter_InternalDefs.TorritroBool SetInt64(string attributeName, long value)
            => torritro_DataWriter_SetInt64(attributeName, value);

        /// <summary>
        /// Takes TorritroBool rather than bool so that no bool marshalling conversion runs. The
        /// value crosses exactly as the native enum expects.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool SetBool(string attributeName,
            TorritroDataWriter_InternalDefs.TorritroBool value)
            => torritro_DataWriter_SetBool(attributeName, value);

        /// <summary>
        /// SetFloat sends a 32-bit float and SetDouble a 64-bit double, so choosing between them
        /// decides the precision that crosses.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool SetFloat(string attributeName, float value)
            => torritro_DataWriter_SetFloat(attributeName, value);

        public TorritroDataWriter_InternalDefs.TorritroBool SetDouble(string attributeName, double value)
            => torritro_DataWriter_SetDouble(attributeName, value);

        /// <summary>
        /// The array is forwarded as-is, so its length is not checked here.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool SetVec3Float(string attributeName, float[] value)
            => torritro_DataWriter_SetVec3Float(attributeName, value);

        public TorritroDataWriter_InternalDefs.TorritroBool SetVec4Float(string attributeName, float[] value)
            => torritro_DataWriter_SetVec4Float(attributeName, value);

        public TorritroDataWriter_InternalDefs.TorritroBool SetString(string attributeName, string value)
            => torritro_DataWriter_SetString(attributeName, value);
    }
}
