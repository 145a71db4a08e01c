/*
 * Controls a ranged caster that keeps its distance, fires when roughly level with its target, and
 * uses its skill when the target is very close or far. Firing is driven from attack(), and the
 * teleport itself happens in EvtTeleport, called as an animation event. isScreenBullet alternates
 * with each shot and widens the vertical firing window every other time.
 */
using System.Collections.Generic;
using ND;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex {
	public class AI_DarkMage : MonsterAI
	{
		/// <summary>
		/// Set by discoverTarget; after that, resetTarget searches without a range limit whenever
		/// the ranged searches find nothing.
		/// </summary>
		private bool isBeginFlag;
		private bool isScreenBullet = false;

		protected override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// Like the other monsters, the first search uses a 10-unit radius and a current target is
		/// swapped only for one returned within 5 units. Once discovered, the unlimited search runs
		/// as a last resort.
		/// </summary>
		protected override void resetTarget()
		{
			base.resetTarget();
			if(attack_target == null)
			{
				attack_target = MyAI.getNearestTransform(
				   hero_layer.transform, transform, 10.0f);
			}
			else
			{
				Transform target = MyAI.getRandomTransformDiscovered(
				   hero_layer.transform, transform, 5.0f);
				if(target != null)
				{
					attack_target = target;
				}
			}
			if(isBeginFlag && attack_target == null)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, transform);
			}
		}

		protected override void discoverTarget()
		{
			base.discoverTarget();
			isBeginFlag = true;
		}

		/// <summary>
		/// Roll of 0 to 9: 0 to 1 rests. Otherwise a target under 3 units triggers a retreat. If
		/// not, 2 to 4 circles three ways, 5 to 7 circles one side, and 8 to 9 approaches.
		/// </summary>
		protected override void move()
		{
			base.move();
			switch(m_moveType)
			{
				case MonsterMoveType.None:
					var randomValue = Random.Range(0, 10);

					if(randomValue < 2)
					{
						beginRest(Random.Range(0.2f, 1.5f));
					}
					else if(dist_2_target < 3)
					{
						beginMoveAwayTargetXAwayYNear(2);
					}
					else if(randomValue < 5)
					{
						beginMoveAroundTargetThreeWay(
						5f, 6, 8
						);
					}
					else if(randomValue < 8)
					{
						beginMoveAroundForTargetOneSideAnotherWay(5f, 5.5f, 0.12f);
					}
					else
					{
						beginMoveToTargetYPrefered(Random.Range(1.0f, 3.0f), 10, 2.5f);
					}
				break;
			}

			if(monster.moveHandler.isBlock())
			{
				beginBlockMove(2.0f);
			}
		}

		protected override void attack()
		{
			base.attack();
			bool diff_y = false;

			// Alternates the vertical tolerance per shot: 0.8 after one shot, 0.2 after the next.
			if(isScreenBullet && diff_y_abs < 0.8f)
			{
				diff_y = true;
			}
			else if(diff_y_abs < 0.2f)
			{
				diff_y = true;
			}

			if(doAttack
			&& dist_2_target < monster.AttackDis
			&& diff_y
			&& monsterAnim.isCanAtk())
			{
				doAttack = false;
				monsterAnim.attack0();
				turnToTarget();
				isScreenBullet = !isScreenBullet;
				if(Random.Range(0,10) < 5)
				{
					beginRest(Random.Range(0.2f, 1.0f));
				}
			}
			if(doSkill && monsterAnim.isCanSkill())
			{
				// The skill fires only under 3.5 or over 10 units; between those it stays pending.
				if(dist_2_target < 3.5f
				|| dist_2_target > 10.0f)
				{
					doSkill = false;
					monsterAnim.skill();
				}
			}
		}

		////======= 动画事件
		[DoNotRename]
		private void EvtTeleport()
		{
			if(!Photon.Pun.PhotonNetwork.IsMasterClient)
				return;
			if(attack_target == null)
			{
				return;
			}
			var pos = attack_target.position;
			BoxCollider2D[] coliders = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<BoxCollider2D>();
			var temp_vaild_coliders = new List<BoxCollider2D>();
			for(var i = 0; i < coliders.Length; i++) 
			{
				if(coliders[i] != null)
				{
					if(coliders[i].tag.Equals("move_collider") || coliders[i].tag.Equals("wall"))
					{
						temp_vaild_coliders.Add(coliders[i]);
					}
				}
			}
			for(var i = 0; i < 10; i++)
			{
				var temp_pos = (Vector2)attack_target.position;
				if(Random.Range(0, 2) == 0)
				{
					temp_pos.x += Random.Range(-5.0f, -3.0f);
				}
				else
				{
					temp_pos.x += Random.Range(3.0f, 5.0f);
				}
				temp_pos.y += Random.Range(-1.0f, 1.0f);
				if(MyMath.DistanceYHalf(temp_pos, transform.position) < 3.0f)
					continue;
				var vaild = true;
				for(var j = 0; j < temp_vaild_coliders.Count; j++)
				{
					if(temp_vaild_coliders[j].OverlapPoint(temp_pos))
					{
						vaild = false;
						break;
					}
				}
				if(vaild)
				{
					pos = temp_pos;
					break;
				}
			}
			transform.localPosition = pos;
			turnToTarget();
		}
		/// <summary>
		/// 保存信息
		/// </summary>
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isBeginFlag", this.isBeginFlag);
			saveDict.SetAttribute("isScreenBullet", this.isScreenBullet);
		}
		/// <summary>
		/// 恢复信息
		/// </summary>
		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isBeginFlag", out this.isBeginFlag);
			saveDict.TryGetAttribute("isScreenBullet", out this.isScreenBullet);
		}
	}
}
