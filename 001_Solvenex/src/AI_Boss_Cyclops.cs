/*
 * Drives a cyclops boss on the master client. Update runs a Ready/Battle/Rest state machine: in
 * Battle it picks a hero to chase and a movement style, and in Battle and Rest it rolls
 * cooldown-gated melee attacks against the live heroes cached in attack_target_list. While an
 * attack animation plays, its forward dash is steered toward that attack's stored target, and the
 * direction is mirrored to other clients by RPC. EvtCallRockOrSoldier spawns either a networked
 * soldier or, through an RPC to all clients, a falling rock near the LB_corner/RT_corner arena.
 * SetSaveState and RestoreState carry the timers and modes across a save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class AI_Boss_Cyclops : BossAI
    {
        /// <summary>
        /// Bottom-left corner of the arena in world units. Together with RT_corner it bounds the
        /// movement grid, the tread position check, the spawn area and the fallback move point.
        /// </summary>
        public Vector2 LB_corner;
        public Vector2 RT_corner;

        private DDSystem ddSystem;
        private Monster monster;
        private MonsterAnim monsterAnim;

        /// <summary>
        /// Top-level mode. Ready waits for a hero to come near or for damage. Battle moves and
        /// attacks. Rest stands idle but can still smash, punch or tread.
        /// </summary>
        private enum Cyclops_State
        {
            Ready,
            Rest,
            Battle,
            Rampage,
        }
        private Cyclops_State m_state;
        /// <summary>
        /// Seconds left in the current Battle or Rest phase; it only counts down in those two
        /// states.
        /// </summary>
        private float m_state_timer;
        /// <summary>
        /// Set on the first frame the monster is found dead, so the knock-down of the other
        /// monsters runs once.
        /// </summary>
        private bool isBossDied;

        /// <summary>
        /// Arena points at unit steps, filled in Start and sampled by getSuitMoveP.
        /// </summary>
        private List<Vector2> move_points_list;
        /// <summary>
        /// Live heroes that the cast checks pick from; UpdateAttackTargetList rebuilds it.
        /// </summary>
        private List<Creature> attack_target_list;

        /// <summary>
        /// Hero the boss moves relative to; Away and SelectPos also use it for facing.
        /// </summary>
        private Transform move_target;
        /// <summary>
        /// Counts down to the next retarget; UpdateBattleMove resets it to 1 second each time it
        /// retargets.
        /// </summary>
        private float reset_move_target_timer;

        private enum MoveType
        {
            None,
            Direct,//直冲
            Away,//拉开
            SelectPos,//选择坐标
        }
        /// <summary>
        /// Current movement style; None makes the next UpdateBattleMove call choose a new one, and
        /// move_type_timer caps how long a style lasts.
        /// </summary>
        private MoveType move_type;
        private float move_type_timer;
        /// <summary>
        /// Destination used only by SelectPos, produced by getSuitMoveP.
        /// </summary>
        private Vector2 move_2_p;

        /// <summary>
        /// Grows while the move handler reports a block and shrinks while free; passing 2 seconds
        /// forces a SelectPos detour.
        /// </summary>
        private float move_block_timer;

        /// <summary>
        /// Each attack has a cooldown timer and a base interval; its *_target keeps the hero chosen
        /// at cast time so UpdateAttackingMove can steer the dash.
        /// </summary>
        private float cast_smash_timer, cast_smash_interval;
        private Transform cast_smash_target;
        private float cast_fist_timer, cast_fist_interval;
        private Transform cast_fist_target;
        private float cast_tread_timer, cast_tread_interval;
        private Transform cast_tread_target;

        public GameObject soldier_club_prefab;
        public GameObject soldier_boomerang_prefab;
        public GameObject soldier_fireStick_prefab;
        public GameObject fallen_rock_prefab;
        /// <summary>
        /// Set in Start from the player count; EvtCallRockOrSoldier compares it with the monster
        /// layer's child count.
        /// </summary>
        private int max_soldier_num;//创建小怪的单次个数上限

        /// <summary>
        /// Percent chance, out of 100, of a soldier over a rock when the monster count is in the
        /// middle band.
        /// </summary>
        private int isCallSoldierProb=40;
        private float cast_jumpAtk_timer,cast_jumpAtk_interval;
        private Transform cast_jumpAtk_target;

        /// <summary>
        /// Countdown to the next rebuild of attack_target_list.
        /// </summary>
        private float reset_target_list_timer;

        protected override void Start()
        {
            base.Start();
            monster = GetComponent<Monster>();
            monsterAnim = GetComponent<MonsterAnim>();

            // Stage layers, the hero list and the all-heroes-dead check all come from this
            // DDSystem.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            move_points_list = new List<Vector2>();
            // Builds the grid from the corners at step 1. For example, LB (0,0) and RT (2,1) give
            // (0,0),(0,1),(1,0),(1,1),(2,0),(2,1). The loop variable named y walks the x range, so
            // each point is still (x, y).
            for (float y = LB_corner.x; y <= RT_corner.x; y++)
            {
                for (float x = LB_corner.y; x <= RT_corner.y; x++)
                {
                    move_points_list.Add(new Vector2(y, x));
                }
            }

            attack_target_list = new List<Creature>();
            cast_smash_interval = 4;
            cast_fist_interval = 4f;
            cast_jumpAtk_interval = 8f;
            cast_tread_interval = 11f;
            // Each first cooldown is rolled within its interval, so the opening casts are
            // staggered; for example, smash first becomes ready somewhere in [0,4) seconds.
            cast_smash_timer = UnityEngine.Random.Range(0, cast_smash_interval);
            cast_fist_timer = UnityEngine.Random.Range(0, cast_fist_interval);
            cast_jumpAtk_timer = UnityEngine.Random.Range(0, cast_jumpAtk_interval);
            cast_tread_timer = UnityEngine.Random.Range(0, cast_tread_interval);

            // Player counts other than 3 or 4 keep 4 soldiers and the 40% soldier chance from the
            // field initializer.
            max_soldier_num = 4;
            if (GameSettingMgr.singleton.player_num == 3)
            {
                max_soldier_num = 5;
                isCallSoldierProb = 55;
            }
            else if (GameSettingMgr.singleton.player_num == 4)
            {
                if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
                {
                    max_soldier_num = 9;
                }
                else
                {
                    max_soldier_num = 7;
                }
                isCallSoldierProb = 70;
                // Only the base interval is scaled. cast_tread_timer was already rolled from the
                // unscaled value, so the first tread follows the old range and later ones the
                // scaled one.
                cast_tread_interval *= GameSettingMgr.singleton.CD_Interval;
            }   
        }

        public override void BossDie()
        {
            base.BossDie();
            monster.die();

            // Moves the move collider's box offset 100 units up, taking its shape far from the
            // body once dead.
            Transform move_c=transform.Find("move_collide");
            BoxCollider2D beatCheckShape = move_c.GetComponent<BoxCollider2D>();
            beatCheckShape.offset = new Vector2(0, 100f);
        }
        public override void StartAnim()
        {
            base.StartAnim();
            // Cross-fades into "skill" on layer 0 over a normalized 0.1 transition, entering that
            // state at 60% of its length.
            monsterAnim.animator.CrossFade("skill", 0.1f, 0, 0.6f);
        }
        void Update()
        {
            // Nothing runs until the photon view is activated.
            if (!photonView.isActived)
            {
                return;
            }

            if (isBossDied)
            {
                return;
            }
            // Death handling sits before the master-client check, so every client knocks down the
            // remaining monsters locally. Each other living Monster in the monster layer is marked
            // dead, plays "beKnockedDown" and gets isDead = 2; children without a Monster are
            // skipped.
            if (!monster.IsAlive)
            {
                isBossDied = true;
                for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
                {
                    Monster m = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i).GetComponent<Monster>();
                    if (m != monster)
                    {
                        if (m != null)
                        {
                            if (m.IsAlive)
                            {
                                m.IsAlive = false;
                                m.GetComponent<Animator>().Play("beKnockedDown");
                                m.GetComponent<MonsterAnim>().SetIntParament("isDead", 2);
                            }
                        }
                    }
                }

                return;
            }

            // From here on only the master client decides; other clients see the results through
            // RPCs and networked objects.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (ddSystem.isHerosDie())
            {
                return;
            }
            // Ready turns to Battle for 3–10 seconds when any hero is within 10 units
            // horizontally, or once the boss has lost any HP. Without a transition there is no
            // return, so the target list and dash steering below still run in Ready.
            if (m_state == Cyclops_State.Ready)
            {
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (Mathf.Abs(ddSystem.heros[i].transform.position.x - transform.position.x) < 10)
                    {
                        m_state = Cyclops_State.Battle;
                        m_state_timer = UnityEngine.Random.Range(3f, 10f);
                        return;
                    }
                }
                if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp)
                {
                    m_state = Cyclops_State.Battle;
                    m_state_timer = UnityEngine.Random.Range(3f, 10f);
                    return;
                }
            }
            else if (m_state == Cyclops_State.Rest)
            {
                // Rest keeps the boss idle and skips movement and the jump attack, but smash, fist
                // and tread can still fire; when its timer ends, Battle restarts for 3–10 seconds.
                monsterAnim.idle();
                UpdateCastSmash();
                UpdateCastFist();
                UpdateCastTread();
                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0)
                {
                    m_state = Cyclops_State.Battle;
                    m_state_timer = UnityEngine.Random.Range(3f, 10f);
                }

            }
            else if (m_state == Cyclops_State.Battle)
            {
                // Battle hands over to a 0.5–1 second Rest when its timer runs out; an Away
                // retreat inside UpdateBattleMove can also switch to Rest earlier.
                UpdateBattleMove();
                UpdateCastSmash();
                UpdateCastFist();
                UpdateCastTread();
                UpdateCastJumpAtk();
                m_state_timer -= Time.deltaTime;
                if (m_state_timer < 0)
                {
                    m_state = Cyclops_State.Rest;
                    m_state_timer = UnityEngine.Random.Range(0.5f, 1);
                }
            }

            // These run every master frame past the early returns, in every state, so the target
            // list stays fresh and a playing attack keeps steering.
            UpdateAttackTargetList();
            UpdateAttackingMove();
        }
        /// <summary>
        /// Chooses a hero and a movement style, then writes a velocity into monster.moveHandler
        /// each frame. Each style ends on its timer or on arrival and resets to None, so the next
        /// call chooses again.
        /// </summary>
        private void UpdateBattleMove()
        {
            reset_move_target_timer -= Time.deltaTime;
            // Retargets when the 1-second timer expires or no target is set. A dead current target
            // is dropped. With no target, the nearest hero is taken; otherwise a non-null result
            // of MyAI.getRandomTransformDiscovered with 6 replaces it. A hero from GetHelpingHero
            // overrides both.
            if (reset_move_target_timer<0||move_target==null)
            {
                if (reset_move_target_timer<0&& move_target != null)
                {
                    Creature crea = move_target.GetComponent<Creature>();// 已经死掉的人，受施法距离限制，可能无法移动到下一目标
                    if(crea!=null)
                        if (!crea.IsAlive)
                            move_target = null;
                }
                reset_move_target_timer = 1;
                if (move_target == null)
                {
                    move_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform);
                }
                else
                {
                    Transform dis_target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6);
                    if (dis_target != null)
                    {
                        move_target = dis_target;
                    }
                }
                Transform helpingHero = GetHelpingHero();
                if (helpingHero != null)
                {
                    move_target = helpingHero.transform;
                }
            }
           

            if (move_target == null)
            {
                return;
            }

            // Block time that passes 2 seconds forces a 3–4 second SelectPos detour to a point
            // 4–10 from the target and more than 4 from the boss; unblocked frames drain it back.
            if (monster.moveHandler.isBlock())
            {
                move_block_timer += Time.deltaTime;
                if (move_block_timer > 2)
                {
                    move_block_timer = 0;
                    move_type = MoveType.SelectPos;
                    move_type_timer = UnityEngine.Random.Range(3f, 4f);
                    move_2_p = getSuitMoveP(move_target, 10, 4);
                }
            }
            else
            {
                if (move_block_timer > 0)
                {
                    move_block_timer -= Time.deltaTime;
                }
            }

            float hypotenuse_move_target_and_cyclops = MyMath.DistanceYHalf(move_target.position, transform.position);
            float dValue_x = Mathf.Abs(move_target.position.x - transform.position.x);
            float dValue_y = Mathf.Abs(move_target.position.y - transform.position.y);
            // A mostly horizontal gap (x more than twice y and over 4) gives Direct for 2–4 s; for
            // example, dx 6, dy 1 qualifies but dx 3, dy 1 does not. Otherwise a 3-in-10 roll
            // gives SelectPos toward a point 4–8 from the target for 2–4 s, else Away for 0.5–1.5
            // s.
            if (move_type == MoveType.None)
            {
                if (dValue_x > dValue_y * 2 && dValue_x > 4)
                {
                    move_type = MoveType.Direct;
                    move_type_timer = UnityEngine.Random.Range(2f, 4f);
                }
                else
                {
                    if (UnityEngine.Random.Range(0, 10) < 3)
                    {
                        move_type = MoveType.SelectPos;
                        move_type_timer = UnityEngine.Random.Range(2f, 4f);
                        move_2_p = getSuitMoveP(move_target, 8, 4);
                    }
                    else
                    {
                        move_type = MoveType.Away;
                        move_type_timer = UnityEngine.Random.Range(0.5f, 1.5f);
                    }
                }
            }

            //move
            if (move_type == MoveType.Direct)
            {
                // Each style skips the frame when monsterAnim.move() returns false, leaving the
                // style and its timer untouched.
                if (!monsterAnim.move())
                {
                    return;
                }
                // The y offset is scaled by 4 before normalizing, so vertical alignment weighs
                // more. For example, (4, 0.5) becomes (4, 2), giving a direction of about (0.89,
                // 0.45) instead of (0.99, 0.12).
                Vector2 offsetPosition = move_target.position - transform.position;
                offsetPosition.y *= 4;
                Vector2 speedDir = offsetPosition.normalized * monster.MoveSpeed;
                monster.moveHandler.offset_x = speedDir.x;
                monster.moveHandler.offset_y = speedDir.y;
                if ((move_target.position.x - transform.position.x) * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }

                // Direct ends when close (under 2.5) and nearly level (y gap under 0.4), or when
                // its timer runs out.
                if (hypotenuse_move_target_and_cyclops < 2.5f && dValue_y < 0.4f)
                {
                    move_type = MoveType.None;
                    return;
                }
                move_type_timer -= Time.deltaTime;
                if (move_type_timer < 0)
                {
                    move_type = MoveType.None;
                    return;
                }
            }
            else if (move_type == MoveType.Away)
            {
                if (!monsterAnim.move())
                {
                    return;
                }
                // Mirrors x so the boss backs off horizontally at 1.2× speed while still closing
                // the vertical gap, weighted by 3, and keeps facing the target.
                Vector2 offsetPosition = move_target.position - transform.position;
                offsetPosition.x *= -1;
                offsetPosition.y *= 3;
                Vector2 speedDir = offsetPosition.normalized * monster.MoveSpeed * 1.2f;
                monster.moveHandler.offset_x = speedDir.x;
                monster.moveHandler.offset_y = speedDir.y;
                if ((move_target.position.x - transform.position.x) * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                move_type_timer -= Time.deltaTime;
                // A finished retreat drops straight into a 0.7–1.2 second Rest instead of choosing
                // another style.
                if (move_type_timer < 0)
                {
                    m_state = Cyclops_State.Rest;
                    m_state_timer = UnityEngine.Random.Range(0.7f, 1.2f);
                    move_type = MoveType.None;
                    return;
                }
            }
            else if (move_type == MoveType.SelectPos)
            {
                if (!monsterAnim.move())
                {
                    return;
                }
                // Heads for move_2_p at 1.2× speed with y weighted by 4, but faces move_target; it
                // ends within 0.2 of the point or on timeout.
                Vector2 offsetPosition = move_2_p - (Vector2)transform.position;
                offsetPosition.y *= 4;
                Vector2 speedDir = offsetPosition.normalized * monster.MoveSpeed * 1.2f;
                monster.moveHandler.offset_x = speedDir.x;
                monster.moveHandler.offset_y = speedDir.y;
                if ((move_target.position.x - transform.position.x) * monster.getDir() < 0)
                {
                    monster.moveHandler.needTurn = true;
                }
                if (MyMath.DistanceYHalf(move_2_p, transform.position) < 0.2f)
                {
                    move_type = MoveType.None;
                    return;
                }
                move_type_timer -= Time.deltaTime;
                if (move_type_timer < 0)
                {
                    move_type = MoveType.None;
                    return;
                }
            }
        }
        /// <summary>
        /// Tries up to 10 random grid points and returns the first one that sits between 4 and
        /// away_2_target_max from the target, lies more than away_2_self_min from the boss, and has
        /// an x gap to the target more than twice its y gap. If none passes, it returns the arena
        /// center; for example, LB (0,0) and RT (20,4) give (10,2).
        /// </summary>
        private Vector2 getSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 def = new Vector2((LB_corner.x + RT_corner.x) / 2, (LB_corner.y + RT_corner.y) / 2);
            for (int count = 0; count < 10; count++)
            {
                int index = UnityEngine.Random.Range(0, move_points_list.Count);
                Vector2 choosed_p = move_points_list[index];

                float dValue_targetHypotenuse = MyMath.DistanceYHalf(target.position, choosed_p);
                float dValue_selfHypotenuse = MyMath.DistanceYHalf(transform.position, choosed_p);
                float dValue_x = Mathf.Abs(target.position.x - choosed_p.x);//越大越好
                float dValue_y = Mathf.Abs(target.position.y - choosed_p.y);//越小越好

                if (dValue_targetHypotenuse < away_2_target_max && dValue_targetHypotenuse > 4 && dValue_selfHypotenuse > away_2_self_min && dValue_x > dValue_y * 2)
                {
                    return choosed_p;
                }
            }
            return def;
        }
        /// <summary>
        /// Once the cooldown has elapsed and the animator allows an attack, makes as many random
        /// picks (with repeats) as there are targets. It casts attack0 on the first live hero 2–4.5
        /// units away horizontally and within 0.3 vertically. A pass can miss a valid hero; the
        /// timer stays at or below zero, so the next frame tries again. A cast resets the cooldown
        /// to 3.2–4.8 seconds.
        /// </summary>
        private void UpdateCastSmash()
        {
            if (cast_smash_timer > 0)
            {
                cast_smash_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanAtk())
            {
                return;
            }
            int time = 0;
            while (time < attack_target_list.Count)
            {
                int index = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature crea = attack_target_list[index];
                if (crea != null)
                {
                    if (crea.IsAlive)
                    {
                        float dValue_x = Mathf.Abs(crea.transform.position.x - transform.position.x);
                        float dValue_y = Mathf.Abs(crea.transform.position.y - transform.position.y);

                        if (dValue_x > 2 && dValue_x < 4.5f && dValue_y < 0.3f)
                        {
                            cast_smash_timer = cast_smash_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            turnToTransform(crea.transform);
                            cast_smash_target = crea.transform;
                            monsterAnim.attack0();
                            break;
                        }
                    }
                }
                time++;
            }
        }
        /// <summary>
        /// Same scheme as UpdateCastSmash with a closer, tighter window (1.5–3.5 horizontally,
        /// under 0.2 vertically), playing attack1 and keeping the hero in cast_fist_target for dash
        /// steering.
        /// </summary>
        private void UpdateCastFist()
        {
            if (cast_fist_timer > 0)
            {
                cast_fist_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanAtk())
            {
                return;
            }
            int time = 0;
            while (time < attack_target_list.Count)
            {
                int index = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature crea = attack_target_list[index];
                if (crea != null)
                {
                    if (crea.IsAlive)
                    {
                        float dValue_x = Mathf.Abs(crea.transform.position.x - transform.position.x);
                        float dValue_y = Mathf.Abs(crea.transform.position.y - transform.position.y);

                        if (dValue_x > 1.5f && dValue_x < 3.5f && dValue_y < 0.2f)
                        {
                            cast_fist_timer = cast_fist_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            turnToTransform(crea.transform);
                            cast_fist_target = crea.transform;
                            monsterAnim.attack1();
                            break;
                        }
                    }
                }
                time++;
            }
        }

        /// <summary>
        /// Same random pass, playing the skill animation for a live hero within 8 horizontally and
        /// 1 vertically. It only fires while the boss stands more than 2 units inside the arena's
        /// left and right edges and 0.5 inside its top and bottom. The cooldown resets to 0.8–1.2
        /// times cast_tread_interval.
        /// </summary>
        private void UpdateCastTread()
        {
            if (cast_tread_timer > 0)
            {
                cast_tread_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanAtk())
            {
                return;
            }
            int time = 0;
            while (time < attack_target_list.Count)
            {
                int index = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature crea = attack_target_list[index];
                if (crea != null)
                {
                    if (crea.IsAlive)
                    {
                        float dValue_x = Mathf.Abs(crea.transform.position.x - transform.position.x);
                        float dValue_y = Mathf.Abs(crea.transform.position.y - transform.position.y);

                        if (dValue_x < 8f && dValue_y < 1 &&
                            transform.position.x > LB_corner.x + 2f && transform.position.x < RT_corner.x - 2f
                            && transform.position.y > LB_corner.y + 0.5f && transform.position.y < RT_corner.y - 0.5f)
                        {
                            cast_tread_timer = cast_tread_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            turnToTransform(crea.transform);
                            cast_tread_target = crea.transform;
                            monsterAnim.skill();
                            break;
                        }
                    }
                }
                time++;
            }
        }


        /// <summary>
        /// Master-only spawner that does nothing in Ready. It decides soldier or rock from the
        /// monster layer's child count and picks a spawn point. It then either instantiates a
        /// networked soldier or tells every client to drop a rock.
        /// </summary>
        [DoNotRename]
        private void EvtCallRockOrSoldier()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (m_state==Cyclops_State.Ready)
            {
                return;
            }
            bool isCallSoldier = false;
            // With max_soldier_num 4, the threshold is 4/2+1 = 3 by integer division. Fewer than 3
            // children always calls a soldier, more than 5 always drops a rock, and 3 to 5 roll
            // against isCallSoldierProb.
            if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount < max_soldier_num / 2 + 1)
            {
                isCallSoldier = true;
            }
            else if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount > max_soldier_num+1)
            {
                isCallSoldier = false;
            }
            else
            {
                if (UnityEngine.Random.Range(0, 100) < isCallSoldierProb)
                {
                    isCallSoldier = true;
                }
            }

            Vector2 born_p = Vector2.zero;
            //update born point
            float left = LB_corner.x - 3;
            float right = RT_corner.x + 3;
            float bottom = LB_corner.y;
            float top = RT_corner.y+0.5f;
            if (left < transform.position.x - 10)
            {
                left = transform.position.x - 10;
            }
            else if (right > transform.position.x + 10)
            {
                right = transform.position.x + 10;
            }
            else if (bottom < transform.position.y - 2.5f)
            {
                bottom = transform.position.y - 2.5f;
            }
            else if (bottom > transform.position.y + 2.5f)
            {
                bottom = transform.position.y + 2.5f;
            }

            born_p.x = UnityEngine.Random.Range(left, right);
            born_p.y= UnityEngine.Random.Range(bottom, top);
            // Half the time, the point is moved next to a random live target within 11 of the
            // boss, jittered by up to 2 horizontally and 0.5 vertically.
            if (UnityEngine.Random.Range(0, 100) < 50)
            {
                int time = 0;
                while (time < attack_target_list.Count)
                {
                    int index = UnityEngine.Random.Range(0, attack_target_list.Count);
                    Creature crea = attack_target_list[index];
                    if (crea != null)
                    {
                        if (crea.IsAlive)
                        {
                            if (MyMath.DistanceYHalf(crea.transform.position, transform.position) < 11)
                            {
                                born_p = crea.transform.position;
                                born_p.x += UnityEngine.Random.Range(-2f, 2f);
                                born_p.y += UnityEngine.Random.Range(-0.5f, 0.5f);
                                if (born_p.x<LB_corner.x-1||born_p.x>RT_corner.x + 1 || born_p.y<LB_corner.y - 0.5f || born_p.y>RT_corner.y + 0.5f)
                                {
                                    born_p = Vector2.zero;
                                }
                            }
                        }
                    }
                    time++;
                }
            }

            if(isCallSoldier)
            {
                GameObject prefab = null;
                // A roll under 50 of 100 picks the club soldier.
                int random = UnityEngine.Random.Range(0, 100);
                if (random < 50)
                {
                    prefab = soldier_club_prefab;
                }
                else if (random < 30)
                {
                    prefab = soldier_boomerang_prefab;
                }
                else
                {
                    prefab = soldier_fireStick_prefab;
                }
                EntityToken token = new EntityToken();
                token.sync_seed = 1;
                // Spawned by prefab name with a token whose sync_seed is 1, then parented under
                // the monster layer and placed at born_p.
                GameObject monster=PunGameLobbyCtrl.InstantiateMasterObject(prefab.name,born_p, Quaternion.identity, 0,token.data);
                monster.transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                monster.transform.position = born_p;
                // Plays "born" from its start and advances the animator once by this frame's
                // delta, so the state applies right away.
                monster.GetComponent<Animator>().Play("born", 0, 0);
                monster.GetComponent<Animator>().Update(Time.deltaTime);
                StartCoroutine(DelaySoldierRpcDoAtkInfo(monster));

                // 生成小兵后，小兵HP衰减20%；
                MonsterData soldierData= monster.GetComponent<MonsterData>();
                // The int cast truncates; for example, hp 333 becomes 266.
                soldierData.hp = (int)(soldierData.hp * 0.8f);

            }
            else
            {
                // Sent to all clients, the master included, so each one builds the rock locally
                // through OnEventBornRock.
                photonView.RPC("OnEventBornRock", RpcTarget.All, new object[] { born_p });
            }
        }
        /// <summary>
        /// Creates the rock under the temporary-objects layer at born_p, sets its damage object's
        /// damage to the boss's current attack, and starts its "activate" animation.
        /// </summary>
        private void BornRock(Vector2 born_p)
        {
            GameObject rock_go = Instantiate(fallen_rock_prefab);
            rock_go.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            rock_go.transform.position = born_p;
            DamageInfo damageInfo = rock_go.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = monster.propertiesInspector.attack;
            rock_go.GetComponent<Animator>().Play("activate");
        }
        /// <summary>
        /// Waits 0.2 seconds after the spawn, then triggers the soldier's "born" attack through its
        /// RpcDoAttack.
        /// </summary>
        private IEnumerator DelaySoldierRpcDoAtkInfo(GameObject soldier_obj)
        {
            yield return new WaitForSeconds(0.2f);
            soldier_obj.GetComponent<Monster>().RpcDoAttack("born");
        }
        /// <summary>
        /// Uses the same random pass but requires isCanSkill and a window of 4–7 horizontally and
        /// under 0.4 vertically. It plays attack2 with a 6.4–9.6 second cooldown; only Battle calls
        /// it.
        /// </summary>
        private void UpdateCastJumpAtk()
        {
            if (cast_jumpAtk_timer > 0)
            {
                cast_jumpAtk_timer -= Time.deltaTime;
                return;
            }
            if (!monsterAnim.isCanSkill())
            {
                return;
            }
            int time = 0;
            while (time < attack_target_list.Count)
            {
                int index = UnityEngine.Random.Range(0, attack_target_list.Count);
                Creature crea = attack_target_list[index];
                if (crea != null)
                {
                    if (crea.IsAlive)
                    {
                        float dValue_x = Mathf.Abs(crea.transform.position.x - transform.position.x);
                        float dValue_y = Mathf.Abs(crea.transform.position.y - transform.position.y);

                        if (dValue_x > 4f && dValue_x < 7f && dValue_y < 0.4f)
                        {
                            cast_jumpAtk_timer = cast_jumpAtk_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            turnToTransform(crea.transform);
                            cast_jumpAtk_target = crea.transform;
                            monsterAnim.attack2();
                            break;
                        }
                    }
                }
                time++;
            }
        }
        /// <summary>
        /// Requests a turn only when the target lies opposite the current facing; equal x leaves
        /// the facing as is.
        /// </summary>
        private void turnToTransform(Transform t)
        {
            if (monster.getDir() * (t.position.x - transform.position.x) < 0)
            {
                monster.moveHandler.needTurn = true;
            }
        }
        /// <summary>
        /// While attack0, attack1 or attack2 is the current animator state and isDashFont is set,
        /// aims monster.dash_dir at that attack's stored target and sends it to other clients every
        /// frame. x is the absolute horizontal gap times the facing, so the dash never reverses. y
        /// is scaled by 3 for smash and fist and by 2 for the jump. For example, facing 1 with
        /// offset (-3, 0.5) and factor 3 gives (3, 1.5), about (0.89, 0.45).
        /// </summary>
        private void UpdateAttackingMove()
        {
            if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                if (monster.isDashFont)
                {
                    if (cast_smash_target != null)
                    {
                        if (MyMath.DistanceYHalf(cast_smash_target.position, transform.position) > 2.5f)
                        {
                            Vector2 offsetPosition = cast_smash_target.position - transform.position;
                            offsetPosition.y *= 3;
                            monster.dash_dir = new Vector2(monster.getDir() * Mathf.Abs(offsetPosition.x), offsetPosition.y).normalized;
                        }
                        else
                        {
                            // Once close (2.5 for smash, 2.2 for fist), the dash speed is zeroed
                            // here and on other clients instead of turning; dash_dir keeps its
                            // last value but is still sent.
                            monster.dashFront_speed = 0;
                            photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, new object[] { monster.dashFront_speed });
                        }
                    }
                    else
                    {
                        // Without a stored target, the dash goes straight ahead along the facing.
                        monster.dash_dir = new Vector2(monster.getDir(), 0);
                    }
                    
                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir});
                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
                if (monster.isDashFont)
                {
                    if (cast_fist_target != null)
                    {
                        if (MyMath.DistanceYHalf(cast_fist_target.position, transform.position) > 2.2f)
                        {
                            Vector2 offsetPosition = cast_fist_target.position - transform.position;
                            offsetPosition.y *= 3;
                            monster.dash_dir = new Vector2(monster.getDir() * Mathf.Abs(offsetPosition.x), offsetPosition.y).normalized;
                        }
                        else
                        {
                            monster.dashFront_speed = 0;
                            photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, new object[] { monster.dashFront_speed });
                        }
                    }
                    else
                    {
                        monster.dash_dir = new Vector2(monster.getDir(), 0);
                    }

                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir });

                }
            }
            else if (monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                if (monster.isDashFont)
                {
                    if (cast_jumpAtk_target != null)
                    {
                        Vector2 offsetPosition = cast_jumpAtk_target.position - transform.position;
                        offsetPosition.y *= 2;
                        monster.dash_dir = new Vector2(monster.getDir() * Mathf.Abs(offsetPosition.x), offsetPosition.y).normalized;
                    }
                    else
                    {
                        monster.dash_dir = new Vector2(monster.getDir(), 0);
                    }
                    photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir });
                }
            }
        }
        /// <summary>
        /// Rebuilds the list at most once a second. A helping hero, if present, becomes the only
        /// target and holds the list for 10 seconds; otherwise every live Creature in the hero
        /// layer is listed.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (reset_target_list_timer > 0)
            {
                reset_target_list_timer -= Time.deltaTime;
                return;
            }
            reset_target_list_timer = 1;
            attack_target_list.Clear();

            Transform helpingHeroTrans=GetHelpingHero();
            if (helpingHeroTrans != null)
            {
                attack_target_list.Add(helpingHeroTrans.GetComponent<Creature>());
                reset_target_list_timer = 10;
            }
            else
            {
                for (int i = 0; i < ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
                {
                    Creature crea = ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                    if (crea != null)
                    {
                        if (crea.IsAlive)
                        {
                            attack_target_list.Add(crea);
                        }
                    }
                }
            }


        }
        #region network_part
        [PunRPC]
        protected void OnEventBornRock(Vector2 born_p)
        {
            BornRock(born_p);
        }
        #endregion

        #region save_rectification
        /// <summary>
        /// Writes the state machine, movement and cooldown values under fixed string keys that
        /// RestoreState reads back, so a new field needs the same key in both. Base intervals,
        /// targets and lists are not written.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("m_state", (int)m_state);
            saveDict.SetAttribute("m_state_timer", m_state_timer);
            saveDict.SetAttribute("isBossDied", isBossDied);
            saveDict.SetAttribute("isCallSoldierProb", isCallSoldierProb);

            saveDict.SetAttribute("reset_move_target_timer", reset_move_target_timer);
            saveDict.SetAttribute("move_type", (int)move_type);
            saveDict.SetAttribute("move_type_timer", move_type_timer);
            // move_2_p travels as a Vector3 and loses z when converted back on restore.
            saveDict.SetAttribute("move_2_p", (Vector3)move_2_p);
            saveDict.SetAttribute("move_block_timer", move_block_timer);

            saveDict.SetAttribute("cast_smash_timer", cast_smash_timer);
            saveDict.SetAttribute("cast_fist_timer", cast_fist_timer);
            saveDict.SetAttribute("cast_tread_timer", cast_tread_timer);
            saveDict.SetAttribute("max_soldier_num", max_soldier_num);
            saveDict.SetAttribute("cast_jumpAtk_timer", cast_jumpAtk_timer);
            
            saveDict.SetAttribute("reset_target_list_timer", reset_target_list_timer);
            
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int s;
            saveDict.TryGetAttribute("m_state",out s);
            // Enums are stored as ints and cast back to their enum types here.
            m_state = (Cyclops_State)s;
            saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
            saveDict.TryGetAttribute("isBossDied", out isBossDied);
            saveDict.TryGetAttribute("isCallSoldierProb", out isCallSoldierProb);
            
            saveDict.TryGetAttribute("reset_move_target_timer", out reset_move_target_timer);
            int mt;
            saveDict.TryGetAttribute("move_type", out mt);
            move_type = (MoveType)mt;
            saveDict.TryGetAttribute("move_type_timer", out move_type_timer);
            Vector3 m2p;
            saveDict.TryGetAttribute("move_2_p", out m2p);
            move_2_p = m2p;
            saveDict.TryGetAttribute("move_block_timer", out move_block_timer);

            saveDict.TryGetAttribute("cast_smash_timer",out cast_smash_timer);
            saveDict.TryGetAttribute("cast_fist_timer", out cast_fist_timer);
            saveDict.TryGetAttribute("cast_tread_timer", out cast_tread_timer);
            saveDict.TryGetAttribute("cast_tread_timer", out cast_tread_timer);
            saveDict.TryGetAttribute("max_soldier_num", out max_soldier_num);
            saveDict.TryGetAttribute("cast_jumpAtk_timer", out cast_jumpAtk_timer);
            saveDict.TryGetAttribute("reset_target_list_timer", out reset_target_list_timer);
        }
        #endregion
    }
}
