/*
 * Drives a computer-controlled teammate, only on the master client and only after StartAI. Each
 * frame Update drops a dead or deactivated target, searches for a new one every reset_target_time
 * seconds and measures the x, y and plane distance to it. It then runs Move unless an attack
 * animation plays, and always runs Attack. Movement is a small state machine: a protected begin
 * method sets m_moveType, a timer and its parameters. Move then applies one step per frame to the
 * move handler's offsets and ends the state on timeout, stop distance or arrival. Attack only
 * raises the doAttack, doSkill and doSpAttack flags, and nothing in this class lowers them.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Host-side AI for a computer-controlled teammate. Each frame on the master client it refreshes
    /// its target among the monsters, runs one movement state and counts down the attack, skill and
    /// special-move timers. Which attack, special move or skill is used is left to the subclass
    /// (FightingKnightAI). A curse or the full moon can turn the teammate into an animal.
    /// </summary>
    public class TeammateAI : MonoBehaviourPun
    {
        /// <summary>
        /// Chooses the prefab in becomeAnimals: Dog spawns the dog prefab, Frog the frog prefab.
        /// </summary>
        public enum AnimalType { Dog, Frog }

        protected HeroAnim anim;
        protected Teammate teammate;
        /// <summary>
        /// Gate for Update: StartAI sets it and StopAI clears it.
        /// </summary>
        protected bool m_isStartAI = false;
        protected DDSystem ddSystem;

        /// <summary>
        /// Set again every frame from the current stage, before ResetTarget searches it.
        /// </summary>
        protected Transform monster_layer;
        /// <summary>
        /// Replaced in Init by the first attack's damage size. beginRunToTargetYPrefered uses its x
        /// as the distance at which a run stops.
        /// </summary>
        protected Vector2 attack_size = new Vector2(1.5f, 1f);
        /// <summary>
        /// Replaced in Init by the damage size of any attack whose key contains "dashAttack"; if
        /// several keys match, the last one enumerated wins.
        /// </summary>
        protected Vector2 dashAttack_size = new Vector2(3f, 1f);
        protected bool isInit = false;
        /// <summary>
        /// False for Bow and STAFF. It sets the move speed chosen in Init.
        /// </summary>
        protected bool isMeelWeapon = true;

        /// <summary>
        /// Seconds between target searches. The timer is zeroed when the target dies, so the next
        /// frame searches at once.
        /// </summary>
        protected float reset_target_time = 1f;
        protected float reset_target_timer;
        protected Transform attack_target;
        protected Creature attack_target_creature;

        protected float dist_2_target = int.MaxValue; // 与target的距离
        /// <summary>
        /// diff_y and diff_x are the target minus this teammate, so a positive diff_x means the
        /// target has the higher x; the _abs fields drop the sign. All of them hold int.MaxValue
        /// until the first target is measured.
        /// </summary>
        protected float diff_y = int.MaxValue;
        protected float diff_y_abs = int.MaxValue;
        protected float diff_x = int.MaxValue;
        protected float diff_x_abs = int.MaxValue;

        /// <summary>
        /// None means no movement state is active; the subclass picks a new one in Move.
        /// </summary>
        protected enum MonsterMoveType
        {
            None = 0,
            Rest,
            BlockMove,
            MoveToTargetYPrefered,
            MoveAwayTargetXAwayYNear,
            MoveAwayTargetYAwayXNear,
            MoveAwayForTarget,
            MoveToTargetThreeWay,
            MoveAroundForTargetOneSideAnotherWay,
            RunToTargetYPrefered,
            MoveInDefense,
            /// <summary>
            /// This state moves only while the animator is in specialAction2.
            /// </summary>
            MoveInTHWSpAction,
        }
        /// <summary>
        /// Set by Begin. It goes back to None when CountDown runs out, when a stop condition is
        /// met, and in StopAI and BeAttackedManyTimes.
        /// </summary>
        protected MonsterMoveType m_moveType;

        // state of the running movement
        private float move_timer;
        /// <summary>
        /// These parameters are written only when Begin starts a new state, so a state requested
        /// again while it runs keeps its old values.
        /// </summary>
        private int move_camber;
        private float move_stopDist;
        private float move_speedFactor = 1f;
        private float move_xOffset;
        private bool move_isCanMove;
        private Vector3 move_toPos;
        /// <summary>
        /// Waypoints from MyAI.moveToTargetThreeWay, in local coordinates, consumed from the front.
        /// </summary>
        private List<Vector3> move_path = new List<Vector3>();
        private float move_endPoint2Target_MaxDist;

        /// <summary>
        /// Raised by Attack when attack_timer runs out. The timer stops counting while the flag is
        /// up, so the next attack waits until other code lowers it.
        /// </summary>
        protected bool doAttack = false;
        /// <summary>
        /// Base attack delay in seconds. With 1.7 the real delay falls between 1.36 and 1.87 s (0.8
        /// to 1.1 times the rate).
        /// </summary>
        protected float attack_rate = 1.7f;
        protected float attack_timer;
        protected int comboRate = 50;
        protected int max_comboTime = 3;
        protected int comboTime = 0;

        protected bool doSkill = false;
        /// <summary>
        /// With 4 the skill becomes ready every 3.2 to 4.4 s.
        /// </summary>
        protected float skill_rate = 4f;
        protected float skill_timer;
        /// <summary>
        /// Only counted down and zeroed here; what it gates is decided outside this class.
        /// </summary>
        protected float doSkillPrepared_Timer;

        protected bool doSpAttack = false;
        /// <summary>
        /// With 0.5 a special move becomes ready every 0.4 to 0.55 s.
        /// </summary>
        protected float spAttack_rate = 0.5f;
        protected float spAttack_timer;
        protected float doSpAttackPreparedTimer;

        /// <summary>
        /// Update dereferences anim and ddSystem, so an override has to call this base method.
        /// </summary>
        public virtual void Start()
        {
            anim = GetComponent<HeroAnim>();
            teammate = GetComponent<Teammate>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        /// <summary>
        /// Runs once, after the weapon exists: melee or ranged, combo length and reach from the
        /// first attack and the dash attack.
        /// </summary>
        protected virtual void Init()
        {
            isInit = true;
            // Update calls Init only once teammate.Weapon is non-null, so category is always
            // readable here.
            Equipment.EquipCategory category = teammate.Weapon.category;
            isMeelWeapon = category != Equipment.EquipCategory.Bow && category != Equipment.EquipCategory.STAFF;
            max_comboTime = (category == Equipment.EquipCategory.Dual_Sword || category == Equipment.EquipCategory.SINGLE_HANDED_MELEE
                || category == Equipment.EquipCategory.TWO_HANDED_MELEE) ? 4 : 3;
            // id counts the keys, so attack_size takes the key that comes first in the list's
            // enumeration order.
            int id = 0;
            foreach (string item in teammate.AttackInfoList.Keys)
            {
                if (id == 0)
                {
                    attack_size = teammate.AttackInfoList[item].damage_size;
                }
                if (item.Contains("dashAttack"))
                {
                    dashAttack_size = teammate.AttackInfoList[item].damage_size;
                }
                id++;
            }
            // Melee teammates move at 4, bow and staff users at 3.
            teammate.MoveSpeed = isMeelWeapon ? 4 : 3;
        }

        public virtual void Update()
        {
            // The AI does nothing on clients other than the master, while stopped, or without a
            // Teammate.
            if (!PhotonNetwork.IsMasterClient || !m_isStartAI || teammate == null)
            {
                return;
            }
            // Without a loaded stage there is no monster layer to search.
            if (null == ddSystem.stageCtrl.cur_stage)
            {
                return;
            }
            if (!isInit && teammate.Weapon != null)
            {
                Init();
            }
            if (!isInit)
            {
                return;
            }
            // A deactivated target is dropped, but its timer keeps running, so the next search
            // waits for reset_target_timer.
            if (null != attack_target && !attack_target.gameObject.activeInHierarchy)
            {
                attack_target = null;
            }
            if (attack_target_creature != null && !attack_target_creature.IsAlive)
            {
                // A dead target also zeroes the timer and skips this frame, so the search runs on
                // the next frame.
                attack_target = null;
                attack_target_creature = null;
                reset_target_timer = 0;
                return;
            }

            monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer.transform;
            reset_target_timer -= Time.deltaTime;
            if (reset_target_timer <= 0)
            {
                reset_target_timer = reset_target_time;
                ResetTarget();
                // The Creature is looked up only when a search runs, not every frame.
                attack_target_creature = attack_target != null ? attack_target.GetComponent<Creature>() : null;
            }
            if (null == attack_target)
            {
                return;
            }

            diff_y = attack_target.position.y - transform.position.y;
            diff_y_abs = Mathf.Abs(diff_y);
            diff_x = attack_target.position.x - transform.position.x;
            diff_x_abs = Mathf.Abs(diff_x);
            dist_2_target = MyMath.Distance(attack_target.position, transform.position);

            // Movement pauses while an attack animation plays, but Attack still counts its timers
            // down.
            if (!anim.isAttacking())
            {
                Move();
            }
            Attack();
        }

        public virtual void StartAI()
        {
            // StartAI also enables the component so Update runs. It fetches the components in case
            // it is called before Start.
            enabled = true;
            m_isStartAI = true;
            if (teammate == null)
            {
                teammate = GetComponent<Teammate>();
            }
            if (anim == null)
            {
                anim = GetComponent<HeroAnim>();
            }
        }

        public virtual void StopAI()
        {
            // The component stays enabled and the target and attack flags are kept; Update just
            // returns early from now on.
            m_isStartAI = false;
            m_moveType = MonsterMoveType.None;
        }

        /// <summary>
        /// Keeps the current target; without one takes the nearest monster within 9 units.
        /// </summary>
        public virtual void ResetTarget()
        {
            // A live target is kept, so the teammate switches only after the old target dies or is
            // deactivated.
            if (null == attack_target && monster_layer != null)
            {
                attack_target = MyAI.getNearestTransform(monster_layer, transform, 9f);
            }
        }

        /// <summary>
        /// Runs the active movement state. Rest, defence and the two-handed special move run even
        /// while IsCanMove is false.
        /// </summary>
        public virtual void Move()
        {
            switch (m_moveType)
            {
                case MonsterMoveType.None:
                    return;
                case MonsterMoveType.Rest:
                    // Rest calls idle every frame until its timer runs out.
                    if (CountDown())
                    {
                        anim.idle();
                    }
                    return;
                case MonsterMoveType.MoveInDefense:
                    UpdateMoveInDefense();
                    return;
                case MonsterMoveType.MoveInTHWSpAction:
                    // CountDown runs first, so the timer drains even outside specialAction2, where
                    // nothing moves. A knockdown ends the state.
                    if (CountDown() && !teammate.IsFellDown && anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                    {
                        AddOffset(MyAI.moveToTargetYPreferred(attack_target, transform, teammate.MoveSpeed, move_camber), false);
                    }
                    else if (teammate.IsFellDown)
                    {
                        m_moveType = MonsterMoveType.None;
                    }
                    return;
            }
            // IsCanMove is tested first and short-circuits, so while movement is blocked CountDown
            // is skipped and the state's timer does not drain.
            if (!IsCanMove() || !CountDown())
            {
                return;
            }
            switch (m_moveType)
            {
                case MonsterMoveType.MoveToTargetYPrefered:
                case MonsterMoveType.RunToTargetYPrefered:
                    // For a run the stop distance is attack_size.x. With 1.5, the run ends once
                    // the target is within 1.5 units.
                    if (dist_2_target < move_stopDist)
                    {
                        m_moveType = MonsterMoveType.None;
                        return;
                    }
                    if (m_moveType == MonsterMoveType.RunToTargetYPrefered)
                    {
                        anim.run();
                    }
                    else
                    {
                        anim.move();
                    }
                    AddOffset(MyAI.moveToTargetYPreferred(attack_target, transform, teammate.MoveSpeed * move_speedFactor, move_camber), true);
                    break;
                case MonsterMoveType.MoveAwayTargetXAwayYNear:
                    anim.move();
                    // The x comes from the step away and the y from the step toward the target, so
                    // the teammate keeps its horizontal distance while lining up in depth.
                    Vector3 away = MyAI.moveAwayTarget(attack_target, transform, teammate.MoveSpeed);
                    Vector3 near = MyAI.moveToTargetYPreferred(attack_target, transform, teammate.MoveSpeed);
                    AddOffset(new Vector3(away.x, near.y, 0f), false);
                    // AddOffset is told not to turn, so TurnToTarget keeps the teammate facing the
                    // target as it backs off.
                    TurnToTarget();
                    break;
                case MonsterMoveType.MoveAwayTargetYAwayXNear:
                    anim.move();
                    AddOffset(MyAI.moveAwayTargetYPreferred(attack_target, transform, teammate.MoveSpeed, move_xOffset), false);
                    TurnToTarget();
                    break;
                case MonsterMoveType.MoveAwayForTarget:
                case MonsterMoveType.MoveAroundForTargetOneSideAnotherWay:
                case MonsterMoveType.BlockMove:
                    MoveToPos(move_toPos);
                    break;
                case MonsterMoveType.MoveToTargetThreeWay:
                    // Every waypoint already within 0.2 units is dropped, so several can go in one
                    // frame.
                    while (move_path.Count > 0 && MyMath.Distance(move_path[0], transform.localPosition) < 0.2f)
                    {
                        move_path.RemoveAt(0);
                    }
                    // The state ends when the path runs out or the target is closer than
                    // move_endPoint2Target_MaxDist.
                    if (move_path.Count == 0 || dist_2_target < move_endPoint2Target_MaxDist)
                    {
                        m_moveType = MonsterMoveType.None;
                        return;
                    }
                    MoveToPos(move_path[0]);
                    break;
            }
        }

        /// <summary>
        /// Counts the state's timer down; false (and the state ends) once it has run out.
        /// </summary>
        private bool CountDown()
        {
            move_timer -= Time.deltaTime;
            if (move_timer < 0)
            {
                m_moveType = MonsterMoveType.None;
                return false;
            }
            return true;
        }

        private void AddOffset(Vector3 offset, bool turn)
        {
            // Adds to the handler's offsets instead of setting them, so every step given in a
            // frame sums.
            teammate.moveHandler.offset_x += offset.x;
            teammate.moveHandler.offset_y += offset.y;
            // Turns only when the step points against the facing. For example, getDir() 1 and a
            // step x of -0.3 give -0.3, below 0, so needTurn is set.
            if (turn && offset.x * teammate.getDir() < 0)
            {
                teammate.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Walks toward a local position; reaching it ends the state.
        /// </summary>
        private void MoveToPos(Vector3 pos)
        {
            Vector3 diff = pos - transform.localPosition;
            // z is ignored, so only the floor-plane gap counts toward arrival.
            diff.z = 0f;
            if (diff.magnitude < 0.2f)
            {
                // A three-way walk is not ended here. Its own path check in Move drops the reached
                // waypoint and ends the state once the path is used up.
                if (m_moveType != MonsterMoveType.MoveToTargetThreeWay)
                {
                    m_moveType = MonsterMoveType.None;
                }
                return;
            }
            anim.move();
            AddOffset(diff.normalized * teammate.MoveSpeed, true);
        }

        private void UpdateMoveInDefense()
        {
            // Defence ends when its timer runs out, when sp_over is already set, or when the
            // animator has left both special actions. Each exit sets sp_over.
            if (!CountDown() || anim.animator.GetBool("sp_over") ||
                (anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.specialAction") &&
                 anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.specialAction2")))
            {
                m_moveType = MonsterMoveType.None;
                anim.SetBoolParament("sp_over", true);
                return;
            }
            if (move_isCanMove)
            {
                AddOffset(MyAI.moveAwayTarget(attack_target, transform, teammate.MoveSpeed / 2), false);
            }
            // Facing away from the target sets needTurn, and from then on the teammate may back
            // off even if the state began with isCanMove false.
            if (diff_x * teammate.getDir() < 0)
            {
                teammate.moveHandler.needTurn = true;
                move_isCanMove = true;
            }
        }

        /// <summary>
        /// Returns true only when a new state starts; the begin methods set their parameters only
        /// then.
        /// </summary>
        private bool Begin(MonsterMoveType type, float time)
        {
            // A state already running keeps its timer and parameters.
            if (m_moveType == type)
            {
                return false;
            }
            m_moveType = type;
            move_timer = time;
            return true;
        }

        protected void beginRest(float time)
        {
            Begin(MonsterMoveType.Rest, time);
        }

        /// <param name="camber">how much of each step bends toward the target (1 in camber)</param>
        protected void beginMoveToTargetYPrefered(float time, int camber, float stop_dist)
        {
            // Resetting move_speedFactor to 1 keeps a walk from inheriting a previous run's speed.
            if (Begin(MonsterMoveType.MoveToTargetYPrefered, time))
            {
                move_camber = camber;
                move_stopDist = stop_dist;
                move_speedFactor = 1f;
            }
        }

        protected void beginRunToTargetYPrefered(float time, float run_speed_factor, int camber)
        {
            if (Begin(MonsterMoveType.RunToTargetYPrefered, time))
            {
                move_camber = camber;
                move_stopDist = attack_size.x;
                move_speedFactor = run_speed_factor;
            }
        }

        /// <summary>
        /// Steps sideways, away from the side that blocks the way.
        /// </summary>
        protected void beginBlockMove(float time)
        {
            if (Begin(MonsterMoveType.BlockMove, time))
            {
                Vector3 step = Vector3.zero;
                // x moves right if left is blocked, left if right is blocked, else 0. y moves down
                // if up is blocked, up if down is blocked, else to a random side. When both sides
                // of an axis are blocked, left and up win.
                step.x = !teammate.moveHandler.canLeft ? 1f : (!teammate.moveHandler.canRight ? -1f : 0f);
                step.y = !teammate.moveHandler.canUp ? -1f : (!teammate.moveHandler.canDown ? 1f : (Random.Range(0, 2) == 0 ? 1f : -1f));
                // The goal lies half as far as the teammate could walk in time. With speed 4 and
                // time 1 the step is 2 units on each moving axis.
                move_toPos = transform.localPosition + step * teammate.MoveSpeed * time * 0.5f;
            }
        }

        protected void beginMoveAwayTargetXAwayYNear(float time)
        {
            Begin(MonsterMoveType.MoveAwayTargetXAwayYNear, time);
        }

        protected void beginMoveAwayTargetYAwayXNear(float time, float x_offset_dist)
        {
            if (Begin(MonsterMoveType.MoveAwayTargetYAwayXNear, time))
            {
                move_xOffset = x_offset_dist;
            }
        }

        /// <summary>
        /// Walks to a point away_pos from the target, on this side of it or, with isOtherSide, on
        /// the other side.
        /// </summary>
        protected void beginMoveAwayForTarget(float time, float away_pos, float angle, bool isOtherSide = false)
        {
            if (Begin(MonsterMoveType.MoveAwayForTarget, time))
            {
                // The goal is computed once at the start and does not follow the target if it
                // moves.
                move_toPos = isOtherSide
                    ? MyAI.getAroundForTargetAnotherSide(attack_target, transform, away_pos, angle)
                    : MyAI.getAroundForTarget(attack_target, transform, away_pos, angle);
            }
        }

        protected void beginMoveToTargetThreeWay(float time, float endPoint_2_target_MaxDist)
        {
            if (Begin(MonsterMoveType.MoveToTargetThreeWay, time))
            {
                move_path.Clear();
                // The path is built once from the target's position when the state starts.
                move_path.AddRange(MyAI.moveToTargetThreeWay(attack_target, transform));
                move_endPoint2Target_MaxDist = endPoint_2_target_MaxDist;
            }
        }

        protected void beginMoveAroundForTargetOneSideAnotherWay(float time, float away_dist, float angle)
        {
            if (Begin(MonsterMoveType.MoveAroundForTargetOneSideAnotherWay, time))
            {
                move_toPos = MyAI.getAroundForTargetOneSideAnotherWay(attack_target, transform, away_dist, angle);
            }
        }

        /// <summary>
        /// Holds the defence animation; with isCanMove the teammate backs off slowly meanwhile.
        /// </summary>
        protected void BeginMoveInDefense(float time, bool isCanMove)
        {
            if (Begin(MonsterMoveType.MoveInDefense, time))
            {
                move_isCanMove = isCanMove;
            }
        }

        protected void BeginMoveInTHWSpAction(float time)
        {
            Begin(MonsterMoveType.MoveInTHWSpAction, time);
        }

        protected virtual bool IsCanMove()
        {
            // Virtual, so a subclass can add its own conditions to the animation's answer.
            return anim.IsCanMove();
        }

        public void TurnToTarget()
        {
            // Compares local x positions, so the target and the teammate should share a parent for
            // the test to mean the same side.
            if (attack_target != null && (attack_target.localPosition.x - transform.localPosition.x) * teammate.getDir() < 0)
            {
                teammate.moveHandler.needTurn = true;
            }
        }

        public void TurnToDir(int dir)
        {
            // Turns only while a target exists, even though dir alone decides the side.
            if (attack_target != null && dir * teammate.getDir() < 0)
            {
                teammate.moveHandler.needTurn = true;
            }
        }

        public void TurnBackToTarget()
        {
            // The reverse of TurnToTarget: turns when the teammate faces the target, so it ends up
            // with its back to it.
            if (attack_target != null && (attack_target.localPosition.x - transform.localPosition.x) * teammate.getDir() > 0)
            {
                teammate.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Makes attacks, special moves and the skill ready again when their timers run out. An
        /// attack may chain: with comboRate 50 each ready attack has an even chance to ready the
        /// next one 0.1 s later, up to max_comboTime extra hits.
        /// </summary>
        public virtual void Attack()
        {
            if (!doAttack)
            {
                // The timer counts down only while the flag is down.
                attack_timer -= Time.deltaTime;
                if (attack_timer < 0)
                {
                    if (comboTime < max_comboTime && Random.Range(0, 100) < comboRate)
                    {
                        comboTime++;
                        attack_timer = 0.1f;
                    }
                    else
                    {
                        comboTime = 0;
                        // Random.Range(8, 12) on ints gives 8 to 11, so the wait is 0.8 to 1.1
                        // times attack_rate.
                        attack_timer = Random.Range(8, 12) * attack_rate / 10;
                    }
                    doAttack = true;
                }
            }
            if (!doSkill)
            {
                skill_timer -= Time.deltaTime;
                if (skill_timer < 0)
                {
                    skill_timer = Random.Range(8, 12) * skill_rate / 10;
                    doSkill = true;
                }
            }
            if (!doSpAttack)
            {
                spAttack_timer -= Time.deltaTime;
                if (spAttack_timer < 0)
                {
                    spAttack_timer = Random.Range(8, 12) * spAttack_rate / 10;
                    doSpAttack = true;
                }
            }
            // Both preparation timers fall every frame, with no floor, and can go below zero.
            doSpAttackPreparedTimer -= Time.deltaTime;
            doSkillPrepared_Timer -= Time.deltaTime;
            // A knockdown cancels preparation so the teammate can act after getting up.
            if (teammate.IsFellDown)
            {
                doSpAttackPreparedTimer = 0;
                doSkillPrepared_Timer = 0;
            }
        }

        /// <summary>
        /// Empty hook for a subclass.
        /// </summary>
        protected virtual void SpecialAttack()
        {
        }

        protected virtual void Skill()
        {
        }

        /// <summary>
        /// Hit several times in a row: whatever movement was running is dropped.
        /// </summary>
        protected virtual void BeAttackedManyTimes()
        {
            // The attack timers and flags are left as they are.
            m_moveType = MonsterMoveType.None;
        }

        protected virtual int AroundEnemyNum(Transform layer, float dis)
        {
            // Counts objects under layer within dis of this teammate.
            return MyAI.GetObjectNumNearby(layer, transform, dis);
        }

        /// <summary>
        /// Spawns the animal over the network; the animal takes the teammate's place and switches
        /// this AI off until it turns back.
        /// </summary>
        public void becomeAnimals(AnimalType type)
        {
            string prefab = type == AnimalType.Dog ? ddSystem.prefabsInNet.teammate_dog_prefab_name : ddSystem.prefabsInNet.teammate_frog_prefab_name;
            BecomeOther(prefab);
        }

        public void BecomeWolf()
        {
            BecomeOther(ddSystem.prefabsInNet.teammate_werewolf_prefab_name);
        }

        private void BecomeOther(string prefab_name)
        {
            // Transforming needs a living teammate that is neither an animal already nor knocked
            // down.
            if (teammate == null || !teammate.IsAlive || teammate.IsAnimal || teammate.IsFellDown)
            {
                return;
            }
            // Idles first, so no walk or attack animation is left running on the teammate.
            anim.idle();
            EntityToken token_param = new EntityToken();
            // The spawn data carries the teammate's NetId, which links the animal to this
            // teammate.
            token_param.sync_view_id = teammate.NetId;
            PhotonNetwork.Instantiate(prefab_name, transform.position, Quaternion.identity, 0, token_param.data);
        }
    }
}
