/*
 * Sits between the message bus and the recorder, video creator and garbage cleaner. It forwards
 * capture start and stop, and pushes configuration updates into all three components. It also
 * turns a highlight's frame range into a video. MakeVideo validates the payload, waits for the
 * recorder to write recent frames, and looks up the segment files of the current session. It then
 * hands them to the creator, or logs and returns when none are found.
 */
using FendaRo.ComLib.Configuration;

namespace FendaRo
{
    public class VideoProcessor
    {
        private VideoServiceConfiguration Configuration { get; set; }
        private VideoCreator VideoCreator { get; set; }
        private VideoRecorder VideoRecorder { get; set; }
        private GarbageCleaner GarbageCleaner { get; set; }
        private RecordingSessionManager RecordingSessionManager { get; set; }

        public VideoProcessor(VideoServiceConfiguration configuration, VideoCreator videoCreator,
            VideoRecorder videoRecorder, GarbageCleaner garbageCleaner, RecordingSessionManager recordingSessionManager)
        {
            this.VideoCreator = videoCreator;
            this.VideoRecorder = videoRecorder;
            this.GarbageCleaner = garbageCleaner;
            this.RecordingSessionManager = recordingSessionManager;
            Configuration = configuration;
        }

        public void UpdateConfiguration(VideoConfigUpdatePayload videoConfigUpdatePayload)
        {
            Serilog.Log.Information(videoConfigUpdatePayload.ToString());
            Configuration.App.AppToken = videoConfigUpdatePayload.AppToken;
            Configuration.Network.ApiUpdateUploadUrl = videoConfigUpdatePayload.ApiUpdateUploadUrl;
            Configuration.Video.CaptureDuration = videoConfigUpdatePayload.CaptureDuration;
            // Keeps twice the capture length; for example a 30 s capture keeps 60 s, which
            // MaintainSegmentFiles divides by CapturingTime to get its file cap.
            Configuration.Video.SaveTotalDurationInSeconds = videoConfigUpdatePayload.CaptureDuration * 2;
            // Each component receives the same configuration object, already mutated above.
            VideoCreator.UpdateVideoConfiguration(Configuration);
            VideoRecorder.UpdateVideoConfiguration(Configuration);
            GarbageCleaner.UpdateVideoConfiguration(Configuration);
        }
        public async Task MakeVideo(HighlightPayload highlightPayload)
        {
            Serilog.Log.Information($"MakeVideo {highlightPayload}");

            // Thrown inside an async method, so these failures surface on the returned task rather
            // than at the call.
            if (highlightPayload == null)
            {
                throw new ArgumentNullException(nameof(highlightPayload));
            }
            if (highlightPayload.HighlightId == null)
            {
                throw new ArgumentNullException(nameof(highlightPayload.HighlightId));
            }
            if (highlightPayload.PublishUrl == null)
            {
                throw new ArgumentNullException(nameof(highlightPayload.PublishUrl));
            }

            // Waits two segment lengths so the segment holding EndFrame has time to be written
            // before the lookup.
            await VideoRecorder.WaitForFrames().ConfigureAwait(false);

            // Read after the wait, so if a new capture started meanwhile, the segments are sought
            // in the new session.
            var sessionId = RecordingSessionManager.RecordingSessionId;
            var segments = VideoRecorder.GetVideoSegments(sessionId,
                highlightPayload.StartFrame, highlightPayload.EndFrame);
            // GetVideoSegments returns null as soon as any segment in the range is missing.
            if (segments == null || !segments.Any())
            {
                Serilog.Log.Warning($"No video segments found between frames start:" +
                    $" {highlightPayload.StartFrame} end: {highlightPayload.EndFrame}.");
                return;
            }

            await VideoCreator.CreateVideo(highlightPayload.HighlightId, highlightPayload.PublishUrl,
                highlightPayload.StartFrame, highlightPayload.EndFrame, segments).ConfigureAwait(false);
        }

        public async Task StartCapture()
        {
            await this.VideoRecorder.StartCapture().ConfigureAwait(false);
        }
        public void StopCapture()
        {
            this.VideoRecorder.StopCapture();
        }

        public void CleanVideoGarbage()
        {
            // Passes a null session id, as CleanOldCaptureRun does when no session has existed
            // yet.
            GarbageCleaner.DeleteAllOldVideos(null);
        }
    }
}
