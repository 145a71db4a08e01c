/*
 * Two boot checks of the game host, each on a new temporary data folder with settings seeded into
 * PlayerPrefs. One boots in this process to the main menu and checks the managers, the SDK
 * session, the loaded settings and the save file. The other runs the host assembly as a separate
 * dotnet process and reads its standard output for the main-menu line.
 */
using System;
using System.Diagnostics;
using System.IO;
using ND;
using Solvenex;
using UnityEngine;
using Xunit;

namespace GameHost.Tests;

public class BootTests
{
    [Fact]
    public void Boot_ReachesMainMenu_WithManagersSdkSessionAndSettingsFromPlayerPrefs()
    {
        // A new folder for each run means the save-file check cannot pass on a file left by an
        // earlier run.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "gamehost-test-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.SetString("gameSetting", "{\"gameSetting\":{\"bgmVolume\":0.25,\"soundVolume\":0.75,\"isShakeJoystick\":false,\"isUseCombo\":false,\"language\":0}}");
        Host.Setup();
        try
        {
            Assert.True(Host.BootToMainMenu());

            DDSystem system = DDSystem.Instance;
            Assert.True(system.IsSyncLoadEnd);
            Assert.NotNull(system.equipMgr);
            Assert.NotNull(system.effectsMgr);
            Assert.NotNull(system.propsMgr);
            Assert.NotNull(system.potionMgr);
            Assert.NotNull(system.audioMgr);
            Assert.NotNull(system.actionMgr);
            Assert.NotNull(system.inputCtrl);
            Assert.NotNull(DailyTaskMgr.Instance);
            Assert.True(LudeoManager.Instance.IsInit);
            // This is the bgmVolume seeded into PlayerPrefs, so it shows the setting was read from
            // there.
            Assert.Equal(0.25f, GameSettingMgr.singleton.bg_music_value);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "steam", "game_save.sav")));
        }
        finally
        {
            // The SDK lets the quit through on its second call, from a task; the quit's saves end before QuitRequested.
            Application.Quit();
            Host.Run(() => EngineLoop.QuitRequested, 120);
        }
    }

    [Fact]
    public void Restart_GetsTheSavedLanguageAndResolutionBack()
    {
        // What an earlier run left: Simplified Chinese and resolution 2 (a 1600x900 window) saved, the first start done.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "gamehost-test-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.SetString("gameSetting", "{\"gameSetting\":{\"bgmVolume\":0.5,\"soundVolume\":0.5,\"isShakeJoystick\":true,\"isUseCombo\":false,\"language\":1,\"resolution\":2}}");
        PlayerPrefs.SetInt("FirstGame", 0);

        // The example run as its own process, as a player restarts the game.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // The host assembly's path comes first, so dotnet runs it as the app, and "--data" points
        // it at this test's folder.
        foreach (string arg in new[] { typeof(Host).Assembly.Location, "--data", Application.persistentDataPath }) start.ArgumentList.Add(arg);
        using Process host = Process.Start(start);
        // Reading all output before WaitForExit keeps a full output pipe from blocking the child
        // while the test waits.
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();

        Assert.Contains("main menu reached (SimplifiedChinese, window 1600x900)", output);
    }
}
