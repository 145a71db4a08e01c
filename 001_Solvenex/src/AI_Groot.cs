/*
 * Controls a tree enemy that keeps about 2.5–7 units from heroes, swings at close range and
 * summons a root at the target's position. The summon has three steps. First, attack() starts
 * attack0 when summon_cd is ready. Next, AnimEvt_SummonCirrus on the master client sends the
 * target position to all clients. Last, each client's RpcCirrusPos spawns the root and resets the
 * cooldown. The cooldown, state and state timer go through save and restore.
 */
using DrareRix;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	public class AI_Groot : MonsterAI
	{
		public GameObject treeRoot_Obj;

		/// <summary>
		/// Counts down on each attack tick and must be at or below 0 to summon. It resets to 7 when
		/// the root spawns, not when the animation starts.
		/// </summary>
		private float summon_cd = 7f;

		private GrootState m_state;

		private float m_state_timer;

		protected override void Start()
		{
			base.Start();
			attack_rate = 2f;
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 10f);
			}
			else
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 12f);
			}
		}

		protected override void move()
		{
			base.move();
			if (m_moveType == MonsterMoveType.None)
			{
				// Inside the 2.5–7 band there is a 20% chance to rest for 1 s, otherwise it
				// approaches. Nearer, it backs off; farther, it approaches with larger arguments.
				if (diff_x_abs > 2.5f && diff_x_abs < 7f)
				{
					if (UnityEngine.Random.value < 0.2f)
					{
						beginRest(1f);
					}
					else
					{
						beginMoveToTargetYPrefered(3f, 5, 2.5f);
					}
				}
				else if (diff_x_abs <= 2.5f)
				{
					beginMoveAwayForTarget(UnityEngine.Random.Range(0.5f, 2f), 3f, UnityEngine.Random.Range(0f, 0.1f));
				}
				else
				{
					beginMoveToTargetYPrefered(4f, 7, 2.5f);
				}
			}
			// Below one third of max HP, the state becomes Escape.
			if (monster.propertiesInspector.CurrentHp < monster.propertiesInspector.maxHp / 3)
			{
				m_state = GrootState.Escape;
			}
		}

		protected override void attack()
		{
			base.attack();
			// No attacks while the animator is in the unactivated state.
			if (doAttack && monsterAnim.isNotInState("unactivated"))
			{
				MyMath.Distance(attack_target.position, base.transform.position);
				// Close (under 2.5, |dy| under 0.5): melee attack1, then a 2–3 s attack rate.
				if (dist_2_target < 2.5f && diff_y_abs < 0.5f)
				{
					doAttack = false;
					monsterAnim.attack1();
					attack_rate = UnityEngine.Random.Range(2f, 3f);
				}
				else if (dist_2_target > 2.5f && dist_2_target < 6f && diff_y_abs < 1f)
				{
					// Mid range: summon only when the cooldown is ready, with a shorter 1–2 s
					// rate.
					if (summon_cd <= 0f)
					{
						doAttack = false;
						monsterAnim.attack0();
						GetComponent<Extra_DamageObject>().MsgSetupAttackTarget(attack_target);
						attack_rate = UnityEngine.Random.Range(1f, 2f);
					}
				}
				else
				{
					// Out of both ranges, reset_target_timer drains an extra 2 × deltaTime per
					// tick.
					reset_target_timer -= Time.deltaTime * 2f;
				}
			}
			summon_cd -= Time.deltaTime;
		}

		[DoNotRename]
		private void AnimEvt_SummonCirrus()
		{
			// Only the master client sends the RPC, so each client spawns one root from it.
			if (PhotonNetwork.IsMasterClient)
			{
				DDSystem.FuncRpcVector3 func = RpcCirrusPos;
				DDSystem.Instance.CallRpcByViewID(Photon.Pun.RpcTarget.All, func, base.photonView.ViewID, attack_target.position);
			}
		}

		private void RpcCirrusPos(Vector3 pos)
		{
			GameObject treeRoot = Object.Instantiate(treeRoot_Obj);
			treeRoot.transform.position = pos;
			treeRoot.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			WoodKnight_Cirrus cirrus = treeRoot.GetComponent<WoodKnight_Cirrus>();
			// In Nightmare mode damage is ×1.5 and truncated by the int cast, so 15 becomes 22.
			if (ddSystem.gameDataMgr.GetGameMode() == GameDifficultyMode.DifficultyMode.Nightmare)
			{
				cirrus.m_damage = (int)((float)cirrus.m_damage * 1.5f);
			}
			summon_cd = 7f;
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("summon_cd", summon_cd);
			saveDict.SetAttribute("m_state", (int)m_state);
			saveDict.SetAttribute("m_state_timer", m_state_timer);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("summon_cd", out summon_cd);
			saveDict.TryGetAttribute("m_state", out int savedState);
			m_state = (GrootState)savedState;
			saveDict.TryGetAttribute("m_state_timer", out m_state_timer);
		}

		private enum GrootState
		{
			Idle,
			Attack,
			Escape
		}
	}
}
