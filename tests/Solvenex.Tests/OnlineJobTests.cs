using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DrareRix;
using DrareRix.Internal;
using DrareRix.UnityScripts;
using ND;
using Photon.Pun;
using Photon.Realtime;
using Solvenex;
using TMPro;
using UnityEngine;
using Xunit;
using static TestObjects;

// Online, platform and capture jobs through the game's own managers, each on a fresh
// engine and its own persistent data folder.
public class OnlineJobTests : IDisposable
{
    public OnlineJobTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "solvenex-online-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        PhotonNetwork.OfflineMode = false;
        PunGameLobbyCtrl.ConnectedMaster = null;
        PunGameLobbyCtrl.RoomCreated = null;
        PunGameLobbyCtrl.RoomJoined = null;
        if (PhotonNetwork.IsConnected) { PhotonNetwork.Disconnect(); EngineLoop.RunFrames(2); }
        typeof(DDSystem).GetProperty("Instance").SetValue(null, null);
        typeof(GameSettingMgr).GetField("m_singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        EndGame(pvpSystem);
    }

    /// <summary>Sets serialized fields as the scene file would, before the component wakes.</summary>
    private static T Scene<T>(string name, params (string field, object value)[] fields) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(c, value);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// The game's Resources always hold the SDK's assets (as examples/GameHost registers them), so
    /// they are registered when this assembly loads, before any test's LudeoManager starts the SDK.
    /// </summary>
    [ModuleInitializer]
    internal static void RegisterSdkResources()
    {
        var settings = ScriptableObject.CreateInstance<TorritroSettings>();
        settings.gameName = "Solvenex";
        settings.apiKey = "local-api-key";
        settings.runWithoutLauncher = true;
        Resources.Register("TorritroSettings", settings);
        Resources.Register("TorritroCoreInterface", ScriptableObject.CreateInstance<TorritroCoreInterface>());
        Resources.CreatePrefab("TorritroUnityManager").AddComponent<TorritroInterfaceFactory>();
    }

    /// <summary>
    /// The SDK runs one session per process: a session an earlier test's LudeoManager started is
    /// shut down.
    /// </summary>
    internal static void NoSdkSession()
    {
        object manager = typeof(TorritroManager).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        if (manager != null) typeof(TorritroManager).GetMethod("Shutdown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, null);
    }

    /// <summary>The boot scene's PlatformManager with Steam up: Steam lobby, word filter and platform entry.</summary>
    private static PlatformManager SteamUp()
    {
        GameObject steam = Resources.Load<GameObject>("OnlineJobTests/SteamManager");
        if (steam == null) (steam = Resources.CreatePrefab("OnlineJobTests/SteamManager")).AddComponent<SteamManager>();
        return Scene<PlatformManager>("PlatformManager", ("_steamManager", steam));
    }

    /// <summary>The system object as it sits at the menu, known to the game as DDSystem.Instance (not yet awake).</summary>
    private static DDSystem MenuSystem()
    {
        var system = new GameObject("system");
        system.SetActive(false);
        DDSystem dd = system.AddComponent<DDSystem>();
        dd.stageCtrl = system.AddComponent<GameStageCtrl>();
        typeof(DDSystem).GetProperty("Instance").SetValue(null, dd);
        return dd;
    }

    /// <summary>The text table as the boot scene holds it: every text reads its own field name.</summary>
    private static void Texts()
    {
        UITextCtrl texts = new GameObject("UI_Ctrl").AddComponent<UITextCtrl>();
        foreach (FieldInfo f in typeof(UITextCtrl).GetFields())
            if (f.FieldType == typeof(DictionaryOfGameLanguageAndString))
            {
                var text = new DictionaryOfGameLanguageAndString();
                foreach (GameLanguage l in Enum.GetValues<GameLanguage>()) text[l] = f.Name;
                f.SetValue(texts, text);
            }
    }

    // In a PVP series each round's winners (both teams on a tie) score a round; the series is
    // over once a team has the wins needed, and that team takes it.
    [Fact]
    public void PvpSeries_EndsWhenATeamHasTheWinsNeeded()
    {
        var modes = new List<PVPMode.PVPModeData>();
        foreach (GameMode m in Enum.GetValues<GameMode>()) modes.Add(new PVPMode.PVPModeData { allowed_player_num_list = new List<int> { 2 } });
        PVPMgr pvp = Scene<PVPMgr>("PVPMgr", ("mode_data_list", modes));
        pvp.EndGame(); // a new series starts from a clean score

        pvp.AddTeamScore(new List<Creature.TeamType> { Creature.TeamType.Team_1, Creature.TeamType.Team_2 });
        pvp.AddTeamScore(new List<Creature.TeamType> { Creature.TeamType.Team_2 });
        Assert.False(pvp.IsGameOver());
        pvp.AddTeamScore(new List<Creature.TeamType> { Creature.TeamType.Team_2 });

        Assert.True(pvp.IsGameOver());
        Assert.Equal(Creature.TeamType.Team_2, pvp.GetWinnerTeam());
        Assert.Equal(1, pvp.GetTeamScore(Creature.TeamType.Team_1));
        pvp.EndGame();
        Assert.Equal(0, pvp.GetTeamScore(Creature.TeamType.Team_2));
    }

    private DDSystem pvpSystem;

    /// <summary>
    /// A PVP match's scene: the system with the managers a match ends through, the text table, the RPC receiver and
    /// the UI root holding the scene cover and the given panel (under the layer, if one is given).
    /// </summary>
    private DDSystem PvpMatch(GameObject panel, string layer = null)
    {
        Node(null, "CheatChecker", typeof(CheatChecker));
        var texts = new GameObject("texts");
        texts.SetActive(false);
        NpcDialogCtrl dialogs = texts.AddComponent<NpcDialogCtrl>();
        dialogs.bag_full_dialog = dialogs.can_take_dialog = dialogs.had_item_dialog = new List<DictionaryOfGameLanguageAndString> { Text("") };
        texts.SetActive(true);
        pvpSystem = SteamGame("OnlineJobTests", ("SingleSystem", typeof(InputMapping)), ("SingleSystem", typeof(InputController)),
            ("SingleSystem", typeof(GameStageCtrl)), ("AudioMgr", typeof(AudioMgr)), ("PVPMgr", typeof(PVPMgr)),
            ("AchievementMgr", typeof(AchievementMgr)), ("PotionMgr", typeof(PotionMgr)), ("BagMgr", typeof(BagMgr)), ("PropsMgr", typeof(PropsMgr)),
            ("EquipmentMgr", typeof(EquipmentMgr)), ("DailyTaskMgr", typeof(DailyTaskMgr)), ("GameDataMgr/ProfileMgr", typeof(ProfileMgr)));
        pvpSystem.StopAllCoroutines(); // its managers are in place; none to load
        pvpSystem.gameObject.AddComponent<PhotonView>();
        Texts();
        Node(null, "UIMessageRpcReceiver", typeof(PhotonView), typeof(UIMessageRpcReceiver));
        var ui = new GameObject("UI_Root");
        ui.SetActive(false);
        ui.AddComponent<RectTransform>();
        Node(ui, "EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        GameObject cover = NodeAt(ui, "Forward_Canvas/SceneChangeAnim", typeof(Animator), typeof(SceneChange));
        Node(cover, "TipsText", typeof(TextMeshProUGUI));
        panel.transform.SetParent(layer == null ? ui.transform : NodeAt(ui, layer).transform);
        ui.AddComponent<UIMgr>();
        ui.SetActive(true);
        EngineLoop.RunFrames(2);
        return pvpSystem;
    }

    /// <summary>Another player in the room (the stand-in's players are made by its server).</summary>
    private static Player OtherPlayer(int actorNumber)
    {
        var player = (Player)Activator.CreateInstance(typeof(Player), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { actorNumber, false }, null);
        PhotonNetwork.CurrentRoom.Players[actorNumber] = player;
        return player;
    }

    // On the PVP game-over screen a client that is not the room's master picks back to the main menu; its
    // main menu loads within a second.
    [Fact]
    public void PvpGameOver_NonMasterBackToMenu_LoadsMainMenu()
    {
        var menu = new GameObject("PVPGameOverMenu");
        UI_PVPGameOver over = menu.AddComponent<UI_PVPGameOver>();
        over.menuList = new[] { "continue", "back" }.Select(n => Node(Node(menu, n, typeof(TextMeshProUGUI)), "selected")).ToList();
        PvpMatch(menu, "Menu_Canvas");
        new GameObject("PunGameLobbyCtrl").AddComponent<PunGameLobbyCtrl>();
        PunGameLobbyCtrl.ConnectedMaster = () => PhotonNetwork.CreateRoom("room-g27", new RoomOptions
        {
            CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { PunGameLobbyCtrl.mode_str, 1 } },
        });
        PunGameLobbyCtrl.ConnectToRegion("eu");
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 30));
        typeof(Room).GetProperty("MasterClientId").SetValue(PhotonNetwork.CurrentRoom, OtherPlayer(2).ActorNumber);
        UnityEngine.SceneManagement.SceneManager.RegisterScene("MainMenu", null);

        over.MenuClick(1);

        Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu", 90));
    }

    // The master waits for every player's end-of-round scoreboard; when the one player yet to report leaves,
    // the master sends the end of the scoreboard and the next round's scene change starts.
    [Fact]
    public void PvpScoreboard_LastPlayerYetToReportLeaves_NextRoundStarts()
    {
        var board = new GameObject("PVP_StatisticsUI");
        UI_PVPStatistic statistic = board.AddComponent<UI_PVPStatistic>();
        Node(board, "statistic_text", typeof(TextMeshProUGUI));
        statistic.menuList = new[] { "continue", "back" }.Select(n => Node(Node(board, n, typeof(TextMeshProUGUI)), "selected")).ToList();
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("room-g27");
        Player other = OtherPlayer(2);
        DDSystem system = PvpMatch(board);

        var animOver = new UICallMethodEventMessage { method_name = "ShowAnimOverCallBack", receiver_name = "UI_Root/PVP_StatisticsUI" };
        UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.MasterClient, animOver);
        Assert.False(system.IsSceneCover);
        PhotonNetwork.CurrentRoom.Players.Remove(other.ActorNumber);
        typeof(PhotonNetwork).Assembly.GetType("Photon.Realtime.PhotonCallbacks").GetMethod("Each", BindingFlags.NonPublic | BindingFlags.Static)
            .MakeGenericMethod(typeof(IInRoomCallbacks)).Invoke(null, new object[] { (Action<IInRoomCallbacks>)(t => t.OnPlayerLeftRoom(other)) });

        Assert.True(system.IsSceneCover);
    }

    // The game room goes back to the menu while Photon never gets connected: after the lobby wait times out
    // the main menu's scene change is asked for once, not again every two seconds.
    [Fact]
    public void GameRoomBackToMenu_NeverConnected_CoversToMainMenuOnce()
    {
        var panel = new GameObject("GameRoomUI");
        panel.SetActive(false);
        UIGameRoom room = panel.AddComponent<UIGameRoom>();
        room.menu_list = new List<GameObject>();
        room.tips_obj = Node(panel, "tips_obj");
        Node(room.tips_obj, "tips", typeof(TextMeshProUGUI));
        Node(panel, "DialogList", typeof(DialogListCtrl)).SetActive(false);
        room.kick_tips = Node(panel, "kick_tips", typeof(SameKeyTips)).GetComponent<SameKeyTips>();
        room.kick_tips.gameObject.SetActive(false);
        DDSystem system = PvpMatch(panel);
        panel.SetActive(true);

        typeof(UIGameRoom).GetMethod("BackToMenu", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(room, new object[] { "connect_error_str" });
        Assert.True(EngineLoop.RunUntil(() => system.IsSceneCover, 60 * 11));
        system.IsSceneCover = false; // cleared to see whether a second cover comes
        EngineLoop.RunFrames(60 * 3);

        Assert.False(system.IsSceneCover);
    }

    /// <summary>A stage with the entity layers the game looks up.</summary>
    private static GameStage Stage()
    {
        GameObject stage = Node(null, "stage");
        foreach (string layer in new[] { "hero", "monster", "other", "item", "effect", "props", "temp_objs" }) NodeAt(stage, "entity/" + layer);
        return stage.AddComponent<GameStage>();
    }

    /// <summary>The system object with the given managers (its resource loading stopped), playing a stage.</summary>
    private DDSystem StageGame(params (string path, Type type)[] managers)
    {
        pvpSystem = SteamGame("OnlineJobTests", managers.Append(("SingleSystem", typeof(GameStageCtrl))).ToArray());
        pvpSystem.StopAllCoroutines();
        pvpSystem.stageCtrl.cur_stage = Stage();
        EngineLoop.RunFrames(1);
        return pvpSystem;
    }

    // An electrolytic potion ticks on the drinker's client and on another client holding the same synced
    // seed; both drop the lightning at the same point.
    [Fact]
    public void ElectrolyticPotion_OwnerAndOtherClientWithOneSeed_DropLightningAlike()
    {
        DDSystem system = StageGame(("EffectsMgr", typeof(EffectsMgr)));
        GameObject thunder = Resources.CreatePrefab("thunder");
        NodeAt(thunder, "noumenon/damageObject", typeof(DamageInfo));
        system.effectsMgr.effects_prefab = new List<GameObject> { thunder };
        var heroObj = new GameObject("hero");
        heroObj.SetActive(false);
        Hero hero = heroObj.AddComponent<Hero>();
        heroObj.SetActive(true); // woken, kept from its scene start-up
        heroObj.SetActive(false);
        Vector3 Lightning(bool drinker)
        {
            var potionObj = new GameObject("ElectrolyticPotion");
            potionObj.SetActive(false);
            if (!drinker) potionObj.AddComponent<PhotonView>(); // another client's copy: not its own
            ElectrolyticPotion potion = potionObj.AddComponent<ElectrolyticPotion>();
            potion.effectName = "";
            potion.Owner = hero;
            potionObj.SetActive(true);
            potion.Sync_Seed = 20240607;
            typeof(ElectrolyticPotion).GetMethod("TakeEffect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(potion, null);
            GameObject bolt = null;
            Assert.True(EngineLoop.RunUntil(() => (bolt = GameObject.Find("thunder")) != null, 60));
            bolt.name = "struck";
            return bolt.transform.position;
        }

        Assert.Equal(Lightning(true), Lightning(false));
    }

    // A divine grace cast reaches the caster's client and another client with the same synced seed; both
    // roll the same buff (attack or defence), whatever each machine's own random sequence holds.
    [Fact]
    public void DivineGrace_TwoClientsWithOneSeed_RollTheSameBuff()
    {
        StageGame();
        DivneGrace Cast()
        {
            var cast = new GameObject("DivneGrace");
            cast.SetActive(false);
            cast.AddComponent<PhotonView>().InstantiationData = new object[] { 777, -1, Creature.CreatureType.Player, Creature.TeamType.Team_1 };
            NodeAt(cast, "noumenon/damageObject", typeof(DamageInfo));
            DivneGrace grace = cast.AddComponent<DivneGrace>();
            grace.cast_audio_name = "";
            grace.duration = 5;
            cast.SetActive(true);
            return grace;
        }
        DivneGrace caster = Cast(), other = Cast();
        UnityEngine.Random.InitState(4); // the machines' own random sequence, fixed so the run repeats
        EngineLoop.RunFrames(40);

        FieldInfo type = typeof(DivneGrace).GetField("type", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(type.GetValue(caster), type.GetValue(other));
    }

    // On a boss stage with two living bosses, the wood knight's vine summon reaches the summoner's client and
    // another client with the same synced seed; both send the vines at the same boss.
    [Fact]
    public void WoodKnightVines_TwoBosses_EveryClientPicksTheSameBoss()
    {
        UnityEngine.SceneManagement.SceneManager.RegisterScene("level2_boss", null);
        UnityEngine.SceneManagement.SceneManager.LoadScene("level2_boss");
        EngineLoop.RunFrames(1);
        Transform monsters = StageGame().stageCtrl.cur_stage.monster_layer;
        var bosses = new List<Transform>();
        for (int i = 0; i < 2; i++)
        {
            GameObject boss = Node(monsters.gameObject, "boss" + i, typeof(PhotonView), typeof(Animator), typeof(MonsterData), typeof(Monster), typeof(MonsterAnim), typeof(BossAI));
            NodeAt(boss, "noumenon/damageObject", typeof(DamageInfo));
            boss.GetComponent<Monster>().m_isBoss = true;
            boss.transform.position = new Vector3(3 * i, 0, 0);
            bosses.Add(boss.transform);
        }
        GameObject vine = Resources.CreatePrefab("cirrus");
        EngineLoop.RunFrames(1);
        void Summon(bool summoner)
        {
            var summon = new GameObject("WoodKnight_SummonCirrus");
            summon.SetActive(false);
            if (!summoner) summon.AddComponent<PhotonView>().InstantiationData = new object[] { 4242, -1, Creature.CreatureType.Player, Creature.TeamType.Team_1 };
            NodeAt(summon, "noumenon/damageObject", typeof(DamageInfo));
            WoodKnight_SummonCirrus cirrus = summon.AddComponent<WoodKnight_SummonCirrus>();
            Set(cirrus, "_cirrus", vine);
            cirrus.cast_audio_name = "";
            summon.SetActive(true);
            cirrus.Sync_Seed = 4242; // the other client's copy takes it again from its instantiation data
        }
        Summon(true);
        Summon(false);
        UnityEngine.Random.InitState(2); // the machines' own random sequence, fixed so the run repeats
        EngineLoop.RunFrames(1);

        int[] vines = bosses.Select(b => Enumerable.Range(0, b.childCount).Count(i => b.GetChild(i).name.StartsWith("cirrus"))).ToArray();
        Assert.Equal(2, vines.Max());
        Assert.Equal(0, vines.Min());
    }

    // Local co-op enters the chapter-three battle with the previous scene's all-clients-loaded flag still set;
    // the cutscene waits for this scene's own load report (half a second on in local play) before it starts.
    [Fact]
    public void Chapter3Cutscene_LoadedFlagLeftFromLastScene_WaitsForThisScenesLoad()
    {
        DDSystem system = PvpMatch(new GameObject("panel"));
        system.damageValueMgr = Node(system.gameObject, "DamageValueMgr").AddComponent<DamageValueMgr>();
        Camera.main.gameObject.AddComponent<CameraCtrl>();
        Stage();
        GameSettingMgr.singleton.gameType = GameType.LocalMutilPlayer;
        system.stageCtrl.isEveryClientsLoadSceneOver = true;
        T Actor<T>(params Type[] body) where T : Component
        {
            var actor = new GameObject(typeof(T).Name);
            actor.SetActive(false);
            foreach (Type t in body.Prepend(typeof(Animator))) actor.AddComponent(t);
            T part = actor.AddComponent<T>();
            actor.SetActive(true); // woken, kept from its scene start-up
            actor.SetActive(false);
            return part;
        }
        var scene = new GameObject("Chapter3_ImperialWar");
        scene.SetActive(false);
        Chapter3_ImperialWarCtrl ctrl = scene.AddComponent<Chapter3_ImperialWarCtrl>();
        (ctrl.evil_earl, ctrl.monster_1) = (Actor<Creature>(), Actor<Creature>());
        (ctrl.beettariusC, ctrl.beettariusD) = (Actor<Entity>().transform, Actor<Entity>().transform);
        (ctrl.npc_leader, ctrl.defeated_leader) = (Actor<PaladinNpc>(typeof(Entity)), Actor<PaladinNpc>(typeof(Entity)));
        ctrl.npc_list = new List<PaladinNpc>();
        scene.SetActive(true);
        TextMeshProUGUI tips = UIMgr.Instance.sceneChange.transform.Find("TipsText").GetComponent<TextMeshProUGUI>();

        EngineLoop.RunFrames(6);
        Assert.NotEqual("first_round_over_str", tips.text);
        Assert.True(EngineLoop.RunUntil(() => tips.text == "first_round_over_str", 60));
    }

    // Online, the game's Photon lobby controller reports the created room and the join; its
    // join handler takes the room's name, privacy, region and mode and publishes the player's
    // Steam identity; leaving through the game clears the room info.
    [Fact]
    public void PunLobbyCtrl_CreatesAndJoinsPvpRoom_ThenLeaves()
    {
        SteamUp();
        PunGameLobbyCtrl lobby = new GameObject("PunGameLobbyCtrl").AddComponent<PunGameLobbyCtrl>();
        var events = new List<string>();
        PunGameLobbyCtrl.ConnectedMaster = () => PhotonNetwork.CreateRoom("room-g29", new RoomOptions
        {
            IsVisible = false,
            CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { PunGameLobbyCtrl.mode_str, 1 } },
        });
        PunGameLobbyCtrl.RoomCreated = () => events.Add("created");
        PunGameLobbyCtrl.RoomJoined = () => events.Add("joined");
        PunGameLobbyCtrl.ConnectToRegion("eu");
        Assert.True(EngineLoop.RunUntil(() => events.Count == 2, 30));

        Assert.Equal(new[] { "created", "joined" }, events);
        Assert.Equal(("room-g29", true, "eu"), (lobby.pun_room_name, lobby.pun_room_is_private, lobby.pun_region));
        Assert.Equal(GameMode.PVP_Butcher, GameSettingMgr.singleton.gameMode);
        int me = PhotonNetwork.LocalPlayer.ActorNumber;
        Assert.Equal(ND.Platform.Steam, PunGameLobbyCtrl.GetPlayerInfo_Platform(me));
        Assert.Equal(NetworkMgr.gameLobbyCtrl.UniqueId, PunGameLobbyCtrl.GetPlayerInfo_UniqueId(me));

        PunGameLobbyCtrl.LeaveRoom();
        Assert.True(EngineLoop.RunUntil(() => !PhotonNetwork.InRoom, 30));
        Assert.Equal("", lobby.pun_room_name);
    }

    // After a drop the master's offline snapshot (stage, heroes, players' records) goes out
    // as text and a client restores the same snapshot from it.
    [Fact]
    public void OfflineSnapshot_SentAsText_RestoresOnTheClient()
    {
        MenuSystem().damageValueMgr = new GameObject("DamageValueMgr").AddComponent<DamageValueMgr>();
        OffLineDataMgr data = OffLineDataMgr.singleton;
        data.clearData();
        data.cur_stage_name = "level_2_scene_3";
        data.offlineDataHolder.curStage = "level_2_scene_3";
        data.offlineDataHolder.stageIndex = 3;
        data.offlineDataHolder.isInRoom = true;
        data.offlineDataHolder.hero_list.Add(new ProfileHolder.HeroData { unique_id = "steam-7", money = 120 });
        data.gameRecordDataList.Add(new GameRecordData { user_unique_id = "steam-7", record_index = 2, record_level = 9, gameRound = 3, photonPlayerId = 1 });
        string sent = data.ToDataString();

        data.clearData();
        data.GetDataFromString(sent);

        Assert.Equal("level_2_scene_3", data.cur_stage_name);
        Assert.Equal(("level_2_scene_3", 3, true), (data.offlineDataHolder.curStage, data.offlineDataHolder.stageIndex, data.offlineDataHolder.isInRoom));
        ProfileHolder.HeroData hero = Assert.Single(data.offlineDataHolder.hero_list);
        Assert.Equal(("steam-7", 120), (hero.unique_id, hero.money));
        GameRecordData record = Assert.Single(data.gameRecordDataList);
        Assert.Equal(("steam-7", 2, 9, 3, 1), (record.user_unique_id, record.record_index, record.record_level, record.gameRound, record.photonPlayerId));
        data.clearData();
    }

    // The player's own quick-chat phrases go through the platform's chat word filter before
    // they are stored; the stored list leads with the fixed first phrase.
    [Fact]
    public void QuickChatPhrases_FilteredThroughChatFilter_BeforeSaving()
    {
        SteamUp();
        EngineLoop.RunFrames(1); // the filter loads its lexicon in Start
        Texts();
        var screen = new GameObject("dialog_list");
        screen.SetActive(false);
        DialogListCtrl ctrl = screen.AddComponent<DialogListCtrl>();
        ctrl.dialog_input_list = new List<TMP_InputField>();
        for (int i = 1; i <= 7; i++)
            ctrl.dialog_input_list.Add(new GameObject("input" + i).AddComponent<TMP_InputField>());
        for (int i = 1; i <= 7; i++) ctrl.dialog_input_list[i - 1].text = "dialog_" + i + "_str";
        ctrl.dialog_input_list[2].text = "oh ShIt it";

        ctrl.SaveDialog();

        Assert.True(GameDataPersistance.IsHadSaveDialog());
        var saved = (List<object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(GameDataPersistance.GetDialogList()))["DialogList"];
        Assert.Equal(8, saved.Count);
        Assert.Equal("dialog_0_str", saved[0]);
        Assert.Equal("oh **** it", saved[3]);
        GameDataPersistance.SaveDialogList("", false);
    }

    // Joining a lobby opens the player's voice mic; the player counts as heard while the mic
    // sends at a volume above zero, and as silent once the volume is turned down to zero; closing
    // the mic then tells of no second stop.
    [Fact]
    public void Voice_JoiningLobbyOpensMic_MutedVolumeIsSilent()
    {
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("voice");
        SteamUp();
        VoiceChatMgr voice = new GameObject("VoiceChatMgr").AddComponent<VoiceChatMgr>();
        var events = new List<string>();
        voice.OnMicOpen += (id, on) => events.Add("mic " + on);
        voice.OnRecordMic += (id, on) => events.Add("heard " + on);
        var player = new GameObject("PlayerVoice");
        PhotonView view = player.AddComponent<PhotonView>();
        player.AddComponent<Photon.Voice.Unity.Recorder>();
        var voiceView = player.AddComponent<Photon.Voice.PUN.PhotonVoiceView>();
        Scene<VoiceInstance>("VoiceInstance", ("_photonVoiceView", voiceView), ("_photonView", view));

        NetworkMgr.gameLobbyCtrl.JoinLobby();
        EngineLoop.RunFrames(1);
        voice.SetMicVolume(0f);
        EngineLoop.RunFrames(1);
        voice.StopVoiceRecord();
        EngineLoop.RunFrames(1);

        Assert.Equal(new[] { "mic True", "heard True", "heard False", "mic False" }, events);
    }

    // A player Steam does not report logged on is refused at the online lobby: the scene cover
    // shows the connect error in red and no Photon connection is made.
    [Fact]
    public void SteamNotLoggedOn_OnlineLobbyShowsConnectError()
    {
        SteamUp();
        Texts();
        var ui = new GameObject("UI");
        ui.SetActive(false);
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>().transform.SetParent(ui.transform);
        var cover = new GameObject("SceneChangeAnim");
        cover.transform.SetParent(new GameObject("Forward_Canvas").transform);
        cover.transform.parent.SetParent(ui.transform);
        cover.AddComponent<Animator>();
        cover.AddComponent<SceneChange>();
        var tips = new GameObject("TipsText").AddComponent<TextMeshProUGUI>();
        tips.transform.SetParent(cover.transform);
        ui.AddComponent<RectTransform>();
        ui.AddComponent<UIMgr>();
        ui.SetActive(true);
        new GameObject("system");
        var screens = new List<GameObject>();
        foreach (GameLanguage l in Enum.GetValues<GameLanguage>()) screens.Add(Resources.CreatePrefab("OnlineJobTests/GameLobby_" + l));
        Scene<GameLobbyUICtrl>("GameLobby", ("ui_gameLobby_list", screens));
        EngineLoop.RunFrames(10);

        Assert.True(NetworkMgr.gameLobbyCtrl.OfflineMode);
        Assert.Equal("connect_error_str", tips.text);
        Assert.Equal(Color.red, tips.color);
        Assert.False(PhotonNetwork.IsConnected);
    }

    // The developer test-settings panel puts its game type, mode, players and controllers into
    // the game's settings and makes one test record per player, numbered from "1".
    [Fact]
    public void TestSettingsPanel_AppliesItsChoicesToTheGameSettings()
    {
        TestGameSetting panel = new GameObject("TestGameSetting").AddComponent<TestGameSetting>();
        panel.gameType = GameType.LocalMutilPlayer;
        panel.gameMode = GameMode.PVP_Survival;
        panel.player_num = 2;
        panel.type_list = new List<ControllerType> { ControllerType.KeyBoard, ControllerType.Controller_1 };
        panel.player_record_index = new List<int> { 2, 0 };

        panel.Test();

        GameSettingMgr settings = GameSettingMgr.singleton;
        Assert.Equal((GameType.LocalMutilPlayer, GameMode.PVP_Survival, 2, true), (settings.gameType, settings.gameMode, settings.player_num, settings.isTest));
        Assert.Equal(panel.type_list, settings.type_list);
        Assert.Equal(new[] { ("1", 2), ("2", 0) }, settings.testGameRecordData_list.ConvertAll(r => (r.user_unique_id, r.record_index)));
    }

    /// <summary>With Steam up, the game's LudeoManager starts the SDK session and opens its recording room.</summary>
    private static LudeoManager OpenRecordingRoom()
    {
        NoSdkSession();
        SteamUp();
        LudeoManager ludeo = new GameObject("LudeoManager").AddComponent<LudeoManager>();
        Assert.True(EngineLoop.RunUntil(() => ludeo.IsRoomReadyAndOpen, 600));
        return ludeo;
    }

    // With Steam up, the game's LudeoManager starts the SDK session, opens its recording room,
    // begins gameplay and registers a saveable with the SDK's data writer; a ludeo picked in the
    // gallery closes that room, is fetched into the game's restore list and opened in a viewer room
    // while the playback scene loads; the game then restores the scene's saveable from it and
    // begins the replay's gameplay.
    [Fact]
    public void LudeoManager_RecordsThenPlaysBackAPickedLudeo()
    {
        LudeoManager ludeo = OpenRecordingRoom();

        TrapTrigger Trap()
        {
            var trap = new GameObject("trap");
            trap.AddComponent<Animator>();
            var trigger = new GameObject("trigger");
            trigger.transform.SetParent(trap.transform);
            return trigger.AddComponent<TrapTrigger>();
        }
        TrapTrigger recorded = Trap();
        recorded.transform.parent.GetComponent<Animator>().Play("activate");
        ludeo.BeginGameplay();
        Assert.True(EngineLoop.RunUntil(() => ludeo.StateRestored, 60));
        ludeo.RegisterStateSaveable(recorded);
        EngineLoop.RunFrames(2);
        string recordedProfile = GameDataPersistance.GetProfile();

        // The player picks the newest ludeo while the system sits at the menu (no stage running).
        DDSystem system = MenuSystem();
        typeof(DDSystem).GetProperty("syncLoadEnd_count").SetValue(system, 8); // its boot load has ended
        TrapTrigger replay = null;
        UnityEngine.SceneManagement.SceneManager.RegisterScene("LoadLudeoInGame", () => ludeo.RegisterStateSaveable(replay = Trap()));
        ludeo.LudeoOpenGallery();
        Assert.True(EngineLoop.RunUntil(() => ludeo.StateRestoreObjects != null, 120));
        Assert.True(EngineLoop.RunUntil(() => ludeo.IsRoomReadyAndOpen && replay != null, 120));

        Assert.True(EngineLoop.RunUntil(() => ludeo.IsLudeoBeginGameplay, 10)); // restored, then unpaused
        Assert.Equal(recordedProfile, ludeo.ProfileString);
        Assert.Equal("TrapTrigger", Assert.Single(ludeo.StateRestoreObjects).ObjectType);
        Assert.Equal(Animator.StringToHash("Base Layer.activate"), replay.transform.parent.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash);
    }

    // A ludeo's playback started through the public play call (not the gallery's selection
    // callback): when it ends, the player's own save comes back instead of a placeholder profile.
    [Fact]
    public void Ludeo_PlaybackStartedByPlayCall_EndRestoresPlayersProfile()
    {
        LudeoManager ludeo = OpenRecordingRoom();
        ludeo.BeginGameplay();
        Assert.True(EngineLoop.RunUntil(() => ludeo.StateRestored, 60));
        EngineLoop.RunFrames(2);

        const string players = "{\"profile\":{\"time\":\"2026/01/02 03:04\",\"isCanLoadProfile\":true,\"curStage\":\"Stage_2\"}}";
        GameDataPersistance.SetProfile(players);

        // The system at the menu; the gallery's pick is started through PlayLudeo.
        DDSystem system = MenuSystem();
        typeof(DDSystem).GetProperty("syncLoadEnd_count").SetValue(system, 8);
        UnityEngine.SceneManagement.SceneManager.RegisterScene("LoadLudeoInGame", () => { });
        typeof(TorritroManager).Assembly.GetType("DrareRix.Internal.PluginCallbacks").GetField("onTorritroSelected")
            .SetValue(null, (Action<TorritroSelectedCallbackData>)(data => ludeo.PlayLudeo(data.torritroId.ToString())));
        Set(ludeo, "canPlayLudeo", true);
        ludeo.LudeoOpenGallery();
        Assert.True(EngineLoop.RunUntil(() => ludeo.IsLudeoBeginGameplay, 300));

        ludeo.EndGameplay();
        Assert.Equal(players, GameDataPersistance.GetProfile());
    }

    // A boss fight's replay: the goblin king was recorded with a soldier that is gone from the
    // replay's scene; restoring the king skips the missing soldier and the replay's restore completes.
    [Fact]
    public void GoblinKingReplay_SavedSoldierMissing_RestoreCompletes()
    {
        LudeoManager ludeo = OpenRecordingRoom();

        // Scene objects stay inactive: only their saved state takes part.
        GoblinKing_AI King(out Monster soldier)
        {
            var stage = new GameObject("stage");
            GameObject king = Node(stage, "goblinKing");
            king.SetActive(false);
            GameObject soldierObject = Node(stage, "goblinSoldier");
            soldierObject.SetActive(false);
            soldier = soldierObject.AddComponent<Monster>();
            GoblinKing_AI ai = king.AddComponent<GoblinKing_AI>();
            Set(ai, "soldiers", new List<Monster>());
            return ai;
        }
        GoblinKing_AI recorded = King(out Monster recordedSoldier);
        ((List<Monster>)typeof(GoblinKing_AI).GetField("soldiers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recorded)).Add(recordedSoldier);
        ludeo.BeginGameplay();
        Assert.True(EngineLoop.RunUntil(() => ludeo.StateRestored, 60));
        ludeo.RegisterStateSaveable(recorded);
        EngineLoop.RunFrames(2);

        DDSystem system = MenuSystem();
        typeof(DDSystem).GetProperty("syncLoadEnd_count").SetValue(system, 8);
        GoblinKing_AI replay = null;
        UnityEngine.SceneManagement.SceneManager.RegisterScene("LoadLudeoInGame", () =>
        {
            replay = King(out Monster replaySoldier);
            UnityEngine.Object.DestroyImmediate(replaySoldier.gameObject);
            ludeo.RegisterStateSaveable(replay);
        });
        ludeo.LudeoOpenGallery();
        Assert.True(EngineLoop.RunUntil(() => ludeo.StateRestoreObjects != null && replay != null, 300));
        Assert.True(EngineLoop.RunUntil(() => ludeo.StateRestored, 120));
        Assert.Contains(ludeo.StateRestoreObjects, o => o.ObjectType == "GoblinKing_AI");
    }
}
