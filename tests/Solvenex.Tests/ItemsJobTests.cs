using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MiniJSON;
using Photon.Pun;
using Solvenex;
using Steamworks;
using UnityEngine;
using Xunit;
using static TestObjects;

// Item, economy and meta-progress jobs through the game's own managers, each on a fresh
// engine and its own persistent data folder.
public class ItemsJobTests : IDisposable
{
    public ItemsJobTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "solvenex-items-" + Guid.NewGuid().ToString("N"));
    }

    private DDSystem system;

    public void Dispose() => EndGame(system);

    private DDSystem Game(params (string name, Type type)[] managers) => system = SteamGame("ItemsJobTests", managers);

    // An armour's rare attribute is rolled from its sync seed through the attribute pools,
    // so two copies with one seed roll alike; enchanting adds the enchant pool's attribute.
    [Fact]
    public void EquipmentRollsFromSeed_AndEnchantAddsAttribute()
    {
        DDSystem dd = Game(("AttributesMgr", typeof(AttributesMgr)));
        Equipment.EquipAttribute Attr(Equipment.EquipAttributeType t, int v) => new Equipment.EquipAttribute { type = t, value = v };
        dd.attrsMgr.attribute_rare1 = new[] { Attr(Equipment.EquipAttributeType.HP, 5), Attr(Equipment.EquipAttributeType.ATTACK, 3), Attr(Equipment.EquipAttributeType.CRITICAL, 2) };
        dd.attrsMgr.attribute_enchant = new[] { Attr(Equipment.EquipAttributeType.DEFENCE, 7) };
        var types = new[] { Equipment.EquipAttributeType.HP, Equipment.EquipAttributeType.ATTACK, Equipment.EquipAttributeType.CRITICAL };
        int[] Roll()
        {
            Equipment e = new GameObject("leather").AddComponent<Equipment>();
            e.type = Equipment.EquipType.ARMOR;
            e.basicAttributes = new List<Equipment.EquipAttribute> { Attr(Equipment.EquipAttributeType.DEFENCE, 10) };
            e.appendRandomAttr1 = 100;
            e.Sync_Seed = 424242;
            e.ReInitAttribute();
            e.EnchantEquip();
            return Array.ConvertAll(types, t => e.getValueForAttrType(t)).Append(e.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE)).ToArray();
        }

        int[] first = Roll();
        Assert.Equal(first, Roll());
        Assert.Single(first.Take(3), v => v != 0);
        Assert.Equal(17, first[3]);
    }

    // A weapon looked at while the hero holds none: the tip's compare box shows the weapon's whole values
    // as gains.
    [Fact]
    public void CompareBox_NothingEquippedInSlot_ShowsFullValues()
    {
        Game();
        new GameObject("UI_Ctrl").AddComponent<UITextCtrl>();
        GameObject box = Node(null, "TipBox");
        foreach (string path in new[] { "intro", "name", "had_text", "CompareBox/Hp/content", "CompareBox/Atk/content", "CompareBox/Def/content", "CompareBox/Speed/content", "CompareBox/Critical/content", "CompareBox/CD/content" })
            NodeAt(box, path, typeof(TMPro.TextMeshProUGUI));
        NodeAt(box, "index_image", typeof(UnityEngine.UI.Image));
        TipBox tip = box.AddComponent<TipBox>();
        EngineLoop.RunFrames(1);
        var heroObj = new GameObject("hero");
        heroObj.SetActive(false);
        Hero hero = heroObj.AddComponent<Hero>();
        var swordObj = new GameObject("sword");
        swordObj.SetActive(false);
        Equipment sword = swordObj.AddComponent<Equipment>();
        sword.type = Equipment.EquipType.WEAPON;
        sword.basicAttributes = new List<Equipment.EquipAttribute> { new Equipment.EquipAttribute { type = Equipment.EquipAttributeType.ATTACK, value = 10 } };

        tip.ShowCompareBox(hero, sword);

        Assert.Equal("+10", box.transform.Find("CompareBox/Atk/content").GetComponent<TMPro.TextMeshProUGUI>().text);
    }

    // The one-arm bandit rolls the Cthulhu award while every Cthulhu weapon is still locked:
    // no weapon is spawned and the roll goes on (null award) instead of throwing.
    [Fact]
    public void CthulhuAward_AllCthulhuWeaponsLocked_ReturnsNoWeaponWithoutThrowing()
    {
        var holder = new GameObject("EquipmentMgr");
        holder.SetActive(false);
        EquipmentMgr equips = holder.AddComponent<EquipmentMgr>();
        equips.cthulhu_weapons = new List<EquipmentInfo> { new EquipmentInfo { itemName = "cthulhu_blade", isCanDrop = false } };

        Equipment weapon = null;
        Exception thrown = Record.Exception(() => weapon = equips.GetCthulhuWeaponByRandom());

        Assert.Null(thrown);
        Assert.Null(weapon);
    }

    // A potion spawned from the potion table shows the unknown name until its type has been
    // drunk once; the drunk types saved with the profile identify them again after a restart.
    [Fact]
    public void PotionIdentifiedOnceDrunk_AndRestoredFromSavedList()
    {
        new GameObject("UI_Ctrl").AddComponent<UITextCtrl>().unknow_potion = Text("???");
        DDSystem dd = Game(("PotionMgr", typeof(PotionMgr)));
        PotionMgr potions = dd.potionMgr;
        potions.potion_prefab_list = new List<PotionInfo> { new PotionInfo { type = Potion.PotionType.Healing_Potion, itemName = "Healing_Potion" } };
        GameObject prefab = Resources.CreatePrefab("Healing_Potion");
        prefab.AddComponent<PhotonView>();
        Potion kind = prefab.AddComponent<Potion>();
        kind.type = Potion.PotionType.Healing_Potion;
        kind.itemNameForShow = Text("Healing Potion");
        EngineLoop.RunFrames(1);
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("items");

        Potion potion = potions.GetAllPotionByName("Healing_Potion");
        Assert.Equal("Healing_Potion", potion.name);
        Assert.Equal("???", potion.GetItemName());
        potions.UsePotion(Potion.PotionType.Healing_Potion);
        Assert.Equal("Healing Potion", potion.GetItemName());

        List<string> saved = potions.GetHadDrinkPotion();
        potions.UnIdentifyAllPotion();
        Assert.Equal("???", potion.GetItemName());
        potions.SetHadDrinkPotion(saved);
        Assert.Equal("Healing Potion", potion.GetItemName());
    }

    // A picked-up soul goes into each hero's bag, the run statistics and the soul-reaper
    // achievement; the bag keeps souls within 0..1023 when adding and spending.
    [Fact]
    public void SoulPickup_FillsBagStatsAndAchievement_BagClampsSouls()
    {
        var texts = new GameObject("texts");
        texts.SetActive(false);
        NpcDialogCtrl dialogs = texts.AddComponent<NpcDialogCtrl>();
        dialogs.bag_full_dialog = dialogs.can_take_dialog = dialogs.had_item_dialog = new List<DictionaryOfGameLanguageAndString> { new DictionaryOfGameLanguageAndString() };
        texts.SetActive(true);
        DDSystem dd = Game(("BagMgr", typeof(BagMgr)), ("AchievementMgr", typeof(AchievementMgr)));
        EngineLoop.RunFrames(1);
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("items");
        var heroObj = new GameObject("hero");
        heroObj.SetActive(false);
        heroObj.AddComponent<PhotonView>().ViewID = 7;
        Hero hero = heroObj.AddComponent<Hero>();
        StatisticsData.Instance.ClearData();
        hero.PlayerIndex = 0;
        dd.heros.Add(hero);
        var bagObj = new GameObject("bag");
        bagObj.SetActive(false);
        BagSystem bag = bagObj.AddComponent<BagSystem>();
        bagObj.AddComponent<PhotonView>().ViewID = 8;
        bagObj.SetActive(true);
        dd.bagMgr.AddPlayer(hero.NetId, bag);
        Soul soul = new GameObject("soul").AddComponent<Soul>();
        soul.value = 30;

        Assert.True(soul.PickUpOnLocal(hero.NetId));
        Assert.Equal(30, bag.GetSoul());
        Assert.Equal(30, StatisticsData.Instance.GetStatisticsPersonalData(hero.GetStatID()).pick_soul);
        Assert.Equal(30, PlayerPrefs.GetInt(AchievementType.Soul_Reaper + "_progress"));

        bag.AddSoul(2000);
        Assert.Equal(1023, bag.GetSoul());
        bag.AddSoul(-5000);
        Assert.Equal(0, bag.GetSoul());
    }

    // A record's talent tree loads from the save; learning a talent charges its soul cost
    // and raises the total level (which counts toward the treasure-hunter achievement), so each
    // next cost grows by the per-level ratio; refunding the saved tree gives back all that was paid.
    [Fact]
    public void TalentLevelUp_ChargesRisingCosts_RefundReturnsThem()
    {
        Game(("AchievementMgr", typeof(AchievementMgr)));
        var record = new GameObject("record").AddComponent<RecordMgr>();
        var genius = new GameObject("GeniusMgr").AddComponent<GeniusMgr>();
        genius.transform.SetParent(record.transform);
        var tree = new GameObject("tree").AddComponent<GeniusTree>();
        tree.transform.SetParent(genius.transform);
        var talent = new GameObject("talent").AddComponent<Genius>();
        talent.transform.SetParent(tree.transform);
        Set(talent, "levelup_soul_num", new List<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> { 10, 20, 30 });
        record.LoadRecord(Json.Deserialize("{\"gameRound\":1,\"isFirstTime\":false,\"isGameRoundUp\":false,\"unLockEquip\":[],\"unLockProps\":[],"
            + "\"genius\":{\"level\":0,\"soul\":40,\"tree_list\":[{\"isUnLock\":true,\"genius_list\":[{\"index\":0,\"level\":0,\"maxLevel\":5}]}]}}"),
            NetworkMgr.gameLobbyCtrl.UniqueId, 0);
        Assert.Equal(3, talent.MaxLevel);

        genius.GeniusLevelUp(0, 0);
        Assert.Equal(30, genius.SoulNum);
        Assert.Equal(22, talent.LevelUpSoul());
        Assert.True(talent.IsCanLevelUp());
        genius.GeniusLevelUp(0, 0);

        Assert.Equal(2, talent.Level);
        Assert.Equal(8, genius.SoulNum);
        Assert.False(talent.IsCanLevelUp());
        Assert.Equal(2, PlayerPrefs.GetInt(AchievementType.Rookie_Treasure_Hunter + "_progress"));
        Assert.Equal(40, genius.RecoverGeniusToSoul(genius.GetGeniusData()));
    }

    // Counters kept for a hero's statistics row survive the mid-run profile save and load
    // (MiniJSON), and the results screen's row string and clock read them back.
    [Fact]
    public void RunStatistics_SurviveProfileSaveAndFeedResultsRow()
    {
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("items");
        StatisticsData stats = StatisticsData.Instance;
        stats.ClearData();
        var heroObj = new GameObject("hero");
        heroObj.SetActive(false);
        heroObj.AddComponent<PhotonView>();
        Hero hero = heroObj.AddComponent<Hero>();
        hero.PlayerIndex = 0;
        StatisticsData.PersonalStatisticsData row = stats.GetStatisticsPersonalData(hero.GetStatID());
        row.kill_monster_num = 30; row.pick_money = 40; row.pick_soul = 7; row.total_damage = 1200; row.received_damage = 300;
        stats.total_time = 3725.4f;

        string saved = Json.Serialize(stats.GetStatisticsData());
        stats.ClearData();
        stats.SetStatisticsData(Json.Deserialize(saved));

        Assert.Equal(1, stats.DataCount);
        Assert.Equal("30_40_7_1200_300", stats.GetStatisticsPersonalData(hero.GetStatID()).GetAllDataAsString());
        Assert.Equal("01:02:05", stats.GetTotalTimeString());
    }

    // Achievement progress saved by the game reaches the Steam stats once it meets the
    // target the platform start-up wrote, and not before.
    [Fact]
    public void AchievementProgress_ReachesSteamStatAtTarget()
    {
        SteamUserStats.SetStat("Potion_Addict_progress", 0);
        DDSystem dd = Game(("AchievementMgr", typeof(AchievementMgr)));
        EngineLoop.RunFrames(1);

        dd.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Potion_Addict, 99);
        Assert.True(SteamUserStats.GetStat("Potion_Addict_progress", out int before));
        Assert.Equal(0, before);
        dd.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Potion_Addict, 1);

        Assert.True(SteamUserStats.GetStat("Potion_Addict_progress", out int after));
        Assert.Equal(100, after);
    }

    // Today's stored challenge combination turns its rules on when the run starts, and
    // stopping the challenge turns every rule off.
    [Fact]
    public void DailyChallenge_TodaysRulesOnUntilStopped()
    {
        PlayerPrefs.SetString("DailyTaskIndex", DateTime.Now.ToShortDateString() + ":0");
        Game(("DailyTaskMgr", typeof(DailyTaskMgr)));
        DailyTaskMgr daily = DailyTaskMgr.Instance;

        daily.StartDailyTask();
        Assert.True(daily.CheckDailyTask(DailyTaskMgr.DailyTaskType.KindMerchant));
        Assert.True(daily.CheckDailyTask(DailyTaskMgr.DailyTaskType.PriceFluctuation));
        Assert.False(daily.CheckDailyTask(DailyTaskMgr.DailyTaskType.DoubleAttack));

        daily.StopDailyTask();
        Assert.False(daily.CheckDailyTask(DailyTaskMgr.DailyTaskType.KindMerchant));
    }

    // The compendium keeps what was picked up through a save and a restart; on loading it
    // keeps only names that have a compendium entry.
    [Fact]
    public void CompendiumEntriesPersistAndUnknownNamesDrop()
    {
        GameDataPersistance.LoadData();
        DDSystem dd = Game(("AchievementMgr", typeof(AchievementMgr)));
        T Sleeping<T>(string name) where T : Component
        {
            var obj = new GameObject(name);
            obj.SetActive(false);
            obj.transform.SetParent(dd.transform);
            return obj.AddComponent<T>();
        }
        EquipmentMgr equips = Sleeping<EquipmentMgr>("EquipmentMgr");
        equips.weapons = new List<EquipmentInfo>();
        equips.armors = new List<EquipmentInfo> { new EquipmentInfo { itemName = "leather", category = Equipment.EquipCategory.LIGHT } };
        Sleeping<SuppliesMgr>("SuppliesMgr").supplies = new List<SupplyInfo>();
        Sleeping<PotionMgr>("PotionMgr").potion_prefab_list = new List<PotionInfo> { new PotionInfo { itemName = "Healing_Potion" } };
        PropsMgr props = Sleeping<PropsMgr>("PropsMgr");
        props.active_props_list = props.passive_common_list = props.passive_elf_list = props.passive_treasure_list = new List<PropsInfo>();
        typeof(DDSystem).GetMethod("InitChildObj", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dd, null);
        ManualDataMgr Manual()
        {
            var single = new GameObject("SingleSystem");
            single.transform.SetParent(dd.transform);
            ManualDataMgr manual = single.AddComponent<ManualDataMgr>();
            manual.monster_manual_list = new List<UIMonsterManual.MonsterInfo>();
            manual.boss_manual_list = new List<UIMonsterManual.MonsterInfo>();
            EngineLoop.RunFrames(1);
            return manual;
        }

        ManualDataMgr first = Manual();
        first.AddPickupItem("Healing_Potion");
        first.AddPickupItem("no_such_item");
        first.AddPickupEquip("leather");
        first.SaveData();
        GameDataPersistance.SaveData();
        UnityEngine.Object.DestroyImmediate(first.gameObject);
        GameDataPersistance.LoadData();

        ManualDataMgr second = Manual();
        Assert.Equal(new[] { "Healing_Potion" }, second.item_list);
        Assert.Equal(new[] { "leather" }, second.equip_list);
    }

    // The compendium's boss page with fewer listed bosses than pooled cells comes up on its
    // first Show and again on the next, instead of throwing out of range.
    [Fact]
    public void BossManual_FewerBossesThanCells_ShowsTwiceWithoutThrowing()
    {
        GameObject menu = Node(null, "ManualUI", typeof(RectTransform));
        GameObject page = Node(menu, "Boss_Manual", typeof(RectTransform));
        Node(page, "Intro", typeof(UIBossManualIntro));
        GameObject view = Node(page, "Scroll View", typeof(RectTransform));
        Node(view, "selectedImage", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        GameObject grid = Node(view, "Grid", typeof(RectTransform), typeof(GridAndLoop));
        for (int i = 0; i < 5; i++)
        {
            GameObject cell = Node(grid, "cell" + i, typeof(RectTransform));
            Node(cell, "name_text", typeof(TMPro.TextMeshProUGUI));
            Node(cell, "num_text", typeof(TMPro.TextMeshProUGUI));
            UIBossManualUnit unit = cell.AddComponent<UIBossManualUnit>();
            unit.cover_image = Node(cell, "cover", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            unit.icon_image = Node(cell, "icon", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
        }
        Node(page, "ScrollBar", typeof(UnityEngine.UI.Scrollbar));
        Node(page, "progress_text", typeof(TMPro.TextMeshProUGUI));
        UIBossManual bosses = page.AddComponent<UIBossManual>();
        Set(bosses, "grid", grid.GetComponent<RectTransform>());
        EngineLoop.Tick();
        menu.SetActive(false); // the manual's own sections are not built; only its sprite data is read
        ManualUI manual = menu.AddComponent<ManualUI>();
        typeof(ManualUI).GetProperty("ManualSpriteData").SetValue(manual, Node(null, "sprites").AddComponent<ManualSpriteData>());

        var listed = new List<UIMonsterManual.MonsterInfo>
        {
            new UIMonsterManual.MonsterInfo { monster_name = "boss_a", icon_name = "a", indexStr = "1", name = Text("A"), visible = true },
            new UIMonsterManual.MonsterInfo { monster_name = "boss_b", icon_name = "b", indexStr = "2", name = Text("B"), visible = true },
        };
        bosses.InitData(listed, new Dictionary<string, int> { ["boss_a"] = 1 });

        Assert.Null(Record.Exception(() => bosses.Show()));
        Assert.Null(Record.Exception(() => bosses.Show()));
        Assert.Equal("boss_b", grid.transform.GetChild(1).GetComponent<UIBossManualUnit>().cur_monster.monster_name);
    }

    // An unlock is stored to Steam; Steam's store callback marks it finished, after which
    // its progress is no longer counted.
    [Fact]
    public void UnlockedAchievement_MarkedFinished_StopsCounting()
    {
        DDSystem dd = Game(("AchievementMgr", typeof(AchievementMgr)));
        EngineLoop.RunFrames(1);

        dd.achievementMgr.GainAchievement(AchievementType.Gambler);
        EngineLoop.RunFrames(2);
        Assert.True(SteamUserStats.GetAchievement("Gambler", out bool unlocked) && unlocked);
        Assert.Equal(1, PlayerPrefs.GetInt("Gambler_finish"));
        dd.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Gambler, 5);
        Assert.Equal(0, PlayerPrefs.GetInt("Gambler_progress"));
    }

    // A combination stored on another day is replaced by a fresh draw stored under today.
    [Fact]
    public void DailyChallenge_StoredOnAnotherDay_IsDrawnAgainForToday()
    {
        PlayerPrefs.SetString("DailyTaskIndex", "not-today:3");
        Game(("DailyTaskMgr", typeof(DailyTaskMgr)));

        Assert.NotEmpty(DailyTaskMgr.Instance.GetLocalTaskList());
        Assert.StartsWith(DateTime.Now.ToShortDateString() + ":", PlayerPrefs.GetString("DailyTaskIndex"));
    }

    // A wealthy potion's coin roll is drawn from its synced seed before its 0.2 s wait: other code
    // drawing from the global generator during the wait goes on with its own sequence, not
    // rewound afterwards.
    [Fact]
    public void WealthyPotionRoll_OtherDrawsDuringWait_KeepTheirSequence()
    {
        WealthyPotion potion = new GameObject("wealthy_potion").AddComponent<WealthyPotion>();
        EngineLoop.Tick();
        UnityEngine.Random.InitState(7);
        float first = UnityEngine.Random.value, second = UnityEngine.Random.value;
        UnityEngine.Random.InitState(7);

        potion.StartCoroutine("DropMoney");
        float during = UnityEngine.Random.value;
        EngineLoop.RunFrames(30);

        Assert.Equal((first, second), (during, UnityEngine.Random.value));
    }

    // Dying keeps souls by the talent's recover percentage, never below its minimum.
    [Fact]
    public void DeathSoulLoss_ByPercentWithMinimum()
    {
        GeniusMgr genius = new GameObject("GeniusMgr").AddComponent<GeniusMgr>();
        genius.SoulNum = 50;
        genius.recover_soul_percent = 60;
        Assert.Equal(20, genius.RecoverSoul());

        genius.recover_mini_soul = 15;
        Assert.Equal(15, genius.RecoverSoul());
        Assert.Equal(15, genius.SoulNum);
    }
}
