/*
 * Drives a boss monster through an intro sequence, a Ready/Rest/Battle cycle and four timed
 * skills. Update checks the defence window on every client. After that, only the Photon master
 * client decides: it either waits for a hero to come near or alternates Battle (repositioning and
 * chasing through UpdateBattleMove) with short Rest pauses. Each UpdateCast method counts down its
 * own cooldown and starts an animation against a random entry of attack_target_list.
 * UpdateAtkingMove then reads the animator's current state to steer the body during whichever
 * skill is playing. SetSaveState and RestoreState write and read the timers and flags by key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    public class AI_Boss_GhostGeneral : BossAI
    {
        /// <summary>
        /// Lower-left and upper-right corners of the arena. Start builds move_points_list from
        /// them, getSuitMoveP falls back to their midpoint, and the dash stops pushing outward once
        /// the boss is 1.5 units past either x edge.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;

        DDSystem ddSystem;

        private Monster monster;
        private MonsterAnim monsterAnim;

        /// <summary>
        /// Detector on the child named noumenon; UpdateCheckDefence sets its hit effect every
        /// frame.
        /// </summary>
        BodyCollideDetector m_bodyCollideDetector;

        /// <summary>
        /// Ready waits for first contact. Rest and Battle alternate, each ending when m_state_timer
        /// drops below zero or when a back-off in UpdateBattleMove forces Rest.
        /// </summary>
        enum GhostGeneral_State
        {
            Ready,
            Rest,
            Battle,
            Rampage,
        }
        GhostGeneral_State m_state;
        float m_state_timer;
        /// <summary>
        /// Latched true on the first frame the monster is found dead; from then on Update only runs
        /// the defence check.
        /// </summary>
        bool isBossDied;

        /// <summary>
        /// Grid of candidate standing points built once in Start and read only by getSuitMoveP.
        /// </summary>
        List<Vector2> move_points_list;
        /// <summary>
        /// Living creatures under the hero layer, rebuilt once per second by
        /// UpdateAttackTargetList; all four skill casters draw their targets from it.
        /// </summary>
        List<Creature> attack_target_list;

        public List<DictionaryOfGameLanguageAndString> m_startDialog;
        int m_currentStartDialogIndex;
        /// <summary>
        /// Returns the current intro line in the configured language and advances the index, so
        /// callers check IsEndStartDialog first. The index is saved, so a restored intro resumes at
        /// the next unread line.
        /// </summary>
        string NextStartDialog()
        {
            return m_startDialog[m_currentStartDialogIndex++][GameSettingMgr.singleton.language];
        }
        bool IsEndStartDialog()
        {
            if (m_currentStartDialogIndex >= m_startDialog.Count)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Set by StartAnim so StopPainting knows whether the born animation and shake were already
        /// played.
        /// </summary>
        bool isHadStartAnim;

        /// <summary>
        /// Hero chased in Battle; re-evaluated every 1 to 2 seconds by UpdateBattleMove.
        /// </summary>
        Transform move_target;
        float reset_move_target_timer;
        /// <summary>
        /// Standing point picked by getSuitMoveP; isMoveToP stays true until the boss is within 0.2
        /// of it by DistanceYHalf.
        /// </summary>
        Vector2 move_2_p;
        bool isMoveToP;
        /// <summary>
        /// While isMoveAway is set, the boss backs off horizontally from move_target until
        /// moveAway_timer runs out.
        /// </summary>
        bool isMoveAway;
        float moveAway_timer;

        /// <summary>
        /// Each skill has a countdown timer and a base interval. A timer only ticks while its
        /// UpdateCast method is called, which happens in Rest and Battle, not in Ready.
        /// </summary>
        float cast_shockwave_timer;
        float cast_shockwave_interval;

        Transform cast_shockwave_target;

        float cast_defence_timer;
        float cast_defence_interval;
        Transform cast_defence_target;

        /// <summary>
        /// Rolled on each defence cast; when true, the skill ends in a counterattack inside
        /// UpdateAtkingMove.
        /// </summary>
        bool isNeedDefenceAtkBack;

        float cast_dash_timer;
        float cast_dash_interval;
        Transform cast_dash_target;
        /// <summary>
        /// Direction to the dash target captured at cast time. The dash follows this fixed vector
        /// even if the target moves.
        /// </summary>
        Vector2 dash_dir;

        float cast_triple_atk_timer;
        float cast_triple_atk_interval;
        Transform cast_triple_atk_target;

        float reset_target_list_timer;

        /// <summary>
        /// Starts true so the first Battle frame with a target picks a standing point.
        /// </summary>
        bool isNeedResetMoveP = true;

        /// <summary>
        /// Initial cooldowns are rolled from the unscaled base intervals. Each skill therefore
        /// becomes ready within 4, 4, 6 or 10 seconds of its caster first running, while every
        /// later cooldown uses the scaled interval.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            // Both lookups are by object name and run once, so the scene object named system and
            // the child named noumenon must exist before Start.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            m_bodyCollideDetector = transform.Find("noumenon").GetComponent<BodyCollideDetector>();
            monsterAnim.unactivated();

            move_points_list = new List<Vector2>();
            // Steps by 1 from the lower-left corner, both ends inclusive. For example, LB (0,0)
            // and RT (2,1) give six points: (0,0), (0,1), (1,0), (1,1), (2,0) and (2,1).
            for (float i = LB_corner.x; i <= RT_corner.x; i++)
                for (float j = LB_corner.y; j <= RT_corner.y; j++)
                    move_points_list.Add(new Vector2(i, j));

            attack_target_list = new List<Creature>();


            cast_shockwave_interval = 4;
            cast_triple_atk_interval = 4;
            cast_defence_interval = 6;
            cast_dash_interval = 10;

            cast_shockwave_timer = Random.Range(0, cast_shockwave_interval);
            cast_triple_atk_timer = Random.Range(0, cast_triple_atk_interval);
            cast_defence_timer = Random.Range(0, cast_defence_interval);
            cast_dash_timer = Random.Range(0, cast_dash_interval);

            // Scales by the global cooldown setting. With CD_Interval 1.5 the shockwave interval
            // becomes 6, and Nightmare then cuts it to 4.8. The triple attack is not part of the
            // Nightmare reduction.
            cast_shockwave_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_triple_atk_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_defence_interval *= GameSettingMgr.singleton.CD_Interval;
            cast_dash_interval *= GameSettingMgr.singleton.CD_Interval;
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                cast_shockwave_interval *= 0.8f;
                cast_defence_interval *= 0.8f;
                cast_dash_interval *= 0.8f;
            }
        }
        public override void StartAnim()
        {
            base.StartAnim();
            isHadStartAnim = true;

            // Started by name so StopPainting can stop it with StopCoroutine and the same string.
            StartCoroutine("StartAnimProcess");
        }

        /// <summary>
        /// Intro timeline: born at 0 s, shake at 0.5 s, then from 2 s one dialog line every 2
        /// seconds, then attack0. With three lines, attack0 starts 8 seconds after the coroutine
        /// begins.
        /// </summary>
        IEnumerator StartAnimProcess()
        {
            monsterAnim.born();
            yield return new WaitForSeconds(0.5f);

            ddSystem.camCtrl.Shake(0.5f, 0.05f);
            ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);

            yield return new WaitForSeconds(1.5f);

            while (!IsEndStartDialog())
            {
                monster.Talking(NextStartDialog());
                yield return new WaitForSeconds(2);
            }
            monster.EndTalking();

            monsterAnim.attack0();
        }

        /// <summary>
        /// Ends the intro early by stopping the coroutine and clearing the speech bubble. If the
        /// intro never started, it plays the born animation and shake directly.
        /// </summary>
        public override void StopPainting()
        {
            base.StopPainting();
            StopCoroutine("StartAnimProcess");
            monster.EndTalking();

            if (!isHadStartAnim)
            {
                monsterAnim.born();
                ddSystem.camCtrl.Shake(0.5f, 0.05f);
                ddSystem.joystickCtrl.SoftShakeJoystick(0.5f);
            }
        }

        public override void BossDie()
        {
            base.BossDie();
            monsterAnim.die();
            StartCoroutine(DropSoul_UnlockItem());
        }
        /// <summary>
        /// The soul drops 1.8 seconds after death and the items unlock 2 seconds later, 3.8 seconds
        /// in total.
        /// </summary>
        IEnumerator DropSoul_UnlockItem()
        {
            yield return new WaitForSeconds(1.8f);
            monster.SoulDrop();

            yield return new WaitForSeconds(2f);
            monster.ItemUnLock();
        }

        void Update()
        {
            if (!photonView.isActived)
                return;
            // The defence window is evaluated before the death and master-client checks. This lets
            // every client apply the damage factor and hit effect from its own animator state,
            // even after death.
            UpdateCheckDefence();
            if (isBossDied)
                return;
            if (!monster.IsAlive)
            {
                isBossDied = true;
                return;
            }
            // State changes, skill casts and movement below run only on the master client.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // Decisions pause while ddSystem reports the heroes dead.
            if (ddSystem.isHerosDie())
                return;
            // Leaves Ready once any hero is within 12 units horizontally or the boss has taken
            // damage. The first Battle then lasts 3 to 10 seconds.
            if (m_state == GhostGeneral_State.Ready)
            {
                foreach (Hero hero in ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12f)
                    {
                        m_state = GhostGeneral_State.Battle;
                        m_state_timer = UnityEngine.Random.Range(3f, 10f);
                        break;
                    }
                }
                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    m_state = GhostGeneral_State.Battle;
                    m_state_timer = Random.Range(3f, 10f);
                }
            }
            else if (m_state == GhostGeneral_State.Rest)
            {
                // In Rest the boss stands idle but can still cast skills. After 0.5 to 1.5 seconds
                // it returns to Battle.
                monsterAnim.idle();
                UpdateCastShockwave();
                UpdateCastDefence();
                UpdateCastTripleAtk();
                UpdateCastDash();

                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0)
                {
                    m_state = GhostGeneral_State.Battle;
                    m_state_timer = Random.Range(3f, 10f);
                }
            }
            else if (m_state == GhostGeneral_State.Battle)
            {
                // Battle combines chasing with skill casts. When its timer runs out it drops to a
                // 0.5 to 1.5 second Rest.
                UpdateBattleMove();
                UpdateCastShockwave();
                UpdateCastDefence();
                UpdateCastTripleAtk();
                UpdateCastDash();

                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0)
                {
                    m_state = GhostGeneral_State.Rest;
                    m_state_timer = Random.Range(0.5f, 1.5f);
                }
            }

            // These run in every state, Ready included. The target list stays fresh, and a skill
            // already playing keeps its movement after the state changes.
            UpdateAttackTargetList();
            UpdateAtkingMove();
        }
        void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            // Retargets when the 1 to 2 second timer expires or no target is held. A dead target
            // is dropped only on timer expiry. With no target, the nearest hero is taken;
            // otherwise a random hero discovered within 6 may replace the current one, which is
            // kept if none is found.
            if (reset_move_target_timer < 0 || move_target == null)
            {
                if (reset_move_target_timer < 0 && move_target != null)
                {
                    Creature creature = move_target.GetComponent<Creature>();
                    if (creature != null && !creature.IsAlive)
                        move_target = null;
                }
                reset_move_target_timer = Random.Range(1f, 2f);
                if (move_target == null)
                    move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                else
                {
                    Transform nearbyHero = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform, 6);
                    if (nearbyHero != null)
                        move_target = nearbyHero;
                }
            }
            if (move_target == null)
            {
                return;
            }

            if (isNeedResetMoveP)
            {
                isNeedResetMoveP = false;
                isMoveToP = true;
                // Asks for a point under 8 from the target and over 4 from the boss.
                move_2_p = getSuitMoveP(move_target, 8f, 4f);
            }

            // Movement offsets are only written when monsterAnim.move() returns true.
            if (monsterAnim.move())
            {
                if (isMoveToP)
                {
                    Vector2 offset = move_2_p - (Vector2)transform.position;
                    // Weighting y by 4 before normalizing tilts the path toward closing the
                    // vertical gap. An offset of (4,1) becomes (4,4), giving equal x and y speed
                    // at 1.2 times MoveSpeed.
                    offset.y *= 4;
                    offset = offset.normalized * monster.MoveSpeed * 1.2f;
                    monster.moveHandler.offset_x = offset.x;
                    monster.moveHandler.offset_y = offset.y;

                    // Requests a turn when the sign of the target's horizontal gap disagrees with
                    // getDir(), so the boss keeps facing the target while walking to the point.
                    if ((move_target.position.x - transform.position.x) * monster.getDir() < 0)
                        monster.moveHandler.needTurn = true;

                    if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                        isMoveToP = false;
                }

                else
                {
                    float dis = MyMath.DistanceYHalf(move_target.position, transform.position);
                    float dis_x = Mathf.Abs(move_target.position.x - transform.position.x);
                    float dis_y = Mathf.Abs(move_target.position.y - transform.position.y);

                    if (isMoveAway)
                    {
                        Vector2 offset = move_target.position - transform.position;
                        // Negating only x sends the boss away from the target horizontally.
                        // Tripling y still draws it toward the target's row.
                        offset.x *= -1;
                        offset.y *= 3;
                        offset = offset.normalized * monster.MoveSpeed;
                        monster.moveHandler.offset_x = offset.x;
                        monster.moveHandler.offset_y = offset.y;
                        if ((move_target.position.x - transform.position.x) * monster.getDir() < 0)
                            monster.moveHandler.needTurn = true;

                        moveAway_timer -= Time.deltaTime;
                        // When the back-off ends, the boss rests for 0.5 to 1.5 seconds, which
                        // also cuts the current Battle phase short.
                        if (moveAway_timer < 0)
                        {
                            isMoveAway = false;
                            m_state = GhostGeneral_State.Rest;
                            m_state_timer = Random.Range(0.5f, 1.5f);
                        }
                    }
                    else
                    {
                        Vector2 offset = move_target.position - transform.position;
                        offset.y *= 4;
                        offset = offset.normalized * monster.MoveSpeed;
                        monster.moveHandler.offset_x = offset.x;
                        monster.moveHandler.offset_y = offset.y;
                        if ((move_target.position.x - transform.position.x) * monster.getDir() < 0)
                            monster.moveHandler.needTurn = true;

                        // Triggers when the boss is too close (dis under 2) or the vertical gap
                        // exceeds the horizontal one. Random.Range(0,10) yields 0 to 9, so values
                        // 0 to 4 pick a new standing point (an even chance); otherwise the boss
                        // backs off for 0.5 to 1 second.
                        if (dis < 2 || dis_x < dis_y)
                        {
                            if (Random.Range(0, 10) < 5)
                                isNeedResetMoveP = true;
                            else
                            {
                                isMoveAway = true;
                                moveAway_timer = Random.Range(0.5f, 1);
                            }
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Tries up to 10 random grid points, which may repeat. It returns the first point that is
        /// within away_2_target_max of the target but farther than 3 from it, farther than
        /// away_2_self_min from the boss, and offset from the target more in x than y. Otherwise it
        /// returns the arena centre, e.g. (5,2) for corners (0,0) and (10,4).
        /// </summary>
        Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 center = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
            for (int i = 0; i < 10; i++)
            {
                int ran = Random.Range(0, move_points_list.Count);
                Vector2 p = move_points_list[ran];

                float dis_target = MyMath.DistanceYHalf(target.position, p);
                float dis_self = MyMath.DistanceYHalf(transform.position, p);
                float dis_target_x = Mathf.Abs(target.position.x - p.x);
                float dis_target_y = Mathf.Abs(target.position.y - p.y);
                if (dis_target < away_2_target_max && dis_target > 3 && dis_self > away_2_self_min && dis_target_x > dis_target_y)
                    return p;
            }
            Debug.Log("boss to center");
            return center;
        }

        /// <summary>
        /// Counts the cooldown down first. Once the animator allows an attack, it makes as many
        /// random draws as the list has entries, so an entry may be drawn twice or missed. It casts
        /// attack0 on the first living creature 1.5 to 7 away in x and under 0.8 in y. If no draw
        /// qualifies, the timer stays at or below zero and the check repeats next frame.
        /// </summary>
        void UpdateCastShockwave()
        {
            if (cast_shockwave_timer > 0)
            {
                cast_shockwave_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanAtk())
                return;
            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int ran = Random.Range(0, attack_target_list.Count);
                Creature creature = attack_target_list[ran];
                if (creature != null && creature.IsAlive)
                {
                    float dis_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    float dis_y = Mathf.Abs(creature.transform.position.y - transform.position.y);

                    if (dis_x > 1.5 && dis_x < 7 && dis_y < 0.8)
                    {
                        // The next cooldown is the interval times 0.8 to 1.2. With an interval of
                        // 4 that is 3.2 to 4.8 seconds.
                        cast_shockwave_timer = cast_shockwave_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        monsterAnim.attack0();
                        cast_shockwave_target = creature.transform;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same draw scheme as the shockwave, with a band of 2 to 7 in x and under 1 in y.
        /// It plays skill, whose middle section UpdateCheckDefence treats as a guard.
        /// </summary>
        void UpdateCastDefence()
        {
            if (cast_defence_timer > 0)
            {
                cast_defence_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanAtk())
                return;
            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int ran = Random.Range(0, attack_target_list.Count);
                Creature creature = attack_target_list[ran];
                if (creature != null && creature.IsAlive)
                {
                    float dis_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    float dis_y = Mathf.Abs(creature.transform.position.y - transform.position.y);

                    if (dis_x > 2 && dis_x < 7 && dis_y < 1)
                    {
                        cast_defence_timer = cast_defence_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        monsterAnim.skill();
                        cast_defence_target = creature.transform;

                        // Values 0 to 6 out of 0 to 9 give a 70 percent counterattack chance.
                        if (Random.Range(0, 10) < 7)
                            isNeedDefenceAtkBack = true;
                        else
                            isNeedDefenceAtkBack = false;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same draw scheme with a band of 4 to 10 in x and under 1 in y. It plays attack3
        /// and records the direction the dash will follow.
        /// </summary>
        void UpdateCastDash()
        {
            if (cast_dash_timer > 0)
            {
                cast_dash_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanAtk())
                return;
            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int ran = Random.Range(0, attack_target_list.Count);
                Creature creature = attack_target_list[ran];
                if (creature != null && creature.IsAlive)
                {
                    float dis_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    float dis_y = Mathf.Abs(creature.transform.position.y - transform.position.y);

                    if (dis_x > 4 && dis_x < 10 && dis_y < 1)
                    {
                        cast_dash_timer = cast_dash_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        monsterAnim.attack3();
                        cast_dash_target = creature.transform;
                        dash_dir = creature.transform.position - transform.position;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the tightest band, 1 to 3 in x and under 0.7 in y, and plays attack2.
        /// </summary>
        void UpdateCastTripleAtk()
        {
            if (cast_triple_atk_timer > 0)
            {
                cast_triple_atk_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanAtk())
                return;
            for (int i = 0; i < attack_target_list.Count; i++)
            {
                int ran = Random.Range(0, attack_target_list.Count);
                Creature creature = attack_target_list[ran];
                if (creature != null && creature.IsAlive)
                {
                    float dis_x = Mathf.Abs(creature.transform.position.x - transform.position.x);
                    float dis_y = Mathf.Abs(creature.transform.position.y - transform.position.y);

                    if (dis_x > 1 && dis_x < 3 && dis_y < 0.7f)
                    {
                        cast_triple_atk_timer = cast_triple_atk_interval * Random.Range(0.8f, 1.2f);
                        turnToTransform(creature.transform);
                        monsterAnim.attack2();
                        cast_triple_atk_target = creature.transform;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds at most once per second from the direct children of the hero layer, keeping
        /// only children with a living Creature component. The first call rebuilds at once because
        /// the timer starts at zero.
        /// </summary>
        void UpdateAttackTargetList()
        {
            if (reset_target_list_timer > 0)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }
            reset_target_list_timer = 1;
            attack_target_list.Clear();
            for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature creature = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (creature != null && creature.IsAlive)
                {
                    attack_target_list.Add(creature);
                }
            }
        }

        /// <summary>
        /// Steers by the animator's current state rather than by which caster fired, so it also
        /// acts on states entered by other means.
        /// </summary>
        void UpdateAtkingMove()
        {
            // During the first half of attack0 the boss holds a band of 3 to 4 from the shockwave
            // target. It approaches at half speed beyond 4, retreats at 0.7 speed inside 3, and
            // leaves the offsets untouched in between.
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                if (monsterAnim.cur_stateInfo.normalizedTime < 0.5f)
                {
                    if (cast_shockwave_target != null)
                    {
                        float dis = MyMath.DistanceYHalf(cast_shockwave_target.position, transform.position);
                        if (dis > 4)
                        {
                            Vector2 offset = cast_shockwave_target.position - transform.position;
                            offset.y *= 2;
                            offset = offset.normalized * monster.MoveSpeed * 0.5f;

                            monster.moveHandler.offset_x = offset.x;
                            monster.moveHandler.offset_y = offset.y;
                        }
                        else if (dis < 3)
                        {
                            Vector2 offset = cast_shockwave_target.position - transform.position;
                            offset.x *= -1;
                            offset.y *= 2;
                            offset = offset.normalized * monster.MoveSpeed * 0.7f;

                            monster.moveHandler.offset_x = offset.x;
                            monster.moveHandler.offset_y = offset.y;
                        }

                        if ((cast_shockwave_target.position.x - transform.position.x) * monster.getDir() < 0)
                            monster.moveHandler.needTurn = true;
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                // The skill band is 2.7 to 3.5, both directions at half speed, and it applies for
                // the whole state rather than only the first half.
                if (cast_defence_target != null)
                {
                    float dis = MyMath.DistanceYHalf(cast_defence_target.position, transform.position);
                    if (dis > 3.5)
                    {
                        Vector2 offset = cast_defence_target.position - transform.position;
                        offset.y *= 2;
                        offset = offset.normalized * monster.MoveSpeed * 0.5f;

                        monster.moveHandler.offset_x = offset.x;
                        monster.moveHandler.offset_y = offset.y;
                    }
                    else if (dis < 2.7)
                    {
                        Vector2 offset = cast_defence_target.position - transform.position;
                        offset.x *= -1;
                        offset.y *= 2;
                        offset = offset.normalized * monster.MoveSpeed * 0.5f;

                        monster.moveHandler.offset_x = offset.x;
                        monster.moveHandler.offset_y = offset.y;
                    }

                    if ((cast_defence_target.position.x - transform.position.x) * monster.getDir() < 0)
                        monster.moveHandler.needTurn = true;

                    // The counterattack fires between 60 and 80 percent of the skill, only within
                    // 3.5 and never during a transition. Cross-fading to attack1 starts a
                    // transition out of skill, so the IsInTransition check keeps it from firing
                    // again on the next frames.
                    if (isNeedDefenceAtkBack)
                        if (!monsterAnim.animator.IsInTransition(0))
                            if (monsterAnim.cur_stateInfo.normalizedTime > 0.6f && monsterAnim.cur_stateInfo.normalizedTime < 0.8f)
                            {
                                if (dis < 3.5)
                                {
                                    monsterAnim.animator.CrossFade("attack1", 0.1f);
                                    monster.DoAttack("attack1");
                                }
                            }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                // During the first half of attack2 the band is 2 to 3: approach at half speed,
                // retreat at 0.7 speed.
                if (monsterAnim.cur_stateInfo.normalizedTime < 0.5f)
                {
                    if (cast_triple_atk_target != null)
                    {
                        float dis = MyMath.DistanceYHalf(cast_triple_atk_target.position, transform.position);
                        if (dis > 3)
                        {
                            Vector2 offset = cast_triple_atk_target.position - transform.position;
                            offset.y *= 2;
                            offset = offset.normalized * monster.MoveSpeed * 0.5f;

                            monster.moveHandler.offset_x = offset.x;
                            monster.moveHandler.offset_y = offset.y;

                            return;
                        }
                        else if (dis < 2)
                        {
                            Vector2 offset = cast_triple_atk_target.position - transform.position;
                            offset.x *= -1;
                            offset.y *= 2;
                            offset = offset.normalized * monster.MoveSpeed * 0.7f;

                            monster.moveHandler.offset_x = offset.x;
                            monster.moveHandler.offset_y = offset.y;

                            return;
                        }
                    }
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
            {
                // The dash winds up at half speed along dash_dir for the first 30 percent, then
                // lunges at 2.5 times speed until 90 percent. Horizontal motion is zeroed once the
                // boss is more than 1.5 units past an arena edge and still heading outward; y
                // motion continues.
                if (monsterAnim.cur_stateInfo.normalizedTime < 0.3f)
                {
                    Vector2 offset = dash_dir;
                    offset.y *= 2f;
                    offset = offset.normalized * monster.MoveSpeed * 0.5f;

                    if (transform.position.x < LB_corner.x - 1.5f && offset.x < 0)
                        offset.x = 0;
                    else if (transform.position.x > RT_corner.x + 1.5f && offset.x > 0)
                        offset.x = 0;
                    monster.moveHandler.offset_x = offset.x;
                    monster.moveHandler.offset_y = offset.y;

                    // Facing is corrected only during the wind-up, so the lunge never turns the
                    // boss.
                    if ((offset.x * monster.getDir()) < 0)
                        monster.moveHandler.needTurn = true;
                }
                else if (monsterAnim.cur_stateInfo.normalizedTime < 0.9f)
                {
                    Vector2 offset = dash_dir;
                    offset.y *= 2f;
                    offset = offset.normalized * monster.MoveSpeed * 2.5f;

                    if (transform.position.x < LB_corner.x - 1.5f && offset.x < 0)
                        offset.x = 0;
                    else if (transform.position.x > RT_corner.x + 1.5f && offset.x > 0)
                        offset.x = 0;
                    monster.moveHandler.offset_x = offset.x;
                    monster.moveHandler.offset_y = offset.y;
                }
            }
        }

        /// <summary>
        /// Between 22 and 80 percent of the skill animation, incoming damage is halved and hits use
        /// the breakShield effect. At any other time, including other states, both are reset to
        /// normal each frame.
        /// </summary>
        void UpdateCheckDefence()
        {
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                if (monsterAnim.cur_stateInfo.normalizedTime > 0.22f && monsterAnim.cur_stateInfo.normalizedTime < 0.8f)
                {
                    m_bodyCollideDetector.special_beAtkEffect = "breakShield";
                    monster.damage_factor = 0.5f;
                    return;
                }
            }
            m_bodyCollideDetector.special_beAtkEffect = "";
            monster.damage_factor = 1;
        }

        /// <summary>
        /// Requests a turn only when t lies on the side opposite getDir(); a target at the same x
        /// leaves facing unchanged.
        /// </summary>
        void turnToTransform(Transform t)
        {
            if (monster.getDir() * (t.position.x - transform.position.x) < 0)
                monster.moveHandler.needTurn = true;
        }




        /// <summary>
        /// Writes the decision state by key, with the Vector2 fields widened to Vector3.
        /// Transforms, the target list and the intervals are not written. The intervals are
        /// recomputed in Start, and targets are picked again by the update methods.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
            saveDict.SetAttribute("isBossDied", isBossDied);
            saveDict.SetAttribute("m_currentStartDialogIndex", m_currentStartDialogIndex);
            saveDict.SetAttribute("isHadStartAnim", isHadStartAnim);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("isNeedResetMoveP", isNeedResetMoveP);
            saveDict.SetAttribute("isMoveToP", isMoveToP);
            saveDict.SetAttribute("isMoveAway", isMoveAway);
            saveDict.SetAttribute("moveAway_timer", moveAway_timer);
            saveDict.SetAttribute("cast_shockwave_timer", cast_shockwave_timer);
            saveDict.SetAttribute("cast_defence_timer", cast_defence_timer);
            saveDict.SetAttribute("isNeedDefenceAtkBack", isNeedDefenceAtkBack);
            saveDict.SetAttribute("cast_dash_timer", cast_dash_timer);
            saveDict.SetAttribute("dash_dir", (Vector3)dash_dir);
            saveDict.SetAttribute("cast_triple_atk_timer", cast_triple_atk_timer);
            saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
        }
        /// <summary>
        /// Reads the same keys. The state enum comes back as an int and is cast back. Vectors are
        /// read into a Vector3 temporary and narrowed to Vector2, which drops z.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int temp;
            saveDict.TryGetAttribute("m_state", out temp);
            m_state = (GhostGeneral_State)temp;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
            saveDict.TryGetAttribute("isBossDied", out isBossDied);
            saveDict.TryGetAttribute("m_currentStartDialogIndex", out m_currentStartDialogIndex);
            saveDict.TryGetAttribute("isHadStartAnim", out isHadStartAnim);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            Vector3 move_2_p_temp = default(Vector3);
            saveDict.TryGetAttribute("move_2_p", ref move_2_p_temp);
            move_2_p = move_2_p_temp;
            saveDict.TryGetAttribute("isNeedResetMoveP", out isNeedResetMoveP);
            saveDict.TryGetAttribute("isMoveToP", out isMoveToP);
            saveDict.TryGetAttribute("isMoveAway", out isMoveAway);
            saveDict.TryGetAttribute("moveAway_timer", out moveAway_timer);
            saveDict.TryGetAttribute("cast_shockwave_timer", out cast_shockwave_timer);
            saveDict.TryGetAttribute("cast_defence_timer", out cast_defence_timer);
            saveDict.TryGetAttribute("isNeedDefenceAtkBack", out isNeedDefenceAtkBack);
            saveDict.TryGetAttribute("cast_dash_timer", out cast_dash_timer);
            Vector3 dash_dir_temp = default(Vector3);
            saveDict.TryGetAttribute("dash_dir", ref dash_dir_temp);
            dash_dir = dash_dir_temp;
            saveDict.TryGetAttribute("cast_triple_atk_timer", out cast_triple_atk_timer);
            saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
        }
    }
}
