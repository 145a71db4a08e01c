/*
 * Base behaviour shared by boss AI components. While enabled, each one is registered with
 * LudeoManager so that SetSaveState and RestoreState can save and restore its pause timer. Start
 * pauses Ludeo event reporting, and PaintingEnd resumes it once the boss intro painting finishes.
 * StopAI and ResumeAI only write delay_ai_timer. On death, the kill is reported, added to the
 * manual and saved, except for a few multi-phase boss types and except when the game is already
 * over.
 */
using Photon.Pun;
using UnityEngine;
using DrareRix;
using ND;
using OPS.Obfuscator.Attribute;
using Solvenex;

namespace Solvenex
{
    // 所有boss的基类,定义boss的状态和基本功能
    public class BossAI : MonoBehaviourPun, IStateSaveable
    {
        // 暂停ai的计时器 
        protected float delay_ai_timer = 0f;


        /// <summary>
        /// Percent chance used by GetHelpingHero. Random.Range(0, 100) returns 0 to 99, so 50 gives
        /// a one-in-two roll, 0 never passes and 100 always passes.
        /// </summary>
        public int atk_prayingHero_possible = 50;
        /// <summary>
        /// Cached in Start. GetHelpingHero reads it, so it must not be called before Start has run.
        /// </summary>
        DDSystem system;
        public MonsterStatePun entity_state;
        void OnEnable()
        {
            ND.LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        void OnDisable()
        {
            ND.LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        protected virtual void Start()
        {
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PauseLudeoEvent);
            // MaxEstimatespeed and entity_state are set only when a Monster sits on the same
            // object. The hard cast throws if that Monster's state is not a MonsterStatePun.
            Monster initEntity = GetComponent<Monster>();
            system = GameObject.Find("system").GetComponent<DDSystem>();

            if (initEntity != null)
            {
                initEntity.MaxEstimatespeed = 12;
                entity_state = (MonsterStatePun)initEntity.entity_state;
            }
        }

        public virtual void StartAnim()
        {
            // Looks up the system object itself instead of using the cached field, so this works
            // even if Start has not run yet.
            DDSystem system = GameObject.Find("system").GetComponent<DDSystem>();
            for (int i = 0; i < system.heros.Count; i++)
            {
                system.heros[i].GetComponent<HeroAnim>().idle();
            }
        }

        [DoNotRename]
        public virtual void PaintingEnd()
        {
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.ResumeLudeoEvent);
        }

        public virtual void StopPainting()
        {

        }

        protected virtual void BeAttackedManyTimes()
        {

        }

        // 暂停boss的ai
        public virtual void StopAI(float stopTime = int.MaxValue)
        {
            // The default of int.MaxValue is stored as a float of about 2.1e9 seconds. ResumeAI
            // overwrites the same field.
            delay_ai_timer = stopTime;
        }

        // 恢复boss的ai
        public virtual void ResumeAI(float delay_timer = 0f)
        {
            delay_ai_timer = delay_timer;
        }

        public virtual void BossDie()
        {
            // Runs before the game-over check, so a boss dying after game over still gets this
            // flag cleared.
            GetComponent<Monster>().IsNeedChangeAnimWhenSyncPos = false;
            if (!GameSettingMgr.singleton.isGameOver)
            {
                OnEventBossDieOnLocal();
            }
        }

        protected virtual void OnEventBossDieOnLocal()
        {
            // These types return before anything is recorded, so no kill report, manual entry or
            // save happens here for them.
            if ((this is AI_Boss_DeathLord_II) || this is AI_Boss_EvilEarl || this is AI_Boss_EvilEarl_P2 || this is AI_Boss_EvilHunter || this is AI_Boss_DemonLord)
            {
                return;
            }

            // The order matters: the kill is reported, then the manual entry is added by
            // Manual_Name, and only then is the game data saved, so the new entry is persisted.
            BossKilledSub.GetInstance().BossKilled(GetComponent<Monster>());
            DDSystem system = GameObject.Find("system").GetComponent<DDSystem>();
            MonsterData monsterData = GetComponent<MonsterData>();
            system.manualDataMgr.AddKilledBoss(monsterData.Manual_Name);
            system.gameDataMgr.SaveData();
        }


        protected void StateChange()
        {
            GameObject.Find("UI_Root").GetComponent<UIMgr>().bossUICtrl.StateChange();
        }

        public Transform GetHelpingHero()
        {
            if (UnityEngine.Random.Range(0, 100) < atk_prayingHero_possible)
            {
                // Returns the first hero in heros order that is alive and praying. It returns null
                // when the roll fails or when no such hero exists.
                foreach (Hero hero in system.heros)
                {
                    if (hero.IsAlive)
                    {
                        if (hero.anim.IsPraying())
                        {
                            return hero.transform;
                        }
                    }
                }
            }

            return null;
        }

        public virtual void SetSaveState(TorritroStateObject saveDict)
        {
            // Path and key are written alongside the timer. RestoreState reads back only the
            // timer.
            saveDict.SetAttribute("delay_ai_timer", this.delay_ai_timer);
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(this.gameObject)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }
        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }
        public virtual void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("delay_ai_timer", out this.delay_ai_timer);
        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, false, true);
        }
    }
}
