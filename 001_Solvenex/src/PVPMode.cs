/*
 * Runs one round of a networked player-versus-player mode in Unity over Photon PUN. InitMode seeds
 * the random generator, draws the starting stage level and builds filtered drop-name lists from
 * the DDSystem managers. EnterSceneInitMode finds the stage controllers and rebuilds the round's
 * UI, and StartGameMode subscribes to character-death notices and, after a short delay, sets
 * isStartMode so Update starts the round clock. Update raises the stage level every sixth of
 * maxPVPTime, expires items left on the ground, and on the master client spawns treasure and
 * monsters on shrinking timers. Scores are kept per team, and RpcPVPSetTeamScore stores one and
 * ends the round through GameOver, which freezes the heroes, runs the victory camera and loads the
 * statistics scene.
 */
using System;
using System.Runtime;
using UnityEngine;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;

namespace Solvenex
{
    // PUN回调：http://developer.photonEngine.com/Documentation/Current/platforms-unity/pun-current/instantiation
    // PUN_脚本参考：https://doc-api.photonengine.com/zh/pun/current/annotated.html
    // PUN_API参考：http://doc-api.photonengine.com/en/pun/current/class_photon_1_1_pun_1_1_photon_network.html#a385b88a8b277fc187d56882831630ee4

    public class PVPMode : MonoBehaviour , Observer
    {
        /// <summary>
        /// Serialized per-mode settings. Only max_appearent_times_per_game and
        /// allowed_player_num_list are kept by Unity serialization, because the temporary counter
        /// and scene_list are marked NonSerialized.
        /// </summary>
        [System.Serializable]
        public class PVPModeData   //游戏模式对象初始数据设置管理
        {
             //玩家数量
             public int max_appearent_times_per_game = 1;                    //选择的玩家数量可以出现该模式的游戏场景的最大次数
            [NonSerialized]
             public int temp_max_appearent_times_per_game;                //最大可出现次数临时值
             public List<int> allowed_player_num_list;              //允许的玩家数量列表
             [NonSerialized]
             public List<string> scene_list;                              //游戏模式出现的游戏场景列表

            /// <summary>
            /// Copies the serialized maximum back into the temporary counter, so the temporary
            /// value can be changed during a game without touching the configured limit.
            /// </summary>
            public void Reset()
            {
                temp_max_appearent_times_per_game = max_appearent_times_per_game;
            }
        }
        /// <summary>
        /// Stays null until InitMode runs, so SetTeamScore, GetTeamScore and GetWinnerTeam all need
        /// InitMode to have been called first.
        /// </summary>
        protected Dictionary<Creature.TeamType, int> team_score;             //小队得分
        protected DDSystem ddSystem;
        /// <summary>
        /// Seconds since the round started. Update adds frame time to it only while isStartMode is
        /// set and isEndMode is clear, and InitModePara sets it back to zero.
        /// </summary>
        protected float currentPVPTime = 0;
        [NonSerialized]
        protected float maxPVPTime = 180f;
        /// <summary>
        /// Set by EndGameMode and GameOver. While it is set, Update does nothing and SetTeamScore
        /// ignores new scores.
        /// </summary>
        protected bool isEndMode = false;
        protected PVPStageCtrl pvpStageCtrl;
        [NonSerialized]
        public PVP_PositionDataMgr positionDataMgr;
        protected UI_PVPGameUI pvp_gameUi;
        protected PVPMgr pvpMgr;
        [NonSerialized]
        public bool destroyItemAtFlying = false; //地上的物品是否清理的标志
        protected bool isOverTime = false;
        protected bool isInit = false;
        [NonSerialized]
        public bool isCanBeAttackedOnGround = false; //是否允许英雄死亡后摔倒在地
        protected bool isStartMode = false;
        protected List<Equipment> except_equip_list;
        protected EquipmentRulePVP equipmentRule;
        [NonSerialized]
        public bool isEmptyHand = false;
             //武器
        public float melee_weapon_speed_add = 2.0f;    //肉搏类武器的修正值
        /// <summary>
        /// Speed bonus for staff and bow holders. It is added to MoveSpeed, not multiplied.
        /// </summary>
        public float range_weapon_speed_add = 3.0f;        //远程类武器的修正值
        /// <summary>
        /// Weapon names waiting to be unlocked, without duplicates. UnlockWeapons joins them with
        /// '|', sends them in one RPC and then empties the list.
        /// </summary>
        protected List<string> delayUnlockWeapons = new List<string>();
             //初始值的设置
        [NonSerialized]
        public int initCurHp = 1;
        [NonSerialized]
        public int initMinHp = 100;
        [NonSerialized]
        public int initMaxHp = 150;
        protected bool initHero = false;
             //掉落管理
        protected List<string> activePropsFilter;                //主动道具不出现的名字列表
        protected List<string> passivePropsFilter;             //被动道具不出现的名字列表
        protected List<string> potionFilter;                       //药水道具不出现的名字列表
        protected List<string> armorFilter;                          //护甲装备不出现的名字列表
        protected List<string> weaponFilter;
        /// <summary>
        /// The drop lists are filled in InitMode from the DDSystem managers minus the filters, and
        /// the GetXxxByRandom helpers pick names from them uniformly.
        /// </summary>
        protected List<string> supply_drop_list;
        protected List<string> potion_drop_list;
        protected List<string> props_treasure_drop_list;
        protected List<string> props_elf_drop_list;
        protected List<string> props_common_drop_list;
        protected List<string> act_props_drop_list;
        /// <summary>
        /// Drawn from 0 to 3 in InitModePara and raised by one in Update at each level threshold
        /// until its integer value reaches 4.
        /// </summary>
        public StageLevel curStageLevel { get; protected set; }
             //宝箱管理
        [NonSerialized]
        public bool isCanCreateTreasure;
        [NonSerialized]
        public List<GameObject> treasureList;           //关卡设置中预制的宝箱列表
        /// <summary>
        /// Seconds between treasure drops. CreateTreasureRule shortens it after each drop but never
        /// below max_create_treature_interval.
        /// </summary>
        [NonSerialized]
        public float create_treature_interval = 25f;          //宝箱创建的时间间隔
        /// <summary>
        /// Used as the lowest value create_treature_interval may reach, not as an upper limit.
        /// </summary>
        protected const float max_create_treature_interval = 20f;
        protected int treature_interval_decrease_time = 1;
        /// <summary>
        /// Round time at which the next treasure drop is due. Zero means not yet scheduled, and
        /// CreateTreasureRule then sets it to the current interval.
        /// </summary>
        float nextLevelTime_treasure = 0f;
        /// <summary>
        /// Ensures the larger level_5 interval cut in CreateTreasureRule happens only once per
        /// round.
        /// </summary>
        bool isMaxDelete_treasure = false;
        /// <summary>
        /// Relative odds for the six random treasure kinds in CreateTreasure. InitModePara
        /// overwrites these starting values, and UpdateTreasureWeight lowers them at each level-up.
        /// </summary>
        int woodChestWeight = 100;
        int silverChestWeight = 100;
        int chestSubBranchWeight = 50;
        int goldenChestWeight = 50;
        int itemPedestalWeight = 100;
        int goldChestWeight = 30;
        private GameObject mortarObj;
             //怪物的创建管理
        [NonSerialized]
        public bool isCanCreateMonster = false; //是否允许生成怪物
        [NonSerialized]
        public bool oneMonsterPerTime = false;  //是否一次只生成一种怪物
        /// <summary>
        /// Spawning stops while monster_layer already holds this many children, counting monsters
        /// that are still inactive while waiting to be placed.
        /// </summary>
        protected int maxMonsterNum = 6;               //怪物数量上限
        [NonSerialized]
        public float create_monster_interval = 10f;    //创建怪物的时间间隔;
        /// <summary>
        /// Number of spawns that still shorten create_monster_interval by one second each, so the
        /// default interval falls from 10 to 5 and then stays there.
        /// </summary>
        protected int max_decrease_createMonsterInterval_times = 5; //减少怪物创建时间间隔的最大次数
        [NonSerialized]
        public float firstCreateMonsterTime = 10f;      //游戏开始后，第一次创建怪物的等待时间
        /// <summary>
        /// Round time at which the next monster spawn is due. Zero means not yet scheduled.
        /// </summary>
        float create_monster_timer = 0;
        /// <summary>
        /// Index into monsterList for one-monster-at-a-time mode. It moves forward one step per
        /// spawn and stays on the last entry once it gets there.
        /// </summary>
        int onceMonsterTag = 0;
             //地面上物品的移除
        [NonSerialized]
        public bool isCanDeleteItemOnGround = false;
        /// <summary>
        /// Seconds each tracked ground item has left before it starts flashing, keyed by its
        /// PhotonView.
        /// </summary>
        Dictionary<PhotonView, float> itemList;
        /// <summary>
        /// Lifetime in seconds given to each newly tracked ground item.
        /// </summary>
        protected int timeExistNum = 15;

             //死亡
        protected Transform killerTransform;
        protected Transform theDeadTransform;

        public bool IsInit { get { return isInit; } }
        public bool IsOverTime { get { return isOverTime; } }
        public bool IsEndMode { get { return isEndMode; } }

        /// <summary>
        /// Both fields are assigned here, and InitMode, InitModePara and Update read them, so Start
        /// must run before any of those.
        /// </summary>
        protected virtual void Start()
        {
            itemList = new Dictionary<PhotonView, float>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        /// <summary>
        /// Runs once per round because of the isInit guard. EndGameMode and GameOver clear the
        /// guard so the next round can initialise again. InitModePara runs before
        /// ChangeDropEquipList so that the drop equipment is chosen for the newly drawn stage
        /// level.
        /// </summary>
        public void InitMode()
        {
            if (isInit) return;
            isInit = true;

            team_score = new Dictionary<Creature.TeamType, int>();

            potionFilter = new List<string>();
            passivePropsFilter = new List<string>();
            activePropsFilter = new List<string>();
            weaponFilter = new List<string>();
            armorFilter = new List<string>();
            supply_drop_list = new List<string>();
            potion_drop_list = new List<string>();
            act_props_drop_list = new List<string>();
            props_common_drop_list = new List<string>();
            props_elf_drop_list = new List<string>();
            props_treasure_drop_list = new List<string>();
            except_equip_list = new List<Equipment>();

            isEndMode = false;
            initHero = false;
            isStartMode = false;
            isOverTime = false;
            InitModePara();
            InitDropSys();
            ChangeDropEquipList();
            //填充遍历列表
            foreach (SupplyInfo supply in ddSystem.supplyMgr.supplies)
            {
                // Supplies are copied without any filter, so getSupplyColneByRandom sees the full
                // supply set.
                supply_drop_list.Add(supply.itemName);
            }
            foreach (var potion in ddSystem.potionMgr.potion_prefab_list)
            {
                if (!potionFilter.Contains(potion.itemName))
                {
                    potion_drop_list.Add(potion.itemName);
                }
            }
            foreach (var props in ddSystem.propsMgr.active_props_list)
            {
                // Active, treasure and elf props that are not visible are logged and left out of
                // the drop lists.
                if (!props.visible)
                {
                    Debug.LogWarning("Props " + props.itemName + " is not visible! ");
                    continue;
                }
                if (!activePropsFilter.Contains(props.itemName))
                {
                    act_props_drop_list.Add(props.itemName);
                }
            }
            foreach (var props in ddSystem.propsMgr.passive_treasure_list)
            {
                if (!props.visible)
                {
                    Debug.LogWarning("Props " + props.itemName + " is not visible! ");
                    continue;
                }
                if (!passivePropsFilter.Contains(props.itemName))
                {
                    props_treasure_drop_list.Add(props.itemName);
                }
            }

            foreach (var props in ddSystem.propsMgr.passive_elf_list)
            {
                if (!props.visible)
                {
                    Debug.LogWarning("Props " + props.itemName + " is not visible! ");
                    continue;
                }
                if (!passivePropsFilter.Contains(props.itemName))
                {
                    props_elf_drop_list.Add(props.itemName);
                }
            }

            // This loop has no visibility check, unlike the treasure and elf loops, and only
            // applies the passive filter.
            foreach(var props in ddSystem.propsMgr.passive_common_list)
            {
                if (!passivePropsFilter.Contains(props.itemName))
                {
                    props_common_drop_list.Add(props.itemName);
                }
            }
        }
             //进入游戏模式初始化
        public virtual void EnterSceneInitMode()
        {
            pvpStageCtrl = GameObject.Find("PVP_StageCtrl").GetComponent<PVPStageCtrl>();
            positionDataMgr = GameObject.Find("PVP_StageCtrl").GetComponent<PVP_PositionDataMgr>();
            pvpMgr =this.GetComponent<PVPMgr>();
            Transform ui3 = UIMgr.Instance.menuUICanvas.Find("PVP_GameUI");
            if(ui3!=null)
            {
                GameObject.Destroy(ui3.gameObject);
            }
            GameObject uiTeamInfo = null;
            // The prefab path ends with the current language setting, so every language needs its
            // own PVP_GameUI_ prefab under Resources.
            uiTeamInfo = GameObject.Instantiate(Resources.Load("UI/Game/PvP/" + "PVP_GameUI_" + GameSettingMgr.singleton.language) as GameObject);
            uiTeamInfo.transform.SetParent(UIMgr.Instance.menuUICanvas);
            // As the first sibling, the UI is drawn before the other menu canvas children, which
            // places it behind them.
            uiTeamInfo.transform.SetAsFirstSibling();
            uiTeamInfo.transform.localPosition = Vector3.zero;
            uiTeamInfo.transform.localScale = Vector3.one;
            uiTeamInfo.transform.name = "PVP_GameUI";
            pvp_gameUi = uiTeamInfo.GetComponent<UI_PVPGameUI>();
            // Keeps polling until every expected hero has spawned, then sets hit points and
            // equipment once.
            StartCoroutine(DelayInitHpAndWeapon());
        }
        //根据武器类型修正移动速度
        public void SetSpeedWithWeaponType(HeroBase h)
        {
            if (h.Weapon)
            {
                if (h.Weapon.category == Equipment.EquipCategory.STAFF || h.Weapon.category == Equipment.EquipCategory.Bow)
                {
                    h.MoveSpeed += range_weapon_speed_add;
                }
                else
                {
                    h.MoveSpeed += melee_weapon_speed_add;
                }
            }
            else
            {
                h.MoveSpeed += melee_weapon_speed_add;
            }
        }
        //模式参数初始化
        protected virtual void InitModePara()
        {
            create_treature_interval = 25f;
            nextLevelTime_treasure = 0f;
            isMaxDelete_treasure = false;
            treature_interval_decrease_time = 1;
            woodChestWeight = 50;
            silverChestWeight = 100;
            chestSubBranchWeight = 50;
            goldenChestWeight = 100;
            itemPedestalWeight = 100;
            goldChestWeight = 200;
            currentPVPTime = 0f;
            UnityEngine.Random.InitState(ddSystem.GetSyncSeed(name));
            // The integer overload of Random.Range excludes its upper bound, so the level index is
            // 0, 1, 2 or 3.
            curStageLevel = (StageLevel)UnityEngine.Random.Range(0, 4);
            ddSystem.stageCtrl.level = curStageLevel;
            maxMonsterNum = 6;
            create_monster_interval = 10f;
            max_decrease_createMonsterInterval_times = 5;
            create_monster_timer = 0f;
            onceMonsterTag = 0;
        }
        /// <summary>
        /// Registers for character-death notices here. EndGameMode and GameOver remove the
        /// registration.
        /// </summary>
        public virtual void StartGameMode()
        {
            Debug.LogWarning("StartGameMode");
            CharacterDeadSub.GetInstance().addObserver(this);
            StartCoroutine(DelayStartGameMode());
        }
        /// <summary>
        /// Ends the round quietly, with no victory animation. StopAllCoroutines also ends the
        /// hero-init polling loop and any pending treasure falls or monster placements.
        /// </summary>
        public void EndGameMode()
        {
            isEndMode = true;
            isStartMode = false;
            isInit = false;
            isOverTime = false;
            ClearSelfFromSub();
            StopAllCoroutines();
        }
        /// <summary>
        /// Waits two frames before showing the UI, then waits another 3.2 seconds before
        /// isStartMode is set, so Update leaves the clock and spawning alone until then.
        /// </summary>
        IEnumerator DelayStartGameMode()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            pvp_gameUi.Show();
            yield return new WaitForSeconds(1.5f + 1.7f);
            isStartMode = true;
        }
        /// <summary>
        /// Resets the same flags as EndGameMode, and also initHero so the next round initialises
        /// heroes again. StopAllCoroutines runs before GameOverAnim starts, so the closing
        /// animation is not cut off.
        /// </summary>
        protected virtual void GameOver()
        {
            Debug.LogWarning(this + " GameOver");
            isEndMode = true;
            initHero = false;
            isStartMode = false;
            isInit = false;
            isOverTime = false;
            ClearSelfFromSub();
            StopAllCoroutines();
            foreach (Hero hero in ddSystem.heros)
            {
                if (hero.IsAlive)
                {
                    hero.SetIsCanBeAttacked(false);
                    Animator hero_ani = hero.GetComponent<Animator>();
                    AnimatorStateInfo stateinfo = hero_ani.GetCurrentAnimatorStateInfo(0);
                    // Living heroes become unattackable, and those in the move or run state are
                    // switched straight to idle.
                    if (stateinfo.fullPathHash == Animator.StringToHash("Base Layer.move") ||
                        stateinfo.fullPathHash == Animator.StringToHash("Base Layer.run"))   //在做跑动动作的时候切换会有问题
                    {
                        hero.GetComponent<Animator>().Play("idle");
                    }
                }
            }
            pvpStageCtrl.MonsterAICtrl(true);
            StartCoroutine(GameOverAnim());
        }
        /// <summary>
        /// Picks the first non-null hero on any top-scoring team and falls back to heros[0], so the
        /// hero list must not be empty. The camera turns to the dead hero when that hero lies more
        /// than 2.5 units from the winner, and otherwise to the winner. After 3 seconds the heroes
        /// are moved under the DDSystem transform and the statistics scene is covered in.
        /// </summary>
        protected IEnumerator GameOverAnim()
        {
            yield return new WaitForEndOfFrame();
            List<Creature.TeamType> race = GetWinnerTeam();
            Hero winner = ddSystem.heros[0];
            foreach (Hero hero in ddSystem.heros)
            {
                if (hero != null)
                {
                    if (race.Contains(hero.MyTeamType))
                    {
                        winner = hero;
                        break;
                    }
                }
            }
            if (winner != null)
            {
                if (theDeadTransform != null && MyMath.Distance(winner.transform.localPosition, theDeadTransform.localPosition) > 2.5f)
                {
                    ddSystem.camCtrl.StartVictoryPVP(theDeadTransform);
                }
                else
                {
                    ddSystem.camCtrl.StartVictoryPVP(winner.transform);
                }
            }
            yield return new WaitForSeconds(3f);
            foreach (Hero hero in ddSystem.heros)
            {
                if (hero != null)
                {
                    hero.transform.parent = ddSystem.transform;
                }
            }
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.LocalPVPStaticsUI);

        }
             //分数系统
        public void RpcPVPSetTeamScore(int team_type, int score)
        {
            SetTeamScore((Creature.TeamType)team_type, score);
            GameOver();
        }
        /// <summary>
        /// Inserts the score or overwrites it, and does nothing once the round has ended.
        /// </summary>
        public virtual void SetTeamScore(Creature.TeamType team_type, int score)
        {
            if (isEndMode)
            {
                return;
            }
            if (team_score.ContainsKey(team_type))
            {
                this.team_score[team_type] = score;
            }
            else
            {
                team_score.Add(team_type, score);
            }
        }
        public virtual int GetTeamScore(Creature.TeamType team_type)
        {
            if (team_score.ContainsKey(team_type))
            {
                return team_score[team_type];
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Uses two passes, first to find the top score and then to collect every team with it, so
        /// ties return more than one team. Starting at -1 lets a score of 0 win, and an empty table
        /// returns an empty list. For example, {A:3, B:5, C:5} gives [B, C].
        /// </summary>
        public virtual List<Creature.TeamType> GetWinnerTeam()
        {
            int max_score = -1;
            List<Creature.TeamType> winner_race_list = new List<Creature.TeamType>();
            foreach (Creature.TeamType key in team_score.Keys)
            {
                int score = team_score[key];
                if (score > max_score)
                {
                    max_score = score;
                }
            }
            foreach (Creature.TeamType key in team_score.Keys)
            {
                int score = team_score[key];
                if (score == max_score)
                {
                    winner_race_list.Add(key);
                }
            }
            return winner_race_list;
        }
        public enum EquipmentRulePVP
        {
            RandomArmor,
            Outcrop,
            Default,
            Light,
            Normal,
            Heavy
        }
        public void SetEquipmentRule(EquipmentRulePVP rule)
        {
            this.equipmentRule = rule;
        }
                 //关卡不同设置不同的掉落
        protected void ChangeDropEquipList()
        {
            ddSystem.equipMgr.PVPChangeDropEquipmentList(Equipment.EquipType.ARMOR, curStageLevel, armorFilter);
            ddSystem.equipMgr.PVPChangeDropEquipmentList(Equipment.EquipType.WEAPON, curStageLevel, weaponFilter);
        }
        //玩家初始装备
        public virtual Equipment CreateCharacterInitEquipment(Equipment.EquipType equip_type)
        {
            Equipment eq = null;
            if (!PhotonNetwork.IsMasterClient) return eq;
            if (equip_type == Equipment.EquipType.WEAPON)
            {
                if (isEmptyHand) return eq;
                eq = ddSystem.equipMgr.PVPGetDropEquipmentByRandom(equip_type, curStageLevel);
            }
            else
            {
                if (equipmentRule == EquipmentRulePVP.Outcrop)
                {
                    eq = ddSystem.equipMgr.GetOutCropArmorByRandom();
                }
                else if (equipmentRule == EquipmentRulePVP.RandomArmor)
                {
                    eq = ddSystem.equipMgr.PVPGetDropEquipmentByRandom(equip_type, curStageLevel);
                }
                else if (equipmentRule == EquipmentRulePVP.Light || equipmentRule == EquipmentRulePVP.Normal ||
                    equipmentRule == EquipmentRulePVP.Heavy)
                {
                    eq = ddSystem.equipMgr.PVPGetRuleArmorByRandom(equipmentRule, curStageLevel);
                }
                else
                {
                    eq = ddSystem.equipMgr.getEquipmentCloneAndInit("Light Armor");
                }
            }
            return eq;
        }
        //延时解锁武器
        public void AddDelayUnlockWeapon(string weaponName)
        {
            if (!delayUnlockWeapons.Contains(weaponName))
                delayUnlockWeapons.Add(weaponName);
        }
        /// <summary>
        /// Runs only on the master client and only when names are queued. The names are joined with
        /// '|' and no separator follows the last one, so a, b, c becomes "a|b|c" and a single name
        /// is sent as it is. The queue is cleared once the RPC has gone out to all clients.
        /// </summary>
        public void UnlockWeapons()
        {
            if (!PhotonNetwork.IsMasterClient || delayUnlockWeapons.Count == 0)
            {
                return;
            }
            DDSystem.FuncRpcString func = new DDSystem.FuncRpcString(ddSystem.RpcUnlockWeapons);
            string parm = "";
            for (int i = 0; i < delayUnlockWeapons.Count - 1; ++i)
            {
                parm = parm + delayUnlockWeapons[i] + "|";
            }
            parm += delayUnlockWeapons[delayUnlockWeapons.Count - 1];
            ddSystem.CallRpcByViewID(RpcTarget.All, func, ddSystem.photonView.ViewID, new object[] {parm});
            delayUnlockWeapons.Clear();
        }
        //重生初始
        protected virtual void InitHeroHpAndWeapon()
        {
            int minlife_tmp = UnityEngine.Random.Range(initMinHp, initMaxHp);
            if (minlife_tmp <= 0)
            {
                minlife_tmp = 1;
            }
            foreach (Hero hero in ddSystem.heros)
            {
                hero.ReSetHp(minlife_tmp, initCurHp);
                hero.PVPModeRebornChangeEquip();
            }
        }
        /// <summary>
        /// Returns true for an empty hero list. It checks every hero without stopping early.
        /// </summary>
        public bool IsAllHeroInit()
        {
            bool result = true;
            foreach (Hero hero in ddSystem.heros)
            {
                if (!hero.isBorn)
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true only when every hero reports IsPVPGetWeaponOver, and also when the list is
        /// empty.
        /// </summary>
        public bool IsGetEquipOver()
        {
            bool result = true;
            for (int i = 0; i < ddSystem.heros.Count; ++i)
            {
                if (!ddSystem.heros[i].IsPVPGetWeaponOver)
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Checks at every end of frame until the hero count equals the configured player count and
        /// all heroes are born. initHero stops it from running the init twice, and the loop itself
        /// only ends through StopAllCoroutines.
        /// </summary>
        IEnumerator DelayInitHpAndWeapon()
        {
            while (true)
            {
                if (!initHero && ddSystem.heros.Count == GameSettingMgr.singleton.player_num && IsAllHeroInit())
                {
                    initHero = true;
                    InitHeroHpAndWeapon();
                }
                yield return new WaitForEndOfFrame();
            }
        }
        public virtual float CurrentGameTime { get { return currentPVPTime; } }
        /// <summary>
        /// Mathf.Lerp clamps its factor to [0, 1], so revive time grows from 2 s at the start to
        /// 3.5 s at 30 s and stays at 5 s from 60 s on.
        /// </summary>
        public virtual float ReviveTime()
        {
            return Mathf.Lerp(2f, 5f, currentPVPTime / 60f);
        }
        public bool IsStartMode { get { return isStartMode; } }
        //更新函数
        protected virtual void Update()
        {
            if (!isStartMode) return;
            if (isEndMode) return; //胜利条件达到，所有游戏中的处理都停止
            currentPVPTime += Time.deltaTime;
            // The threshold is (level + 1) × 30 s at the default 180 s, and at most one level is
            // raised per frame. For example, a round that starts at level 2 moves to 3 at 90 s and
            // to 4 at 120 s, then stays there.
            if ((int)curStageLevel < 4 &&
                currentPVPTime >= ((int)curStageLevel + 1) * maxPVPTime / 6) //当时间到关卡一样的六等分
            {
                ddSystem.stageCtrl.level += 1;
                curStageLevel += 1;
                ChangeDropEquipList();
                if (isCanCreateTreasure)
                {
                    UpdateTreasureWeight();
                }
            }
            if (isCanDeleteItemOnGround)
            {
                int on_ground_object_num = 0;
                if (null != ddSystem.stageCtrl.cur_stage)
                {
                    if (null != ddSystem.stageCtrl.cur_stage.item_layer)
                    {
                        on_ground_object_num += ddSystem.stageCtrl.cur_stage.item_layer.transform.childCount;
                    }
                    if (null != ddSystem.stageCtrl.cur_stage.other_layer)
                    {
                        on_ground_object_num += ddSystem.stageCtrl.cur_stage.other_layer.transform.childCount;
                    }
                }
                // The tracked list is rebuilt whenever its size differs from the number of
                // children on the item and other layers.
                if (on_ground_object_num != itemList.Count)
                {
                    UpdateItemList();
                }
                if (itemList.Count > 0)
                {
                    UpdateItemExistTime();
                }
            }
            if (!PhotonNetwork.IsMasterClient) return;
            if (isCanCreateTreasure)
            {
                CreateTreasureRule();
            }
            if (isCanCreateMonster)
            {
                CreateMonsterRule();
            }
        }
        //宝箱创建
        protected virtual void CreateTreasureRule()
        {
            if (nextLevelTime_treasure <= 0)
            {
                nextLevelTime_treasure += create_treature_interval;
            }
            if (currentPVPTime > nextLevelTime_treasure)
            {
                CreateTreasure();
                switch (curStageLevel)  //每个关卡等级出现宝箱的频率不一样
                {
                    case StageLevel.level_1:
                        create_treature_interval -= treature_interval_decrease_time;
                        break;
                    case StageLevel.level_2:
                        create_treature_interval -= treature_interval_decrease_time;
                        break;
                    case StageLevel.level_3:
                        create_treature_interval -= treature_interval_decrease_time;
                        break;
                    case StageLevel.level_4:
                        create_treature_interval -= treature_interval_decrease_time;
                        break;
                    case StageLevel.level_5:
                        if (!isMaxDelete_treasure)
                        {
                            create_treature_interval -=(2*treature_interval_decrease_time);
                            isMaxDelete_treasure = true;
                        }
                        break;
                    default:
                        break;
                }
                if (create_treature_interval <= max_create_treature_interval)
                {
                    create_treature_interval = max_create_treature_interval;
                }
                nextLevelTime_treasure += create_treature_interval;
            }
        }
        /// <summary>
        /// Drops one or two treasures at positions from the position manager, each nudged by up to
        /// half a unit in x and y. If no positions are returned, treasure spawning is turned off
        /// for the rest of the round. A treasureList that has entries is used in its own order
        /// instead of the weighted draw, so treasureList must be assigned before treasure spawning
        /// is enabled.
        /// </summary>
        protected void CreateTreasure()
        {
            int create_treasure_num = UnityEngine.Random.Range(1, 3);
            List<Vector3> create_treasure_pos = positionDataMgr.GetPositonGeneral(create_treasure_num, PVP_PositionDataMgr.PVPPositionType.Treasure);
            if (null == create_treasure_pos)
            {
                isCanCreateTreasure = false;
                Debug.LogError("treasure pos is empty");
                return;
            }
            for (var i = 0; i < create_treasure_pos.Count; ++i)
            {
                Vector3 pos = create_treasure_pos[i];
                pos.x += UnityEngine.Random.Range(-0.5f, 0.5f);
                pos.y += UnityEngine.Random.Range(-0.5f, 0.5f);
                create_treasure_pos[i] = pos;
            }
            if (treasureList.Count > 0)
            {
                for (var i = 0; i < create_treasure_pos.Count; ++i)
                {
                    if (i >= treasureList.Count)
                    {
                        break;
                    }
                    int tag = UnityEngine.Random.Range(0, treasureList.Count);
                    GameObject obj = ddSystem.sceneItemMgr.GetSceneItemContainName((treasureList[i]).name);
                    // A preset object without a Chest is treated as a PedestalForAward, and unlike
                    // random picks it gets no level-based odds boost.
                    Chest chest = obj.GetComponent<Chest>();
                    if (chest != null)
                    {
                        chest.isDropCoin = false;
                        chest.coin_num = 0;
                    }
                    else
                    {
                        PedestalForAward award = null;
                        award = obj.GetComponent<PedestalForAward>();
                        award.isNeedResetName = false;
                        award.random_seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                    }
                    obj.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
                    //设置带下落动画的宝箱
                    StartCoroutine(DelayFallDown(obj, create_treasure_pos[i], i));
                }
            }
            else
            {
                for (var i = 0; i < create_treasure_pos.Count; ++i)
                {
                    GameObject obj = null;
                    // Weighted pick using cumulative sums. With the InitModePara weights of 50,
                    // 100, 50, 100, 100 and 200 (total 600), seeds 0–49 give a wood chest, 50–149
                    // silver, 150–199 sub-branch, 200–299 golden, 300–399 a pedestal and 400–599 a
                    // gold chest.
                    var seed = UnityEngine.Random.Range(0, woodChestWeight + silverChestWeight + chestSubBranchWeight +
                        goldenChestWeight + itemPedestalWeight + goldChestWeight);
                    if (seed < woodChestWeight)
                    {
                        obj = ddSystem.sceneItemMgr.GetSceneItemContainName("woodChest");
                        obj.GetComponent<Chest>().isDropCoin = false;
                        obj.GetComponent<Chest>().coin_num = 0;
                    }
                    else if (seed < woodChestWeight + silverChestWeight)
                    {
                        obj = ddSystem.sceneItemMgr.GetSceneItemContainName("silverChest");
                        obj.GetComponent<Chest>().isDropCoin = false;
                        obj.GetComponent<Chest>().coin_num = 0;
                    }
                    else if (seed < woodChestWeight + silverChestWeight + chestSubBranchWeight)
                    {
                        obj = ddSystem.sceneItemMgr.GetSceneItemContainName("chest_SubBranch");
                        obj.GetComponent<ChestSubBranch>().isDropCoin = false;
                        obj.GetComponent<ChestSubBranch>().coin_num = 0;
                    }
                    else if (seed < woodChestWeight + silverChestWeight + chestSubBranchWeight + goldenChestWeight)
                    {
                        obj = ddSystem.sceneItemMgr.GetSceneItemContainName("goldenChest");
                        obj.GetComponent<Chest>().isDropCoin = false;
                        obj.GetComponent<Chest>().coin_num = 0;
                    }
                    else if (seed < woodChestWeight + silverChestWeight + chestSubBranchWeight + goldenChestWeight + itemPedestalWeight)
                    {
                        obj = ddSystem.sceneItemMgr.GetSceneItemContainName("item_pedestal_for_award");
                        obj.GetComponent<PedestalForAward>().isNeedResetName = false;
                        obj.GetComponent<PedestalForAward>().random_seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                    }
                    else
                    {
                        obj = ddSystem.sceneItemMgr.GetSceneItemContainName("goldChest");
                        obj.GetComponent<Chest>().isDropCoin = false;
                        obj.GetComponent<Chest>().coin_num = 0;
                    }
                    obj.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
                    IncreaseTreasureWeight(obj);
                    // The loop index is used as the delay step, so a second treasure lands half a
                    // second after the first.
                    StartCoroutine(DelayFallDown(obj, create_treasure_pos[i], i));
                }

            }
        }
        /// <summary>
        /// Runs at each level-up. The weights earlier in the list drop by more per step (wood by 6,
        /// down to gold by 1), which shifts the mix toward the later kinds. The floor of 10 keeps
        /// every kind possible; for example, silver goes from 100 to 95.
        /// </summary>
        protected virtual void UpdateTreasureWeight()
        {
            woodChestWeight -= 6;
            if (woodChestWeight <= 10)
            {
                woodChestWeight = 10;
            }
            silverChestWeight -= 5;
            if (silverChestWeight <= 10)
            {
                silverChestWeight = 10;
            }
            chestSubBranchWeight -= 4;
            if (chestSubBranchWeight <= 10)
            {
                chestSubBranchWeight = 10;
            }
            goldenChestWeight -= 3;
            if (goldenChestWeight <= 10)
            {
                goldenChestWeight = 10;
            }
            itemPedestalWeight -= 2;
            if (itemPedestalWeight <= 10)
            {
                itemPedestalWeight = 10;
            }
            goldChestWeight -= 1;
            if (goldChestWeight <= 10)
            {
                goldChestWeight = 10;
            }
        }
        /// <summary>
        /// Adds multiples of the integer stage level, so level index 0 adds nothing. At index 2, a
        /// chest gains 16 to its active-prop chance and 6 to each of the others.
        /// </summary>
        protected virtual void IncreaseTreasureWeight(GameObject obj)
        {
            if (obj.GetComponent<Chest>() )
            {
                Chest chest = obj.GetComponent<Chest>();
                chest.drop_passive_common_prob += (3 * (int)curStageLevel);
                chest.drop_passive_treasure_prob += (3 * (int)curStageLevel);
                chest.drop_equip_prob += (3 * (int)curStageLevel);
                chest.drop_active_prob += (8 * (int)curStageLevel);
            }
            else if (obj.GetComponent<PedestalForAward>() )
            {
                PedestalForAward award = obj.GetComponent<PedestalForAward>();
                award.passive_common_weight += (3 * (int)curStageLevel);
                award.passive_treasure_weight += (3 * (int)curStageLevel);
                award.equip_weight += (3 * (int)curStageLevel);
            }
        }
        /// <summary>
        /// Tells all clients to show the warning at once. The object lands after delayTime × 0.5 +
        /// 1 s, which is 1 s for the first treasure and 1.5 s for the second. A pedestal is checked
        /// before a chest.
        /// </summary>
        protected IEnumerator DelayFallDown(GameObject obj, Vector3 pos, int delayTime)
        {
            ddSystem.photonView.RPC("RpcPVPShowMortarWarning", RpcTarget.All, pos, delayTime);
            yield return new WaitForSeconds(delayTime * 0.5f + 1f);
            if (obj.GetComponent<PedestalForAward>())
            {
                obj.GetComponent<PedestalForAward>().RpcFallToGround(pos);
            }
            else if (obj.GetComponent<Chest>())
            {
                obj.GetComponent<Chest>().RpcFallToGround(pos);
            }
            else
            {
                Debug.LogError("obj have not component");
            }
        }
        /// <summary>
        /// Runs on every client. The warning stays half a second longer than the fall delay used in
        /// DelayFallDown.
        /// </summary>
        public void RpcPVPShowMortar(Vector3 pos, int delayTime)
        {
            StartCoroutine(PVPShowMortar(pos, delayTime));
        }
        IEnumerator PVPShowMortar(Vector3 pos, int delayTime)
        {
            // The prefab is loaded on first use and cached in mortarObj. Each warning instance
            // goes under the effect layer and is destroyed after delayTime × 0.5 + 1.5 s.
            if (null == mortarObj)
            {
                mortarObj = Resources.Load("PvP/mortarWarning") as GameObject;
            }
            GameObject mortarWarn = GameObject.Instantiate(mortarObj, pos, Quaternion.identity);
            mortarWarn.transform.parent = ddSystem.stageCtrl.cur_stage.effect_layer;
            yield return new WaitForSeconds(delayTime * 0.5f + 1.5f);
            GameObject.Destroy(mortarWarn);
        }
        //怪物
        protected virtual void CreateMonsterRule()
        {
            if (create_monster_timer <= 0)
            {
                create_monster_timer += firstCreateMonsterTime;
            }
            if (currentPVPTime > create_monster_timer && maxMonsterNum > ddSystem.stageCtrl.cur_stage.monster_layer.childCount)
            {
                create_monster_timer += create_monster_interval;
                if (max_decrease_createMonsterInterval_times > 0)
                {
                    max_decrease_createMonsterInterval_times--;
                    create_monster_interval--;
                }
                if (oneMonsterPerTime)
                {
                    CreateMonsterOnce();
                }
                else
                {
                    CreateMonsterByRandom();
                }
            }
        }
        /// <summary>
        /// Creates one to three monsters, limited to the room left: with a cap of 6 and 5 present,
        /// only one is made. Each is created at a fixed spot and made inactive until
        /// MonsterMoveCtrl places it.
        /// </summary>
        void CreateMonsterByRandom()
        {
            List<GameObject> monster_ins = new List<GameObject>();
            Transform parent = ddSystem.stageCtrl.cur_stage.monster_layer;
            int createTime = UnityEngine.Random.Range(1, 4);
            createTime = createTime < maxMonsterNum - parent.childCount ? createTime : (maxMonsterNum - parent.childCount);
            for (var i = 0; i < createTime; ++i)
            {
                int tag = UnityEngine.Random.Range(0, pvpStageCtrl.initParaCtrl.monsterList.Count);
                GameObject monster = PunGameLobbyCtrl.InstantiateMasterObject((pvpStageCtrl.initParaCtrl.monsterList[tag]).name, new Vector3(10, 10, 0), Quaternion.identity, 0, null);
                monster.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                monster.SetActive(false);
                monster_ins.Add(monster);
            }
            StartCoroutine(MonsterMoveCtrl(monster_ins));
        }
        /// <summary>
        /// Always creates exactly one monster. It steps through monsterList in order and repeats
        /// the last entry once the list is used up.
        /// </summary>
        void CreateMonsterOnce()
        {
            List<GameObject> monster_ins = new List<GameObject>();
            Transform parent = ddSystem.stageCtrl.cur_stage.monster_layer;
            GameObject monster = PunGameLobbyCtrl.InstantiateMasterObject((pvpStageCtrl.initParaCtrl.monsterList[onceMonsterTag]).name, new Vector3(10, 10, 0), Quaternion.identity, 0, null);
            monster.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
            monster.SetActive(false);
            monster_ins.Add(monster);
            StartCoroutine(MonsterMoveCtrl(monster_ins));
            if (onceMonsterTag + 1 < pvpStageCtrl.initParaCtrl.monsterList.Count)
            {
                ++onceMonsterTag;
            }
        }
        /// <summary>
        /// If no positions are returned, monster spawning is turned off and the inactive monsters
        /// stay as they are. Otherwise, after 1.5 s, each monster is activated at a random spot
        /// from the list, so two can share a spot, and 2 s later it is told to reset its target.
        /// The null checks cover monsters destroyed during the waits.
        /// </summary>
        IEnumerator MonsterMoveCtrl(List<GameObject> objList)
        {
            List<Vector3> monster_pos = positionDataMgr.GetPositonGeneral(objList.Count, PVP_PositionDataMgr.PVPPositionType.Monster);
            if (null == monster_pos)
            {
                Debug.LogError("monster pos is empty");
                isCanCreateMonster = false;
                yield break;
            }
            yield return new WaitForSeconds(1.5f);
            for (var i = 0; i < objList.Count; ++i)
            {
                if (null != objList[i])
                {
                    if (objList[i] != null)
                    {
                        objList[i].SetActive(true);
                    }
                    if (objList[i] != null)
                    {
                        objList[i].transform.localPosition = monster_pos[UnityEngine.Random.Range(0, monster_pos.Count)];
                    }
                    yield return new WaitForSeconds(2f);
                    if (objList[i] != null)
                    {
                        objList[i].GetComponent<MonsterAI>().isResetTargetOnPVP = true;
                    }
                }
            }
        }
        //地面物品自动清理管理
        void UpdateItemList()
        {
            PhotonView[] archives = ddSystem.stageCtrl.cur_stage.item_layer.GetComponentsInChildren<PhotonView>();
            for (var i = 0; i < archives.Length; ++i)
            {
                PhotonView item = archives[i];
                if (!itemList.ContainsKey(item))
                {
                    itemList.Add(item, timeExistNum);
                }
            }
            PhotonView[] otherLayerItems = ddSystem.stageCtrl.cur_stage.other_layer.GetComponentsInChildren<PhotonView>();
            for (var i = 0; i < otherLayerItems.Length; ++i)
            {
                PhotonView item = otherLayerItems[i];
                if (item != null && (item.GetComponent<Chest>() != null || item.GetComponent<PedestalForAward>() != null))
                {
                    if (!itemList.ContainsKey(item))
                    {
                        itemList.Add(item, timeExistNum);
                    }
                }
            }
            List<PhotonView> list_1 = new List<PhotonView>(archives);
            list_1.AddRange(otherLayerItems);
            List<PhotonView> remove_list = new List<PhotonView>();
            foreach (PhotonView item in itemList.Keys)
            {
                if (!list_1.Contains(item))
                {
                    remove_list.Add(item);
                }
            }
            for (var i = 0; i < remove_list.Count; ++i)
            {
                PhotonView item = remove_list[i];
                if (item != null)
                {
                    Entity entity = item.GetComponent<Entity>();
                    if (entity != null)
                    {
                        entity.StopFlashing();
                    }
                }
                itemList.Remove(item);
            }
        }
        /// <summary>
        /// Iterates over a copy of the keys because the dictionary is changed inside the loop. An
        /// item whose time runs out is dropped from tracking and starts flashing, unless it carries
        /// a Coin component.
        /// </summary>
        void UpdateItemExistTime()
        {
            List<PhotonView> keys = new List<PhotonView>(itemList.Keys);
            foreach (PhotonView p in keys)
            {
                itemList[p] -= Time.deltaTime;
                if (itemList[p] <= 0)
                {
                    itemList.Remove(p);
                    if (p != null)
                    {
                        if (null == p.gameObject.GetComponent<Solvenex.Coin>())
                        {
                            p.GetComponent<Entity>().Flashing();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only CharacterDead events are handled, and the bool returned by HeroBeKiller is not used
        /// here.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterDead)
            {
                CharacterDeadInfo info = (CharacterDeadInfo)obEvent.obj;
                HeroBeKiller(info);
            }
        }
        public void ClearSelfFromSub()
        {
            CharacterDeadSub.GetInstance().removeObserver(this);
        }                                      //不可以直接判断 自己被杀  获取击杀者的角色类型然后根据情况分析
        /// <summary>
        /// Returns false for missing info, for a dead non-hero, and for a hero carrying an
        /// ArmletOfLife or an unused DemonicPact. It returns true without recording anything when
        /// the hero has no bag. Otherwise it stores the killer and victim transforms for
        /// GameOverAnim.
        /// </summary>
        protected virtual bool HeroBeKiller(CharacterDeadInfo dead_info)
        {
            if (dead_info == null) return false;
            if (dead_info.theDead == null) return false;
            Hero dead_hero = dead_info.theDead.GetComponent<Hero>();
            if (dead_hero == null) return false;
            BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(dead_hero.NetId);
            if (bagSystem == null) return true;
            Item item = bagSystem.GetTreasureByType(Props.TreasureCategory.ArmletOfLife);
            if (item != null) return false;
            item = bagSystem.GetTreasureByType(Props.TreasureCategory.DemonicPact);
            if (item != null && !item.GetComponent<DemonicPact>().IsUsed) return false;
            killerTransform = dead_info.killer;
            theDeadTransform = dead_info.theDead;
            return true;
        }

        //初始物品技能掉落物的生成表
        protected virtual void InitDropSys()
        {
            ddSystem.equipMgr.UnLockALLEquip();
            ddSystem.propsMgr.UnLockAllProps();
        }

        //以下为掉落物
        //补给品
        public Supply getSupplyColneByRandom()
        {
            int tag = UnityEngine.Random.Range(0, 3);
            string name = supply_drop_list[tag];
            return ddSystem.supplyMgr.GetSupplyCloneByName(name);
        }
        //药水
        public Potion GetPotionByRandom()
        {
            int tag = UnityEngine.Random.Range(0, potion_drop_list.Count);
            string name = potion_drop_list[tag];
            return ddSystem.potionMgr.GetAllPotionByName(name);
        }
        //被动道具
        public Props GetPassPropsByConditonRandom(Props.PassiveType type)
        {
            List<string> temp_list = null;
            if (type == Props.PassiveType.Common)
            {
                temp_list = props_common_drop_list;
            }
            else if (type == Props.PassiveType.Elf)
            {
                temp_list = props_elf_drop_list;
            }
            else
            {
                temp_list = props_treasure_drop_list;
            }
            int tag = UnityEngine.Random.Range(0, temp_list.Count);
            string name = temp_list[tag];
            return ddSystem.propsMgr.GetPassPropsByName(type, name);
        }
        //装备
        public Equipment GetEquipmentByConditionRandom()
        {
            return ddSystem.equipMgr.GetEquipmentByConditionRandom(ConditionLevel.PVPLevel);
        }
        public Equipment GetEquipmentByConditionRandom(Equipment.EquipType type)
        {
            return ddSystem.equipMgr.GetEquipmentByConditionRandom(type, ConditionLevel.PVPLevel);
        }
        //主动道具
        public List<Props> GetActivePropsByRandom()
        {
            int tag = UnityEngine.Random.Range(0, act_props_drop_list.Count);
            string name = act_props_drop_list[tag];
            return ddSystem.propsMgr.GetActivePropsByName(name);
        }
        //金币
        public Coin GetCoinCloneByRandom()
        {
            return ddSystem.coinMgr.getCoinCloneByRandomProb();
        }
    }
}
