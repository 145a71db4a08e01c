using System;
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
            Assert.Equal(0.25f, GameSettingMgr.singleton.bg_music_value);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "steam", "game_save.sav")));
        }
        finally
        {
            Application.Quit();
            EngineLoop.RunFrames(2);
        }
    }
}
