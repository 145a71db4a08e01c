/*
 * Sends gameplay session begin, end, abort and highlight requests through a native wrapper and
 * routes the asynchronous results back to managed callers. Each request stores the caller's
 * delegates in static fields, then gives the wrapper a static handler. When native code invokes
 * that handler, it runs the SDK action if the request kind has one, converts the native parameters
 * to managed data and passes them to the game callback. Every handler clears its stored delegates
 * in a finally block, so each stored set is invoked at most once. The file also defines the
 * session handle and the versioned parameter and callback structs.
 */
using System;
using System.Runtime.InteropServices;

namespace DrareRix.Internal
{
    internal struct TorritroHGameplaySession
    {
        /// <summary>
        /// Equality compares only this pointer, and Uninitialized is the zero pointer.
        /// </summary>
        private IntPtr m_Handle;

        public TorritroHGameplaySession(IntPtr handle)
        {
            m_Handle = handle;
        }

        public static bool operator ==(TorritroHGameplaySession value1, TorritroHGameplaySession value2)
        {
            return value1.m_Handle == value2.m_Handle;
        }
        public static bool operator !=(TorritroHGameplaySession value1, TorritroHGameplaySession value2)
        {
            return value1.m_Handle != value2.m_Handle;
        }

        public static readonly TorritroHGameplaySession Uninitialized = new TorritroHGameplaySession(IntPtr.Zero);
    }

    //These are just what the torritroCLib calls internally. These structs are not meant to be called directly by the game
    internal class TorritroGameplaySession_InternalDefs
    {
        public const string LOG_PREFIX = "[TorritroGameplaySession]";
        public const int TORRITRO_GAMEPLAYSESSION_BEGIN_API_LATEST = 1;
        public const int TORRITRO_GAMEPLAYSESSION_END_API_LATEST = 1;
        public const int TORRITRO_GAMEPLAYSESSION_MARKHIGHLIGHT_API_LATEST = 1;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroGameplaySessionBeginParams
    {
        public int apiVersion;
        public static TorritroGameplaySessionBeginParams Default = new TorritroGameplaySessionBeginParams
        {
            apiVersion = TorritroGameplaySession_InternalDefs.TORRITRO_GAMEPLAYSESSION_BEGIN_API_LATEST,
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroGameplaySessionEndParams
    {
        public int apiVersion;
        /// <summary>
        /// TorritroBool keeps the flag int-sized in the packed native struct.
        /// </summary>
        public TorritroDataWriter_InternalDefs.TorritroBool isAborted;
        /// <summary>
        /// Used by both End and Abort; the bool converts implicitly to TorritroBool, giving 1 for
        /// an abort and 0 for a normal end.
        /// </summary>
        public TorritroGameplaySessionEndParams(bool isAborted)
        {
            this.apiVersion = TorritroGameplaySession_InternalDefs.TORRITRO_GAMEPLAYSESSION_END_API_LATEST;
            this.isAborted = isAborted;
        }
    }

    internal struct TorritroSessionMarkHighlightParams
    {
        public int apiVersion;
        public static TorritroSessionMarkHighlightParams Default = new TorritroSessionMarkHighlightParams
        {
            apiVersion = TorritroGameplaySession_InternalDefs.TORRITRO_GAMEPLAYSESSION_MARKHIGHLIGHT_API_LATEST,
        };
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroSessionMarkHighlightCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;
        /// <summary>
        /// Copies the result code and the client data pointer unchanged into the managed struct.
        /// </summary>
        internal void ConvertToManaged(out TorritroGameplaySessionMarkHighlightCallbackData managedData)
        {
            managedData.resultCode = resultCode;
            managedData.clientData = clientData;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroSessionBeginGameplayCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;
        internal void ConvertToManaged(out TorritroGameplaySessionBeginCallbackData managedData)
        {
            managedData.resultCode = resultCode;
            managedData.clientData = clientData;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TorritroGameplaySessionEndCallbackParams
    {
        public TorritroResult resultCode;
        public IntPtr clientData;
        internal void ConvertToManaged(out TorritroGameplaySessionEndCallbackData managedData)
        {
            managedData.resultCode = resultCode;
            managedData.clientData = clientData;
        }

        /// <summary>
        /// Same copy as the end overload; the abort handler uses it because aborts come back
        /// through the native End call with this same struct.
        /// </summary>
        internal void ConvertToManaged(out TorritroGameplaySessionAbortCallbackData managedData)
        {
            managedData.resultCode = resultCode;
            managedData.clientData = clientData;
        }
    }

    internal class TorritroGameplaySessionInternal
    {
        private const string LOG_PREFIX = "[TorritroGameplaySessionInternal]";

        /// <summary>
        /// These fields are static and shared by every instance, so only one request of each kind
        /// can be pending. A second Begin before the first callback replaces the stored delegates.
        /// The first native callback then calls the newer delegates and clears them, and the second
        /// callback finds null and only logs warnings.
        /// </summary>
        private static Action m_onBeginGameplaySDK;
        private static Action<TorritroGameplaySessionBeginCallbackData> m_onBeginGameplayCallbackGame;

        private static Action m_onEndGameplaySDK;
        private static Action<TorritroGameplaySessionEndCallbackData> m_onEndGameplayCallbackGame;

        /// <summary>
        /// End and Abort keep separate fields, so a pending end and a pending abort do not
        /// overwrite each other's delegates.
        /// </summary>
        private static Action m_onAbortGameplaySDK;
        private static Action<TorritroGameplaySessionAbortCallbackData> m_onAbortGameplayCallbackGame;

        /// <summary>
        /// Highlight requests store only a game callback, with no SDK action.
        /// </summary>
        private static Action<TorritroGameplaySessionMarkHighlightCallbackData> m_onMarkHighlightCallbackGame;

        public TorritroGameplaySessionInternal()
        {}

        /// <summary>
        /// Both delegates are stored before the wrapper call, so they are already set if the
        /// handler runs during that call.
        /// </summary>
        public void Begin(ITorritroGameplaySessionWrapper torritroGameplaySessionWrapper,
            TorritroHGameplaySession torritroGameplaySessionHandle,
            Action onBeginGameplay,
            Action<TorritroGameplaySessionBeginCallbackData> onBeginGameplayCallback,
            IntPtr clientDataIntPtr)
        {
            var param = TorritroGameplaySessionBeginParams.Default;
            m_onBeginGameplaySDK = onBeginGameplay;
            m_onBeginGameplayCallbackGame = onBeginGameplayCallback;

            TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling GameplaySessionBegin");
            torritroGameplaySessionWrapper.Begin(torritroGameplaySessionHandle, ref param, clientDataIntPtr, HandleBeginGameplayCallback);
        }

        public void End(ITorritroGameplaySessionWrapper torritroGameplaySessionWrapper,
            TorritroHGameplaySession torritroGameplaySessionHandle,
            Action onEndGameplay,
            Action<TorritroGameplaySessionEndCallbackData> onEndGameplayCallback,
            IntPtr clientDataIntPtr)
        {
            var param = new TorritroGameplaySessionEndParams(isAborted:false);
            m_onEndGameplaySDK = onEndGameplay;
            m_onEndGameplayCallbackGame = onEndGameplayCallback;

            TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling GameplaySessionEnd");
            torritroGameplaySessionWrapper.End(torritroGameplaySessionHandle, ref param, clientDataIntPtr, HandleEndGameplayCallback);
        }

        /// <summary>
        /// Aborting goes through the native End call with isAborted set. It registers
        /// HandleAbortGameplayCallback so the result reaches the abort delegates rather than the
        /// end ones.
        /// </summary>
        public void Abort(ITorritroGameplaySessionWrapper torritroGameplaySessionWrapper,
            TorritroHGameplaySession torritroGameplaySessionHandle,
            Action onAbortGameplay,
            Action<TorritroGameplaySessionAbortCallbackData> onAbortGameplayCallback,
            IntPtr clientDataIntPtr)
        {
            var param = new TorritroGameplaySessionEndParams(isAborted: true);
            m_onAbortGameplaySDK = onAbortGameplay;
            m_onAbortGameplayCallbackGame = onAbortGameplayCallback;

            TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling GameplaySessionAbort");
            torritroGameplaySessionWrapper.End(torritroGameplaySessionHandle, ref param, clientDataIntPtr, HandleAbortGameplayCallback);
        }

        /// <summary>
        /// Takes a TorritroHSession instead of the gameplay session handle and passes clientData
        /// straight through to the native call.
        /// </summary>
        public void MarkHighlight(ITorritroGameplaySessionWrapper torritroGameplaySessionWrapper,
            TorritroHSession sessionHandle,
            Action<TorritroGameplaySessionMarkHighlightCallbackData> onMarkHighlightCallback,
            IntPtr clientData)
        {
            var param = TorritroSessionMarkHighlightParams.Default;
            m_onMarkHighlightCallbackGame = onMarkHighlightCallback;

            TorritroLogManager.LogVerbose($"{LOG_PREFIX} calling MarkHighlight");
            torritroGameplaySessionWrapper.MarkHighlight(sessionHandle, ref param, clientData, HandleMarkHighlightCallback);
        }
        
        // Callbacks
        [AOT.MonoPInvokeCallback(typeof(TorritroGameplaySessionBeginCallback))]
        private static void HandleBeginGameplayCallback(ref TorritroSessionBeginGameplayCallbackParams nativeOutParams)
        {
            // The SDK action runs first, then the game callback gets the converted result. An
            // exception from either is logged rather than passed back to the native caller, and a
            // throw from the SDK action skips the game callback.
            try
            {
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} GameplaySessionBegin callback.");
                CallOrWarn(m_onBeginGameplaySDK, nameof(m_onBeginGameplaySDK));

                nativeOutParams.ConvertToManaged(out var data);
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} GameplaySessionBegin result: {data.resultCode}");
                CallOrWarn(m_onBeginGameplayCallbackGame, nameof(m_onBeginGameplayCallbackGame), data);
            }
            catch (Exception ex)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @HandleBeginGameplayCallback, exception: {ex}");
            }
            finally
            {
                // Cleared even after an exception, so a repeated native callback finds null fields
                // and only logs warnings.
                m_onBeginGameplaySDK = null;
                m_onBeginGameplayCallbackGame = null;
            }
        }

        /// <summary>
        /// MonoPInvokeCallback lets this static method be called from native code under AOT; it
        /// keeps the same order and cleanup as the begin handler.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(TorritroGameplaySessionEndCallback))]
        private static void HandleEndGameplayCallback(ref TorritroGameplaySessionEndCallbackParams nativeOutParams)
        {
            try
            {
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} GameplaySessionEnd callback.");
                CallOrWarn(m_onEndGameplaySDK, nameof(m_onEndGameplaySDK));

                nativeOutParams.ConvertToManaged(out TorritroGameplaySessionEndCallbackData data);
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} GameplaySessionEnd result: {data.resultCode}");
                CallOrWarn(m_onEndGameplayCallbackGame, nameof(m_onEndGameplayCallbackGame), data);
            }
            catch (Exception ex)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @HandleEndGameplayCallback, exception: {ex}");
            }
            finally
            {
                m_onEndGameplaySDK = null;
                m_onEndGameplayCallbackGame = null;
            }
        }

        /// <summary>
        /// Registered under the End callback type because Abort uses the native End call, yet it
        /// reads the abort fields and produces abort callback data.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(TorritroGameplaySessionEndCallback))]
        private static void HandleAbortGameplayCallback(ref TorritroGameplaySessionEndCallbackParams nativeOutParams)
        {
            try
            {
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} GameplaySessionAbort callback.");
                CallOrWarn(m_onAbortGameplaySDK, nameof(m_onAbortGameplaySDK));

                nativeOutParams.ConvertToManaged(out TorritroGameplaySessionAbortCallbackData data);
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} GameplaySessionAbort result: {data.resultCode}");
                CallOrWarn(m_onAbortGameplayCallbackGame, nameof(m_onAbortGameplayCallbackGame), data);
            }
            catch (Exception ex)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @HandleAbortGameplayCallback, exception: {ex}");
            }
            finally
            {
                m_onAbortGameplaySDK = null;
                m_onAbortGameplayCallbackGame = null;
            }
        }

        [AOT.MonoPInvokeCallback(typeof(TorritroSessionMarkHighlightCallback))]
        private static void HandleMarkHighlightCallback(ref TorritroSessionMarkHighlightCallbackParams nativeOutParams)
        {
            try
            {
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} MarkHighlight callback.");

                // There is no SDK action for highlights, so the converted data goes straight to
                // the game callback.
                nativeOutParams.ConvertToManaged(out var data);
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} MarkHighlight result: {data.resultCode}");
                CallOrWarn(m_onMarkHighlightCallbackGame, nameof(m_onMarkHighlightCallbackGame), data);
            }
            catch (Exception ex)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @HandleMarkHighlightCallback, exception: {ex}");
            }
            finally
            {
                m_onMarkHighlightCallbackGame = null;
            }
        }

        /// <summary>
        /// A null action means it was never set or a handler already cleared it; that case is
        /// logged as a warning instead of throwing.
        /// </summary>
        private static void CallOrWarn(Action callback, string callname)
        {
            if (callback != null)
                callback();
            else
                TorritroLogManager.LogWarning($"{LOG_PREFIX} {callname} already cleared! Can not callback.");
        }

        /// <summary>
        /// Same as the plain overload but forwards data, which defaults to default(T) when omitted.
        /// </summary>
        private static void CallOrWarn<T>(Action<T> callback, string callname, T data = default(T))
        {
            if (callback != null)
                callback(data);
            else
                TorritroLogManager.LogWarning($"{LOG_PREFIX} {callname} already cleared! Can not callback.");
        }
    }
} // namespace DrareRix.Internal
