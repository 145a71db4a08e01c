/*
 * Declares the managed face of a native data writer. Calls that take the writer handle configure
 * sending, create and destroy objects, and send actions. The handle-less setters write named
 * attributes into whatever writer, object and component SetCurrent, EnterObject and EnterComponent
 * selected earlier. Each typed attribute setter reports its outcome as a TorritroBool rather than
 * a TorritroResult.
 */
using UnityEngine;

namespace DrareRix.Internal
{
    internal interface ITorritroDataWriterWrapper
    {
        TorritroResult SetSendSettings(TorritroHDataWriter dataWriterHandle,
        ref TorritroDataWriter_InternalDefs.TorritroDataWriterSetSendSettingsParams setSendSettingsParams);

        /// <summary>
        /// objectId is a ref uint, the same type EnterObject takes to select an object later.
        /// </summary>
        TorritroResult CreateObject(TorritroHDataWriter dataWriterHandle,
        ref TorritroDataWriter_InternalDefs.TorritroDataWriterCreateObjectParams torritroDataWriterCreateObjectParams, ref uint objectId);

        TorritroResult SetCurrent(TorritroHDataWriter dataWriterHandle);

        TorritroResult DestroyObject(TorritroHDataWriter dataWriterHandle,
        ref TorritroDataWriter_InternalDefs.TorritroDataWriterDestroyObjectParams torritroDataWriterDestroyObjectParams);

        TorritroDataWriter_InternalDefs.TorritroBool EnterObject(uint objectId);
        TorritroDataWriter_InternalDefs.TorritroBool LeaveObject();

        TorritroDataWriter_InternalDefs.TorritroBool SetPlayerBinding(string playerId);

        TorritroDataWriter_InternalDefs.TorritroBool EnterComponent(string attributeName);
        TorritroDataWriter_InternalDefs.TorritroBool LeaveComponent();

        TorritroResult SendAction(TorritroHDataWriter dataWriterHandle,
        ref TorritroDataWriter_InternalDefs.TorritroDataWriterSendActionParams sendActionParams);

        TorritroDataWriter_InternalDefs.TorritroBool SetInt8(string attributeName, sbyte value);
        TorritroDataWriter_InternalDefs.TorritroBool SetInt16(string attributeName, short value);
        TorritroDataWriter_InternalDefs.TorritroBool SetInt32(string attributeName, int value);
        TorritroDataWriter_InternalDefs.TorritroBool SetInt64(string attributeName, long value);
        /// <summary>
        /// Booleans cross as TorritroBool, not C# bool, so callers convert before writing.
        /// </summary>
        TorritroDataWriter_InternalDefs.TorritroBool SetBool(string attributeName, TorritroDataWriter_InternalDefs.TorritroBool value);
        TorritroDataWriter_InternalDefs.TorritroBool SetFloat(string attributeName, float value);
        TorritroDataWriter_InternalDefs.TorritroBool SetDouble(string attributeName, double value);
        /// <summary>
        /// No array length is passed, so how many floats are read from the array is left to the
        /// implementation.
        /// </summary>
        TorritroDataWriter_InternalDefs.TorritroBool SetVec3Float(string attributeName, float[] value);
        TorritroDataWriter_InternalDefs.TorritroBool SetVec4Float(string attributeName, float[] value);
        TorritroDataWriter_InternalDefs.TorritroBool SetString(string attributeName, string value);
    }
}
