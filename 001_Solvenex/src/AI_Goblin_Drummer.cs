/*
 * Runs a goblin drummer enemy that switches between a drumming phase and a moving phase. While
 * drumming, it speeds up every other goblin on the stage's monster layer. In the Drum state, each
 * attack() tick plays the attack animation when allowed and calls inspireGoblins. That method
 * buffs any goblin not yet in inspired_goblins and sends an RPC so every client attaches the
 * inspire effect to that goblin's head. On destroy, recoverNormal finds goblins carrying the
 * effect by its name, removes it and undoes the buffs; timers, state and the inspired goblins'
 * sibling indexes go through save and restore.
 */
using System;
using System.Collections.Generic;
using DrareRix;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	public class AI_Goblin_Drummer : MonsterAI
	{
		public GameObject inspire_effect_prefab;

		/// <summary>
		/// Seconds left in the current Drum phase. It starts at 4 and is re-rolled to 2–5 each time
		/// the Move phase ends.
		/// </summary>
		private float drumming_timer = 4;

		/// <summary>
		/// Seconds left in the Move phase, rolled to 0.5–2 when drumming ends.
		/// </summary>
		private float move_timer;

		/// <summary>
		/// Goblins already buffed, so each one gets the multipliers only once. The list is created
		/// in Start.
		/// </summary>
		private List<Monster> inspired_goblins;

		private GoblinDrummerState m_goblinDrummerState;

		protected override void Start()
		{
			base.Start();
			inspired_goblins = new List<Monster>();
		}

		protected override void resetTarget()
		{
			base.resetTarget();
			// With no target, only heroes within 10 units are picked up. Once a target exists, the
			// nearest hero is chosen with no distance argument.
			if (null == attack_target)
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform, 10f);
			}
			else
			{
				attack_target = MyAI.getNearestTransform(hero_layer.transform, base.transform);
			}
		}

		protected override void move()
		{
			base.move();
			if (m_moveType == MonsterMoveType.None)
			{
				// The second argument is a whole number from 3 to 8, because the int overload of
				// Random.Range excludes its upper bound.
				beginMoveAroundForTargetOneSideAnotherWay(2f, UnityEngine.Random.Range(3, 9), 0.2f);
			}
		}

		protected override void attack()
		{
			base.attack();
			// In the Drum state, the drummer attacks on every tick the animator allows, whatever
			// the target distance. Once drumming_timer drops below zero, the state flips to Move
			// with a fresh move timer.
			if (m_goblinDrummerState == GoblinDrummerState.Drum)
			{
				if (monsterAnim.isCanAtk())
				{
					doAttack = false;
					monsterAnim.attack0();
					inspireGoblins();
				}
				drumming_timer -= Time.deltaTime;
				if (drumming_timer < 0f)
				{
					move_timer = UnityEngine.Random.Range(0.5f, 2f);
					m_goblinDrummerState = GoblinDrummerState.Move;
				}
			}
			else
			{
				// In the Move state nothing attacks. Once move_timer drops below zero, drumming
				// restarts for 2–5 seconds.
				move_timer -= Time.deltaTime;
				if (move_timer < 0f)
				{
					drumming_timer = UnityEngine.Random.Range(2f, 5f);
					m_goblinDrummerState = GoblinDrummerState.Drum;
				}
			}
		}

		[DoNotRename]
		private void showPon(int dir)
		{
			GameObject ponEffect = ddSystem.effectsMgr.getEffectByName("SE_Pon");
			Vector3 localPosition = base.transform.localPosition;
			localPosition.y -= 0.1f;
			ponEffect.transform.localPosition = localPosition;
			// The effect sits 0.1 below the drummer, and each of its children is lifted to local y
			// 0.4.
			for (int i = 0; i < ponEffect.transform.childCount; i++)
			{
				Transform child = ponEffect.transform.GetChild(i);
				Vector3 childPos = child.localPosition;
				childPos.y = 0.4f;
				child.localPosition = childPos;
			}
			// The requested direction is multiplied by the monster's facing, so dir 1 on a monster
			// facing -1 gives -1 and takes the mirrored branch below.
			dir *= monster.getDir();
			if (dir == 1)
			{
				Vector3 localScale = ponEffect.transform.localScale;
				localScale.z = 1f;
				ponEffect.transform.localScale = localScale;
				ponEffect.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
				ponEffect.GetComponent<Entity>().changeDir(1);
				return;
			}
			// The mirrored case uses z scale -1 plus a 180° turn on y, and the effect entity is
			// told to face -1.
			Vector3 mirroredScale = ponEffect.transform.localScale;
			mirroredScale.z = -1f;
			ponEffect.transform.localScale = mirroredScale;
			ponEffect.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
			ponEffect.GetComponent<Entity>().changeDir(-1);
		}

		private void OnDestroy()
		{
			recoverNormal();
		}

		private void inspireGoblins()
		{
			Transform monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer;
			for (int i = 0; i < monster_layer.childCount; i++)
			{
				Transform child = monster_layer.GetChild(i);
				// Goblins are matched by a case-sensitive "goblin" substring in the object name,
				// and the drummer itself is skipped.
				if (child.name.Contains("goblin") && child != base.transform)
				{
					Monster goblin = child.GetComponent<Monster>();
					// The list check stops stacking: speed ×1.3 and animation ×1.25 are applied
					// once per goblin, however many drums follow.
					if (!inspired_goblins.Contains(goblin))
					{
						goblin.moveSpeed_factor *= 1.3f;
						inspired_goblins.Add(goblin);
						goblin.multiplyAnimSpeedFactor(1.25f);
						// RpcTarget.All includes this client, so the effect is created everywhere
						// through OnEventSetInspireEffect.
						base.photonView.RPC("OnEventSetInspireEffect", Photon.Pun.RpcTarget.All, goblin.photonView.ViewID);
					}
				}
			}
		}

		[Photon.Pun.PunRPC]
		protected void OnEventSetInspireEffect(int netId)
		{
			PhotonView photonView = PhotonView.Find(netId);
			if (photonView != null)
			{
				InspireEffect(photonView.transform);
			}
		}

		private void InspireEffect(Transform monsterTransform, bool showInspire = false)
		{
			GameObject inspireEffect = UnityEngine.Object.Instantiate(inspire_effect_prefab);
			// The copy takes the prefab's name so recoverNormal can find it later by path.
			inspireEffect.transform.name = inspire_effect_prefab.transform.name;
			inspireEffect.transform.parent = monsterTransform.Find("noumenon/body/head");
			inspireEffect.transform.localPosition = new Vector3(0.2f, 0.75f, -0.25f);
			inspireEffect.transform.localScale = inspire_effect_prefab.transform.localScale;
			inspireEffect.transform.localRotation = inspire_effect_prefab.transform.localRotation;
			// Used on restore: the buff_anger animator's current state is replayed from normalized
			// time 1, so it jumps to its end.
			if (showInspire)
			{
				Animator buffAngerAnimator = monsterTransform.Find("noumenon/body/head/buff_anger").GetComponent<Animator>();
				buffAngerAnimator.Play(buffAngerAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 1f);
			}
		}

		private void recoverNormal()
		{
			// Each link in the stage chain is tested with Unity's object truthiness, so a
			// destroyed or missing system, controller or stage ends the method early.
			if (!ddSystem)
			{
				return;
			}
			if (!ddSystem.stageCtrl)
			{
				return;
			}
			if (!ddSystem.stageCtrl.cur_stage)
			{
				return;
			}
			for (int i = 0; i < ddSystem.stageCtrl.cur_stage.monster_layer.childCount; i++)
			{
				Transform child = ddSystem.stageCtrl.cur_stage.monster_layer.GetChild(i);
				if (child)
				{
					// A monster counts as inspired only if its head has a child with the prefab's
					// name. This scan covers every monster on the layer, not just
					// inspired_goblins.
					Transform effectTransform = child.Find("noumenon/body/head/" + inspire_effect_prefab.transform.name);
					if (effectTransform)
					{
						UnityEngine.Object.Destroy(effectTransform.gameObject);
						Monster goblin = child.GetComponent<Monster>();
						// The reversal (×0.8 on animation, since 1.25 × 0.8 = 1.0, and ÷1.3 on
						// speed) runs only while the goblin's view is active. The effect is
						// destroyed either way.
						if (goblin.photonView.isActived)
						{
							goblin.multiplyAnimSpeedFactor(0.8f);
							goblin.moveSpeed_factor /= 1.3f;
						}
					}
				}
			}
		}

		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("move_timer", move_timer);
			saveDict.SetAttribute("drumming_timer", drumming_timer);
			if (inspired_goblins != null)
			{
				// Goblins are saved by sibling index, keyed by list position, so restore depends
				// on the same child order. Destroyed entries are skipped, which leaves gaps in the
				// keys.
				saveDict.CreateOrGetStateComponent("inspired_goblins", out TorritroStateComponent stateComponent);
				for (int i = 0; i < inspired_goblins.Count; i++)
				{
					Monster monster = inspired_goblins[i];
					if (monster)
					{
						stateComponent.SetAttribute(i.ToString(), monster.transform.GetSiblingIndex());
					}
				}
			}
			saveDict.SetAttribute("m_goblinDrummerState", (int)m_goblinDrummerState);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("move_timer", out move_timer);
			saveDict.TryGetAttribute("drumming_timer", out drumming_timer);
			saveDict.TryGetAttribute("m_goblinDrummerState", out int savedState);
			m_goblinDrummerState = (GoblinDrummerState)savedState;
			// Each saved index is resolved back to the child at that position. The effect is
			// recreated locally without an RPC and the goblin is appended; the speed multipliers
			// are not reapplied here.
			if (saveDict.CreateOrGetStateComponent("inspired_goblins", out TorritroStateComponentRestore stateComponent) == TorritroResult.Success)
			{
				Dictionary<string, int> attributes;
				stateComponent.GetAllAttributes(out attributes);
				foreach (KeyValuePair<string, int> item in attributes)
				{
					Monster goblin = ddSystem.stageCtrl.cur_stage.monster_layer.transform.GetChild(item.Value).GetComponent<Monster>();
					if (goblin)
					{
						InspireEffect(goblin.transform, showInspire: true);
						inspired_goblins.Add(goblin);
					}
				}
			}
		}

		private enum GoblinDrummerState
		{
			Drum,
			Move
		}
	}
}
