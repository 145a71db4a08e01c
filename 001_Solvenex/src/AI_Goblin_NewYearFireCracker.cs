/*
 * Controls a firecracker goblin that runs in and dash-attacks heroes. On the master client, it may
 * drop a bomb pickup after it dies. Update catches the death once; DropBomb waits 0.5 s and drops
 * with 80% chance, unless StartBomb cleared isCanDrop first. Idle moves favour running in from
 * afar and backing off when misaligned vertically. The dash direction goes to other clients once
 * per dash, and all flags are saved so a restored goblin keeps its drop and move history.
 */
using System.Collections;
using DrareRix;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	public class AI_Goblin_NewYearFireCracker : MonsterAI
	{
		private bool isCanDrop = true;

		private bool isHadDropped;

		/// <summary>
		/// Public switch. When true, the first idle move is a single approach with a longer random
		/// third argument.
		/// </summary>
		public bool needFirstMove;

		private bool isFirstMove;

		private Vector3 dash_dir;

		/// <summary>
		/// Re-armed on every tick without a dash, so the direction RPC is sent only on the first
		/// tick of each dash.
		/// </summary>
		private bool _sync_dash_info_flag = false;

		protected override void Start()
		{
			base.Start();
			monster.MaxEstimatespeed = 10f;
		}

		protected override void Update()
		{
			base.Update();
			// The drop decision runs only on the master client, only once (isHadDropped), and only
			// while the view is active.
			if (!PhotonNetwork.IsMasterClient)
			{
				return;
			}
			if (isHadDropped)
			{
				return;
			}
			if (!monster.photonView.isActived)
			{
				return;
			}
			if (!monster.IsAlive && isCanDrop)
			{
				isHadDropped = true;
				StartCoroutine(DropBomb());
			}
		}

		private IEnumerator DropBomb()
		{
			yield return new WaitForSeconds(0.5f);
			if (Random.Range(0, 100) < 80)
			{
				// Random.Range(0, 100) yields 0–99 and values 0–79 pass, so the chance is 80%.
				ddSystem.itemDropSys.props_dropSys.GetActivePropsByType(base.transform.localPosition, Props.ActiveCategory.Bomb);
			}
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 8f);
			}
			else
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 20f);
			}
		}

		protected override void move()
		{
			base.move();
			if (m_moveType == MonsterMoveType.None)
			{
				// Being blocked takes priority over every other idle choice.
				if (monster.moveHandler.isBlock())
				{
					beginBlockMove(2f);
					return;
				}
				if (needFirstMove && !isFirstMove)
				{
					beginMoveToTargetYPrefered(2f, 10, UnityEngine.Random.Range(4.5f, 7f));
					isFirstMove = true;
					return;
				}
				int roll = Random.Range(0, 10);
				if (roll == 0)
				{
					beginRest(Random.Range(0.5f, 1.5f));
					return;
				}
				// More than 5 units away in x: run in. Under 4 in x but more than 0.25 off
				// vertically: retreat, briefly (0.5–1) or longer (2–4) depending on the same roll.
				// Otherwise approach.
				if (diff_x_abs > 5f)
				{
					beginRunToTargetYPrefered(3f, 3f, 5);
					return;
				}
				if (diff_x_abs < 4f && diff_y_abs > 0.25f)
				{
					if (roll < 5)
					{
						beginMoveAwayForTarget(Random.Range(0.5f, 1f), Random.Range(7f, 8f), Random.Range(0f, 0.15f));
					}
					else
					{
						beginMoveAwayForTarget(Random.Range(2f, 4f), Random.Range(7f, 8f), Random.Range(0f, 0.15f));
					}
					return;
				}
				beginMoveToTargetYPrefered(2f, 10, UnityEngine.Random.Range(3.5f, 7.5f));
			}
			else if ((m_moveType == MonsterMoveType.RunToTargetYPrefered || m_moveType == MonsterMoveType.RunWithOtherAtkToTargetYPrefered) && !monsterAnim.isNotInState("beKnockedDown") && diff_x_abs < 4f)
			{
				// Reached while running toward the target, in the beKnockedDown state and under 4
				// units away in x; it switches to a short approach.
				beginMoveToTargetYPrefered(1f, 5, UnityEngine.Random.Range(4.5f, 7.5f));
			}
		}

		protected override void attack()
		{
			base.attack();
			// Dash-attacks once running within 2.2 units. The local dash_dir keeps the normalized
			// offset to the target for save state.
			if (monsterAnim.isRun() && dist_2_target < 2.2f && monsterAnim.isCanAtk())
			{
				monsterAnim.dashAttack();
				dash_dir = attack_target.localPosition - base.transform.localPosition;
				dash_dir = ((Vector3)dash_dir).normalized;
				beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
			}
			if (monster.isDashFont)
			{
				Vector2 zero = Vector2.zero;
				zero.x = monster.getDir();
				zero.y = attack_target.position.y - base.transform.position.y;
				monster.dash_dir = zero;
				if (_sync_dash_info_flag)
				{
					_sync_dash_info_flag = false;
					monster.photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);
				}
			}
			else
			{
				_sync_dash_info_flag = true;
			}
		}

		[DoNotRename]
		public void StartBomb()
		{
			// Blocks the death drop and sets HP to 1.
			isCanDrop = false;
			monster.propertiesInspector.CurrentHp = 1;
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("isCanDrop", isCanDrop);
			saveDict.SetAttribute("isHadDropped", isHadDropped);
			saveDict.SetAttribute("isFirstMove", isFirstMove);
			saveDict.SetAttribute("dash_dir", dash_dir);
			saveDict.SetAttribute("_sync_dash_info_flag", _sync_dash_info_flag);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("isCanDrop", out isCanDrop);
			saveDict.TryGetAttribute("isHadDropped", out isHadDropped);
			saveDict.TryGetAttribute("isFirstMove", out isFirstMove);
			saveDict.TryGetAttribute("dash_dir", out dash_dir);
			saveDict.TryGetAttribute("_sync_dash_info_flag", out _sync_dash_info_flag);
		}
	}
}
