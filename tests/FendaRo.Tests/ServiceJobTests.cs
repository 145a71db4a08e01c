/*
 * Runs the whole video service in this process through Program.Main, with its configuration passed
 * as one JSON argument, and drives it as a client would. Messages go in over a named pipe the
 * service listens on, and raw frames go over an image pipe the test serves. Results are read from
 * the log file, from the segment files in the videos folder and from the requests a local
 * HttpListener records. Service wraps one running instance, Config builds a small, fast
 * configuration for it, and Http stands in for the upload and status endpoints.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using FendaRo;
using FendaRo.ComLib.Configuration;
using FendaRo.VideoStream;
using FFMpegCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaRo.Tests;

/// <summary>The video service started through Program.Main, driven by a client as the game drives it.</summary>
public class ServiceJobTests
{
    [Fact]
    public void StartsFromJsonMakesFoldersAndLog_AndStopsWhenNoClientConnects()
    {
        // With a one-second connection timeout and no client, Main has to return on its own; the
        // folders still exist afterwards, so they are made without any capture.
        var s = new Service(connectionTimeout: 1);
        Assert.True(s.Stopped(15));
        foreach (var folder in new[] { "videos", "tmp", "work" })
            Assert.True(Directory.Exists(Path.Combine(s.Dir, folder)));
        Assert.Contains("No clients connected", s.Log());
    }

    [Fact]
    public async Task ReadsAClientToItsEnd_ThenWaitsAgainAndStopsOnInactivity()
    {
        var s = new Service();
        await s.Connect();
        await s.Send(VideoMessageType.StopCapture);
        // Disposing the client's end is the client disconnecting. The log must show this before
        // the inactivity stop, and must contain no error line.
        s.Pipe.Dispose();
        Assert.True(s.Stopped(15));
        var log = s.Log();
        Assert.True(log.IndexOf("Client disconnected.") < log.IndexOf("No clients connected"));
        Assert.DoesNotContain("[ERR]", log);
    }

    [Fact]
    public async Task StartCaptureRecordsFramesIntoSegments_StopCaptureEndsFfmpeg()
    {
        var s = new Service();
        // The test is the server of the image pipe and the service connects to it as a client; the
        // suffix is the capture's number, 0 for the first capture and 1 for the second.
        using var image = s.ImagePipe(0);
        await s.Connect();
        await s.Send(VideoMessageType.StartCapture);
        await s.Frames(image, 25);
        // At 10 fps with one-second segments, 25 frames fill two segments and start a third, so
        // three files appear once encoding catches up.
        await Until(() => s.Segments().Length >= 3);
        Assert.All(s.Segments(), f => Assert.Matches(@"^SES-\d+-SEG-\d{9}\.mp4$", Path.GetFileName(f)));

        await s.Send(VideoMessageType.StopCapture);
        // Once capture stops, the service drops its end of the image pipe and a write fails; 100
        // frames sent 50 ms apart give it about 5 s to do so.
        await Assert.ThrowsAnyAsync<IOException>(() => s.Frames(image, 100, 50));
        await s.Send(VideoMessageType.Shutdown);
        Assert.True(s.Stopped(10));
        Assert.Contains("[DBG] Recording cancelled.", s.Log());
    }

    [Fact]
    public async Task HighlightIsCutUploadedAndReported_ToTheUrlAndTokenOfUpdateConfig()
    {
        using var http = new Http();
        var s = new Service(statusUrl: http.Url + "status");
        using var image = s.ImagePipe(0);
        await s.Connect();
        await s.Send(VideoMessageType.StartCapture);
        await s.Frames(image, 25);
        // UpdateConfig replaces the status URL and token given at start, so every status request
        // must reach /status2 with tok2 and none may reach the starting /status.
        await s.Send(VideoMessageType.UpdateConfig, new VideoConfigUpdatePayload
            { CaptureDuration = 3, ApiUpdateUploadUrl = http.Url + "status2", AppToken = "tok2" });
        await s.Send(VideoMessageType.CaptureHighlight, new HighlightPayload
            { StartFrame = 6, EndFrame = 16, HighlightId = "hl-1", PublishUrl = http.Url + "upload/hl-1" });

        await Until(() => http.Statuses("/status2").Contains("UPLOADED"));
        Assert.Equal(new[] { "UPLOADING", "UPLOADED" }, http.Statuses("/status2"));
        Assert.All(http.Got.Where(r => r.Path == "/status2"), r => Assert.Equal("Bearer tok2", r.Auth));
        Assert.Empty(http.Statuses("/status"));
        var clip = Path.Combine(s.Dir, "clip.mp4");
        File.WriteAllBytes(clip, http.Got.Single(r => r.Path == "/upload/hl-1").Body);
        // Frames 6..16 at 10 fps out of the two joined 1 s segments: a 1 s clip.
        Assert.InRange(FFProbe.Analyse(clip).Duration.TotalSeconds, 0.8, 1.2);
        Assert.False(File.Exists(Path.Combine(s.Dir, "videos", "hl-1.mp4")));

        await s.Send(VideoMessageType.Shutdown);
        Assert.True(s.Stopped(10));
    }

    [Fact]
    public async Task OldSegmentsAreTrimmed_OldSessionIsCleaned_AndShutdownEmptiesVideos()
    {
        // Only 2 s of one-second segments are kept, so older files must be deleted: 60 frames make
        // six segments, and the count has to fall back to two or fewer.
        var s = new Service(keepSeconds: 2);
        using var first = s.ImagePipe(0);
        await s.Connect();
        await s.Send(VideoMessageType.StartCapture);
        await s.Frames(first, 60);
        await Until(() => s.Segments().Length > 2);
        // File names look like SES-<session>-SEG-<number>.mp4, so the second dash-separated part
        // is the session id.
        var firstSession = Path.GetFileName(s.Segments()[0]).Split('-')[1];
        await Until(() => s.Segments().Length <= 2);

        await s.Send(VideoMessageType.StopCapture);
        using var second = s.ImagePipe(1);
        await s.Send(VideoMessageType.StartCapture);
        await s.Frames(second, 15);
        // After the second capture starts, every file of the first session must be removed while
        // the new session writes its own.
        await Until(() => s.Segments().Length > 0 && s.Segments().All(f => !f.Contains($"SES-{firstSession}-")));

        await s.Send(VideoMessageType.Shutdown);
        Assert.True(s.Stopped(10));
        Assert.Empty(Directory.GetFiles(Path.Combine(s.Dir, "videos")));
    }

    [Fact]
    public async Task ShutdownMessageStopsTheServiceWhileAClientIsConnected()
    {
        // A 60 s connection timeout rules out a timeout stop, so only the Shutdown message can end
        // Main within 5 s.
        var s = new Service(connectionTimeout: 60);
        await s.Connect();
        await s.Send(VideoMessageType.Shutdown);
        Assert.True(s.Stopped(5));
    }

    /// <summary>
    /// Polls every 100 ms until the condition holds or the time runs out, then asserts it once
    /// more, so a timeout fails the test.
    /// </summary>
    internal static async Task Until(Func<bool> condition, int seconds = 20)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition() && DateTime.UtcNow < end;)
            await Task.Delay(100);
        Assert.True(condition());
    }

    /// <summary>
    /// Tiny 32x24 frames of 3 bytes per pixel at 10 fps, in one-second segments, keep ffmpeg fast.
    /// The pipe names end with the folder's name, so each run gets pipes of its own. The relative
    /// folder and log paths are found under ApplicationPersistentDataPath by the tests.
    /// </summary>
    internal static VideoServiceConfiguration Config(string dir, string statusUrl = "http://127.0.0.1:9/status") => new()
    {
        Video = new VideoCaptureSettings
        {
            Width = 32, Height = 24, PixelBytes = 3, FrameRate = 10, CapturingTime = 1, CaptureDuration = 1,
            SaveTotalDurationInSeconds = 10, ConstantRateFactor = 28, VideoCodec = "libx264",
            ImageFormat = "yuv420p", VideoProcessingThreadsCount = 1, SegmentFileNameFormat = "SEG-%09d.mp4",
        },
        Directory = new DirectorySettings { VideosFolderPath = "videos", BinaryFolderPath = "", TmpFolderPath = "tmp", WorkFolderPath = "work" },
        Log = new LogSettings { LogFilePath = "video-log.txt", SaveLogsForXDays = 1, LogLevel = 1, ManageLogsBy = 0 },
        Network = new NetworkSettings
        {
            MessagePipeName = "fm" + Path.GetFileName(dir), ImagePipeName = "fi" + Path.GetFileName(dir), ApiUpdateUploadUrl = statusUrl,
            VideoUploadMaxRetryCount = 1, VideoUploadExpoInitialBackoffDelay = 1, VideoUploadTimeoutInSec = 10,
            StatusUpdateMaxRetryCount = 1, StatusUpdateExpoInitialBackoffDelay = 1, StatusUploadTimeoutInSec = 10,
        },
        App = new ApplicationSettings { ApplicationPersistentDataPath = dir, AppToken = "tok", ConnectionTimeout = 10, DisconnectTimeout = 0, InactivityTimeout = 1 },
    };

    /// <summary>
    /// Builds a path under the temp folder named by eight hex digits of a new Guid; the folder
    /// itself is not created here.
    /// </summary>
    internal static string NewDir() => Path.Combine(Path.GetTempPath(), "fendaro-tests", Guid.NewGuid().ToString("N")[..8]);

    /// <summary>Program.Main on its own thread, plus the client end of its message pipe.</summary>
    private sealed class Service
    {
        public readonly string Dir = NewDir();
        public readonly VideoServiceConfiguration Cfg;
        public NamedPipeClientStream Pipe;
        private MessageStreamHandler Handler;
        private readonly Task Main;

        /// <summary>
        /// Main runs on a pool thread for the life of the test and reads the serialized Cfg as its
        /// only argument.
        /// </summary>
        public Service(int connectionTimeout = 10, string statusUrl = "http://127.0.0.1:9/status", float keepSeconds = 10)
        {
            Cfg = Config(Dir, statusUrl);
            Cfg.App.ConnectionTimeout = connectionTimeout;
            Cfg.Video.SaveTotalDurationInSeconds = keepSeconds;
            var json = JsonConvert.SerializeObject(Cfg);
            Main = Task.Run(() => Program.Main(new[] { json }));
        }

        public async Task Connect()
        {
            // The service owns the message pipe; this client only writes to it and waits up to 10
            // s for the server to appear.
            Pipe = new NamedPipeClientStream(".", Cfg.Network.MessagePipeName, PipeDirection.Out, PipeOptions.Asynchronous);
            await Pipe.ConnectAsync(10000);
            Handler = new MessageStreamHandler(Pipe);
        }

        public Task Send(VideoMessageType type, object payload = null)
            => Handler.WriteMessage(new VideoMessage { MessageType = type, Payload = payload });

        public NamedPipeServerStream ImagePipe(int connection)
            => new($"{Cfg.Network.ImagePipeName}_{connection}", PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        /// <summary>
        /// Waits up to 15 s for the service to connect, then writes count frames of Width*Height*3
        /// bytes. Each frame is filled with i*8, so neighbouring frames differ; the byte cast
        /// wraps, so frame 32 is 0 again.
        /// </summary>
        public async Task Frames(NamedPipeServerStream image, int count, int delayMs = 0)
        {
            if (!image.IsConnected)
                await image.WaitForConnectionAsync(new CancellationTokenSource(15000).Token);
            var frame = new byte[Cfg.Video.Width * Cfg.Video.Height * 3];
            for (var i = 0; i < count; i++)
            {
                Array.Fill(frame, (byte)(i * 8));
                await image.WriteAsync(frame);
                await Task.Delay(delayMs);
            }
        }

        public string[] Segments() => Directory.GetFiles(Path.Combine(Dir, "videos"), "SES-*-SEG-*.mp4");

        /// <summary>
        /// True when Main has returned in time; if Main threw, Wait rethrows that as an
        /// AggregateException.
        /// </summary>
        public bool Stopped(int seconds) => Main.Wait(seconds * 1000);

        public string Log() => File.ReadAllText(Path.Combine(Dir, "video-log.txt"));
    }
}

/// <summary>A listener on 127.0.0.1 that records every request and answers uploads with UploadCode.</summary>
internal sealed class Http : IDisposable
{
    private readonly HttpListener Listener = new();
    public readonly string Url;
    public readonly ConcurrentQueue<(string Path, string Auth, byte[] Body)> Got = new();
    public HttpStatusCode UploadCode = HttpStatusCode.OK;

    public Http()
    {
        // Binding port 0 lets the system pick a free loopback port, which is read and then freed
        // for the HttpListener prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        Listener.Prefixes.Add(Url);
        Listener.Start();
        _ = Serve();
    }

    private async Task Serve()
    {
        while (Listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
            try { context = await Listener.GetContextAsync(); } catch { return; }
            var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            var path = context.Request.Url.AbsolutePath;
            Got.Enqueue((path, context.Request.Headers["Authorization"], body.ToArray()));
            // Only paths under /upload answer with UploadCode; status and every other path get
            // 200.
            context.Response.StatusCode = (int)(path.StartsWith("/upload") ? UploadCode : HttpStatusCode.OK);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Reads the status field from each JSON body sent to the path, in arrival order.
    /// </summary>
    public string[] Statuses(string path) => Got.Where(r => r.Path == path)
        .Select(r => (string)JObject.Parse(System.Text.Encoding.UTF8.GetString(r.Body))["status"]).ToArray();

    public void Dispose() => Listener.Close();
}
