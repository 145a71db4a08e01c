using System;
using System.Collections.Generic;
using DrareRix;
using MySchemaBindings;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Boss AI driven from Update on the master client, moving through the FishGuard_State values:
    /// Ready waits for a hero within 10 x units or for any damage, Battle and Rampage alternate
    /// with short Rest pauses, and Rampage is chosen over Battle after a Rest only at or below half
    /// HP. Each attack has its own cooldown and range check, and UpdateAttackingMove steers the
    /// dashes or skill movement while the matching animation state plays.
    /// </summary>
    public class AI_Boss_FishGuard : BossAI
    {
        /// <summary>
        /// Inclusive lower-left corner of the movement rectangle; Start fills move_points_list from
        /// it, and GetSuitMoveP uses it for its fallback centre point.
        /// </summary>
        public Vector2 LB_corner;

        /// <summary>
        /// Inclusive upper-right corner of the same rectangle; the grid fill needs it to be at or
        /// above LB_corner on both axes, otherwise no points are generated.
        /// </summary>
        public Vector2 RT_corner;

        private DDSystem _ddSystem;

        private Monster _monster;

        private MonsterAnim _monsterAnim;

        /// <summary>
        /// Starts as Ready (the enum's zero value) until RestoreState or the Ready checks in Update
        /// change it.
        /// </summary>
        private FishGuard_State _state;

        /// <summary>
        /// In Rest, counts down to the next Battle/Rampage choice; in the other states it is set
        /// but not decremented here.
        /// </summary>
        private float _state_timer;

        private float _reset_target_list_timer;

        /// <summary>
        /// Rebuilt at most once per second by UpdateAttackTargetList, and read by every UpdateCast*
        /// method to pick a target.
        /// </summary>
        private List<Creature> _attack_target_list;

        /// <summary>
        /// Transform the boss walks relative to in UpdateBattleMove; it is set to null when the
        /// creature on it dies, which forces a new choice.
        /// </summary>
        private Transform _move_target;

        private float _reset_move_target_timer;

        /// <summary>
        /// Current walking pattern; None means UpdateBattleMove picks a new pattern on its next
        /// call.
        /// </summary>
        private MoveType _move_type;

        private float _move_type_timer;

        /// <summary>
        /// Destination for MoveType.SelectPos, taken from GetSuitMoveP.
        /// </summary>
        private Vector2 _move_2_pos;

        /// <summary>
        /// Time spent blocked; it grows while moveHandler reports a block and shrinks otherwise,
        /// and past 2 seconds it forces a SelectPos move.
        /// </summary>
        private float _move_block_timer;

        /// <summary>
        /// Point the skill animation moves toward, refreshed in phases by the Base Layer.skill
        /// branch of UpdateAttackingMove.
        /// </summary>
        private Vector3 _cast_skill_target_pos;

        /// <summary>
        /// Speed used for skill movement, separate from the monster's MoveSpeed.
        /// </summary>
        private float _cast_skill_move_spd = 9f;

        /// <summary>
        /// Grid of points one unit apart inside the corner rectangle; GetSuitMoveP samples it at
        /// random.
        /// </summary>
        private List<Vector2> move_points_list;

        private float _cast_head_butt_timer;

        private float _cast_head_butt_interval;

        /// <summary>
        /// Target stored when attack0 starts; the attack0 dash is steered toward it.
        /// </summary>
        private Transform _cast_head_butt_target;

        private float _cast_quadra_stab_timer;

        private float _cast_quadra_stab_interval;

        private Transform _cast_quadra_stab_target;

        private float _cast_hard_blow_timer;

        private float _cast_hard_blow_interval;

        private Transform _cast_hard_blow_target;

        private float _cast_front_stab_timer;

        private float _cast_front_stab_interval;

        private Transform _cast_front_stab_target;

        private float _cast_skill_timer;

        private float _cast_skill_interval;

        private Transform _cast_skill_target;

        /// <summary>
        /// True means the next dash frame should send its direction to other clients. It is cleared
        /// after one RPC and set again whenever no dash or attack state is active, so each dash
        /// sends one RPC.
        /// </summary>
        private bool _sync_dash_info_flag = true;

        private enum FishGuard_State
        {
            Ready,
            Rest,
            Battle,
            Rampage
        }

        private enum MoveType
        {
            None,
            Direct,
            Away,
            SelectPos
        }

        protected override void Start()
        {
            base.Start();
            this._monster = base.GetComponent<Monster>();
            this._monsterAnim = base.GetComponent<MonsterAnim>();
            this._ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            this._attack_target_list = new List<Creature>();
            this.move_points_list = new List<Vector2>();
            // Fills the grid with whole-unit steps from corner to corner, inclusive on both axes.
            // For example, LB (0,0) and RT (2,1) give 3 x 2 = 6 points.
            for (float gridX = this.LB_corner.x; gridX <= this.RT_corner.x; gridX += 1f)
            {
                for (float gridY = this.LB_corner.y; gridY <= this.RT_corner.y; gridY += 1f)
                {
                    this.move_points_list.Add(new Vector2(gridX, gridY));
                }
            }
            // Base cooldowns in seconds; the scaling below needs them set before it runs, and the
            // random start timers need them after it.
            this._cast_head_butt_interval = 8f;
            this._cast_quadra_stab_interval = 10f;
            this._cast_hard_blow_interval = 5f;
            this._cast_front_stab_interval = 5f;
            this._cast_skill_interval = 12f;
            // With three or more players, hard blow and front stab come faster: 5 * 0.8 = 4
            // seconds.
            if (GameSettingMgr.singleton.player_num >= 3)
            {
                this._cast_hard_blow_interval *= 0.8f;
                this._cast_front_stab_interval *= 0.8f;
            }
            // Nightmare difficulty shortens the skill cooldown from 12 to 9.6 seconds.
            if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare)
            {
                this._cast_skill_interval *= 0.8f;
            }
            // Each timer starts at a random point in its first cooldown, so the attacks don't all
            // become ready on the same frame.
            this._cast_head_butt_timer = UnityEngine.Random.Range(0f, this._cast_head_butt_interval);
            this._cast_quadra_stab_timer = UnityEngine.Random.Range(0f, this._cast_quadra_stab_interval);
            this._cast_hard_blow_timer = UnityEngine.Random.Range(0f, this._cast_hard_blow_interval);
            this._cast_front_stab_timer = UnityEngine.Random.Range(0f, this._cast_front_stab_interval);
            this._cast_skill_timer = UnityEngine.Random.Range(0f, this._cast_skill_interval);
        }

        private void Update()
        {
            // The checks below are ordered so that only the master client, with an active view and
            // a living monster, runs the AI; other clients get dash directions through the RPC in
            // UpdateAttackingMove.
            if (!base.photonView.isActived)
            {
                return;
            }
            if (!this._monster.IsAlive)
            {
                return;
            }
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            // The base class's delay_ai_timer pauses all AI. On the frame it runs out, moveHandler
            // is told to reset its direction, and the AI starts on the next frame.
            if (this.delay_ai_timer > 0f)
            {
                this.delay_ai_timer -= Time.deltaTime;
                if (this.delay_ai_timer <= 0f)
                {
                    this._monster.moveHandler.needResetDir = true;
                }
                return;
            }
            if (this._ddSystem.isHerosDie())
            {
                return;
            }
            // Ready leaves for Battle as soon as any hero is within 10 x units or the boss has
            // taken any damage. Otherwise it falls through to the target-list and attacking-move
            // updates without moving or casting.
            if (this._state == FishGuard_State.Ready)
            {
                foreach (Hero hero in this._ddSystem.heros)
                {
                    if (Mathf.Abs(hero.transform.position.x - base.transform.position.x) < 10f)
                    {
                        this._state = FishGuard_State.Battle;
                        this._state_timer = UnityEngine.Random.Range(3f, 10f);
                        return;
                    }
                }
                if (this._monster.propertiesInspector.CurrentHp < this._monster.propertiesInspector.maxHp)
                {
                    this._state = FishGuard_State.Battle;
                    this._state_timer = UnityEngine.Random.Range(3f, 10f);
                    return;
                }
            }
            else if (this._state == FishGuard_State.Rest)
            {
                // Rest keeps the idle animation and still allows the short-range attacks, but not
                // quadra stab or the skill.
                this._monsterAnim.idle();
                this._state_timer -= Time.deltaTime;
                if (this._state_timer < 0f)
                {
                    this._state_timer = UnityEngine.Random.Range(3f, 10f);
                    // After resting, more than 50% HP returns to Battle and anything at or below
                    // goes to Rampage. For example, with maxHp 1000, an HP of 500 picks Rampage.
                    if (this._monster.propertiesInspector.CurrentHp > this._monster.propertiesInspector.maxHp * 0.5f)
                    {
                        this._state = FishGuard_State.Battle;
                    }
                    else
                    {
                        this._state = FishGuard_State.Rampage;
                    }
                }
                this.UpdateCastHardBlow();
                this.UpdateCastHeadButt();
                this.UpdateCastFrontStab();
            }
            else if (this._state == FishGuard_State.Battle)
            {
                // Battle moves and uses every attack except the skill; UpdateBattleMove may switch
                // the state to Rest on this call.
                this.UpdateBattleMove();
                this.UpdateCastQuadraStab();
                this.UpdateCastHardBlow();
                this.UpdateCastHeadButt();
                this.UpdateCastFrontStab();
            }
            else if (this._state == FishGuard_State.Rampage)
            {
                this.UpdateBattleMove();
                // Rampage is the only state that tries UpdateCastSkill, and it checks the skill
                // before the other attacks.
                this.UpdateCastSkill();
                this.UpdateCastQuadraStab();
                this.UpdateCastHardBlow();
                this.UpdateCastHeadButt();
                this.UpdateCastFrontStab();
            }
            // Both run in every state that gets past the guards above, including Ready.
            this.UpdateAttackTargetList();
            this.UpdateAttackingMove();
        }

        public override void StartAnim()
        {
            base.StartAnim();
            this._monsterAnim.animator.CrossFade("born", 0.1f);
        }

        public override void BossDie()
        {
            base.BossDie();
            this._monster.die();
        }

        /// <summary>
        /// Rebuilds the list of creatures the cast methods may pick from, no more often than once a
        /// second.
        /// </summary>
        private void UpdateAttackTargetList()
        {
            if (this._reset_target_list_timer > 0f)
            {
                this._reset_target_list_timer -= Time.deltaTime;
                return;
            }
            this._reset_target_list_timer = 1f;
            this._attack_target_list.Clear();
            // A helping hero (from the base class) becomes the only candidate, and the list is
            // then left unchanged for 10 seconds instead of 1.
            Transform helpingHero = this.GetHelpingHero();
            if (helpingHero != null)
            {
                this._attack_target_list.Add(helpingHero.GetComponent<Creature>());
                this._reset_target_list_timer = 10f;
                return;
            }
            // Otherwise every living Creature under the current stage's hero_layer becomes a
            // candidate; children without a Creature are skipped.
            for (int i = 0; i < this._ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
            {
                Creature hero = this._ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i).GetComponent<Creature>();
                if (!(hero == null) && hero.IsAlive)
                {
                    this._attack_target_list.Add(hero);
                }
            }
        }

        /// <summary>
        /// Chooses a move target, picks a walking pattern, and writes the velocity into
        /// moveHandler's offsets. The Direct and Away patterns may end in a short Rest.
        /// </summary>
        private void UpdateBattleMove()
        {
            // The target is re-evaluated once a second, or at once when none is set.
            this._reset_move_target_timer -= Time.deltaTime;
            if (this._reset_move_target_timer < 0f || this._move_target == null)
            {
                // A target whose Creature has died is dropped here, so the next step picks a new
                // one.
                if (this._reset_move_target_timer < 0f && this._move_target != null)
                {
                    Creature targetCreature = this._move_target.GetComponent<Creature>();
                    if (targetCreature != null && !targetCreature.IsAlive)
                    {
                        this._move_target = null;
                    }
                }
                this._reset_move_target_timer = 1f;
                if (this._move_target == null)
                {
                    // With no target, it takes the transform that MyAI.getNearestTransform returns
                    // from hero_layer. With a live target, it switches to the result of
                    // getRandomTransformDiscovered with radius 6 only when that result is not
                    // null.
                    this._move_target = MyAI.getNearestTransform(this._ddSystem.stageCtrl.cur_stage.hero_layer, base.transform);
                }
                else
                {
                    Transform randomTransformDiscovered = MyAI.getRandomTransformDiscovered(this._ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 6f);
                    if (randomTransformDiscovered != null)
                    {
                        this._move_target = randomTransformDiscovered;
                    }
                }
                // A helping hero always overrides the chosen move target.
                Transform helpingHero = this.GetHelpingHero();
                if (helpingHero != null)
                {
                    this._move_target = helpingHero;
                }
            }
            if (this._move_target == null)
            {
                return;
            }
            // Being blocked for more than 2 seconds in total forces a SelectPos detour of 3 to 4
            // seconds to a point at least 2.5 units from the boss. Unblocked frames slowly pay the
            // timer back.
            if (this._monster.moveHandler.isBlock())
            {
                this._move_block_timer += Time.deltaTime;
                if (this._move_block_timer > 2f)
                {
                    this._move_block_timer = 0f;
                    this._move_type = MoveType.SelectPos;
                    this._move_type_timer = UnityEngine.Random.Range(3f, 4f);
                    this._move_2_pos = this.GetSuitMoveP(this._move_target, 8f, 2.5f);
                }
            }
            else if (this._move_block_timer > 0f)
            {
                this._move_block_timer -= Time.deltaTime;
            }
            float targetDist = MyMath.DistanceYHalf(this._move_target.position, base.transform.position);
            float distX = Mathf.Abs(this._move_target.position.x - base.transform.position.x);
            float distY = Mathf.Abs(this._move_target.position.y - base.transform.position.y);
            // Pattern choice: Direct when the target is mainly sideways (distX more than twice
            // distY) and more than 4 units away. Otherwise Range(0,10) < 3 gives a 30% chance of
            // SelectPos, and the remaining 70% is Away.
            if (this._move_type == MoveType.None)
            {
                if (distX > distY * 2f && distX > 4f)
                {
                    this._move_type = MoveType.Direct;
                    this._move_type_timer = UnityEngine.Random.Range(1f, 4f);
                }
                else if (UnityEngine.Random.Range(0, 10) < 3)
                {
                    this._move_type = MoveType.SelectPos;
                    this._move_type_timer = UnityEngine.Random.Range(2f, 4f);
                    this._move_2_pos = this.GetSuitMoveP(this._move_target, 8f, 2f);
                }
                else
                {
                    this._move_type = MoveType.Away;
                    this._move_type_timer = UnityEngine.Random.Range(1f, 2f);
                }
            }
            if (this._move_type == MoveType.Direct)
            {
                // When the move animation can't play this frame, nothing moves and the pattern
                // timer doesn't tick.
                if (!this._monsterAnim.move())
                {
                    return;
                }
                // The vertical offset is weighted 4x before normalising, so the boss lines up on
                // the target's row faster. For example, an offset of (4,1) becomes (4,4), which
                // normalises to about (0.71,0.71) times MoveSpeed.
                Vector2 velocity = (this._move_target.position - base.transform.position);
                velocity.y *= 4f;
                velocity = velocity.normalized * this._monster.MoveSpeed;
                this._monster.moveHandler.offset_x = velocity.x;
                this._monster.moveHandler.offset_y = velocity.y;
                // A positive product means the target is on the facing side; a negative one asks
                // for a turn.
                if ((this._move_target.position.x - base.transform.position.x) * (float)this._monster.getDir() < 0f)
                {
                    this._monster.moveHandler.needTurn = true;
                }
                this._move_type_timer -= Time.deltaTime;
                // Direct ends when its timer expires or when the boss is close and on nearly the
                // same row. Half the time it then rests for 0.5 to 1 second; otherwise the next
                // call picks a new pattern.
                if (this._move_type_timer < 0f || (targetDist < 2f && distY < 0.2f))
                {
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {
                        this._state = FishGuard_State.Rest;
                        this._state_timer = UnityEngine.Random.Range(0.5f, 1f);
                        this._move_type = MoveType.None;
                        return;
                    }
                    this._move_type = MoveType.None;
                    return;
                }
            }
            else if (this._move_type == MoveType.Away)
            {
                if (!this._monsterAnim.move())
                {
                    return;
                }
                // Away mirrors the x offset and weights y by 3 at 1.2x speed, so the boss backs
                // off sideways while still closing vertically. For example, (4,1) becomes (-4,3),
                // which normalises to (-0.8,0.6) times 1.2 times MoveSpeed.
                Vector2 velocity = (this._move_target.position - base.transform.position);
                velocity.x *= -1f;
                velocity.y *= 3f;
                velocity = velocity.normalized * this._monster.MoveSpeed * 1.2f;
                this._monster.moveHandler.offset_x = velocity.x;
                this._monster.moveHandler.offset_y = velocity.y;
                // The turn check still uses the target, so the boss keeps facing the hero it is
                // moving away from.
                if ((this._move_target.position.x - base.transform.position.x) * (float)this._monster.getDir() < 0f)
                {
                    this._monster.moveHandler.needTurn = true;
                }
                this._move_type_timer -= Time.deltaTime;
                // Away always ends in a 0.5 to 1 second Rest.
                if (this._move_type_timer < 0f)
                {
                    this._state = FishGuard_State.Rest;
                    this._state_timer = UnityEngine.Random.Range(0.5f, 1f);
                    this._move_type = MoveType.None;
                    return;
                }
            }
            else if (this._move_type == MoveType.SelectPos)
            {
                if (!this._monsterAnim.move())
                {
                    return;
                }
                // SelectPos heads for the chosen grid point with the same 4x vertical weight, but
                // it faces the move target, not the point.
                Vector2 velocity = this._move_2_pos - (Vector2)base.transform.position;
                velocity.y *= 4f;
                velocity = velocity.normalized * this._monster.MoveSpeed * 1.2f;
                this._monster.moveHandler.offset_x = velocity.x;
                this._monster.moveHandler.offset_y = velocity.y;
                if ((this._move_target.position.x - base.transform.position.x) * (float)this._monster.getDir() < 0f)
                {
                    this._monster.moveHandler.needTurn = true;
                }
                // It ends on arrival within 0.2 units or when its timer runs out, whichever comes
                // first.
                if (MyMath.DistanceYHalf(this._move_2_pos, base.transform.position) < 0.2f)
                {
                    this._move_type = MoveType.None;
                    return;
                }
                this._move_type_timer -= Time.deltaTime;
                if (this._move_type_timer < 0f)
                {
                    this._move_type = MoveType.None;
                }
            }
        }

        /// <summary>
        /// Reads the current animator state and steers attack movement to match it. The dashes of
        /// attack0, attack2 and attack3 aim at their stored targets, and the skill moves through
        /// timed phases. Any other state re-arms the dash RPC flag.
        /// </summary>
        private void UpdateAttackingMove()
        {
            // The hash is recomputed from the state path on each comparison; the path strings must
            // match the animator's state names exactly.
            if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0"))
            {
                // Outside the dash part of the attack, the flag is re-armed so that the next dash
                // sends its direction again.
                if (!this._monster.isDashFont)
                {
                    this._sync_dash_info_flag = true;
                    return;
                }
                if (this._cast_head_butt_target == null)
                {
                    return;
                }
                Vector2 toTarget = (this._cast_head_butt_target.position - base.transform.position);
                // Steering happens only while the target is more than 2 units ahead along the
                // facing direction. Targets behind the boss or very close leave dash_dir as it
                // was.
                if ((float)this._monster.getDir() * toTarget.x <= 2f)
                {
                    return;
                }
                // A steep angle is capped at 45 degrees by setting |y| equal to |x|. For example,
                // (3,-5) becomes (3,-3), which normalises to about (0.71,-0.71).
                if (Mathf.Abs(toTarget.x) < Mathf.Abs(toTarget.y))
                {
                    toTarget.y = Mathf.Abs(toTarget.x) * (float)((toTarget.y <= 0f) ? -1 : 1);
                }
                this._monster.dash_dir = new Vector2(toTarget.x, toTarget.y).normalized;
                // dash_dir is updated locally every frame, but it is sent to other clients only on
                // the first steered frame of each dash.
                if (this._sync_dash_info_flag)
                {
                    this._sync_dash_info_flag = false;
                    base.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { this._monster.dash_dir });
                    return;
                }
            }
            else if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1"))
            {
            }
            else if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2"))
            {
                if (!this._monster.isDashFont)
                {
                    this._sync_dash_info_flag = true;
                    return;
                }
                if (this._cast_hard_blow_target == null)
                {
                    return;
                }
                // Same steering as attack0, aimed at the hard blow target.
                Vector2 toTarget = (this._cast_hard_blow_target.position - base.transform.position);
                if ((float)this._monster.getDir() * toTarget.x <= 2f)
                {
                    return;
                }
                if (Mathf.Abs(toTarget.x) < Mathf.Abs(toTarget.y))
                {
                    toTarget.y = Mathf.Abs(toTarget.x) * (float)((toTarget.y <= 0f) ? -1 : 1);
                }
                this._monster.dash_dir = new Vector2(toTarget.x, toTarget.y).normalized;
                if (this._sync_dash_info_flag)
                {
                    this._sync_dash_info_flag = false;
                    base.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { this._monster.dash_dir });
                    return;
                }
            }
            else if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack3"))
            {
                if (!this._monster.isDashFont)
                {
                    this._sync_dash_info_flag = true;
                    return;
                }
                if (this._cast_front_stab_target == null)
                {
                    return;
                }
                // Same steering as attack0, aimed at the front stab target.
                Vector2 toTarget = (this._cast_front_stab_target.position - base.transform.position);
                if ((float)this._monster.getDir() * toTarget.x <= 2f)
                {
                    return;
                }
                if (Mathf.Abs(toTarget.x) < Mathf.Abs(toTarget.y))
                {
                    toTarget.y = Mathf.Abs(toTarget.x) * (float)((toTarget.y <= 0f) ? -1 : 1);
                }
                this._monster.dash_dir = new Vector2(toTarget.x, toTarget.y).normalized;
                if (this._sync_dash_info_flag)
                {
                    this._sync_dash_info_flag = false;
                    base.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { this._monster.dash_dir });
                    return;
                }
            }
            else if (this._monsterAnim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill"))
            {
                if (this._cast_skill_target == null)
                {
                    return;
                }
                // Seconds into the skill animation, from normalizedTime times clip length. The
                // phases by elapsed time are: up to 0.66 track the target, 0.66 to 1.16 rush, 1.67
                // to 2.16 re-aim and rush again, and the rest refresh the aim point.
                float elapsed = this._monsterAnim.cur_stateInfo.normalizedTime * this._monsterAnim.cur_stateInfo.length;
                // First rush: move toward the saved aim point at _cast_skill_move_spd until within
                // 0.2 units.
                if (elapsed > 0.66f && elapsed < 1.16f)
                {
                    Vector2 toAimPos = (this._cast_skill_target_pos - base.transform.position);
                    if (toAimPos.magnitude > 0.2f)
                    {
                        Vector2 velocity = toAimPos.normalized * this._cast_skill_move_spd;
                        this._monster.moveHandler.offset_x = velocity.x;
                        this._monster.moveHandler.offset_y = velocity.y;
                        return;
                    }
                }
                else if (elapsed > 1.67f && elapsed < 2.16f)
                {
                    // During the first 0.13 seconds of the second rush, the boss turns toward the
                    // target again and re-aims at 3 units short of it on the facing side. For
                    // example, a target at x = 10 with getDir 1 gives an aim x of 7.
                    if (elapsed > 1.67f && elapsed < 1.8f)
                    {
                        this.TurnToTransform(this._cast_skill_target);
                        this._cast_skill_target_pos = this._cast_skill_target.position;
                        this._cast_skill_target_pos.x = this._cast_skill_target_pos.x - (float)this._monster.getDir() * 3f;
                    }
                    Vector2 toAimPos = (this._cast_skill_target_pos - base.transform.position);
                    if (toAimPos.magnitude > 0.2f)
                    {
                        Vector2 velocity = toAimPos.normalized * this._cast_skill_move_spd;
                        this._monster.moveHandler.offset_x = velocity.x;
                        this._monster.moveHandler.offset_y = velocity.y;
                        return;
                    }
                }
                else
                {
                    // Before the first rush the aim point is the target's exact position. Between
                    // and after the rushes it is offset by 3 units along the facing direction.
                    if (elapsed < 0.66f)
                    {
                        this._cast_skill_target_pos = this._cast_skill_target.position;
                        return;
                    }
                    this._cast_skill_target_pos = this._cast_skill_target.position;
                    this._cast_skill_target_pos.x = this._cast_skill_target_pos.x - (float)this._monster.getDir() * 3f;
                    return;
                }
            }
            else
            {
                // Any other animation state re-arms the dash RPC flag.
                this._sync_dash_info_flag = true;
            }
        }

        /// <summary>
        /// Once the cooldown is over, tries to start attack0 on a target 1 to 6 units away
        /// horizontally and within 0.4 vertically. While no target fits, the timer stays at or
        /// below zero and the check repeats every frame.
        /// </summary>
        private void UpdateCastHeadButt()
        {
            if (this._cast_head_butt_timer > 0f)
            {
                this._cast_head_butt_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }
            // It makes as many random draws as the list has entries; the same creature can be
            // drawn more than once, so a fitting creature may be missed on this frame. An empty
            // list means no try at all.
            for (int i = 0; i < this._attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this._attack_target_list.Count);
                Creature creature = this._attack_target_list[index];
                if (!(creature == null))
                {
                    if (creature.IsAlive)
                    {
                        float distX = Mathf.Abs(creature.transform.position.x - base.transform.position.x);
                        float distY = Mathf.Abs(creature.transform.position.y - base.transform.position.y);
                        if (distX > 1f && distX < 6f && distY < 0.4f)
                        {
                            this.TurnToTransform(creature.transform);
                            // The next cooldown is randomised to 80 to 120% of the interval, 6.4
                            // to 9.6 seconds for the 8-second head butt.
                            this._cast_head_butt_timer = this._cast_head_butt_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            this._cast_head_butt_target = creature.transform;
                            this._monsterAnim.attack0();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the head butt, for attack1, with a horizontal range of 1 to 4.5 and a
        /// vertical tolerance below 0.8.
        /// </summary>
        private void UpdateCastQuadraStab()
        {
            if (this._cast_quadra_stab_timer > 0f)
            {
                this._cast_quadra_stab_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < this._attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this._attack_target_list.Count);
                Creature creature = this._attack_target_list[index];
                if (!(creature == null))
                {
                    if (creature.IsAlive)
                    {
                        float distX = Mathf.Abs(creature.transform.position.x - base.transform.position.x);
                        float distY = Mathf.Abs(creature.transform.position.y - base.transform.position.y);
                        if (distX > 1f && distX < 4.5f && distY < 0.8f)
                        {
                            this.TurnToTransform(creature.transform);
                            this._cast_quadra_stab_timer = this._cast_quadra_stab_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            this._cast_quadra_stab_target = creature.transform;
                            this._monsterAnim.attack1();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for attack2, at close range: under 3 units horizontally and 0.3
        /// vertically, with no minimum distance.
        /// </summary>
        private void UpdateCastHardBlow()
        {
            if (this._cast_hard_blow_timer > 0f)
            {
                this._cast_hard_blow_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < this._attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this._attack_target_list.Count);
                Creature creature = this._attack_target_list[index];
                if (!(creature == null))
                {
                    if (creature.IsAlive)
                    {
                        float distX = Mathf.Abs(creature.transform.position.x - base.transform.position.x);
                        float distY = Mathf.Abs(creature.transform.position.y - base.transform.position.y);
                        if (distX < 3f && distY < 0.3f)
                        {
                            this.TurnToTransform(creature.transform);
                            this._cast_hard_blow_timer = this._cast_hard_blow_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            this._cast_hard_blow_target = creature.transform;
                            this._monsterAnim.attack2();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for attack3: 2 to 5 units horizontally and under 0.3 vertically.
        /// </summary>
        private void UpdateCastFrontStab()
        {
            if (this._cast_front_stab_timer > 0f)
            {
                this._cast_front_stab_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < this._attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this._attack_target_list.Count);
                Creature creature = this._attack_target_list[index];
                if (!(creature == null))
                {
                    if (creature.IsAlive)
                    {
                        float distX = Mathf.Abs(creature.transform.position.x - base.transform.position.x);
                        float distY = Mathf.Abs(creature.transform.position.y - base.transform.position.y);
                        if (distX > 2f && distX < 5f && distY < 0.3f)
                        {
                            this.TurnToTransform(creature.transform);
                            this._cast_front_stab_timer = this._cast_front_stab_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            this._cast_front_stab_target = creature.transform;
                            this._monsterAnim.attack3();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for the skill, at the longest range: 3.5 to 8 units horizontally and under
        /// 1 vertically. The stored target drives the phases of the skill movement.
        /// </summary>
        private void UpdateCastSkill()
        {
            if (this._cast_skill_timer > 0f)
            {
                this._cast_skill_timer -= Time.deltaTime;
                return;
            }
            if (!this._monsterAnim.isCanAtk())
            {
                return;
            }
            for (int i = 0; i < this._attack_target_list.Count; i++)
            {
                int index = UnityEngine.Random.Range(0, this._attack_target_list.Count);
                Creature creature = this._attack_target_list[index];
                if (!(creature == null))
                {
                    if (creature.IsAlive)
                    {
                        float distX = Mathf.Abs(creature.transform.position.x - base.transform.position.x);
                        float distY = Mathf.Abs(creature.transform.position.y - base.transform.position.y);
                        if (distX > 3.5f && distX < 8f && distY < 1f)
                        {
                            this.TurnToTransform(creature.transform);
                            this._cast_skill_timer = this._cast_skill_interval * UnityEngine.Random.Range(0.8f, 1.2f);
                            this._cast_skill_target = creature.transform;
                            this._monsterAnim.skill();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets needTurn only when the target is on the side opposite the current facing; a target
        /// at exactly the same x never causes a turn.
        /// </summary>
        private void TurnToTransform(Transform t)
        {
            if ((float)this._monster.getDir() * (t.position.x - base.transform.position.x) < 0f)
            {
                this._monster.moveHandler.needTurn = true;
            }
        }

        /// <summary>
        /// Picks a reposition point from up to 10 random grid samples. A point is accepted if it is
        /// more than 4 and less than away_2_target_max units from the target, more than
        /// away_2_self_min from the boss, and at least twice as far sideways as vertically from the
        /// target. If all 10 fail, it returns the rectangle's centre; for example, corners (0,0)
        /// and (10,4) give (5,2).
        /// </summary>
        private Vector2 GetSuitMoveP(Transform target, float away_2_target_max, float away_2_self_min)
        {
            Vector2 result = new Vector2((this.LB_corner.x + this.RT_corner.x) / 2f, (this.LB_corner.y + this.RT_corner.y) / 2f);
            for (int i = 0; i < 10; i++)
            {
                Vector2 candidate = this.move_points_list[UnityEngine.Random.Range(0, this.move_points_list.Count)];
                float distToTarget = MyMath.DistanceYHalf(target.position, candidate);
                float distToSelf = MyMath.DistanceYHalf(base.transform.position, candidate);
                float distX = Mathf.Abs(target.position.x - candidate.x);
                float distY = Mathf.Abs(target.position.y - candidate.y);
                if (distToTarget < away_2_target_max && distToTarget > 4f && distToSelf > away_2_self_min && distX > distY * 2f)
                {
                    return candidate;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the state, timers and move data under fixed keys, which must match those read in
        /// RestoreState. Enums are stored as ints and the Vector2 as a Vector3; targets, the
        /// candidate list and the cooldown intervals are not written.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("_state", (int)this._state);
            saveDict.SetAttribute("_state_timer", this._state_timer);
            saveDict.SetAttribute("_reset_target_list_timer", this._reset_target_list_timer);
            saveDict.SetAttribute("_reset_move_target_timer", this._reset_move_target_timer);
            saveDict.SetAttribute("_move_type", (int)this._move_type);
            saveDict.SetAttribute("_move_type_timer", this._move_type_timer);
            saveDict.SetAttribute("_move_2_pos", (Vector3)this._move_2_pos);
            saveDict.SetAttribute("_move_block_timer", this._move_block_timer);
            saveDict.SetAttribute("_cast_skill_target_pos", this._cast_skill_target_pos);
            saveDict.SetAttribute("_sync_dash_info_flag", this._sync_dash_info_flag);
            saveDict.SetAttribute("_cast_head_butt_timer", this._cast_head_butt_timer);
            saveDict.SetAttribute("_cast_quadra_stab_timer", this._cast_quadra_stab_timer);
            saveDict.SetAttribute("_cast_hard_blow_timer", this._cast_hard_blow_timer);
            saveDict.SetAttribute("_cast_front_stab_timer", this._cast_front_stab_timer);
            saveDict.SetAttribute("_cast_skill_timer", this._cast_skill_timer);
        }

        /// <summary>
        /// Reads back what SetSaveState wrote. The cleared targets and candidate list are rebuilt
        /// by the timed updates, and the cooldown intervals come from Start.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int state;
            saveDict.TryGetAttribute("_state", out state);
            // The stored int is cast back to the enum, so the enum members must keep their order
            // for saves to load.
            this._state = (FishGuard_State)state;
            saveDict.TryGetAttribute("_state_timer", out this._state_timer);
            saveDict.TryGetAttribute("_reset_target_list_timer", out this._reset_target_list_timer);
            saveDict.TryGetAttribute("_reset_move_target_timer", out this._reset_move_target_timer);
            int move_type;
            saveDict.TryGetAttribute("_move_type", out move_type);
            this._move_type = (MoveType)move_type;
            saveDict.TryGetAttribute("_move_type_timer", out this._move_type_timer);
            Vector3 movePos;
            saveDict.TryGetAttribute("_move_2_pos", out movePos);
            // The Vector3 read back converts to Vector2 and drops the z the cast added.
            this._move_2_pos = movePos;
            saveDict.TryGetAttribute("_move_block_timer", out this._move_block_timer);
            saveDict.TryGetAttribute("_cast_skill_target_pos", out this._cast_skill_target_pos);
            saveDict.TryGetAttribute("_sync_dash_info_flag", out this._sync_dash_info_flag);
            saveDict.TryGetAttribute("_cast_head_butt_timer", out this._cast_head_butt_timer);
            saveDict.TryGetAttribute("_cast_quadra_stab_timer", out this._cast_quadra_stab_timer);
            saveDict.TryGetAttribute("_cast_hard_blow_timer", out this._cast_hard_blow_timer);
            saveDict.TryGetAttribute("_cast_front_stab_timer", out this._cast_front_stab_timer);
            saveDict.TryGetAttribute("_cast_skill_timer", out this._cast_skill_timer);
        }
    }
}
