/*
 * A plant shooter that stays rooted until a hero comes within 4.5 horizontally and 2 vertically,
 * or it is hit. Then an RPC sent to all clients makes it mobile. Until the switch it is held under
 * the stage's other layer with movement disabled and only turns to face the target. Afterwards it
 * moves around the target and fires an Extra_DamageObject set to follow it. isMoveable and
 * needMove are saved and restored, so the switch survives a restore.
 */
using System;
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
	public class AI_MoveablePlantShooter : MonsterAI
	{
		protected override void Start()
		{
			base.Start();
			this.monster.CanNotMove();
		}

		protected override void Update()
		{
			base.Update();
			if (!this.isMoveable)
			{
				// Every client, not only the master, re-parents the rooted plant each frame,
				// before the master-only checks.
				base.transform.parent = this.ddSystem.stageCtrl.cur_stage.other_layer;
			}
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			if (!base.photonView.isActived)
			{
				return;
			}
			if (this.isMoveable)
			{
				return;
			}
			if (this.diff_x_abs < 4.5f && this.diff_y_abs < 2f)
			{
				this.needMove = true;
			}
			// The switch waits for the idle state, so an attack in progress is not cut off.
			if (this.needMove && this.monsterAnim.IsIdle())
			{
				DDSystem.FuncRpcVoid funcRpc = new DDSystem.FuncRpcVoid(this.RpcSwitchToMoveable);
				this.ddSystem.CallRpcByViewID(RpcTarget.All, funcRpc, base.photonView.ViewID, new object[0]);
			}
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == this.attack_target)
			{
				this.attack_target = MyAI.getNearesTransformLimitY(this.hero_layer.transform, base.transform, 8.5f, 2f);
			}
			else
			{
				Transform nearesTransformLimitY = MyAI.getNearesTransformLimitY(this.hero_layer.transform, base.transform, 15f, 2f);
				if (null != nearesTransformLimitY)
				{
					this.attack_target = nearesTransformLimitY;
				}
			}
		}

		protected override void discoverTarget()
		{
			base.discoverTarget();
			this.reset_target_time = 0.1f;
		}

		protected override void move()
		{
			base.move();
			if (this.isMoveable)
			{
				if (this.m_moveType == MonsterAI.MonsterMoveType.None)
				{
					// About 2 in 10 idle ticks become a rest.
					if (UnityEngine.Random.Range(0, 10) < 2)
					{
						this.beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
					}
					else
					{
						this.beginMoveAroundTargetThreeWay(4f, 6f, 9f);
					}
				}
				if (this.monster.moveHandler.isBlock())
				{
					this.beginBlockMove(1f);
				}
			}
			else if (this.diff_x_abs > 0.2f && this.diff_x * this.monster.getDir() < 0f && !this.monsterAnim.isAttacking())
			{
				this.monster.moveHandler.needTurn = true;
			}
		}

		protected override void attack()
		{
			base.attack();
			if (this.dist_2_target < this.monster.AttackDis && this.diff_y_abs < 0.8f && this.doAttack)
			{
				this.doAttack = false;
				this.monsterAnim.attack0();
				this.turnToTarget();
				// The projectile is set up after attack0 with a height of 0.85 and told to follow
				// the current target.
				Extra_DamageObject extraDamageObject = base.GetComponent<Extra_DamageObject>();
				extraDamageObject.fly_height = 0.85f;
				extraDamageObject.MsgSetupIsFollowing(true);
				extraDamageObject.MsgSetupAttackTarget(this.attack_target);
			}
		}

		private void RpcSwitchToMoveable()
		{
			this.isMoveable = true;
			base.transform.parent = this.ddSystem.stageCtrl.cur_stage.monster_layer;
			// Activates every direct child, swaps in the override animator controller and retags
			// the shadow, then plays discover.
			for (int i = 0; i < base.transform.childCount; i++)
			{
				base.transform.GetChild(i).gameObject.SetActive(true);
			}
			this.monsterAnim.animator.runtimeAnimatorController = this.animCtrl;
			this.monsterAnim.discover();
			this.monster.CanMove();
			this.monster.ShadowTransform.tag = "monster_shadow";
		}

		private void CreatureBeAttacked(int dir)
		{
			// Any hit, from any direction, requests the switch.
			this.needMove = true;
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isMoveable", this.isMoveable);
			saveDict.SetAttribute("needMove", this.needMove);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isMoveable", out this.isMoveable);
			saveDict.TryGetAttribute("needMove", out this.needMove);
		}

		public AnimatorOverrideController animCtrl;

		private bool isMoveable;

		private bool needMove;
	}
}
