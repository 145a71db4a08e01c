using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DrareRix;
using DrareRix.Internal;
using DrareRix.UnityScripts;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrareRix.Tests;

/// <summary>
/// The engine's part: what the scenes and Resources would hold for the SDK, and the frame loop.
/// </summary>
internal static class Host
{
    /// <summary>
    /// The one settings asset every session loads. Tests change some of its fields through
    /// Session.Configure, and Reset puts those back before each session and after each Dispose.
    /// </summary>
    public static readonly TorritroSettings Settings;

    /// <summary>
    /// Runs once, on the first use of Host (the first Session's call to Reset), so these assets are
    /// registered before any session looks them up by name.
    /// </summary>
    static Host()
    {
        Settings = ScriptableObject.CreateInstance<TorritroSettings>();
        Settings.gameName = "Solvenex";
        Settings.gameVersion = "1.0";
        Settings.platformUrl = "http://127.0.0.1:8085";
        Settings.torritroLogLevel = TorritroLogLevel.Log;
        Resources.Register("TorritroSettings", Settings);
        // The Session constructor loads this asset by the same name to fetch the init and session
        // wrappers.
        Resources.Register("TorritroCoreInterface", ScriptableObject.CreateInstance<TorritroCoreInterface>());
        Resources.CreatePrefab("TorritroUnityManager").AddComponent<TorritroInterfaceFactory>();
    }

    /// <summary>Resets the settings a test may change.</summary>
    public static void Reset()
    {
        // Only the fields and host state that tests change are restored here; gameName,
        // gameVersion, platformUrl and the log level keep the values set once in the static
        // constructor.
        Settings.apiKey = "local-api-key";
        Settings.runWithoutLauncher = true;
        Settings.launcherUserId = "steam-user";
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.isEditor = true; // quitting tears the SDK down at once (a player retries the quit later)
        // Undoes the media-capture test, which points persistent data at a temp folder, switches
        // to a Windows player and sets the video service path.
        Application.persistentDataPath = null;
        Environment.SetEnvironmentVariable("DRARERIX_VIDEO_SERVICE_PATH", null);
        // The media-capture test writes this file to turn core video off; deleting it keeps that
        // run command from reaching later sessions.
        var runCommands = Path.Combine(Application.streamingAssetsPath, "DrareRix", "RunCommands.json");
        if (File.Exists(runCommands)) File.Delete(runCommands);
    }

    /// <summary>
    /// Each tick is one engine frame; Frames(1) is what moves attributes buffered since the last
    /// tick into the recording, as the rule tests show.
    /// </summary>
    public static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++) EngineLoop.Tick();
    }

    /// <summary>Runs frames until the condition holds or the time is up.</summary>
    public static bool Until(Func<bool> condition, int seconds = 5)
    {
        // The deadline is wall-clock time, not frames. The condition is checked before each tick,
        // so a condition that is already true returns true with no frame run, and one still false
        // after the seconds pass returns false for the caller's Assert.True to fail on.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            EngineLoop.Tick();
            // Each frame sleeps at least 1 ms, so the default 5-second wait runs at most about
            // 5000 frames.
            Thread.Sleep(1);
        }
        return true;
    }

    /// <summary>Stand-in core's hook for the platform's pause (0), resume (1) and back-to-menu (2) requests.</summary>
    [DllImport("DrareRix-Win64-Release.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern TorritroResult torritro_StandIn_SendRequest(int request);
}

/// <summary>One SDK session as the game starts it (ND.LudeoManager), with what its callbacks received.</summary>
internal sealed class Session : IDisposable
{
    /// <summary>
    /// Set from the init callback; the constructor's wait and the tests' Until loops poll it for a
    /// non-null value.
    /// </summary>
    public TorritroInitSessionCallbackData? InitDone;
    /// <summary>
    /// Every other callback appends a tag here in arrival order, so tests can assert the exact
    /// sequence, e.g. consent, room-ready, selected, pause, resume, menu.
    /// </summary>
    public readonly List<string> Events = new List<string>();
    /// <summary>
    /// Filled only once init is done, because the logging callback is hooked after that wait; log
    /// lines from init itself are not collected.
    /// </summary>
    public readonly List<string> Logs = new List<string>();
    /// <summary>
    /// Id of the recording the gallery selects; ReadNewestRecording loads the recording with this
    /// id.
    /// </summary>
    public Guid? Selected;
    public TorritroRoom ReadyRoom;

    public Session(bool waitForInit = true)
    {
        // Reset runs before Configure, so a test's Configure changes survive into this session's
        // init instead of being wiped.
        Host.Reset();
        Configure?.Invoke();
        // Each test's session re-injects the core's wrappers (a game runs one session per process).
        var core = (DrareRix.UnityScripts.ITorritroCoreInterface)Resources.Load("TorritroCoreInterface");
        TorritroManager.InjectImplementation(core.GetTorritroInitWrapper(), core.GetTorritroSessionWrapper(), TorritroInitializeParams.Default);
        var callbacks = new TorritroManager.TorritroSessionCallbacks
        {
            onInitSessionDone = d => InitDone = d,
            onTorritroSelected = d => { Selected = d.torritroId; Events.Add("selected"); },
            onRoomReadyCallback = d => { ReadyRoom = d.torritroRoom; Events.Add("room-ready"); },
            onConsentUpdateCallback = d => Events.Add($"consent {d.canCreateTorritro} {d.canPlayTorritro}"),
            pauseGameCallback = () => Events.Add("pause"),
            resumeGameCallback = () => Events.Add("resume"),
            returnToMainMenuCallback = () => Events.Add("menu"),
        };
        // Returns at once. With waitForInit false, the caller reads Result and waits on InitDone
        // itself, since init can still fail later, as the API-key test shows.
        Result = TorritroManager.InitTorritroSession(callbacks);
        if (waitForInit)
        {
            Assert.Equal(TorritroResult.Success, Result);
            // Uses Until's default of 5 seconds; the media-capture test needs longer, so it passes
            // waitForInit false and waits 30.
            Assert.True(Host.Until(() => InitDone != null));
            // All three log levels go into the same Logs list, which tests search, e.g. for
            // "highlight taken".
            TorritroManager.SetLoggingCallback(Logs.Add, Logs.Add, Logs.Add);
        }
    }

    /// <summary>
    /// Static hook run inside the constructor after Reset, so it must be set before constructing a
    /// Session. Dispose clears it so it does not leak into the next test's session.
    /// </summary>
    public static Action Configure;
    public TorritroResult Result;
    /// <summary>
    /// Reads InitDone.Value, so it throws InvalidOperationException when init has not called back,
    /// and it is null when init failed, as with no API key.
    /// </summary>
    public TorritroSession S => InitDone.Value.torritroSession;

    /// <summary>
    /// Each helper here turns an SDK call that answers through a callback into a blocking call: it
    /// captures the callback data in a nullable local, ticks frames until that is set, asserts
    /// Success and returns the handle.
    /// </summary>
    public TorritroRoom OpenRoom(TorritroOpenRoomData data)
    {
        TorritroOpenRoomCallbackData? opened = null;
        S.OpenRoom(data, d => opened = d);
        Assert.True(Host.Until(() => opened != null));
        Assert.Equal(TorritroResult.Success, opened.Value.resultCode);
        return opened.Value.torritroRoom;
    }

    public TorritroGameplaySession AddPlayer(TorritroRoom room, string playerId)
    {
        TorritroRoomAddGamePlayerCallbackData? added = null;
        room.AddGamePlayer(new TorritroRoomAddGamePlayerData(playerId), d => added = d);
        Assert.True(Host.Until(() => added != null));
        Assert.Equal(TorritroResult.Success, added.Value.resultCode);
        return added.Value.torritroGameplaySession;
    }

    /// <summary>Opens the gallery (the newest recording in which gameplay began is selected) and reads that recording back.</summary>
    public TorritroDataReader ReadNewestRecording()
    {
        // Cleared first, so the wait below only ends on a selection made by this gallery opening.
        Selected = null;
        S.OpenGallery();
        Assert.True(Host.Until(() => Selected != null));
        TorritroGetTorritroCallbackData? got = null;
        S.GetTorritro(Selected.Value, d => got = d);
        Assert.True(Host.Until(() => got != null));
        Assert.Equal(TorritroResult.Success, got.Value.resultCode);
        return got.Value.torritroDataReader;
    }

    /// <summary>The application quits: the SDK's quit handler tears the session down.</summary>
    public void Dispose()
    {
        Application.Quit();
        Host.Frames(2);
        // Cleared after the teardown frames, so a later Session built without a Configure runs
        // with the default settings.
        Configure = null;
        Host.Reset();
    }
}

/// <summary>
/// Covers the main paths: session init, the room lifecycle, gameplay calls, recording and reading
/// back state objects, platform notifications, media capture and the no-launcher case. Each test
/// owns one Session, disposed at its end.
/// </summary>
public class SdkJobTests
{
    [Fact]
    public void InitSession_LoadsSettingsActivatesAndReportsInitDone()
    {
        using var s = new Session();
        Assert.Equal(TorritroResult.Success, s.InitDone.Value.resultCode);
        Assert.NotNull(s.S);
        Assert.False(s.InitDone.Value.isTorritroSelected);
        // The consent callback has already fired during init, reporting that creating and playing
        // are both allowed.
        Assert.Contains("consent True True", s.Events);
        // A second init while this session is live is refused with
        // TorritroManagerAlreadyInitialized, even with default callbacks.
        Assert.Equal(TorritroResult.TorritroManagerAlreadyInitialized, TorritroManager.InitTorritroSession(default));
    }

    [Fact]
    public void Room_OpensAddsAndRemovesAPlayerAndCloses()
    {
        using var s = new Session();
        var room = s.OpenRoom(new TorritroOpenRoomData("room-1"));
        // The room is active as soon as its open callback reports Success; the room-ready callback
        // is a separate event and is waited on below.
        Assert.Same(room, TorritroRoom.ActiveRoom);
        Assert.True(Host.Until(() => s.ReadyRoom != null));
        Assert.Same(room, s.ReadyRoom);

        var gameplay = s.AddPlayer(room, "p1");
        Assert.Equal(TorritroResult.Success, room.GetGamePlaySession("p1", out var found));
        Assert.Same(gameplay, found);

        TorritroRoomRemovePlayerCallbackData? removed = null;
        room.RemoveGameplayer(new TorritroRoomRemoveGamePlayerData("p1"), d => removed = d);
        Assert.True(Host.Until(() => removed != null));
        Assert.Equal(TorritroResult.Success, removed.Value.resultCode);
        // After removal, the player's gameplay session can no longer be found by id.
        Assert.Equal(TorritroResult.GameSessionNotFound, room.GetGamePlaySession("p1", out _));

        TorritroCloseRoomCallbackData? closed = null;
        // The string passed here is handed back in the close callback and read with
        // GetClientData<string>; the active room is cleared as well.
        room.CloseRoom(d => closed = d, "my-data");
        Assert.True(Host.Until(() => closed != null));
        Assert.Equal(TorritroResult.Success, closed.Value.resultCode);
        Assert.Equal("my-data", closed.Value.GetClientData<string>());
        Assert.Null(TorritroRoom.ActiveRoom);
    }

#pragma warning disable CS0618 // MarkHighlight is obsolete but still public
    [Fact]
    public void GameplaySession_BeginSendActionHighlightEndAndAbort()
    {
        using var s = new Session();
        var gameplay = s.AddPlayer(s.OpenRoom(new TorritroOpenRoomData("room-1")), "p1");
        var results = new List<string>();

        // Each result is awaited before the next call. The highlight is awaited through the log,
        // and its callback result is checked only in the final list.
        gameplay.Begin(d => results.Add($"begin {d.resultCode}"));
        Assert.True(Host.Until(() => results.Count == 1));
        gameplay.SendAction("jump");
        gameplay.MarkHighlight(d => results.Add($"highlight {d.resultCode} {d.GetClientData<int>()}"), 7);
        Assert.True(Host.Until(() => s.Logs.Any(l => l.Contains("highlight taken"))));
        gameplay.End(d => results.Add($"end {d.resultCode}"));
        Assert.True(Host.Until(() => results.Count == 3));
        gameplay.Begin(d => results.Add($"begin {d.resultCode}"));
        // Not asserted; the final list check fails if this begin never reported.
        Host.Until(() => results.Count == 4);
        // Abort ends the second gameplay run. The expected list shows the order: begin, highlight
        // with client data 7, end, begin, abort.
        gameplay.Abort(d => results.Add($"abort {d.resultCode}"));
        Assert.True(Host.Until(() => results.Count == 5));

        Assert.Equal(new[] { "begin Success", "highlight Success 7", "end Success", "begin Success", "abort Success" }, results);
    }
#pragma warning restore CS0618

    [Fact]
    public void StateObjects_WrittenThroughTheDataWriterOnTick()
    {
        using var s = new Session();
        var room = s.OpenRoom(new TorritroOpenRoomData("room-1"));
        // Begin is not awaited: the state objects below are written in the same frame, and the
        // recording is read after one tick.
        s.AddPlayer(room, "p1").Begin(d => { });
        Assert.Equal(TorritroResult.Success, room.CreateStateObject("Hero", out var hero));
        Assert.Equal(TorritroResult.Success, room.CreateStateObject("Arrow", out var arrow));
        hero.SetAttribute("hp", 42);
        Assert.Equal(TorritroResult.Success, hero.CreateOrGetStateComponent("Bag", out var bag));
        bag.SetAttribute("coins", 7);
        Assert.True(hero.BindPlayer("p1"));
        // Arrow is destroyed before the tick, so the recording holds only Hero, which
        // Assert.Single checks.
        Assert.Equal(TorritroResult.Success, arrow.DestroyStateObject());
        Assert.Equal(TorritroResult.Success, room.GetStateObject("Hero", hero.ObjectId, out var again));
        Assert.Equal(hero.ObjectId, again.ObjectId);
        // One frame moves the buffered attributes, the component and the binding into the
        // recording read below.
        Host.Frames(1);

        Assert.Equal(TorritroResult.Success, s.ReadNewestRecording().GetStateObjects(out var records));
        var record = Assert.Single(records);
        Assert.Equal("Hero", record.ObjectType);
        record.GetAllAttributes(out Dictionary<string, int> ints);
        Assert.Equal(42, ints["hp"]);
        // Components are read separately: GetAllComponents gives them by name, each with its own
        // attributes.
        record.GetAllComponents(out var components);
        components["Bag"].GetAllAttributes(out Dictionary<string, int> bagInts);
        Assert.Equal(7, bagInts["coins"]);
    }

    [Fact]
    public void Recording_ReadBackByIdAndRestored()
    {
        using var s = new Session();
        var room = s.OpenRoom(new TorritroOpenRoomData("room-1"));
        s.AddPlayer(room, "p1").Begin(d => { });
        room.CreateStateObject("Hero", out var hero);
        hero.SetAttribute("pos", new Vector3(1, 2, 3));
        Host.Frames(1);

        var reader = s.ReadNewestRecording();
        // The reader's id is the selected recording's Guid as a string, and its player is the one
        // added in this session.
        Assert.Equal(s.Selected.Value.ToString(), reader.TorritroId);
        Assert.Equal("p1", reader.PlayerId);
        reader.GetStateObjects(out var records);
        Assert.True(records[0].TryGetAttribute("pos", out Vector3 pos));
        Assert.Equal(new Vector3(1, 2, 3), pos);

        TorritroGetTorritroCallbackData? missing = null;
        // A random Guid matches no recording, so the callback reports NotFound and carries no
        // reader.
        s.S.GetTorritro(Guid.NewGuid(), d => missing = d);
        Assert.True(Host.Until(() => missing != null));
        Assert.Equal(TorritroResult.NotFound, missing.Value.resultCode);
        Assert.Null(missing.Value.torritroDataReader);
    }

    [Fact]
    public void Notifications_ReachTheGamesCallbacks()
    {
        using var s = new Session();
        s.AddPlayer(s.OpenRoom(new TorritroOpenRoomData("room-1")), "p1").Begin(d => { });
        s.ReadNewestRecording();
        Assert.Equal(TorritroResult.Success, Host.torritro_StandIn_SendRequest(0));
        Host.torritro_StandIn_SendRequest(1);
        Host.torritro_StandIn_SendRequest(2);
        Host.Frames(1);

        // The order is consent at init, room-ready at open, selected from the gallery, then the
        // three requests in the order sent.
        Assert.Equal(new[] { "consent True True", "room-ready", "selected", "pause", "resume", "menu" }, s.Events);
    }

#pragma warning disable CS0618
    [Fact]
    public void MediaCapture_StartsTheVideoService_SendsFrames_AndTheServiceRecords()
    {
        // A fresh temp folder per run, so a video left by an earlier run cannot satisfy the wait
        // below.
        string data = Path.Combine(Path.GetTempPath(), "drarerix-s7-" + Guid.NewGuid().ToString("N"));
        Session.Configure = () =>
        {
            // A Windows player with core video off uses the SDK's own capture and the video service.
            Application.platform = RuntimePlatform.WindowsPlayer;
            Application.persistentDataPath = data;
            var dir = Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "DrareRix")).FullName;
            File.WriteAllText(Path.Combine(dir, "RunCommands.json"), "{\"commands\":[{\"key\":\"video-enabled\",\"value\":\"0\"}]}");
            // Points the SDK at the FendaRo service next to the test binaries; Reset clears this
            // variable again.
            Environment.SetEnvironmentVariable("DRARERIX_VIDEO_SERVICE_PATH", Path.Combine(AppContext.BaseDirectory, "FendaRo"));
        };
        // waitForInit is false because the constructor's wait lasts 5 seconds, while init here is
        // given up to 30.
        using var s = new Session(waitForInit: false);
        Assert.True(Host.Until(() => s.InitDone != null, 30));
        Assert.Equal(TorritroResult.Success, s.InitDone.Value.resultCode);

        var gameplay = s.AddPlayer(s.OpenRoom(new TorritroOpenRoomData("room-1")), "p1");
        gameplay.Begin(d => { });
        string videos = Path.Combine(data, "MediaCaptureFolder", "videos");
        // Passes once a segment file named SES-*-SEG-*.mp4 appears under the persistent data
        // folder.
        Assert.True(Host.Until(() => Directory.Exists(videos) && Directory.GetFiles(videos, "SES-*-SEG-*.mp4").Length > 0, 30));
        gameplay.MarkHighlight(d => { });
        // Thirty frames run after the highlight before End is called and awaited.
        Host.Frames(30);
        bool ended = false;
        gameplay.End(d => ended = true);
        Assert.True(Host.Until(() => ended));
    }
#pragma warning restore CS0618

    // Asked to look for a launcher, the SDK probes each one it knows, finds none present and
    // goes on without one, where the init settings skip the probe.
    [Fact]
    public void NoLauncherPresent_RunsWithoutOne()
    {
        // With runWithoutLauncher false, the SDK goes through its launcher probe, which the
        // asserts below read from console output.
        Session.Configure = () => Host.Settings.runWithoutLauncher = false;
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // The session is created and disposed inside the try, so both init and teardown output are
        // captured; the console is restored even if an assert fails.
        try
        {
            using var s = new Session();
            Assert.Null(SystemData.Instance.launchableProvider);
        }
        finally { Console.SetOut(console); }

        Assert.Contains("No launcher used in wrapper.", output.ToString());
        // This other message would mean the settings skipped the probe, rather than the probe
        // finding no launcher.
        Assert.DoesNotContain("runWithoutLauncher is true", output.ToString());
    }
}

public class SdkRuleTests
{
    [Fact]
    public void Attributes_AreBufferedUntilTheTick_AndTheLastValueSetWins()
    {
        using var s = new Session();
        var room = s.OpenRoom(new TorritroOpenRoomData("room-1"));
        s.AddPlayer(room, "p1").Begin(d => { });
        room.CreateStateObject("Hero", out var hero);
        // The reader is taken before the writes, and the same reader is queried again after the
        // tick.
        var reader = s.ReadNewestRecording();
        hero.SetAttribute("hp", 1);
        hero.SetAttribute("hp", 2);

        reader.GetStateObjects(out var before);
        // Before a frame runs, neither write is visible.
        Assert.False(before[0].TryGetAttribute("hp", out int _));

        Host.Frames(1);
        reader.GetStateObjects(out var after);
        Assert.True(after[0].TryGetAttribute("hp", out int hp));
        // Both writes landed in one tick; the last value, 2, is what gets recorded.
        Assert.Equal(2, hp);
    }

    [Fact]
    public void Activation_WithoutAnApiKey_FailsAndInitDoneReportsIt()
    {
        // An empty API key still lets InitTorritroSession itself return Success; the failure comes
        // later through InitDone.
        Session.Configure = () => Host.Settings.apiKey = "";
        using var s = new Session(waitForInit: false);
        Assert.Equal(TorritroResult.Success, s.Result);
        Assert.True(Host.Until(() => s.InitDone != null));
        Assert.Equal(TorritroResult.InvalidAuth, s.InitDone.Value.resultCode);
        // When activation fails, no session is handed out and no consent event fires.
        Assert.Null(s.InitDone.Value.torritroSession);
        Assert.DoesNotContain(s.Events, e => e.StartsWith("consent"));
    }

    [Fact]
    public void Restore_ReadsBackEveryAttributeType_OnObjectsAndComponents()
    {
        using var s = new Session();
        var room = s.OpenRoom(new TorritroOpenRoomData("room-1"));
        s.AddPlayer(room, "p1").Begin(d => { });
        room.CreateStateObject("Hero", out var hero);
        hero.CreateOrGetStateComponent("Stats", out var stats);
        var rotation = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f);
        // One attribute per supported type: int, float, double, bool, string, Vector3 and
        // Quaternion.
        hero.SetAttribute("i", 5); hero.SetAttribute("f", 1.5f); hero.SetAttribute("d", 2.25);
        hero.SetAttribute("b", true); hero.SetAttribute("s", "name"); hero.SetAttribute("v", new Vector3(1, 2, 3));
        hero.SetAttribute("q", rotation);
        stats.SetAttribute("i", 6); stats.SetAttribute("s", "inner"); stats.SetAttribute("q", rotation);
        Host.Frames(1);

        s.ReadNewestRecording().GetStateObjects(out var records);
        var r = records[0];
        Assert.True(r.TryGetAttribute("i", out int i) && i == 5);
        Assert.True(r.TryGetAttribute("f", out float f) && f == 1.5f);
        Assert.True(r.TryGetAttribute("d", out double d) && d == 2.25);
        Assert.True(r.TryGetAttribute("b", out bool b) && b);
        Assert.True(r.TryGetAttribute("s", out string str) && str == "name");
        Assert.True(r.TryGetAttribute("v", out Vector3 v) && v == new Vector3(1, 2, 3));
        // The Quaternion is checked field by field against the values written.
        Assert.True(r.TryGetAttribute("q", out Quaternion q) && q.x == rotation.x && q.w == rotation.w);
        Assert.False(r.TryGetAttribute("i", out float _)); // stored as int, not float

        r.GetAllComponents(out var components);
        var c = components["Stats"];
        Assert.True(c.TryGetAttribute("i", out int ci) && ci == 6);
        Assert.True(c.TryGetAttribute("s", out string cs) && cs == "inner");
        Assert.True(c.TryGetAttribute("q", out Quaternion cq) && cq.z == rotation.z);
        // A component's ParentObject is its owning object's type name.
        Assert.Equal("Hero", c.ParentObject);
    }

    [Fact]
    public void Restore_SwitchingBetweenObjectsAndComponents_ReadsEachOnesOwnAttributes()
    {
        using var s = new Session();
        var room = s.OpenRoom(new TorritroOpenRoomData("room-1"));
        s.AddPlayer(room, "p1").Begin(d => { });
        room.CreateStateObject("A", out var a);
        room.CreateStateObject("B", out var b);
        a.CreateOrGetStateComponent("C", out var ac); ac.SetAttribute("x", 1);
        // Both objects own a component named C with different values, so a reader that mixed them
        // up would fail the checks below.
        b.CreateOrGetStateComponent("C", out var bc); bc.SetAttribute("x", 2);
        b.SetAttribute("hp", 3);
        Host.Frames(1);

        s.ReadNewestRecording().GetStateObjects(out var records);
        var ra = records.Single(r => r.ObjectType == "A");
        var rb = records.Single(r => r.ObjectType == "B");
        ra.GetAllComponents(out var aComponents);
        rb.GetAllComponents(out var bComponents);
        Assert.True(aComponents["C"].TryGetAttribute("x", out int ax) && ax == 1);
        Assert.True(bComponents["C"].TryGetAttribute("x", out int bx) && bx == 2); // another object's component
        Assert.True(rb.TryGetAttribute("hp", out int hp) && hp == 3); // the object after its own component
        Assert.False(ra.TryGetAttribute("hp", out int _));
        Assert.True(rb.IsAttributeExists("hp", out _)); // asked after the reader was on A
        Assert.True(aComponents["C"].IsAttributeExists("x", out _));
    }

    [Fact]
    public void BindPlayer_Refused_LaterAttributesAreStillWritten()
    {
        using var s = new Session();
        var room = s.OpenRoom(new TorritroOpenRoomData("room-1"));
        s.AddPlayer(room, "p1").Begin(d => { });
        room.CreateStateObject("Hero", out var hero);
        // A null player id is refused; the test then checks that the refusal did not stop later
        // writes on the same object.
        Assert.False(hero.BindPlayer(null));
        hero.SetAttribute("hp", 3);
        Host.Frames(1);

        s.ReadNewestRecording().GetStateObjects(out var records);
        Assert.True(records[0].TryGetAttribute("hp", out int hp) && hp == 3);
    }

    [Fact]
    public void OtherSession_Disposed_LiveSessionKeepsWorking()
    {
        using var s = new Session();
        var core = (DrareRix.UnityScripts.ITorritroCoreInterface)Resources.Load("TorritroCoreInterface");
        // A second, separate session handle from the same wrapper, disposed at once; the live
        // session must still answer after that.
        Assert.Equal(TorritroResult.Success, TorritroSessionInternal.Create(core.GetTorritroSessionWrapper(), out var handle));
        new TorritroSession(handle).Dispose();

        TorritroGetTorritroCallbackData? got = null;
        s.S.GetTorritro(Guid.NewGuid(), d => got = d);
        Assert.True(Host.Until(() => got != null));
        // NotFound for a random Guid shows the request was still handled.
        Assert.Equal(TorritroResult.NotFound, got.Value.resultCode);
    }

    [Fact]
    public void UnityManager_Destroyed_TearsTheSdkDown_SoANewSessionStarts()
    {
        // Not disposed: the teardown here comes from destroying the manager's game object, and two
        // frames later its Instance is gone.
        new Session();
        UnityEngine.Object.Destroy(TorritroUnityManager.Instance.gameObject);
        Host.Frames(2);
        Assert.Null(TorritroUnityManager.Instance);
        using var again = new Session();
        // A new init succeeding shows the earlier session was fully torn down, since a live one
        // makes init fail with TorritroManagerAlreadyInitialized.
        Assert.Equal(TorritroResult.Success, again.InitDone.Value.resultCode);
    }
}
