/*
 * Groups host operating-system services behind one interface: debug output, leveled logging with
 * replaceable callbacks, the video service executable path, the window handle and bringing the app
 * to the front.
 */
using System;

namespace DrareRix.Internal
{
    public interface IOSSystems
    {
        void NativeOutputDebugString(string message);
        void Log(string message);
        void LogWarning(string message);
        void LogError(string message);
        void SetLoggerCallbacks(Action<string> log, Action<string> logWarning, Action<string> logError);
        string GetRuntimeVideoServiceExePath();
        void BringAppToFront(bool isSupportBringToFront);
        void Clear();
        IntPtr GetWindowHandle();
    }
}
