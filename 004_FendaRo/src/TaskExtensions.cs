using System;
using System.Threading.Tasks;

namespace FendaRo
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run without awaiting it. Any exception it throws is observed and discarded,
        /// so it is never rethrown.
        /// </summary>
        public static void Forget(this Task task)
        {
            // A task that already completed successfully needs no observation. Cancelled and
            // faulted tasks are still awaited so that their exception is consumed.
            if (!task.IsCompleted || task.IsFaulted)
            {
                _ = ForgetAwaited(task);
            }

            // Allocate the async/await state machine only when needed for performance reasons.
            static async Task ForgetAwaited(Task task)
            {
                try
                {
                    // No need to resume on the original SynchronizationContext, so use ConfigureAwait(false)
                    await task.ConfigureAwait(false);
                }
                catch
                {
                    // Nothing to do here
                }
            }
        }
    }
}
