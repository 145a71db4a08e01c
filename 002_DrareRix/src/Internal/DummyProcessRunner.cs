using System;
using DrareRix.MediaCapture;

namespace DrareRix.Internal
{
    /// <summary>
    /// Placeholder process runner used before the real platform service is ready; no process is
    /// started.
    /// </summary>
    internal class DummyProcessRunner : IProcessRunner
    {
        public void Initialize(string path, string args, string options, Action<string> errorCallback = null)
        {
            TorritroLogManager.LogInfo($"DummyProcessRunner Initialize");
        }

        public void StartProcess()
        {
            TorritroLogManager.LogInfo($"DummyProcessRunner StartProcess");
        }

        public bool IsRunning()
        {
            return false;
        }

        public void StopProcess()
        {
            TorritroLogManager.LogInfo($"DummyProcessRunner StopProcess");
        }
    }
}
