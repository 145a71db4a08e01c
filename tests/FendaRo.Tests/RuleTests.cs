/*
 * Checks single rules of the video service without running it: how configuration is loaded and
 * backfilled, that every message type survives a write and read over a stream, where setup puts
 * the data folder, how frame numbers map to segment files, and how a failing upload is retried and
 * reported. Configurations and temporary folders come from the ServiceJobTests helpers. The upload
 * test points the service at the local Http listener and reads back the requests it recorded.
 */
using FendaRo;
using FendaRo.ComLib.Configuration;
using FendaRo.VideoStream;
using FFMpegCore;
using Newtonsoft.Json;
using Xunit;

namespace FendaRo.Tests;

public class RuleTests
{
    [Fact]
    public void Configuration_NetworkValuesMissingOrNotPositiveAreBackfilled_OthersKept()
    {
        var loader = new ConfigurationLoader();
        var cfg = loader.LoadConfiguration(new[]
        {
            "{\"Network\":{\"MessagePipeName\":\"m\",\"VideoUploadMaxRetryCount\":-1,\"VideoUploadTimeoutInSec\":7," +
            "\"StatusUpdateMaxRetryCount\":0},\"App\":{\"ConnectionTimeout\":0}}"
        });
        loader.FillMissingConfigurationsIfAny(cfg);

        var n = cfg.Network;
        // VideoUploadMaxRetryCount -1 and StatusUpdateMaxRetryCount 0 are not positive, so both
        // become 3. The missing backoff delays become 2000 and the missing
        // StatusUploadTimeoutInSec becomes 15, while the positive 7 stays. App's ConnectionTimeout
        // of 0 is left at 0, so the backfill reaches only Network values.
        Assert.Equal((3, 2000, 7, 3, 2000, 15), (n.VideoUploadMaxRetryCount, n.VideoUploadExpoInitialBackoffDelay,
            n.VideoUploadTimeoutInSec, n.StatusUpdateMaxRetryCount, n.StatusUpdateExpoInitialBackoffDelay, n.StatusUploadTimeoutInSec));
        Assert.Equal("m", n.MessagePipeName);
        Assert.Equal(0, cfg.App.ConnectionTimeout);
    }

    [Fact]
    public void Configuration_BrokenJsonFallsBackToDefaults()
    {
        // Unparseable text gives the built-in defaults rather than an exception, as the pipe name
        // and the 1280 width show.
        var cfg = new ConfigurationLoader().LoadConfiguration(new[] { "{not json" });
        Assert.Equal("TorritroMessages", cfg.Network.MessagePipeName);
        Assert.Equal(1280, cfg.Video.Width);
    }

    [Fact]
    public async Task Messages_EachTypeIsReadBackFromItsBytes_AndATruncatedStreamThrows()
    {
        var stream = new MemoryStream();
        var writer = new MessageStreamHandler(stream);
        var highlight = new HighlightPayload { StartFrame = 7, EndFrame = 301, HighlightId = "hé-1", PublishUrl = "http://127.0.0.1/u?s=1" };
        var update = new VideoConfigUpdatePayload { CaptureDuration = 45, ApiUpdateUploadUrl = "http://127.0.0.1/s", AppToken = "" };
        // One message is written per enum value, in enum order; only CaptureHighlight and
        // UpdateConfig carry a payload, and the rest send null.
        foreach (var type in Enum.GetValues<VideoMessageType>())
            await writer.WriteMessage(new VideoMessage { MessageType = type,
                Payload = type == VideoMessageType.CaptureHighlight ? highlight : type == VideoMessageType.UpdateConfig ? update : null });

        var bytes = stream.ToArray();
        var reader = new MessageStreamHandler(new MemoryStream(bytes));
        foreach (var type in Enum.GetValues<VideoMessageType>())
        {
            var message = await reader.ReadMessage(CancellationToken.None);
            Assert.Equal(type, message.MessageType);
            var expected = type == VideoMessageType.CaptureHighlight ? (object)highlight : type == VideoMessageType.UpdateConfig ? update : null;
            // Payloads are compared as JSON text, so a null payload must read back as null and the
            // others must match field for field.
            Assert.Equal(JsonConvert.SerializeObject(expected), JsonConvert.SerializeObject(message.Payload));
        }

        // This prefix holds the two payload-free messages that come first in full, so the third
        // read runs out of bytes partway and must throw IncompleteReadException.
        var truncated = new MessageStreamHandler(new MemoryStream(bytes, 0, 4 + 4 + 4 + 4 + 2));
        await truncated.ReadMessage(CancellationToken.None); // StartCapture
        await truncated.ReadMessage(CancellationToken.None); // StopCapture
        await Assert.ThrowsAsync<IncompleteReadException>(() => truncated.ReadMessage(CancellationToken.None));
    }

    [Fact]
    public void Setup_DefaultDataFolderIsFendaRoInTheLocalDataFolder_MadeWhenMissing()
    {
        // On Unix, .NET takes the local application data folder from XDG_DATA_HOME, so a fresh
        // folder there shows where Install puts the data; finally restores the old value even if
        // Install throws.
        var (data, kept) = (ServiceJobTests.NewDir(), Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        var cfg = new ConfigurationLoader().LoadConfiguration(Array.Empty<string>());
        try { new VideoSetup(cfg).Install(); }
        finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", kept); }
        Assert.Equal(Path.Combine(data, "FendaRo"), cfg.App.ApplicationPersistentDataPath);
        Assert.True(Directory.Exists(Path.Combine(data, "FendaRo", "videos")));
    }

    [Fact]
    public void Frames_MapToSegmentsCountedFromOne_AndAMissingSegmentFailsTheRange()
    {
        var cfg = ServiceJobTests.Config(ServiceJobTests.NewDir());
        cfg.Video.FrameRate = 30;
        cfg.Video.CapturingTime = 10;
        cfg.Directory.VideosFolderPath = Directory.CreateDirectory(cfg.App.ApplicationPersistentDataPath).FullName;
        foreach (var i in new[] { 0, 1, 3 })
            File.WriteAllText(Path.Combine(cfg.Directory.VideosFolderPath, $"SES-9-SEG-{i:D9}.mp4"), "");
        var recorder = new VideoRecorder(cfg, null, null, null);

        // At 30 fps and 10 s per segment a segment holds 300 frames, counted from 1, so frame f
        // lies in segment (f-1)/300. Frames 1..300 are all in segment 0, and frame 301 starts
        // segment 1. Frames 301..901 need segments 1, 2 and 3; segment 2 has no file, so the whole
        // range gives null.
        Assert.Equal(new[] { 0 }, recorder.GetVideoSegments("9", 1, 300).Select(s => s.SegmentNumber));
        Assert.Equal(new[] { 0, 1 }, recorder.GetVideoSegments("9", 300, 301).Select(s => s.SegmentNumber));
        Assert.Null(recorder.GetVideoSegments("9", 301, 901));
    }

    [Fact]
    public async Task Upload_RejectedOnEveryRetry_ReportsFailedAndThrows()
    {
        using var http = new Http { UploadCode = System.Net.HttpStatusCode.InternalServerError };
        var cfg = ServiceJobTests.Config(ServiceJobTests.NewDir(), http.Url + "status");
        new VideoSetup(cfg).Install();
        var segment = Path.Combine(cfg.Directory.VideosFolderPath, "SES-1-SEG-000000000.mp4");
        FFMpegArguments.FromFileInput("testsrc=size=32x24:rate=10", false, o => o.WithCustomArgument("-f lavfi"))
            .OutputToFile(segment, true, o => o.WithCustomArgument("-t 1 -pix_fmt yuv420p")).ProcessSynchronously();

        await Assert.ThrowsAsync<InvalidOperationException>(() => new VideoCreator(cfg)
            .CreateVideo("hl-f", http.Url + "upload/hl-f", 2, 8, new[] { new VideoFileData(segment, 0) }));

        // Config sets VideoUploadMaxRetryCount to 1, and the upload URL is tried twice before
        // CreateVideo throws. The status URL gets UPLOADING once, then FAILED twice.
        Assert.Equal(2, http.Got.Count(r => r.Path == "/upload/hl-f"));
        Assert.Equal(new[] { "UPLOADING", "FAILED", "FAILED" }, http.Statuses("/status"));
    }
}
