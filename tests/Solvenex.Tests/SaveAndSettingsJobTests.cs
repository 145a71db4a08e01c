using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MiniJSON;
using ND;
using Solvenex;
using Photon.Pun;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static TestObjects;

// Save slots, whole-save persistence, mid-run profile, settings, key bindings and localized
// text, each through the game's own managers on a fresh engine and its own persistent data folder.
[Collection("LibraryJoin")]
public class SaveAndSettingsJobTests : IDisposable
{
    private readonly RuntimePlatform platformBefore = Application.platform;

    public SaveAndSettingsJobTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "solvenex-jobsave-" + Guid.NewGuid().ToString("N"));
        Application.platform = RuntimePlatform.WindowsPlayer;
        // The boot scene's PlatformManager starts Steam and the Steam lobby (the account id).
        GameObject steam = Resources.CreatePrefab("jobsave/SteamManager");
        steam.AddComponent<SteamManager>();
        var platform = new GameObject("PlatformManager");
        platform.SetActive(false);
        typeof(PlatformManager).GetField("_steamManager", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(platform.AddComponent<PlatformManager>(), steam);
        platform.SetActive(true);
        new GameObject("LudeoManager").AddComponent<LudeoManager>();
        GameDataPersistance.LoadData();
        GameSettingMgr.singleton.Load();
    }

    public void Dispose()
    {
        GameDataPersistance.gameData_persistence = new GameDataPersistance.GameData();
        GameSettingMgr.singleton.Load();
        GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
        GameSettingMgr.singleton.player_num = 0;
        PhotonNetwork.OfflineMode = false;
        Application.platform = platformBefore;
        EngineLoop.Reset();
        Directory.Delete(Application.persistentDataPath, true);
    }


    /// <summary>A restart: the session's copy is dropped and everything is read back from disk and cloud.</summary>
    private static void Restart()
    {
        GameDataPersistance.gameData_persistence = new GameDataPersistance.GameData();
        GameDataPersistance.LoadData();
    }

    /// <summary>The "system" object with the managers the save paths touch, as the loading scene builds it.</summary>
    private static DDSystem BuildSystem()
    {
        Node(null, "Main Camera", typeof(Camera), typeof(CameraCtrl)).tag = "MainCamera";
        Node(null, "UI_Ctrl", typeof(UITextCtrl));
        GameObject ui = Node(null, "UI_Root", typeof(RectTransform));
        Node(ui, "EventSystem", typeof(EventSystem));
        ui.AddComponent<UIMgr>();
        GameObject system = Node(null, "system");
        Node(Node(system, "GameDataMgr", typeof(GameDataMgr)), "ProfileMgr", typeof(ProfileMgr));
        Node(system, "AchievementMgr", typeof(AchievementMgr));
        Node(system, "PotionMgr", typeof(PotionMgr));
        Node(system, "DamageValueMgr", typeof(DamageValueMgr));
        Node(system, "SingleSystem", typeof(InputMapping), typeof(InputController), typeof(GameStageCtrl));
        DDSystem sys = system.AddComponent<DDSystem>();
        GameObject record = Resources.CreatePrefab("jobsave/RecordMgr");
        record.AddComponent<RecordMgr>();
        GameObject genius = Node(record, "GeniusMgr", typeof(GeniusMgr));
        for (int i = 0; i < 4; i++) Node(genius, "tree" + i, typeof(GeniusTree)).SetActive(false);
        sys.gameDataMgr.recordMgr_prefab = record;
        return sys;
    }

    private static void SetSlot(Dictionary<string, object> data, int index, string time, int round)
    {
        var slot = (Dictionary<string, object>)((List<object>)data["record"])[index];
        slot["time"] = time;
        slot["gameRound"] = round;
    }

    /// <summary>What another machine signed in to the account left in the Steam cloud.</summary>
    private static void PushToCloud(string record)
    {
        byte[] cloud = System.Text.Encoding.Default.GetBytes(record);
        SteamRemoteStorage.FileWrite("lc_game_data", cloud, cloud.Length);
    }

    private static Dictionary<string, object> Slot(int index)
    {
        var data = (Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetRecordData());
        return (Dictionary<string, object>)((List<object>)data["record"])[index];
    }

    // The first of two local players picks slot 3; its progress saves into that slot only,
    // reaches the disk, and deleting the slot puts the default record back on disk.
    [Fact]
    public void SaveSlot_PickedSlotSavesItsProgressAndDeleteResetsIt()
    {
        GameDataMgr data = BuildSystem().gameDataMgr;
        GameSettingMgr.singleton.gameType = GameType.LocalMutilPlayer;
        GameSettingMgr.singleton.player_num = 2;
        data.StartLoadData();
        data.AddRecord(Slot(2), 2);
        RecordMgr record = data.recordMgr_list[0];
        record.gameRound = 3;
        record.UnLockEquip(new List<string> { "sword_test" });

        data.SaveData();
        GameDataPersistance.LoadData();
        Assert.Equal(3L, Slot(2)["gameRound"]);
        Assert.Equal(new List<object> { "sword_test" }, Slot(2)["unLockEquip"]);
        Assert.Equal(1L, Slot(0)["gameRound"]);

        data.DeleteRecord(out object blank, NetworkMgr.gameLobbyCtrl.UniqueId, 2);
        GameDataPersistance.LoadData();
        Assert.Equal(1L, Slot(2)["gameRound"]);
        Assert.Empty((List<object>)Slot(2)["unLockEquip"]);
    }

    // The whole save reaches game_save.sav and the Steam cloud; on the next start each slot is
    // taken from whichever side saved it last, and the record is stamped with the signed-in account.
    [Fact]
    public void WholeSave_NextStartTakesEachSlotFromTheNewerOfFileAndCloud()
    {
        var data = (Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetRecordData());
        SetSlot(data, 1, "2030/01/02 10:00", 5);
        GameDataPersistance.SetRecordData(Json.Serialize(data));
        GameDataPersistance.SaveData();
        // Another machine later pushed its record to the cloud: a newer slot 0, an older slot 1.
        SetSlot(data, 0, "2030/01/03 10:00", 7);
        SetSlot(data, 1, "2030/01/01 10:00", 2);
        PushToCloud(Json.Serialize(data));

        Restart();

        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "steam", "game_save.sav")));
        Assert.Equal(7L, Slot(0)["gameRound"]);
        Assert.Equal(5L, Slot(1)["gameRound"]);
        Assert.Equal(SteamUser.GetSteamID().GetAccountID().ToString(), ((Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetRecordData()))["playerID"]);
    }

    // A local save stamped with another account takes no part in the merge, so even its
    // newer slot gives way to the signed-in account's cloud record.
    [Fact]
    public void WholeSave_LocalSaveOfAnotherAccountGivesWayToTheCloud()
    {
        var data = (Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetRecordData());
        SetSlot(data, 0, "2030/01/03 10:00", 9);
        data["playerID"] = "99999999";
        GameDataPersistance.SetRecordData(Json.Serialize(data));
        GameDataPersistance.SaveData();
        data.Remove("playerID");
        SetSlot(data, 0, "2030/01/01 10:00", 4);
        PushToCloud(Json.Serialize(data));

        Restart();

        Assert.Equal(4L, Slot(0)["gameRound"]);
    }

    // A cloud that holds a profile but no record leaves the local save's progress in place.
    [Fact]
    public void WholeSave_CloudWithoutRecordKeepsTheLocalProgress()
    {
        var data = (Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetRecordData());
        SetSlot(data, 1, "2030/01/02 10:00", 5);
        GameDataPersistance.SetRecordData(Json.Serialize(data));
        GameDataPersistance.SaveData();
        File.Delete(Path.Combine(Application.persistentDataPath, "steam_remote", "lc_game_data"));

        Restart();

        Assert.Equal(5L, Slot(1)["gameRound"]);
    }

    // A cloud record that is not an object, or a local record short of slots, still leaves the
    // local progress in place; a slot only the cloud holds is taken from the cloud.
    [Theory]
    [InlineData(4, "[]")]
    [InlineData(3, null)]
    public void WholeSave_FailedOrShortMergeKeepsTheLocalProgress(int localSlots, string cloud)
    {
        var data = (Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetRecordData());
        SetSlot(data, 3, "2030/01/01 10:00", 7);
        cloud ??= Json.Serialize(data);
        SetSlot(data, 1, "2030/01/02 10:00", 5);
        ((List<object>)data["record"]).RemoveRange(localSlots, 4 - localSlots);
        GameDataPersistance.SetRecordData(Json.Serialize(data));
        GameDataPersistance.SaveData();
        PushToCloud(cloud);

        Restart();

        Assert.Equal(5L, Slot(1)["gameRound"]);
        Assert.Equal(7L, Slot(3)["gameRound"]);
    }

    // A record at round 2 credits the round-2 boss in the compendium once; later starts that
    // save the compendium leave its count as it is.
    [Fact]
    public void Compendium_LaterRoundBossIsCreditedOnceOverRestarts()
    {
        var data = (Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetRecordData());
        SetSlot(data, 0, "2030/01/02 10:00", 2);
        GameDataPersistance.SetRecordData(Json.Serialize(data));
        DDSystem sys = ItemSystem();
        sys.supplyMgr.supplies = new List<SupplyInfo>();
        sys.propsMgr.active_props_list = sys.propsMgr.passive_common_list = sys.propsMgr.passive_elf_list = sys.propsMgr.passive_treasure_list = new List<PropsInfo>();
        ManualDataMgr Manual()
        {
            ManualDataMgr manual = Node(sys.gameObject, "SingleSystem", typeof(ManualDataMgr)).GetComponent<ManualDataMgr>();
            manual.monster_manual_list = new List<UIMonsterManual.MonsterInfo>();
            manual.boss_manual_list = new List<UIMonsterManual.MonsterInfo> { new UIMonsterManual.MonsterInfo { monster_name = "DemonTheLord_P2" } };
            EngineLoop.RunFrames(1);
            return manual;
        }

        for (int start = 0; start < 2; start++)
        {
            ManualDataMgr manual = Manual();
            manual.SaveData();
            GameDataPersistance.SaveData();
            UnityEngine.Object.DestroyImmediate(manual.gameObject);
            Restart();
        }

        Assert.Equal(1, Manual().boss_list["DemonTheLord_P2"]);
    }

    // A mid-run save keeps the stage, seed and the stage's chest and NPC state, is offered for
    // Continue after a restart and reads back as LoadProfile reads it; entering another stage
    // forgets the chests and NPCs of the stage left. The saves made at game over and when an online
    // run ends (SaveProfile with no flag) are not offered for Continue.
    [Fact]
    public void Profile_MidRunSaveIsContinuedAfterRestart()
    {
        Dictionary<string, object> Saved() => (Dictionary<string, object>)((Dictionary<string, object>)Json.Deserialize(GameDataPersistance.GetProfile()))["profile"];
        DDSystem sys = BuildSystem();
        EngineLoop.Tick();
        ProfileMgr profile = sys.profileMgr;
        profile.StageName = "level_1_room_3";
        profile.SyncSeed = 1234;
        profile.profileHolder.SetCurStageChest("chest_a", false);
        profile.profileHolder.SetCurStageNPC("smith", 2);
        profile.SaveProfile(true);
        GameDataPersistance.SaveData();

        Restart();
        Assert.True((bool)Saved()["isCanLoadProfile"]);
        var holder = new ProfileHolder();
        holder.SetProfile(Json.Deserialize(GameDataPersistance.GetProfile()));
        Assert.Equal(("level_1_room_3", 1234, 2), (holder.curStage, holder.stageSeed, holder.GetCurStageNPCState("smith")));
        Assert.False(holder.GetCurStageChestState("chest_a"));

        profile.StageName = "level_1_room_4";
        Assert.Equal("level_1_room_3", profile.profileHolder.lastStage);
        Assert.False(profile.isHadDropChest);
        Assert.Equal(0, profile.profileHolder.GetCurStageNPCState("smith"));

        profile.SaveProfile();
        Assert.False((bool)Saved()["isCanLoadProfile"]);
    }

    // Continue after a restart (LoadProfile) spawns the hero and gives it back what the saved one
    // held: its weapon (name, seed, enchant), the potion in its bag, base attack, HP and money, and
    // the drunk potions are identified again.
    [Fact]
    public void Profile_ContinueGivesTheHeroBackItsWeaponBagAndAttributes()
    {
        DDSystem sys = ItemSystem();
        Hero saved = NewHero(sys, 7);
        Equipment sword = sys.equipMgr.getEquipmentCloneAndInit("sword");
        Potion potion = sys.potionMgr.GetAllPotionByName("Healing_Potion");
        EngineLoop.RunFrames(3);
        sword.EnchantAttributeIndex = 2;
        sword.GetWithoutPickOnServer(saved.NetId);
        potion.GetWithoutPickOnServer(saved.NetId);
        EngineLoop.RunFrames(3);
        (saved.Attribute.Attack, saved.propertiesInspector.maxHp, saved.propertiesInspector.CurrentHp) = (12, 90, 40);
        sys.bagMgr.GetBagSystem(saved.NetId).AddMoneyOnServer(30);
        sys.potionMgr.UsePotion(Potion.PotionType.Healing_Potion);
        sys.profileMgr.SaveProfile(true);
        GameDataPersistance.SaveData();

        Restart();
        sys.heros.Clear();
        sys.potionMgr.UnIdentifyAllPotion();
        ContinueScene(sys);
        sys.profileMgr.LoadProfile();
        // The drunk potions are the restore's last step.
        Assert.True(EngineLoop.RunUntil(() => sys.potionMgr.IsHadUsed(Potion.PotionType.Healing_Potion), 600));

        Hero hero = Assert.Single(sys.heros);
        Assert.Equal(("sword", sword.Sync_Seed, 2), (hero.Weapon.itemName, hero.Weapon.Sync_Seed, hero.Weapon.EnchantAttributeIndex));
        Assert.Equal(new Dictionary<string, int> { ["Healing_Potion"] = 1 }, sys.bagMgr.GetBagSystem(hero.NetId).GetAllItemList());
        Assert.Equal((12, 90, 40, 30), (hero.Attribute.Attack, hero.propertiesInspector.maxHp, hero.propertiesInspector.CurrentHp, sys.bagMgr.GetBagSystem(hero.NetId).GetMoney()));
    }

    /// <summary>The system with the managers a hero's bag and equipment go through, a sword and a potion to spawn, in an offline room.</summary>
    private static DDSystem ItemSystem()
    {
        DDSystem sys = BuildSystem();
        Node(sys.gameObject, "DailyTaskMgr", typeof(DailyTaskMgr));
        sys.bagMgr = Node(sys.gameObject, "BagMgr", typeof(BagMgr)).GetComponent<BagMgr>();
        sys.itemDropSys = Node(sys.gameObject, "ItemDropSys", typeof(ItemDropSys)).GetComponent<ItemDropSys>();
        sys.propsMgr = Node(sys.gameObject, "PropsMgr", typeof(PropsMgr)).GetComponent<PropsMgr>();
        sys.supplyMgr = Node(sys.gameObject, "SuppliesMgr", typeof(SuppliesMgr)).GetComponent<SuppliesMgr>();
        sys.coinMgr = Node(sys.gameObject, "CoinMgr", typeof(CoinMgr)).GetComponent<CoinMgr>();
        sys.actionMgr = Node(sys.gameObject, "ActionMgr", typeof(ActionMgr)).GetComponent<ActionMgr>();
        sys.attrsMgr = Node(sys.gameObject, "AttributesMgr", typeof(AttributesMgr)).GetComponent<AttributesMgr>();
        sys.attrsMgr.attribute_enchant = new[] { new Equipment.EquipAttribute(), new Equipment.EquipAttribute(), new Equipment.EquipAttribute() };
        sys.equipMgr = Node(sys.gameObject, "EquipmentMgr", typeof(EquipmentMgr)).GetComponent<EquipmentMgr>();
        sys.equipMgr.weapons = new List<EquipmentInfo> { new EquipmentInfo { itemName = "sword" } };
        sys.potionMgr.potion_prefab_list = new List<PotionInfo> { new PotionInfo { type = Potion.PotionType.Healing_Potion, itemName = "Healing_Potion" } };
        Equipment sword = Resources.CreatePrefab("sword").AddComponent<PhotonView>().gameObject.AddComponent<Equipment>();
        (sword.type, sword.itemName) = (Equipment.EquipType.WEAPON, "sword");
        Potion potion = Resources.CreatePrefab("Healing_Potion").AddComponent<PhotonView>().gameObject.AddComponent<Potion>();
        (potion.type, potion.itemName) = (Potion.PotionType.Healing_Potion, "Healing_Potion");
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("profile");
        EngineLoop.Tick();
        sys.gameDataMgr.recordMgr_list.Add(UnityEngine.Object.Instantiate(sys.gameDataMgr.recordMgr_prefab).GetComponent<RecordMgr>());
        return sys;
    }

    /// <summary>What Continue spawns into: the network hero and bag prefabs and the stage.</summary>
    private static void ContinueScene(DDSystem sys)
    {
        sys.gameObject.AddComponent<PhotonView>();
        Node(null, "texts", typeof(NpcDialogCtrl)).GetComponent<NpcDialogCtrl>().not_enough_money_dialog = new List<DictionaryOfGameLanguageAndString> { new DictionaryOfGameLanguageAndString() };
        sys.prefabsInNet = Node(sys.gameObject, "PrefabsInNetwork", typeof(PrefabsInNetwork)).GetComponent<PrefabsInNetwork>();
        sys.prefabsInNet.character_prefab_name = "profile_hero";
        GameObject prefab = Resources.CreatePrefab("profile_hero");
        foreach (Type t in new[] { typeof(PhotonView), typeof(Animator), typeof(HumanAppearance), typeof(Hero) }) prefab.AddComponent(t);
        Node(prefab, "noumenon");
        GameObject bag = Resources.CreatePrefab("profile_bag");
        bag.AddComponent<PhotonView>();
        bag.AddComponent<BagSystem>();
        sys.bagMgr.bagSystem_prefab = bag;
        GameObject stage = Node(null, "stage");
        Node(Node(stage, "entity"), "hero");
        sys.stageCtrl.cur_stage = stage.AddComponent<GameStage>();
    }

    /// <summary>A hero as the network spawns it, with the bag that registers itself for it.</summary>
    private static Hero NewHero(DDSystem sys, int view)
    {
        var heroObj = new GameObject("hero");
        heroObj.SetActive(false);
        heroObj.AddComponent<PhotonView>().ViewID = view;
        heroObj.AddComponent<HumanAppearance>();
        heroObj.AddComponent<Animator>();
        Hero hero = heroObj.AddComponent<Hero>();
        sys.heros.Add(hero);
        var bagObj = new GameObject("bag");
        bagObj.SetActive(false);
        bagObj.AddComponent<BagSystem>();
        PhotonView bagView = bagObj.AddComponent<PhotonView>();
        bagView.ViewID = view + 1;
        bagView.InstantiationData = new EntityToken { sync_view_id = view }.data;
        bagObj.SetActive(true);
        EngineLoop.RunFrames(2);
        return hero;
    }

    // Volume, resolution and language are saved, read back on the next start, and the saved
    // resolution is applied to the window when the resolution manager starts.
    [Fact]
    public void Settings_SavedResolutionAudioAndLanguageComeBackAndApply()
    {
        GameSettingMgr settings = GameSettingMgr.singleton;
        settings.bg_music_value = 0.2f;
        settings.resolution_index = 3;
        settings.language = GameLanguage.Japanese;
        settings.Save();
        GameDataPersistance.SaveIsFirstGame(false);
        GameDataPersistance.SaveData();

        Restart();
        settings.SpecialSetLanguage(GameLanguage.English);
        settings.Load();
        Assert.Equal((0.2f, 3, GameLanguage.Japanese), (settings.bg_music_value, settings.resolution_index, settings.language));

        Screen.fullScreen = false;
        new GameObject("ResolutionMgr").AddComponent<ResolutionMgr>();
        EngineLoop.RunFrames(10);
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
    }

    // Dragging the effect slider previews the volume on the effects playing; leaving the menu
    // without saving puts the saved volume back on them.
    [Fact]
    public void Settings_ExitWithoutSavingPutsTheEffectVolumeBack()
    {
        DDSystem sys = BuildSystem();
        AudioMgr audio = sys.audioMgr = Node(sys.gameObject, "AudioMgr", typeof(AudioMgr)).GetComponent<AudioMgr>();
        (audio.clip_dict_keys, audio.clip_dict_values) = (new List<string> { "rain" }, new List<AudioClip> { new AudioClip { length = 5 } });
        foreach (FieldInfo text in typeof(UITextCtrl).GetFields())
            if (text.FieldType == typeof(DictionaryOfGameLanguageAndString)) text.SetValue(UITextCtrl.Instance, Text("text"));
        Node(null, "VoiceChatMgr", typeof(VoiceChatMgr));
        GameObject setting = Node(null, "Setting");
        setting.AddComponent<SettingUI>().enabled = false;
        GameObject menu = Node(setting, "gameSetting");
        foreach (string path in new[] { "Music/Text", "Sound/Text", "Mic/Text", "Resolution/resolution_text" }) NodeAt(menu, path, typeof(TMPro.TextMeshProUGUI));
        for (GameLanguage language = 0; language < GameLanguage.None; language++) NodeAt(menu, "Language/language_text_" + language, typeof(TMPro.TextMeshProUGUI));
        GameSettingUI ui = menu.AddComponent<GameSettingUI>();
        (ui.menu_list, ui.language_sprite, ui.resolution_name_list) = (new List<GameObject>(), new List<Sprite> { null, null }, new List<string> { "a", "b", "c", "d", "e", "f" });
        foreach (SettingMenuCategory category in Enum.GetValues<SettingMenuCategory>())
        {
            GameObject row = Node(menu, category.ToString());
            Node(row, "name", typeof(TMPro.TextMeshProUGUI), typeof(TextColorTransition));
            Node(row, "L_image", typeof(Image));
            Node(row, "R_image", typeof(Image));
            ui.menu_list.Add(row);
        }
        (ui.music_slider, ui.sound_slider, ui.mic_slider) = (Node(menu, "music_slider", typeof(Slider)).GetComponent<Slider>(), Node(menu, "sound_slider", typeof(Slider)).GetComponent<Slider>(), Node(menu, "mic_slider", typeof(Slider)).GetComponent<Slider>());
        ui.sound_slider.onValueChanged.AddListener(_ => ui.OnSoundValueChange());
        foreach (string toggle in new[] { "openMic_toggle", "receiveVoice_toggle", "shake_toggle", "combo_toggle", "dialog_toggle", "crossplay_toggle", "vsync_toggle" })
            Set(ui, toggle, Node(menu, toggle, typeof(Toggle)).GetComponent<Toggle>());
        ui.delete_tips_obj = Node(menu, "delete_tips", typeof(SameKeyTips)).GetComponent<SameKeyTips>();
        EngineLoop.Tick();
        GameSettingMgr.singleton.sound_value = 0.5f;
        audio.playSoundEffect("rain", true);
        AudioSource rain = audio.GetComponentInChildren<AudioSource>();

        ui.Show();
        ui.sound_slider.value = 1f;
        Assert.Equal(0.9f, rain.volume, 3);
        ui.HandleInput(InputController.KeyType.EXIT);

        Assert.Equal(0.45f, rain.volume, 3);
    }

    // A keyboard key rebound on the key settings page is saved, and after a restart the new
    // key, not the old one, triggers the action.
    [Fact]
    public void KeyRebinding_NewKeyTriggersTheActionAfterRestart()
    {
        DDSystem sys = BuildSystem();
        EngineLoop.Tick();
        var mapping = new List<BindingKey>(sys.inputMapping.key_mapping);
        int attack = 31 + (int)InputController.KeyType.Attack;
        var old = (KeyCode)Enum.Parse(typeof(KeyCode), ((InControl.Key)mapping[attack].bindings[0]).ToString());
        mapping[attack] = new BindingKey((int)InControl.Key.J);
        sys.inputMapping.SaveKeyMapping(mapping);

        EngineLoop.Reset();
        Restart();
        sys = BuildSystem();
        EngineLoop.Tick();
        Input.SetKey(KeyCode.J, true);
        Assert.True(sys.inputCtrl.GetKeyDown(InputController.KeyType.Attack));
        Input.SetKey(KeyCode.J, false);
        EngineLoop.Tick();
        Input.SetKey(old, true);
        Assert.False(sys.inputCtrl.GetKeyDown(InputController.KeyType.Attack));
        Input.SetKey(old, false);
    }

    // Loading saved bindings tops up slots 13 and 16 with their fixed codes only when they
    // are missing, so restarts and saves do not pile up copies.
    [Fact]
    public void KeyBindings_ReloadAddsFixedCodesOnlyWhenMissing()
    {
        for (int start = 0; start < 2; start++)
        {
            DDSystem sys = BuildSystem();
            EngineLoop.Tick();
            sys.inputMapping.SaveKeyMapping(new List<BindingKey>(sys.inputMapping.key_mapping));
            EngineLoop.Reset();
            Restart();
        }
        DDSystem last = BuildSystem();
        EngineLoop.Tick();

        Assert.Equal(new[] { 26, 24, 31, 33 }, last.inputMapping.key_mapping[13].bindings);
        Assert.Equal(new[] { 25, 30, 28 }, last.inputMapping.key_mapping[16].bindings);
    }

    // A returning player's own language choice outlives a restart while the platform's language
    // setting is unchanged, and the title builds its menu from that language's UI.
    [Fact]
    public void Language_PlayersChoiceSurvivesRestartAndPicksThatLanguagesMenu()
    {
        GameSettingMgr.singleton.language = GameLanguage.Japanese;
        GameSettingMgr.singleton.Save();
        GameDataPersistance.SaveIsFirstGame(false);
        GameDataPersistance.SavePlatformGameSettingLanguage(GameLanguage.English);
        GameDataPersistance.SaveData();
        Restart();
        GameSettingMgr.singleton.Load();
        var menus = new List<GameObject>();
        foreach (GameLanguage language in Enum.GetValues<GameLanguage>())
        {
            GameObject menu = Resources.CreatePrefab("jobsave/UI_MainMenu_" + language);
            Node(menu, "EventSystem", typeof(EventSystem));
            Node(Node(Node(menu, "Forward_Canvas"), "SceneChangeAnim", typeof(Animator), typeof(SceneChange)), "TipsText", typeof(TMPro.TextMeshProUGUI));
            Node(menu, language.ToString());
            menu.AddComponent<RectTransform>();
            menu.AddComponent<UIMgr>();
            menus.Add(menu);
        }
        Node(null, "UI_Ctrl", typeof(UITextCtrl), typeof(UIChangeLanguageCtrl)).GetComponent<UIChangeLanguageCtrl>().ui_mainMenu_list = menus;

        new GameObject("MainMenuCtrl").AddComponent<MainMenuCtrl>();

        Assert.Equal(GameLanguage.Japanese, GameSettingMgr.singleton.language);
        Assert.NotNull(UIMgr.Instance.transform.Find("Japanese"));
    }
}
