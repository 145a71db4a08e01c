/*
 * Runs a networked boss that switches among seven weapon classes. Every client keeps damage
 * settings and extra attack objects in step with the current animator state. Only the master
 * client runs the Ready, Rest and Battle state machine: it picks movement modes and fires attacks
 * when class-specific cooldowns and distance bands allow. Class changes, explosion patterns and
 * arrow volleys are chosen on the master and sent by Photon RPC as an index or random seed, so
 * each client rebuilds the same result. A scripted intro gates the AI start, death hands off to a
 * second-phase monster, and save and restore round-trip the AI fields.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    /// <summary>
    /// Derives from BossAI and overrides its intro, death and save hooks. It needs these on the
    /// same GameObject: Monster, MonsterAnim, HumanAppearance and Extra_DamageObject, plus a child
    /// at noumenon with BodyCollideDetector, Lhand and Rhand. It also needs a scene object named
    /// "system" that carries DDSystem.
    /// </summary>
    public class AI_Boss_EvilHunter : BossAI
    {
        /// <summary>
        /// Arena rectangle. Start fills move_points_list with every whole-unit point between these
        /// two corners. The corners also bound the Random explosions, the vertical check on ranged
        /// skills and the staff blink reversal near the walls.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;
        /// <summary>
        /// Enabled when the intro finishes or is skipped. Its active state is written to saves and
        /// read back.
        /// </summary>
        public BoxCollider2D left_wall_block;
        /// <summary>
        /// Cached in Start. ddSystem comes from the scene object named "system", and m_damageInfo
        /// from the child path noumenon/damageObject.
        /// </summary>
        DDSystem ddSystem;
        Monster monster;
        MonsterAnim monsterAnim;
        /// <summary>
        /// Its damage value is read once per arrow volley and given to every arrow.
        /// EvtSetDamageInfoHardValue writes its hard_value.
        /// </summary>
        DamageInfo m_damageInfo;
        /// <summary>
        /// Set the first frame Update sees the monster dead. From then on the AI stops, and BossDie
        /// is scheduled three seconds later.
        /// </summary>
        bool isBossDied;
        /// <summary>
        /// Ready waits for a hero within 13 units horizontally or for any HP loss. Rest idles while
        /// attack cooldowns keep running. Battle moves and attacks.
        /// </summary>
        enum Evil_Hunter_State
        {
            Ready,
            Rest,
            Battle,
            Rampage,
        }
        /// <summary>
        /// Starts as Ready, the enum's default value.
        /// </summary>
        Evil_Hunter_State m_state;
        /// <summary>
        /// In Rest, counts down to the switch to Battle. In Battle, counts down to the switch to
        /// Rest.
        /// </summary>
        float m_state_timer;
        /// <summary>
        /// Candidate destinations for getSuitMoveP. Built once in Start and never changed after
        /// that.
        /// </summary>
        List<Vector2> move_points_list;
        /// <summary>
        /// Rebuilt once a second by UpdateAttackTargetList with the living Creatures under the hero
        /// layer. Every attack picker samples targets from it.
        /// </summary>
        List<Creature> attack_target_list;
        /// <summary>
        /// False until 0.5 s after PaintingEnd. Until then Update only mirrors animator state and
        /// never runs the AI.
        /// </summary>
        bool isStartAI;
        /// <summary>
        /// Hero being chased. Re-evaluated at most once a second by UpdateBattleMove.
        /// </summary>
        Transform move_target;
        float reset_move_target_timer;
        /// <summary>
        /// None makes the next UpdateBattleMove pick a mode. Direct approaches the target, Away
        /// retreats, SelectPos walks to move_2_p, Run approaches fast and Level holds a set
        /// horizontal gap.
        /// </summary>
        enum MoveType
        {
            None,
            Direct,
            Away,
            SelectPos,
            Run,
            Level,
        }
        /// <summary>
        /// NONE means no class has been picked. PickupRandomClass never picks it, and RestoreState
        /// skips ChangeClass for it. The RPCs send a class as an int and read it back by indexing
        /// Enum.GetValues. That array is in value order, so the index equals the value only while
        /// the members stay numbered 0 to 7 in this order.
        /// </summary>
        enum Evil_Hunter_WeaponType
        {
            NONE,//未选中的枚举为空
            THW,//龙枪枪客
            SHW,//龙枪盾客
            DB,//暗影双刀
            SPEAR,//刺击枪客
            GUN,//双管枪客
            BOW,//长弓行者
            STAFF,//魔棒师
        }
        MoveType move_type;
        /// <summary>
        /// Time left in the current move mode. When it runs out, the mode ends in None or Rest,
        /// depending on the mode.
        /// </summary>
        float move_type_timer;
        /// <summary>
        /// Filled by getSuitMoveP each time a SelectPos mode starts. Saved and restored as a
        /// Vector3.
        /// </summary>
        Vector2 move_2_p;//向此点进行移动
        /// <summary>
        /// Grows while the move handler reports a block and shrinks otherwise. Two seconds of
        /// accumulated block force a SelectPos detour.
        /// </summary>
        float move_block_timer;
        /// <summary>
        /// Horizontal gap that Level mode keeps from the target: 2.2 for GUN, 5.5 for BOW and
        /// STAFF.
        /// </summary>
        float move_level_dist;
        //释放技能
        float cast_attack0_timer;
        /// <summary>
        /// Each attack has a cooldown timer, a base interval and the target last attacked. A timer
        /// only counts down while it is positive, so once ready it stays near zero until its attack
        /// fires. The stored target steers dashes in UpdateAtkingMove.
        /// </summary>
        float cast_attack0_interval;
        Transform cast_attack0_target;
        float cast_attack1_timer;
        float cast_attack1_interval;
        Transform cast_attack1_target;
        float cast_attack2_timer;
        float cast_attack2_interval;
        Transform cast_attack2_target;
        float cast_attack3_timer;
        float cast_attack3_interval;
        Transform cast_attack3_target;

        /// <summary>
        /// UpdateAttack3 picks the type from the target's distance. EvtCastExplosion sends it as a
        /// float, and CastExplosionProcess reads it back by index.
        /// </summary>
        enum ExplosionType
        {
            Near,//近处爆炸
            Random,//随机区域
            Sector,//同心圆弧
        }
        ExplosionType explosion_type;
        /// <summary>
        /// +1 when the attack3 target was to the right of the boss, -1 otherwise. A Sector fan uses
        /// it to point left or right.
        /// </summary>
        int explosion_dir;

        /// <summary>
        /// Counts EvtChangeClass calls on the master. The class changes on every second call.
        /// </summary>
        int class_step;
        float cast_skill_timer;
        float cast_skill_interval;
        Transform cast_skill_target;
        /// <summary>
        /// Arrow landing points. OnEventCastArrowFall fills the list and CastArrowsFallProcess
        /// reads it.
        /// </summary>
        List<Vector3> arrow_pos_list;

        /// <summary>
        /// Dash attack cooldown. UpdateBattleMove also reads it: a Run starts only once this timer
        /// has gone negative.
        /// </summary>
        float cast_dashAtk_timer;
        float cast_dashAtk_interval;
        Transform cast_dashAtk_target;
        /// <summary>
        /// Holds the last non-zero dash speed while attack0 has set it to zero next to the target,
        /// so it can be put back later.
        /// </summary>
        float last_dashFront_speed;
        /// <summary>
        /// Chosen when a STAFF attack1 is cast. It makes that attack's dash go backwards when the
        /// boss faces a wall less than 3 units away.
        /// </summary>
        bool is_staff_blink_reverse;
        /// <summary>
        /// Counts down to the next rebuild of attack_target_list.
        /// </summary>
        float reset_target_list_timer;
        //换职
        public AnimatorOverrideController thw_ovrd;
        public AnimatorOverrideController shw_ovrd;
        public AnimatorOverrideController db_ovrd;
        public AnimatorOverrideController spear_ovrd;
        public AnimatorOverrideController gun_ovrd;
        public AnimatorOverrideController bow_ovrd;
        public AnimatorOverrideController staff_ovrd;
        /// <summary>
        /// Weapon visuals. ShowClassWeapon hides all of them, then enables the ones for the current
        /// class.
        /// </summary>
        public Transform thw_weapon;
        public Transform shw_weapon;
        public Transform shw_shield;
        public Transform db_weapon_lhand;
        public Transform db_weapon_rhand;
        public Transform spear_weapon;
        public Transform gun_weapon;
        public Transform bow_weapon;
        public Transform staff_weapon;
        /// <summary>
        /// Makes SetAppearance run only on the first class change. It is also restored from saves,
        /// so a restore does not reroll the look.
        /// </summary>
        bool isHadSetAppearance;
        /// <summary>
        /// Hand sprites that EvtHideHair applies through setHandsAgain.
        /// </summary>
        public Sprite lhand_s;
        public Sprite rhand_s;
        /// <summary>
        /// Current class. It selects the distance bands, move rules, damage settings and extra
        /// objects.
        /// </summary>
        Evil_Hunter_WeaponType m_class;
        //额外物体
        public GameObject thw_attack1_obj_prefab;
        public GameObject pelt_obj_prefab;
        public GameObject pelt_bomb_prefab;
        public GameObject spear_attack_1_obj_prefab;
        public GameObject gun_skill_obj_prefab;
        public GameObject bow_attack0_obj_prefab;
        public GameObject bow_attack1_obj_prefab;
        public GameObject bow_skill_obj_prefab;
        public GameObject staff_attack0_obj_prefab;
        public GameObject staff_skill_obj_prefab;
        /// <summary>
        /// Animator state hash seen on the previous frame. UpdateSetExtraObj compares it to detect
        /// a state change.
        /// </summary>
        int lastFrame_action;

        /// <summary>
        /// Per-language lines. The intro alternates boss lines from evilEarlDialog_list with hero
        /// lines from heroDialog_list. die_dialog_list is played by EvilDieTalk.
        /// </summary>
        public List<DictionaryOfGameLanguageAndString> heroDialog_list;
        public List<DictionaryOfGameLanguageAndString> evilEarlDialog_list;
        public List<DictionaryOfGameLanguageAndString> die_dialog_list;
        /// <summary>
        /// Guard that lets BossDie run its body only once, however many times it is called.
        /// </summary>
        bool isBossHadDie;
        /// <summary>
        /// Second-phase monster. EvtTurnToP2 moves it into this boss's place and starts its AI.
        /// </summary>
        public Monster evil_hunter_p2_monster;
        /// <summary>
        /// Caches components, builds the arena grid, sets the six cooldowns and starts three
        /// coroutines. Base intervals of 4 to 9 seconds are multiplied by CD_Interval; with
        /// CD_Interval 0.5, attack0 gets 2 s. Each first timer is random between 0 and its
        /// interval, so the first casts are staggered instead of all becoming ready at once.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            move_points_list = new List<Vector2>();
            // Steps x and y by whole units from the lower-left corner to the upper-right one, both
            // inclusive. LB (0,0) and RT (2,1) give x 0, 1, 2 times y 0, 1, which is six points.
            for (float x = LB_corner.x; x <= RT_corner.x; x++)
            {
                for (float y = LB_corner.y; y <= RT_corner.y; y++)
                {
                    move_points_list.Add(new Vector2(x, y));
                }
            }
            attack_target_list = new List<Creature>();
            cast_attack0_interval = 4f;
            cast_attack1_interval = 5f;
            cast_attack2_interval = 6f;
            cast_attack3_interval = 7f;
            cast_dashAtk_interval = 8f;
            cast_skill_interval = 9f;
            cast_attack0_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_attack1_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_attack2_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_attack3_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_dashAtk_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_skill_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_attack0_timer = Random.Range(0f, cast_attack0_interval);
            cast_attack1_timer = Random.Range(0f, cast_attack1_interval);
            cast_attack2_timer = Random.Range(0f, cast_attack2_interval);
            cast_attack3_timer = Random.Range(0f, cast_attack3_interval);
            cast_dashAtk_timer = Random.Range(0f, cast_dashAtk_interval);
            cast_skill_timer = Random.Range(0f, cast_skill_interval);
            // Turns off target finding on the heroes' summons 1.2 s from now. The end or skip of
            // the intro turns it back on with true.
            StartCoroutine(SetSummonerDoAttack(false));
            StartCoroutine(LeftAirWallAndCameraLimit());
            StartCoroutine(PickUpWeapon());
        }
        /// <summary>
        /// Polls once a second until the stage controller reports that every client has loaded the
        /// scene, then waits two more seconds before the first class is picked.
        /// </summary>
        IEnumerator PickUpWeapon()
        {
            while(true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver) break;
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(2f);
            // Returns at once on clients that are not the master. The master's choice reaches
            // every client through the class RPC.
            PickupRandomClass();
        }
        /// <summary>
        /// Three seconds after Start, sets cam_min_x on the camera controller to 7.5.
        /// </summary>
        IEnumerator LeftAirWallAndCameraLimit()
        {
            yield return new WaitForSeconds(3f);
            ddSystem.camCtrl.cam_min_x = 7.5f;
        }
        /// <summary>
        /// Waits one second, starts the AI, picks a class and asks the move handler to reset its
        /// direction.
        /// </summary>
        IEnumerator testStart()
        {
            yield return new WaitForSeconds(1f);
            isStartAI = true;
            PickupRandomClass();
            monster.moveHandler.needResetDir = true;
        }
        /// <summary>
        /// Delays BossDie by three seconds after death is first seen.
        /// </summary>
        IEnumerator CheckIsDead()
        {
            yield return new WaitForSeconds(3f);
            BossDie();
        }

        /// <summary>
        /// Per-frame driver. The order of gates matters: animator mirroring, then AI started, then
        /// already dead, then death check, then master only, then all heroes dead. After the gates
        /// comes the state machine, and last the target list and attack steering.
        /// </summary>
        void Update()
        {
            // Runs before every gate. Every client, master or not and even before the AI starts,
            // keeps damage data and extra objects matched to the animator state.
            UpdateSetExtraObj();
            if(!isStartAI) return;
            if(isBossDied) return;
            // Checked before the master gate, so every client flags the death and schedules
            // BossDie itself.
            if(!monster.IsAlive)
            {
                isBossDied = true;
                StartCoroutine(CheckIsDead());
                return;
            }
            // Everything below runs only on the master client. Other clients follow its decisions
            // through the RPCs this class sends.
            if(!PhotonNetwork.IsMasterClient) return;
            // While every hero is down, the boss does nothing: no state change, no target refresh
            // and no steering.
            if (ddSystem.isHerosDie())
            {
                return;
            }
            // Ready: the first hero within 13 units horizontally moves the boss to Battle with a 3
            // to 10 s timer.
            if(m_state == Evil_Hunter_State.Ready)
            {
                for(int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if(ddSystem.heros[i] != null && Mathf.Abs(ddSystem.heros[i].transform.position.x - transform.position.x) < 13f)
                    {
                        m_state = Evil_Hunter_State.Battle;
                        m_state_timer = Random.Range(3f, 10f);
                        // Waking refills HP to max, so any damage taken before the fight is
                        // discarded.
                        monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
                        return;
                    }
                }
                // Also wakes on any HP loss, which covers a hit from beyond the 13-unit range.
                if(monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    m_state = Evil_Hunter_State.Battle;
                    m_state_timer = Random.Range(3f, 10f);
                    monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
                    return;
                }
            }
            else if(m_state == Evil_Hunter_State.Rest)
            {
                // Rest keeps the attack0 to attack3 and skill checks running, so the boss can
                // still strike while standing. The dash attack is left out because it needs the
                // run state.
                monsterAnim.idle();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                UpdateSkill();
                // Only in the plain idle state, the boss turns toward move_target when it is
                // behind. The product of dx and facing is negative exactly when the target is on
                // the other side.
                if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle"))
                {
                    if(move_target != null)
                    {
                        if((move_target.position.x - transform.position.x)*monster.getDir() < 0)
                        {
                            monster.moveHandler.needTurn = true;
                        }
                    }
                }
                // When Rest runs out, Battle gets a 3 to 5 s timer. move_type is cleared so a
                // fresh mode is picked on the next frame.
                m_state_timer -= Time.deltaTime;
                if(m_state_timer < 0)
                {
                    m_state = Evil_Hunter_State.Battle;
                    m_state_timer = Random.Range(3f, 5f);
                    move_type = MoveType.None;
                }
            }
            else if(m_state == Evil_Hunter_State.Battle)
            {
                // Battle moves first and then tries each attack. Whichever attack fires first
                // delays the rest by 0.3 s.
                UpdateBattleMove();
                UpdateAttack0();
                UpdateAttack1();
                UpdateAttack2();
                UpdateAttack3();
                UpdateSkill();
                UpdateDashAtk();
                m_state_timer -= Time.deltaTime;
                // The switch to Rest waits while the run animation plays, so a Run can still turn
                // into a dash attack.
                if(m_state_timer < 0 && monsterAnim.isNotInState("run"))
                {
                    m_state = Evil_Hunter_State.Rest;
                    m_state_timer = Random.Range(0.5f, 1.5f);
                }
            }
            else if(m_state == Evil_Hunter_State.Rampage)
            {

            }

            // Run in every state that passes the gates, Ready included.
            UpdateAttackTargetList();
            UpdateAtkingMove();
        }
        /// <summary>
        /// Handles target choice, block detection and the move mode. A new mode is chosen only when
        /// move_type is None. Each mode writes velocity offsets to the move handler and ends in
        /// None (choose again) or Rest (pause).
        /// </summary>
        void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            if(reset_move_target_timer < 0 || move_target == null)
            {
                // When the once-a-second check comes up, a target whose Creature is dead is
                // dropped. A target without a Creature component is kept.
                if(reset_move_target_timer < 0 && move_target != null)
                {
                    Creature c = move_target.GetComponent<Creature>();
                    if(c != null)
                    {
                        if(!c.IsAlive)
                        {
                            move_target = null;
                        }
                    }
                }
                // Whatever happens below, the next re-evaluation is one second away.
                reset_move_target_timer = 1f;
                if(move_target == null)
                {
                    // No target: take the nearest transform on the hero layer.
                    move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform); 
                }
                else
                {
                    // With a target, switch to a random hero found within 6 units, if there is
                    // one; otherwise keep the current target.
                    Transform new_move_target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6f);
                    if(new_move_target != null)
                    {
                        move_target = new_move_target;
                    }
                }
            }
            // No hero found, so nothing is chosen or moved this frame.
            if(move_target == null) return;

            // After two seconds of accumulated blocking, a 2 to 4 s detour to a point from
            // getSuitMoveP replaces the current mode.
            if(monster.moveHandler.isBlock())
            {
                move_block_timer += Time.deltaTime;
                if(move_block_timer > 2f)
                {
                    move_block_timer = 0;
                    move_type = MoveType.SelectPos;
                    move_type_timer = Random.Range(2f, 4f);
                    move_2_p = getSuitMoveP(move_target, 10f, 4f);
                }
            }
            else
            {
                // Unblocked time drains the counter at the rate it filled, so short scrapes do not
                // add up to a detour.
                if(move_block_timer > 0)
                {
                    move_block_timer -= Time.deltaTime;
                }
            }
            // Measured once, before the mode logic. distance_y_half is the arrival test for Direct
            // and Run; the plain axis gaps set the range bands.
            float distance_y_half = MyMath.DistanceYHalf(move_target.position, transform.position);
            float distance_x = Mathf.Abs(move_target.position.x - transform.position.x);
            float distance_y = Mathf.Abs(move_target.position.y - transform.position.y);
            // All four melee classes (THW, SHW, DB, SPEAR) share one set of rules. GUN, BOW and
            // STAFF keep a gap by using Level. With NONE no branch matches, and the boss stands
            // still.
            if(move_type == MoveType.None)
            {
                if(m_class == Evil_Hunter_WeaponType.THW)
                {
                    // Already in striking position: 0.8 to 1.5 units away horizontally and within
                    // 0.25 vertically. The boss rests 0.3 to 1 s instead of moving.
                    if(distance_x > 0.8f && distance_x < 1.5f && distance_y < 0.25f)
                    {
                        m_state = Evil_Hunter_State.Rest;
                        m_state_timer = Random.Range(0.3f, 1f);
                        return;
                    }
                    if(distance_x <= 0.8f)
                    {
                        // Random.Range on ints excludes the upper bound. The values run 0 to 9,
                        // and those below 5 give a 50% chance of backing off versus detouring.
                        if(Random.Range(0, 10) < 5)
                        {
                            move_type = MoveType.Away;
                            move_type_timer = Random.Range(0.5f, 2f);
                        }
                        else
                        {
                            move_type = MoveType.SelectPos;
                            move_type_timer = Random.Range(2f, 4f);
                            move_2_p = getSuitMoveP(move_target, 10f, 4f);
                        }
                    }
                    else
                    {
                        // Runs only once the dash cooldown has gone negative, because
                        // UpdateDashAtk fires only during the run animation. Example: distance 4
                        // with the dash ready gives a Run of 3 to 4 s; distance 2 gives a Direct
                        // walk of 2 to 3 s.
                        if(distance_x > 3.5f && cast_dashAtk_timer < 0)
                        {
                            move_type = MoveType.Run;
                            move_type_timer = Random.Range(3f, 4f);
                        }
                        else
                        {
                            move_type = MoveType.Direct;
                            move_type_timer = Random.Range(2f, 3f);
                        }
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SHW)
                {
                    if(distance_x > 0.8f && distance_x < 1.5f && distance_y < 0.25f)
                    {
                        m_state = Evil_Hunter_State.Rest;
                        m_state_timer = Random.Range(0.3f, 1f);
                        return;
                    }
                    if(distance_x <= 0.8f)
                    {
                        if(Random.Range(0, 10) < 5)
                        {
                            move_type = MoveType.Away;
                            move_type_timer = Random.Range(0.5f, 2f);
                        }
                        else
                        {
                            move_type = MoveType.SelectPos;
                            move_type_timer = Random.Range(2f, 4f);
                            move_2_p = getSuitMoveP(move_target, 10f, 4f);
                        }
                    }
                    else
                    {
                        if(distance_x > 3.5f && cast_dashAtk_timer < 0)
                        {
                            move_type = MoveType.Run;
                            move_type_timer = Random.Range(3f, 4f);
                        }
                        else
                        {
                            move_type = MoveType.Direct;
                            move_type_timer = Random.Range(2f, 3f);
                        }
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.DB)
                {
                    if(distance_x > 0.8f && distance_x < 1.5f && distance_y < 0.25f)
                    {
                        m_state = Evil_Hunter_State.Rest;
                        m_state_timer = Random.Range(0.3f, 1f);
                        return;
                    }
                    if(distance_x <= 0.8f)
                    {
                        if(Random.Range(0, 10) < 5)
                        {
                            move_type = MoveType.Away;
                            move_type_timer = Random.Range(0.5f, 2f);
                        }
                        else
                        {
                            move_type = MoveType.SelectPos;
                            move_type_timer = Random.Range(2f, 4f);
                            move_2_p = getSuitMoveP(move_target, 10f, 4f);
                        }
                    }
                    else
                    {
                        if(distance_x > 3.5f && cast_dashAtk_timer < 0)
                        {
                            move_type = MoveType.Run;
                            move_type_timer = Random.Range(3f, 4f);
                        }
                        else
                        {
                            move_type = MoveType.Direct;
                            move_type_timer = Random.Range(2f, 3f);
                        }
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SPEAR)
                {
                    if(distance_x > 0.8f && distance_x < 1.5f && distance_y < 0.25f)
                    {
                        m_state = Evil_Hunter_State.Rest;
                        m_state_timer = Random.Range(0.3f, 1f);
                        return;
                    }
                    if(distance_x <= 0.8f)
                    {
                        if(Random.Range(0, 10) < 5)
                        {
                            move_type = MoveType.Away;
                            move_type_timer = Random.Range(0.5f, 2f);
                        }
                        else
                        {
                            move_type = MoveType.SelectPos;
                            move_type_timer = Random.Range(2f, 4f);
                            move_2_p = getSuitMoveP(move_target, 10f, 4f);
                        }
                    }
                    else
                    {
                        if(distance_x > 3.5f && cast_dashAtk_timer < 0)
                        {
                            move_type = MoveType.Run;
                            move_type_timer = Random.Range(3f, 4f);
                        }
                        else
                        {
                            move_type = MoveType.Direct;
                            move_type_timer = Random.Range(2f, 3f);
                        }
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.GUN)
                {
                    // GUN rests in the 1.5 to 3 unit band. Closer than 1.5, it backs off with
                    // Level to a 2.2 gap; otherwise it walks straight in.
                    if(distance_x > 1.5f && distance_x < 3f && distance_y < 0.25f)
                    {
                        m_state = Evil_Hunter_State.Rest;
                        m_state_timer = Random.Range(0.3f, 1f);
                        return;
                    }
                    if(distance_x < 1.5f)
                    {
                        move_type = MoveType.Level;
                        move_type_timer = Random.Range(2f, 3f);
                        move_level_dist = 2.2f;
                    }
                    else
                    {
                        move_type = MoveType.Direct;
                        move_type_timer = Random.Range(2f, 3f);
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.BOW)
                {
                    // BOW rests when 5 to 6 units away and within 0.2 vertically. Closer, it backs
                    // off with Level to 5.5; farther, it closes with Direct.
                    if(distance_x > 5f && distance_x < 6f && distance_y < 0.2f)
                    {
                        m_state = Evil_Hunter_State.Rest;
                        m_state_timer = Random.Range(0.3f, 0.7f);
                        return;
                    }
                    if(distance_x < 5f)
                    {
                        move_type = MoveType.Level;
                        move_type_timer = Random.Range(2f, 3f);
                        move_level_dist = 5.5f;
                    }
                    else
                    {
                        move_type = MoveType.Direct;
                        move_type_timer = Random.Range(2f, 3f);
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.STAFF)
                {
                    // STAFF uses the same bands and gap as BOW.
                    if(distance_x > 5f && distance_x < 6f && distance_y < 0.2f)
                    {
                        m_state = Evil_Hunter_State.Rest;
                        m_state_timer = Random.Range(0.3f, 0.7f);
                        return;
                    }
                    if(distance_x < 5f)
                    {
                        move_type = MoveType.Level;
                        move_type_timer = Random.Range(2f, 3f);
                        move_level_dist = 5.5f;
                    }
                    else
                    {
                        move_type = MoveType.Direct;
                        move_type_timer = Random.Range(2f, 3f);
                    }
                }
            }
            // Direct walks at MoveSpeed toward the target. The vertical gap is weighted 4 times
            // before normalizing, so rows line up early. For a gap of (3, 0.5) the vector becomes
            // (3, 2), about (0.83, 0.55) × MoveSpeed.
            if(move_type == MoveType.Direct)
            {
                // If the animator refuses the move state this frame, no offsets are written and
                // the timer does not tick.
                if(!monsterAnim.move())
                {
                    return;
                }
                Vector2 temp = move_target.position - transform.position;
                temp.y *= 4;
                temp = temp.normalized*monster.MoveSpeed;
                monster.moveHandler.offset_x = temp.x;
                monster.moveHandler.offset_y = temp.y;
                
                if((move_target.position.x - transform.position.x)*monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }

                // Near enough by the half-weighted distance, so choose again next frame.
                if(distance_y_half < 1)
                {
                    move_type = MoveType.None;
                    return;
                }
                move_type_timer -= Time.deltaTime;
                if(move_type_timer < 0)
                {
                    move_type = MoveType.None;
                    return;
                }
            }
            else if(move_type == MoveType.Away)
            {
                if(!monsterAnim.move())
                {
                    return;
                }
                // Away mirrors the horizontal gap to move off, weights the vertical gap by 3 and
                // moves at 1.2 × MoveSpeed.
                Vector2 temp = move_target.position - transform.position;
                temp.x *= -1;
                temp.y *= 3;
                temp = temp.normalized*monster.MoveSpeed * 1.2f;
                monster.moveHandler.offset_x = temp.x;
                monster.moveHandler.offset_y = temp.y;

                // Turns to face the direction of travel, which is away from the target.
                if(temp.x*monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }

                // Ends in a short Rest rather than None, so the boss pauses after backing off.
                move_type_timer -= Time.deltaTime;
                if(move_type_timer < 0)
                {
                    m_state = Evil_Hunter_State.Rest;
                    m_state_timer = Random.Range(0.3f, 1f);
                    return;
                }
            }
            else if(move_type == MoveType.SelectPos)
            {
                if(!monsterAnim.move())
                {
                    return;
                }
                // SelectPos heads for move_2_p at 1.3 × MoveSpeed, with the vertical gap weighted
                // 4.
                Vector2 temp = move_2_p - (Vector2)transform.position;
                temp.y *= 4;
                temp = temp.normalized*monster.MoveSpeed * 1.3f;
                monster.moveHandler.offset_x = temp.x;
                monster.moveHandler.offset_y = temp.y;

                if(temp.x*monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                // Arrives within 0.2, or gives up at timeout. Either way the next frame chooses a
                // new mode.
                if(MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                {
                    move_type = MoveType.None;
                    return;
                }
                move_type_timer -= Time.deltaTime;
                if(move_type_timer < 0)
                {
                    move_type = MoveType.None;
                    return;
                }
            }
            else if(move_type == MoveType.Run)
            {
                // Uses the run animation instead of move. That run state is what lets
                // UpdateDashAtk fire.
                if(!monsterAnim.run())
                {
                    return;
                }
                Vector2 temp = move_target.position - transform.position;
                temp.y *= 3;
                // Twice MoveSpeed, with the vertical gap weighted 3.
                temp = temp.normalized*monster.MoveSpeed * 2f;
                monster.moveHandler.offset_x = temp.x;
                monster.moveHandler.offset_y = temp.y;

                if((move_target.position.x - transform.position.x)*monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                // Reaching the target or timing out ends the run in Rest. A dash may already have
                // fired during the run.
                if(distance_y_half < 1)
                {
                    m_state = Evil_Hunter_State.Rest;
                    m_state_timer = Random.Range(0.3f, 1f);
                    return;
                }
                move_type_timer -= Time.deltaTime;
                if(move_type_timer < 0)
                {
                    m_state = Evil_Hunter_State.Rest;
                    m_state_timer = Random.Range(0.3f, 1f);
                    return;
                }
            }
            else if(move_type == MoveType.Level)
            {
                if(!monsterAnim.move())
                {
                    return;
                }
                // Level aims at a point move_level_dist from the target, on the boss's side of it.
                // With the target at x 10, the boss at x 4 and a gap of 5.5, the aim is x 4.5.
                Vector3 target_pos = move_target.position;
                if(move_target.position.x > transform.position.x)
                {
                    target_pos.x -= move_level_dist;
                }
                else
                {
                    target_pos.x += move_level_dist;
                }
                // Weighted 3 vertically, at plain MoveSpeed.
                Vector2 temp = target_pos - transform.position;
                temp.y *= 3;
                temp = temp.normalized*monster.MoveSpeed*1f;
                monster.moveHandler.offset_x = temp.x;
                monster.moveHandler.offset_y = temp.y;

                if(temp.x*monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }

                // Within 0.3 of the stand-off point the boss rests, and ranged attacks can then
                // fire from there.
                if(MyMath.DistanceYHalf(target_pos, transform.position) < 0.3f)
                {
                    m_state = Evil_Hunter_State.Rest;
                    m_state_timer = Random.Range(0.3f, 1f);
                    return;
                }
                move_type_timer -= Time.deltaTime;
                if(move_type_timer < 0)
                {
                    m_state = Evil_Hunter_State.Rest;
                    m_state_timer = Random.Range(0.3f, 1f);
                    return;
                }
            }
        }

        /// <summary>
        /// Makes up to ten random draws from the arena grid and returns the first point that meets
        /// all rules. If none does, it returns the arena centre.
        /// </summary>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 defualtP = new Vector2((LB_corner.x + RT_corner.x)/2, (LB_corner.y + RT_corner.y)/2);
            for(int i = 0; i < 10; i++)
            {
                int randomP_index = Random.Range(0, move_points_list.Count);
                Vector2 temp_p = move_points_list[randomP_index];
                float away_2_target_distance = MyMath.DistanceYHalf(target.position, temp_p);
                float away_2_self_distance = MyMath.DistanceYHalf(transform.position, temp_p);
                float distance_x = Mathf.Abs(target.position.x - temp_p.x);
                float distance_y = Mathf.Abs(target.position.y - temp_p.y);
                // Accepted when the point is more than 3 and less than away_2_target_max from the
                // target, more than away_2_self_min from the boss, and sideways more than twice as
                // far as vertical. With the target at (5,0), (9,1) passes the last test (4 > 2).
                if(away_2_target_distance < away_2_target_max && away_2_target_distance > 3f 
                && away_2_self_distance > away_2_self_min && distance_x > distance_y*2)
                {
                    return temp_p;
                }
            }
            return defualtP;
        }
        /// <summary>
        /// attack0 picker. attack1, attack2, attack3, skill and dashAttack follow the same pattern
        /// with different bands. If the cooldown is still positive, the timer ticks and the method
        /// returns. Otherwise it samples targets, and the first one inside the class's band gets
        /// the attack.
        /// </summary>
        void UpdateAttack0()
        {
            if(cast_attack0_timer > 0)
            {
                cast_attack0_timer -= Time.deltaTime;
                return;
            }
            // Needs the animator to allow attacking and not to be running; running is left to the
            // dash attack and skill.
            if(!monsterAnim.isCanAtk() || !monsterAnim.isNotInState("run")) 
            {
                return;
            }
            // Draws a random index Count times with replacement. A target can be tried twice or
            // never, so a valid target may be missed this frame and found on a later one.
            for(int i = 0; i < attack_target_list.Count; i++)
            {
                int index = Random.Range(0, attack_target_list.Count);
                Creature attack_target = attack_target_list[index];
                if(attack_target == null || !attack_target.IsAlive)
                {
                    continue;
                }
                float distance_x = Mathf.Abs(attack_target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(attack_target.transform.position.y - transform.position.y);
                bool isPass = false;
                // Bands per class, horizontal then vertical. THW 0.8 to 2.2, SHW 0.8 to 1.7, DB
                // 0.8 to 1.5, SPEAR 1.2 to 2.2 and GUN 1.2 to 2.6 all need less than 0.2
                // vertically. BOW 1.5 to 7 and STAFF 1.5 to 6 need less than 0.3.
                if(m_class == Evil_Hunter_WeaponType.THW)
                {
                    if(distance_x > 0.8f && distance_x < 2.2f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SHW)
                {
                    if(distance_x > 0.8f && distance_x < 1.7f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.DB)
                {
                    if(distance_x > 0.8f && distance_x < 1.5f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SPEAR)
                {
                    if(distance_x > 1.2f && distance_x < 2.2f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.GUN)
                {
                    if(distance_x > 1.2f && distance_x < 2.6f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.BOW)
                {
                    if(distance_x > 1.5f && distance_x < 7f && distance_y < 0.3f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.STAFF)
                {
                    if(distance_x > 1.5f && distance_x < 6f && distance_y < 0.3f)
                    {
                        isPass = true;
                    }
                }
                if(isPass)
                {
                    // The new cooldown is the interval times 0.8 to 1.2. A 4 s interval gives 3.2
                    // to 4.8 s.
                    cast_attack0_timer = cast_attack0_interval*Random.Range(0.8f, 1.2f);
                    turnToTransform(attack_target.transform);
                    cast_attack0_target = attack_target.transform;
                    SetDamageInfo(m_class, Animator.StringToHash("Base Layer.attack0"));
                    monsterAnim.attack0();
                    // Ready timers sit at zero or just below it, so adding 0.3 makes them
                    // positive. The later pickers in this frame and the next few frames then wait
                    // instead of stacking a second attack.
                    cast_attack1_timer += 0.3f;
                    cast_attack2_timer += 0.3f;
                    cast_attack3_timer += 0.3f;
                    cast_dashAtk_timer += 0.3f;
                    cast_skill_timer += 0.3f;
                    return;
                }
            }
        }
        /// <summary>
        /// Same pattern as UpdateAttack0, with attack1 bands. For STAFF it also decides which way
        /// the blink dash will go.
        /// </summary>
        void UpdateAttack1()
        {
            if(cast_attack1_timer > 0)
            {
                cast_attack1_timer -= Time.deltaTime;
                return;
            }
            if(!monsterAnim.isCanAtk() || !monsterAnim.isNotInState("run")) 
            {
                return;
            }
            for(int i = 0; i < attack_target_list.Count; i++)
            {
                int index = Random.Range(0, attack_target_list.Count);
                Creature attack_target = attack_target_list[index];
                if(attack_target == null || !attack_target.IsAlive)
                {
                    continue;
                }
                float distance_x = Mathf.Abs(attack_target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(attack_target.transform.position.y - transform.position.y);
                bool isPass = false;
                if(m_class == Evil_Hunter_WeaponType.THW)
                {
                    // THW attack1 only fires at 2 to 5 units, with a looser 0.4 vertical limit.
                    if(distance_x < 5f && distance_x > 2f && distance_y < 0.4f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SHW)
                {
                    if(distance_x > 1.3f && distance_x < 2f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.DB)
                {
                    if(distance_x > 1f && distance_x < 2f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SPEAR)
                {
                    if(distance_x > 1f && distance_x < 2f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.GUN)
                {
                    // GUN and STAFF attack1 have no minimum distance and fire on anything closer
                    // than 1.5.
                    if(distance_x < 1.5f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.BOW)
                {
                    if(distance_x > 2f && distance_x < 8f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.STAFF)
                {
                    if(distance_x < 1.5f && distance_y < 0.4f)
                    {
                        isPass = true;
                    }
                }
                if(isPass)
                {
                    cast_attack1_timer = cast_attack1_interval*Random.Range(0.8f, 1.2f);
                    turnToTransform(attack_target.transform);
                    cast_attack1_target = attack_target.transform;
                    SetDamageInfo(m_class, Animator.StringToHash("Base Layer.attack1"));
                    monsterAnim.attack1();
                    cast_attack0_timer += 0.3f;
                    cast_attack2_timer += 0.3f;
                    cast_attack3_timer += 0.3f;
                    cast_dashAtk_timer += 0.3f;
                    cast_skill_timer += 0.3f;
                    if(m_class == Evil_Hunter_WeaponType.STAFF)
                    {
                        // Facing a wall with less than 3 units to spare makes the blink go
                        // backwards. With RT.x 20, the boss at x 18.5 facing right sets the
                        // reverse flag.
                        if((transform.position.x > RT_corner.x - 3f && monster.getDir() > 0)
                        || (transform.position.x < LB_corner.x + 3f && monster.getDir() < 0))
                        {
                            is_staff_blink_reverse = true;
                        }
                        else
                        {
                            is_staff_blink_reverse = false;
                        }
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Lowers incoming damage to 0.3 and marks hits with the breakShield effect while SHW
        /// attack1 plays.
        /// </summary>
        [DoNotRename]
        void EvtBegin_SHW_Shield()
        {
            StartCoroutine(Update_SHW_Shield());
        }
        IEnumerator Update_SHW_Shield()
        {
            BodyCollideDetector m_body = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            m_body.special_beAtkEffect = "breakShield";
            monster.damage_factor = 0.3f;
            float temp = 0;
            // Ends after one second or as soon as the animator leaves attack1, whichever comes
            // first.
            while(temp < 1)
            {
                if(monsterAnim.isNotInState("attack1")) break;
                temp += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Puts back fixed values ("" and 1), not whatever was set before the shield.
            m_body.special_beAtkEffect = "";
            monster.damage_factor = 1f;
        }
        /// <summary>
        /// Spawns eight explosions around the boss on this client: four on the axes at radius 1.2
        /// and four on the diagonals at radius 1.4.
        /// </summary>
        [DoNotRename]
        void EvtStaffBlinkExplosion()
        {
            //近处八爆
            for(int i = 0; i < 360; i += 90)
            {
                Vector2 pos = GetPosForEllipseLike(1.2f, i);
                BornDemonExplosion(pos);
            }
            for(int i = 45; i < 360; i += 90)
            {
                Vector2 pos = GetPosForEllipseLike(1.4f, i);
                BornDemonExplosion(pos);
            }
        }
        /// <summary>
        /// Same pattern as UpdateAttack0. The four melee classes fire attack2 at 3 to 7 units and
        /// the three ranged classes at 1 to 5, all within 0.2 vertically. NONE matches no case and
        /// never fires.
        /// </summary>
        void UpdateAttack2()
        {
            if(cast_attack2_timer > 0)
            {
                cast_attack2_timer -= Time.deltaTime;
                return;
            }
            if(!monsterAnim.isCanAtk() || !monsterAnim.isNotInState("run")) 
            {
                return;
            }
            for(int i = 0; i < attack_target_list.Count; i++)
            {
                int index = Random.Range(0, attack_target_list.Count);
                Creature attack_target = attack_target_list[index];
                if(attack_target == null || !attack_target.IsAlive)
                {
                    continue;
                }
                float distance_x = Mathf.Abs(attack_target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(attack_target.transform.position.y - transform.position.y);
                bool isPass = false;
                switch(m_class)
                {
                    case Evil_Hunter_WeaponType.THW:
                    case Evil_Hunter_WeaponType.SHW:
                    case Evil_Hunter_WeaponType.DB:
                    case Evil_Hunter_WeaponType.SPEAR:
                    {
                        if(distance_x > 3f && distance_x < 7f && distance_y < 0.2f)
                        {
                            isPass = true;
                        }
                        break;
                    }
                    case Evil_Hunter_WeaponType.GUN:
                    case Evil_Hunter_WeaponType.BOW:
                    case Evil_Hunter_WeaponType.STAFF:
                    {
                        if(distance_x > 1f && distance_x < 5f && distance_y < 0.2f)
                        {
                            isPass = true;
                        }
                        break;
                    }
                }
                if(isPass)
                {
                    cast_attack2_timer = cast_attack2_interval*Random.Range(0.8f, 1.2f);
                    turnToTransform(attack_target.transform);
                    cast_attack2_target = attack_target.transform;
                    SetDamageInfo(m_class, Animator.StringToHash("Base Layer.attack2"));
                    monsterAnim.attack2();
                    cast_attack0_timer += 0.3f;
                    cast_attack1_timer += 0.3f;
                    cast_attack3_timer += 0.3f;
                    cast_dashAtk_timer += 0.3f;
                    cast_skill_timer += 0.3f;
                    return;
                }
            }
        }

        /// <summary>
        /// Same pattern, but the bands do not depend on the class, and the band that matches
        /// chooses the explosion type.
        /// </summary>
        void UpdateAttack3()
        {
            if(cast_attack3_timer > 0)
            {
                cast_attack3_timer -= Time.deltaTime;
                return;
            }
            if(!monsterAnim.isCanAtk() || !monsterAnim.isNotInState("run")) 
            {
                return;
            }
            for(int i = 0; i < attack_target_list.Count; i++)
            {
                int index = Random.Range(0, attack_target_list.Count);
                Creature attack_target = attack_target_list[index];
                if(attack_target == null || !attack_target.IsAlive)
                {
                    continue;
                }
                float distance_x = Mathf.Abs(attack_target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(attack_target.transform.position.y - transform.position.y);
                bool isPass = false;
                // Tiers are tested in order, and the first match wins. A gap of (1.5, 0.5) gives
                // Near; (3, 1.5) gives Random; (6, 0.5) gives Sector; (6, 1.5) matches nothing.
                if(distance_x < 2f && distance_y < 1f)
                {
                    isPass = true;
                    explosion_type = ExplosionType.Near;
                }
                else if(distance_x < 4f && distance_y < 2f)
                {
                    isPass = true;
                    explosion_type = ExplosionType.Random;
                }
                else if(distance_x < 7f && distance_y < 1f)
                {
                    isPass = true;
                    explosion_type = ExplosionType.Sector;
                }
                if(isPass)
                {
                    cast_attack3_timer = cast_attack3_interval*Random.Range(0.8f, 1.2f);
                    turnToTransform(attack_target.transform);
                    cast_attack3_target = attack_target.transform;
                    // Saved for the Sector fan, which opens toward the side the target was on when
                    // the attack was chosen.
                    if(attack_target.transform.position.x > transform.position.x)
                    {
                        explosion_dir = 1;
                    }
                    else
                    {
                        explosion_dir = -1;
                    }
                    SetDamageInfo(m_class, Animator.StringToHash("Base Layer.attack3"));
                    monsterAnim.attack3();
                    cast_attack0_timer += 0.3f;
                    cast_attack1_timer += 0.3f;
                    cast_attack2_timer += 0.3f;
                    cast_dashAtk_timer += 0.3f;
                    cast_skill_timer += 0.3f;
                    return;
                }
            }
        }
        /// <summary>
        /// Master-only counter. Every second call switches to a different class, then pushes attack
        /// cooldowns back 0.5 s and the skill back 1 s, giving the new animator time to settle.
        /// </summary>
        [DoNotRename]
        void EvtChangeClass()
        {
            if(!PhotonNetwork.IsMasterClient) return;
            class_step++;
            if(class_step >= 2)
            {
                class_step = 0;
                PickupRandomClass();
                cast_attack0_timer += 0.5f;
                cast_attack1_timer += 0.5f;
                cast_attack2_timer += 0.5f;
                cast_attack3_timer += 0.5f;
                cast_skill_timer += 1f;
            }
        }

        /// <summary>
        /// Master-only. Sends the chosen explosion pattern to every client, the sender included, so
        /// all of them lay it out from the same seed.
        /// </summary>
        [DoNotRename]
        void EvtCastExplosion()
        {
            if(!PhotonNetwork.IsMasterClient) return;
            if(!monster.IsAlive) return;
            // The remainder of a random int modulo 100 gives a seed from -99 to 99.
            int seed = Random.Range(int.MinValue+1, int.MaxValue-1)%100;
            // Seed, type and direction are packed into one Vector3. These small whole numbers
            // survive the float conversion exactly and are cast back to ints on receipt.
            photonView.RPC("OnEventCastExplosion", RpcTarget.All, new Vector3((float)seed, (float)explosion_type, (float)explosion_dir));
        }
        /// <summary>
        /// Received by every client, the master included, and passed straight to the layout
        /// coroutine.
        /// </summary>
        [PunRPC]
        protected void OnEventCastExplosion(Vector3 data)
        {
            StartCoroutine(CastExplosionProcess(data));
        }
        /// <summary>
        /// Rebuilds the explosion layout from the packed data. Reseeding makes every client draw
        /// the same numbers, so Random patterns land in the same places.
        /// </summary>
        IEnumerator CastExplosionProcess(Vector3 data)
        {
            // Reseeds Unity's shared Random generator. Any other code that draws from it
            // afterwards gets values from this sequence too.
            Random.InitState((int)data.x);
            // The index is read into the enum's value array: 0 Near, 1 Random, 2 Sector.
            ExplosionType a_type = ((ExplosionType[])System.Enum.GetValues(typeof(ExplosionType)))[(int)data.y];
            int e_dir = (int)data.z;
            switch(a_type)
            {
                case ExplosionType.Near:
                {
                    //近处八爆
                    for(int i = 0; i < 360; i += 90)
                    {
                        Vector2 pos = GetPosForEllipseLike(1.2f, i);
                        BornDemonExplosion(pos);
                    }
                    yield return new WaitForSeconds(0.15f);
                    for(int i = 45; i < 360; i += 90)
                    {
                        Vector2 pos = GetPosForEllipseLike(1.4f, i);
                        BornDemonExplosion(pos);
                    }
                    yield return new WaitForSeconds(0.15f);
                    //中距八爆
                    for(int i = 0; i < 360; i += 45)
                    {
                        Vector2 pos = GetPosForEllipseLike(2.5f, i);
                        BornDemonExplosion(pos);
                    }
                    yield return new WaitForSeconds(0.15f);
                    for(int i = 0; i < 360; i += 30)
                    {
                        Vector2 pos = GetPosForEllipseLike(3.9f, i);
                        BornDemonExplosion(pos);
                    }
                }
                break;
                case ExplosionType.Random:
                {
                    // Random covers an 11 by 9 grid around the boss with a spacing of 1.5 across
                    // and 0.75 up, reaching ±7.5 and ±3.
                    for(int i = -5; i < 6; i++)
                    {
                        for(int j = -4; j < 5; j++)
                        {
                            // Integer Range(0,100) gives 0 to 99, so "<= 40" keeps each cell with
                            // a 41% chance.
                            if(Random.Range(0, 100) <= 40)
                            {
                                Vector2 pos = transform.position;
                                pos.x += i*1.5f;
                                pos.y += j*0.75f;
                                // Cells outside the arena, widened by 1 sideways and 0.5
                                // vertically, are skipped.
                                if(pos.x < RT_corner.x + 1f 
                                && pos.x > LB_corner.x - 1f 
                                && pos.y < RT_corner.y + 0.5f 
                                && pos.y > LB_corner.y - 0.5f)
                                {
                                    BornDemonExplosion(pos);
                                }
                            }
                        }
                    }
                }
                break;
                case ExplosionType.Sector:
                {
                    // Sector fires seven arcs 0.12 s apart. Arc i holds i explosions at radius 1.2
                    // × i, spread across 60° around the facing axis, for 28 explosions in total.
                    for(int i = 1; i < 8; i++)
                    {
                        for(int j = 0; j < i; j++)
                        {
                            float temp = j - (i-1)/2f;
                            float degree_interval = 60f;
                            if(i != 1)
                            {
                                // Integer division, which is exact here. Arcs 2 to 7 get 60, 30,
                                // 20, 15, 12 and 10 degree steps, so arc 3 sits at -30, 0 and 30
                                // degrees.
                                degree_interval = 60/(i-1);
                            }
                            float degree = temp*degree_interval;
                            // For a target on the left, the angles are mirrored about the vertical
                            // axis. -30 becomes -150, 30 becomes 150 and 0 becomes -180, which
                            // points left.
                            if(e_dir < 0)
                            {
                                if(degree > 0)
                                {
                                    degree = 180 - degree;
                                }
                                else
                                {
                                    degree = -180 - degree;
                                }
                            }
                            Vector2 pos = GetPosForEllipseLike(i*1.2f, degree);
                            BornDemonExplosion(pos);
                        }
                        yield return new WaitForSeconds(0.12f);
                    }
                }
                break;
            }
        }
        /// <summary>
        /// Point at an angle and distance from the boss, with the vertical part halved to make a
        /// flattened ellipse. A distance of 2 at 90° gives the boss position plus (0, 1).
        /// </summary>
        Vector2 GetPosForEllipseLike(float dist, float degree)
        {
            Vector2 pos = transform.position;
            pos.x += dist*Mathf.Cos(degree*Mathf.Deg2Rad);
            pos.y += dist*Mathf.Sin(degree*Mathf.Deg2Rad)*0.5f;
            return pos;
        }
        /// <summary>
        /// Gets the "demon_power_explode" effect from the effects manager, places it, and sets its
        /// damage object as enemy damage.
        /// </summary>
        void BornDemonExplosion(Vector2 born_pos)
        {
            GameObject go = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
            go.transform.position = born_pos;
            DamageInfo go_dmgInfo = go.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Rounded up from 85% of the boss's attack: attack 100 gives 85, attack 7 gives 6
            // (5.95 rounded up).
            go_dmgInfo.damage = Mathf.CeilToInt(monster.propertiesInspector.attack*0.85f);
            go_dmgInfo.tag = "eDamage_collider";
        }

        /// <summary>
        /// Same pattern as UpdateAttack0, but not blocked while running. A run can go straight into
        /// the skill.
        /// </summary>
        void UpdateSkill()
        {
            if(cast_skill_timer > 0)
            {
                cast_skill_timer -= Time.deltaTime;
                return;
            }
            if(!monsterAnim.isCanAtk()) 
            {
                return;
            }
            for(int i = 0; i < attack_target_list.Count; i++)
            {
                int index = Random.Range(0, attack_target_list.Count);
                Creature attack_target = attack_target_list[index];
                if(attack_target == null || !attack_target.IsAlive)
                {
                    continue;
                }
                float distance_x = Mathf.Abs(attack_target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(attack_target.transform.position.y - transform.position.y);
                bool isPass = false;
                if(m_class == Evil_Hunter_WeaponType.THW)
                {
                    if(distance_x > 2f && distance_x < 4f && distance_y < 0.5f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SHW)
                {
                    if(distance_x < 4f && distance_y < 0.5f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.DB)
                {
                    if(distance_x > 1f && distance_x < 2f && distance_y < 0.3f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SPEAR)
                {
                    if(distance_x > 2f && distance_x < 4f && distance_y < 0.2f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.GUN)
                {
                    // GUN, BOW and STAFF skills also need the boss to be at least 0.5 inside the
                    // arena's top and bottom edges.
                    if(distance_x > 2.5f && distance_x < 5.5f && distance_y < 0.3f && transform.position.y < RT_corner.y - 0.5f && transform.position.y > LB_corner.y + 0.5f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.BOW)
                {
                    if(distance_x > 2.5f && distance_x < 5.5f && distance_y < 0.3f && transform.position.y < RT_corner.y - 0.5f && transform.position.y > LB_corner.y + 0.5f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.STAFF)
                {
                    if(distance_x > 2f && distance_x < 6f && distance_y < 0.3f && transform.position.y < RT_corner.y - 0.5f && transform.position.y > LB_corner.y + 0.5f)
                    {
                        isPass = true;
                    }
                }
                if(isPass)
                {
                    cast_skill_timer = cast_skill_interval*Random.Range(0.8f, 1.2f);
                    turnToTransform(attack_target.transform);
                    cast_skill_target = attack_target.transform;
                    // While running, the skill is started by hand: damage data is set now, the
                    // animator crossfades to skill over 0.1 s, and DoAttack is called. Otherwise
                    // monsterAnim.skill() handles it.
                    if(!monsterAnim.isNotInState("run"))
                    {
                        SetDamageInfo(m_class, Animator.StringToHash("Base Layer.skill"));
                        monsterAnim.animator.CrossFade("skill", 0.1f);
                        monster.DoAttack("skill", false);
                    }
                    else
                    {
                        monsterAnim.skill();
                    }
                    // Any move mode is cancelled so the skill is not followed by the rest of a
                    // walk.
                    move_type = MoveType.None;
                    cast_attack0_timer += 0.3f;
                    cast_attack1_timer += 0.3f;
                    cast_attack2_timer += 0.3f;
                    cast_attack3_timer += 0.3f;
                    cast_dashAtk_timer += 0.3f;
                    return;
                }
            }
        }
        /// <summary>
        /// Master-only. Sends one random seed to all clients to lay out the volley.
        /// </summary>
        [DoNotRename]
        void EvtCastArrowsFall()//BOW其弓箭落下
        {
            if(!PhotonNetwork.IsMasterClient) return;
            photonView.RPC("OnEventCastArrowFall", RpcTarget.All, Random.Range(int.MinValue+1, int.MaxValue-1));
        }
        /// <summary>
        /// Lays out up to 30 landing points by rejection sampling, then starts dropping arrows.
        /// Every client runs it with the same seed.
        /// </summary>
        [PunRPC]
        protected void OnEventCastArrowFall(int seed)
        {
            // Reseeds Unity's shared Random so every client draws identical points.
            Random.InitState(seed);
            arrow_pos_list = new List<Vector3>();
            int dir = 1;
            if(Random.Range(0,2) == 0)
            {
                dir = -1;
            }
            int times = 0;
            float max_dist_x = 2.5f;
            float disrance_y = 0.4f;
            int max_count = 30;
            // The volley centres 4 units ahead of the boss in its facing direction.
            Vector3 born_center_pos = new Vector2(transform.position.x + 4*monster.getDir(), transform.position.y);
            do
            {
                // A point in the unit disc, scaled to radius 2.5 and squashed vertically by half,
                // gives an ellipse 5 wide and 2.5 tall around the centre.
                Vector2 insideCircle = Random.insideUnitCircle;
                insideCircle *= max_dist_x;
                insideCircle.y *= 0.5f;
                Vector3 born_p = born_center_pos + (Vector3)insideCircle;
                bool isOK = true;
                // Rejects a point that lies within 0.4 (by MyMath.Distance) of any point already
                // kept.
                for(int i = 0; i < arrow_pos_list.Count; i++)
                {
                    if(MyMath.Distance(born_p, arrow_pos_list[i]) < disrance_y)
                    {
                        isOK = false;
                        break;
                    }
                }
                if(isOK)
                {
                    dir *= -1;
                    arrow_pos_list.Add(born_p);
                    if(arrow_pos_list.Count >= max_count) break;
                }
                // Counts every try, kept or rejected. The loop stops after 101 tries or 30 kept
                // points, whichever comes first.
                times++;
            }while(times <= 100);

            StartCoroutine(CastArrowsFallProcess(seed));
        }
        /// <summary>
        /// Drops one arrow per point, 0.01 to 0.1 s apart.
        /// </summary>
        IEnumerator CastArrowsFallProcess(int seed)
        {
            // Damage is read once, so every arrow in the volley hits equally hard even if
            // m_damageInfo changes midway.
            int damage = m_damageInfo.damage;
            for(int i = 0; i < arrow_pos_list.Count; i++)
            {
                // Reseeding with seed plus index gives each arrow the same delay on every client.
                Random.InitState(seed + i);
                BornArrowFall(arrow_pos_list[i], damage);
                yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
            }
        }
        /// <summary>
        /// Instantiates a fresh arrow under the stage's temporary object layer, with the volley's
        /// damage and the enemy damage tag.
        /// </summary>
        void BornArrowFall(Vector2 born_p, int arrow_damage)
        {
            GameObject go = Instantiate(bow_skill_obj_prefab);
            go.transform.position = born_p;
            go.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            DamageInfo tempinfo = go.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            tempinfo.damage = arrow_damage;
            tempinfo.tag = "eDamage_collider";
        }

        /// <summary>
        /// Same pattern as UpdateAttack0, but only allowed during the run animation. Run mode and
        /// this method together give the charge-and-dash behaviour.
        /// </summary>
        void UpdateDashAtk()
        {
            if(cast_dashAtk_timer > 0)
            {
                cast_dashAtk_timer -= Time.deltaTime;
                return;
            }
            if(monsterAnim.isNotInState("run")) return;
            for(int i = 0; i < attack_target_list.Count; i++)
            {
                int index = Random.Range(0, attack_target_list.Count);
                Creature attack_target = attack_target_list[index];
                if(attack_target == null || !attack_target.IsAlive)
                {
                    continue;
                }
                float distance_x = Mathf.Abs(attack_target.transform.position.x - transform.position.x);
                float distance_y = Mathf.Abs(attack_target.transform.position.y - transform.position.y);
                bool isPass = false;
                // THW and SHW dash at under 2.5, DB under 2 and SPEAR under 3, all within 0.3
                // vertically. The ranged classes never pass.
                if(m_class == Evil_Hunter_WeaponType.THW || m_class == Evil_Hunter_WeaponType.SHW)
                {
                    if(distance_x < 2.5f && distance_y < 0.3f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.DB)
                {
                    if(distance_x < 2f && distance_y < 0.3f)
                    {
                        isPass = true;
                    }
                }
                else if(m_class == Evil_Hunter_WeaponType.SPEAR)
                {
                    if(distance_x < 3f && distance_y < 0.3f)
                    {
                        isPass = true;
                    }
                }
                if(isPass)
                {
                    cast_dashAtk_timer = cast_dashAtk_interval*Random.Range(0.8f, 1.2f);
                    turnToTransform(attack_target.transform);
                    cast_dashAtk_target = attack_target.transform;
                    // Clears the move mode so the dash is not followed by the rest of the run.
                    move_type = MoveType.None;
                    SetDamageInfo(m_class, Animator.StringToHash("Base Layer.dashAttack"));
                    monsterAnim.dashAttack();
                    cast_attack0_timer += 0.3f;
                    cast_attack1_timer += 0.3f;
                    cast_attack2_timer += 0.3f;
                    cast_attack3_timer += 0.3f;
                    cast_skill_timer += 0.3f;
                    return;
                }
            }
        }
        /// <summary>
        /// Each frame, steers the forward dash of the current attack state toward the target stored
        /// when that attack fired. Every change goes to the other clients by RPC, and they apply
        /// the same values.
        /// </summary>
        void UpdateAtkingMove()
        {
            if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                // Only the part of the clip where the monster reports isDashFont is steered.
                if(monster.isDashFont)
                {
                    if(cast_attack0_target != null)
                    {
                        float distance_x = Mathf.Abs(cast_attack0_target.position.x - transform.position.x);
                        switch(m_class)
                        {
                            case Evil_Hunter_WeaponType.THW:
                            case Evil_Hunter_WeaponType.SHW:
                            case Evil_Hunter_WeaponType.DB:
                            case Evil_Hunter_WeaponType.SPEAR:
                            case Evil_Hunter_WeaponType.GUN:
                            case Evil_Hunter_WeaponType.BOW:
                            case Evil_Hunter_WeaponType.STAFF:
                            {
                                Vector2 dir = cast_attack0_target.position - transform.position;
                                // Target already in front and closer than 1.2 horizontally, so the
                                // forward speed drops to zero and the boss stops pushing forward.
                                if(distance_x < 1.2f && dir.x*monster.getDir() > 0)
                                {
                                    // Saves the speed only while it is non-zero, so later frames
                                    // at zero do not overwrite the saved speed with 0.
                                    if(monster.dashFront_speed != 0) last_dashFront_speed = monster.dashFront_speed;
                                    monster.dashFront_speed = 0;
                                    photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                                }
                                else
                                {
                                    // Out of that close zone, the saved speed is restored.
                                    if(0 == monster.dashFront_speed)
                                    {
                                        monster.dashFront_speed = last_dashFront_speed;
                                        photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, last_dashFront_speed);
                                    }
                                    // Vertical gap doubled, horizontal gap signed by facing.
                                    // Facing right with a gap of 2 and 0.5 gives (2, 1)
                                    // normalized, about (0.89, 0.45).
                                    dir.y *= 2f;
                                    monster.dash_dir = new Vector2(monster.getDir()*distance_x, dir.y).normalized;
                                }
                            }
                            break;
                        }
                    }
                    else
                    {
                        // Without a target, the dash goes straight ahead.
                        monster.dash_dir = new Vector2(monster.getDir(), 0);
                    }
                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }
            }
            else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if(monster.isDashFont)
                {
                    // In attack1, the melee classes aim at the target, GUN dashes forward with the
                    // raw vertical gap, and STAFF blinks straight along or against its facing. BOW
                    // has no case and keeps its current dash_dir.
                    if(cast_attack1_target != null)
                    {
                        float distance_x = Mathf.Abs(cast_attack1_target.position.x - transform.position.x);
                        Vector2 dir = cast_attack1_target.position - transform.position;
                        switch(m_class)
                        {
                            case Evil_Hunter_WeaponType.THW:
                            case Evil_Hunter_WeaponType.SHW:
                            case Evil_Hunter_WeaponType.DB:
                            case Evil_Hunter_WeaponType.SPEAR:
                            {
                                monster.dash_dir = new Vector2(monster.getDir()*distance_x, dir.y).normalized;
                            }
                            break;
                            case Evil_Hunter_WeaponType.GUN:
                            {
                                monster.dash_dir = new Vector2(monster.getDir(), dir.y).normalized;
                            }
                            break;
                            case Evil_Hunter_WeaponType.STAFF:
                            {
                                // Backwards when the wall check in UpdateAttack1 set the reverse
                                // flag.
                                if(is_staff_blink_reverse)
                                {
                                    monster.dash_dir = new Vector2(monster.getDir()*-1, 0).normalized;
                                }
                                else
                                {
                                    monster.dash_dir = new Vector2(monster.getDir(), 0).normalized;
                                }
                                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                            }
                            break;
                        }
                    }
                    else
                    {
                        monster.dash_dir = new Vector2(monster.getDir(), 0);
                    }
                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }
                // In the second half of SHW attack1, the boss turns back toward its target if it
                // has been passed.
                if(m_class == Evil_Hunter_WeaponType.SHW)
                {
                    if(monsterAnim.cur_stateInfo.normalizedTime > 0.5f)
                    {
                        if(cast_attack1_target != null)
                        {
                            if((cast_attack1_target.position.x - transform.position.x)*monster.getDir() < 0)
                            {
                                monster.moveHandler.needTurn = true;
                            }
                        }
                    }
                }
            }
            else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                
            }
            else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
            {
                
            }
            else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                // In the skill, melee classes aim the dash at the skill target as in attack0,
                // without the stop zone.
                if(monster.isDashFont)
                {
                    if(cast_skill_target != null)
                    {
                        float distance_x = Mathf.Abs(cast_skill_target.position.x - transform.position.x);
                        switch(m_class)
                        {
                            case Evil_Hunter_WeaponType.THW:
                            case Evil_Hunter_WeaponType.SHW:
                            case Evil_Hunter_WeaponType.DB:
                            case Evil_Hunter_WeaponType.SPEAR:
                            {
                                Vector2 dir = cast_skill_target.position - transform.position;
                                monster.dash_dir = new Vector2(monster.getDir()*distance_x, dir.y).normalized;
                            }
                            break;
                        }
                    }
                    else
                    {
                        monster.dash_dir = new Vector2(monster.getDir(), 0);
                    }
                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }
                // THW also walks at 1.3 × MoveSpeed toward the skill target until it is within
                // 0.7. Distance is measured in both axes here.
                if(m_class == Evil_Hunter_WeaponType.THW)
                {
                    if(cast_skill_target != null)
                    {
                        float distance_x = MyMath.Distance(cast_skill_target.position, transform.position);
                        if(distance_x > 0.7f)
                        {
                            Vector2 temp = cast_skill_target.position - transform.position;
                            temp = temp.normalized*monster.MoveSpeed * 1.3f;
                            monster.moveHandler.offset_x = temp.x;
                            monster.moveHandler.offset_y = temp.y;
                            if(temp.x*monster.getDir() < 0)
                            {
                                monster.moveHandler.needTurn = true;
                            }
                        }
                    }
                }
            }
            else if(monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.dashAttack"))
            {
                // The dash attack aims the same way as the melee skill dash.
                if(monster.isDashFont)
                {
                    if(cast_dashAtk_target != null)
                    {
                        float distance_x = Mathf.Abs(cast_dashAtk_target.position.x - transform.position.x);
                        switch(m_class)
                        {
                            case Evil_Hunter_WeaponType.THW:
                            case Evil_Hunter_WeaponType.SHW:
                            case Evil_Hunter_WeaponType.DB:
                            case Evil_Hunter_WeaponType.SPEAR:
                            {
                                Vector2 dir = cast_dashAtk_target.position - transform.position;
                                monster.dash_dir = new Vector2(monster.getDir()*distance_x, dir.y).normalized;
                            }
                            break;
                        }
                    }
                    else
                    {
                        monster.dash_dir = new Vector2(monster.getDir(), 0);
                    }
                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
                }
            }
        }

        /// <summary>
        /// Once a second, rebuilds the list of living Creatures directly under the hero layer.
        /// Entries can die between rebuilds, so every picker checks IsAlive again.
        /// </summary>
        void UpdateAttackTargetList()
        {
            if(reset_target_list_timer > 0)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }
            reset_target_list_timer = 1f;
            attack_target_list.Clear();
            for(int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature tempC = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if(tempC != null)
                {
                    if(tempC.IsAlive)
                    {
                        attack_target_list.Add(tempC);
                    }
                }
            }
        }
        /// <summary>
        /// Master-only. Chooses uniformly from the six classes other than NONE and the current one,
        /// so the same class never comes twice in a row. The result is sent to all clients.
        /// </summary>
        void PickupRandomClass()
        {
            if(!PhotonNetwork.IsMasterClient) return;
            List<Evil_Hunter_WeaponType> temp_list = new List<Evil_Hunter_WeaponType>();
            Evil_Hunter_WeaponType[] types = (Evil_Hunter_WeaponType[])System.Enum.GetValues(typeof(Evil_Hunter_WeaponType));
            for(int i = 0; i < types.Length; i++)
            {
                if(types[i] == Evil_Hunter_WeaponType.NONE) continue;
                // With SHW active, the draw is among THW, DB, SPEAR, GUN, BOW and STAFF.
                if(types[i] == m_class) continue;
                temp_list.Add(types[i]);
            }
            int r_index = Random.Range(0, temp_list.Count);
            photonView.RPC("OnEventChangeClass", RpcTarget.All, (int)temp_list[r_index]);
        }

        /// <summary>
        /// Applies the class on every client. m_class is set before ChangeClass, so it changes even
        /// when ChangeClass returns early for a dead boss.
        /// </summary>
        [PunRPC]
        protected void OnEventChangeClass(int t_index)
        {
            Debug.LogWarning(transform.name + "     change class " + t_index);
            // Reads the int back through the enum value array, matching the cast in
            // PickupRandomClass.
            Evil_Hunter_WeaponType t_type = ((Evil_Hunter_WeaponType[])System.Enum.GetValues(typeof(Evil_Hunter_WeaponType)))[t_index];
            m_class = t_type;
            ChangeClass(t_type);
        }

        /// <summary>
        /// Swaps the animator to the class's override controller and shows the class's weapons.
        /// Skipped while dead or in the die state, so a late RPC does not restart the animator.
        /// </summary>
        void ChangeClass(Evil_Hunter_WeaponType type)
        {
            if(!monster.IsAlive) return;
            AnimatorStateInfo cur_stateInfo = monsterAnim.animator.GetCurrentAnimatorStateInfo(0);
            if(cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.die"))
            {
                return;
            }
            AnimatorOverrideController ovrd = null;
            m_class = type;
            switch(m_class)
            {
                case Evil_Hunter_WeaponType.THW:
                    ovrd = thw_ovrd;
                    break;
                case Evil_Hunter_WeaponType.SHW:
                    ovrd = shw_ovrd;
                    break;
                case Evil_Hunter_WeaponType.DB:
                    ovrd = db_ovrd;
                    break;
                case Evil_Hunter_WeaponType.SPEAR:
                    ovrd = spear_ovrd;
                    break;
                case Evil_Hunter_WeaponType.GUN:
                    ovrd = gun_ovrd;
                    break;
                case Evil_Hunter_WeaponType.BOW:
                    ovrd = bow_ovrd;
                    break;
                case Evil_Hunter_WeaponType.STAFF:
                    ovrd = staff_ovrd;
                    break;
            }
            // Each change runs on a new instance of the override rather than on the shared asset.
            AnimatorOverrideController ovrd2 = Instantiate(ovrd);
            monsterAnim.animator.runtimeAnimatorController = ovrd2;
            // Rebind resets the animator to the new controller's default state.
            monsterAnim.animator.Rebind();
            ShowClassWeapon(type);
            // The first class change also randomizes the appearance. Later changes keep the same
            // look.
            if(!isHadSetAppearance)
            {
                SetAppearance();
            }
        }

        /// <summary>
        /// Hides all nine weapon pieces, then shows the current class's set: sword and shield for
        /// SHW, two blades for DB, one piece otherwise.
        /// </summary>
        void ShowClassWeapon(Evil_Hunter_WeaponType type)
        {
            thw_weapon.gameObject.SetActive(false);
            shw_weapon.gameObject.SetActive(false);
            shw_shield.gameObject.SetActive(false);
            db_weapon_lhand.gameObject.SetActive(false);
            db_weapon_rhand.gameObject.SetActive(false);
            spear_weapon.gameObject.SetActive(false);
            gun_weapon.gameObject.SetActive(false);
            bow_weapon.gameObject.SetActive(false);
            staff_weapon.gameObject.SetActive(false);
            switch(type)
            {
                case Evil_Hunter_WeaponType.THW:
                    thw_weapon.gameObject.SetActive(true);
                    break;
                case Evil_Hunter_WeaponType.SHW:
                    shw_weapon.gameObject.SetActive(true);
                    shw_shield.gameObject.SetActive(true);
                    break;
                case Evil_Hunter_WeaponType.DB:
                    db_weapon_lhand.gameObject.SetActive(true);
                    db_weapon_rhand.gameObject.SetActive(true);
                    break;
                case Evil_Hunter_WeaponType.SPEAR:
                    spear_weapon.gameObject.SetActive(true);
                    break;
                case Evil_Hunter_WeaponType.GUN:
                    gun_weapon.gameObject.SetActive(true);
                    break;
                case Evil_Hunter_WeaponType.BOW:
                    bow_weapon.gameObject.SetActive(true);
                    break;
                case Evil_Hunter_WeaponType.STAFF:
                    staff_weapon.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Randomizes the human appearance from the seed stored in gameDataMgr and hides the
        /// helmet. It keeps the hand sprites that were there before.
        /// </summary>
        void SetAppearance()
        {
            isHadSetAppearance = true;
            // Captured before ResetAppearent so setHandsAgain can put them back.
            Sprite lhand = transform.Find("noumenon/Lhand").GetComponent<SpriteRenderer>().sprite;
            Sprite rhand = transform.Find("noumenon/Rhand").GetComponent<SpriteRenderer>().sprite;
            StartCoroutine(setHandsAgain(lhand, rhand));
            HumanAppearance m_ha = GetComponent<HumanAppearance>();
            m_ha.ResetAppearent(ddSystem.gameDataMgr.GetEvilHunterAppearanceSeed());
            m_ha.HideHelmet();
        }

        /// <summary>
        /// The parameters hide the lhand_s and rhand_s fields, so the sprites passed in are used.
        /// They are set after two end-of-frame waits and again 0.2 s later, covering appearance
        /// code that may change the hands in between.
        /// </summary>
        IEnumerator setHandsAgain(Sprite lhand_s, Sprite rhand_s)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            transform.Find("noumenon/Lhand").GetComponent<SpriteRenderer>().sprite = lhand_s;
            transform.Find("noumenon/Rhand").GetComponent<SpriteRenderer>().sprite = rhand_s;
            yield return new WaitForSeconds(0.2f);
            transform.Find("noumenon/Lhand").GetComponent<SpriteRenderer>().sprite = lhand_s;
            transform.Find("noumenon/Rhand").GetComponent<SpriteRenderer>().sprite = rhand_s;
        }
        /// <summary>
        /// Shows the helmet that SetAppearance hid.
        /// </summary>
        [DoNotRename]
        void EvtShowHelmet()
        {
            Debug.Log("show boss helmet");
            GetComponent<HumanAppearance>().ShowHelmet();
        }
        /// <summary>
        /// Hides the hair and reapplies the hand sprites from the lhand_s and rhand_s fields.
        /// </summary>
        [DoNotRename]
        void EvtHideHair()
        {
            GetComponent<HumanAppearance>().hideHair();
            StartCoroutine(setHandsAgain(lhand_s, rhand_s));
        }
        /// <summary>
        /// Writes the hard value straight into the boss's own damage object.
        /// </summary>
        [DoNotRename]
        void EvtSetDamageInfoHardValue(int hard_value)
        {
            m_damageInfo.hard_value = hard_value;
        }
        //随类型，状态改变damageInfo数据
        void SetDamageInfo(Evil_Hunter_WeaponType w_t, int action)
        {
            // Sets fields on the ActionData that GetActionDataByAction returns for the given state
            // hash. It is called when the master triggers an attack and, through
            // UpdateSetExtraObj, on every client whenever the animator enters a new state. A hash
            // that matches no branch changes nothing.
            switch(w_t)
            {
                case Evil_Hunter_WeaponType.THW:
                {
                    // THW attack0: slash effect at 0.75 damage, hard value 3, knock back 0.3 and
                    // fall-down distance 1.5. The melee branches below set the same six fields
                    // with their own numbers.
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack0");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 0.75f;
                        ad0.hardValue = 3;
                        ad0.back_dis = 0.3f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1.5f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        MonsterData.ActionData ad1 = monster.GetActionDataByAction("attack1");
                        ad1.attack_effect = "beSlashed";
                        ad1.damage_factor = 1.1f;
                        ad1.hardValue = 5;
                        ad1.back_dis = 0.3f;
                        ad1.damage_width = 0.6f;
                        ad1.fell_down_dis = 1.5f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.dashAttack"))
                    {
                        MonsterData.ActionData add = monster.GetActionDataByAction("dashAttack");
                        add.attack_effect = "beSlashed";
                        add.damage_factor = 1.2f;
                        add.hardValue = 25;
                        add.back_dis = 0.5f;
                        add.damage_width = 0.8f;
                        add.fell_down_dis = 1.5f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        MonsterData.ActionData sa0 = monster.GetActionDataByAction("skill");
                        sa0.attack_effect = "beHit";
                        sa0.damage_factor = 0.8f;
                        sa0.hardValue = 10;
                        sa0.back_dis = 0.4f;
                        sa0.damage_width = 0.6f;
                        sa0.fell_down_dis = 1f;
                    }
                    break;
                }
                case Evil_Hunter_WeaponType.SHW:
                {
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack0");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 0.75f;
                        ad0.hardValue = 3;
                        ad0.back_dis = 0.3f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack1");
                        ad0.attack_effect = "beHit";
                        ad0.damage_factor = 1.1f;
                        ad0.hardValue = 15;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.dashAttack"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("dashAttack");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 1.2f;
                        ad0.hardValue = 25;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.8f;
                        ad0.fell_down_dis = 1.2f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("skill");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 1.3f;
                        ad0.hardValue = 25;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.8f;
                        ad0.fell_down_dis = 1.5f;
                    }
                    break;
                }
                case Evil_Hunter_WeaponType.DB:
                {
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack0");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 0.65f;
                        ad0.hardValue = 3;
                        ad0.back_dis = 0.3f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack1");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 0.8f;
                        ad0.hardValue = 5;
                        ad0.back_dis = 0.3f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.dashAttack"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("dashAttack");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 1.2f;
                        ad0.hardValue = 25;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.8f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("skill");
                        ad0.attack_effect = "beStab";
                        ad0.damage_factor = 1.2f;
                        ad0.hardValue = 25;
                        ad0.back_dis = 0.4f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    break;
                }
                case Evil_Hunter_WeaponType.SPEAR:
                {
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack0");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 0.75f;
                        ad0.hardValue = 4;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack1");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 1f;
                        ad0.hardValue = 8;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.dashAttack"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("dashAttack");
                        ad0.attack_effect = "beSlashed";
                        ad0.damage_factor = 1.2f;
                        ad0.hardValue = 25;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.8f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("skill");
                        ad0.attack_effect = "beStab";
                        ad0.damage_factor = 0.8f;
                        ad0.hardValue = 10;
                        ad0.back_dis = 0.5f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    break;
                }
                // GUN has no dashAttack branch. Its skill sets only the hit effect and a 1.2
                // damage factor.
                case Evil_Hunter_WeaponType.GUN:
                {
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack0");
                        ad0.attack_effect = "beHit";
                        ad0.damage_factor = 0.7f;
                        ad0.hardValue = 3;
                        ad0.back_dis = 0.3f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack1");
                        ad0.attack_effect = "beHit";
                        ad0.damage_factor = 0.8f;
                        ad0.hardValue = 5;
                        ad0.back_dis = 0.4f;
                        ad0.damage_width = 0.6f;
                        ad0.fell_down_dis = 1f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("skill");
                        ad0.attack_effect = "beHit";
                        ad0.damage_factor = 1.2f;
                    }
                    break;
                }
                // BOW and STAFF set only damage factors, and leave effects and knockback as they
                // are.
                case Evil_Hunter_WeaponType.BOW:
                {
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack0");
                        ad0.damage_factor = 0.7f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack1");
                        ad0.damage_factor = 0.8f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("skill");
                        ad0.damage_factor = 0.65f;
                    }
                    break;
                }
                case Evil_Hunter_WeaponType.STAFF:
                {
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack0");
                        ad0.damage_factor = 0.7f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack1");
                        ad0.damage_factor = 0.8f;
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        MonsterData.ActionData ad0 = monster.GetActionDataByAction("skill");
                        ad0.damage_factor = 0.8f;
                    }
                    break;
                }
            }
            // After the class switch, attack2 is set to a damage factor of 1 for every class.
            if(action == Animator.StringToHash("Base Layer.attack2"))
            {
                MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack2");
                ad0.damage_factor = 1f;
            }
            else if(action == Animator.StringToHash("Base Layer.attack3"))
            {
                MonsterData.ActionData ad0 = monster.GetActionDataByAction("attack2");
                ad0.damage_factor = 0.9f;
            }
        }
        /// <summary>
        /// Runs each frame on every client. On an animator state change it sets the extra damage
        /// object and damage data for the new state. lastFrame_action starts at 0 and is saved and
        /// restored.
        /// </summary>
        void UpdateSetExtraObj()
        {
            if(lastFrame_action != monsterAnim.cur_stateInfo.fullPathHash)
            {
                SetExtraObj(m_class, monsterAnim.cur_stateInfo.fullPathHash);
                SetDamageInfo(m_class, monsterAnim.cur_stateInfo.fullPathHash);
            }
            lastFrame_action = monsterAnim.cur_stateInfo.fullPathHash;
        }
        //随类型，状态 显示额外物体
        void SetExtraObj(Evil_Hunter_WeaponType w_t, int action)
        {
            // c_e_obj goes to extra_damageObject; n_e_obj goes to Extra_damageObject_inNet. The
            // STAFF skill is the only action that uses the second.
            GameObject c_e_obj = null;
            GameObject n_e_obj = null;
            switch(w_t)
            {
                case Evil_Hunter_WeaponType.THW:
                    // THW and SPEAR: a class object for attack1 and the pelt object for attack2.
                    if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        c_e_obj = thw_attack1_obj_prefab;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack2"))
                    {
                        c_e_obj = pelt_obj_prefab;
                    }
                    break;
                case Evil_Hunter_WeaponType.SPEAR:
                    if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        c_e_obj = spear_attack_1_obj_prefab;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack2"))
                    {
                        c_e_obj = pelt_obj_prefab;
                    }
                    break;
                case Evil_Hunter_WeaponType.GUN:
                    if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        c_e_obj = gun_skill_obj_prefab;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack2"))//其炸弹炸地
                    {
                        c_e_obj = pelt_bomb_prefab;
                        // The bomb lands 1 unit past the attack2 target, on the side away from the
                        // boss. With the target at x 6 and the boss at x 2, it aims at x 7.
                        if(cast_attack2_target != null)
                        {
                            Vector3 target_pos = cast_attack2_target.position;
                            if(cast_attack2_target.position.x > transform.position.x)
                            {
                                target_pos.x += 1;
                            }
                            else
                            {
                                target_pos.x -= 1;
                            }
                            // BroadcastMessage sends MsgSetupAttackPos to every component on this
                            // GameObject and its children, not only to Extra_DamageObject.
                            GetComponent<Extra_DamageObject>().BroadcastMessage("MsgSetupAttackPos", target_pos);
                        }
                    }
                    break;
                case Evil_Hunter_WeaponType.BOW:
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        c_e_obj = bow_attack0_obj_prefab;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack1"))
                    {
                        c_e_obj = bow_attack1_obj_prefab;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack2"))//其炸弹炸地
                    {
                        c_e_obj = pelt_bomb_prefab;
                        if(cast_attack2_target != null)
                        {
                            Vector3 target_pos = cast_attack2_target.position;
                            if(cast_attack2_target.position.x > transform.position.x)
                            {
                                target_pos.x += 1;
                            }
                            else
                            {
                                target_pos.x -= 1;
                            }
                            GetComponent<Extra_DamageObject>().BroadcastMessage("MsgSetupAttackPos", target_pos);
                        }
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        c_e_obj = bow_skill_obj_prefab;
                    }
                    break;
                case Evil_Hunter_WeaponType.STAFF:
                    if(action == Animator.StringToHash("Base Layer.attack0"))
                    {
                        c_e_obj = staff_attack0_obj_prefab;
                    }
                    else if(action == Animator.StringToHash("Base Layer.attack2"))//其炸弹炸地
                    {
                        c_e_obj = pelt_bomb_prefab;
                        if(cast_attack2_target != null)
                        {
                            Vector3 target_pos = cast_attack2_target.position;
                            if(cast_attack2_target.position.x > transform.position.x)
                            {
                                target_pos.x += 1;
                            }
                            else
                            {
                                target_pos.x -= 1;
                            }
                            GetComponent<Extra_DamageObject>().BroadcastMessage("MsgSetupAttackPos", target_pos);
                        }
                    }
                    else if(action == Animator.StringToHash("Base Layer.skill"))
                    {
                        n_e_obj = staff_skill_obj_prefab;
                    }
                    break;
                // SHW, DB and NONE reach here and get the pelt object on attack2.
                default:
                    if(action == Animator.StringToHash("Base Layer.attack2"))
                    {
                        c_e_obj = pelt_obj_prefab;
                    }
                    break;
            }
            // When nothing is chosen, the previously assigned prefab stays in place.
            if(c_e_obj != null)
            {
                GetComponent<Extra_DamageObject>().extra_damageObject = c_e_obj;
            }
            if(n_e_obj != null)
            {
                GetComponent<Extra_DamageObject>().Extra_damageObject_inNet = n_e_obj;
            }
        }


        /// <summary>
        /// Sets needTurn when t is on the opposite side from the boss's facing. Nothing happens
        /// when the two share the same x.
        /// </summary>
        void turnToTransform(Transform t)
        {
            if(monster.getDir()*(t.position.x - transform.position.x) < 0)
            {
                monster.moveHandler.needTurn = true;
            }
        }

        //以下是剧情代码
        public override void StartAnim()
        {
            base.StartAnim();
            Debug.Log("StartAnim");
            // Started by name so that StopPainting can stop it with StopCoroutine using the same
            // string.
            StartCoroutine("StartAnimProcess");
        }

        /// <summary>
        /// Intro: the heroes walk right for five seconds, the left wall closes, and then boss and
        /// hero lines alternate. After that the boss plays its born animation and the summons may
        /// attack again.
        /// </summary>
        IEnumerator StartAnimProcess()
        {
            float move_timer = 0f;
            foreach(Hero h in ddSystem.heros)
            {
                h.GetComponent<HeroAnim>().move();
            }
            // About 3 units a second for five seconds moves each hero roughly 15 units along local
            // x.
            while(move_timer < 5f)
            {
                move_timer += Time.deltaTime;
                foreach(Hero h in ddSystem.heros)
                {
                    Component t = h;
                    t.GetComponent<HeroAnim>().move();
                    Vector3 pos = t.transform.localPosition;
                    pos.x += 3f*Time.deltaTime;
                    t.transform.localPosition = pos;
                }
                // The run sound is requested every frame of the walk and stopped once the walk
                // ends.
                ddSystem.audioMgr.playSoundEffect(AudioCategory.character_run.ToString(), true, false, true);
                yield return new WaitForEndOfFrame();
            }
            ddSystem.audioMgr.stopSoundEffect(AudioCategory.character_run.ToString());
            foreach(Hero h in ddSystem.heros)
            {
                h.GetComponent<HeroAnim>().idle();
            }
            left_wall_block.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            //对话
            Hero hero_1 = ddSystem.heros[0];
            // Each boss line shows for 3 s. A hero line with the same index follows it for 3 s.
            // With three boss lines and two hero lines the order is boss, hero, boss, hero, boss.
            for(int dialog_index = 0; dialog_index < evilEarlDialog_list.Count;dialog_index++)
            {
                monsterAnim.idle();
                monster.Talking(evilEarlDialog_list[dialog_index][GameSettingMgr.singleton.language], true, false, false);
                yield return new WaitForSeconds(3f);
                monster.EndTalking();
                if(dialog_index < heroDialog_list.Count)
                {
                    hero_1.Talking(heroDialog_list[dialog_index][GameSettingMgr.singleton.language], true, false, false);
                    yield return new WaitForSeconds(3f);
                    hero_1.EndTalking();
                }
            }
            monsterAnim.born();
            StartCoroutine(SetSummonerDoAttack(true));
        }

        public override void StopPainting()
        {
            base.StopPainting();
            // Skip path. It stops the intro coroutine and does what the intro's end would have
            // done: ends talking, closes the left wall, idles the heroes, plays born and lets the
            // summons attack again.
            StopCoroutine("StartAnimProcess");
            monster.EndTalking();
            left_wall_block.gameObject.SetActive(true);
            foreach(Hero h in ddSystem.heros)
            {
                h.EndTalking();
                h.ToIdleState();
            }
            monsterAnim.born();
            StartCoroutine(SetSummonerDoAttack(true));
        }
        /// <summary>
        /// The AI starts half a second after the intro ends.
        /// </summary>
        [DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
            StartCoroutine(DelayStartAI());
        }
        IEnumerator DelayStartAI()
        {
            yield return new WaitForSeconds(0.5f);
            isStartAI = true;
        }
        /// <summary>
        /// After 1.2 s, sets isCanFindTarget on every DinosaurA summon and level-3 ghost armour
        /// under the hero layer.
        /// </summary>
        IEnumerator SetSummonerDoAttack(bool isCanDoAttack)
        {
            yield return new WaitForSeconds(1.2f);
            Transform hero_layer = ddSystem.stageCtrl.cur_stage.hero_layer;
            for(int i = 0; i < hero_layer.childCount; i++)
            {
                Transform t = hero_layer.GetChild(i);
                if(t.GetComponent<AI_CharacterSummon_DinosaurA>())
                {
                    t.GetComponent<AI_CharacterSummon_DinosaurA>().isCanFindTarget = isCanDoAttack;
                }
                if(t.GetComponent<GhostArmourLevel3>())
                {
                    t.GetComponent<GhostArmourLevel3>().isCanFindTarget = isCanDoAttack;
                }
            }
        }
        /// <summary>
        /// Plays the death lines from die_dialog_list, one every 3 s, in the current language.
        /// </summary>
        [DoNotRename]
        void EvilDieTalk()
        {
            StartCoroutine(EvilDieTalkProcess());
        }
        IEnumerator EvilDieTalkProcess()
        {
            // The index is advanced inside the Talking call, which is why the loop header has no
            // step.
            for(int dialog_index = 0; dialog_index < die_dialog_list.Count;)
            {
                monster.Talking(die_dialog_list[dialog_index++][GameSettingMgr.singleton.language], true, false, false);
                yield return new WaitForSeconds(3f);
            }
        }

        /// <summary>
        /// Runs once: it sets the guard, runs the base death handling and plays the die animation.
        /// </summary>
        public override void BossDie()
        {
            if(isBossHadDie)
            {
                return;
            }
            isBossHadDie = true;
            base.BossDie();
            monsterAnim.die();
        }
        /// <summary>
        /// Starts the second phase. The p2 monster's born state is played from 1% of its length,
        /// then the hand-off coroutine runs.
        /// </summary>
        [DoNotRename]
        void EvtTurnToP2()
        {
            evil_hunter_p2_monster.GetComponent<Animator>().Play("born", 0, 0.01f);
            StartCoroutine(TurnToP2Process());
        }
        /// <summary>
        /// After 0.1 s, places the p2 monster just below the boss, facing the same way, and starts
        /// its AI. It then resets the main camera's follow offset, and 0.5 s later parks this boss
        /// at (0,100,0) and switches the boss UI.
        /// </summary>
        IEnumerator TurnToP2Process()
        {
            yield return new WaitForSeconds(0.1f);
            Vector3 spawnP = transform.position;
            spawnP.y -= 0.05f;
            evil_hunter_p2_monster.transform.position = spawnP;
            evil_hunter_p2_monster.changeDir(monster.getDir());
            evil_hunter_p2_monster.GetComponent<AI_Boss_EvilHunter_P2>().StartAI();
            Camera.main.GetComponent<CameraCtrl>().follow_offset = Vector3.zero;
            yield return new WaitForSeconds(0.5f);
            transform.position = new Vector3(0, 100f, 0);
            ChangeBossUI();
        }
        /// <summary>
        /// Points the boss stage controller and the boss UI at the p2 monster. It then sets a 5 s
        /// input recovery timer, lets every living hero be attacked again, and hands input to the
        /// game or the game-over menu.
        /// </summary>
        void ChangeBossUI()
        {
            BossStageCtrl bossStageCtrl = GameObject.Find("BossStageCtrl").GetComponent<BossStageCtrl>();
            List<Monster> m_list = new List<Monster>();
            m_list.Add(evil_hunter_p2_monster);
            UIMgr uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            bossStageCtrl.ChanegBoss(m_list);
            uiMgr.bossUICtrl.ChangeBoss(m_list);
            bossStageCtrl.boss_die_recover_input_timer = 5f;
            for(int i = 0; i < ddSystem.heros.Count; i++)
            {
                if(ddSystem.heros[i].IsAlive)
                {
                    ddSystem.heros[i].SetIsCanBeAttacked(true);
                }
            }
            if(GameSettingMgr.singleton.isGameOver)
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.OverMenu;
            }
            else
            {
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            }
        }
        /// <summary>
        /// Writes the wall state and the AI fields under string keys. RestoreState reads exactly
        /// these keys, so a renamed key must change in both places. Enums are stored as ints.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            if(left_wall_block)
            {
                saveDict.SetAttribute("left_wall_block.activeSelf", left_wall_block.gameObject.activeSelf);
            }
            saveDict.SetAttribute("isBossDied", isBossDied);
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
            saveDict.SetAttribute("isStartAI", isStartAI);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_type", (int)move_type);
            saveDict.SetAttribute("move_type_timer", move_type_timer);
            // Stored as a Vector3 and narrowed back to a Vector2 on restore.
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("move_block_timer", move_block_timer);
            saveDict.SetAttribute("move_level_dist", move_level_dist);
            saveDict.SetAttribute("cast_attack0_timer", cast_attack0_timer);
            saveDict.SetAttribute("cast_attack1_timer", cast_attack1_timer);
            saveDict.SetAttribute("cast_attack2_timer", cast_attack2_timer);
            saveDict.SetAttribute("cast_attack3_timer", cast_attack3_timer);
            saveDict.SetAttribute("explosion_type", (int)explosion_type);
            saveDict.SetAttribute("explosion_dir", explosion_dir);
            saveDict.SetAttribute("class_step", class_step);
            saveDict.SetAttribute("cast_skill_timer", cast_skill_timer);
            saveDict.SetAttribute("cast_dashAtk_timer", cast_dashAtk_timer);
            saveDict.SetAttribute("last_dashFront_speed", last_dashFront_speed);
            saveDict.SetAttribute("is_staff_blink_reverse", is_staff_blink_reverse);
            saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
            saveDict.SetAttribute("isHadSetAppearance", isHadSetAppearance);
            saveDict.SetAttribute("lastFrame_action", lastFrame_action);
            saveDict.SetAttribute("isBossHadDie", isBossHadDie);
            saveDict.SetAttribute("m_class", (int)m_class);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            // Reads back every key SetSaveState writes. The wall is only touched when the
            // reference exists, as on the save side.
            base.RestoreState(saveDict);
            if(left_wall_block)
            {
                saveDict.TryGetAttribute("left_wall_block.activeSelf", out bool left_wall_block_active);
                left_wall_block.gameObject.SetActive(left_wall_block_active);
            }
            saveDict.TryGetAttribute("isBossDied", out isBossDied);
            int temp_m_state;
            saveDict.TryGetAttribute("m_state", out temp_m_state);
            // Enums come back through int casts. Their order and numbering must not change between
            // save and load.
            m_state = (Evil_Hunter_State)temp_m_state;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
            saveDict.TryGetAttribute("isStartAI", out isStartAI);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            int temp_move_type;
            saveDict.TryGetAttribute("move_type", out temp_move_type);
            move_type = (MoveType)temp_move_type;
            saveDict.TryGetAttribute("move_type_timer", out move_type_timer);
            saveDict.TryGetAttribute("move_2_p", out Vector3 temp_2_p);
            move_2_p = temp_2_p;
            saveDict.TryGetAttribute("move_block_timer", out move_block_timer);
            saveDict.TryGetAttribute("move_level_dist", out move_level_dist);
            saveDict.TryGetAttribute("cast_attack0_timer", out cast_attack0_timer);
            saveDict.TryGetAttribute("cast_attack1_timer", out cast_attack1_timer);
            saveDict.TryGetAttribute("cast_attack2_timer", out cast_attack2_timer);
            saveDict.TryGetAttribute("cast_attack3_timer", out cast_attack3_timer);
            int temp_explosion_type;
            saveDict.TryGetAttribute("explosion_type", out temp_explosion_type);
            explosion_type = (ExplosionType)temp_explosion_type;
            saveDict.TryGetAttribute("explosion_dir", out explosion_dir);
            saveDict.TryGetAttribute("class_step", out class_step);
            saveDict.TryGetAttribute("cast_skill_timer", out cast_skill_timer);
            saveDict.TryGetAttribute("cast_dashAtk_timer", out cast_dashAtk_timer);
            saveDict.TryGetAttribute("last_dashFront_speed", out last_dashFront_speed);
            saveDict.TryGetAttribute("is_staff_blink_reverse", out is_staff_blink_reverse);
            saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
            saveDict.TryGetAttribute("isHadSetAppearance", out isHadSetAppearance);
            saveDict.TryGetAttribute("lastFrame_action", out lastFrame_action);
            saveDict.TryGetAttribute("isBossHadDie", out isBossHadDie);
            int class_value;
            saveDict.TryGetAttribute("m_class", out class_value);
            m_class = (Evil_Hunter_WeaponType)class_value;
            // Restoring replays the class change so the animator controller and weapon visuals
            // match the restored m_class. It does nothing if the boss is dead or no class was
            // picked yet.
            if(m_class != Evil_Hunter_WeaponType.NONE) ChangeClass(m_class);
        }
    }
}
