using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using Solvenex;
using UnityEngine;
using Xunit;
using static TestObjects;

// Game jobs revive and game over, local co-op.
public class ReviveAndCoopJobTests : IDisposable
{
    private readonly DDSystem system;
    private readonly (int players, List<ControllerType> controllers) settings = (GameSettingMgr.singleton.player_num, GameSettingMgr.singleton.type_list);

    public ReviveAndCoopJobTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "solvenex-revive-" + Guid.NewGuid().ToString("N"));
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("revive");
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        GameObject steam = Resources.CreatePrefab("steam");
        steam.AddComponent<SteamManager>();
        var platform = new GameObject("PlatformManager");
        platform.SetActive(false);
        typeof(PlatformManager).GetField("_steamManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(platform.AddComponent<PlatformManager>(), steam);
        platform.SetActive(true);
        var texts = new GameObject("texts");
        texts.SetActive(false);
        NpcDialogCtrl dialogs = texts.AddComponent<NpcDialogCtrl>();
        dialogs.bag_full_dialog = dialogs.can_take_dialog = dialogs.had_item_dialog = dialogs.not_enough_money_dialog = new List<DictionaryOfGameLanguageAndString> { new DictionaryOfGameLanguageAndString() };
        texts.SetActive(true);
        Node(null, "UI_Ctrl", typeof(UITextCtrl));
        var root = new GameObject("system", typeof(PhotonView));
        GameObject single = Node(root, "SingleSystem", typeof(GameStageCtrl), typeof(InputMapping), typeof(InputController), typeof(MenuInputCtrl));
        GameObject bag = Resources.CreatePrefab("bag");
        bag.AddComponent<PhotonView>();
        bag.AddComponent<BagSystem>();
        Node(root, "BagMgr", typeof(BagMgr)).GetComponent<BagMgr>().bagSystem_prefab = bag;
        Node(Node(root, "GameDataMgr", typeof(GameDataMgr)), "ProfileMgr", typeof(ProfileMgr));
        Node(root, "AchievementMgr", typeof(AchievementMgr));
        Node(root, "DailyTaskMgr", typeof(DailyTaskMgr));
        Node(root, "PotionMgr", typeof(PotionMgr));
        Node(root, "DamageValueMgr", typeof(DamageValueMgr));
        system = root.AddComponent<DDSystem>();
        system.StopAllCoroutines();
        system.inputMapping = single.GetComponent<InputMapping>();
        system.inputCtrl = single.GetComponent<InputController>();
        system.menuInputCtrl = single.GetComponent<MenuInputCtrl>();
        system.audioMgr = Node(root, "AudioMgr", typeof(AudioMgr)).GetComponent<AudioMgr>();
        system.audioMgr.clip_dict_keys = Enum.GetNames<AudioCategory>().ToList();
        system.audioMgr.clip_dict_values = system.audioMgr.clip_dict_keys.Select(k => new AudioClip { name = k }).ToList();
    }

    public void Dispose()
    {
        (GameSettingMgr.singleton.player_num, GameSettingMgr.singleton.type_list) = settings;
        GameSettingMgr.singleton.isGameOver = false;
        EndGame(system);
    }

    // The UI root with the layers UIMgr looks up; panels go under their layer before UIMgr wakes.
    private static GameObject UiRoot(params (string layer, GameObject panel)[] panels)
    {
        GameObject ui = Node(null, "UI_Root", typeof(RectTransform));
        Node(ui, "EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        Node(ui, "UI_Camera", typeof(Camera));
        foreach (var (layer, panel) in panels) panel.transform.SetParent((ui.transform.Find(layer) ?? Node(ui, layer).transform));
        ui.AddComponent<UIMgr>();
        return ui;
    }

    // A hero spawned the way a profile load spawns it (a network prefab with a hero token), on a stage, with 100
    // HP; it counts as born (the starting equipment roll that birth does is left out).
    private Hero SpawnHero()
    {
        GameObject stage = Node(null, "stage");
        Node(Node(stage, "entity"), "hero");
        system.stageCtrl.cur_stage = stage.AddComponent<GameStage>();
        GameObject prefab = Resources.CreatePrefab("hero");
        foreach (Type t in new[] { typeof(PhotonView), typeof(Animator), typeof(HumanAppearance), typeof(HeroAnim), typeof(Hero) }) prefab.AddComponent(t);
        GameObject noumenon = Node(prefab, "noumenon", typeof(BoxCollider2D));
        Node(noumenon, "damageObject", typeof(DamageInfo));
        Node(noumenon, "dialogBox");
        Node(prefab, "shadow", typeof(BoxCollider2D));
        Hero hero = PhotonNetwork.Instantiate("hero", Vector3.zero, Quaternion.identity, 0, new HeroToken { unique_id = "hunter-7" }.data).GetComponent<Hero>();
        EngineLoop.Tick();
        hero.isBorn = true;
        hero.propertiesInspector.maxHp = 100;
        hero.propertiesInspector.CurrentHp = 100;
        EngineLoop.Tick();
        return hero;
    }

    // A hero whose health runs out dies (its body stops taking hits); the game's revive (what the armlet of
    // life and the final boss call) brings it back with the given share of its health.
    [Fact]
    public void DeadHero_RevivedWithShareOfHealth()
    {
        UiRoot();
        Hero hero = SpawnHero();
        hero.propertiesInspector.CurrentHp -= 100;
        EngineLoop.RunFrames(3);
        Assert.True(hero.IsDie);
        Assert.False(hero.transform.Find("noumenon").GetComponent<Collider2D>().enabled);

        hero.Reborn(0.5f);
        EngineLoop.RunFrames(3);

        Assert.False(hero.IsDie);
        Assert.True(hero.IsAlive);
        Assert.Equal(50, hero.propertiesInspector.CurrentHp);
        Assert.True(hero.transform.Find("noumenon").GetComponent<Collider2D>().enabled);
    }

    // In a party of two, a hero that dies gets its rescue pointer: its revive prompt comes up and stays up.
    [Fact]
    public void PartyHeroDies_RevivePromptShown()
    {
        GameObject prompt = Resources.CreatePrefab("UI/Game/ReviveUI");
        NodeAt(prompt, "outline", typeof(SpriteOutline));
        NodeAt(prompt, "tips_ui/arrow");
        NodeAt(prompt, "saving_ui");
        prompt.AddComponent<ReviveUI>();
        UiRoot(("GameUI_Canvas", Node(null, "ReviveUIMgr", typeof(ReviveUIMgr))));
        Hero hero = SpawnHero();
        system.heros.Add(new GameObject("partner").AddComponent<Hero>());
        UIMgr.Instance.reviveUIMgr.AddReviveUI(hero);
        EngineLoop.RunFrames(2);

        hero.propertiesInspector.CurrentHp = 0;
        EngineLoop.RunFrames(3);

        Assert.True(hero.IsDie);
        Assert.True(UIMgr.Instance.reviveUIMgr.GetReviveUI(hero.name).gameObject.activeSelf);
    }

    // When every hero of the party is dead, the game-over menu ends the run: the game is marked over, the run
    // is saved as the profile and input is taken from the game.
    [Fact]
    public void AllHeroesDead_GameOverSavesRunAndStopsInput()
    {
        GameObject menu = Node(null, "GameOverMenu", typeof(GameOverMenu));
        UiRoot(("Menu_Canvas", menu));
        GameSettingMgr.singleton.player_num = 1;
        Hero hero = SpawnHero();
        RecordMgr record = Node(system.gameDataMgr.gameObject, "RecordMgr", typeof(RecordMgr)).GetComponent<RecordMgr>();
        Node(record.gameObject, "GeniusMgr", typeof(GeniusMgr));
        system.gameDataMgr.recordMgr_list = new List<RecordMgr> { record };
        Assert.False(UIMgr.Instance.gameOverMenu.isGameOver);

        hero.propertiesInspector.CurrentHp = 0;
        EngineLoop.RunFrames(4);

        Assert.True(UIMgr.Instance.gameOverMenu.isGameOver);
        Assert.True(GameSettingMgr.singleton.isGameOver);
        Assert.Equal(InputController.InputLayer.IGNORE, system.inputCtrl.inputLayer);
        Assert.Contains("hunter-7", GameDataPersistance.GetProfile());
    }

    // A dead hero whose revive is pending (the armlet of life clears isCanGameOver when it catches the
    // death) holds off game over.
    [Fact]
    public void PendingRevive_HoldsOffGameOver()
    {
        UiRoot(("Menu_Canvas", Node(null, "GameOverMenu", typeof(GameOverMenu))));
        GameSettingMgr.singleton.player_num = 1;
        Hero hero = SpawnHero();
        hero.isCanGameOver = false;

        hero.propertiesInspector.CurrentHp = 0;
        EngineLoop.RunFrames(4);

        Assert.True(hero.IsDie);
        Assert.False(UIMgr.Instance.gameOverMenu.isGameOver);
    }

    // On the local co-op screen a keyboard player joins with its attack key and a pad player by its attack
    // button; starting the run seats two players, the keyboard and the first pad, and covers the screen for loading.
    [Fact]
    public void LocalCoop_SecondPlayerJoinsAndRunStartsForTwo()
    {
        foreach (FieldInfo f in typeof(UITextCtrl).GetFields().Where(f => f.FieldType == typeof(DictionaryOfGameLanguageAndString)))
            f.SetValue(UITextCtrl.Instance, new DictionaryOfGameLanguageAndString { [GameSettingMgr.singleton.language] = f.Name });
        GameObject avatar = Resources.CreatePrefab("avatar");
        avatar.AddComponent<Animator>();
        avatar.AddComponent<HumanAppearance>();
        GameObject coop = Node(null, "LocalCoopUI");
        LocalCoopUI screen = coop.AddComponent<LocalCoopUI>();
        screen.menu_list = new[] { "start", "back" }.Select(n => Node(Node(coop, n, typeof(TMPro.TextMeshProUGUI)), "selected")).ToList();
        for (int i = 0; i < 4; i++)
        {
            GameObject seat = Node(coop, "seat" + i, typeof(UI_ShowJoinedPlayer));
            UI_ShowJoinedPlayer ui = seat.GetComponent<UI_ShowJoinedPlayer>();
            Node(seat, "name", typeof(TMPro.TextMeshProUGUI));
            (ui.join_tips, ui.change_face_tips) = (Node(seat, "join").transform, Node(seat, "face").transform);
            Node(ui.join_tips.gameObject, "tips_3", typeof(TMPro.TextMeshProUGUI));
            Node(ui.change_face_tips.gameObject, "tips_3", typeof(TMPro.TextMeshProUGUI));
            (ui.player_parent, ui.UI_character_prefab) = (Node(seat, "avatar").transform, avatar);
            screen.player_list.Add(ui);
        }
        GameObject cover = Node(null, "SceneChangeAnim", typeof(Animator), typeof(SceneChange));
        Node(cover, "TipsText", typeof(TMPro.TextMeshProUGUI));
        UiRoot(("Forward_Canvas", cover));
        EngineLoop.RunFrames(2);

        screen.Show(4);
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.Tick();
        Input.SetKey(KeyCode.Space, false);
        EngineLoop.RunFrames(3);
        var pad = new InControl.InputDevice();
        InputListeningSub.GetInstance().ButtomPressed(pad, InputController.KeyType.Attack);
        EngineLoop.RunFrames(3);
        InputListeningSub.GetInstance().ButtomPressed(pad, InputController.KeyType.PickUp);

        Assert.Equal(2, GameSettingMgr.singleton.player_num);
        Assert.Equal(new[] { ControllerType.KeyBoard, ControllerType.Controller_1 }, GameSettingMgr.singleton.type_list);
        Assert.True(system.IsSceneCover);
    }

    // On the local mode menu, clicking the last entry (back to the main menu) covers the screen for the main
    // menu.
    [Fact]
    public void LocalModeMenu_LastEntry_GoesBackToMainMenu()
    {
        GameObject pvp = Node(null, "PVPMenu");
        UI_LocalPVPMenu menu = pvp.AddComponent<UI_LocalPVPMenu>();
        menu.menu_list = new[] { "pve", "pvp", "back" }.Select(n => Node(Node(pvp, n, typeof(TMPro.TextMeshProUGUI)), "selected")).ToList();
        menu.mode_name_text = Node(pvp, "name", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
        menu.mode_intro_text = Node(pvp, "intro", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
        GameObject cover = Node(null, "SceneChangeAnim", typeof(Animator), typeof(SceneChange));
        Node(cover, "TipsText", typeof(TMPro.TextMeshProUGUI));
        UiRoot(("Forward_Canvas", cover));
        EngineLoop.RunFrames(2);

        menu.OnMenuClick(2);

        Assert.True(system.IsSceneCover);
    }

    // The local mode menu made from its prefab, which holds the mode names and intros: on its first frame the
    // entries read their mode names, the first mode's name and intro are shown, and the menu then listens for input.
    [Fact]
    public void LocalModeMenu_PrefabModeTexts_ShownAndInputListened()
    {
        UITextCtrl.Instance.back_to_menu_str = Text("Back");
        GameObject prefab = Resources.CreatePrefab("PVPMenu");
        UI_LocalPVPMenu template = prefab.AddComponent<UI_LocalPVPMenu>();
        template.menu_list = new[] { "pve", "pvp", "back" }.Select(n => Node(Node(prefab, n, typeof(TMPro.TextMeshProUGUI)), "selected")).ToList();
        template.mode_name_text = Node(prefab, "name", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
        template.mode_intro_text = Node(prefab, "intro", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
        Set(template, "mode_name_str_list", new List<string> { "Co-op", "Arena" });
        Set(template, "mode_intro_str_list", new List<string> { "Side by side", "Face to face" });
        UI_LocalPVPMenu menu = UnityEngine.Object.Instantiate(template);
        Transform pvp = menu.transform;

        Assert.True(EngineLoop.RunUntil(() => system.inputCtrl.inputLayer == InputController.InputLayer.Listener, 120));
        Assert.Equal(("Co-op", "Arena"), (pvp.Find("pve").GetComponent<TMPro.TextMeshProUGUI>().text, pvp.Find("pvp").GetComponent<TMPro.TextMeshProUGUI>().text));
        Assert.Equal(("Co-op", "Side by side"), (menu.mode_name_text.text, menu.mode_intro_text.text));
    }

    // A co-op seat filled before its first frame (before its Start) still shows the joined player's avatar
    // and the change-face key hint.
    [Fact]
    public void CoopSeat_FilledBeforeItsFirstFrame_ShowsAvatar()
    {
        List<InControl.Key> keys = Enum.GetValues<InControl.Key>().ToList();
        Set(system.inputMapping, "keyBoard_list", keys);
        Set(system.inputMapping, "keyBoardInfo_list", keys.Select(k => new KeyBoardInfo { name = k.ToString() }).ToList());
        Set(system.inputMapping, "joystick_list", new List<InControl.InputControlType>());
        Set(system.inputMapping, "joystickSprite_list", new List<Sprite>());
        EngineLoop.RunFrames(2);
        GameObject avatar = Resources.CreatePrefab("avatar");
        avatar.AddComponent<Animator>();
        avatar.AddComponent<HumanAppearance>();
        GameObject seat = Node(null, "seat", typeof(UI_ShowJoinedPlayer));
        UI_ShowJoinedPlayer ui = seat.GetComponent<UI_ShowJoinedPlayer>();
        Node(seat, "name", typeof(TMPro.TextMeshProUGUI));
        (ui.join_tips, ui.change_face_tips) = (Node(seat, "join").transform, Node(seat, "face").transform);
        Node(ui.join_tips.gameObject, "tips_3", typeof(TMPro.TextMeshProUGUI));
        Node(ui.change_face_tips.gameObject, "tips_3", typeof(TMPro.TextMeshProUGUI));
        GameObject key = Node(ui.change_face_tips.gameObject, "key_image_1", typeof(UnityEngine.UI.Image), typeof(KeySpriteUI));
        key.GetComponent<KeySpriteUI>().key_image = key.GetComponent<UnityEngine.UI.Image>();
        Node(key, "key_name", typeof(TMPro.TextMeshProUGUI));
        (ui.player_parent, ui.UI_character_prefab) = (Node(seat, "avatar").transform, avatar);

        ui.ShowPlayer(7, true);

        Assert.Equal(1, ui.player_parent.childCount);
        Assert.NotNull(ui.player_parent.GetChild(0).GetComponent<HumanAppearance>());
    }

    // A rejoining client whose id matches no shared record and whose own record pick is unset sends its first
    // saved record; every client then holds that record (slot 0) as the player's, and the reconnect goes on.
    [Fact]
    public void Reconnect_NoSharedRecordForThisClient_SendsItsFirstRecord()
    {
        GameDataPersistance.SetRecordData("{\"record\":[{\"gameRound\":1}]}");
        OffLineDataMgr.singleton.gameRecordDataList.Clear();
        PhotonNetwork.LocalPlayer.TagObject = null;
        ReconnectCtrl reconnect = Node(null, "ReconnectCtrl", typeof(PhotonView)).AddComponent<ReconnectCtrl>();
        Set(reconnect, "gameRecordDataDict", new Dictionary<string, string>());

        reconnect.photonView.RPC("RpcSendDataToAll", RpcTarget.All, "");

        Assert.Equal(0, Assert.IsType<GameRecordData>(PhotonNetwork.LocalPlayer.TagObject).record_index);
    }
}
