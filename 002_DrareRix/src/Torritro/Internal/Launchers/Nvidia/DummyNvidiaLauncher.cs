using System;
using static DrareRix.Torritro.Internal.Launchers.Nvidia.NvidiaDefinitions;

namespace DrareRix.Torritro.Internal.Launchers.Nvidia
{
    internal class DummyNvidiaLauncher : INvidiaExtern
    {
        public GfnRuntimeError GfnGetPartnerSecureData(out IntPtr partnerData)
        {
            // Hands out a null pointer, so callers must not dereference partnerData when the
            // result is gfnTorritroDummy.
            partnerData = IntPtr.Zero;
            return GfnRuntimeError.gfnTorritroDummy;
        }

        public GfnRuntimeError GfnInitializeRuntimeSdk(GfnDisplayLanguage language)
        {
            return GfnRuntimeError.gfnTorritroDummy;
        }

        public GfnRuntimeError GfnSendMessage(string message, uint length)
        {
            return GfnRuntimeError.gfnTorritroDummy;
        }

        public GfnRuntimeError GfnShutdownSdk()
        {
            return GfnRuntimeError.gfnTorritroDummy;
        }
    }

    public class NvidiaDefinitions
    {
        private const GfnDisplayLanguage DEFAULT_LANGUAGE = GfnDisplayLanguage.gfn_en_US;

        public enum GfnDisplayLanguage
        {
            /// <summary>
            /// Values count up from 0 in declaration order. Inserting or reordering entries changes
            /// every later numeric value passed to the native side.
            /// </summary>
            gfnDefaultLanguage = 0x0000,
            gfn_bg_BG,
            gfn_cs_CZ,
            gfn_nl_NL,
            gfn_de_DE,
            gfn_el_GR,
            gfn_en_US,
            gfn_en_UK,
            gfn_es_ES,
            gfn_es_MX,
            gfn_fi_FI,
            gfn_fr_FR,
            gfn_hu_HU,
            gfn_it_IT,
            gfn_ja_JP,
            gfn_ko_KR,
            gfn_nb_NO,
            gfn_po_PO,
            gfn_pt_BR,
            gfn_pt_PT,
            gfn_ro_RO,
            gfn_ru_RU,
            gfn_sv_SE,
            gfn_th_TH,
            gfn_tr_TR,
            gfn_uk_UA,
            gfn_zh_CN,
            gfn_zh_TW,
            gfn_en_GB,
            gfn_hr_HR,
            gfn_sk_SK,
            gfn_sl_SI,
            gfn_da_DK,

            /// <summary>
            /// An alias of gfn_da_DK, not a separate value. Any language added after it must update
            /// this alias.
            /// </summary>
            gfnMaxLanguage = gfn_da_DK
        }

        public enum GfnRuntimeError
        {
            gfnSuccess = 0x0000,       // = success - proceed as expected
            gfnInitSuccessClientOnly = 0x0001,       // = init was successful, but client-only - don't call GfnCheckTitles
            gfnInitSuccessCloudOnly = 0x0002,       // = init was successful, but cloud-only - don't call GfnCheckTitles
            gfnInitFailure = -0x0001,       // = init failure
            gfnDllNotPresent = -0x0002,       // = the DLL is missing from the system
            gfnComError = -0x0003,
            gfnLibraryCallFailure = -0x0004,       // = general call failure calling rtsdk.dll - generally something internal going wrong
            gfnIncompatibleVersion = -0x0005,       // = library is the wrong version for the client
            gfnUnableToAllocateMemory = -0x0006,
            gfnInvalidParameter = -0x0007,       // = invalid input
            gfnInternalError = -0x0008,       // = internal error - file a bug
            gfnUnsupportedAPICall = -0x0009,       // = not supported via Socket API
            gfnInvalidToken = -0x000A,       // = invalid token - usually returned from GeForce NOW API
            gfnTimedOut = -0x000B,
            gfnSetupTitleFailure = -0x000C,       // = title initialization failed
            gfnClientDownloadFailed = -0x000D,       // = client download failed
            gfnCallWrongEnvironment = -0x000E,       // = client-environment attempting to call production-only API, or vice-versa
            gfnWebApiFailed = -0x000F,       // = web API failure within datacenter
            gfnStreamFailure = -0x0010,       // = the game failed to start
            gfnAPINotFound = -0x0011,       // = attempting to call an API that does not exist
            gfnAPINotInit = -0x0012,       // = must call GfnInitializeSdk or GfnInitializeSdk3 first
            gfnStreamStopFailure = -0x0013,
            gfnUnhandledException = -0x0014,
            gfnIPCFailure = -0x0015,       // = failure in communicating between rtsdk & client
            gfnCanceled = -0x0016,       // = call has been aborted
            gfnElevationRequired = -0x0017,       // = originating process requires elevation
            gfnThrottled = -0x0018,       // = requested data has not changed - call later
            gfnInputExpected = -0x0019,  // GfnSendMessage() API is called and gfn needs input
            gfnBinarySignatureInvalid = -0x001A,  // A suspicious environment, like elevated mode was detected
            gfnCloudLibraryNotFound = -0x001B, // Call failed to load cloudrtsdk.dll, it's missing on the user's system
            gfnClientLibraryNotFound = -0x001C, // Call failed to load rtsdklocal.dll, it's missing on the user's system
            gfnNoData = -0x001D, // The function succeeded, but the data referenced by the arguments is invalid.
            /// <summary>
            /// Chosen far outside the native range so it cannot collide with a real result code.
            /// </summary>
            gfnTorritroDummy = 0x3FFFFFFF
        }

        /// <summary>
        /// Always returns en_US, whatever the system or player language is.
        /// </summary>
        public static GfnDisplayLanguage GetLanguage() { return DEFAULT_LANGUAGE; }
    }
}
