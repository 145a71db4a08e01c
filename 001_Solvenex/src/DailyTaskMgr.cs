/*
 * Runs the daily challenge: it picks one combination of DailyTaskType values per calendar day,
 * keeps an on/off flag per type, and applies the effects this class implements for the active
 * types. The day's combination index is saved in PlayerPrefs as the short date, a colon and the
 * index, and is resolved lazily through dailyTaskIndex. StartDailyTask, or ProfileInit followed by
 * ProfileStart, marks the challenge started, enables today's types and subscribes to stage-change,
 * stage-loaded and character-attack notifications. onNotify then routes each event to a callback
 * that applies the matching effects. Every effect check goes through CheckDailyTask, which answers
 * false until the challenge has started, and StopDailyTask unsubscribes, clears all flags and
 * destroys the darkness and disaster objects this class created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

namespace Solvenex
{
    public partial class DailyTaskMgr : MonoBehaviour, Observer
    {
        /// <summary>
        /// Assigned in Awake to the latest awakened component; Update and several callbacks check
        /// tasks through Instance rather than this, so both must be the same object.
        /// </summary>
        public static DailyTaskMgr Instance
        {
            get;
            protected set;
        }

        private bool isAgree = false; // 是否同意试炼
        /// <summary>
        /// Master switch: while false, CheckDailyTask answers false for every type and onNotify
        /// ignores all events, whatever task_dic holds.
        /// </summary>
        private bool isStartDailyTask = false;
        #region 挑战本地存储

        /// <summary>
        /// Cache of today's combination index; -1 means not yet resolved, which makes
        /// dailyTaskIndex consult PlayerPrefs on its next read.
        /// </summary>
        private int _dailyTaskIndex = -1;

        /// <summary>
        /// Resolved once: after the first read the cached value is kept for this component's life,
        /// so a day change while it runs picks no new combination. NewDailyTask fills the cache
        /// itself, which is why the negative branch assigns nothing.
        /// </summary>
        private int dailyTaskIndex  // 今日任务编号
        {
            get
            {
                if (_dailyTaskIndex < 0) // 如果为负，需要初始化
                {
                    int day_index = GetTodayDailyTask();   // 获得当天挑战任务
                    if (day_index < 0) // 如果为负，说明玩家第一次打开，或是新的一天
                    {      // 这两种情况下需要生成新任务编号
                        NewDailyTask();
                    }
                    else
                    {              // 否则记录当前编号
                        _dailyTaskIndex = day_index;
                    }
                }

                return _dailyTaskIndex;
            }
        }

        // 获得当天挑战任务编号
        private int GetTodayDailyTask()
        {
            // A missing key comes back as an empty string, which is treated as no saved index.
            String str = PlayerPrefs.GetString("DailyTaskIndex");
            if (string.IsNullOrEmpty(str))  // 如果字符串为空说明第一次打开挑战界面
            {
                return -1;
            }

            string[] str_arr = str.Split(':');
            // ToShortDateString follows the current culture, so a match needs the saved text to
            // have been formatted the same way. Example: an index 7 saved earlier today returns 7;
            // an index saved on an earlier day returns -1.
            String pre_date = System.DateTime.Now.ToShortDateString().ToString();
            if (str_arr[0] == pre_date)     // 如果记录日期与当前日期相同，返回记录编号
            {
                return int.Parse(str_arr[1], System.Globalization.CultureInfo.InvariantCulture);
            }

            return -1; // 否则返回-1,说明是新的一天
        }

        // 设置当天挑战任务编号
        private void SetTodayDailyTask(int index_param)
        {
            // Stamps the index with today's date so GetTodayDailyTask can tell a same-day value
            // from a stale one.
            String str = System.DateTime.Now.ToShortDateString().ToString() + ":" + index_param;
            PlayerPrefs.SetString("DailyTaskIndex", str);
        }

        /// <summary>
        /// Public, so calling it mid-day replaces today's saved combination with a new random one.
        /// </summary>
        public void NewDailyTask() // 设置新的编号并存储
        {
            // The integer Random.Range excludes its upper bound, so the pick is a valid index into
            // a non-empty list; InitLocalTaskList must already have run, as Awake ensures.
            int index = UnityEngine.Random.Range(0, _localTaskList.Count);
            _dailyTaskIndex = index;
            SetTodayDailyTask(index);
        }

        /// <summary>
        /// Each inner list is one day's combination of DailyTaskType values stored as ints; its
        /// position is the number saved in PlayerPrefs, so reordering, inserting or removing
        /// entries changes or invalidates the combination a same-day saved index selects.
        /// </summary>
        private List<System.Collections.Generic.List<int>> _localTaskList;

        public List<int> GetLocalTaskList() // 获得当前挑战任务的所有挑战
        {
            // Reading dailyTaskIndex may pick and save a new index. The returned list is the
            // stored one, not a copy, so a caller that changes it changes that combination for the
            // rest of the session.
            return _localTaskList[this.dailyTaskIndex];
        }

        #endregion

        public bool IsAgree
        {
            get
            {
                return isAgree;
            }
        }

        public bool IsDailyTask
        {
            get
            {
                return isStartDailyTask;
            }
        }

        /// <summary>
        /// Names of weapons WeaponMaster has already handed out; each pick passes this list to the
        /// equipment manager and then appends the chosen name.
        /// </summary>
        List<string> _dropWeaponList = new List<string>();

        /// <summary>
        /// Sets the singleton, then builds the all-false task table and the combination list; both
        /// must exist before dailyTaskIndex, CheckDailyTask or SetDailyTask are used.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Init();
            InitLocalTaskList();
        }

        /// <summary>
        /// Single-type entries are valid combinations, and a type may appear in many entries; types
        /// with no setup or callback in this class, such as KindMerchant, only matter to code that
        /// asks CheckDailyTask about them.
        /// </summary>
        void InitLocalTaskList()
        {
            _localTaskList = new List<List<int>>();
            
            _localTaskList.Add(new List<int> { (int)DailyTaskType.KindMerchant, (int)DailyTaskType.PriceFluctuation });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.KindMerchant, (int)DailyTaskType.ChestKill });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.KindMerchant, (int)DailyTaskType.Thunderstorm });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.KindMerchant, (int)DailyTaskType.Rockfalll });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.KindMerchant, (int)DailyTaskType.Foison });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.LifeCurse });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.DarknessFalling });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.KnivesParty });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.IncurableDisease });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.MPSurplus });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.Thunderstorm });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.FamilyTreasure });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.Predator });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.LifeCurse, (int)DailyTaskType.DarknessFalling });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.LifeCurse, (int)DailyTaskType.Foison });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.LifeCurse, (int)DailyTaskType.Predator });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.LifeCurse, (int)DailyTaskType.FamilyTreasure, (int)DailyTaskType.Predator });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.LifeCurse, (int)DailyTaskType.FamilyEquipment, (int)DailyTaskType.Vegetarian });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.LifeCurse, (int)DailyTaskType.KindMerchant, (int)DailyTaskType.Foison });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.LifeCurse, (int)DailyTaskType.DoubleAttack });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.BloodthirstyCurse, (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.LifeCurse });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.BloodthirstyCurse, (int)DailyTaskType.BecomeWolf });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.BloodthirstyCurse, (int)DailyTaskType.FamilyEquipment });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.BloodthirstyCurse, (int)DailyTaskType.Predator });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.DarknessFalling, (int)DailyTaskType.BecomeWolf });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DarknessFalling, (int)DailyTaskType.IncurableDisease, (int)DailyTaskType.Vegetarian });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DarknessFalling, (int)DailyTaskType.Rockfalll, (int)DailyTaskType.ChestKill });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DarknessFalling, (int)DailyTaskType.Thunderstorm });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DarknessFalling, (int)DailyTaskType.ChestKill });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.BlessOrCurse });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.BlessOrCurse, (int)DailyTaskType.Foison });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.BlessOrCurse, (int)DailyTaskType.DoubleAttack });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.KnivesParty, (int)DailyTaskType.MPSurplus });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.KnivesParty, (int)DailyTaskType.FamilyEquipment });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.KnivesParty, (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.LifeCurse });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.FamilyEquipment, (int)DailyTaskType.FamilyTreasure });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.MPSurplus, (int)DailyTaskType.BlessOrCurse });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.Thunderstorm, (int)DailyTaskType.Rockfalll, (int)DailyTaskType.BlessOrCurse });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.BloodthirstyCurse });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.IncurableDisease });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.DinosaurMaster });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DinosaurMaster, (int)DailyTaskType.Predator });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.DinosaurMaster, (int)DailyTaskType.KindMerchant });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.WeaponMaster });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.WeaponMaster, (int)DailyTaskType.DoubleAttack });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.WeaponMaster, (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.MPSurplus });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.SlipperyParty, (int)DailyTaskType.DoubleAttack });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.SlipperyParty, (int)DailyTaskType.KnivesParty });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.SlipperyParty, (int)DailyTaskType.SuperBomber });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.Sacrifice, (int)DailyTaskType.LifeCurse });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.Sacrifice, (int)DailyTaskType.Foison });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.SuperBomber });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.SuperBomber, (int)DailyTaskType.PriceFluctuation });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.Sacrifice, (int)DailyTaskType.ChestKill });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.IamVampair, (int)DailyTaskType.FamilyEquipment });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.IamVampair, (int)DailyTaskType.DoubleAttack });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.IamVampair, (int)DailyTaskType.DoubleAttack, (int)DailyTaskType.FamilyTreasure });

            _localTaskList.Add(new List<int> { (int)DailyTaskType.ElfsKing });
            _localTaskList.Add(new List<int> { (int)DailyTaskType.ElfsKing, (int)DailyTaskType.SlipperyParty });
        }

        /// <summary>
        /// Seconds left until the next SuperBomber top-up; it counts down only while that task is
        /// active and restarts at 15 after each top-up.
        /// </summary>
        private float bomberTimer = 15;

        /// <summary>
        /// How many bombs the current top-up gives; recomputed on every SuperBomberSuplyBombs call,
        /// so the initial value is only a default.
        /// </summary>
        private int giveActivedPropsNum = 9;

        /// <summary>
        /// Example: at a steady 60 frames per second the timer reaches zero after about 900 frames;
        /// any overshoot below zero is dropped because the timer is reset to 15 rather than
        /// increased by 15.
        /// </summary>
        void Update()
        {
            if (Instance.CheckDailyTask(DailyTaskType.SuperBomber))
            {
                bomberTimer -= Time.deltaTime;
                if (bomberTimer <= 0)
                {
                    SuperBomberSuplyBombs();
                    bomberTimer = 15;
                }
            }
        }

        private DDSystem ddSystem;
        /// <summary>
        /// One entry per DailyTaskType value, rebuilt all false by each Init; true means that type
        /// is switched on for the current run.
        /// </summary>
        private Dictionary<DailyTaskType, bool> task_dic;
        private GameStage gameStage;
        private Gate gate;
        /// <summary>
        /// Types that ProfileInit switches off right after enabling them and that ProfileResetHero
        /// switches back on; null until ProfileInit runs.
        /// </summary>
        private List<DailyTaskType> _profileTempDisableList;
        public List<DailyTaskInfo> dailyTaskInfoList;

        void Init()
        {
            // Requires a scene object named "system" carrying a DDSystem; the stage object is
            // optional and gameStage stays null without it.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            if (GameObject.Find("stage") != null)
            {
                gameStage = GameObject.Find("stage").GetComponent<GameStage>();
            }
            
            // A fresh dictionary discards every earlier flag, which is why StartDailyTask, by
            // calling Init, begins with all types off.
            task_dic = new Dictionary<DailyTaskType, bool>();
            foreach (DailyTaskType task in Enum.GetValues(typeof(DailyTaskType)))
            {
                task_dic.Add(task, false);
            }
        }

        

        #region Public Methods
        /// <summary>
        /// 检测挑战
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool CheckDailyTask(DailyTaskType type)
        {
            // Flags set before the challenge starts are ignored here. A type missing from task_dic
            // can only be a cast integer outside the enum, since Init adds every defined value;
            // that case logs an error and returns false.
            if (!isStartDailyTask)
            {
                return false;
            }
            bool is_open = false;
            if (task_dic.TryGetValue(type, out is_open))
            {
                return is_open;
            }

            Debug.LogError("type: " + type + " is not exist");
            return is_open;
        }

        public void SetDailyTask(DailyTaskType type, bool isOpen)
        {
            // Unknown types are logged and never added, so the table keeps exactly the enum's
            // values.
            if (task_dic.ContainsKey(type))
            {
                task_dic[type] = isOpen;
            }
            else
            {
                Debug.LogError("type: " + type + " is not exist");
            }
        }
        public void AgreeDailyTask()
        {
            // Toggles rather than sets, so two calls leave the agreement where it started;
            // ProfileInit and StopDailyTask assign it directly instead.
            isAgree = !isAgree;
            
        }
        public void StopDailyTask()
        {
            // Unsubscribing first stops notifications from reaching the callbacks while the flags
            // are being cleared.
            ClearSelfFromSub();
            isAgree = false;
            isStartDailyTask = false;
            // Iterates a copy of the keys, because writing through the indexer while enumerating
            // the live key collection can invalidate that enumeration.
            foreach (var task in new List<DailyTaskType>(this.task_dic.Keys))
            {
                this.task_dic[task] = false;
            }
            isEquip = false;
            if (disaster_obj != null)
            {
                // Destroy takes effect only at the end of the frame, so the fields are also nulled
                // explicitly, letting DarknessFall and OpenDisaster create fresh objects on the
                // next run.
                Destroy(disaster_obj);
            }
            if (darknessObj != null)
            {
                Destroy(darknessObj);
            }
            disaster_obj = null;
            darknessObj = null;

            PedestalForDailyTask.ClearDropData();
        }

        #endregion // Public Methods

        #region Daily Task Methods
        public void ProfileInit()
        {
            // Unlike StartDailyTask, this does not call Init, so flags already set in task_dic
            // stay on alongside today's types.
            this.isStartDailyTask = true;

            List<int> todaysTask = this.GetLocalTaskList();
            this._profileTempDisableList = new List<DailyTaskType>();
            foreach (var task in todaysTask)
            {
                DailyTaskType real = (DailyTaskType)task;
                this.task_dic[real] = true;
                // With all buff to be opened, the profile still cannot be carried out.
                switch (real)
                {
                    case DailyTaskType.DinosaurMaster:
                    case DailyTaskType.WeaponMaster:
                    case DailyTaskType.IamVampair:
                    case DailyTaskType.ElfsKing:
                        this._profileTempDisableList.Add(real);
                        break;
                    default:
                        break;
                }
            }
            // Profile runs count as agreed without going through AgreeDailyTask's toggle.
            this.isAgree = true;
            // Disabling happens after the first loop so every type of the combination is first
            // marked true; DinosaurMaster, WeaponMaster, IamVampair and ElfsKing end up off until
            // ProfileResetHero.
            foreach (var task in this._profileTempDisableList)
            {
                this.SetDailyTask(task, false);
            }
        }

        public void ProfileResetHero()
        {
            // Needs ProfileInit first; before that the list is null and this loop throws. A second
            // call just re-enables the same types.
            foreach (var task in this._profileTempDisableList)
            {
                this.SetDailyTask(task, true);
            }
        }

        public void ProfileStart()
        {
            // Subscribing here rather than in ProfileInit means events reach onNotify only once
            // the profile run begins.
            EffectiveStageChangeSub.GetInstance().addObserver(this);
            EffectiveStageLoadedSub.GetInstance().addObserver(this);
            CharacterAttackSub.GetInstance().addObserver(this);

            // The tips prefab path ends with the current language value's name, so a prefab must
            // exist under that path for every language in use.
            GameObject DailyTaskTips = GameObject.Instantiate(
                Resources.Load(
                    "UI/Challenge/ChallengeTips_"
                    + GameSettingMgr.singleton.language.ToString()
                ) as GameObject
            );
            // SetParent keeps the world position by default, which is why scale and local position
            // are reset right after parenting to the canvas.
            DailyTaskTips.transform.SetParent(
                UIMgr.Instance.gameUICanvas
            );
            DailyTaskTips.transform.localScale = Vector3.one;
            DailyTaskTips.transform.localPosition = Vector3.zero;

            // LifeCurse is switched off around this first StageChangeCallback so the initial pass
            // neither adds nor removes hero lives, and it is switched back on afterwards only if
            // it was on.
            bool isLifeCurse = this.CheckDailyTask(DailyTaskType.LifeCurse);
            if (isLifeCurse)
            {
                SetDailyTask(DailyTaskType.LifeCurse, false);
            }
            this.StageChangeCallback();
            if (this.CheckDailyTask(DailyTaskType.FamilyEquipment))
            {
                // Restores the equipment type that FamilyEquipment saved into challengeData,
                // converting the stored value to an int and then to the enum.
                this.equip_type = (Equipment.EquipType)Convert.ToInt32(
                    this.ddSystem.profileMgr.profileHolder.challengeData["equip_type"]
                );
            }
            if (isLifeCurse)
            {
                SetDailyTask(DailyTaskType.LifeCurse, true);
            }
        }
        public void StartDailyTask()
        {
            // Init resets every flag to false and re-finds the system, so only today's combination
            // is on after the loop below; unlike ProfileInit, isAgree is left unchanged.
            Init();
            EffectiveStageChangeSub.GetInstance().addObserver(this);
            EffectiveStageLoadedSub.GetInstance().addObserver(this);
            CharacterAttackSub.GetInstance().addObserver(this);

            // The one-off setup below runs once per start; types with no case here act only
            // through the event callbacks or through CheckDailyTask calls made elsewhere.
            List<int> todaysTask = this.GetLocalTaskList();
            isStartDailyTask = true;
            foreach (var task in todaysTask)
            {
                DailyTaskType real = (DailyTaskType)task;
                task_dic[real] = true;
                switch (real)
                {
                    // PickUpRectfyProper is called on every non-null hero, not only owned ones;
                    // ElfsKing does the same after placing its pedestals.
                    case DailyTaskType.BloodthirstyCurse: 
                        foreach (Hero hero in ddSystem.heros)
                        {
                            if (hero != null)
                            {
                                hero.PickUpRectfyProper();
                            }
                        }
                        break;
                    case DailyTaskType.KnivesParty:
                        KinvesPartyFunc();
                        break;
                    case DailyTaskType.FamilyEquipment:
                        FamilyEquipment();
                        break;
                    case DailyTaskType.FamilyTreasure:
                        FamilyTreasure();
                        break;
                    case DailyTaskType.DinosaurMaster:
                        DinosaurMaster();
                        break;
                    // SlipperyParty is applied here and again on every stage change that
                    // StageChangeCallback handles.
                    case DailyTaskType.SlipperyParty:
                        SlipperyParty();
                        break;
                    case DailyTaskType.SuperBomber:
                        SuperBomber();
                        break;
                    case DailyTaskType.ElfsKing:
                        ElfsKing();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Every event is ignored until a start method sets isStartDailyTask; CharacterAttack
        /// events must carry an AttackInfo in obj or the cast throws.
        /// </summary>
        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                case ObEventType.EffectiveStageChange:
                    {
                        if (isStartDailyTask)
                        {
                            StageChangeCallback();
                        }
                        break;
                    }
                case ObEventType.EffectiveStageLoaded:
                    {
                        if (isStartDailyTask)
                        {
                            EffectiveStageLoadedCallback();
                        }
                        break;
                    }
                case ObEventType.CharacterAttack:
                    {
                        if (isStartDailyTask)
                        {
                            AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                            CharacterAttackCallback(attackInfo);
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /** 将自己从通告名单中剔除 */
        public void ClearSelfFromSub()
        {
            // Removes all three subscriptions made by StartDailyTask and ProfileStart; OnDestroy
            // calls this too, so a destroyed manager receives no further notifications.
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
            EffectiveStageLoadedSub.GetInstance().removeObserver(this);
            CharacterAttackSub.GetInstance().removeObserver(this);
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        void StageChangeCallback()
        {
            // The way currently used to leave the stage decides everything below through its
            // target scene name and its room and next-layer flags.
            StageWay way = ddSystem.stageCtrl.ActiveStageWay;
            string to_name = way.to_scene_name;

            Debug.LogError("DailyTask StageChangeCallback to_name : " + to_name);
            // No target, or a target whose name contains "Stage", ends the callback before any
            // effect, so every effect below runs only for other destinations.
            if (String.IsNullOrEmpty(to_name))
            {
                return;
            }

            if (to_name.Contains("Stage"))
            {
                return;
            }

            // Applies to every hero in the list, owned or not: a non-room way that stays on the
            // layer calls DecreaseLife, a non-room way to the next layer calls IncreaseLife, and
            // room ways change nothing.
            if (Instance.CheckDailyTask(DailyTaskType.LifeCurse))
            {
                foreach (var hero in ddSystem.heros)
                {
                    if (way.isRoomWay == false && way.isToNextLayer == false)
                    {
                        hero.DecreaseLife();
                    }
                    else if (way.isRoomWay == false && way.isToNextLayer)
                    {
                        hero.IncreaseLife();
                    }
                }
            }

            // The remaining checks run in this fixed order on each qualifying stage change, so
            // effects such as the potion and the werewolf roll are reapplied on every change.
            if (CheckDailyTask(DailyTaskType.DarknessFalling))
            {
                DarknessFall();
            }

            if (CheckDailyTask(DailyTaskType.BlessOrCurse))
            {
                BlessCurse();
            }

            if (CheckDailyTask(DailyTaskType.BecomeWolf))
            {
                BecomeWolf();
            }

            if (CheckDailyTask(DailyTaskType.IncurableDisease))
            {
                IncurableDisease();
            }

            if (CheckDailyTask(DailyTaskType.MPSurplus))
            {
                MPSurplus();
            }

            // Thunderstorm and Rockfalll share one disaster object, so having both on still opens
            // or resets it only once per change.
            if (CheckDailyTask(DailyTaskType.Thunderstorm) ||
                Instance.CheckDailyTask(DailyTaskType.Rockfalll))
            {
                OpenDisaster();
            }

            if (CheckDailyTask(DailyTaskType.SlipperyParty))
            {
                SlipperyParty();
            }

        }

        void EffectiveStageLoadedCallback()
        {
            // Driven by the stage-loaded event, so one weapon is handed out per such event while
            // WeaponMaster is on.
            if (Instance.CheckDailyTask(DailyTaskType.WeaponMaster))
            {
                WeaponMaster();
            }
        }

        void CharacterAttackCallback(AttackInfo attackInfo)
        {
            // The heal is based on the attack's real_damage but always goes to the local player
            // from GetLocalPlayer.
            if (Instance.CheckDailyTask(DailyTaskType.IamVampair))
            {
                IamVampair(attackInfo.real_damage);
            }
        }


        GameObject darknessObj;
        void DarknessFall()
        {
            // Created once and reused across stage changes; StopDailyTask destroys it and clears
            // the field so the next run creates a new one.
            if (darknessObj == null)
            {
                GameObject go = (GameObject)Resources.Load("DailyTask/Darkness_Falling");
                darknessObj = Instantiate(go);
                darknessObj.transform.name = "Darkness_Falling";
                darknessObj.transform.localScale = Vector3.one;
                darknessObj.transform.localPosition = new Vector3(-10000, 10000, 0);
            }
        }

        List<Potion.PotionType> potion_list;
        Potion cur_potion;
        void BlessCurse()
        {
            // Ends the potion remembered from the previous change before rolling a new one, so
            // that potion does not keep running alongside the new one.
            if (cur_potion != null)
            {
                cur_potion.StopPotionEffect();
                cur_potion = null;
            }
            // The pool is built on first use and then kept; the inline notes mark which potions
            // count as harmful.
            if (potion_list == null || potion_list.Count <= 0)
            {
                potion_list = new System.Collections.Generic.List<Potion.PotionType>();
                
                potion_list.Add(Potion.PotionType.Adrenaline); // bad
                potion_list.Add(Potion.PotionType.Berserker_Potion); // bad
                potion_list.Add(Potion.PotionType.Blind_Potion); // bad ~
                potion_list.Add(Potion.PotionType.Cathartics); // bad
                potion_list.Add(Potion.PotionType.Dull_Potion); // bad
                potion_list.Add(Potion.PotionType.Dwarf_Potion); // bad
                potion_list.Add(Potion.PotionType.Electrolytic);
                potion_list.Add(Potion.PotionType.Fart_Machine);
                potion_list.Add(Potion.PotionType.Ferity_Potion);
                potion_list.Add(Potion.PotionType.Giant_Potion);
                potion_list.Add(Potion.PotionType.Potion_of_Ice_Magic); // may be bad, goodbye
                potion_list.Add(Potion.PotionType.Ignition_Potion); // may be bad, goodbye
                potion_list.Add(Potion.PotionType.Potion_Of_Disorientation); // bad
                potion_list.Add(Potion.PotionType.Potion_of_Invulnerability); // may be good, no delay
                potion_list.Add(Potion.PotionType.Potion_of_Magic_Power); // may be good
                potion_list.Add(Potion.PotionType.Shield_Potion); // may be good
                potion_list.Add(Potion.PotionType.Rum); // bad  no pickup/ throw/ pickupdrop = only one
            }

            // One roll per change: every owned hero gets the same potion type, and if several
            // heroes are owned only the last returned potion is remembered for stopping next time.
            int index = UnityEngine.Random.Range(0, potion_list.Count);
            foreach (var hero in ddSystem.heros)
            {
                if (hero.IsOwner)
                {
                    cur_potion = hero.UsePotionDaily(potion_list[index]);
                }
            }
        }

        void BecomeWolf()
        {
            foreach (var hero in ddSystem.heros)
            {
                if (hero.IsOwner)
                {
                    // Random.Range(0, 2) returns 0 or 1, so each owned hero turns into a werewolf
                    // on about half of the stage changes.
                    int index = UnityEngine.Random.Range(0, 2);
                    if (index > 0)
                    {
                        hero.becomeWerewolf();
                    }
                }
            }
        }

        void KinvesPartyFunc()
        {
            // Spawned as a master-owned networked object at (50, 50, 0), then reparented into the
            // stage's other layer and dropped 1.5 units right of the spawn marker; that layer must
            // contain a child named "DailyTaskItemBornPositon" or the lookup returns null and this
            // throws.
            GameObject pedestalObj = PunGameLobbyCtrl.InstantiateMasterObject("item_pedestal_for_dailytask",
                new Vector3(50, 50, 0), Quaternion.identity, 0, null);
            PedestalForDailyTask pedestal = pedestalObj.GetComponent<PedestalForDailyTask>();
            pedestalObj.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;

            pedestal.BornKnife();
            Transform point = ddSystem.stageCtrl.cur_stage.other_layer.Find("DailyTaskItemBornPositon");
            pedestal.FallToGround(point.localPosition + new Vector3(1.5f, 0, 0));
        }

        /// <summary>
        /// NonSerialized keeps these public fields out of Unity's saved component data, so each
        /// session starts them from their code defaults.
        /// </summary>
        [System.NonSerialized]
        public Equipment.EquipType equip_type;
        [System.NonSerialized]
        public bool isEquip = false;
        
        void FamilyEquipment()
        {
            Transform point = ddSystem.stageCtrl.cur_stage.other_layer.Find("DailyTaskItemBornPositon");
            GameObject pedestalObj = PunGameLobbyCtrl.InstantiateMasterObject("item_pedestal_for_dailytask",
                new Vector3(50, 50, 0), Quaternion.identity, 0, null);
            PedestalForDailyTask pedestal = pedestalObj.GetComponent<PedestalForDailyTask>();
            pedestalObj.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;

            // Even odds: a roll of 1 picks WEAPON, a roll of 0 picks ARMOR.
            if (UnityEngine.Random.Range(0, 2) > 0)
            {
                this.equip_type = Equipment.EquipType.WEAPON;
            }
            else
            {
                this.equip_type = Equipment.EquipType.ARMOR;
            }
            // Saved into the profile's challengeData so ProfileStart can restore the same type
            // when FamilyEquipment is on.
            this.ddSystem.profileMgr.profileHolder.challengeData["equip_type"] = (int)this.equip_type;
            pedestal.BornEquipment(this.equip_type);
            isEquip = false;
            pedestal.FallToGround(point.localPosition);
        }

        void FamilyTreasure()
        {
            Transform point = ddSystem.stageCtrl.cur_stage.other_layer.Find("DailyTaskItemBornPositon");
            Debug.LogWarning("FamilyTreasure");
            // Three passive-item pedestals land 2, 4 and 6 units right of the spawn marker, from
            // the offset 2 * (i + 1).
            for (int i = 0; i < 3; i++)
            {
                GameObject pedestalObj = PunGameLobbyCtrl.InstantiateMasterObject("item_pedestal_for_dailytask",
                    new Vector3(50, 50, 0), Quaternion.identity, 0, null);
                PedestalForDailyTask pedestal = pedestalObj.GetComponent<PedestalForDailyTask>();
                pedestalObj.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;

                pedestal.BornPassive();

                Hero hero = ddSystem.heros[0];
                pedestal.FallToGround(point.localPosition + new Vector3(2 * (i + 1), 0, 0));
            }    
        }

        void IncurableDisease()
        {
            foreach (var hero in ddSystem.heros)
            {
                // Only owned heroes are affected, and the call repeats on every qualifying stage
                // change; MPSurplus below works the same way.
                if (hero.IsOwner)
                {
                    hero.IncurableDisease();
                }
            }
        }

        void MPSurplus()
        {
            foreach (var hero in ddSystem.heros)
            {
                if (hero.IsOwner)
                {
                    hero.MPSurplus();
                }
            }
        }

        private int gain_hp_percent = 10;
        void IamVampair(int damage)
        {
            Debug.LogWarning("Vampair");
            Hero hero = ddSystem.GetLocalPlayer();
            // Integer arithmetic: 10% of the damage rounded down, plus one. Example: 25 damage
            // gives 250 / 100 = 2, plus 1 = 3 HP; 9 damage gives 0 + 1 = 1, so any non-negative
            // hit heals at least one point.
            int gain_hp = damage * gain_hp_percent / 100 + 1;
            hero.propertiesInspector.CurrentHp += gain_hp;
            hero.DamageValueShow(gain_hp, false, Debuff.DebuffType.None);
            GameObject getHpEffect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
            Transform trans = hero.NoumenonTransform;
            getHpEffect.transform.parent = trans;
            getHpEffect.transform.localPosition = new Vector3(-trans.transform.localPosition.x, -hero.BodyHeight);
        }

        GameObject disaster_obj;
        /// <summary>
        /// Reassigned for every bomb in SuperBomberSuplyBombs; only its first element is ever used.
        /// </summary>
        private List<Props> drop_props_list;
        void OpenDisaster()
        {
            // The disaster object is created once as a master-owned networked object; later stage
            // changes reset its prefab instead of creating another one.
            if (disaster_obj == null)
            {
                disaster_obj = PunGameLobbyCtrl.InstantiateMasterObject("DisasterDaily",
                    Vector3.zero, Quaternion.identity, 0, null);
            }
            else
            {
                disaster_obj.GetComponent<DisasterDailyCtrl>().ResetDisasterPrefab();
            }
        }

        void DinosaurMaster()
        {
            Transform point = ddSystem.stageCtrl.cur_stage.other_layer.Find("DailyTaskItemBornPositon");
            Debug.LogWarning("DinosaurMaster");
            // Five big-egg pedestals land 1.5, 3, 4.5, 6 and 7.5 units right of the spawn marker.
            for (int i = 0; i < 5; i++)
            {
                GameObject pedestalObj = PunGameLobbyCtrl.InstantiateMasterObject("item_pedestal_for_dailytask",
                    new Vector3(50, 50, 0), Quaternion.identity, 0, null);
                PedestalForDailyTask pedestal = pedestalObj.GetComponent<PedestalForDailyTask>();
                pedestalObj.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
                pedestal.BornBigEgg();
                pedestal.FallToGround(point.localPosition + new Vector3(1.5f * (i + 1), 0, 0));
            }
        }

        void WeaponMaster()
        {
            StartCoroutine(WeaponMaster_Process());
        }

        IEnumerator WeaponMaster_Process()
        {
            // Two end-of-frame waits pass before the local player is looked up, and four more
            // before the bag is read and the weapon is swapped in.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            Hero hero = ddSystem.GetLocalPlayer();
            if (hero != null)
            {
                // The random pick receives the names already handed out, and the new name is
                // appended right after, so every later pick sees all earlier ones.
                Equipment weapon = ddSystem.equipMgr.GetEquipmentByConditionRandom(
                    Equipment.EquipType.WEAPON, _dropWeaponList, ConditionLevel.CurStageLevel
                );
                _dropWeaponList.Add(weapon.itemName);
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                BagSystem bs = ddSystem.bagMgr.GetBagSystem(hero.NetId);

                weapon.Owner = hero;
                weapon.isPickup = true;
                Equipment oldWeapon = hero.ChangeWeapon(weapon);
                weapon.transform.parent = bs.transform;
                // After reparenting, the weapon is the bag's last child, so its x becomes the
                // bag's child count minus one.
                weapon.transform.localPosition =
                    new Vector3(weapon.transform.GetSiblingIndex(), 0, 0);
                // The weapon replaced by ChangeWeapon is destroyed rather than dropped.
                if (oldWeapon != null)
                {
                    Destroy(oldWeapon.gameObject);
                }
            }
        }

        void SlipperyParty()
        {
            ddSystem.GetLocalPlayer().GetDebuff(Debuff.DebuffType.Slippery, 0, Int32.MaxValue, 1);
        }

        void SuperBomber()
        {
            // The hand is emptied only at start; later top-ups come from Update every 15 seconds.
            ddSystem.GetLocalPlayer().EmptyHand();
            SuperBomberSuplyBombs();
         }

        void SuperBomberSuplyBombs()
        {
            Hero hero = ddSystem.GetLocalPlayer();
            BagSystem bs = ddSystem.bagMgr.GetBagSystem(hero.NetId);
            string bombName = ddSystem.propsMgr.GetBombName();

            // Tops the bomb stack up to nine. Example: 4 in the stack gives 9 - 4 = 5 bombs; 8
            // gives 1; 9 or more returns early; no bombs in the bag gives 9.
            if (bs.isHasItemInBagByName(bombName)  && bs.item_stack.ContainsKey(bombName))
            {
                if ((int)bs.item_stack[bombName] > 8)
                {
                    Debug.LogWarning("SuperBomber BombEnough:");
                    return;
                }
                else
                {

                    giveActivedPropsNum = 9 - (int)bs.item_stack[bombName];
                    Debug.LogWarning("SuperBomber SuplyBomb:" + giveActivedPropsNum);
                }
            }
            else
            {
                giveActivedPropsNum = 9;
            }
            for (int i = 0; i < giveActivedPropsNum; i++)
            {
                // The active bomb list is fetched again on every pass and its first element used;
                // an empty result throws here.
                drop_props_list = ddSystem.propsMgr.GetActivedPropsByType(Props.ActiveCategory.Bomb);
                Props bombs = drop_props_list[0];
                // Each bomb is handed over by its own coroutine, so they all wait for readiness
                // independently.
                StartCoroutine(DelaySuplyBomb(hero, bombs));
            }
        }

        IEnumerator DelaySuplyBomb(Hero hero, Props bombs)
        {
            // A do-while, so it always waits at least 0.5 seconds, then keeps polling every 0.5
            // seconds until the prop exists and reports ready, and only then gives it to the hero
            // without a pickup.
            do
            {
                yield return new WaitForSeconds(0.5f);
            } while (bombs == null || !bombs.IsReadyForEachClients_AlwaysTrueOnOthers);
            Debug.LogWarning("SuperBomber Suplied");
            bombs.GetWithoutPick(hero.NetId);
        }

        void ElfsKing()
        {
            Transform point = ddSystem.stageCtrl.cur_stage.other_layer.Find("DailyTaskItemBornPositon");
            Debug.LogWarning("ElfsKing");
            // Six elf pedestals in two rows of three: x offsets 1.5, 3 and 4.5 from the spawn
            // marker, with the second row 2 units lower.
            BornPedestal(Props.ElfCategory.Flame_Elf, point.localPosition + new Vector3(1.5f, 0));
            BornPedestal(Props.ElfCategory.Snow_Elf, point.localPosition + new Vector3(3f, 0));
            BornPedestal(Props.ElfCategory.Cure_Elf, point.localPosition + new Vector3(4.5f, 0));
            BornPedestal(Props.ElfCategory.Thunder_Elf, point.localPosition + new Vector3(1.5f, -2));
            BornPedestal(Props.ElfCategory.Evil_Elf, point.localPosition + new Vector3(3f, -2));
            BornPedestal(Props.ElfCategory.Toxic_Elf, point.localPosition + new Vector3(4.5f, -2));
            foreach (Hero hero in ddSystem.heros)
            {
                if (hero != null)
                {
                    hero.PickUpRectfyProper();
                }
            }
        }

        /// <summary>
        /// Shared spawn pattern for one elf pedestal: a master-owned networked spawn at (50, 50,
        /// 0), a reparent into the stage's other layer, filling it with the given elf, then a drop
        /// at bornPos.
        /// </summary>
        void BornPedestal(Props.ElfCategory elfCategory, Vector3 bornPos)
        {
            GameObject pedestalObj = PunGameLobbyCtrl.InstantiateMasterObject("item_pedestal_for_dailytask",
                new Vector3(50, 50, 0), Quaternion.identity, 0, null);
            PedestalForDailyTask pedestal = pedestalObj.GetComponent<PedestalForDailyTask>();
            pedestalObj.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
            pedestal.BornElf(elfCategory);
            pedestal.FallToGround(bornPos);
        }
        #endregion
    }
}
