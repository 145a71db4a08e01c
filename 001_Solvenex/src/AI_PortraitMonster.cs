/*
 * A portrait that becomes either a real monster or a plain decoration when it spawns. The master
 * client picks an index and sends it to every client through RpcInitPortait, where an index past
 * the sprite count means decoration. A real one stays under other_layer until a hero enters
 * bornRange, then activates through an RPC, waits bornActionDelay, and moves around the target
 * with dash attacks. afterBornTimer and isBorn are saved and restored.
 */
using System;
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
	public class AI_PortraitMonster : MonsterAI
	{
		protected override void Start()
		{
			base.Start();
			this.monsterAnim.unactivated();
			this.monster.m_isFlyingCreature = true;
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			if (!base.photonView.isActived)
			{
				return;
			}
			// In single player the global random state is saved. It is then seeded through
			// GetSyncSeed from the name, sibling index, level and stage index, and restored after
			// the roll.
			UnityEngine.Random.State state = UnityEngine.Random.state;
			if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
			{
				string initStr = base.transform.name + "_" + base.transform.GetSiblingIndex().ToString() + "_" + this.ddSystem.stageCtrl.level.ToString() + "_" + this.ddSystem.stageCtrl.stageIndex.ToString();
				UnityEngine.Random.InitState(this.ddSystem.GetSyncSeed(initStr));
			}
			// The index encodes both choices. 0..n-1 means a monster with that sprite, and with
			// probability 1 - isMonsterRate (0.4 by default) n is added. For example, with n 3 a
			// roll of 1 becomes 4, a decoration showing sprite 1.
			int portraitIndex = UnityEngine.Random.Range(0, this.portraitSprties.Length);
			if (UnityEngine.Random.value > this.isMonsterRate)
			{
				portraitIndex += this.portraitSprties.Length;
			}
			DDSystem.FuncRpcInt funcRpc = new DDSystem.FuncRpcInt(this.RpcInitPortait);
			this.ddSystem.CallRpcByViewID(RpcTarget.All, funcRpc, base.photonView.ViewID, new object[]
			{
				portraitIndex
			});
			if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
			{
				UnityEngine.Random.state = state;
			}
		}

		private void RpcInitPortait(int param)
		{
			// For a decoration, the monster components and this AI are destroyed. Unity's Destroy
			// takes effect at the end of the frame, so the lines after it still run.
			if (param >= this.portraitSprties.Length)
			{
				SortingObj sortingObj = base.gameObject.GetComponent<SortingObj>();
				BodyCollideDetector bodyCollideDetector = this.monster.GetComponentInChildren<BodyCollideDetector>();
				if (bodyCollideDetector != null)
				{
					UnityEngine.Object.Destroy(bodyCollideDetector);
				}
				UnityEngine.Object.Destroy(sortingObj);
				UnityEngine.Object.Destroy(this.monster.monsterData);
				UnityEngine.Object.Destroy(this.monster);
				UnityEngine.Object.Destroy(this.monsterAnim);
				UnityEngine.Object.Destroy(this);
				// A higher posY gives a lower sorting order. For example, posY 2 gives -200 * 10 +
				// 6000 = 4000.
				this.portraitRender.sortingOrder = (int)(-this.posY * 100f) * 10 + 6000;
			}
			this.portraitRender.sprite = this.portraitSprties[param % this.portraitSprties.Length];
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			// It switches target only when a hero is within 12, and otherwise keeps the old one.
			Transform nearestTransform = MyAI.getNearestTransform(this.hero_layer.transform, base.transform, 12f);
			if (nearestTransform != null)
			{
				this.attack_target = nearestTransform;
			}
		}

		public override void StartBorn()
		{
			base.StartBorn();
			this.isBorn = true;
			base.transform.parent = this.ddSystem.stageCtrl.cur_stage.monster_layer;
		}

		protected override void Update()
		{
			base.Update();
			// An unborn portrait is held under other_layer every frame, and afterBornTimer counts
			// only after birth.
			if (!this.isBorn)
			{
				base.transform.parent = this.ddSystem.stageCtrl.cur_stage.other_layer;
				return;
			}
			this.afterBornTimer += Time.deltaTime;
		}

		protected override void move()
		{
			base.move();
			// A hero inside the per-axis bornRange box births it and asks all clients to activate
			// it through RpcMonsterActive.
			if (!this.isBorn && this.diff_x_abs < this.bornRange.x && this.diff_y_abs < this.bornRange.y)
			{
				this.isBorn = true;
				this.ddSystem.photonView.RPC("RpcMonsterActive", RpcTarget.All, new object[]
				{
					base.photonView.ViewID
				});
			}
			if (this.afterBornTimer < this.bornActionDelay)
			{
				return;
			}
			if (this.m_moveType == MonsterAI.MonsterMoveType.None)
			{
				this.beginMoveAroundForTargetOneSideAnotherWay(4f, 2.7f, 0.12f);
			}
			if (this.monster.moveHandler.isBlock())
			{
				this.beginMoveAroundForTargetAnotherSide(3f, 2.7f, 0.2f);
			}
		}

		protected override void attack()
		{
			if (!this.monster.IsAlive)
			{
				return;
			}
			base.attack();
			// No attacks start in the first 0.5 s after birth, whatever bornActionDelay is.
			if (this.afterBornTimer < 0.5f)
			{
				return;
			}
			if (this.dist_2_target < 3f && this.diff_y_abs < 0.25f && this.doAttack)
			{
				this.doAttack = false;
				this.monsterAnim.attack0();
				if (this.diff_x * this.monster.getDir() < 0f)
				{
					this.monster.moveHandler.needTurn = true;
				}
				// Right after attacking, the current movement is dropped and it starts circling
				// toward the other side of the target.
				this.m_moveType = MonsterAI.MonsterMoveType.None;
				this.beginMoveAroundForTargetAnotherSide(3f, 4f, 0.12f);
			}
			if (this.monsterAnim.isAttacking())
			{
				float normalizedTime = this.monsterAnim.cur_stateInfo.normalizedTime;
				if (normalizedTime > 0.265f && normalizedTime < 0.5f)
				{
					// The dash runs between 26.5% and 50% of the attack animation. For example,
					// normalizedTime 0.3825 gives x = 0.1175 / 0.235 = 0.5.
					float x = (normalizedTime - 0.265f) / 0.235f;
					Vector3 dashOffset = MyAI.dashX_sin_0_pi(this.monster.getDir(), 15f, x);
					this.monster.moveHandler.offset_x = dashOffset.x;
				}
			}
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("afterBornTimer", this.afterBornTimer);
			saveDict.SetAttribute("isBorn", this.isBorn);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("afterBornTimer", out this.afterBornTimer);
			saveDict.TryGetAttribute("isBorn", out this.isBorn);
		}

		public Sprite[] portraitSprties;

		public SpriteRenderer portraitRender;

		public Vector2 bornRange;

		public float posY;

		public float isMonsterRate = 0.6f;

		public float bornActionDelay = 0.5f;

		private float afterBornTimer;

		private bool isBorn;
	}
}
