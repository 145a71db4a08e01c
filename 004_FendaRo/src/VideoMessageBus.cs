/*
 * Routes video messages through a dataflow buffer linked to an action block, so Route handles them
 * one at a time in the order they were sent. Capture starts and highlight builds run as background
 * tasks held in a concurrent set. A fault in one of them goes to the exception monitor that
 * PropagateExceptions installs, or to the log when no monitor is set or it has already completed.
 * EmptyAndStop discards messages still waiting in the buffer and posts a stop. WaitForOnGoingTasks
 * awaits the tracked tasks before cleaning old videos.
 */
using FendaRo.ComLib.Configuration;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks.Dataflow;

namespace FendaRo
{
    public class VideoMessageBus
    {
        private BufferBlock<VideoMessage> MessageQueueBlock { get; set; }
        private ActionBlock<VideoMessage> RouteActionBlock { get; set; }
        /// <summary>
        /// Used as a set of running tasks: the byte value is never read.
        /// </summary>
        private ConcurrentDictionary<Task, byte> OnGoingTasks { get; set; }
        /// <summary>
        /// Null until PropagateExceptions first runs, and each call replaces it with a fresh
        /// monitor.
        /// </summary>
        private TaskCompletionSource? ExceptionMonitor { get; set; }
        private VideoProcessor VideoProcessor { get; set; }
        private ServiceLifecycle ServiceLifecycle { get; set; }
        /// <summary>
        /// Touched only inside Route, which runs serially, so it needs no locking.
        /// </summary>
        private bool IsBusActive { get; set; }
        public VideoMessageBus(VideoProcessor videoProcessor, ServiceLifecycle serviceLifecycle)
        {
            this.VideoProcessor = videoProcessor;
            this.ServiceLifecycle = serviceLifecycle;
            this.OnGoingTasks = new ConcurrentDictionary<Task, byte>();
            this.MessageQueueBlock = new BufferBlock<VideoMessage>();
            this.RouteActionBlock = new ActionBlock<VideoMessage>(Route);
            this.MessageQueueBlock.LinkTo(RouteActionBlock);
        }
        public async Task<bool> Send(VideoMessage videoMessage)
        {
            // Cancelled through the lifecycle token; the result is false if the buffer declines
            // the message.
            return await this.MessageQueueBlock.SendAsync(videoMessage, this.ServiceLifecycle.CancellationToken);
        }
        private void Route(VideoMessage videoMessage)
        {
            try
            {
                switch (videoMessage.MessageType)
                {
                    case VideoMessageType.StartCapture:
                        this.IsBusActive = true;
                        RunConcurrent(this.VideoProcessor.StartCapture());
                        return;
                    case VideoMessageType.StopCapture:
                        this.IsBusActive = false;
                        this.VideoProcessor.StopCapture();
                        return;
                    case VideoMessageType.CaptureHighlight:
                        // Highlights that arrive before a StartCapture, or after a StopCapture,
                        // are dropped without logging.
                        if (!this.IsBusActive) return;

                        // The as-cast yields null for any other payload type; MakeVideo then
                        // faults its task with ArgumentNullException, which RunConcurrent reports.
                        var highlightPayload = videoMessage?.Payload as HighlightPayload;
                        RunConcurrent(this.VideoProcessor.MakeVideo(highlightPayload));
                        return;
                    case VideoMessageType.Shutdown:
                        this.ServiceLifecycle.Stop();
                        return;
                    case VideoMessageType.UpdateConfig:
                        if (videoMessage?.Payload is VideoConfigUpdatePayload videoConfigUpdatePayload)
                            this.VideoProcessor.UpdateConfiguration(videoConfigUpdatePayload);
                        else
                            Serilog.Log.Error($"{videoMessage?.MessageType} was sent " +
                                "with null VideoServiceConfiguration payload!");
                        return;
                    default:
                        Serilog.Log.Warning($"Unhandled VideoMessageType: {videoMessage.MessageType}");
                        return;
                }
            }
            catch (Exception ex)
            {
                // Only failures thrown synchronously by a case land here. They reach the monitor
                // only when one is set and not yet completed.
                ExceptionMonitor?.TrySetException(ex);
            }
        }

        private void RunConcurrent(Task task)
        {
            // The task is added before its continuation is attached, so a task that has already
            // finished is still removed.
            this.OnGoingTasks.TryAdd(task, new());
            task.ContinueWith(t => {
                this.OnGoingTasks.TryRemove(t, out _);
                if (t.IsFaulted)
                {
                    if (t.Exception == null) return;

                    // TrySetException returns false once the monitor has completed, for example
                    // after an earlier fault or a cancellation, so the error is logged instead.
                    if (ExceptionMonitor == null ||
                        !ExceptionMonitor.TrySetException(t.Exception))
                    {
                        Serilog.Log.Error($"Exception thrown in" +
                        $" {nameof(VideoMessageBus)}: {t.Exception}");
                    }
                }
        });
        }

        /// <summary>
        /// Completes only by throwing: with the next background fault, or with
        /// TaskCanceledException when the token is cancelled. Callers must call it again to re-arm.
        /// </summary>
        public async Task PropagateExceptions(CancellationToken token)
        {
            var monitor = new TaskCompletionSource();
            ExceptionMonitor = monitor;
            using (token.Register(() => monitor.TrySetCanceled(token)))
                await monitor.Task;
        }

        public void EmptyAndStop()
        {
            _ = MessageQueueBlock.TryReceiveAll(out _);
            // Posted after clearing, so capture is stopped even if a StartCapture was still
            // queued.
            _ = MessageQueueBlock.Post(new VideoMessage { MessageType = VideoMessageType.StopCapture });
        }

        public async Task WaitForOnGoingTasks()
        {
            // Takes a snapshot of the keys, so tasks started later are not awaited. If any task
            // faulted, the await throws and the cleanup is skipped.
            await Task.WhenAll(OnGoingTasks.Keys);
            VideoProcessor.CleanVideoGarbage();
        }
    }
}
