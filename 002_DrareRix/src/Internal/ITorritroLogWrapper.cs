/*
 * Sets the native log level per category, a log callback and file logging; each call reports a
 * TorritroResult.
 */
using UnityEngine;

namespace DrareRix.Internal
{
    internal interface ITorritroLogWrapper
    {
        TorritroResult SetLogLevel(TorritroLogCategory category, TorritroLogLevel level);

        TorritroResult SetLogCallback(TorritroLogCallback callback);

        TorritroResult SetLoggingFile(ref TorritroSetLoggingToFileParams logToFileParams);
    }
}
