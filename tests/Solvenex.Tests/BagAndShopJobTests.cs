using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Photon.Pun;
using Solvenex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static TestObjects;

// Bag, shop and coin jobs through the game's own calls, with the HUD the bag
// refreshes: the UI root, the game canvas and the hero's status card with its bag cells.
public class BagAndShopJobTests : IDisposable
{
    public BagAndShopJobTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "solvenex-bag-" + Guid.NewGuid().ToString("N"));
        GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
        GameSettingMgr.singleton.gameMode = GameMode.PVE;
        GameSettingMgr.singleton.player_num = 1;
    }

    private DDSystem system;

    public void Dispose() => EndGame(system);

    /// <summary>
    /// The scene's Steam platform and lobby, the "system" object with the given managers, the
    /// dialog texts the bag reads, and the UI root with the game canvas, the revive layer, the
    /// money pop-ups and the status-card prefab.
    /// </summary>
    private DDSystem Game(params (string name, Type type)[] managers)
    {
        var texts = new GameObject("texts");
        texts.SetActive(false);
        NpcDialogCtrl dialogs = texts.AddComponent<NpcDialogCtrl>();
        dialogs.bag_full_dialog = dialogs.can_take_dialog = dialogs.had_item_dialog = dialogs.not_enough_money_dialog
            = new List<DictionaryOfGameLanguageAndString> { Text("") };
        texts.SetActive(true);
        system = SteamGame("BagAndShopJobTests", managers);

        GameObject card = Resources.CreatePrefab("UI/Game/character_info_" + GameSettingMgr.singleton.language);
        foreach (string p in new[] { "hp_bar", "whiteHP_bar", "skill_cover", "money_image", "bg_outline" }) NodeAt(card, "status/" + p, typeof(Image));
        foreach (string p in new[] { "hp_text", "money_text", "soul_text" }) NodeAt(card, "status/" + p, typeof(TextMeshProUGUI));
        foreach (string p in new[] { "head_portrait", "Nightmare", "soul_image" }) NodeAt(card, "status/" + p);
        NodeAt(card, "status/Dialog/content", typeof(Text));
        NodeAt(card, "status/Dialog", typeof(CharacterStatusDialog));
        NodeAt(card, "properties", typeof(PropertiesUI)).SetActive(false);
        GameObject bag = NodeAt(card, "status/Bag_Owner/ItenIntro", typeof(TextMeshProUGUI)).transform.parent.gameObject;
        var cells = new List<UIBagItemUnit>();
        for (int i = 0; i < 5; i++)
        {
            UIBagItemUnit cell = NodeAt(bag, "cell" + i + "/Text", typeof(TextMeshProUGUI)).transform.parent.gameObject.AddComponent<UIBagItemUnit>();
            cell.icon_sprite = cell.gameObject.AddComponent<Image>();
            cells.Add(cell);
        }
        bag.AddComponent<BagUI>().item_list = cells;
        card.AddComponent<UICharacterStatus>();
        GameObject revive = Resources.CreatePrefab("UI/Game/ReviveUI");
        NodeAt(revive, "outline", typeof(SpriteOutline));
        NodeAt(revive, "tips_ui/arrow");
        NodeAt(revive, "saving_ui");
        revive.AddComponent<ReviveUI>();

        var ui = new GameObject("UI", typeof(RectTransform));
        ui.SetActive(false);
        NodeAt(ui, "EventSystem", typeof(EventSystem));
        NodeAt(ui, "GameUI_Canvas/GameUI/character_info");
        NodeAt(ui, "GameUI_Canvas/GameUI", typeof(RectTransform), typeof(GameUI));
        NodeAt(ui, "GameUI_Canvas/ReviveUIMgr", typeof(ReviveUIMgr));
        NodeAt(ui, "UI_Camera", typeof(Camera));
        NodeAt(ui, "Other_Canvas/MoneyValueMgr", typeof(MoneyValueMgr));
        GameObject pop = Resources.CreatePrefab("UI/MoneyEffect");
        NodeAt(pop, "value", typeof(Animator), typeof(Text), typeof(MoneyValue));
        ui.AddComponent<UIMgr>();
        ui.SetActive(true);
        return system;
    }

    /// <summary>
    /// After the managers' first frame, in an offline room: the local hero (view 7) with its
    /// status card, and its bag made as the hero's start-up makes it.
    /// </summary>
    private Hero Adventurer(DDSystem dd)
    {
        EngineLoop.RunFrames(1);
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("bag");
        var heroObj = new GameObject("hero");
        heroObj.SetActive(false);
        heroObj.AddComponent<PhotonView>().ViewID = 7;
        Hero hero = heroObj.AddComponent<Hero>();
        // Woken (Awake) but kept from its scene start-up, which needs a whole stage; the one value
        // that start-up gives the shop path is set here as it does.
        heroObj.SetActive(true);
        heroObj.SetActive(false);
        Set(hero, "notEnoughMoneyDialog", NpcDialogCtrl.Instance.not_enough_money_dialog[0]);
        StatisticsData.Instance.ClearData();
        hero.PlayerIndex = 0;
        dd.heros.Add(hero);
        GameObject bagPrefab = Resources.CreatePrefab("BagSystem");
        bagPrefab.AddComponent<PhotonView>();
        bagPrefab.AddComponent<BagSystem>();
        dd.bagMgr.bagSystem_prefab = bagPrefab;
        dd.bagMgr.AddPlayer(hero.NetId);
        UIMgr.Instance.gameUI.AddCharacterStatus(hero);
        EngineLoop.RunFrames(2);
        return hero;
    }

    private int views = 100;

    private static UICharacterStatus Card(Hero hero) => UIMgr.Instance.gameUI.GetCharacterStatus(hero.name);

    private static string Shown(Component ui, string path) => ui.transform.Find(path).GetComponent<TextMeshProUGUI>().text;

    private T Ground<T>(string name) where T : Item
    {
        var obj = new GameObject(name);
        obj.AddComponent<PhotonView>().ViewID = views++;
        T item = obj.AddComponent<T>();
        item.itemName = name;
        item.itemNameForShow = Text(name);
        item.intro = Text("");
        return item;
    }

    // Picked-up supplies of one kind stack in one bag slot whose cell shows the count; the
    // selection moves to the other slot, and taking one away lowers the count.
    [Fact]
    public void PickedUpSuppliesStackInBag_CellShowsCount()
    {
        DDSystem dd = Game(("BagMgr", typeof(BagMgr)), ("AudioMgr", typeof(AudioMgr)), ("DailyTaskMgr", typeof(DailyTaskMgr)));
        Hero hero = Adventurer(dd);
        BagSystem bag = dd.bagMgr.GetBagSystem(hero.NetId);

        Assert.True(Ground<Supply>("Apple").PickUpOnLocal(hero.NetId));
        Assert.True(Ground<Supply>("Apple").PickUpOnLocal(hero.NetId));
        Assert.True(Ground<Supply>("Chicken").PickUpOnLocal(hero.NetId));
        EngineLoop.RunFrames(2);

        Assert.Equal(2, bag.item_list.Count);
        Assert.Equal(2, (int)bag.item_stack["Apple"]);
        Assert.Contains(Card(hero).GetComponentsInChildren<UIBagItemUnit>(), c => c.num_text.text == "2");
        Assert.Equal("Chicken", bag.GetCurrentItem().itemName);
        dd.bagMgr.NextBagItem(hero.NetId);
        Assert.Equal("Apple", Shown(Card(hero), "status/Bag_Owner/ItenIntro"));
        bag.DeleteItem("Apple");
        Assert.Equal(1, (int)bag.item_stack["Apple"]);
    }

    // Using the bag's only potion through the bag manager (as the hero's use key does)
    // drinks it: the slot empties, its kind counts as identified, and it counts toward the
    // potion achievement.
    [Fact]
    public void UsingLastPotion_EmptiesBag_IdentifiesKindAndCountsAchievement()
    {
        UITextCtrl texts = new GameObject("UI_Ctrl").AddComponent<UITextCtrl>();
        texts.unknow_potion = texts.unknow_potion_effect_str = Text("???");
        DDSystem dd = Game(("BagMgr", typeof(BagMgr)), ("AudioMgr", typeof(AudioMgr)), ("DailyTaskMgr", typeof(DailyTaskMgr)),
            ("AchievementMgr", typeof(AchievementMgr)), ("PotionMgr", typeof(PotionMgr)), ("SingleSystem", typeof(ManualDataMgr)),
            ("EffectsMgr", typeof(EffectsMgr)));
        dd.potionMgr.potion_prefab_list.Add(new PotionInfo { type = Potion.PotionType.Healing_Potion, itemName = "Healing_Potion" });
        Hero hero = Adventurer(dd);
        PropertiesUI panel = Card(hero).transform.Find("properties").GetComponent<PropertiesUI>();
        Set(panel, "itemInspectorUI", panel.gameObject.AddComponent<ItemInspectorUI>());
        Potion potion = Ground<Potion>("Healing_Potion");
        potion.type = Potion.PotionType.Healing_Potion;
        potion.useDialog = potion.drink_tips = new DictionaryOfGameLanguageAndString();
        Assert.True(potion.PickUpOnLocal(hero.NetId));
        int drunk = PlayerPrefs.GetInt(AchievementType.Potion_Addict + "_progress");

        Assert.NotEqual(-1, dd.bagMgr.UseItem(hero.NetId, 12345));

        BagSystem bag = dd.bagMgr.GetBagSystem(hero.NetId);
        Assert.Empty(bag.item_list);
        Assert.False(bag.item_stack.ContainsKey("Healing_Potion"));
        Assert.True(dd.potionMgr.IsHadUsed(Potion.PotionType.Healing_Potion));
        Assert.Equal(drunk + 1, PlayerPrefs.GetInt(AchievementType.Potion_Addict + "_progress"));
    }

    // Buying a shop item through the hero's pick-up call charges its price from the bag's
    // money (the status card shows the rest, a "-$" pop-up floats) and puts it in the bag; an item
    // the hero can't afford stays on sale.
    [Fact]
    public void ShopPurchase_ChargesPriceIntoBag_TooDearStaysForSale()
    {
        DDSystem dd = Game(("BagMgr", typeof(BagMgr)), ("AudioMgr", typeof(AudioMgr)), ("DailyTaskMgr", typeof(DailyTaskMgr)),
            ("EffectsMgr", typeof(EffectsMgr)), ("SingleSystem", typeof(GameStageCtrl)));
        dd.effectsMgr.effects_prefab = new List<GameObject> { Resources.CreatePrefab("Effects/dropMoney_effect") };
        Hero hero = Adventurer(dd);
        BagSystem bag = dd.bagMgr.GetBagSystem(hero.NetId);
        bag.AddMoneyOnServer(50);
        Supply apple = Ground<Supply>("Apple"), chicken = Ground<Supply>("Chicken");
        apple.price = chicken.price = 30;
        apple.IsForSale = chicken.IsForSale = true;

        hero.OwnerPickUp(apple.NetId);
        Assert.Equal(20, bag.GetMoney());
        Assert.Same(apple, bag.GetCurrentItem());
        Assert.Equal("20", Shown(Card(hero), "status/money_text"));
        Assert.Equal("-$30", UIMgr.Instance.moneyValueMgr.GetComponentInChildren<Text>().text);

        hero.OwnerPickUp(chicken.NetId);
        Assert.Equal(20, bag.GetMoney());
        Assert.True(chicken.IsForSale);
        Assert.Single(bag.item_list);
    }

    // The enchanting NPC charges its current price from the hero's bag (with the money
    // pop-up), enchants the hero's weapon from the enchant pool and saves its next price step
    // in the mid-run profile; at the higher price the hero can no longer pay and nothing happens.
    [Fact]
    public void EnchantingNpc_ChargesStepPrice_EnchantsWeapon()
    {
        new GameObject("UI_Ctrl").AddComponent<UITextCtrl>().def_str = Text("DEF");
        DDSystem dd = Game(("BagMgr", typeof(BagMgr)), ("EffectsMgr", typeof(EffectsMgr)), ("SingleSystem", typeof(GameStageCtrl)),
            ("AttributesMgr", typeof(AttributesMgr)), ("GameDataMgr", typeof(GameDataMgr)), ("GameDataMgr/ProfileMgr", typeof(ProfileMgr)),
            ("DailyTaskMgr", typeof(DailyTaskMgr)), ("EquipmentMgr", typeof(EquipmentMgr)));
        dd.effectsMgr.effects_prefab = new List<GameObject> { Resources.CreatePrefab("Effects/dropMoney_effect") };
        dd.attrsMgr.attribute_enchant = new[] { new Equipment.EquipAttribute { type = Equipment.EquipAttributeType.DEFENCE, value = 7 } };
        Hero hero = Adventurer(dd);
        Equipment sword = Ground<Equipment>("sword");
        sword.type = Equipment.EquipType.WEAPON;
        Set(hero, "m_Weapon", sword);
        dd.bagMgr.GetBagSystem(hero.NetId).AddMoneyOnServer(50);
        var npcObj = new GameObject("enchanter", typeof(PhotonView));
        Npc npc = npcObj.AddComponent<Npc>();
        npc.dialogBox = NodeAt(npcObj, "box", typeof(DialogBox)).GetComponent<DialogBox>();
        npc.dialogBox.isTalkingEnd = true;
        var enchanter = npcObj.AddComponent<EquipEnchantingNpcFuntion>();
        enchanter.m_priceList = new List<int> { 30, 40 };
        enchanter.m_enchantEndDialog = Text("");
        enchanter.focus_hero = hero;
        EngineLoop.RunFrames(1);

        enchanter.Interaction(hero.NetId);
        Assert.Equal(20, dd.bagMgr.GetBagSystem(hero.NetId).GetMoney());
        Assert.Equal("-$30", UIMgr.Instance.moneyValueMgr.GetComponentInChildren<Text>().text);
        Assert.Equal(7, sword.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE));
        Assert.Equal(1, dd.profileMgr.profileHolder.GetCurStageNPCState(enchanter.name));

        enchanter.Interaction(hero.NetId);
        Assert.Equal(20, dd.bagMgr.GetBagSystem(hero.NetId).GetMoney());
    }

    // A coin the hero picks up goes into the bag's money (shown on the status card), the run
    // statistics and the coffer achievement, and its flight to the card starts.
    [Fact]
    public void CoinPickup_FillsMoneyStatsAndAchievement()
    {
        DDSystem dd = Game(("BagMgr", typeof(BagMgr)), ("AudioMgr", typeof(AudioMgr)), ("DailyTaskMgr", typeof(DailyTaskMgr)),
            ("EffectsMgr", typeof(EffectsMgr)), ("CoinMgr", typeof(CoinMgr)), ("AchievementMgr", typeof(AchievementMgr)));
        Resources.CreatePrefab("UI/Game/money").AddComponent<GetMoneyAnim>();
        Hero hero = Adventurer(dd);
        Coin coin = Ground<Coin>("COIN");
        coin.value = 5;

        hero.OwnerPickUp(coin.NetId);
        EngineLoop.RunFrames(1);

        Assert.Equal(5, dd.bagMgr.GetBagSystem(hero.NetId).GetMoney());
        Assert.Equal("5", Shown(Card(hero), "status/money_text"));
        Assert.Equal(5, StatisticsData.Instance.GetStatisticsPersonalData(hero.GetStatID()).pick_money);
        Assert.Equal(5, PlayerPrefs.GetInt(AchievementType.A_Private_Coffer + "_progress"));
        Assert.NotNull(UIMgr.Instance.gameUICanvas.GetComponentInChildren<GetMoneyAnim>());
    }

    // A wooden chest the hero opens drops its coins (made from the coin prefab and thrown
    // onto the stage), counts toward the treasure achievement and is kept as opened in the
    // mid-run profile; opening it again drops nothing.
    [Fact]
    public void ChestOpened_DropsCoinsOnce_RecordsOpenedState()
    {
        DDSystem dd = Game(("BagMgr", typeof(BagMgr)), ("DailyTaskMgr", typeof(DailyTaskMgr)), ("CoinMgr", typeof(CoinMgr)),
            ("AchievementMgr", typeof(AchievementMgr)), ("PVPMgr", typeof(PVPMgr)), ("GameDataMgr", typeof(GameDataMgr)),
            ("GameDataMgr/ProfileMgr", typeof(ProfileMgr)), ("SingleSystem", typeof(GameStageCtrl)));
        GameObject coinPrefab = Resources.CreatePrefab("COIN");
        NodeAt(coinPrefab, "shadow", typeof(BoxCollider2D));
        NodeAt(coinPrefab, "noumenon");
        coinPrefab.AddComponent<PhotonView>();
        coinPrefab.AddComponent<Coin>();
        coinPrefab.AddComponent<DropEntity>();
        Resources.CreatePrefab("item_effect");
        var stage = new GameObject("stage");
        foreach (string layer in new[] { "hero", "monster", "other", "item", "effect", "props", "temp_objs" }) NodeAt(stage, "entity/" + layer);
        dd.stageCtrl.cur_stage = stage.AddComponent<GameStage>();
        Hero hero = Adventurer(dd);
        var chestObj = new GameObject("chest", typeof(PhotonView), typeof(Animator));
        NodeAt(chestObj, "chest_collide", typeof(SceneItemCollideDetector));
        Chest chest = chestObj.AddComponent<Chest>();
        chest.coin_num = 3;
        chest.basic_item_drop_prob = 100;
        EngineLoop.RunFrames(1);

        chest.Interaction(hero.NetId);
        EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Coin>().Length == 3, 200);
        chest.Interaction(hero.NetId);
        EngineLoop.RunFrames(60);

        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Coin>().Length);
        Assert.Equal(1, PlayerPrefs.GetInt(AchievementType.Smell_of_Treasure + "_progress"));
        Assert.False(dd.profileMgr.profileHolder.GetCurStageChestState(chest.name));
    }

    // When the exclusion list already holds every weapon of the pool (as the weapon-master
    // daily task's list of weapons given grows), the draw still ends and makes one of them.
    [Fact]
    public void WeaponDraw_ExclusionOfWholePool_StillEnds()
    {
        new GameObject("UI_Ctrl").AddComponent<UITextCtrl>();
        DDSystem dd = Game(("GameDataMgr", typeof(GameDataMgr)), ("EquipmentMgr", typeof(EquipmentMgr)));
        var given = new List<string> { "sword", "axe" };
        dd.equipMgr.weapons = given.ConvertAll(n => new EquipmentInfo { itemName = n, isCanDrop = true, dropConditions = new DropConditions() });
        given.ForEach(n => { GameObject prefab = Resources.CreatePrefab(n); prefab.AddComponent<PhotonView>(); prefab.AddComponent<Equipment>(); });
        EngineLoop.RunFrames(1);
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("bag");

        var draw = Task.Run(() => dd.equipMgr.GetEquipmentByConditionRandom(Equipment.EquipType.WEAPON, given, ConditionLevel.GameRound));

        Assert.True(draw.Wait(5000));
        Assert.Contains(draw.Result.name, given);
    }
}
