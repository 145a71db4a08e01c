/*
 * Records raw RGB frames from a named pipe through ffmpeg into fixed-length segment files for the
 * current recording session. It trims the oldest segments in the background and maps frame ranges
 * back to segment files. StartCapture and StopCapture are paired through the IsCapturing flag and
 * the lifecycle semaphore. Start waits on the semaphore before running ffmpeg; stop cancels the
 * recording token, bumps the pipe connection number and releases the semaphore. Each run starts a
 * new session, runs the trimming loop on the same token, and schedules deletion of the previous
 * session's files. StartCapture returns only after ffmpeg and the trimming loop have both ended.
 */
using FFMpegCore;
using FFMpegCore.Enums;
using FendaRo.ComLib.Configuration;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

namespace FendaRo
{
    public class VideoRecorder
    {
        /// <summary>
        /// Holds 0 or 1 and is changed only through Interlocked, which needs a field rather than a
        /// property.
        /// </summary>
        private long IsCapturing;

        private VideoServiceConfiguration Configuration { get; set; }
        private GarbageCleaner GarbageCleaner { get; set; }
        private ServiceLifecycle ServiceLifecycle { get; set; }
        private RecordingSessionManager RecordingSessionManager { get; set; }
        private CancellationTokenSource? RecordingCancellationSource { get; set; }
        /// <summary>
        /// Appended to the pipe name and increased on each stop, so successive runs read from pipes
        /// such as name_0, then name_1.
        /// </summary>
        private int ConnectionNumber { get; set; }

        public VideoRecorder(VideoServiceConfiguration configuration, GarbageCleaner garbageCleaner,
            ServiceLifecycle serviceLifecycle, RecordingSessionManager recordingSessionManager)
        {
            Configuration = configuration;
            this.GarbageCleaner = garbageCleaner;
            this.ServiceLifecycle = serviceLifecycle;
            this.RecordingSessionManager = recordingSessionManager;
        }

        public void UpdateVideoConfiguration(VideoServiceConfiguration configuration)
        {
            Serilog.Log.Information("VideoRecorder: UpdateVideoConfiguration");
            Configuration = configuration;
        }

        public async Task StartCapture()
        {
            // Only the caller that flips 0 to 1 continues; a second StartCapture during a capture
            // returns at once.
            if (Interlocked.CompareExchange(ref IsCapturing, 1, 0) == 1)
                return;

            Serilog.Log.Information("Starting capture...");
            var autoMaintainTask = Task.CompletedTask;
            try
            {
                // Reads the previous session id before StartNewSession replaces it. On a first run
                // it is null, and all old videos are deleted immediately; otherwise deletion waits
                // CaptureDuration seconds.
                CleanOldCaptureRun(RecordingSessionManager.RecordingSessionId,
                    this.ServiceLifecycle.CancellationToken).Forget();

                RecordingSessionManager.StartNewSession();
                RecordingCancellationSource = new CancellationTokenSource();
                // LongRunning gives the loop its own thread. Unwrap makes autoMaintainTask follow
                // the whole async loop rather than only its start.
                autoMaintainTask = Task.Factory.StartNew(() => MaintainSegmentFiles(RecordingSessionManager.RecordingSessionId,
                    RecordingCancellationSource.Token), RecordingCancellationSource.Token,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
                try
                {
                    // Blocks this thread until the semaphore is available; StopCapture releases
                    // it.
                    this.ServiceLifecycle.Semaphore.WaitOne();
                    await CaptureSegments(RecordingCancellationSource.Token);
                }
                catch (OperationCanceledException)
                {
                    Serilog.Log.Debug("Recording cancelled.");
                }
            }
            finally
            {
                // Waiting here makes StartCapture finish only after the trimming loop sees
                // cancellation; that loop ends with TaskCanceledException from Task.Delay, which is
                // its normal end, while its other exceptions propagate.
                try { await autoMaintainTask; } catch (OperationCanceledException) { }
            }
        }

        private async Task CaptureSegments(CancellationToken token)
        {
            // Uses the current connection number, so it matches the pipe the client opens for this
            // run.
            var pipeName = $"{Configuration.Network.ImagePipeName}_{ConnectionNumber}";
            var recordingFormat = GetRecordingFormat(RecordingSessionManager.RecordingSessionId);
            // ffmpeg opens the client's pipe as a client: a Windows named pipe, or on other systems
            // the Unix socket that .NET's NamedPipeServerStream creates in the temp folder.
            var pipePath = OperatingSystem.IsWindows() ? $@"\\.\pipe\{pipeName}"
                : $"unix:{Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName)}";
            await FFMpegArguments
                .FromFileInput(pipePath, false, options => {
                    // Input is headerless rgb24 frames at the configured size and frame rate, so
                    // ffmpeg must be told the layout.
                    options.WithCustomArgument($"-f rawvideo -pixel_format rgb24 -video_size " +
                        $"{Configuration.Video.Width}x{Configuration.Video.Height}")
                    .WithFramerate(Configuration.Video.FrameRate)
                    .WithHardwareAcceleration(HardwareAccelerationDevice.Auto); })
                .OutputToFile(recordingFormat, true, options => options
                    .WithFramerate(Configuration.Video.FrameRate)
                    .WithCustomArgument($"-f segment " +
                    $" -reset_timestamps 1 -sc_threshold 0 -g" +
                    $" {Configuration.Video.CapturingTime} " +
                    $"-force_key_frames \"expr:gte(t, n_forced * {Configuration.Video.CapturingTime})\" " +
                    $"-segment_time {Configuration.Video.CapturingTime}")
                    // Copy did not work here, from processor it is a png If we set output to rawVideo don't compress to  mp4.
                    .WithVideoCodec(Configuration.Video.VideoCodec)
                    .WithSpeedPreset(Speed.UltraFast)
                    .WithConstantRateFactor(Configuration.Video.ConstantRateFactor)
                    .UsingThreads(Configuration.Video.VideoProcessingThreadsCount)
                    .ForcePixelFormat(Configuration.Video.ImageFormat))
                .CancellableThrough(token, 0).NotifyOnError(e => { Serilog.Log.Error(e); })
                .WithLogLevel(FFMpegLogLevel.Error)
                .ProcessAsynchronously(true, null).ConfigureAwait(false);
        }

        public async Task WaitForFrames()
        {
           // With CapturingTime 10 this waits 20 s, about two segments.
           await Task.Delay(TimeSpan.FromSeconds(
                Configuration.Video.CapturingTime * 2));
        }

        public ICollection<VideoFileData>? GetVideoSegments(string sessionId, int startFrame,
            int endFrame)
        {
            // Frame numbers are treated as starting at 1. At 30 fps with 10 s segments,
            // framesPerSegment is 300. For frames 250 to 650, oldSegment is 249/300 = 0 and
            // currentSegment is 649/300 = 2, so segments 0, 1 and 2 are collected.
            var framesPerSegment = Configuration.Video.FrameRate *
                Configuration.Video.CapturingTime;
            var oldSegment = (int)((startFrame - 1) / framesPerSegment);
            var currentSegment = (int)((endFrame - 1) / framesPerSegment);
            List<VideoFileData> files = new();
            var recordingFormat = GetRecordingFormat(sessionId);
            for (var i = oldSegment; i <= currentSegment; ++i)
            {
                var segmentFilePath = FormatFilePath(recordingFormat, i);
                // A single missing file aborts the lookup with null rather than returning a
                // partial list.
                if (!File.Exists(segmentFilePath))
                {
                    Serilog.Log.Error("Video segment " +
                        segmentFilePath + " does not exist.");
                    return null;
                }

                files.Add(new VideoFileData(segmentFilePath, i));
            }

            return files;
        }

        private string GetRecordingFormat(string sessionId)
        {
            if (sessionId == null)
            {
                throw new ArgumentNullException(nameof(sessionId));
            }

            // The configured segment format is prefixed with SES-{sessionId}-, which keeps each
            // session's files apart in the shared videos folder.
            return Path.Combine(Configuration.Directory.VideosFolderPath,
                $"SES-{sessionId}-{Configuration.Video.SegmentFileNameFormat}");
        }
        private string FormatFilePath(string recordingFormat, int segmentIndex)
        {
            // Each %Nd token becomes the index zero-padded to N digits, for example %03d with
            // index 7 gives 007. A bare %d has no digits, so it is left unchanged.
            var regex = new Regex(@"%(\d+)d");
            return regex.Replace(recordingFormat, match => {
                var paddingDigits = int.Parse(match.Groups[1].Value);
                return segmentIndex.ToString($"D{paddingDigits}");
            });
        }
        public void StopCapture()
        {
            // Only the 1 to 0 transition proceeds, so repeated stops do nothing and the semaphore
            // is released once per capture.
            if (Interlocked.CompareExchange(ref IsCapturing, 0, 1) == 1)
            {
                Serilog.Log.Information("Stopping capture...");
                if (RecordingCancellationSource != null)
                {
                    if (RecordingCancellationSource.Token.CanBeCanceled)
                    {
                        try {
                            // Cancel runs the registered callbacks and wraps their exceptions in
                            // an AggregateException. An ffmpeg process that has already exited is
                            // logged and ignored; anything else is rethrown.
                            RecordingCancellationSource?.Cancel();
                        }
                        catch(AggregateException e)
                        {
                            if (e.InnerException is Instances.Exceptions.InstanceProcessAlreadyExitedException)
                                Serilog.Log.Debug("FFMPEG service already closed itself, this exception can be ignored.");
                            else
                                throw;
                        }
                        RecordingCancellationSource?.Dispose();
                    }
                }
                // The next StartCapture reads from a new pipe name.
                ConnectionNumber += 1;
                this.ServiceLifecycle.Semaphore.Release();
            }
        }

        public async Task MaintainSegmentFiles(string sessionId,
            CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Normally ends by throwing TaskCanceledException here when the token is
                // cancelled, which StartCapture swallows.
                await Task.Delay(TimeSpan.FromSeconds(
                    Configuration.Video.CapturingTime * 2), token);

                // For example, 60 s kept with 10 s segments allows 6 files.
                var maxSegmentCount = Configuration.Video.SaveTotalDurationInSeconds /
                    Configuration.Video.CapturingTime;

                // The SEG-*.mp4 pattern is fixed here, independent of SegmentFileNameFormat. Files
                // are ordered oldest first by creation time.
                var files = Directory.EnumerateFiles(Configuration.Directory.VideosFolderPath, $"SES-{sessionId}-SEG-*.mp4")
                      .Select(file => new FileInfo(file))
                      .OrderBy(fi => fi.CreationTime)
                      .ToList();

                // Deletes from the front of the list until the count reaches the cap; with 9 files
                // and a cap of 6, indexes 0, 1 and 2 are removed.
                for (var fileCount = files.Count; fileCount > maxSegmentCount; --fileCount)
                {
                    File.Delete(files[files.Count - fileCount].FullName);
                }
            }
        }

        private async Task CleanOldCaptureRun(string? sessionId, CancellationToken token)
        {
            // Null only when no session has been started before this run.
            if (sessionId == null)
            {
                GarbageCleaner.DeleteAllOldVideos(null);
                return;
            }

            // Task.Delay throws when the token is cancelled during the wait, so the check below
            // covers only a cancellation right after it.
            await Task.Delay(TimeSpan.FromSeconds(Configuration.Video.CaptureDuration), token);
            if (token.IsCancellationRequested) return;
           
            GarbageCleaner.DeleteAllOldVideos(sessionId);
        }
    }
}
