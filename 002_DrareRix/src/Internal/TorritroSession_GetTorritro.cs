/*
 * Requests stored data for an id from the native session and delivers a data reader to the game.
 * GetTorritro copies the id into an unmanaged ANSI string, stores the game callback in a static
 * field and disposes the previous data reader. It then calls the wrapper and frees the string in
 * finally. HandleGetTorritroCallback converts the native params, invokes the stored callback and
 * always clears it. Because the callback lives in one static field, a second request before the
 * first callback arrives replaces the first request's callback.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

namespace DrareRix.Internal
{
    internal class TorritroSession_GetTorritro
    {
        private const string LOG_PREFIX = "SESSION_GET_TORRITRO";
        private static Action<TorritroGetTorritroCallbackData> m_onGetTorritroCallbackGame; // Set in GetTorritro, and called from and reset in the MonoPInvokeCallback

        /// <param name="onGetTorritroCallback">Callback for Torritro's DataReader</param>
        /// <exception cref="Exception"></exception>
        public void GetTorritro(ITorritroSessionWrapper sessionWrapper, TorritroHSession torritroSessionHandle, Guid torritroId, IntPtr clientDataIntPtr, Action<TorritroGetTorritroCallbackData> onGetTorritroCallback)
        {
            IntPtr torritroIdIntPtr;
            // Guid.Empty is sent as a null pointer; Marshal.FreeHGlobal(IntPtr.Zero) does nothing,
            // so the finally block is fine for both branches.
            if (torritroId != Guid.Empty)
            {
                // The Guid is formatted in the default 36-character hyphenated form.
                torritroIdIntPtr = Marshal.StringToHGlobalAnsi(torritroId.ToString());
            }
            else
            {
                torritroIdIntPtr = IntPtr.Zero;
            }

            try
            {
                var sessionGetTorritroParams = new TorritroSessionGetTorritroParams(torritroIdIntPtr);
                m_onGetTorritroCallbackGame = onGetTorritroCallback;
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} requesting id: {torritroId}");

                // The previous reader is disposed before the new request, so a reader from an
                // earlier callback is no longer usable once this runs.
                CleanupPreviousTorritroData();
                sessionWrapper.GetTorritro(torritroSessionHandle, ref sessionGetTorritroParams, clientDataIntPtr, HandleGetTorritroCallback);
            }
            catch (Exception exception)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} {exception}");
                // The error is logged and rethrown as a new Exception whose message carries the
                // original text.
                throw new Exception($"{LOG_PREFIX} {exception}");
            }
            finally
            {
                // The id string is freed as soon as the wrapper call returns, so native code can
                // rely on it only for the duration of that call.
                Marshal.FreeHGlobal(torritroIdIntPtr);
            }
        }

        private void CleanupPreviousTorritroData()
        {
            TorritroDataReader.DisposeLastDataReader();
        }

        /// <summary>
        /// Reverse P/Invoke targets under AOT must be static and carry this attribute, which is why
        /// state is passed through static fields.
        /// </summary>
        [MonoPInvokeCallback(typeof(TorritroSessionGetTorritroCallback))]
        private static void HandleGetTorritroCallback(ref TorritroSessionGetTorritroCallbackParams getTorritroCallbackParams)
        {
            try
            {
                getTorritroCallbackParams.ConvertToManaged(out var managedData);
                // A missing stored callback throws here and is caught and logged, not propagated
                // to native code.
                m_onGetTorritroCallbackGame(managedData);
            }
            catch (Exception exception)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} @HandleGetTorritroCallback, exception: {exception}");
            }
            finally
            {
                // Cleared even after an exception, so each request's callback runs at most once.
                m_onGetTorritroCallbackGame = null;
            }
        }
    }
}
