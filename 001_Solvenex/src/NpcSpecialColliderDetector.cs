/*
 * Turns a trigger collider on a special NPC into hero focus handling. Shadow-tagged heroes that
 * enter or linger while the NPC can detect, and that have no focus and are not talking, get bound
 * to this NPC and listed. Stay also keeps the NPC facing its talking hero. Exit unbinds the hero
 * and restores the NPC once the list empties, and disabling interrupts every bound hero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class NpcSpecialColliderDetector : MonoBehaviour
	{
		private SpecialNpcFunction npc_func;

		private Npc npc;

		private List<Hero> focus_list;

		private Vector3 oneV = Vector3.one;

		private Vector3 back = new Vector3(-1f, 1f, 1f);

		private void Awake()
		{
			// Both components are looked up under the rigidbody's object, so the collider may sit
			// on a child of it.
			npc_func = base.GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<SpecialNpcFunction>();
			npc = base.GetComponent<Collider2D>().attachedRigidbody.gameObject.GetComponentInChildren<Npc>();
			focus_list = new List<Hero>();
		}

		public void ChangeSceneClear()
		{
			focus_list.Clear();
		}

		private void Update()
		{
			// Mirroring x keeps the detection shape in front of the NPC: a facing below zero keeps
			// scale one, and any other facing flips x.
			if (npc.entity.getDir() < 0)
			{
				base.transform.localScale = oneV;
			}
			else
			{
				base.transform.localScale = back;
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (npc_func.IsCanDetect() && other.gameObject.CompareTag("hero_shadow"))
			{
				Hero hero = other.attachedRigidbody.GetComponent<Hero>();
				// A hero already focused on a ground item or scene item is left alone.
				if (hero.FocusItemOnGround != null || hero.FocusSceneItem != null)
				{
					return;
				}
				if (hero.FocusNpc == null && !hero.m_isTalking)
				{
					npc_func.detectPlayer();
					hero.FocusNpc = npc;
					focus_list.Add(hero);
					// FirstMeetting runs only while m_isMeet is false.
					if (!npc_func.m_isMeet)
					{
						npc_func.FirstMeetting();
						hero.FocusNpc = npc;
					}
				}
			}
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			if (npc_func.IsCanDetect() && other.gameObject.CompareTag("hero_shadow"))
			{
				Hero hero = other.attachedRigidbody.GetComponent<Hero>();
				if (hero.FocusItemOnGround != null || hero.FocusSceneItem != null)
				{
					return;
				}
				if (npc_func.focus_hero == hero)
				{
					// The product is negative when the hero stands behind the NPC; for example,
					// hero at x 2, NPC at x 5 and facing 1 give -3, so a turn is flagged.
					if ((hero.transform.position.x - npc.transform.position.x) * (float)npc.entity.getDir() < 0f)
					{
						npc.entity.moveHandler.needTurn = true;
					}
				}
				else if (hero.FocusNpc == null && !hero.m_isTalking)
				{
					npc_func.detectPlayer();
					hero.FocusNpc = npc;
					focus_list.Add(hero);
					if (!npc_func.m_isMeet)
					{
						npc_func.FirstMeetting();
						hero.FocusNpc = npc;
					}
				}
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.gameObject.CompareTag("hero_shadow"))
			{
				Hero hero = other.attachedRigidbody.GetComponent<Hero>();
				if (hero.FocusNpc == npc)
				{
					focus_list.Remove(hero);
					if (focus_list.Count == 0)//没人关注了，恢复正常 
					{
						npc_func.recoverNormal();
					}
					hero.EndTalk2NPC();
					hero.FocusNpc = null;
				}
				// Ending the talk is checked independently of the binding handled above.
				if (npc_func.focus_hero == hero)
				{
					npc_func.EndTalking();
				}
			}
		}

		private void OnDisable()
		{
			if (npc_func != null && npc_func.focus_hero != null)
			{
				npc_func.focus_hero.InterruptTalking();
				if (npc_func.focus_hero.FocusNpc != null)
				{
					npc_func.focus_hero.FocusNpc = null;
				}
			}
			foreach (Hero item in focus_list)
			{
				// The null check also catches destroyed Unity objects still held in the list.
				if (item != null)
				{
					item.FocusNpc = null;
					item.InterruptTalking();
				}
			}
		}
	}
}
