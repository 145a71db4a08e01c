/*
 * Controls an archer that switches on a timer between a mobile Idle state and a stationary
 * AttackIdle state, and fires only in AttackIdle. Update() makes the switch, playing a transition
 * animation and swapping the idle clip. move() and attack() read m_state each frame, and
 * hard-value calculation is on only while moving.
 */
using ND;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
	public class AI_DemonArcher : MonsterAI
	{
		public AnimationClip atk_idle_clip;
		public AnimationClip idle_clip;
		private AnimatorOverrideController overrideController;

		private enum DemonArcherState
		{
			Idle = 0,
			AttackIdle = 1,
		}
		private DemonArcherState m_state;
		int m_tmpHardValueBase = 1;
		/// <summary>
		/// The first switch comes after 3 s. m_state starts at Idle, so that switch enters
		/// AttackIdle.
		/// </summary>
		private float m_state_timer = 3.0f;

		protected override void Start()
		{
			base.Start();
			overrideController = new AnimatorOverrideController();
			attack_rate = 3.0f;
			m_tmpHardValueBase = monster.m_beAttackedHardValueBase;
		}

		/// <summary>
		/// Counts the timer down and switches only on a frame where it is already at or below zero.
		/// AttackIdle lasts 4 to 6 s and Idle lasts 6 to 8 s.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if(m_state_timer > 0)
			{
				m_state_timer -= Time.deltaTime;
				return;
			}

			if(m_state == DemonArcherState.AttackIdle)
			{
				m_state = DemonArcherState.Idle;
				m_state_timer = Random.Range(6.0f,8.0f);
				monsterAnim.attack2();
				monsterAnim.ChangeStateClip("idle", idle_clip);
				Debug.LogWarning("CHANGE!!!-----ATTACK IDLE");

			}
			else
			{
				m_state = DemonArcherState.AttackIdle;
				m_state_timer = Random.Range(4.0f, 6.0f);
				monsterAnim.attack1();
				monsterAnim.ChangeStateClip("idle", atk_idle_clip);
				Debug.LogWarning("CHANGE!!!-----NORMAL IDLE");
			}

			
		}

		/// <summary>
		/// Picks the nearest target within 15 units on every call, with no preference for the
		/// current one.
		/// </summary>
		protected override void resetTarget()
		{
			base.resetTarget();
			attack_target = MyAI.getNearestTransform(
				hero_layer.transform, transform, 15.0f);
		}

		protected override void move()
		{
			//Move
			base.move();
			if (m_state == DemonArcherState.Idle)
			{
				monster.m_isCalculHardValue = true;
				switch (m_moveType)
				{
					case MonsterMoveType.None:
						// Between 3 and 15 units in x it circles. Closer than that it backs off,
						// and farther it circles with tighter values.
						if (diff_x_abs > 3.0f && diff_x_abs < 15.0f)
						{
							beginMoveAroundTargetThreeWay(Random.Range(1.0f, 2.0f), 7f, 9f);
						}
						else if (diff_x_abs <= 3.0f)
						{
							beginMoveAwayForTarget(Random.Range(0.5f, 2.0f), 5, Random.Range(0.0f,0.1f));
						}
						else
						{
							beginMoveAroundTargetThreeWay(Random.Range(1.0f, 2.0f), 5, 5f);
						}
						break;
				}

				if (monster.moveHandler.isBlock())
				{
					beginBlockMove(3.0f);
				}
			}
			else if(m_state == DemonArcherState.AttackIdle)
			{
				// In AttackIdle the monster stays planted: hard value is not calculated and it
				// keeps resting for 2 s.
				monster.m_isCalculHardValue = false;
				beginRest(2f);
			}
		}

		protected override void attack()
		{
			base.attack();
			if (m_state == DemonArcherState.AttackIdle && diff_x_abs < 15.0f && diff_y_abs < 2.0f && doAttack
			 && monsterAnim.isCanAtk())
			{
				doAttack = false;
				turnToTarget();
				monsterAnim.attack0();
				// After a shot, there is a 30% chance to retreat 3 to 7 units; otherwise it rests.
				if (Random.Range(0, 100) < 30)
				{
					beginMoveAwayForTarget(Random.Range(0.5f,3.0f), Random.Range(3,8), 0.15f);
				}
				else
				{
					beginRest(Random.Range(0.2f, 1.0f));
				}
			}
		}


		/// <summary>
		/// 保存信息
		/// </summary>
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("m_state", (int)this.m_state);
			saveDict.SetAttribute("m_state_timer", this.m_state_timer);
		}
		/// <summary>
		/// 恢复信息
		/// </summary>
		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			int _m_state;
			saveDict.TryGetAttribute("m_state", out _m_state);
			this.m_state = (DemonArcherState)_m_state;
			saveDict.TryGetAttribute("m_state_timer", out this.m_state_timer);
		}
	}
}
