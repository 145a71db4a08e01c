/*
 * Places a healing circle at the owner's position. It heals heroes whose "hero_shadow" collider
 * enters it. colliderList tracks who is inside, ignoring duplicates. RecoverCirculate runs when
 * the first one enters. A Once circle heals that first entrant a single time and plays its
 * disappear animation. A Duration circle starts a coroutine, just once, that heals everyone inside
 * every second. Recover shows the heal on every client but adds HP only on the owning one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class Skill_Magic_Circle : ExtraObjInNet
	{
		public enum CircleType
		{
			Once = 1,
			Duration = 2
		}

		public CircleType circleType = CircleType.Once;

		public float attack_factor;

		public float hp_factor;

		private Creature creature;

		private List<Collider2D> colliderList;

		private bool isRunning;

		protected override void Start()
		{
			base.Start();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			if (null != owner_net)
			{
				creature = owner_net.GetComponent<Creature>();
				colliderList = new List<Collider2D>();
				base.transform.position = owner_net.transform.position;
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (IsInitOver && other.gameObject.CompareTag("hero_shadow") && !colliderList.Contains(other))
			{
				colliderList.Add(other);
				// Healing starts only when the list goes from empty to one entry. Later entrants
				// are handled by the running coroutine.
				if (colliderList.Count == 1)
				{
					RecoverCirculate();
				}
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (IsInitOver && other.gameObject.CompareTag("hero_shadow") && colliderList.Contains(other))
			{
				colliderList.Remove(other);
			}
		}

		private void RecoverCirculate()
		{
			if (circleType == CircleType.Once)
			{
				Recover(colliderList[0]);
				GetComponent<Animator>().CrossFade("recoverOrb_disappear", 0f);
			}
			else if (!isRunning)
			{
				isRunning = true;
				StartCoroutine(BeRecoverManyTimesDelay());
			}
		}

		private IEnumerator BeRecoverManyTimesDelay()
		{
			// The loop has no exit, so a Duration circle heals every second until the object is
			// destroyed.
			while (true)
			{
				for (int i = 0; i < colliderList.Count; i++)
				{
					Recover(colliderList[i]);
				}
				yield return new WaitForSeconds(1f);
			}
		}

		private void Recover(Collider2D other)
		{
			Creature componentInParent = other.transform.GetComponentInParent<Creature>();
			if (!(componentInParent != null))
			{
				return;
			}
			GameObject effectByName = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
			if (effectByName != null)
			{
				Transform noumenonTransform = componentInParent.NoumenonTransform;
				effectByName.transform.parent = noumenonTransform;
				// The effect's local offset cancels the body's local x and drops it by BodyHeight,
				// which puts it at the creature's root.
				effectByName.transform.localPosition = new Vector3(0f - noumenonTransform.transform.localPosition.x, 0f - componentInParent.BodyHeight, 0f);
				effectByName.GetComponent<Entity>().changeDir(getDir());
			}
			// The heal amount is the owner's attack times attack_factor plus the target's current
			// HP times hp_factor. For example, 50 * 0.5 + 200 * 0.1 gives 45.
			int healAmount = (int)((float)creature.propertiesInspector.attack * attack_factor + componentInParent.propertiesInspector.CurrentHp * hp_factor);
			componentInParent.DamageValueShow(healAmount);
			if (componentInParent.IsOwner)
			{
				componentInParent.propertiesInspector.CurrentHp += healAmount;
			}
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("attack_factor", attack_factor);
			saveDict.SetAttribute("hp_factor", hp_factor);
			saveDict.SetAttribute("circleType", (int)circleType);
			saveDict.SetAttribute("isRunning", isRunning);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("attack_factor", out attack_factor);
			saveDict.TryGetAttribute("hp_factor", out hp_factor);
			saveDict.TryGetAttribute("circleType", out int val);
			circleType = (CircleType)val;
			// A restored Duration circle that was healing starts its healing coroutine again.
			saveDict.TryGetAttribute("isRunning", out isRunning);
			if (isRunning)
			{
				StartCoroutine(BeRecoverManyTimesDelay());
			}
		}
	}
}
