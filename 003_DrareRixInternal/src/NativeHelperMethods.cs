/*
 * Reads three session strings from the native library (an auth token, the last highlight URL and
 * the last highlight id) and turns each returned ANSI pointer into a managed string, or null when
 * the pointer is zero. A static flag shared by every instance makes all three getters return the
 * fixed text "DummyToken" instead of calling the native library. The static constructor starts
 * that flag off.
 */
using System;
using System.Runtime.InteropServices;
using DrareRix;

namespace DrareRix.Internal
{
    public class NativeHelperMethods : INativeHelperMethods
    {
        /// <summary>
        /// Static and read on every getter call, so a change through SwitchDummyCode affects every
        /// instance from the next call onward.
        /// </summary>
        private static bool m_isUseDummyCode;
        #region  DLL imports
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr torritro_Session_TEMP_GetAuthToken(TorritroHSession sessionHandle);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr torritro_Session_TEMP_GetLastHighlightUrl(TorritroHSession sessionHandle);
        [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr torritro_Session_TEMP_GetLastHighlightId(TorritroHSession sessionHandle);
        #endregion

        #region Dummy code related
        static NativeHelperMethods()

        {
            m_isUseDummyCode = false;
        }
        
        public static void SwitchDummyCode(bool isOn)
        {
            m_isUseDummyCode = isOn;
        }

        public string GetAuthToken(TorritroHSession sessionHandle)
        {
            return GetStringValueToReturn(m_isUseDummyCode ? GetDummyToken() : PLATFORM_GetAuthToken(sessionHandle));
        }

        public string GetLastHighlightUrl(TorritroHSession sessionHandle)
        {
            return GetStringValueToReturn(m_isUseDummyCode ? GetDummyToken() : PLATFORM_GetLastHighlightUrl(sessionHandle));
        }

        public string GetLastHighlightId(TorritroHSession sessionHandle)
        {
            return GetStringValueToReturn(m_isUseDummyCode ? GetDummyToken() : PLATFORM_GetLastHighlightId(sessionHandle));
        }

        /// <summary>
        /// PtrToStringAnsi copies the characters up to the first null byte into a new managed
        /// string; a zero pointer is turned into null instead of being read.
        /// </summary>
        private string GetStringValueToReturn(IntPtr stringPtr)
        {

            if (stringPtr != IntPtr.Zero)
            {
                return Marshal.PtrToStringAnsi(stringPtr);
            }
            return null;
        }

        private IntPtr GetDummyToken()
        {
            return Marshal.StringToHGlobalAnsi("DummyToken");
        }
        #endregion

        #region PLATFORM Definitions

        /// <summary>
        /// Public and returning the raw pointer, so a caller using these directly gets no string
        /// conversion and bypasses the dummy switch.
        /// </summary>
        public IntPtr PLATFORM_GetAuthToken(TorritroHSession sessionHandle)
        {
            return torritro_Session_TEMP_GetAuthToken(sessionHandle);
        }

        public IntPtr PLATFORM_GetLastHighlightUrl(TorritroHSession sessionHandle)
        {
            return torritro_Session_TEMP_GetLastHighlightUrl(sessionHandle);
        }

        public IntPtr PLATFORM_GetLastHighlightId(TorritroHSession sessionHandle)
        {
            return torritro_Session_TEMP_GetLastHighlightId(sessionHandle);
        }
        #endregion
    }
}
