/*
 * Quits the application after a delay without blocking: the discarded task awaits Task.Delay for
 * the given milliseconds, then calls Application.Quit.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace DrareRix
{
    internal class QuitProcess
    {
        public static void WaitAndQuitAfterAWhile(TorritroManager torritroManager, int millisecondsToWait)
        {
            _ = DoWaitAndQuitApplication(torritroManager, millisecondsToWait);
        }

        private static async Task DoWaitAndQuitApplication(TorritroManager torritroManager, int millisecondsToWait)
        {
            await Task.Delay(millisecondsToWait);
            Application.Quit();
        }
    }
}
