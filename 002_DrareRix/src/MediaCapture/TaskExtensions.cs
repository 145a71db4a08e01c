/*
 * Runs a task fire-and-forget, awaiting it in the background only to catch and drop any exception
 * it throws.
 */
using System.Threading.Tasks;

namespace DrareRix.MediaCapture
{
    internal static class TaskExtensions
    {
        public static void Forget(this Task task)
        {
            // A task that already finished without fault needs no await.
            if (!task.IsCompleted || task.IsFaulted)
                _ = ForgetAwaited(task);
        }

        internal static async Task ForgetAwaited(Task awaitedTask)
        {
            try { await awaitedTask.ConfigureAwait(false); } catch { /* no op */ }
        }
    }
}
