/*
 * Runs a two-handed boss fight over the network, with a body animator and separate left-hand and
 * right-hand animators. Update gates each frame on the network view, the begin flag, the birth
 * animation and death. Only the master client then runs the attack scheduler: it picks a random
 * living hero, counts down six per-attack cooldowns while all three animators are idle, and picks
 * attacks by the target's height band and horizontal distance. Animation events spawn bullets and
 * explosions, and explosion events go through RPCs so every client spawns them. SetSaveState and
 * RestoreState carry timers, flags and animator positions across a reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using DrareRix;
using OPS.Obfuscator.Attribute;
using Newtonsoft.Json;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// Overrides Start, BossDie, OnEventBossDieOnLocal, SetSaveState and RestoreState from BossAI,
    /// and calls each base version before its own work.
    /// </summary>
    public class AI_Boss_DemonLord_Final : BossAI
    {
        /// <summary>
        /// Start reads an Animator from this object and a DamageInfo at the child path
        /// "noumenon/damageObject". The left hand performs the top charge and top smash.
        /// </summary>
        public GameObject lHand_obj;
        /// <summary>
        /// Same requirements as the left hand. The right hand performs the bottom charge and bottom
        /// smash.
        /// </summary>
        public GameObject rHand_obj;
        private MonsterAnim monsterAnim;
        private Monster monster;
        /// <summary>
        /// Height thresholds for choosing attacks. A target above this point gets top attacks, a
        /// target between it and boss_atk_bottom_p gets middle attacks, and a lower target gets
        /// bottom attacks. The scheme only works if this point lies above the bottom one.
        /// </summary>
        public Transform boss_atk_top_p;
        public Transform boss_atk_bottom_p;
        /// <summary>
        /// BornBullet instantiates this prefab and expects Entity and Anim_MagicCrystal_Bullet
        /// components on it, plus a DamageInfo at "noumenon/damageObject".
        /// </summary>
        public GameObject bullet_prefab;
        /// <summary>
        /// BossDie calls dontCastDamage on it, so the arena's fire stops hurting once the boss
        /// dies.
        /// </summary>
        public Boss_DemonLord_Environment fire_environment;

        private enum BossState
        {
            Idle,
            Atk
        }

        private DDSystem ddSystem;
        /// <summary>
        /// Copied into each bullet's born_height. It is also saved and restored on reconnect.
        /// </summary>
        private float bullet_start_height = 3;
        private Animator lHand_animator;
        private Animator rHand_animator;
        private DamageInfo lHand_damage_info;
        private DamageInfo rHand_damage_info;
        private DamageInfo body_damage_info;
        /// <summary>
        /// BeginDelay sets it four seconds after that coroutine starts, and RestoreState can also
        /// set it. It is public, so other code may set it too. Until it is true, Update only
        /// refreshes the hand damage values.
        /// </summary>
        [NonSerialized]
        public bool isBegin;    // 特效结束后开始战斗
        private bool isChangeBossUI;    // 当 isBegin 为 true 后，且不在出生动画时，改变Boss框UI
        private bool isBossDie;         // 记录Boss是否已死亡
        /// <summary>
        /// Taken from this object's own BoxCollider2D in Start. In the code shown, it is only
        /// written into and read back from the reconnect state.
        /// </summary>
        private BoxCollider2D wall_collider_objBox2d;    // 倒下后，取消boss的碰撞器

        /// <summary>
        /// Caches these components in Awake so they are set before Start or Update of this object
        /// runs.
        /// </summary>
        private void Awake()
        {
            monsterAnim = GetComponent<MonsterAnim>();
            monster = GetComponent<Monster>();
        }
        /// <summary>
        /// Sets up the attack cooldowns. A base interval depends on the hero count, is scaled by
        /// the global CD_Interval and, in Nightmare, is shortened further. Example: with one hero,
        /// CD_Interval 1 and Nightmare, the top charge interval is 5.5 × 1 × 0.7 = 3.85 seconds.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            lHand_animator = lHand_obj.GetComponent<Animator>();
            rHand_animator = rHand_obj.GetComponent<Animator>();
            wall_collider_objBox2d = GetComponent<BoxCollider2D>();

            // Requires a scene object named "system" with a DDSystem component. Otherwise this
            // line throws and the rest of Start does not run.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            lHand_damage_info = lHand_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            rHand_damage_info = rHand_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            body_damage_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            // A solo player gets longer charge intervals: 5.5 seconds against 5. In a group, the
            // bottom smash also drops from 3 to 2.5 seconds.
            if (ddSystem.heros.Count == 1)
            {
                atk_charge_top_interval = 5.5f;
                atk_smash_top_interval = 3f;

                atk_charge_middle_interval = 5.5f;
                atk_bullet_middle_interval = 4f;

                atk_charge_bottom_interval = 5.5f;
                atk_smash_bottom_interval = 3f;
            }
            else
            {
                atk_charge_top_interval = 5f;
                atk_smash_top_interval = 3f;

                atk_charge_middle_interval = 5f;
                atk_bullet_middle_interval = 4f;

                atk_charge_bottom_interval = 5f;
                atk_smash_bottom_interval = 2.5f;
            }
            // CD_Interval is a global multiplier. A value of 1.2 turns a 5 second interval into 6
            // seconds.
            atk_charge_top_interval *= GameSettingMgr.singleton.CD_Interval;
            atk_smash_top_interval *= GameSettingMgr.singleton.CD_Interval;
            atk_charge_middle_interval *= GameSettingMgr.singleton.CD_Interval;
            atk_bullet_middle_interval *= GameSettingMgr.singleton.CD_Interval;
            atk_charge_bottom_interval *= GameSettingMgr.singleton.CD_Interval;
            atk_smash_bottom_interval *= GameSettingMgr.singleton.CD_Interval;

            // Each first cooldown starts at a random value between 1 second and its interval, so
            // the attacks do not all come ready on the same frame. These draws happen before the
            // Nightmare reduction below, so only later resets use the shorter intervals.
            atk_charge_top_timer = UnityEngine.Random.Range(1f, atk_charge_top_interval);
            atk_smash_top_timer = UnityEngine.Random.Range(1f, atk_smash_top_interval);
            atk_charge_middle_timer = UnityEngine.Random.Range(1f, atk_charge_middle_interval);
            atk_bullet_middle_timer = UnityEngine.Random.Range(1f, atk_bullet_middle_interval);
            atk_charge_bottom_timer = UnityEngine.Random.Range(1f, atk_charge_bottom_interval);
            atk_smash_bottom_timer = UnityEngine.Random.Range(1f, atk_smash_bottom_interval);

            // Each factor multiplies the monster's attack stat, and the product is cut to an int.
            // With attack 100, the bottom smash deals 110 and a bullet deals 70.
            atk_charge_top_damage_factor = 0.85f;
            atk_smash_top_damage_factor = 0.9f;
            atk_bullet_middle_damage_factor = 0.7f;
            atk_charge_bottom_damage_factor = 0.85f;
            atk_smash_bottom_damage_factor = 1.1f;
            atk_evil_explosion_damage_factor = 0.75f;

            // A single list that UpdateAtk clears and refills, so it does not allocate a new one
            // each time it picks a target.
            atk_suit_targets = new List<Creature>();

            // Nightmare cuts the charge and bullet intervals to 70% and the smash intervals to
            // 60%. A 3 second top smash becomes 1.8 seconds.
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                atk_charge_top_interval *= 0.7f;
                atk_charge_middle_interval *= 0.7f;
                atk_charge_bottom_interval *= 0.7f;
                atk_bullet_middle_interval *= 0.7f;
                atk_smash_top_interval *= 0.6f;
                atk_smash_bottom_interval *= 0.6f;
            }

            // All three animators start in "unactivated". UpdateAtk only schedules attacks once
            // all of them report "Base Layer.idle".
            GetComponent<Animator>().Play("unactivated",0,0);
            lHand_animator.Play("unactivated", 0, 0);
            rHand_animator.Play("unactivated", 0, 0);
        }

        /// <summary>
        /// Waits four seconds and then sets isBegin. From the next frame, Update gets past its
        /// begin check.
        /// </summary>
        IEnumerator BeginDelay()
        {
            yield return new WaitForSeconds(4f);
            isBegin = true;
            Debug.Log("boss p2 begin");
        }

        /// <summary>
        /// The order of the checks matters. Hand damage values are refreshed on every client even
        /// before the fight. The boss UI switch happens once, after the birth animation. Death is
        /// detected on every client before the master-only check. Only the master picks targets,
        /// schedules attacks and clamps heroes.
        /// </summary>
        private void Update()
        {
            if (!photonView.isActived)
            {
                return;
            }
            UpdateHandDamageInfo();
            if (!isBegin)
            {
                return;
            }

            // While the "born" state is playing, isNotInState returns false, so nothing past this
            // point runs until the birth animation ends.
            if (!monsterAnim.isNotInState("born"))
            {
                return;
            }
            if (!isChangeBossUI)
            {
                isChangeBossUI = true;
                ChangeBossUI();
            }

            if (isBossDie)
            {
                return;
            }

            // isBossDie is set first, so this branch runs only once. The death animations play on
            // all three animators. The collider under NoumenonTransform is disabled, and the soul
            // drop starts after its delay.
            if (!monster.IsAlive)
            {
                isBossDie = true;
                GetComponent<Animator>().Play("die", 0, 0);
                lHand_animator.Play("die", 0, 0);
                rHand_animator.Play("die", 0, 0);
                if (monster.NoumenonTransform != null)
                {
                    BoxCollider2D collider = monster.NoumenonTransform.GetComponent<BoxCollider2D>();
                    if (collider != null)
                    {
                        collider.enabled = false;
                        collider.isTrigger = false;
                    }
                }
                StartCoroutine(dropSoulDelay());
                return;
            }

            // Everything below runs only on the master. Other clients get the hand charges through
            // RPCs.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            UpdateAtk();
            UpdatePreventPlayerRight();

            // Stores the target's position in ExtraObj_Attack_pos. EvtBulletMiddleCast and
            // OnEventTopSmashExplosion aim at this value.
            if (null != atk_target)
            {
                monster.ExtraObj_Attack_pos = atk_target.position;
            }
        }

        /// <summary>
        /// The previous frame's state hashes. With them, damage values are written once, on the
        /// frame a hand enters an attack state, and not on every frame it stays in that state.
        /// </summary>
        private int last_lHand_action_hash = 0;
        private int last_rHand_action_hash = 0;

        /// <summary>
        /// Compares each hand's current state hash with last frame's. On entering attack0 (charge)
        /// or attack1 (smash), it writes damage, hardness, width and knockback into that hand's
        /// DamageInfo. Example: with attack 200, the left hand entering attack0 gets damage
        /// (int)(200 × 0.85) = 170. The right smash width is 8, against 1 for the left, so the
        /// bottom smash covers a much wider strip.
        /// </summary>
        private void UpdateHandDamageInfo()
        {
            AnimatorStateInfo lsi = lHand_animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo rsi = rHand_animator.GetCurrentAnimatorStateInfo(0);

            if (last_lHand_action_hash != lsi.fullPathHash)
            {
                if (lsi.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
                {
                    lHand_damage_info.damage = (int)(monster.propertiesInspector.attack * atk_charge_top_damage_factor);
                    lHand_damage_info.hard_value = 25;
                    lHand_damage_info.damage_width = 1.2f;
                    lHand_damage_info.back_dis = 0.5f;
                    lHand_damage_info.fell_dowm_dis = 1f;
                }
                else if (lsi.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
                {
                    lHand_damage_info.damage = (int)(monster.propertiesInspector.attack * atk_smash_top_damage_factor);
                    lHand_damage_info.hard_value = 25;
                    lHand_damage_info.damage_width = 1f;
                    lHand_damage_info.back_dis = 0.5f;
                    lHand_damage_info.fell_dowm_dis = 1.5f;
                }
            }

            if (last_rHand_action_hash != rsi.fullPathHash)
            {
                if (rsi.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
                {
                    rHand_damage_info.damage = (int)(monster.propertiesInspector.attack * atk_charge_bottom_damage_factor);
                    rHand_damage_info.hard_value = 25;
                    rHand_damage_info.damage_width = 1.2f;
                    rHand_damage_info.back_dis = 0.5f;
                    rHand_damage_info.fell_dowm_dis = 1f;
                }
                else if (rsi.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
                {
                    rHand_damage_info.damage = (int)(monster.propertiesInspector.attack * atk_smash_bottom_damage_factor);
                    rHand_damage_info.hard_value = 25;
                    rHand_damage_info.damage_width = 8f;
                    rHand_damage_info.back_dis = 0.5f;
                    rHand_damage_info.fell_dowm_dis = 1.5f;
                }
            }

            // Updated every frame whatever the state, so returning to the same attack later is
            // detected as a new entry.
            last_lHand_action_hash = lsi.fullPathHash;
            last_rHand_action_hash = rsi.fullPathHash;
        }

        /// <summary>
        /// Five seconds after death, the master scatters souls around a point 1.2 left of and 0.8
        /// below the boss. Each soul gets a random offset and a random launch velocity. Regular
        /// souls each roll against m_dropSoulProb as a percentage: Random.Range(0, 100) gives 0 to
        /// 99, so a probability of 30 passes on 30 of the 100 values. Big souls have no roll. One
        /// second later, ItemUnLock runs on every client that reaches it.
        /// </summary>
        IEnumerator dropSoulDelay()
        {
            yield return new WaitForSeconds(5);

            Vector3 pos = this.transform.position;
            pos.x -= 1.2f;
            pos.y -= 0.8f;
            //创建灵魂
            if (PhotonNetwork.IsMasterClient && monster.m_dropSoulNum != 0)
            {
                for (int i = 0; i < monster.m_dropSoulNum; i++)
                {
                    if (UnityEngine.Random.Range(0, 100) < monster.m_dropSoulProb)
                    {
                        var soul = ddSystem.soulMgr.GetSoul();
                        // Vector3 is a struct, so pos1 is an independent copy. The random offset
                        // does not build up across loop iterations.
                        Vector3 pos1 = pos;
                        pos1.x += UnityEngine.Random.Range(-1f, 1f);
                        pos1.y += UnityEngine.Random.Range(-0.5f, 0.5f);
                        soul.transform.position = pos1;
                        soul.gameObject.SetActive(true);
                        DropEntity drop_entity = soul.GetComponent<DropEntity>();
                        float vx = UnityEngine.Random.Range(-6f, 6f);
                        float vy = UnityEngine.Random.Range(-3f, 3f);
                        drop_entity.Drop(vx, vy, pos1);
                    }
                }
            }
            //创建大灵魂
            if (PhotonNetwork.IsMasterClient && monster.m_dropSoulNum != 0)
            {
                for (int i = 0; i < monster.m_dropBigSoulNum; i++)
                {
                    var soul = ddSystem.soulMgr.GetBigSoul();
                    Vector3 pos1 = pos;
                    pos1.x += UnityEngine.Random.Range(-1f, 1f);
                    pos1.y += UnityEngine.Random.Range(-0.5f, 0.5f);
                    soul.transform.position = pos1;
                    soul.gameObject.SetActive(true);
                    DropEntity drop_entity = soul.GetComponent<DropEntity>();
                    float vx = UnityEngine.Random.Range(-6f, 6f);
                    float vy = UnityEngine.Random.Range(-3f, 3f);
                    drop_entity.Drop(vx, vy, pos1);
                }
            }

            yield return new WaitForSeconds(1f);

            //解锁下一关
            monster.ItemUnLock();
        }

        /// <summary>
        /// Sends a one-element list holding this monster to the stage controller and to the boss
        /// UI. It also sets the input-recovery timer to 5 seconds. It needs scene objects named
        /// "BossStageCtrl" and "UI_Root".
        /// </summary>
        private void ChangeBossUI()
        {
            BossStageCtrl bossStageCtrl = GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>();
            List<Monster> list = new List<Monster>();
            list.Add(monster);

            UIMgr uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            
            bossStageCtrl.ChanegBoss(list);
            uiMgr.bossUICtrl.ChangeBoss(list);

            bossStageCtrl.boss_die_recover_input_timer = 5f;
        }

        #region atk
        /// <summary>
        /// Each attack has an interval and a timer. The timer counts down in UpdateAtk, and the
        /// attack may fire once it is zero or below. Firing resets the timer to the interval.
        /// </summary>
        private float atk_charge_top_interval;
        private float atk_charge_top_timer;

        private float atk_smash_top_interval;
        private float atk_smash_top_timer;

        private float atk_charge_middle_interval;
        private float atk_charge_middle_timer;

        private float atk_bullet_middle_interval;
        private float atk_bullet_middle_timer;

        private float atk_charge_bottom_interval;
        private float atk_charge_bottom_timer;

        private float atk_smash_bottom_interval;
        private float atk_smash_bottom_timer;

        /// <summary>
        /// Each attack that fires sets this to 1 second. While it is positive, no other attack can
        /// start and the current target is kept. Once it drops below zero, a new target is drawn
        /// every frame until another attack fires.
        /// </summary>
        private float doAtk_timer = 0f;     //释放技能中，暂停技能计时

        private float atk_charge_top_damage_factor;
        private float atk_smash_top_damage_factor;
        private float atk_bullet_middle_damage_factor;
        private float atk_charge_bottom_damage_factor;
        private float atk_smash_bottom_damage_factor;
        private float atk_evil_explosion_damage_factor;
        private List<Creature> atk_suit_targets;
        /// <summary>
        /// Null when no hero is alive. Update and the attack choosers only read it after UpdateAtk
        /// has made sure it is set.
        /// </summary>
        private Transform atk_target;

        /// <summary>
        /// Runs on the master each frame. It picks a random living hero from the stage's hero layer
        /// when no attack is in progress. All six cooldowns count down only when the body and both
        /// hands are idle. While the body is idle but a hand is charging, only the middle cooldowns
        /// count down, and middle attacks can be added on top. Since every Update* attack returns
        /// early when doAtk_timer is positive, the first ready attack in a call sequence fires and
        /// the rest do nothing, so call order sets priority.
        /// </summary>
        private void UpdateAtk()
        {
            doAtk_timer -= Time.deltaTime;
            if (doAtk_timer < 0f)
            {
                atk_target = null;
                atk_suit_targets.Clear();
                int heroLayerChildCount = ddSystem.stageCtrl.cur_stage.hero_layer.childCount;
                for (int i = 0; i < heroLayerChildCount; i++)
                {
                    Transform child = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                    if (child != null)
                    {
                        var hero = child.GetComponent<Creature>();
                        if (hero != null && hero.IsAlive)
                        {
                            atk_suit_targets.Add(hero);
                        }
                    }
                }
                // With no living hero, the method returns with atk_target null, before any code
                // below reads its position.
                if (atk_suit_targets.Count == 0)
                {
                    return;
                }
                atk_target = atk_suit_targets[UnityEngine.Random.Range(0, atk_suit_targets.Count)].transform;
                if (atk_target == null)
                {
                    return;
                }
            }

            AnimatorStateInfo main_si = monsterAnim.animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo lh_si = lHand_animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo rh_si = rHand_animator.GetCurrentAnimatorStateInfo(0);

            // A band is chosen by height. Example: boss_atk_top_p at y 1.5 and a target at y 2
            // goes to UpdateAtkTop. A target at y 0 above a bottom point at y −1 goes to
            // UpdateAtkMiddle.
            if (main_si.fullPathHash == Animator.StringToHash("Base Layer.idle")
                && lh_si.fullPathHash == Animator.StringToHash("Base Layer.idle")
                && rh_si.fullPathHash == Animator.StringToHash("Base Layer.idle"))
            {
                atk_charge_top_timer -= Time.deltaTime;
                atk_smash_top_timer -= Time.deltaTime;
                atk_charge_middle_timer -= Time.deltaTime;
                atk_bullet_middle_timer -= Time.deltaTime;
                atk_charge_bottom_timer -= Time.deltaTime;
                atk_smash_bottom_timer -= Time.deltaTime;

                if (doAtk_timer < 0f)
                {
                    if (atk_target.position.y > boss_atk_top_p.position.y)
                    {
                        UpdateAtkTop();
                    }
                    else if (atk_target.position.y > boss_atk_bottom_p.position.y)
                    {
                        UpdateAtkMiddle();
                    }
                    else
                    {
                        UpdateAtkBottom();
                    }
                }
            }
            else if (main_si.fullPathHash == Animator.StringToHash("Base Layer.idle") 
                && (lh_si.fullPathHash == Animator.StringToHash("Base Layer.attack0") || rh_si.fullPathHash == Animator.StringToHash("Base Layer.attack0")))
            {
                atk_charge_middle_timer -= Time.deltaTime;
                atk_bullet_middle_timer -= Time.deltaTime;

                if (doAtk_timer < 0f)
                {
                    if (Mathf.Abs(transform.position.x - atk_target.position.x) > 8f)
                    {
                        UpdateMiddleBullet();
                        UpdateMiddleCharge();
                    }
                    else
                    {
                        UpdateMiddleCharge();
                    }
                }
            }
        }

        /// <summary>
        /// A target more than 6 units away horizontally puts the top charge and the bullet in
        /// random order, with the top smash as fallback. A closer target puts the top charge and
        /// the top smash in random order. Only the first ready one fires.
        /// </summary>
        private void UpdateAtkTop()
        {
            if (Mathf.Abs(transform.position.x - atk_target.position.x) > 6f)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    UpdateTopCharge();
                    UpdateMiddleBullet();
                }
                else
                {
                    UpdateMiddleBullet();
                    UpdateTopCharge();
                }
                UpdateTopSmash();
            }
            else
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    UpdateTopCharge();
                    UpdateTopSmash();
                }
                else
                {
                    UpdateTopSmash();
                    UpdateTopCharge();
                }
            }
        }
        
        /// <summary>
        /// When far, the middle charge and the bullet go in random order, with the top smash as
        /// fallback. When close, the sign of the target's y decides whether the top smash or the
        /// bottom smash shares first place with the middle charge, and the other smash comes last.
        /// </summary>
        private void UpdateAtkMiddle()
        {
            if (Mathf.Abs(transform.position.x - atk_target.position.x) > 6f)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    UpdateMiddleCharge();
                    UpdateMiddleBullet();
                }
                else
                {
                    UpdateMiddleBullet();
                    UpdateMiddleCharge();
                }
                UpdateTopSmash();
            }
            else
            {
                if (atk_target.position.y > 0f)
                {
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        UpdateMiddleCharge();
                        UpdateTopSmash();
                    }
                    else
                    {
                        UpdateTopSmash();
                        UpdateMiddleCharge();
                    }
                    UpdateBottomSmash();
                }
                else
                {
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        UpdateMiddleCharge();
                        UpdateBottomSmash();
                    }
                    else
                    {
                        UpdateBottomSmash();
                        UpdateMiddleCharge();
                    }
                    UpdateTopSmash();
                }
            }
        }

        /// <summary>
        /// When far, the bottom charge and the bullet go in random order, with the top smash as
        /// fallback. When close, the bottom charge and the bottom smash go in random order, again
        /// with the top smash as fallback.
        /// </summary>
        private void UpdateAtkBottom()
        {
            if (Mathf.Abs(transform.position.x - atk_target.position.x) > 6f)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    UpdateBottomCharge();
                    UpdateMiddleBullet();
                }
                else
                {
                    UpdateMiddleBullet();
                    UpdateBottomCharge();
                }
                UpdateTopSmash();
            }
            else
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    UpdateBottomCharge();
                    UpdateBottomSmash();
                }
                else
                {
                    UpdateBottomSmash();
                    UpdateBottomCharge();
                }
                UpdateTopSmash();
            }
        }

        /// <summary>
        /// Fires only if no attack is running and this cooldown has expired. It locks out other
        /// attacks for 1 second and cross-fades the left hand into attack0. The RPC goes to Others
        /// because the master has already played the animation locally.
        /// </summary>
        private void UpdateTopCharge()
        {
            if (doAtk_timer > 0f)
            {
                return;
            }
            if (atk_charge_top_timer > 0f)
            {
                return;
            }

            doAtk_timer = 1f;
            atk_charge_top_timer = atk_charge_top_interval;
            lHand_animator.CrossFade("attack0", 0.1f);

            photonView.RPC("RpcUpdateTopCharge", RpcTarget.Others);
        }

        /// <summary>
        /// Runs on the non-master clients, so their left hand plays the same charge.
        /// </summary>
        [PunRPC]
        private void RpcUpdateTopCharge()
        {
            lHand_animator.CrossFade("attack0", 0.1f);
        }

        /// <summary>
        /// Uses the same two guards as the other attacks. It only starts the body's attack2. The
        /// left hand's smash state is entered later by EvtDoSmashTop.
        /// </summary>
        private void UpdateTopSmash()
        {
            if (doAtk_timer > 0f)
            {
                return;
            }
            if (atk_smash_top_timer > 0f)
            {
                return;
            }

            doAtk_timer = 1f;
            atk_smash_top_timer = atk_smash_top_interval;

            monsterAnim.attack2();
        }

        /// <summary>
        /// Uses the same guards. It starts the body's attack0, and the explosion line follows from
        /// EvtChargeMiddleExplosion.
        /// </summary>
        private void UpdateMiddleCharge()
        {
            if (doAtk_timer > 0f)
            {
                return;
            }
            if (atk_charge_middle_timer > 0f)
            {
                return;
            }

            doAtk_timer = 1f;
            atk_charge_middle_timer = atk_charge_middle_interval;

            monsterAnim.attack0();
        }

        /// <summary>
        /// Uses the same guards. It starts the body's attack1, and the bullet is spawned by
        /// EvtBulletMiddleCast.
        /// </summary>
        private void UpdateMiddleBullet()
        {
            if (doAtk_timer > 0f)
            {
                return;
            }
            if (atk_bullet_middle_timer > 0f)
            {
                return;
            }

            doAtk_timer = 1f;
            atk_bullet_middle_timer = atk_bullet_middle_interval;

            monsterAnim.attack1();
        }
        
        /// <summary>
        /// Right-hand version of UpdateTopCharge: the same guards, the same 1 second lockout, and
        /// an RPC to Others.
        /// </summary>
        private void UpdateBottomCharge()
        {
            if (doAtk_timer > 0f)
            {
                return;
            }
            if (atk_charge_bottom_timer > 0f)
            {
                return;
            }

            doAtk_timer = 1f;
            atk_charge_bottom_timer = atk_charge_bottom_interval;
            rHand_animator.CrossFade("attack0", 0.1f);

            photonView.RPC("RpcUpdateBottomCharge", RpcTarget.Others);
        }

        /// <summary>
        /// Runs on the non-master clients, so their right hand plays the same charge.
        /// </summary>
        [PunRPC]
        private void RpcUpdateBottomCharge()
        {
            rHand_animator.CrossFade("attack0", 0.1f);
        }

        /// <summary>
        /// Uses the same guards. It starts the body's attack3, and the right hand's smash is
        /// entered by EvtDoSmashBottom.
        /// </summary>
        private void UpdateBottomSmash()
        {
            if (doAtk_timer > 0f)
            {
                return;
            }
            if (atk_smash_bottom_timer > 0f)
            {
                return;
            }

            doAtk_timer = 1f;
            atk_smash_bottom_timer = atk_smash_bottom_interval;

            monsterAnim.attack3();
        }

        /// <summary>
        /// Animation event. Only the master sends the RPC, and it sends it to All, including
        /// itself, so each client spawns the explosion line exactly once. The int Range excludes
        /// its upper bound.
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtChargeMiddleExplosion()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("OnEventChargeMiddleExplosion", RpcTarget.All, new object[] { UnityEngine.Random.Range(-2147483647, 2147483646) });
            }
        }

        /// <summary>
        /// Runs on every client once the master's RPC arrives.
        /// </summary>
        [PunRPC]
        protected void OnEventChargeMiddleExplosion(int seed)
        {
            StartCoroutine(EumeratorChargeMiddleExplosion(seed));
        }

        /// <summary>
        /// Builds 30 offsets as 10 columns of 3 rows. The x values run from −2 to −15.5 in steps of
        /// 1.5, relative to the boss, so the line moves away to its left. Each column spawns at
        /// once, then the coroutine waits before the next one, and the wait shrinks by 0.02 each
        /// time: 0.33, 0.31, … 0.17 seconds. That is 9 waits, about 2.25 seconds in total. Damage
        /// is the attack stat times 0.75.
        /// </summary>
        IEnumerator EumeratorChargeMiddleExplosion(int seed)
        {
            List<Vector3> explosion_list = new List<Vector3>();
            for (int i = 0; i < 10; i++)
            {
                explosion_list.Add(new Vector3(-2 - i * 1.5f, 0.3f));
                explosion_list.Add(new Vector3(-2 - i * 1.5f, -0.5f));
                explosion_list.Add(new Vector3(-2 - i * 1.5f, -1.3f));
            }
            int e_damage = (int)(monster.propertiesInspector.attack * atk_evil_explosion_damage_factor);
            float wait_time = 0.33f;

            for (int i = 0; i <explosion_list.Count; i++)
            {
                // A column starts at every index that is a multiple of 3 after the first, so the
                // first column spawns with no delay.
                if (i != 0 && i % 3 == 0)
                {
                    yield return new WaitForSeconds(wait_time);
                    wait_time -= 0.02f;
                }
                
                BornDemonExplosion(explosion_list[i] + transform.position, e_damage);
            }

            yield return new WaitForSeconds(0.1f);
        }

        /// <summary>
        /// Animation event. It fires a bullet from the body's damage object toward
        /// ExtraObj_Attack_pos, shifted by a random x in [−2.5, 2] and a random y in [−0.5, 0.5].
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtBulletMiddleCast()
        {
            Vector3 target_pos = monster.ExtraObj_Attack_pos;
            target_pos.x += UnityEngine.Random.Range(-2.5f, 2f);
            target_pos.y += UnityEngine.Random.Range(-0.5f, 0.5f);

            BornBullet(body_damage_info.transform.position, target_pos);
        }

        /// <summary>
        /// Instantiates a bullet under the stage's temporary-object layer and turns it to face the
        /// target: 1 if the target is to the right, otherwise −1, which includes equal x. It passes
        /// the aim point by SendMessage and sets the start height and speed. Damage is (int)(attack
        /// × 0.7), so attack 150 gives 105.
        /// </summary>
        private void BornBullet(Vector3 born_pos, Vector3 t_pos)
        {
            GameObject new_bullet = GameObject.Instantiate(bullet_prefab);
            new_bullet.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            new_bullet.transform.position = born_pos;
            Entity new_bullet_e = new_bullet.GetComponent<Entity>();
            if (t_pos.x > new_bullet.transform.position.x)
            {
                new_bullet_e.changeDir(1);
            }
            else
            {
                new_bullet_e.changeDir(-1);
            }
            Anim_MagicCrystal_Bullet new_bullet_sc = new_bullet.GetComponent<Anim_MagicCrystal_Bullet>();
            new_bullet_sc.SendMessage("MsgSetupAttackPos", t_pos);

            new_bullet_sc.born_height = bullet_start_height;
            new_bullet_sc.speed = 10f;

            DamageInfo new_bullet_damage_info = new_bullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            new_bullet_damage_info.tag = "eDamage_collider";
            new_bullet_damage_info.damage = (int)(monster.propertiesInspector.attack * atk_bullet_middle_damage_factor);
        }

        /// <summary>
        /// Animation event from the top smash. It starts the left hand's attack1, and
        /// UpdateHandDamageInfo then writes the smash damage for it.
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtDoSmashTop()
        {
            lHand_animator.CrossFade("attack1", 0.1f);
        }

        /// <summary>
        /// Animation event from the bottom smash. It starts the right hand's attack1 with the wide
        /// 8-unit damage strip.
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtDoSmashBottom()
        {
            rHand_animator.CrossFade("attack1", 0.1f);
        }

        /// <summary>
        /// Public event entry point. As with the middle explosion, only the master sends the seed,
        /// and it sends it to All.
        /// </summary>
        public void EvtTopSmashExplosion()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            
            photonView.RPC("OnEventTopSmashExplosion", RpcTarget.All, new object[] { UnityEngine.Random.Range(-2147483647, 2147483646) });
        }

        /// <summary>
        /// Seeding the global Random with the shared value makes every client draw the same
        /// sequence, so each one picks the same grid cells. The grid uses world coordinates x −2 to
        /// 14 and y −3 to 2: 17 × 6 = 102 cells. In Hell, each cell has a 50% chance and must lie
        /// within 6 of the aim point. In Nightmare, the chance is 70% and the distance 7, and
        /// column x = −2 is always filled. Any other difficulty spawns nothing.
        /// </summary>
        [PunRPC]
        protected void OnEventTopSmashExplosion(int seed)
        {
            UnityEngine.Random.InitState(seed);
            int explosion_damage = (int)(monster.propertiesInspector.attack * atk_evil_explosion_damage_factor);
            
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Hell)
            {
                for (int x = -2; x < 15; x++)
                {
                    for (int y = -3; y < 3; y++)
                    {
                        if (UnityEngine.Random.Range(0, 100) < 50)
                        {
                            Vector3 target_p = new Vector3(x, y, 0);
                            Vector3 to_p = monster.ExtraObj_Attack_pos;
                            if (MyMath.DistanceYHalf(target_p, to_p) < 6f)
                            {
                                BornDemonExplosion(target_p, explosion_damage);
                            }
                        }
                    }
                }
            }
            else if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                for (int x = -2; x < 15; x++)
                {
                    for (int y = -3; y < 3; y++)
                    {
                        // The random roll is evaluated before the x == −2 test. Every cell
                        // therefore draws one number, and the sequence stays aligned across
                        // clients whatever the column.
                        if (UnityEngine.Random.Range(0, 100) < 70 || x == -2)
                        {
                            Vector3 target_p = new Vector3(x, y, 0);
                            Vector3 to_p = monster.ExtraObj_Attack_pos;
                            if (MyMath.DistanceYHalf(target_p, to_p) < 7f)
                            {
                                BornDemonExplosion(target_p, explosion_damage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a "demon_power_explode" effect from the effects manager, places it, and writes the
        /// damage and enemy-damage tag into its DamageInfo.
        /// </summary>
        private void BornDemonExplosion(Vector3 target_p, int damage)
        {
            GameObject explosion = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
            explosion.transform.position = target_p;
            DamageInfo explosion_damage_info = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            explosion_damage_info.damage = damage;
            explosion_damage_info.tag = "eDamage_collider";
        }
        #endregion

        #region 非交互相应部分
        public GameObject common_move_collider_obj;
        public GameObject wall_collider_obj;
        public GameObject way_tip_effect_obj;
        public Animator screen_cover;

        /// <summary>
        /// Animation event at the start of death. It disables every BoxCollider2D under the common
        /// move collider, plus the wall collider, and sets input to IGNORE, so players cannot act
        /// during the death sequence.
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtDie()
        {
            var children = common_move_collider_obj.GetComponentsInChildren<BoxCollider2D>();
            foreach (var bc in children)
            {
                bc.enabled = false;
            }

            wall_collider_obj.GetComponent<BoxCollider2D>().enabled = false;
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
        }
        /// <summary>
        /// Marks that EvtDieOver has run. OnDestroy uses it to restore input and the exit if the
        /// animation event never fired, and RestoreState keeps it across a reconnect.
        /// </summary>
        private bool isEvtDieOver = false;
        [DoNotRenameAttribute]
        private void EvtDieOver()
        {
            isEvtDieOver = true;
            if (GameSettingMgr.singleton.isGameOver)
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
            }
            else
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            }

            for(int i = 0; i < ddSystem.heros.Count; i++)
            {
                ddSystem.heros[i].moveHandler.needResetDir = true;
            }

            way_tip_effect_obj.gameObject.SetActive(true);

            // 重设位置
            ddSystem.stageCtrl.cur_stage.exit_ways[0].transform.position = new Vector3(18f, 0f, 0f);
        }

        /// <summary>
        /// If the object is destroyed before the end-of-death event ran, this runs EvtDieOver here,
        /// so input does not stay on IGNORE.
        /// </summary>
        private void OnDestroy()
        {
            if (isEvtDieOver)
            {
                return;
            }
            EvtDieOver();
        }

        /// <summary>
        /// Calls the base death logic, plays the body's die animation through MonsterAnim, and
        /// stops the arena fire from dealing damage.
        /// </summary>
        public override void BossDie()
        {
            base.BossDie();
            monsterAnim.die();

            fire_environment.dontCastDamage();
        }
        /// <summary>
        /// After the base handling, records the kill in the profile and saves it.
        /// </summary>
        protected override void OnEventBossDieOnLocal()
        {
            base.OnEventBossDieOnLocal();
            ddSystem.profileMgr.IsKillMonster = true;
            ddSystem.profileMgr.SaveProfile(true);
        }
        
        /// <summary>
        /// Animation event that restarts the screen cover's "born" animation from its first frame.
        /// </summary>
        [DoNotRenameAttribute]
        private void flashScreen()
        {
            screen_cover.Play("born", 0, 0);
        }

        /// <summary>
        /// Pushes any hero at x ≥ 14.5 back to exactly 14.5, so a hero at 15.2 ends at 14.5. It is
        /// called only from the master's branch of Update, and only while the boss is alive.
        /// </summary>
        private void UpdatePreventPlayerRight()
        {
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                var hero = ddSystem.heros[i];
                if (hero != null && hero.transform.position.x >= 14.5f)
                {
                    var pos = hero.transform.position;
                    pos.x = 14.5f;
                    hero.transform.position = pos;
                }
            }
        }
        #endregion

        #region 重连
        /// <summary>
        /// Writes the reconnect state. The key strings must match the ones RestoreState reads.
        /// Animator and object entries are written only when the reference exists. The cooldown
        /// intervals are not saved, because Start computes them.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("bullet_start_height", this.bullet_start_height);

            if (lHand_animator)
            {
                saveDict.SetAttribute("lHand_animator.fullPathHash", lHand_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("lHand_animator.normalizedTime", lHand_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("lHand_animator.loop", lHand_animator.GetCurrentAnimatorStateInfo(0).loop);
            }
            if (rHand_animator)
            {
                saveDict.SetAttribute("rHand_animator.fullPathHash", rHand_animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("rHand_animator.normalizedTime", rHand_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("rHand_animator.loop", rHand_animator.GetCurrentAnimatorStateInfo(0).loop);
            }

            saveDict.SetAttribute("isBegin", this.isBegin);
            saveDict.SetAttribute("isChangeBossUI", this.isChangeBossUI);
            saveDict.SetAttribute("isBossDie", this.isBossDie);

            saveDict.SetAttribute("last_lHand_action_hash", last_lHand_action_hash);
            saveDict.SetAttribute("last_rHand_action_hash", last_rHand_action_hash);

            saveDict.SetAttribute("atk_charge_top_timer", this.atk_charge_top_timer);
            saveDict.SetAttribute("atk_smash_top_timer", this.atk_smash_top_timer);
            saveDict.SetAttribute("atk_charge_middle_timer", this.atk_charge_middle_timer);
            saveDict.SetAttribute("atk_bullet_middle_timer", this.atk_bullet_middle_timer);
            saveDict.SetAttribute("atk_charge_bottom_timer", this.atk_charge_bottom_timer);
            saveDict.SetAttribute("atk_smash_bottom_timer", this.atk_smash_bottom_timer);
            saveDict.SetAttribute("doAtk_timer", this.doAtk_timer);

            if (wall_collider_objBox2d)
            {
                saveDict.SetAttribute("wall_collider_objBox2d.enabled", wall_collider_objBox2d.enabled);
            }
            
            if (way_tip_effect_obj)
            {
                saveDict.SetAttribute("way_tip_effect_obj.activeSelf", way_tip_effect_obj.activeSelf);
            }
            
            saveDict.SetAttribute("isEvtDieOver", this.isEvtDieOver);

            if (screen_cover)
            {
                saveDict.SetAttribute("screen_cover.fullPathHash", screen_cover.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("screen_cover.normalizedTime", screen_cover.GetCurrentAnimatorStateInfo(0).normalizedTime);
            }
        }

        /// <summary>
        /// Reads back every value SetSaveState wrote. Each hand animator is restarted at its saved
        /// state and time.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            if (lHand_animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0.0f;
                bool loop = false;

                saveDict.TryGetAttribute("lHand_animator.fullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("lHand_animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("lHand_animator.loop", out loop);

                // A normalized time above 1 means a non-looping clip has finished, so it is pinned
                // to its end. A looping clip only keeps the fraction, so 2.4 becomes 0.4.
                if (normalizedTime > 1.0f && !loop)
                {
                    lHand_animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime %= 1.0f;
                    }

                    lHand_animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }

            if (rHand_animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0.0f;
                bool loop = false;

                saveDict.TryGetAttribute("rHand_animator.fullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("rHand_animator.normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("rHand_animator.loop", out loop);

                // Same treatment as the left hand above.
                if (normalizedTime > 1.0f && !loop)
                {
                    rHand_animator.Play(animFullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime %= 1.0f;
                    }

                    rHand_animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }

            saveDict.TryGetAttribute("bullet_start_height", out bullet_start_height);

            saveDict.TryGetAttribute("isBegin", out this.isBegin);
            saveDict.TryGetAttribute("isChangeBossUI", out this.isChangeBossUI);
            // A restored true means Update returns before its death branch, so the death
            // animations and soul drop are not started a second time.
            saveDict.TryGetAttribute("isBossDie", out this.isBossDie);

            saveDict.TryGetAttribute("last_lHand_action_hash", out this.last_lHand_action_hash);
            saveDict.TryGetAttribute("last_rHand_action_hash", out this.last_rHand_action_hash);

            saveDict.TryGetAttribute("atk_charge_top_timer", out this.atk_charge_top_timer);
            saveDict.TryGetAttribute("atk_smash_top_timer", out this.atk_smash_top_timer);
            saveDict.TryGetAttribute("atk_charge_middle_timer", out this.atk_charge_middle_timer);
            saveDict.TryGetAttribute("atk_bullet_middle_timer", out this.atk_bullet_middle_timer);
            saveDict.TryGetAttribute("atk_charge_bottom_timer", out this.atk_charge_bottom_timer);
            saveDict.TryGetAttribute("atk_smash_bottom_timer", out this.atk_smash_bottom_timer);
            // A restored doAtk_timer keeps an attack lockout that was running when the state was
            // saved.
            saveDict.TryGetAttribute("doAtk_timer", out this.doAtk_timer);

            if (wall_collider_objBox2d)
            {
                bool enabled = false;
                saveDict.TryGetAttribute("wall_collider_objBox2d.enabled", out enabled);

                wall_collider_objBox2d.enabled = enabled;
            }
            if (way_tip_effect_obj)
            {
                bool obj_activeSelf = false;
                saveDict.TryGetAttribute("way_tip_effect_obj.activeSelf", out obj_activeSelf);
                way_tip_effect_obj.SetActive(obj_activeSelf);
            }

            // Restored so OnDestroy does not run EvtDieOver again after a reconnect.
            saveDict.TryGetAttribute("isEvtDieOver", out this.isEvtDieOver);

            if (screen_cover)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0.0f;
                saveDict.TryGetAttribute("screen_cover.fullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("screen_cover.normalizedTime", out normalizedTime);

                // No loop flag is saved for the cover, so its time is always wrapped to a
                // fraction: 1.25 resumes at 0.25.
                normalizedTime %= 1.0f;
                screen_cover.Play(animFullPathHash, 0, normalizedTime);
            }
        }
        #endregion
    }
}
