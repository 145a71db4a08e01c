/*
 * Drives a spider boss as a per-frame state machine that does nothing unless photonView.isActived
 * holds, and makes its movement and attack decisions only on the master client. It waits in Ready
 * until a hero comes within 12 units on x or the boss loses any HP. It then cycles between Rest,
 * Normal (chase the nearest hero) and Rampage (run to a stage point away from heroes, then
 * approach the farthest hero). In Rest, Normal and Rampage, four cooldown timers gate the pull,
 * summon, venom and egg animations, most of them only while the animator is idle or moving.
 * Animation events such as MsgBornEggs spawn eggs, and SetSaveState/RestoreState write and read
 * the state and timers under fixed keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ND;
using DrareRix;

namespace Solvenex
{
    public class AI_Boss_DevilSpider : BossAI
    {
        private DDSystem ddSystem;
        private Monster monster;
        private MonsterAnim monsterAnim;

        /// <summary>
        /// Half the stage width in world x; a chase goal within 10 units (Normal) or 6 units
        /// (Rampage) of either edge makes the boss restart a rampage instead.
        /// </summary>
        public float stage_width_half = 21;

        /// <summary>
        /// Current behaviour state; each switch into Normal or Rampage also clears move_target so
        /// the movement routine picks a fresh one.
        /// </summary>
        private DevilSpiderState m_state;
        /// <summary>
        /// Seconds left to pause in Rest; it only counts down in Rest, and Normal and rampageMove
        /// set it when they drop into Rest.
        /// </summary>
        private float m_state_timer;
        private bool isBossDIe;
        private DamageInfo m_damageInfo;

        /// <summary>
        /// Last seen child count of the stage's monster layer; a change triggers the target check
        /// in makesureSpidersHaveTargetWhenBorn.
        /// </summary>
        private int monster_num;
        /// <summary>
        /// normalMove re-picks its target when this falls below zero, then resets it to a random
        /// 1–2 s.
        /// </summary>
        private float reset_move_target_timer;
        /// <summary>
        /// Hero transform being chased; null means the active movement routine must choose a new
        /// target (and, in Rampage, a new stage point).
        /// </summary>
        private Transform move_target;

        /// <summary>
        /// Five fixed candidate points on y = -4, built on the first rampage and reused afterwards.
        /// </summary>
        private List<Vector3> rampageMove_points;
        /// <summary>
        /// Stage point for the current rampage; Vector3.zero means "not chosen yet" during
        /// selection, which works because every candidate has y = -4.
        /// </summary>
        private Vector3 rampageMove_p;
        /// <summary>
        /// False while running to rampageMove_p, true once there and approaching the target hero.
        /// </summary>
        private bool is_reach_p;
        private List<Vector3> rampageMove_path;

        /// <summary>
        /// Each attack has a countdown timer and an interval: the timer drops by deltaTime, and
        /// firing resets it to the interval. attack0_timer starts at 0, so the pull is ready at
        /// once, while summon, venom and eggs first wait 5, 10 and 15 s.
        /// </summary>
        private float attack0_interval = 5; // 攻击间隔
        private float attack0_timer;

        private float attack1_timer = 5f; // 召唤蜘蛛
        private float attack1_interval = 10;

        private float shootVenom_timer = 10; // 吐毒
        private float shootVenom_interval = 10;

        private float layEggs_timer = 15; // 下蜘蛛卵
        private float layEggs_interval = 20;

        /// <summary>
        /// Only the prefab's name is used, to network-instantiate the egg in MsgBornEggs.
        /// </summary>
        public GameObject spider_egg_prefab;
        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            // Start requires a scene object named "system" carrying a DDSystem; its heros list and
            // stage layers are read throughout.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();
            m_state = DevilSpiderState.Ready;

            // This hitbox is the one whose poison debuff UpdateDamagePoison toggles, and its
            // position is where eggs are spawned.
            m_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            GameDifficultyMode gd_mode = GameDifficultyMode.getSingleton();
            // On Nightmare the pull, summon and venom intervals are cut to 80%, e.g. pull 5 s
            // becomes 4 s and summon 10 s becomes 8 s; the egg interval stays 20 s.
            if (gd_mode.Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                attack0_interval *= 0.8f;
                attack1_interval *= 0.8f;
                shootVenom_interval *= 0.8f;
                layEggs_interval *= 1.0f;
            }
        }

        /// <summary>
        /// Coroutine that plays the egg-laying animation after a one-second wait.
        /// </summary>
        IEnumerator startLayEggs()
        {
            yield return new WaitForSeconds(1f);
            monsterAnim.attack3();
        }

        //---------------- 演出相关 start ------------------------------
        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void PaintingEnd()
        {
            base.PaintingEnd();
        }

        public override void StartAnim()
        {
            // After the base intro, plays attack3, the same animation layEggs uses.
            base.StartAnim();
            monsterAnim.attack3();  // 放小蜘蛛
        }

        IEnumerator DelayCheckIsDead()
        {
            // Two seconds after starting, forces the die animation if the animator is not already
            // in it.
            yield return new WaitForSeconds(2f);
            if (monsterAnim.isNotInState("die"))
            {
                monsterAnim.die();
            }
        }
        //--------------- 演出相关 end ---------------

        /// <summary>
        /// 场景 黑蜘蛛boss
        /// </summary>
        void Update()
        {
            // 只在服务器端进行逻辑处理
            if (!photonView.isActived)
            {
                return;
            }

            // Once death has been handled, the boss does nothing more.
            if (isBossDIe)
            {
                return;
            }

            // On the first frame the boss is found dead, every non-boss monster under the monster
            // layer is cross-faded into die; setting isBossDIe first keeps this from repeating.
            if (!monster.IsAlive)
            {
                isBossDIe = true;
                // 解决boss死后其召唤物还活着的问题，这些召唤物不会因逻辑而死锁
                for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
                {
                    Monster tempm = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<Monster>();
                    if (!tempm.m_isBoss)
                    {
                        tempm.GetComponent<Animator>().CrossFade("die", 0.1f);
                    }

                }

                return;
            }
            // Poison on the hitbox is synced on every active peer, before the master-client check;
            // only the decision logic below is master-only.
            UpdateDamagePoison();
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // Leaving Ready goes to Rest with m_state_timer still 0, so Rest chooses a move state
            // on its next frame unless a hero is right in front.
            if (m_state == DevilSpiderState.Ready)
            {

                foreach (Hero hero in ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - transform.position.x) < 12)
                    {
                        m_state = DevilSpiderState.Rest;
                        break;
                    }
                }

                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    m_state = DevilSpiderState.Rest;
                }

            }
            else if (m_state == DevilSpiderState.Rest)
            {
                // Rest still runs every attack check and holds idle; once its pause has run out
                // and no living hero stands 3.5–6.5 ahead with a y difference above 0 and below 1,
                // it chooses a move state.
                attack0();
                attack1();
                shootVenom();
                layEggs();
                monsterAnim.idle();
                if (m_state_timer > 0)
                {
                    m_state_timer -= Time.deltaTime;
                }
                else
                {
                    if (!hasHeroInFront(3.5f, 6.5f, 0f, 1.0f))
                    {
                        // Random.Range(0, 10) returns 0–9, so 3–9 (70%) goes to Normal while HP is
                        // above 30% of max and to Rampage otherwise, and 0–2 (30%) always
                        // rampages. Example: maxHp 1000 and CurrentHp 250 always rampages.
                        if (Random.Range(0, 10) > 2)
                        {
                            if (monster.propertiesInspector.CurrentHp > monster.propertiesInspector.maxHp * 0.3f)
                            {
                                m_state = DevilSpiderState.Normal;
                                move_target = null;
                            }
                            else
                            {
                                m_state = DevilSpiderState.Rampage;
                                move_target = null;
                            }

                        }
                        else
                        {
                            m_state = DevilSpiderState.Rampage;
                            move_target = null;
                        }

                    }

                }



            }
            else if (m_state == DevilSpiderState.Normal)
            {
                // Any attack animation in progress sends Normal back to Rest for 0.5–2.5 s, so the
                // boss pauses after each attack; the early return also skips the spider target
                // check this frame.
                if (monsterAnim.isAttacking())
                {
                    m_state = DevilSpiderState.Rest;
                    m_state_timer = Random.Range(0.5f, 2.5f);
                    return;
                }
                normalMove();
                attack0();
                attack1();
                shootVenom();
                layEggs();
            }
            else if (m_state == DevilSpiderState.Rampage)
            {
                // Rampage has no attack-triggered exit; it ends only when rampageMove lines up on
                // the target or restarts itself.
                rampageMove();
                attack0();
                attack1();
                shootVenom();
                layEggs();
            }

            // Reached from Ready, Rest, Rampage and Normal frames that did not return early.
            makesureSpidersHaveTargetWhenBorn();
        }

        /// <summary>
        ///  ##解决BOSS召唤小怪跑出战场的问题，要确保小怪有攻击目标才行
        ///  </summary>
        private void makesureSpidersHaveTargetWhenBorn()
        {
            Transform monsterLayerTransform = ddSystem.stageCtrl.cur_stage.monster_layer;
            // Rescans only when the monster layer's child count changes, e.g. 3 to 5 after a
            // summon; each MonsterAI without a target gets one from
            // MyAI.getRandomTransformDiscovered with range 25 around the boss.
            if (monsterLayerTransform.childCount != monster_num)
            {
                monster_num = monsterLayerTransform.childCount;
                for (int i = 0; i < monsterLayerTransform.childCount; i++)
                {
                    MonsterAI mai = monsterLayerTransform.GetChild(i).GetComponent<MonsterAI>();
                    if (mai != null && mai.getAttackTarget() == null)
                    {
                        Transform atktarget = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer.transform, transform, 25f);
                        mai.setAttackTarget(atktarget);
                    }
                }
            }
        }

        protected override void BeAttackedManyTimes()
        {
            base.BeAttackedManyTimes();
            // Clears the pull cooldown, so the next attack0 check can fire at once if a hero is in
            // range and the animator is idle or moving.
            attack0_timer = 0;
            return;
        }

        private void normalMove()
        {
            // Movement is frozen while an attack plays; Update handles the switch to Rest.
            if (monsterAnim.isAttacking())
            {
                return;
            }
            // The target is refreshed when the 1–2 s timer expires or none is held: a dead target
            // is dropped, an empty slot takes the nearest hero, and a held target may be swapped
            // for a random hero found within 8 units.
            reset_move_target_timer -= Time.deltaTime;
            if (reset_move_target_timer < 0 || move_target == null)
            {
                if (reset_move_target_timer < 0 && move_target != null)
                {
                    Creature c = move_target.GetComponent<Creature>();
                    if (c != null)
                    {
                        if (!c.IsAlive)
                        {
                            move_target = null;
                        }
                    }
                }
                reset_move_target_timer = Random.Range(1, 2f);
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    Transform temp_target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8f);
                    if (temp_target != null)
                    {
                        move_target = temp_target;
                    }
                }
            }
            if (move_target == null)
            {
                return;
            }

            Vector3 move_target_p = move_target.position;

            // Aims 5 units behind the hero along the boss's facing: with getDir() = 1 and a hero
            // at x = 4 the goal is x = -1, leaving the hero 5 ahead, inside the 3.5–7 pull range.
            move_target_p.x -= monster.getDir() * 5;
            Vector3 offset;
            // With stage_width_half 21, a goal outside -11..11 switches to Rampage instead of
            // chasing toward the edge.
            if (move_target_p.x < -stage_width_half + 10 || move_target_p.x > stage_width_half - 10)
            {
                m_state = DevilSpiderState.Rampage;
                move_target = null;
                return;
            }
            else if (MyMath.Distance(move_target_p, this.transform.position) < 0.3f)
            {
                m_state = DevilSpiderState.Rest;
                m_state_timer = Random.Range(0.5f, 2.5f);
                move_target = null;
                return;
            }
            else
            {
                // Movement offsets are written only when monsterAnim.move() returns true.
                if (monsterAnim.move())
                {
                    offset = (move_target_p - this.transform.position);
                    // Vertical error is tripled before normalising, so the boss lines up on y
                    // faster than on x; z is dropped.
                    offset.y *= 3;
                    offset.z = 0;
                    // Moving toward the facing direction uses 1× MoveSpeed, moving backwards 1.5×.
                    if (offset.x * monster.getDir() > 0)
                    {
                        offset = offset.normalized * monster.MoveSpeed * 1.0f;
                    }
                    else
                    {
                        offset = offset.normalized * monster.MoveSpeed * 1.5f;
                    }
                    monster.moveHandler.offset_x = offset.x;
                    monster.moveHandler.offset_y = offset.y;
                }
            }



        }

        /// <summary>
        /// 随机移动 走到战场后方
        /// </summary>
        private void rampageMove()
        {
            if (monsterAnim.isAttacking())
            {
                return;
            }

            // A new rampage starts whenever move_target is null: the farthest hero becomes the
            // target and a stage point is chosen; with no heroes the routine waits.
            if (move_target == null)
            {
                move_target = MyAI.getFarthestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                if (move_target == null)
                {
                    return;
                }

                if (rampageMove_path == null)
                {
                    rampageMove_path = new List<Vector3>();
                }

                if (rampageMove_points == null)
                {
                    rampageMove_points = new List<Vector3>();

                    rampageMove_points.Add(new Vector3(0, -4, 0));
                    rampageMove_points.Add(new Vector3(8, -4, 0));
                    rampageMove_points.Add(new Vector3(16, -4, 0));
                    rampageMove_points.Add(new Vector3(-8, -4, 0));
                    rampageMove_points.Add(new Vector3(-16, -4, 0));
                }
                rampageMove_p = Vector3.zero;
                // Among points with no hero within 12 units, the one nearest the target wins.
                // Example: with one hero at (14, -4), points 8 and 16 are too close, and of 0, -8
                // and -16 the point 0 is nearest the hero.
                foreach (Vector3 temp_p in rampageMove_points)
                {
                    bool can_use = true;
                    foreach (Hero hh in ddSystem.heros) // 没有角色能在附近
                    {
                        if (MyMath.Distance(hh.transform.position, temp_p) < 12f)
                        {
                            can_use = false;
                            break;
                        }
                    }
                    if (can_use)
                    {
                        if (rampageMove_p == Vector3.zero)
                        {
                            rampageMove_p = temp_p;
                        }
                        else
                        {
                            if (MyMath.Distance(rampageMove_p, move_target.position) > MyMath.Distance(temp_p, move_target.position))
                            {
                                rampageMove_p = temp_p;
                            }
                        }
                    }
                }
                // If every point has a hero nearby, falls back to (0, -4).
                if (rampageMove_p == Vector3.zero)
                {
                    rampageMove_p = rampageMove_points[0];
                }
                is_reach_p = false;
            }

            // Phase one runs to the point at 1.4× MoveSpeed with y doubled; on arrival the boss
            // turns toward the target and sets one cooldown to -1, eggs with 35% chance and venom
            // otherwise, so that attack fires as soon as its own conditions hold.
            if (monsterAnim.move())
            {
                if (!is_reach_p)
                {
                    Vector3 offset = rampageMove_p - this.transform.position;
                    offset.y *= 2;
                    offset.z = 0;
                    offset = offset.normalized * monster.MoveSpeed * 1.4f;
                    monster.moveHandler.offset_x = offset.x;
                    monster.moveHandler.offset_y = offset.y;
                    if (MyMath.Distance(this.transform.position, rampageMove_p) < 0.3f)
                    {
                        is_reach_p = true;
                        if ((move_target.position.x - transform.position.x) * monster.getDir() < 0)
                        {
                            monster.moveHandler.needTurn = true;
                        }
                        if (UnityEngine.Random.Range(0, 100) < 35)
                        {
                            layEggs_timer = -1;
                        }
                        else
                        {
                            shootVenom_timer = -1;
                        }
                    }
                }
                else
                {
                    // Phase two approaches the target like normalMove but with a 6-unit edge
                    // margin; leaving the margin restarts the rampage with a fresh point, and
                    // lining up within 0.3 on x rests for 1–4 s.
                    Vector3 move_target_p = move_target.position;

                    move_target_p.x -= monster.getDir() * 5;
                    if (move_target_p.x < -stage_width_half + 6 || move_target_p.x > stage_width_half - 6)
                    {
                        m_state = DevilSpiderState.Rampage;
                        move_target = null;
                        return;
                    }

                    Vector3 offset = move_target_p - this.transform.position;
                    offset.y *= 3;
                    if (offset.x * monster.getDir() > 0)
                    {
                        offset = offset.normalized * monster.MoveSpeed * 1.0f;
                    }
                    else
                    {
                        offset = offset.normalized * monster.MoveSpeed * 1.5f;
                    }
                    monster.moveHandler.offset_x = offset.x;
                    monster.moveHandler.offset_y = offset.y;
                    if (Mathf.Abs(move_target_p.x - this.transform.position.x) < 0.3f)
                    {
                        m_state = DevilSpiderState.Rest;
                        m_state_timer = Random.Range(1, 4f);
                        move_target = null;
                    }
                }
            }


        }


        /// <summary>
        /// 攻击0 左右拉
        /// </summary>
        private void attack0()
        {
            // While the cooldown is spent, the pull fires only for a living hero 3.5–7 ahead on x
            // and under 0.8 off on y, and only from idle or move; otherwise the timer stays at or
            // below zero and is rechecked every frame.
            if (attack0_timer > 0)
            {
                attack0_timer -= Time.deltaTime;
            }
            else
            {
                bool can_attack0 = false;
                foreach (Hero hero in ddSystem.heros)
                {
                    if (hero.IsAlive)
                    {
                        Vector3 p = hero.transform.position;
                        float diff_x = p.x - transform.position.x;
                        float diff_y = p.y - transform.position.y;
                        // Multiplying by getDir() keeps heroes at or ahead of the facing side:
                        // facing left (-1), a hero 5 units to the left gives 5, which passes.
                        if (diff_x * monster.getDir() >= 0)
                        {
                            float diff_x_abs = Mathf.Abs(diff_x);
                            float diff_y_abs = Mathf.Abs(diff_y);
                            if (diff_x_abs > 3.5f && diff_x_abs < 7 && diff_y_abs < 0.8f)
                            {
                                can_attack0 = true;
                                break;
                            }
                        }
                    }

                }

                if (can_attack0)
                {
                    if (monsterAnim.isNotInState("idle") && monsterAnim.isNotInState("move"))
                    {
                        return;
                    }
                    monsterAnim.attack0();
                    attack0_timer = attack0_interval;
                }
            }
        }

        /// <summary>
        /// 召唤小蜘蛛
        /// </summary>
        private void attack1()
        {
            // Same front check as the pull, with 3.5–6 on x and under 1 on y, then plays attack1
            // and resets to attack1_interval.
            if (attack1_timer > 0)
            {
                attack1_timer -= Time.deltaTime;
            }
            else
            {
                bool can_attack1 = false;
                foreach (Hero hero in ddSystem.heros)
                {
                    if (hero.IsAlive)
                    {
                        Vector3 p = hero.transform.position;
                        float diff_x = p.x - transform.position.x;
                        float diff_y = p.y - transform.position.y;
                        if (diff_x * monster.getDir() >= 0)
                        {
                            float diff_x_abs = Mathf.Abs(diff_x);
                            float diff_y_abs = Mathf.Abs(diff_y);
                            if (diff_x_abs > 3.5f && diff_x_abs < 6f && diff_y_abs < 1f)
                            {
                                can_attack1 = true;
                                break;
                            }
                        }
                    }

                }
                if (can_attack1)
                {
                    if (monsterAnim.isNotInState("idle") && monsterAnim.isNotInState("move"))
                    {
                        return;
                    }
                    monsterAnim.attack1();
                    attack1_timer = attack1_interval;
                }
            }
        }

        /// <summary>
        /// 抛射毒液
        /// </summary>
        private void shootVenom()
        {
            // Venom needs a hero 4–12 ahead whose y differs by more than 0.4, so it reaches heroes
            // off the boss's row.
            if (shootVenom_timer > 0)
            {
                shootVenom_timer -= Time.deltaTime;
            }
            else
            {
                bool can_shootVenom = false;
                foreach (Hero hero in ddSystem.heros)
                {
                    if (hero.IsAlive)
                    {
                        Vector3 p = hero.transform.position;
                        float diff_x = p.x - transform.position.x;
                        float diff_y = p.y - transform.position.y;
                        if (diff_x * monster.getDir() >= 0)
                        {
                            float diff_x_abs = Mathf.Abs(diff_x);
                            float diff_y_abs = Mathf.Abs(diff_y);
                            if (diff_x_abs > 4f && diff_x_abs < 12 && diff_y_abs > 0.4f)
                            {
                                can_shootVenom = true;
                                break;
                            }
                        }
                    }

                }

                if (can_shootVenom)
                {
                    if (monsterAnim.isNotInState("idle") && monsterAnim.isNotInState("move"))
                    {
                        return;
                    }
                    monsterAnim.attack2();
                    shootVenom_timer = shootVenom_interval;
                }
            }
        }

        /// <summary>
        /// 产卵
        /// </summary>
        private void layEggs()
        {
            // Egg laying needs no hero in range: once the timer runs out it fires when idle, or
            // when moving with a move target, and otherwise retries each frame.
            if (layEggs_timer > 0)
            {
                layEggs_timer -= Time.deltaTime;
            }
            else
            {
                if (!monsterAnim.isNotInState("idle") || (!monsterAnim.isNotInState("move") && move_target != null))
                {
                    monsterAnim.attack3();
                    layEggs_timer = layEggs_interval;
                }
            }
        }

        /// <summary>
        /// Front check with every bound exclusive; Rest passes a y range of 0–1, so a hero at
        /// exactly the same y does not count.
        /// </summary>
        private bool hasHeroInFront(float diff_x_abs_min,
       float diff_x_abs_max, float diff_y_abs_min_, float diff_y_abs_max)
        {
            bool can = false;
            foreach (Hero hero in ddSystem.heros)
            {
                if (hero.IsAlive)
                {
                    Vector3 p = hero.transform.position;
                    float diff_x = p.x - transform.position.x;
                    float diff_y = p.y - transform.position.y;
                    if (diff_x * monster.getDir() >= 0)
                    {
                        float diff_x_abs = Mathf.Abs(diff_x);
                        float diff_y_abs = Mathf.Abs(diff_y);
                        if (diff_x_abs > diff_x_abs_min && diff_x_abs < diff_x_abs_max && diff_y_abs > diff_y_abs_min_ && diff_y_abs < diff_y_abs_max)
                        {
                            can = true;
                            break;
                        }
                    }
                }

            }
            return can;
        }

        #region SpriteAnimationEvents
        /// <summary>
        /// 放小蜘蛛卵
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRename]
        void MsgBornEggs()//小蜘蛛出生
        {
            // Animation event; only the master spawns the egg, by prefab name through
            // PunGameLobbyCtrl.InstantiateMasterObject, at the hitbox position.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }
            Vector3 pos = this.transform.Find("noumenon/damageObject").position;
            GameObject temp = PunGameLobbyCtrl.InstantiateMasterObject(spider_egg_prefab.name, pos, Quaternion.identity, 0);
            temp.transform.position = pos;
            // Starts the egg's born animation from its first frame, then gives it a random hero as
            // attack target when any hero exists.
            temp.GetComponent<Animator>().Play("born", 0, 0);
            if (ddSystem.heros.Count > 0)
            {
                Transform atk_target = ddSystem.heros[Random.Range(0, ddSystem.heros.Count)].transform;
                temp.GetComponent<AI_Spider_Egg>().atk_target = atk_target;
            }
        }
        #endregion
        public override void BossDie()
        {
            // Runs the base boss death, then the monster's own die.
            base.BossDie();
            monster.die();
        }

        public void discoverHero()
        {
            monsterAnim.discover();
        }

        void UpdateDamagePoison()
        {
            // While the animator is in Base Layer.attack1 the hitbox carries a Poisoned debuff of
            // attack / 4 + 1 (attack 40 gives 11), created once per visit; any other state clears
            // it.
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if (m_damageInfo.debuff_obj == null)
                {
                    m_damageInfo.debuff_obj = Debuff.DebuffInfo.GetDebuffInfoByType(Debuff.DebuffType.Poisoned,
                    monster.propertiesInspector.attack / 4 + 1, -1, -1);
                }
            }
            else
            {
                m_damageInfo.debuff_obj = null;
            }

        }
        /// <summary>
        /// Ready waits for aggro, Rest pauses and chooses, Normal chases, Rampage relocates then
        /// approaches.
        /// </summary>
        enum DevilSpiderState
        {
            Ready,
            Rest,
            Normal,
            Rampage,
        }



        #region 存储和加载变量状态
        /// <summary>
        /// Writes the state as an int plus the timers and flags under their field names;
        /// move_target and the point list are not written.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("stage_width_half", stage_width_half);
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
            saveDict.SetAttribute("isBossDIe", isBossDIe);
            saveDict.SetAttribute("monster_num", monster_num);
            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("rampageMove_p", rampageMove_p);
            saveDict.SetAttribute("is_reach_p", is_reach_p);
            saveDict.SetAttribute("attack0_timer", attack0_timer);
            saveDict.SetAttribute("attack1_timer", attack1_timer);
            saveDict.SetAttribute("shootVenom_timer", shootVenom_timer);
            saveDict.SetAttribute("layEggs_timer", layEggs_timer);
        }

        /// <summary>
        /// Reads the keys SetSaveState wrote; m_state is cast back from int, so the enum order must
        /// stay as saved.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("stage_width_half", out stage_width_half);
            int tempint;
            saveDict.TryGetAttribute("m_state", out tempint);
            m_state = (DevilSpiderState)tempint;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
            saveDict.TryGetAttribute("isBossDIe", out isBossDIe);
            saveDict.TryGetAttribute("monster_num", out monster_num);
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            saveDict.TryGetAttribute("rampageMove_p", ref rampageMove_p);
            saveDict.TryGetAttribute("is_reach_p", out is_reach_p);
            saveDict.TryGetAttribute("attack0_timer", out attack0_timer);
            saveDict.TryGetAttribute("attack1_timer", out attack1_timer);
            saveDict.TryGetAttribute("shootVenom_timer", out shootVenom_timer);
            saveDict.TryGetAttribute("layEggs_timer", out layEggs_timer);
        }
        #endregion
    }
}
