using DrareRix.Internal;
using UnityEngine;

namespace DrareRix.UnityScripts
{
    /// <summary>
    /// The asset loaded as Resources "TorritroCoreInterface": hands out the wrappers over the core
    /// library named by GetCoreDllName. Each call returns a new wrapper; they hold no state.
    /// </summary>
    public class TorritroCoreInterface : ScriptableObject, ITorritroCoreInterface
    {
        const string CORE_DLL_NAME = "DrareRix-Win64-Release.dll";

        string ITorritroCoreInterface.GetCoreDllName() => CORE_DLL_NAME;

        ITorritroLogWrapper ITorritroCoreInterface.GetTorritroLogWrapper() => new TorritroLogWrapper();

        ITorritroInitWrapper ITorritroCoreInterface.GetTorritroInitWrapper() => new TorritroInitWrapper();

        ITorritroSessionWrapper ITorritroCoreInterface.GetTorritroSessionWrapper() => new TorritroSessionWrapper();

        ITorritroDataReaderWrapper ITorritroCoreInterface.GetTorritroDataReaderWrapper() => new TorritroDataReaderWrapper();

        ITorritroDataWriterWrapper ITorritroCoreInterface.GetTorritroDataWriterWrapper() => new TorritroDataWriterWrapper();

        ITorritroGameplaySessionWrapper ITorritroCoreInterface.GetTorritroGameplaySessionWrapper() => new TorritroGameplaySessionWrapper();

        ITorritroRoomWrapper ITorritroCoreInterface.GetTorritroRoomWrapper() => new TorritroRoomWrapper();
    }
}
