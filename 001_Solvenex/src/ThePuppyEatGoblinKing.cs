/*
 * Plays a boss-stage cutscene. After a delay taken from BossStageCtrl, the goblin king acts out a
 * fire sequence with its drudgery goblins and is killed by the puppy's attack. The goblins then
 * run to the gate, fade and are destroyed. The coroutine drives timing and movement, while
 * LateUpdate fades each goblin whose index is in arrive_goblin_list. Both use that list and
 * drudgery_alpha, which Start creates only when the cutscene is to play. A second class raises a
 * monster's attack and max HP one second after it starts.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Solvenex;
using UnityEngine;

namespace Solvenex
{
	public class ThePuppyEatGoblinKing : MonoBehaviourPun
	{
		/// <summary>
		/// Gates LateUpdate; Start sets it false on the branch that leaves arrive_goblin_list and
		/// drudgery_alpha unset, since LateUpdate reads both.
		/// </summary>
		private bool isStart = true;

		private Animator the_puppy_animator;

		private Animator goblin_king_animator;

		private List<Animator> drudgery_list_animator;

		public Transform goblin_gate;

		public BossStageCtrl bossStageCtrl;

		private DDSystem ddSystem;

		public Transform the_puppy;

		public Transform goblin_king;

		public List<Transform> drudgery_list;

		private Transform goblin_king_trans;

		/// <summary>
		/// Indices into drudgery_list of goblins that reached the gate; the run loop skips them and
		/// LateUpdate fades them.
		/// </summary>
		private List<int> arrive_goblin_list;

		/// <summary>
		/// One alpha per goblin, in drudgery_list order, each starting at 1.
		/// </summary>
		private List<float> drudgery_alpha;

		private void Start()
		{
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			the_puppy_animator = the_puppy.GetComponent<Animator>();
			goblin_king_animator = goblin_king.GetComponent<Animator>();
			drudgery_list_animator = new List<Animator>();
			foreach (Transform drudgery in drudgery_list)
			{
				drudgery_list_animator.Add(drudgery.GetComponent<Animator>());
			}
			// The cutscene is skipped when a loaded profile reports IsKillMonster.
			if (!GameSettingMgr.singleton.isLoadProfile || !ddSystem.profileMgr.IsKillMonster)
			{
				arrive_goblin_list = new List<int>();
				drudgery_alpha = new List<float>();
				for (int i = 0; i < drudgery_list.Count; i++)
				{
					drudgery_alpha.Add(1f);
				}
				if (goblin_king)
				{
					StartCoroutine("StartAnimProcess");
				}
				isStart = true;
			}
			else
			{
				isStart = false;
			}
		}

		private System.Collections.IEnumerator StartAnimProcess()
		{
			yield return new WaitForSeconds(bossStageCtrl.can_show_boss_start_anim_timer);
			goblin_king_trans = goblin_king.transform;
			Vector3 position = goblin_king.transform.position;
			// The king is set 0.01 below the puppy's y here and 0.01 above it later in the
			// sequence.
			position.y = the_puppy.transform.position.y - 0.01f;
			goblin_king.transform.position = position;
			goblin_king_animator.Play("discover");
			goblin_king.GetComponent<Entity>().changeDir(-1);
			yield return new WaitForSeconds(0.8f);
			goblin_king_animator.Play("silence");
			yield return new WaitForSeconds(2f);
			goblin_king.GetComponent<Entity>().changeDir(1);
			goblin_king_animator.Play("idle");
			yield return new WaitForSeconds(0.2f);
			goblin_king_animator.Play("excited");
			yield return new WaitForSeconds(1.4f);
			goblin_king_animator.Play("idle");
			goblin_king.GetComponent<Entity>().changeDir(-1);
			yield return new WaitForSeconds(0.2f);
			goblin_king_animator.Play("fire");
			yield return new WaitForSeconds(0.5f);
			for (int i = 0; i < drudgery_list_animator.Count; i++)
			{
				drudgery_list_animator[i].Play("fire");
			}
			yield return new WaitForSeconds(0.5f);
			// Passing normalized time 0 restarts the "fire" state that is already playing instead
			// of leaving it running.
			goblin_king_animator.Play("fire", 0, 0f);
			yield return new WaitForSeconds(1.5f);
			for (int j = 0; j < drudgery_list_animator.Count; j++)
			{
				drudgery_list_animator[j].Play("idle");
			}
			goblin_king_animator.Play("angry");
			goblin_king.GetComponent<Entity>().changeDir(1);
			yield return new WaitForSeconds(1f);
			goblin_king_animator.Play("fire");
			goblin_king.GetComponent<Entity>().changeDir(-1);
			position = goblin_king.transform.position;
			position.y = the_puppy.transform.position.y + 0.01f;
			goblin_king.transform.position = position;
			yield return new WaitForSeconds(0.5f);
			for (int k = 0; k < drudgery_list_animator.Count; k++)
			{
				drudgery_list_animator[k].Play("fire");
			}
			yield return new WaitForSeconds(0.5f);
			goblin_king_animator.Play("fire", 0, 0f);
			yield return new WaitForSeconds(1f);
			goblin_king_animator.Play("fire", 0, 0f);
			yield return new WaitForSeconds(0.2f);
			the_puppy_animator.Play("attack0");
			yield return new WaitForSeconds(0.66f);
			// The effects are placed at goblin_king_trans, cached earlier, so this is sent before
			// the king is destroyed.
			photonView.RPC("OnEventBornBlood", RpcTarget.All);
			yield return new WaitForSeconds(0.1f);
			goblin_king.GetComponent<Entity>().DestorySelf();
			for (int l = 0; l < drudgery_list_animator.Count; l++)
			{
				drudgery_list_animator[l].Play("shocked");
			}
			yield return new WaitForSeconds(0.65f);
			for (int m = 0; m < drudgery_list_animator.Count; m++)
			{
				drudgery_list_animator[m].Play("run");
				drudgery_list_animator[m].GetComponent<Entity>().changeDir(-1);
			}
			int goblin_number = drudgery_list.Count;
			// Each frame moves every goblin not yet arrived toward the gate at 5 units per second.
			// At 60 fps a step is about 5 × 0.0167 ≈ 0.083, under the 0.1 arrival distance.
			while (arrive_goblin_list.Count < goblin_number)
			{
				for (int n = 0; n < drudgery_list.Count; n++)
				{
					if (!arrive_goblin_list.Contains(n))
					{
						// The Vector3 difference is converted to Vector2, so z is ignored in the
						// direction.
						Vector2 _dir = goblin_gate.position - drudgery_list[n].transform.position;
						_dir = _dir.normalized;
						Vector3 goblinPos = drudgery_list[n].transform.position;
						goblinPos.x += _dir.x * 5f * Time.deltaTime;
						goblinPos.y += _dir.y * 5f * Time.deltaTime;
						drudgery_list[n].transform.position = goblinPos;
						if (MyMath.Distance(goblin_gate.position, drudgery_list[n].transform.position) < 0.1f)
						{
							// Called as a plain method, so the index is added on this instance
							// only.
							OnEventAddArriveGoblin(n);
						}
					}
				}
				yield return new WaitForEndOfFrame();
			}
			the_puppy_animator.CrossFade("attack1", 0.1f);
			yield return new WaitForSeconds(1f);
			// Emptied before the goblins are destroyed so LateUpdate stops fading them.
			arrive_goblin_list.Clear();
			for (int i = 0; i < drudgery_list.Count; i++)
			{
				drudgery_list[i].GetComponent<Entity>().DestorySelf();
			}
		}

		/// <summary>
		/// Destroys the king and goblins at once and stops the cutscene coroutines; null entries
		/// are skipped.
		/// </summary>
		public void StopAnim()
		{
			if (goblin_king != null && goblin_king.gameObject != null)
			{
				UnityEngine.Object.DestroyImmediate(goblin_king.gameObject);
			}
			foreach (Transform drudgery in drudgery_list)
			{
				if (drudgery != null && drudgery.gameObject != null)
				{
					UnityEngine.Object.DestroyImmediate(drudgery.gameObject);
				}
			}
			StopCoroutine("StartAnimProcess");
			StopAllCoroutines();
		}

		[PunRPC]
		protected void OnEventBornBlood()
		{
			// goblin_king_trans is set only once the coroutine has run past its first delay, so an
			// earlier call does nothing.
			if (goblin_king_trans == null)
			{
				return;
			}
			// Five blood effects: at x −0.5 and +0.5 with y −0.03, at x −0.25 and +0.25 with y
			// −0.15, and centred with y −0.3. Any that getEffectByName returns as null is not
			// placed.
			GameObject effectByName = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			Vector3 position = goblin_king_trans.position;
			position.y -= 0.03f;
			position.x -= 0.5f;
			if (effectByName != null)
			{
				effectByName.transform.position = position;
			}
			GameObject effectByName2 = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			position = goblin_king_trans.position;
			position.y -= 0.03f;
			position.x += 0.5f;
			if (effectByName2 != null)
			{
				effectByName2.transform.position = position;
			}
			GameObject effectByName3 = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			position = goblin_king_trans.position;
			position.y -= 0.3f;
			if( effectByName3 != null )
			{
				effectByName3.transform.position = position;
			}
			GameObject effectByName4 = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			position = goblin_king_trans.position;
			position.y -= 0.15f;
			position.x -= 0.25f;
			if (effectByName4 != null)
			{
				effectByName4.transform.position = position;
			}
			GameObject effectByName5 = ddSystem.effectsMgr.getEffectByName("blood_spread_effect");
			position = goblin_king_trans.position;
			position.y -= 0.15f;
			position.x += 0.25f;
			if (effectByName5 != null)
			{
				effectByName5.transform.position = position;
			}
		}

		private void LateUpdate()
		{
			if (!isStart)
			{
				return;
			}
			for (int i = 0; i < arrive_goblin_list.Count; i++)
			{
				int goblinIndex = arrive_goblin_list[i];
				Transform goblin = drudgery_list[goblinIndex];
				float alpha = drudgery_alpha[goblinIndex];
				// Fades at 3 per second, so a goblin goes from 1 to 0 in about 0.33 s and then
				// stays clamped at 0.
				alpha -= 3f * Time.deltaTime;
				if (alpha < 0f)
				{
					alpha = 0f;
				}
				drudgery_alpha[goblinIndex] = alpha;
				if (goblin != null)
				{
					setSpriteRendererAlpha(goblin.transform, alpha);
				}
			}
		}

		[PunRPC]
		protected void OnEventAddArriveGoblin(int index)
		{
			arrive_goblin_list.Add(index);
		}

		private void setSpriteRendererAlpha(Transform drudgery, float alpha)
		{
			SpriteRenderer[] componentsInChildren = drudgery.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer obj in componentsInChildren)
			{
				Color color = obj.color;
				// Only lowers alpha: a renderer already more transparent than the target keeps its
				// own value.
				if (color.a > alpha)
				{
					color.a = alpha;
				}
				obj.color = color;
			}
		}
	}

	public class ThePuppyStrongerOnLevel2 : MonoBehaviour
	{
		private void Start()
		{
			StartCoroutine(makePuppyStronger());
		}

		/// <summary>
		/// After 1 s adds 5 attack and 300 max HP, then refills HP to the new maximum. For example,
		/// maxHp 500 becomes 800 and CurrentHp is set to 800.
		/// </summary>
		private System.Collections.IEnumerator makePuppyStronger()
		{
			yield return new WaitForSeconds(1f);
			Monster component = GetComponent<Monster>();
			component.propertiesInspector.attack += 5;
			component.propertiesInspector.maxHp += 300;
			component.propertiesInspector.CurrentHp = component.propertiesInspector.maxHp;
		}
	}
}
