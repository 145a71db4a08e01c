/*
 * Heals heroes standing in its trigger area once per second. The enter and exit callbacks keep a
 * set of hero_shadow colliders and prune destroyed ones first. The first hero to enter starts a
 * single endless coroutine that, each second, heals every listed collider's Creature by hp_factor
 * of its current HP and shows a supply effect. isRunning is saved so that a restored totem
 * restarts the loop.
 */
using System.Collections;
using System.Collections.Generic;
using DrareRix;
using UnityEngine;

namespace Solvenex
{
	public class RecoveryTotemCollider : Entity
		{
			private HashSet<Collider2D> collidersInTrigger;

			private DamageInfo damageInfo;
			public float attack_factor;
			public float hp_factor;
			private bool isRunning;
			
			protected override void Start ()
			{
				base.Start();
				damageInfo = transform.GetComponent <DamageInfo> ();
				damageInfo.damage = 10;
				collidersInTrigger = new HashSet<Collider2D>();
			}

			private void OnTriggerEnter2D(Collider2D other) {
				if (collidersInTrigger == null)
				{
					collidersInTrigger = new HashSet<Collider2D>();
				}
				
				collidersInTrigger?.RemoveWhere(c => c == null || c.gameObject == null);
				
				if (other != null && other.gameObject != null && other.gameObject.CompareTag("hero_shadow")) {
					collidersInTrigger.Add(other);
					// A count of 1 means the set has just gone from empty to one entry; on later
					// re-entries the isRunning guard in RecoverCirculate still prevents a second
					// coroutine.
					if (collidersInTrigger.Count == 1)
					{
						RecoverCirculate();
					}
				}
			}

			private void OnTriggerExit2D(Collider2D other) 
			{
				if (collidersInTrigger == null)
				{
					collidersInTrigger = new HashSet<Collider2D>();
				}
				
				collidersInTrigger?.RemoveWhere(c => c == null || c.gameObject == null);
				
				if (other != null && other.gameObject != null && other.gameObject.CompareTag("hero_shadow") && collidersInTrigger.Contains(other)) {
					collidersInTrigger.Remove(other);
				}
			}

			private void RecoverCirculate()
			{
				if (isRunning)
				{
					return;
				}
				
				isRunning = true;
				StartCoroutine(BeRecoverManyTimesDelay());
			}

			private IEnumerator BeRecoverManyTimesDelay()
			{
				// The loop has no exit and isRunning is never reset, so it keeps ticking, doing
				// nothing while the set is empty, until the object is destroyed.
				while (true)
				{
					foreach (var other in collidersInTrigger)
					{
						Recover(other);
					}

					yield return new WaitForSeconds(1.0f);
				}
			}

			private void Recover(Collider2D other)
			{
				Creature player = other.transform.GetComponentInParent<Creature>();
				if (player != null)
				{
					var light = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
					if (light != null)
					{
						Transform noumenon = player.NoumenonTransform;
						light.transform.parent = noumenon;
						light.transform.localPosition = new Vector3(
							-noumenon.transform.localPosition.x, 
							-player.BodyHeight, 
							0.0f);
						
						light.GetComponent<Entity>().changeDir(getDir());
					}

					// The heal is based on current HP, not maximum HP, and is truncated; for
					// example, 200 HP with an hp_factor of 0.05 gives 10.
					var supply = (int)(player.propertiesInspector.CurrentHp * hp_factor);
					
					player.DamageValueShow(supply, false);

					player.propertiesInspector.CurrentHp += supply;
				}
			}
			
			public override void SetSaveState(TorritroStateObject saveDict)
			{
				base.SetSaveState(saveDict);
				saveDict.SetAttribute("isRunning", isRunning);
			}
			
			public override void RestoreState(TorritroStateObjectRestore saveDict)
			{
				base.RestoreState(saveDict);
				bool wasRunning;
				if (saveDict.TryGetAttribute("isRunning", out wasRunning) && wasRunning)
				{
					// RestoreState can run before Start, so the set is created here. If Start
					// later replaces the set, the coroutine picks up the new one because it reads
					// the field on every pass.
					if (collidersInTrigger == null)
					{
						collidersInTrigger = new HashSet<Collider2D>();
					}
					RecoverCirculate();
				}
			}
		}
}
