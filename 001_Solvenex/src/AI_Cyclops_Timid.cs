/*
 * Drives a monster that wanders near its target and periodically launches a rolling charge.
 * attack() starts the roll through rollingAttack() when doSkill is set, either by the base class
 * from the rollingAttackCD timers or forced through lowHpPotential. While isRolling is true,
 * move() hands every frame to doRollingAttackMove(). That method waits for the wind-up, steers
 * toward the target while the timer runs, then plays an ending animation and slides to a stop.
 * attackCollided() and monsterBeAttackedBefore() change the same roll fields from hit callbacks,
 * and SetSaveState/RestoreState persist them so a roll can resume mid-way.
 */
using UnityEngine;
using ND;
using DrareRix;

namespace Solvenex
{
    public class AI_Cyclops_Timid : MonsterAI
    {
    	/// <summary>
    	/// Multiplies monster.MoveSpeed for the roll velocity; doRollingEnd uses a fifth of it,
    	/// e.g. MoveSpeed 2 gives 10 while rolling and 2 while sliding out.
    	/// </summary>
    	public float rollingSpeedFactor = 5.0f;

        /// <summary>
        /// Count of forced rolls: each attack() call that finds doSkill false spends one to set it.
        /// Every hit taken at or below 30% HP refills it to 2.
        /// </summary>
        [Range(0.0f,20.0f)]
        public int lowHpPotential = 0;

        /// <summary>
        /// Start value of rollingAttackTimer and also the overrun limit: the roll is cleared once
        /// the timer drops below its negative. With 2.0 the monster steers for up to 2 s and is
        /// forced out of the roll when the timer passes -2.
        /// </summary>
        public float rollingDurationDefalut = 2.0f;
        /// <summary>
        /// Copied into both skill_rate and skill_timer in Start, so it sets the spacing between
        /// normal rolls.
        /// </summary>
        public float rollingAttackCD = 12.0f;
        /// <summary>
        /// Largest vertical component doRolling lets rollingDir take each frame, which limits how
        /// sharply the roll can track the target in y.
        /// </summary>
        [Range(0.0f,1.0f)]
        public float rollingAttackSteering = 0.3f;

        /// <summary>
        /// Search radius used only when there is no current target.
        /// </summary>
        public float searchingScan = 14.0f;
        /// <summary>
        /// When false, rolling spawns smoke but no small stones.
        /// </summary>
        public bool isCreateRock = true;

        /// <summary>
        /// Animator state played when the roll timer expires. It is "skillC" by default and becomes
        /// "skillB" after the roll hits something. doRollingEnd also reads it to choose the rest
        /// length.
        /// </summary>
        private string rollingAttackEnding = "skillC";
        /// <summary>
        /// normalizedTime of the ending animation past which the roll is finished; 0.3 by default,
        /// 0.6 after a hit.
        /// </summary>
        private float rollingEndShiftRate = 0.3f;

        /// <summary>
        /// True from rollingAttack() until the roll ends, is blocked or is interrupted; it switches
        /// move() to the rolling path and makes attack() return early.
        /// </summary>
        private bool isRolling;
        /// <summary>
        /// True during the wind-up, before the animator reaches "idle"; the roll timer does not run
        /// while it is set.
        /// </summary>
        private bool isPreparing;
        /// <summary>
        /// Counts down only after the wind-up; it goes negative during the ending phase.
        /// </summary>
        private float rollingAttackTimer;
        /// <summary>
        /// Set once the timer expires so the ending animation is started only once.
        /// </summary>
        private bool rollingAttackDone;
        /// <summary>
        /// Unit direction chosen in doRollingPrepare; doRolling overwrites only its y component.
        /// </summary>
        private Vector2 rollingDir;
        /// <summary>
        /// Latched once the ending animation passes rollingEndShiftRate; after that the monster
        /// rests.
        /// </summary>
        private bool rollingAttackEndDone;
        /// <summary>
        /// Time until the next smoke puff and stone burst.
        /// </summary>
        private float smokerTimer;
        /// <summary>
        /// Guards attackCollided so the hit bonus is applied once per roll.
        /// </summary>
        private bool isHit;

        /// <summary>
        /// Registers with MonsterBeAttackedSub, which presumably routes incoming hits to
        /// monsterBeAttackedBefore. It also aligns the skill timers with rollingAttackCD.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            MonsterBeAttackedSub.Instance.addObserver(this);
            skill_rate = rollingAttackCD;
            skill_timer = rollingAttackCD;
            // Objects whose name contains "mini" or "_little" lose their ShakeCameraReceiver
            // component.
            if (gameObject.name.Contains("mini")
            	|| gameObject.name.Contains("_little"))
            {
                Destroy(GetComponent<ShakeCameraReceiver>());
            }
        }

        /// <summary>
        /// With no target, takes the nearest one within searchingScan. Otherwise the target is
        /// replaced only when getRandomTransformDiscovered returns one within 5 units.
        /// </summary>
        protected override void resetTarget()
        {
            base.resetTarget();
            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform, searchingScan);
            }
            else
            {
                Transform target = MyAI.getRandomTransformDiscovered(
                    hero_layer.transform, transform, 5.0f);
                if (target != null)
                {
                    attack_target = target;
                }
            }
        }

        protected override void move()
        {
            base.move();
            if (isRolling)
            {
                doRollingAttackMove();
            }
            else
            {
                doNormalMove();
            }
        }

        /// <summary>
        /// Order matters. Exit if there is no target, attacks are on cooldown, the animator forbids
        /// attacking, or a roll is running. Next, a forced skill may set doSkill. A ready skill
        /// starts the roll and returns before any melee check.
        /// </summary>
        protected override void attack()
        {
            base.attack();
            if (attack_target == null
                || !doAttack
                || !monsterAnim.isCanAtk()
                || isRolling)
            {
                return;
            }

            // Example: lowHpPotential 2 gives two extra rolls back to back, since each roll clears
            // doSkill and the next attack() sets it again.
            if (lowHpPotential > 0 && !doSkill)
            {
                doSkill = true;
                lowHpPotential--;
            }

            if (doSkill
                && !monster.moveHandler.isBlock())
            {
                // Rolls if HP is at most 60% (maxHp 100, CurrentHp 60 qualifies) or the target is
                // more than 5 units away. Otherwise doSkill stays set and the melee check runs.
                // The roll is not started while the move handler reports a block.
                if ((monster.propertiesInspector.CurrentHp <= monster.propertiesInspector.maxHp * 0.6) ||
                    dist_2_target > 5)
                {
                    rollingAttack();
                    return;
                }
            }

            // Melee needs the target within AttackDis and nearly level, with a vertical gap under
            // 0.2.
            if (dist_2_target < monster.AttackDis
                && diff_y_abs < 0.2f)
            {
                doAttack = false;
                turnToTarget();
                monsterAnim.attack3();
            }
        }

        /// <summary>
        /// The first contact during a roll cuts 0.8 s from the timer and switches to the "skillB"
        /// ending with the later 0.6 cutoff. Contacts outside a roll are ignored.
        /// </summary>
        protected override void attackCollided()
        {
            if (isRolling)
            {
                if (!isHit)
                {
                    rollingAttackTimer -= 0.8f;
                    rollingAttackEnding = "skillB";
                    rollingEndShiftRate = 0.6f;
                }
                isHit = true;
            }
        }

        /// <summary>
        /// While rolling, a hit for which isTargetOpposite returns true for the attack direction
        /// does no damage, no hard value and no critical.
        /// </summary>
        protected override void monsterBeAttackedBefore(AttackInfo attackInfo)
        {
            if (isRolling
                && monster.isTargetOpposite(attackInfo.attack_dir))
            {
                attackInfo.real_damage = 0;
                attackInfo.hard_value = 0;
                attackInfo.isCritial = false;
            }

            //Low HP
            if(monster.propertiesInspector.CurrentHp <= monster.propertiesInspector.maxHp * 0.3)
            {
                // Set on every hit at or below 30% HP, so the forced-roll count keeps refilling
                // while the monster stays that low.
                lowHpPotential = 2;
            }
        }

        /// <summary>
        /// Picks a new movement only when none is active (MonsterMoveType.None).
        /// </summary>
        private void doNormalMove()
        {
            switch(m_moveType)
            {
                case MonsterMoveType.None:
                    // A value of 0 (1 in 10) means a short rest.
                    int randomValue = UnityEngine.Random.Range(0, 10);
                    // This is 3 when a skill is ready and 10 otherwise. Random.Range(0, 10) yields
                    // 0 to 9, so the monster backs off only while a roll is ready and the target
                    // is within 4 units, with a 6 in 10 chance (values 4 to 9).
                    var farBackProb = 3 + (doSkill ? 0 : 7);

                    if (randomValue == 0)
                    {
                        beginRest(UnityEngine.Random.Range(1.0f, 2.0f));
                    }
                    else if (dist_2_target < 4.0f
                             && UnityEngine.Random.Range(0, 10) > farBackProb)
                    {
                        beginMoveAwayForTarget(UnityEngine.Random.Range(2.0f,4.0f), 7, UnityEngine.Random.Range(0.0f,0.3f));
                    }
                    else
                    {
                        beginMoveToTargetYPrefered(UnityEngine.Random.Range(1.0f, 2.0f), 3, 1.0f);
                    }
                break;
            }
        }

        /// <summary>
        /// Resets every roll field so nothing carries over from the previous roll, including the
        /// ending choice changed by a hit. It then cross-fades to the "attack0" wind-up.
        /// </summary>
        private void rollingAttack()
        {
            turnToTarget();
            m_moveType = MonsterMoveType.None;
            doAttack = false;
            doSkill = false;
            isRolling = true;
            isPreparing = true;
            rollingAttackTimer = rollingDurationDefalut;
            rollingAttackDone = false;
            rollingAttackEndDone = false;
            isHit = false;
            smokerTimer = 0.0f;
            rollingAttackEnding = "skillC";
            rollingEndShiftRate = 0.3f;
            monsterAnim.animator.CrossFade("attack0",0.1f);
        }

        /// <summary>
        /// Per-frame order: the hit-reaction check runs first and may end the roll. While the timer
        /// is positive, the block check runs before movement so a blocked roll does not move that
        /// frame. After expiry the ending plays and doRollingEnd runs.
        /// </summary>
        private void doRollingAttackMove()
        {
            if (isPreparing)
            {
                doRollingPrepare();
            }
            else
            {
                doRollingHardValue();
                if(!isRolling)
                {
                	return;
                }

                rollingAttackTimer -= UnityEngine.Time.deltaTime;
                if (rollingAttackTimer < 0)
                {
                    if (!rollingAttackDone)
                    {
                        // Played only on the first frame the timer is negative.
                        monsterAnim.animator.Play(rollingAttackEnding);
                    }
                    rollingAttackDone = true;
                }
                else
                {
                    doRollingBlock();
                    doRolling();
                }

                // Runs each frame while the animator is in the ending state.
                if (rollingAttackDone && !monsterAnim.isNotInState(rollingAttackEnding))
                {
                    doRollingEnd();
                }

                // Forced exit if the ending never completes, e.g. with duration 2 the roll is
                // cleared when the timer passes -2.
                if(rollingAttackTimer < -1.0f * rollingDurationDefalut)
                {
                	isRolling = false;
                }
            }
        }

        /// <summary>
        /// The wind-up ends when the animator reports the "idle" state. rollingDir is set to the
        /// normalized vector to the target only when isTargetOpposite returns true for the target's
        /// side; otherwise the previous direction is kept.
        /// </summary>
        private void doRollingPrepare()
        {
            if (!monsterAnim.isNotInState("idle"))
            {
                isPreparing = false;
            }

            var diff = (Vector2)(attack_target.position - transform.position);
            if (monster.isTargetOpposite(diff.x > 0 ? DIR.RIGHT : DIR.LEFT))
            {
                rollingDir = diff.normalized;
            }
        }

        /// <summary>
        /// Moves only while monsterAnim.otherAttack("run") returns true. With steering 0.3, a y gap
        /// of 1.2 gives y = 0.3 and a gap of -0.1 gives -0.1. The x component is left as it was and
        /// the vector is not renormalized.
        /// </summary>
        private void doRolling()
        {
            if (monsterAnim.otherAttack("run"))
            {
                var diff = (Vector2)(attack_target.position - transform.position);
                if (monster.isTargetOpposite(diff.x > 0 ? DIR.RIGHT : DIR.LEFT))
                {
                    rollingDir.y = Mathf.Abs(diff.y) > rollingAttackSteering ? Mathf.Sign(diff.y) * rollingAttackSteering : diff.y;
                }

                // The move handler offsets are set every frame, so the roll stops once this method
                // stops running.
                Vector2 move = rollingDir * monster.MoveSpeed * rollingSpeedFactor;
                monster.moveHandler.offset_x = move.x;
                monster.moveHandler.offset_y = move.y;

                //Smoker & rock
                smokerTimer -= UnityEngine.Time.deltaTime;
                // Smoke every 0.15 to 0.3 s. The integer Range(4, 9) gives 4 to 8 stones per
                // burst.
                if (smokerTimer < 0)
                {
                    smokerTimer = UnityEngine.Random.Range(0.15f, 0.3f);
                    monster.BornSmoke(transform.position);

                    if (isCreateRock)
                    {
                        monster.BornSmallStone(transform.position
                            , UnityEngine.Random.Range(4, 9), 3.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Once the ending animation passes rollingEndShiftRate, the roll ends with a rest. At or
        /// below 30% HP the rest is 3 to 4 s after "skillC" and 2 to 3 s after "skillB"; otherwise
        /// 2 to 3 s or 1 s. Before that point the monster slides on at 20% roll speed with a fixed
        /// 5 stones per burst.
        /// </summary>
        private void doRollingEnd()
        {
            if (monsterAnim.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > rollingEndShiftRate)
            {
                rollingAttackEndDone = true;
            }

            if (rollingAttackEndDone)
            {
                isRolling = false;
                if (monster.propertiesInspector.CurrentHp <= monster.propertiesInspector.maxHp * 0.3)
                {
                    doAttack = false;
                    if (rollingAttackEnding == "skillC")
                    {
                        beginRest(UnityEngine.Random.Range(3.0f,4.0f));
                    }
                    else
                    {
                        beginRest(UnityEngine.Random.Range(2.0f, 3.0f));
                    }
                }
                else
                {
                    doAttack = false;
                    Debug.LogError(rollingAttackEnding);
                    if (rollingAttackEnding == "skillC")
                    {
                        beginRest(UnityEngine.Random.Range(2.0f, 3.0f));
                    }
                    else
                    {
                        beginRest(UnityEngine.Random.Range(1.0f, 1.0f));
                    }
                }
            }
            else
            {
                //Move
                Vector2 move = rollingDir * monster.MoveSpeed * rollingSpeedFactor * 0.2f;
                monster.moveHandler.offset_x = move.x;
                monster.moveHandler.offset_y = move.y;

                smokerTimer -= UnityEngine.Time.deltaTime;
                if (smokerTimer < 0)
                {
                    smokerTimer = UnityEngine.Random.Range(0.15f, 0.3f);
                    monster.BornSmoke(transform.position);

                    if (isCreateRock)
                    {
                        monster.BornSmallStone(transform.position
                            , 5, 4.0f);
                    }
                }               
            }
        }

        /// <summary>
        /// If the animator enters a hit-reaction or knock-down state, the roll is cancelled and the
        /// monster rests for 2 s. The caller then returns before the timer logic.
        /// </summary>
        private void doRollingHardValue()
        {
            if (isRolling)
            {
                if (!monsterAnim.isNotInState("beAttackedA")
                    || !monsterAnim.isNotInState("beAttackedB")
                    || !monsterAnim.isNotInState("beKnockedDown"))
                {
                    isRolling = false;
                    doAttack = false;
                    rollingAttackTimer -= rollingDurationDefalut;
                    beginRest(UnityEngine.Random.Range(2.0f, 2.0f));
                }
            }
        }

        /// <summary>
        /// Hitting a block ends the roll with the "beAttackedB" reaction. The rest is 2 to 3 s at
        /// or below 30% HP, when the next attack is also held back, and 1 to 2 s otherwise.
        /// </summary>
        private void doRollingBlock()
        {
            if (monster.moveHandler.isBlock())
            {
                monsterAnim.animator.CrossFade("beAttackedB", 0.1f);
                isRolling = false;
                rollingAttackTimer -= rollingDurationDefalut;
                if (monster.propertiesInspector.CurrentHp <= monster.propertiesInspector.maxHp * 0.3)
                {
                    doAttack = false;
                    beginRest(UnityEngine.Random.Range(2.0f, 3.0f));
                }
                else
                {
                    beginRest(UnityEngine.Random.Range(1.0f, 2.0f));
                }
            }
        }

		//[WN-11] 保存状态
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
            saveDict.SetAttribute("lowHpPotential", this.lowHpPotential);
            saveDict.SetAttribute("isRolling", this.isRolling);
            saveDict.SetAttribute("isPreparing", this.isPreparing);
            saveDict.SetAttribute("rollingAttackTimer", this.rollingAttackTimer);
            saveDict.SetAttribute("rollingAttackDone", this.rollingAttackDone);
            saveDict.SetAttribute("rollingDir", (Vector3)this.rollingDir);
            saveDict.SetAttribute("rollingAttackEndDone", this.rollingAttackEndDone);
            saveDict.SetAttribute("smokerTimer", this.smokerTimer);
            saveDict.SetAttribute("isHit", this.isHit);
            saveDict.SetAttribute("rollingAttackEnding", ND.Utility.ParseToLudeoNull(this.rollingAttackEnding));
            saveDict.SetAttribute("rollingEndShiftRate", this.rollingEndShiftRate);
		}

		//[WN-11] 恢复状态
		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
            saveDict.TryGetAttribute("lowHpPotential", out this.lowHpPotential);
            saveDict.TryGetAttribute("isRolling", out this.isRolling);
            saveDict.TryGetAttribute("isPreparing", out this.isPreparing);
            saveDict.TryGetAttribute("rollingAttackTimer", out this.rollingAttackTimer);
            saveDict.TryGetAttribute("rollingAttackDone", out this.rollingAttackDone);
            Vector3 _rollingDir;
            saveDict.TryGetAttribute("rollingDir", out _rollingDir);
            this.rollingDir = _rollingDir;
            saveDict.TryGetAttribute("rollingAttackEndDone", out this.rollingAttackEndDone);
            saveDict.TryGetAttribute("smokerTimer", out this.smokerTimer);
            saveDict.TryGetAttribute("isHit", out this.isHit);
            string _rollingAttackEnding;
            saveDict.TryGetAttribute("rollingAttackEnding", out _rollingAttackEnding);
            this.rollingAttackEnding = ND.Utility.ParseFromLudeoNull(_rollingAttackEnding);
            saveDict.TryGetAttribute("rollingEndShiftRate", out this.rollingEndShiftRate);
		}
    }
}
