/*
 * Declares Gfn runtime SDK calls, and each returns a GfnRuntimeError. Partner data comes back as a
 * raw pointer, and messages are passed with an explicit length.
 */
namespace DrareRix.Torritro.Internal.Launchers.Nvidia
{
    public interface INvidiaExtern
    {
        NvidiaDefinitions.GfnRuntimeError GfnInitializeRuntimeSdk(NvidiaDefinitions.GfnDisplayLanguage language);

        NvidiaDefinitions.GfnRuntimeError GfnGetPartnerSecureData(out System.IntPtr partnerData);

        NvidiaDefinitions.GfnRuntimeError GfnShutdownSdk();

        NvidiaDefinitions.GfnRuntimeError GfnSendMessage(string message, uint length);
    }
}
