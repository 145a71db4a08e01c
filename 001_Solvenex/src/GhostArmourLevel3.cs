/*
 * 残影盔甲-等级三
 * 
 * */

using UnityEngine;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// Combat companion. Update runs base movement, which calls Move, and then Attack, so Attack
    /// reads the diff and dist_to_target that Move wrote in the same frame. Move chooses between
    /// three movement modes held in m_moveType. Attack alternates between striking in range and
    /// circling the target while the cooldown runs.
    /// </summary>
    public
        class GhostArmourLevel3 : GhostArmourBase
    {
        /// <summary>
        /// Current movement mode. Normal walks straight at to_pos, BlockMove steers around an
        /// obstacle for a fixed time, and circling heads for a point beside the target. Each
        /// non-Normal mode falls back to Normal when its timer runs out or it arrives.
        /// </summary>
        protected MonsterMoveType m_moveType = MonsterMoveType.Normal;
        public int attack_percent_of_owner = 70;
        public int hp_percent_of_owner = 70;
        public int defence_percent_of_owner = 70;
        public int hp_add_percent = 30;
        /// <summary>
        /// Compared with dist_to_target, the local-position distance to the target computed in
        /// Move.
        /// </summary>
        public float attack_dist = 1.2f;
        /// <summary>
        /// Seconds between attacks; attack_timer is reloaded with it after each accepted attack.
        /// </summary>
        public float attack_rate = 1.5f;

        /// <summary>
        /// 是否能寻找到目标
        /// </summary>
        [System.NonSerialized]
        public bool isCanFindTarget = true;

        /// <summary>
        /// Counts down in Attack only while a target exists. Below zero the armour may attack;
        /// otherwise it keeps circling.
        /// </summary>
        float attack_timer;

        protected override void Start()
        {
            base.Start();

            transform.parent = ddSystem.stageCtrl.cur_stage.
                hero_layer;
            // Caches the layer-0 state; the movement and attack checks refresh it through
            // UpdateCurrentStateInfo before use.
            cur_stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            min_dist_to_target = 1;

            // The child path noumenon/damageObject must exist. Damage comes from the owner's
            // attack: an attack of 55 gives (int)(0.7 × 55) = 38, with the cast dropping the
            // fraction.
            DamageInfo damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = (int)((attack_percent_of_owner / 100f )
                * owner.propertiesInspector.attack);
            damageInfo.attacker_team_type = owner.MyTeamType;
        }

        public override void born()
        {
            base.born();
            // Example: an owner maxHp of 200 gives 140, and CurrentHp starts full at 140.
            propertiesInspector.maxHp = hp_percent_of_owner * owner.propertiesInspector.maxHp / 100;
            propertiesInspector.defence = defence_percent_of_owner *
                owner.propertiesInspector.defence / 100;
            propertiesInspector.CurrentHp = propertiesInspector.maxHp;
            if (owner != null && owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Ghost_Guardian);
            }
        }


        /// <summary>
        /// Skips the search while the input layer is IGNORE, keeping the previous target. Unlike
        /// Level2, the monster search is centred on the armour rather than the owner. If
        /// isCanFindTarget is false, whatever was found is cleared, so the armour then follows its
        /// owner.
        /// </summary>
        protected override void ResetTarget()
        {
            if (ddSystem.inputCtrl.inputLayer != InputController.InputLayer.IGNORE)
            { }
            else
            {
                return;
            }

            target = MyAI.getNearestTransform(monster_layer.transform,
                transform, 8);

            if (null == target)
            {
                target=MyAI.getNearestTransformWtihOtherTeam(hero_layer, transform, 8,
                    owner.MyTeamType);
            }


            if (isCanFindTarget == false)
            {
                target = null;
            }
            
        }



        /// <summary>
        /// The alive check comes before base.Update, so a dead Level3 armour skips the base gates,
        /// timers and Move entirely. Attack then runs only on the master client once the born state
        /// has ended.
        /// </summary>
        protected override void Update()
        {
            if (!IsAlive)
            {
                return;
            }


            base.Update();

            if (null == owner)
            {
                return;
            }

            
            //稍后服务端推送数据
            if (!PhotonNetwork.IsMasterClient)
            { return; }


            //诞生动画过程中不动不移动数
            if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.born"))
            {
                return;
            }

            Attack();
        }
            

        /// <summary>
        /// With the cooldown expired, it attacks only when within attack_dist and in an
        /// attack-ready animation; otherwise it waits and leaves the approach to Move. While the
        /// cooldown runs, it starts a four-second circling move to a point 1.2 to 3 units away at
        /// angle 0.12. That call does nothing if circling is already under way.
        /// </summary>
        void Attack()
        {
            if (null == target)
            {
                return;
            }

            attack_timer -= Time.deltaTime;

            if (attack_timer < 0 )
            {
                if (dist_to_target < attack_dist)
                {

                    if (IsCanAtk())
                    {
                        // The cooldown resets even when DoAttack starts no animation, because
                        // DoAttack accepts fewer states than IsCanAtk.
                        attack_timer = attack_rate;
                        DoAttack();

                        // An attack ends any block or circling move and turns the armour toward
                        // the target.
                        m_moveType = MonsterMoveType.Normal;

                        if (getDir() * diff.x < 0)
                        {
                            moveHandler.needTurn = true;
                        }
                    }
                    
                }
            }
            else
            {
                if (IsCanMove())
                {
                    beginMoveAroundForTargetOneSideAnotherWay(4f,
                        Random.Range(1.2f, 3f), 0.12f);
                }
            }

            
        }
      

        /// <summary>
        /// Written by Move each frame and read by Attack, the block move and the circling move for
        /// facing and range.
        /// </summary>
        Vector3 diff;
        float dist_to_target;

        /// <summary>
        /// The transform Move currently heads for, either the target or the owner; beginBlockMove
        /// needs it to pick a detour side.
        /// </summary>
        Transform move_target;
        /// <summary>
        /// While attack0, attack1, attack2 or skill plays, Move only refreshes the distance fields
        /// and sets no offsets. After the mode's step, a blocked move handler switches to BlockMove
        /// for two seconds, unless it is already in BlockMove.
        /// </summary>
        protected override void Move()
        {
            if (null == target)
            {
                to_pos = owner.transform.localPosition;
                move_target = owner.transform;
            }
            else
            {
                to_pos = target.transform.localPosition;
                move_target = target;
            }

            diff = to_pos - transform.localPosition;
            dist_to_target = MyMath.Distance(to_pos,transform.localPosition);

            if (IsAttacking())
            {
                return;
            }

            if (m_moveType == MonsterMoveType.Normal)
            {
                MoveToTargetYPredered();
            }
            else if (m_moveType == MonsterMoveType.BlockMove)
            {
                UpdateBlockMove();
            }
            else if (m_moveType == MonsterMoveType.MoveAroundForTargetOneSideAnotherWay)
            {
                // Circling needs a target; losing it returns to Normal for the next frame.
                if (null == target)
                {
                    m_moveType = MonsterMoveType.Normal;
                }
                else
                {
                    UpdateMoveAroundForTargetOneSideAnotherWay();
                }
            }


            if (moveHandler.isBlock())
            {
                beginBlockMove(2f);
            }
        }

        /// <summary>
        /// Inside min_dist_to_target it only asks for idle. Otherwise it moves when IsCanMove
        /// allows, which also cross-fades idle or run into move.
        /// </summary>
        private void MoveToTargetYPredered()
        {
            if (dist_to_target < min_dist_to_target)
            {
                Idle();
                return;
            }

            if (IsCanMove())
            {
                Vector2 dir = MyAI.moveToTargetYPreferred(to_pos, transform.position, speed, 30);

                moveHandler.offset_x = dir.x;
                moveHandler.offset_y = dir.y;
                if (getDir() * diff.x < 0)
                {
                    moveHandler.needTurn = true;
                }
            }
        }


        #region 阻塞移动
        float blockMove_timer = 0;
        Vector2 blockMove_moveDiff = Vector2.zero;
        DIR blockMove_target_dir_in_y = DIR.NEUTRAL;
        DIR blockMove_target_dir_in_x = DIR.NEUTRAL;
        float blockMove_moveDiffTimer = 0;
        /// <summary>
        /// Records on which side of the armour move_target lay in world x and y when blocking
        /// began, and the detour keeps those sides for its whole duration. blockMove_moveDiffTimer
        /// is not reset, so a detour can reuse the previous direction until that timer runs out.
        /// </summary>
        protected void beginBlockMove(float time)
        {
            if (null == move_target)
            {
                return;
            }

            if (m_moveType == MonsterMoveType.BlockMove)
            {
                return;
            }

            blockMove_timer = time;
            m_moveType = MonsterMoveType.BlockMove;
            if (move_target.position.y > transform.position.y)
            {
                blockMove_target_dir_in_y = DIR.UP;
            }
            else
            {
                blockMove_target_dir_in_y = DIR.DOWN;
            }

            if (move_target.position.x > transform.position.x)
            {
                blockMove_target_dir_in_x = DIR.RIGHT;
            }
            else
            {
                blockMove_target_dir_in_x = DIR.LEFT;
            }
        }


        /// <summary>
        /// Re-chooses the detour direction every half second and applies it every frame. When the
        /// mode timer expires it returns to Normal, but this frame's movement still runs.
        /// </summary>
        void UpdateBlockMove()
        {
            blockMove_timer -= Time.deltaTime;
            if (blockMove_timer < 0)
            {
                m_moveType = MonsterMoveType.Normal;
            }

            if (IsCanMove())
            {
                blockMove_moveDiffTimer -= Time.deltaTime;

                float dist_to_target = MyMath.Distance(
                    move_target.position, transform.position);

                if (blockMove_moveDiffTimer < 0)
                {
                    blockMove_moveDiffTimer = 0.5f;
                    blockMove_moveDiff = Vector2.zero;
                    //面向阻塞
                    if (!moveHandler.canLeft && getDir() > 0
                        || !moveHandler.canRight && getDir() < 0)
                    {
                        // When left is blocked while getDir is positive, or right is blocked while
                        // it is negative, it heads straight at the target.
                        blockMove_moveDiff.x = move_target.position.x - transform.position.x;
                        blockMove_moveDiff.y = move_target.position.y - transform.position.y;

                    }
                    //左右两侧阻塞
                    else if (!moveHandler.canLeft || !moveHandler.canRight)
                    {
                        if (blockMove_target_dir_in_y == DIR.UP)
                        {
                            // One horizontal side is blocked, so it slides vertically toward the
                            // side recorded in beginBlockMove.
                            blockMove_moveDiff.y = 1;

                        }
                        else
                        {
                            blockMove_moveDiff.y = -1;
                        }
                    }
                    //上下方向阻塞
                    else if (!moveHandler.canUp || !moveHandler.canDown)
                    {
                        if (blockMove_target_dir_in_x == DIR.RIGHT)
                        {
                            // Up or down is blocked, so it slides horizontally toward the recorded
                            // side. It adds a vertical nudge of LastFlyEndInertia_time toward
                            // whichever of up and down is free; when both are free the nudges
                            // cancel.
                            blockMove_moveDiff.x = 1;
                        }
                        else
                        {
                            blockMove_moveDiff.x = -1;
                        }

                        if (moveHandler.canUp)
                        {
                            blockMove_moveDiff.y += LastFlyEndInertia_time;
                        }
                        if (moveHandler.canDown)
                        {
                            blockMove_moveDiff.y -= LastFlyEndInertia_time;
                        }
                    }
                    else
                    {
                        // Nothing reports blocked, so it heads straight for the target and returns
                        // to Normal once within 0.8 world units.
                        blockMove_moveDiff.x = move_target.position.x - transform.position.x;
                        blockMove_moveDiff.y = move_target.position.y - transform.position.y;

                        if (dist_to_target < 0.8f)
                        {
                            //靠近了就停止
                            m_moveType = MonsterMoveType.Normal;
                        }
                    }

                    // Tripling y before normalizing favours vertical travel: a difference of (1,
                    // 0.5) becomes (1, 1.5), about (0.55, 0.83) times MoveSpeed. A zero difference
                    // stays zero.
                    blockMove_moveDiff.y *= 3;
                    blockMove_moveDiff = blockMove_moveDiff.normalized * MoveSpeed;
                }

                moveHandler.offset_x = blockMove_moveDiff.x;
                moveHandler.offset_y = blockMove_moveDiff.y;
                // Facing follows diff toward the target, not the detour direction.
                if (diff.x * getDir() < 0)
                {
                    moveHandler.needTurn = true;
                }
            }

        }

        #endregion


        #region 另一侧绕后

        /// <summary>
        /// The destination is computed once from the target's position at the start; later target
        /// movement does not update it.
        /// </summary>
        protected void beginMoveAroundForTargetOneSideAnotherWay(float
   time, float away_dist, float angle)
        {
            if (m_moveType == MonsterMoveType.MoveAroundForTargetOneSideAnotherWay)
            {
                return;
            }

            m_moveType = MonsterMoveType.MoveAroundForTargetOneSideAnotherWay;
            MoveAroundForTargetOneSideAnotherWay_timer = time;

            MoveAroundForTargetOneSideAnotherWay_toPos = MyAI.getAroundForTargetOneSideAnotherWay(
                target, transform, away_dist, angle);
        }
        float MoveAroundForTargetOneSideAnotherWay_timer;
        Vector3 MoveAroundForTargetOneSideAnotherWay_toPos;
        /// <summary>
        /// Walks at speed toward the stored point while facing the target through diff. It ends on
        /// timeout or within 0.2 world units of the point.
        /// </summary>
        private void UpdateMoveAroundForTargetOneSideAnotherWay()
        {
            MoveAroundForTargetOneSideAnotherWay_timer -= Time.deltaTime;
            if (MoveAroundForTargetOneSideAnotherWay_timer < 0)
            {
                m_moveType = MonsterMoveType.Normal;
            }
            if (IsCanMove())
            {
                Vector2 dir = Vector2.zero;
                dir.x = MoveAroundForTargetOneSideAnotherWay_toPos.x - transform.position.x;
                dir.y = MoveAroundForTargetOneSideAnotherWay_toPos.y - transform.position.y;
                dir = dir.normalized * speed;
                moveHandler.offset_x = dir.x;
                moveHandler.offset_y = dir.y;

                if (diff.x * getDir() < 0)
                {
                    moveHandler.needTurn = true;
                }

                if (MyMath.Distance(MoveAroundForTargetOneSideAnotherWay_toPos, transform.position) < 0.2f)
                {
                    //靠近了就停止
                    m_moveType = MonsterMoveType.Normal;
                }
            }
        }
        #endregion

        /// <summary>
        /// After base.NewStage replays born, this rescales damage, max HP and defence to the
        /// owner's current values. It then heals a living armour by hp_add_percent of max HP, or
        /// revives a dead one with that amount; a max HP of 140 gives 42.
        /// </summary>
        protected override void NewStage()
        {
            base.NewStage();

            if (null == owner)
            {
                return;
            }

            transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = (int)((attack_percent_of_owner / 100f) *
                owner.propertiesInspector.attack);
            //重新设置全盔甲
            propertiesInspector.maxHp = hp_percent_of_owner * owner.propertiesInspector.maxHp / 100;
            propertiesInspector.defence = defence_percent_of_owner *
                owner.propertiesInspector.defence / 100;

            if (IsAlive)
            {
                propertiesInspector.CurrentHp += Mathf.CeilToInt(propertiesInspector.maxHp * hp_add_percent / 100);
            }
            else
            {
                IsAlive = true;
                propertiesInspector.CurrentHp = Mathf.CeilToInt(propertiesInspector.maxHp * hp_add_percent / 100);
            }

            
        }
       
        /// <summary>
        /// Layer-0 state shared by the checks below, each of which refreshes it before reading.
        /// </summary>
        AnimatorStateInfo cur_stateInfo;
        private bool IsAttacking()
        {
            UpdateCurrentStateInfo();

            if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack0")
                || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack1")
                || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.attack2")
                || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.skill")
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns false during any layer-0 transition. From idle or run it starts a cross-fade to
        /// move and returns true, so calling it changes the animation.
        /// </summary>
        private bool IsCanMove()
        {
            UpdateCurrentStateInfo();


            if (animator.IsInTransition(0))
            {
                return false;
            }

            if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle")
                || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.run"))
            {
                animator.CrossFade("move", LastFlyEndInertia_time);
                return true;
            }
            else if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.move"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Allows an attack from idle, move or run, with no transition check.
        /// </summary>
        private bool IsCanAtk()
        {
            UpdateCurrentStateInfo();
            if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle")
                || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.move")
                || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.run")
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Cross-fades to idle only from move or run, and only outside a transition.
        /// </summary>
        void Idle()
        {
            UpdateCurrentStateInfo();
            if (animator.IsInTransition(0))
            {
                return;
            }

            if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.move")
    || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.run")
                )
            {
                animator.CrossFade("idle", LastFlyEndInertia_time);

            }
        }

        /// <summary>
        /// Starts attack0 only from idle or move, outside a transition.
        /// </summary>
        void DoAttack()
        {
            UpdateCurrentStateInfo();

            if (animator.IsInTransition(0))
            {
                return;
            }


            if (cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle")
                || cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.move")
                )
            {
                animator.CrossFade("attack0", LastFlyEndInertia_time);
            }
        }

        void UpdateCurrentStateInfo()
        {
            cur_stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        }

        /// <summary>
        /// move_target is saved only as a presence flag; RestoreState rebuilds it as the first
        /// hero's transform whatever it was.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("hp_percent_of_owner", hp_percent_of_owner);
            saveDict.SetAttribute("attack_timer", attack_timer);
            saveDict.SetAttribute("isCanFindTarget", isCanFindTarget);
            saveDict.SetAttribute("diff", diff);
            saveDict.SetAttribute("dist_to_target", dist_to_target);
            if (move_target)
            {
                saveDict.SetAttribute("move_target", true);
            }
            saveDict.SetAttribute("m_moveType", (int)m_moveType);
            saveDict.SetAttribute("blockMove_timer", blockMove_timer);
            saveDict.SetAttribute("blockMove_moveDiff", (Vector3)blockMove_moveDiff);
            saveDict.SetAttribute("blockMove_target_dir_in_y", (int)blockMove_target_dir_in_y);
            saveDict.SetAttribute("blockMove_target_dir_in_x", (int)blockMove_target_dir_in_x);
            saveDict.SetAttribute("blockMove_moveDiffTimer", blockMove_moveDiffTimer);
            saveDict.SetAttribute("MoveAroundForTargetOneSideAnotherWay_timer", MoveAroundForTargetOneSideAnotherWay_timer);
            saveDict.SetAttribute("MoveAroundForTargetOneSideAnotherWay_toPos", MoveAroundForTargetOneSideAnotherWay_toPos);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("hp_percent_of_owner", out hp_percent_of_owner);
            saveDict.TryGetAttribute("attack_timer", out attack_timer);
            saveDict.TryGetAttribute("isCanFindTarget", out isCanFindTarget);
            saveDict.TryGetAttribute("diff", ref diff);
            saveDict.TryGetAttribute("dist_to_target", out dist_to_target);
            TorritroDataType move_target_path = new TorritroDataType();
            int m_moveType_int;
            if (saveDict.IsAttributeExists("move_target", out move_target_path))
            {
                move_target = DDSystem.Instance.
                    heros[0].transform;
            }
            saveDict.TryGetAttribute("m_moveType", out m_moveType_int);
            // Casts back the stored number, so it depends on MonsterMoveType's declaration order.
            m_moveType = (MonsterMoveType)m_moveType_int;
            saveDict.TryGetAttribute("blockMove_timer", out blockMove_timer);
            Vector3 blockMove_moveDiff_v3 = Vector3.zero;
            saveDict.TryGetAttribute("blockMove_moveDiff", ref blockMove_moveDiff_v3);
            blockMove_moveDiff = blockMove_moveDiff_v3;
            int blockMove_target_dir_in_y_int;
            saveDict.TryGetAttribute("blockMove_target_dir_in_y", out blockMove_target_dir_in_y_int);
            blockMove_target_dir_in_y = (DIR)blockMove_target_dir_in_y_int;
            int blockMove_target_dir_in_x_int;
            saveDict.TryGetAttribute("blockMove_target_dir_in_x", out blockMove_target_dir_in_x_int);
            blockMove_target_dir_in_x = (DIR)blockMove_target_dir_in_x_int;
            saveDict.TryGetAttribute("blockMove_moveDiffTimer", out blockMove_moveDiffTimer);
            saveDict.TryGetAttribute("MoveAroundForTargetOneSideAnotherWay_timer", out MoveAroundForTargetOneSideAnotherWay_timer);
            saveDict.TryGetAttribute("MoveAroundForTargetOneSideAnotherWay_toPos", ref MoveAroundForTargetOneSideAnotherWay_toPos);

        }

        /// <summary>
        /// Values are saved by number (BlockMove 0, Normal 1, circling 2), so reordering the
        /// members changes the meaning of existing saves.
        /// </summary>
        protected enum MonsterMoveType
        {
            BlockMove,
            Normal,//正常
            MoveAroundForTargetOneSideAnotherWay,//绕后
        }


    }
}
