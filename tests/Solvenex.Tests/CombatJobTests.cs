using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DrareRix;
using MiniJSON;
using ND;
using Photon.Pun;
using Solvenex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static TestObjects;

// Game jobs damage and debuffs, death and pause, hero skills, monster AI, difficulty and new
// game+, story, stage progression: each test builds a fresh engine with the "system" object and only the
// managers and objects the path reaches, in an offline Photon room, on its own persistent data folder.
public class CombatJobTests : IDisposable
{
    private readonly DDSystem system;

    public CombatJobTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "solvenex-combat-" + Guid.NewGuid().ToString("N"));
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("combat");
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        var root = new GameObject("system", typeof(PhotonView));
        GameObject single = Node(root, "SingleSystem", typeof(BeAttackedColorSystem), typeof(GameStageCtrl));
        Node(single, "DebuffMgr", typeof(DebuffMgr));
        Node(Node(root, "GameDataMgr", typeof(GameDataMgr)), "ProfileMgr", typeof(ProfileMgr));
        Node(root, "DamageValueMgr", typeof(DamageValueMgr));
        Node(Resources.CreatePrefab("UI/DamageValue"), "value", typeof(Animator), typeof(TextMesh), typeof(DamageValue));
        Node(root, "DailyTaskMgr", typeof(DailyTaskMgr));
        Node(root, "PVPMgr", typeof(PVPMgr));
        system = root.AddComponent<DDSystem>();
        system.StopAllCoroutines(); // the Resources managers this test does not need
    }

    public void Dispose()
    {
        GameDifficultyMode.getSingleton().SetModeBeforeGame(GameDifficultyMode.DifficultyMode.Normal, null);
        EndGame(system);
    }

    private void DebuffPrefab<T>(string field) where T : Debuff
    {
        GameObject prefab = Resources.CreatePrefab(typeof(T).Name);
        prefab.AddComponent<T>();
        Node(prefab, "damageObject", typeof(DamageInfo));
        typeof(DebuffMgr).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system.debuffMgr, prefab);
    }

    private GameStage Stage(params DIR[] exits)
    {
        GameObject stage = Node(null, "stage");
        GameObject entity = Node(stage, "entity");
        foreach (string layer in new[] { "hero", "monster", "other", "item", "effect", "props", "temp_objs" }) Node(entity, layer);
        GameStage gameStage = stage.AddComponent<GameStage>();
        gameStage.exit_ways = exits.Select(dir => Node(stage, "exit_" + dir, typeof(StageWay)).GetComponent<StageWay>()).ToList();
        for (int i = 0; i < exits.Length; i++)
        {
            gameStage.exit_ways[i].inputToMove = exits[i];
            gameStage.exit_ways[i].wayType = StageWayType.StageExit;
        }
        system.stageCtrl.cur_stage = gameStage;
        EngineLoop.Tick();
        return gameStage;
    }

    // The UI root with the layers UIMgr looks up (add panels, then UIMgr), and the text tables filled with
    // placeholder strings.
    private static GameObject UiRoot()
    {
        Node(null, "UI_Ctrl", typeof(UITextCtrl));
        foreach (FieldInfo f in typeof(UITextCtrl).GetFields().Where(f => f.FieldType == typeof(DictionaryOfGameLanguageAndString)))
            f.SetValue(UITextCtrl.Instance, new DictionaryOfGameLanguageAndString { [GameSettingMgr.singleton.language] = f.Name });
        GameObject ui = Node(null, "UI_Root", typeof(RectTransform));
        Node(ui, "EventSystem", typeof(EventSystem));
        Node(ui, "UI_Camera", typeof(Camera));
        Node(Node(ui, "Other_Canvas"), "Dialog");
        Node(ui, "Menu_Canvas");
        return ui;
    }

    // A hero whose weapon carries a skill charging the given way over cdBase (what equipping the weapon sets up).
    private static HeroBase Hero(ActionInfo.ChargeType charge, float cdBase)
    {
        GameObject weapon = Resources.CreatePrefab("weapon");
        ActionInfo skill = weapon.AddComponent<ActionInfo>();
        skill.chargeType = charge;
        skill.CD_Base = cdBase;
        GameObject body = Node(null, "hero", typeof(PhotonView), typeof(Animator));
        Node(Node(body, "noumenon", typeof(BoxCollider2D)), "damageObject", typeof(DamageInfo));
        HeroBase hero = body.AddComponent<HeroBase>();
        UnityEngine.Object.Instantiate(weapon).transform.SetParent(body.transform);
        typeof(HeroBase).GetField("m_skill", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hero, body.GetComponentInChildren<ActionInfo>());
        EngineLoop.Tick();
        return hero;
    }

    // The players' record at the given round (what GameDataMgr.LoadRecord leaves), after GameDataMgr has started.
    private RecordMgr Round(int round)
    {
        EngineLoop.Tick();
        RecordMgr record = Node(system.gameDataMgr.gameObject, "RecordMgr").AddComponent<RecordMgr>();
        Node(record.gameObject, "GeniusMgr", typeof(GeniusMgr));
        record.gameRound = round;
        system.gameDataMgr.recordMgr_list = new List<RecordMgr> { record };
        EngineLoop.Tick();
        return record;
    }

    // A common monster as a prefab (hp 100, attack 10) with the given AI, spawned and started.
    private static Monster Goblin(params Type[] ai)
    {
        GameObject prefab = Resources.CreatePrefab("goblin");
        foreach (Type t in new[] { typeof(PhotonView), typeof(Animator), typeof(MonsterData), typeof(Monster), typeof(MonsterAnim) }.Concat(ai))
            prefab.AddComponent(t);
        Node(Node(prefab, "noumenon", typeof(BoxCollider2D)), "damageObject", typeof(DamageInfo));
        prefab.GetComponent<MonsterData>().hp = 100;
        prefab.GetComponent<MonsterData>().attack = 10;
        var monster = UnityEngine.Object.Instantiate(prefab).GetComponent<Monster>();
        EngineLoop.Tick();
        return monster;
    }

    private static Creature Dummy(int hp)
    {
        GameObject body = Node(null, "dummy", typeof(PhotonView), typeof(Animator));
        GameObject noumenon = Node(body, "noumenon", typeof(BoxCollider2D));
        Node(noumenon, "damageObject", typeof(DamageInfo));
        Node(noumenon, "dialogBox");
        Creature creature = body.AddComponent<Creature>();
        creature.propertiesInspector.maxHp = hp;
        creature.propertiesInspector.CurrentHp = hp;
        EngineLoop.Tick();
        return creature;
    }

    // A replay of the recorded objects: each is saved into an SDK recording as the capture does,
    // the recording picked in the gallery is read, and each saved state is restored into its
    // replay object; the session then ends.
    private static void Replay(params (IStateSaveable recorded, IStateSaveable replay)[] objects)
    {
        OnlineJobTests.NoSdkSession();
        TorritroSession session = null;
        Guid? picked = null;
        TorritroManager.InitTorritroSession(new TorritroManager.TorritroSessionCallbacks
        {
            onInitSessionDone = d => session = d.torritroSession,
            onTorritroSelected = d => picked = d.torritroId,
            onRoomReadyCallback = d => { },
            onConsentUpdateCallback = d => { },
            pauseGameCallback = () => { },
            resumeGameCallback = () => { },
            returnToMainMenuCallback = () => { },
        });
        Assert.True(EngineLoop.RunUntil(() => session != null, 60));
        TorritroRoom room = null;
        session.OpenRoom(new TorritroOpenRoomData("combat"), d => room = d.torritroRoom);
        Assert.True(EngineLoop.RunUntil(() => room != null, 60));
        TorritroGameplaySession player = null;
        room.AddGamePlayer(new TorritroRoomAddGamePlayerData("p1"), d => player = d.torritroGameplaySession);
        Assert.True(EngineLoop.RunUntil(() => player != null, 60));
        player.Begin(d => { });
        var states = new List<TorritroStateObject>();
        foreach (var (recorded, _) in objects)
        {
            room.CreateStateObject(recorded.GetType().Name, out TorritroStateObject state);
            recorded.SetSaveState(state);
            states.Add(state);
        }
        EngineLoop.Tick();
        session.OpenGallery();
        Assert.True(EngineLoop.RunUntil(() => picked != null, 60));
        TorritroDataReader reader = null;
        session.GetTorritro(picked.Value, d => reader = d.torritroDataReader);
        Assert.True(EngineLoop.RunUntil(() => reader != null, 60));
        reader.GetStateObjects(out TorritroStateObjectRestore[] saved);
        for (int i = 0; i < objects.Length; i++) objects[i].replay.RestoreState(saved[i]);
        states.ForEach(state => state.DestroyStateObject());
        OnlineJobTests.NoSdkSession();
    }

    // A bleeding debuff hangs under the creature's body, deals its damage each interval and ends after its
    // duration.
    [Fact]
    public void Bleeding_TicksDamageEachIntervalAndEndsAfterDuration()
    {
        DebuffPrefab<DebuffBleeding>("debuff_bleeding_prefab");
        Creature dummy = Dummy(100);

        Debuff bleeding = dummy.GetDebuff(Debuff.DebuffType.Bleeding, 3, 2f, 0.5f);
        Assert.True(dummy.IsHadDebuff(Debuff.DebuffType.Bleeding));
        EngineLoop.RunFrames(60);
        Assert.Equal(100 - 3 * 2, dummy.propertiesInspector.CurrentHp);
        EngineLoop.RunFrames(90);

        // ticks at 0.19, 0.69, 1.19 and 1.69 s, and a last one when the 2 s run out
        Assert.True(bleeding.isOver);
        Assert.Equal(100 - 3 * 5, dummy.propertiesInspector.CurrentHp);
    }

    // The same debuff again refreshes the running one instead of adding a second; a third bleeding on a
    // creature that is no common monster bursts for 50 and ends it.
    [Fact]
    public void Bleeding_ReappliedRefreshesThenBurstsOnThirdStack()
    {
        DebuffPrefab<DebuffBleeding>("debuff_bleeding_prefab");
        Creature dummy = Dummy(100);
        Debuff first = dummy.GetDebuff(Debuff.DebuffType.Bleeding, 1, 1f, 10f);
        EngineLoop.RunFrames(50);

        Assert.Same(first, dummy.GetDebuff(Debuff.DebuffType.Bleeding, 1, 1f, 10f));
        EngineLoop.RunFrames(50);
        Assert.False(first.isOver);
        Assert.Equal(1, first.DebuffCounter);

        int hp = dummy.propertiesInspector.CurrentHp;
        dummy.GetDebuff(Debuff.DebuffType.Bleeding, 1, 1f, 10f);
        Assert.True(first.isOver);
        Assert.Equal(hp - 50, dummy.propertiesInspector.CurrentHp);
    }

    // A creature resistant to a debuff takes its damage once and sheds it at once.
    [Fact]
    public void ResistantCreature_TakesOneHitAndShedsDebuff()
    {
        DebuffPrefab<DebuffBleeding>("debuff_bleeding_prefab");
        Creature dummy = Dummy(100);
        typeof(Creature).GetField("_resistanceDebuff", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(dummy, Debuff.DebuffTypeFlag.Bleeding | Debuff.DebuffTypeFlag.Frozen);

        Debuff bleeding = dummy.GetDebuff(Debuff.DebuffType.Bleeding, 4, 3f, 0.5f);
        EngineLoop.RunFrames(120);

        Assert.True(bleeding.isOver);
        Assert.Equal(96, dummy.propertiesInspector.CurrentHp);
    }

    // Freezing slows the creature's movement by 0.3 for its duration and gives the speed back when it ends.
    [Fact]
    public void Freezing_SlowsMovementUntilItEnds()
    {
        DebuffPrefab<DebuffFreezing>("debuff_freezing_prefab");
        Creature dummy = Dummy(100);

        dummy.GetDebuff(Debuff.DebuffType.Freezing, 0, 1f, 2f);
        EngineLoop.RunFrames(30);
        Assert.Equal(0.7f, dummy.moveSpeed_factor, 3);
        EngineLoop.RunFrames(40);
        Assert.Equal(1f, dummy.moveSpeed_factor, 3);
    }

    // A water balloon stopped by a wall bursts as it does on the ground: its damage drops to 70% and carries
    // the balloon's debuff.
    [Fact]
    public void WaterBalloon_BurstOnWall_CutsDamageAndCarriesDebuff()
    {
        GameObject body = Node(null, "waterBalloon", typeof(Animator), typeof(Entity));
        DamageInfo damage = Node(Node(body, "noumenon"), "damageObject", typeof(DamageInfo)).GetComponent<DamageInfo>();
        damage.damage = 20;
        Anim_WaterBalloon balloon = body.AddComponent<Anim_WaterBalloon>();
        balloon.debuffType = Debuff.DebuffType.Poisoned;
        balloon.startHeight = 2f;
        EngineLoop.RunFrames(2);

        body.SendMessage("unableMoveDir", DIR.LEFT);
        EngineLoop.RunFrames(5);

        Assert.Equal(14, damage.damage);
        Assert.NotNull(damage.debuff_obj);
        Assert.Equal(Debuff.DebuffType.Poisoned, damage.debuff_obj.debuffType);
    }

    // Two heroes stand in a berserker totem and leave it one right after the other: 2 s later both have lost
    // the totem's damage bonus.
    [Fact]
    public void BerserkerTotem_TwoHeroesLeave_BothLoseTheBonus()
    {
        system.effectsMgr = Node(system.gameObject, "EffectsMgr", typeof(EffectsMgr)).GetComponent<EffectsMgr>();
        system.effectsMgr.effects_prefab = new List<GameObject>();
        GameObject totemBody = Node(null, "berserkerTotem", typeof(PhotonView), typeof(DamageInfo));
        BerserkerTotemCollider totem = totemBody.AddComponent<BerserkerTotemCollider>();
        totem.inspire_effect_prefab = Resources.CreatePrefab("inspire_effect");
        totem.inspire_halo_prefab = Resources.CreatePrefab("inspire_halo");
        totem.speedAdd_factor = 1.5f;
        totem.damageAdd_factor = 2f;
        Creature first = Dummy(100), second = Dummy(100);
        Collider2D[] shadows = new[] { first, second }
            .Select(hero => Node(hero.gameObject, "shadow", typeof(BoxCollider2D)))
            .Select(shadow => { shadow.tag = "hero_shadow"; return shadow.GetComponent<Collider2D>(); }).ToArray();
        EngineLoop.Tick();

        foreach (Collider2D shadow in shadows) totemBody.SendMessage("OnTriggerStay2D", shadow);
        Assert.Equal((2f, 2f), (first.attack_damage_factor, second.attack_damage_factor));

        foreach (Collider2D shadow in shadows) totemBody.SendMessage("OnTriggerExit2D", shadow);
        EngineLoop.RunFrames(150);

        Assert.Equal((1f, 1f), (first.attack_damage_factor, second.attack_damage_factor));
        Assert.Equal((1f, 1f), (first.moveSpeed_factor, second.moveSpeed_factor));
    }

    // The hit that raises the Shield of Revenge counts its full damage once, so the explosion after the 9 s
    // shield deals explode_damage_percent (2) times that hit.
    [Fact]
    public void ShieldOfRevenge_HitThatRaisesShield_CountsOnceInExplosion()
    {
        GameObject body = Node(null, "hero", typeof(PhotonView), typeof(HumanAppearance), typeof(Animator));
        Node(Node(body, "noumenon", typeof(BoxCollider2D)), "damageObject", typeof(DamageInfo));
        Hero hero = body.AddComponent<Hero>();
        EngineLoop.Tick();
        hero.propertiesInspector.maxHp = 100;
        hero.propertiesInspector.CurrentHp = 100;

        GameObject explode = Resources.CreatePrefab("revenge_explode");
        Node(Node(explode, "noumenon"), "damageObject", typeof(DamageInfo));
        GameObject item = Node(null, "ShieldOfRevenge", typeof(PhotonView), typeof(Props));
        item.SetActive(false);
        ShieldOfRevenge shield = item.AddComponent<ShieldOfRevenge>();
        shield.protect_effect_prefab = Resources.CreatePrefab("revenge_protect");
        shield.explode_effect_prefab = explode;
        item.SetActive(true);
        Props props = item.GetComponent<Props>();
        props.Owner = hero;
        props.isPickup = true;
        item.SendMessage("PickUp");
        EngineLoop.Tick();

        CharacterBeAttackedAfterSub.GetInstance().CharacterBeAttackedAfter(new AttackInfo { injurer = hero.transform, real_damage = 40 });
        EngineLoop.RunFrames(60 * 10);

        DamageInfo blast = UnityEngine.Object.FindObjectsOfType<DamageInfo>()
            .Single(d => d.transform.parent.parent.name.StartsWith("revenge_explode"));
        Assert.Equal(80, blast.damage);
        Assert.Equal(1f, hero.damage_factor);
    }

    // A medusa gaze that catches an ally hero facing it petrifies the ally for half the gaze's 7 s,
    // as it does heroes, not for the full time it gives enemies.
    [Fact]
    public void MedusaGaze_FacingAllyHero_PetrifiedForHalfTime()
    {
        Stage();
        DebuffPrefab<DebuffPetrochemical>("debuff_petrochemical_prefab");
        Creature caster = Dummy(100), ally = Dummy(100);
        GameObject skillObj = Node(null, "medusa");
        skillObj.SetActive(false);
        Node(Node(skillObj, "noumenon"), "damageObject", typeof(DamageInfo));
        Skill_Medusa medusa = skillObj.AddComponent<Skill_Medusa>();
        MedusaSkillCollider gaze = Node(skillObj, "gaze", typeof(MedusaSkillCollider)).GetComponent<MedusaSkillCollider>();
        Set(medusa, "_collider", gaze);
        Set(medusa, "_succeed_percent", 100f); // the caster is never caught
        medusa.cast_audio_name = "";
        medusa.MsgSetupOwner(caster.photonView.ViewID);
        skillObj.SetActive(true);
        GameObject shadow = Node(ally.gameObject, "shadow", typeof(BoxCollider2D));
        shadow.tag = "hero_shadow";
        ally.transform.localScale = new Vector3(-1f, 1f, 1f);
        EngineLoop.Tick();

        gaze.SendMessage("OnTriggerEnter2D", shadow.GetComponent<Collider2D>());
        skillObj.SendMessage("TakeEffect");
        EngineLoop.RunFrames(180);
        DebuffPetrochemical stone = ally.GetComponentInChildren<DebuffPetrochemical>();
        Assert.False(stone.isOver);
        EngineLoop.RunFrames(60);

        Assert.True(stone.isOver);
    }

    // The pause menu freezes game time and hands input to the menu; resuming gives back the time scale the
    // game ran at (here a slow-motion 0.5) and the game's input.
    [Fact]
    public void PauseMenu_FreezesTimeAndResumeRestoresIt()
    {
        GameObject single = system.transform.Find("SingleSystem").gameObject;
        system.inputMapping = single.AddComponent<InputMapping>();
        system.inputCtrl = single.AddComponent<InputController>();
        system.menuInputCtrl = single.AddComponent<MenuInputCtrl>();
        system.joystickCtrl = single.AddComponent<JoystickCtrl>();
        system.audioMgr = Node(system.gameObject, "AudioMgr", typeof(AudioMgr)).GetComponent<AudioMgr>();
        system.audioMgr.clip_dict_keys = Enum.GetNames<AudioCategory>().ToList();
        system.audioMgr.clip_dict_values = system.audioMgr.clip_dict_keys.Select(k => new AudioClip { name = k }).ToList();
        GameObject ui = UiRoot();
        GameObject menus = ui.transform.Find("Menu_Canvas").gameObject;
        foreach (Type closed in new[] { typeof(SettingUI), typeof(ManualUI) })
        {
            GameObject panel = Node(menus, closed.Name);
            panel.SetActive(false);
            panel.AddComponent(closed);
        }
        PauseMenu pause = Node(menus, "PauseMenu", typeof(PauseMenu)).GetComponent<PauseMenu>();
        pause.menuList = Enumerable.Range(0, 5).Select(i => Node(Node(menus, "entry" + i, typeof(TextMeshProUGUI)), "selected")).ToList();
        ui.AddComponent<UIMgr>();
        EngineLoop.Tick();
        Time.timeScale = 0.5f;

        UIMgr.Instance.pauseMenu.PauseGame();
        EngineLoop.RunFrames(5);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(InputController.InputLayer.PauseMenu, system.inputCtrl.inputLayer);

        UIMgr.Instance.pauseMenu.ResumeGame();
        EngineLoop.RunFrames(5);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(InputController.InputLayer.GAME, system.inputCtrl.inputLayer);
    }

    // A creature that dies sheds its running debuffs, which stop hurting it.
    [Fact]
    public void Death_ClearsRunningDebuffs()
    {
        DebuffPrefab<DebuffBleeding>("debuff_bleeding_prefab");
        Creature dummy = Dummy(100);
        Debuff bleeding = dummy.GetDebuff(Debuff.DebuffType.Bleeding, 5, 10f, 0.5f);
        EngineLoop.RunFrames(20);

        dummy.die();

        Assert.True(bleeding.isOver);
        Assert.False(dummy.IsHadDebuff(Debuff.DebuffType.Bleeding));
    }

    // A hero's skill starts charged; using it (the skill clip's event) empties the meter and it charges back
    // over its base time, twice as fast with a cooldown factor of 2, before it can be used again.
    [Fact]
    public void HeroSkill_UsedEmptiesChargeThatRefillsOverCooldown()
    {
        HeroBase hero = Hero(ActionInfo.ChargeType.Time, 2f);
        Assert.True(hero.Skill.IsCanUsed);

        hero.hadUsedSkill();
        Assert.False(hero.Skill.IsCanUsed);
        EngineLoop.RunFrames(60);
        Assert.False(hero.Skill.IsCanUsed);
        Assert.InRange(hero.Skill.CurChargeValue, 0.95f, 1.05f);
        EngineLoop.RunFrames(62);
        Assert.True(hero.Skill.IsCanUsed);

        hero.hadUsedSkill();
        hero.CDTimeFactor = 2f;
        EngineLoop.RunFrames(62);
        Assert.True(hero.Skill.IsCanUsed);
    }

    // A skill charged by battle fills only in the 2 s after the hero was last hit (or hit something).
    [Fact]
    public void HeroSkill_BattleChargeFillsOnlyInCombat()
    {
        HeroBase hero = Hero(ActionInfo.ChargeType.Battle, 5f);
        hero.hadUsedSkill();
        EngineLoop.RunFrames(60);
        Assert.Equal(0f, hero.Skill.CurChargeValue);

        CharacterBeAttackedSub.GetInstance().CharacterBeAttacked(new AttackInfo { injurer = hero.transform });
        EngineLoop.RunFrames(180);
        Assert.InRange(hero.Skill.CurChargeValue, 1.95f, 2.05f);
    }

    // A monster leaves a nearby hero alone until it has been hurt, then takes the nearest hero as its target.
    [Fact]
    public void MonsterAI_TargetsNearestHeroOnceHurt()
    {
        GameStage stage = Stage(DIR.RIGHT);
        Creature far = Dummy(100), near = Dummy(100);
        far.transform.SetParent(stage.hero_layer);
        near.transform.SetParent(stage.hero_layer);
        far.transform.position = new Vector3(20f, 0f, 0f);
        near.transform.position = new Vector3(-6f, 0f, 0f);
        Monster goblin = Goblin(typeof(MonsterAI));
        MonsterAI ai = goblin.GetComponent<MonsterAI>();

        EngineLoop.RunFrames(100); // past the AI's 1.3 s wake-up delay
        Assert.Null(ai.getAttackTarget());

        goblin.propertiesInspector.CurrentHp -= 10;
        EngineLoop.RunFrames(30);
        Assert.Same(near.transform, ai.getAttackTarget());
    }

    // Lilith starts fighting while the hero is not yet in the stage's hero layer, so she has no one
    // to target: she keeps looking, and attacks the hero once he is in the layer and in her range.
    [Fact]
    public void Lilith_NoHeroInLayerYet_AttacksHeroWhoArrives()
    {
        GameStage stage = Stage(DIR.RIGHT);
        GameObject body = Node(null, "hero", typeof(PhotonView), typeof(HumanAppearance), typeof(Animator));
        Node(Node(body, "noumenon", typeof(BoxCollider2D)), "damageObject", typeof(DamageInfo));
        Hero hero = body.AddComponent<Hero>();
        EngineLoop.Tick();
        hero.transform.SetParent(null); // not (yet) in the stage's hero layer
        hero.transform.position = new Vector3(5f, 0f, 0f);
        system.heros.Add(hero);
        Monster stander = Goblin(), boss = Goblin();
        AI_Boss_Lilith lilith = boss.gameObject.AddComponent<AI_Boss_Lilith>();
        Set(lilith, "_standerPrefab", stander.gameObject);
        EngineLoop.Tick();
        foreach (Monster part in new[] { boss, stander }) part.GetComponent<Animator>().Play("idle"); // the intro has played
        lilith.PaintingEnd();
        EngineLoop.RunFrames(60 * 10);

        hero.transform.SetParent(stage.hero_layer);
        EngineLoop.RunFrames(90);

        Assert.True(boss.GetComponent<MonsterAnim>().isAttacking());
        lilith.ClearSelfFromSub();
    }

    // A small orthrus busy attacking when its tamer dies turns into the big one (its skill) once
    // the attack is over.
    [Fact]
    public void SmallOrthrus_TamerDiesMidAttack_TransformsAfterTheAttack()
    {
        GameStage stage = Stage(DIR.RIGHT);
        Creature hero = Dummy(100);
        hero.transform.SetParent(stage.hero_layer);
        hero.transform.position = new Vector3(8f, 0f, 0f);
        Monster tamer = Goblin(), orthrus = Goblin(typeof(AI_Demon_Orthrus_Small));
        Set(orthrus.GetComponent<AI_Demon_Orthrus_Small>(), "tamter_anim", tamer.GetComponent<MonsterAnim>()); // as Start takes it from its tamer
        Animator animator = orthrus.GetComponent<Animator>();
        animator.Play("idle");
        EngineLoop.RunFrames(100); // past the AI's 1.3 s wake-up delay

        animator.Play("attack0");
        tamer.GetComponent<MonsterAnim>().die();
        EngineLoop.RunFrames(5);
        animator.Play("idle"); // the attack is over
        EngineLoop.RunFrames(5);

        Assert.Equal(Animator.StringToHash("Base Layer.skill"), animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
    }

    // A boss hit-box part comes up after the boss already lost 400 of 1000 health: the boss keeps 600, and
    // the part shows it.
    [Fact]
    public void DeathSpiritPart_ActivatedAfterBossLostHealth_DoesNotApplyPastDamageAgain()
    {
        Monster boss = Goblin();
        var main = boss.gameObject.AddComponent<AI_Boss_DeathSpiritFinal_MainBody>();
        main.enabled = false; // only its flags are read by the part
        boss.propertiesInspector.maxHp = 1000;
        boss.propertiesInspector.CurrentHp = 600;

        Monster part = Goblin();
        part.gameObject.AddComponent<AI_Boss_DeathSpiritFinal_BeAtked>().bossMain = main;
        EngineLoop.Tick();
        main.isStartAI = true;
        EngineLoop.RunFrames(5);

        Assert.Equal(600, boss.propertiesInspector.CurrentHp);
        Assert.Equal(600, part.propertiesInspector.CurrentHp);
    }

    // A magic bullet in flight whose optional particle systems are not assigned is saved for the capture
    // snapshot: the save completes.
    [Fact]
    public void MagicBullet_SaveWithoutParticleSystems_WritesState()
    {
        GameObject body = Node(null, "magic_bullet", typeof(PhotonView), typeof(Animator), typeof(Entity));
        Node(body, "noumenon");
        var bullet = body.AddComponent<Anim_MagicBullet>();
        EngineLoop.Tick();
        var save = (TorritroStateObject)Activator.CreateInstance(typeof(TorritroStateObject),
            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { nameof(Anim_MagicBullet), 1u }, null);

        Exception thrown = Record.Exception(() => bullet.SetSaveState(save));
        ((IDisposable)save).Dispose();

        Assert.Null(thrown);
    }

    // A frozen puddle saved 2 s into its 5 s freeze and restored from the replay ends 3 s later,
    // continuing the saved countdown instead of starting it over.
    [Fact]
    public void FrozenPuddle_RestoredFromReplay_ContinuesCountdown()
    {
        Stage();
        Skill_Frozen_Puddle Puddle()
        {
            Skill_Frozen_Puddle puddle = Node(null, "frozen_puddle", typeof(Animator)).AddComponent<Skill_Frozen_Puddle>();
            EngineLoop.Tick();
            return puddle;
        }
        Skill_Frozen_Puddle recorded = Puddle();
        EngineLoop.RunFrames(120);
        Skill_Frozen_Puddle replay = Puddle();

        Replay((recorded, replay));
        EngineLoop.RunFrames(200);

        Assert.Equal(Animator.StringToHash("Base Layer.end"), replay.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash);
    }

    // A hero saved in a run's profile with a weapon and an armour comes back from the replay with
    // both, each with its own name and enchantment.
    [Fact]
    public void ProfileHero_RestoredFromReplay_KeepsWeaponAndArmor()
    {
        var recorded = new ProfileHolder();
        recorded.hero_list.Add(new ProfileHolder.HeroData
        {
            properties = new Creature.PropertiesInspector(),
            item_dict = new Dictionary<string, int>(),
            weapon = new ProfileHolder.EquipmentData { name = "sword", enchant_attr_index = 1 },
            armor = new ProfileHolder.EquipmentData { name = "mail", enchant_attr_index = 2 },
        });
        var replay = new ProfileHolder();

        Replay((recorded, replay));

        ProfileHolder.HeroData hero = Assert.Single(replay.hero_list);
        Assert.Equal(("sword", 1, "mail", 2), (hero.weapon.name, hero.weapon.enchant_attr_index, hero.armor.name, hero.armor.enchant_attr_index));
    }

    // A monster attack saved with no hit effect and restored from the replay still has none: its
    // hit keeps the damage object's effect instead of taking the save format's empty-string mark.
    [Fact]
    public void MonsterAttackWithoutEffect_RestoredFromReplay_HasNoEffect()
    {
        Monster recorded = Goblin(), replay = Goblin();
        recorded.monsterData.Attack_Data.Add(new MonsterData.ActionData { action = "attack0" });
        Replay((recorded.monsterData, replay.monsterData));
        DamageInfo hit = replay.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        hit.attack_effect = "beHit";

        replay.RpcDoAttack("attack0");

        Assert.Equal("beHit", hit.attack_effect);
    }

    // A monster already holding its configured attack gets the saved one in its place on restore,
    // not a second copy.
    [Fact]
    public void MonsterAttacks_RestoredFromReplay_ReplaceConfiguredOnes()
    {
        Monster recorded = Goblin(), replay = Goblin();
        recorded.monsterData.Attack_Data.Add(new MonsterData.ActionData { action = "attack0" });
        replay.monsterData.Attack_Data.Add(new MonsterData.ActionData { action = "attack0" });

        Replay((recorded.monsterData, replay.monsterData));

        Assert.Equal("attack0", Assert.Single(replay.monsterData.Attack_Data).action);
    }

    // A fire wolf missile salvo with a single missile prefab fires all its shots and then removes itself,
    // instead of throwing on the second pick from an emptied pool.
    [Fact]
    public void FireWolfMissile_OnePrefabSeveralShots_FiresAllAndEnds()
    {
        Stage();
        Creature wolf = Dummy(100);
        wolf.IsAlive = true;
        wolf.propertiesInspector.attack = 10;

        GameObject missile = Resources.CreatePrefab("wolf_missile");
        missile.AddComponent<Animator>();
        Node(Node(missile, "noumenon"), "damageObject", typeof(DamageInfo));
        missile.AddComponent<Anim_FireWolfMissile>();

        GameObject skillObj = Node(null, "fire_wolf_missile");
        skillObj.SetActive(false);
        Node(Node(skillObj, "noumenon"), "damageObject", typeof(DamageInfo));
        Skill_FireWolfMissile skill = skillObj.AddComponent<Skill_FireWolfMissile>();
        skill.cast_audio_name = "";
        skill.shootCount = 3;
        skill.missile_prefab = new List<GameObject> { missile };
        skill.MsgSetupOwner(wolf.photonView.ViewID);
        skillObj.SetActive(true);

        EngineLoop.RunFrames(60);

        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Anim_FireWolfMissile>().Count(m => m.name.StartsWith("wolf_missile")));
        Assert.True(skill == null);
    }

    // A monster spawned on Nightmare has 1.35x the health and 1.6x the attack it has on Normal (a common
    // monster in round 1: 0.8x health, 0.9x attack, then 0.85x health and +2).
    [Fact]
    public void NightmareMode_ScalesSpawnedMonsterHealthAndAttack()
    {
        Round(1);
        Monster normal = Goblin();
        GameDifficultyMode.getSingleton().SetModeBeforeGame(GameDifficultyMode.DifficultyMode.Nightmare, system);
        Monster nightmare = Goblin();

        Assert.Equal(68 + 2, normal.propertiesInspector.maxHp);
        Assert.Equal((int)(108 * 0.85f) + 2, nightmare.propertiesInspector.maxHp);
        Assert.Equal(9, normal.propertiesInspector.attack);
        Assert.Equal(14, nightmare.propertiesInspector.attack);
    }

    // Finishing a round (the final secret room's round-up) starts new game+: the records move to the next
    // round, and only from then on does a switch to Nightmare stay in them.
    [Fact]
    public void RoundUp_StartsNewGamePlusWhereNightmareSticks()
    {
        RecordMgr record = Round(1);
        GameDifficultyMode.getSingleton().ChangeModeInGame(GameDifficultyMode.DifficultyMode.Nightmare, system);
        Assert.Equal(GameDifficultyMode.DifficultyMode.Normal, system.gameDataMgr.GetGameMode());

        GameRoundUpSub.GetInstance().GameRoundUp(1);
        GameDifficultyMode.getSingleton().ChangeModeInGame(GameDifficultyMode.DifficultyMode.Nightmare, system);

        Assert.Equal(2, record.gameRound);
        Assert.True(system.gameDataMgr.IsHadGameRoundUp());
        Assert.Equal(GameDifficultyMode.DifficultyMode.Nightmare, system.gameDataMgr.GetGameMode());
    }

    // A story line spoken by a character types out in its dialog box letter by letter (marked words in
    // their colour), then the box hides 2.5 s after the line is complete.
    [Fact]
    public void StoryLine_TypesOutInDialogBoxThenHides()
    {
        GameObject ui = UiRoot();
        ui.AddComponent<UIMgr>();
        GameObject box = Resources.CreatePrefab("UI/DialogBox_" + GameSettingMgr.singleton.language);
        DialogBox dialog = box.AddComponent<DialogBox>();
        dialog.bgTransform = Node(box, "bg", typeof(RectTransform)).GetComponent<RectTransform>();
        Node(box, "content", typeof(UnityEngine.UI.Text));
        Node(Node(box, "KeyTips", typeof(KeyTipsUI)), "tips_text", typeof(TextMeshProUGUI));
        Creature npc = Dummy(100);

        npc.Talking("Hi <color=red>you</color>");
        EngineLoop.RunFrames(4);
        var text = npc.dialogBox.transform.Find("content").GetComponent<UnityEngine.UI.Text>();
        Assert.Equal("Hi", text.text);
        EngineLoop.RunFrames(10);
        Assert.True(npc.dialogBox.isTalkingEnd);
        Assert.Equal("Hi <color=red>y</color><color=red>o</color><color=red>u</color>", text.text);
        Assert.True(npc.dialogBox.gameObject.activeSelf);
        EngineLoop.RunFrames(160);
        Assert.False(npc.dialogBox.gameObject.activeSelf);
        Assert.True(npc.dialogBox.isCanReuse);
    }

    // On a level 1 stage with two exits, one exit becomes a side room and the other a stage, each drawn from
    // the Stages_List entries for the side the player will enter by.
    [Fact]
    public void NextStage_ExitsDrawRoomAndStageFromStagesList()
    {
        var lists = (Dictionary<string, object>)Json.Deserialize(SolvenexTextReader.readTxt("Stages_List"));
        GameStage stage = Stage(DIR.RIGHT, DIR.DOWN);
        system.stageCtrl.level = StageLevel.level_1;
        system.stageCtrl.stageIndex = 2;

        system.stageCtrl.ConfirmNextStage();

        int room = system.stageCtrl.RoomIndex;
        Assert.InRange(room, 0, 1);
        string[] entry = { "LEFT", "UP" }; // a RIGHT exit enters the next scene from its left, DOWN from above
        Assert.Contains(stage.exit_ways[room].to_scene_name, (List<object>)lists["level_1_rooms_" + entry[room]]);
        Assert.Contains(stage.exit_ways[1 - room].to_scene_name, (List<object>)lists["level_1_scenes_" + entry[1 - room]]);
    }

    // The last stage of level 1 leads down into a goblin boss; from the second round (new game+) the
    // goblin fortress (or its festival variant) joins the draw.
    [Fact]
    public void LastStageOfLevel_LeadsToGoblinBoss_FortressFromSecondRound()
    {
        GameStage stage = Stage(DIR.DOWN);
        system.stageCtrl.level = StageLevel.level_1;
        system.stageCtrl.stageIndex = 4;
        RecordMgr record = Round(1);
        HashSet<string> Draws()
        {
            var seen = new HashSet<string>();
            for (int seed = 1; seed <= 40; seed++)
            {
                system.SetSyncOnLoadProfile(seed * 7919);
                system.stageCtrl.ConfirmNextStage();
                seen.Add(stage.exit_ways[0].to_scene_name);
            }
            return seen;
        }

        Assert.Equal(new[] { "boss_goblin_fort", "boss_goblin_king" }, Draws().OrderBy(n => n));
        record.gameRound = 2;
        Assert.Contains(Draws(), n => n.StartsWith("boss_goblin_fortress"));
    }
}
