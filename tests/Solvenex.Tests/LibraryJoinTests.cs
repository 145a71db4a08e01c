using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using ND;
using Photon.Pun;
using Solvenex;
using Steamworks;
using UnityEngine;
using Xunit;

// The game keeps its saves, settings, Photon room and Steam state in statics, so these tests run
// alone, each on a fresh engine and its own persistent data folder.
[CollectionDefinition("LibraryJoin", DisableParallelization = true)]
public class LibraryJoinCollection { }

[Collection("LibraryJoin")]
public class LibraryJoinTests : IDisposable
{
    public LibraryJoinTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "solvenex-libjoin-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        PhotonNetwork.OfflineMode = false;
        EngineLoop.Reset();
        Directory.Delete(Application.persistentDataPath, true);
    }

    // A fresh install loads the comma-less default settings and the default record through
    // MiniJSON; what the game writes back reads back the same, also after a reload from disk.
    [Fact]
    public void MiniJson_ReadsGameDefaultsAndReadsBackWhatGameWrites()
    {
        new GameObject("LudeoManager").AddComponent<LudeoManager>();
        GameDataPersistance.LoadData();
        GameSettingMgr settings = GameSettingMgr.singleton;
        settings.Load();

        Assert.Equal(0.5f, settings.bg_music_value);
        Assert.True(settings.isShakeJoystick);
        Assert.False(settings.isOpenMic);
        Assert.True(settings.isReceiveVoiceChat);

        settings.sound_value = 0.25f;
        settings.Save();
        settings.Load();
        Assert.Equal(0.25f, settings.sound_value);
        Assert.Equal(0.5f, settings.mic_volume);

        var equip = new EquipmentInfo { itemName = "sword_test" };
        new GameObject("GameDataMgr").AddComponent<GameDataMgr>().UnLockEquipSpecial(equip);
        string written = GameDataPersistance.GetRecordData();
        GameDataPersistance.SaveData();
        GameDataPersistance.LoadData();

        Assert.Equal(written, GameDataPersistance.GetRecordData());
        var records = (List<object>)((Dictionary<string, object>)Json.Deserialize(written))["record"];
        Assert.Equal(4, records.Count);
        var first = (Dictionary<string, object>)records[0];
        Assert.Equal(new List<object> { "sword_test" }, first["unLockEquip"]);
        Assert.Equal(1L, first["gameRound"]);
        Assert.Equal(0L, ((Dictionary<string, object>)first["genius"])["level"]);
    }

    // In an offline room the pedestal's own RPC reaches its [PunRPC] method on this client.
    [Fact]
    public void Photon_OfflineRoom_DeliversRpcToLocalPunRpcMethod()
    {
        PhotonNetwork.OfflineMode = true;
        Assert.True(PhotonNetwork.CreateRoom("libjoin"));
        var obj = new GameObject("pedestal");
        obj.AddComponent<PhotonView>();
        Animator animator = obj.AddComponent<Animator>();
        PedestalForBoss pedestal = obj.AddComponent<PedestalForBoss>();

        pedestal.RpcFallToGround(new Vector3(2f, 3f, 0f));

        Assert.Equal(Animator.StringToHash("Base Layer.fall"), animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
    }

    // The Steam lobby's DLC gate answers not owned; only the test's own call flips it.
    [Fact]
    public void SteamDlcGate_NotOwnedUntilTestMarksIt()
    {
        new GameObject("SteamManager").AddComponent<SteamManager>();
        SteamGameLobbyCtrl lobby = new GameObject("lobby").AddComponent<SteamGameLobbyCtrl>();

        Assert.True(SteamManager.Initialized);
        Assert.False(lobby.IsCanPlayDLC);
        SteamApps.SetDlcOwnedForTest(new AppId_t(1415420u), true);
        try { Assert.True(lobby.IsCanPlayDLC); }
        finally { SteamApps.SetDlcOwnedForTest(new AppId_t(1415420u), false); }
    }
}
