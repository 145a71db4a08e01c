/*
 * Periodically strikes lightning near creatures standing in its trigger area. The trigger
 * callbacks keep creatureList filled with the owners of overlapping shadows. Update counts
 * cast_timer down, and when it drops below zero it picks a random listed creature, or a random
 * spot around the totem if the list is empty, and spawns a lightning effect there carrying
 * atk_damage. A stage-change notification sets isOver, which stops all further casts.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DrareRix;

namespace Solvenex
{
	public class LightingTotemCollider : Entity, Observer {
		private List<Creature> creatureList;
		private DamageInfo damageInfo;
		public GameObject lightling_prefab;
		public float cast_interval;
		private float cast_timer;
		private bool isOver;
		public int atk_damage;

		protected override void Start () {
			base.Start();
			damageInfo = transform.GetComponent <DamageInfo> ();
			damageInfo.damage = 10;
			creatureList = new List<Creature>();
			creatureList.Clear ();
			BeforeStageChangeSub.getInstance().addObserver(this);
		}
		
		protected override void Update () {
			base.Update();
			if (isOver) {
				return;
			}
			// cast_timer starts at 0, so the first Update already casts. After each cast it resets
			// to 0.8 to 1.2 times cast_interval; for example, an interval of 2 gives 1.6 to 2.4
			// seconds.
			cast_timer -= Time.deltaTime;
			if (cast_timer < 0)
			{
				Debug.LogWarning("Totem L Num :" + creatureList.Count);
				cast_timer = UnityEngine.Random.Range(0.8f, 1.2f) * cast_interval;
				// This uses the integer overload of Range, which excludes its upper bound, so the
				// fallback point is offset by a whole -8 to 7 in x and -2 to 1 in y.
				Vector3 cast_point = transform.position + new Vector3(UnityEngine.Random.Range(-8, 8), UnityEngine.Random.Range(-2, 2), 0);
				if (creatureList.Count > 0) {
					int index = UnityEngine.Random.Range (0, creatureList.Count);
					// When there are targets, the point is the chosen creature's position plus an
					// x offset of -1 or 0 and a y offset between -0.5 and 0.5.
					cast_point = creatureList[index].transform.position + new Vector3 (UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-0.5f, 0.5f), 0);
				}
				RpcCastCrystal(cast_point);
			}
		}

		/// <summary>
		/// Runs every frame while a collider overlaps; the Contains check keeps each creature in
		/// the list only once.
		/// </summary>
		private void OnTriggerStay2D(Collider2D other) {
			if (other.gameObject.tag == "monster_shadow" || other.gameObject.tag == "shadow") {
				Creature creature = other.transform.parent.GetComponent<Creature> ();
				if (!creatureList.Contains (creature)) {
					creatureList.Add (creature);
				}
			}
		}

		private void OnTriggerExit2D(Collider2D other) {
			if (other.gameObject.tag == "monster_shadow" || other.gameObject.tag == "shadow") {
				Creature creature = other.transform.parent.GetComponent<Creature> ();
				if (creatureList.Contains (creature)) {
					creatureList.Remove (creature);
				}
			}
		}

		private void RpcCastCrystal(Vector3 cast_pos)
		{
			// The effect is fetched from effectsMgr by prefab name and turned to face the totem's
			// direction, and its damageObject child is retagged and given atk_damage.
			GameObject LightingObj = ddSystem.effectsMgr.getEffectByName(lightling_prefab.name);
			LightingObj.transform.position = cast_pos;
			LightingObj.GetComponent<Entity> ().changeDir (getDir ());
			DamageInfo di = LightingObj.transform.Find ("noumenon/damageObject").GetComponent<DamageInfo> ();
			di.tag = "damage_collider";
			di.damage = atk_damage;
		}

		public void onNotify(ObEvent obEvent) {
			if (obEvent.type == ObEventType.BeforeStageChange) {
				isOver = true;
			}
		}

		public void ClearSelfFromSub ()
		{
			BeforeStageChangeSub.getInstance ().removeObserver (this);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			ClearSelfFromSub ();
		}

		/// <summary>
		/// creatureList is not saved because OnTriggerStay2D refills it while colliders overlap.
		/// </summary>
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("cast_timer", cast_timer);
			saveDict.SetAttribute("isOver", isOver);
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("cast_timer", out cast_timer);
			saveDict.TryGetAttribute("isOver", out isOver);
		}
	}
}
