/*
 * Fires a burst of missiles from its owner and then destroys itself. InitExtraObj seeds
 * UnityEngine.Random with m_seed and starts Shooting, which spawns shootCount missiles
 * shootInterval apart. Prefabs are drawn at random from missile_prefab, with the last one fired
 * held out so it is not picked twice in a row, and the burst stops early if the owner dies.
 * CreateMissile sets each missile's tag, facing, seed and damage. The save state records the
 * prefab names left in missile_prefab, and restore drops any prefab not named there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DrareRix;
using UnityEngine;

namespace Solvenex
{
	public class Skill_FireWolfMissile : ExtraObjInNet
	{
		public float discoverDis = 30;
		public int shootCount = 5;
		public float shootInterval = 0.1f;
		[NonSerialized]
		public Vector3 target_pos;
		public float explodeTime = 2.5f;
		public float damage_factor = 1.5f;
		public Vector3 startOffset = Vector3.zero;
		public bool isPlayer;
		public List<GameObject> missile_prefab;
		private Creature creature;
		private bool isInit;

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			creature = getOwner().GetComponent<Creature>();
			// Seeding the global generator makes the prefab picks repeat for the same m_seed; it
			// also affects every later use of UnityEngine.Random.
			UnityEngine.Random.InitState(m_seed);
			StartCoroutine(Shooting());
		}

		private IEnumerator Shooting()
		{
			if (missile_prefab.Count <= 0)
			{
				this.transform.parent = null;
				GameObject.Destroy(gameObject);
				yield break;
			}
			GameObject curPrefab = null;
			for (int i = 0; i < shootCount; i++)
			{
				if (!creature.IsAlive)
				{
					this.transform.parent = null;
					GameObject.Destroy(gameObject);
					yield break;
				}
				GameObject prefab = missile_prefab[UnityEngine.Random.Range(0, missile_prefab.Count)];
				if (curPrefab != null)
				{
					missile_prefab.Add(curPrefab);
				}
				// Trace with [A,B,C]: picking B removes it, leaving [A,C]; picking A next puts B
				// back and removes A, leaving [C,B]. A single prefab with no previous pick is
				// never removed, so it simply repeats.
				if (missile_prefab.Count > 1 || curPrefab != null)
				{
					missile_prefab.Remove(prefab);
					curPrefab = prefab;
				}
				
				// A null entry fires nothing and skips the wait, while the missile seed still
				// advances with i.
				if (prefab != null)
				{
					CreateMissile(prefab, m_seed + i);
					yield return new WaitForSeconds(shootInterval);
				}
			}
			yield return new WaitForSeconds(shootInterval);
			this.transform.parent = null;
			GameObject.Destroy(gameObject);

		}

		private void CreateMissile(GameObject prefab, int tempSeed)
		{
			Transform root = getOwner();
			var missile = GameObject.Instantiate(prefab);
			missile.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			// The whole offset is multiplied by the direction, so a startOffset of (1,0.5,0) with
			// a direction of -1 places the missile at (-1,-0.5,0) from the owner.
			missile.transform.position = root.position + startOffset * creature.getDir();
			if (isPlayer)
			{
				missile.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
			}
			else
			{
				missile.transform.Find("noumenon/damageObject").tag = "eDamage_collider";
			}

			Anim_FireWolfMissile tempComponent = missile.GetComponent<Anim_FireWolfMissile>();
			tempComponent.seed = tempSeed;
			tempComponent.explodeTime = explodeTime;
            tempComponent.isPlayer = isPlayer;
            tempComponent.discoverDis = discoverDis;
            tempComponent.creature = creature;
            Vector3 localScale = missile.transform.localScale;
            localScale.x = creature.getDir(); // 朝向
            missile.transform.localScale = localScale;
            DamageInfo di = missile.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Damage is attack times damage_factor, truncated; for example, 40 × 1.5 gives 60.
            di.damage = (int)(creature.propertiesInspector.attack * damage_factor);
            di.attacker_team_type = team_type;
		}
		
		public override void SetSaveState(TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			TorritroStateComponent prefablist;
			saveDict.CreateOrGetStateComponent("missile_prefab", out prefablist);
			for (int i = 0; i < missile_prefab.Count; i++)
			{ 
				var prefab = missile_prefab[i];
				prefablist.SetAttribute(i.ToString(), prefab.name);
			}

			saveDict.SetAttribute("isInit", isInit);
		}
		
		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			TorritroStateComponentRestore preTaskPromptListComp;
			// The key read here matches the one written in SetSaveState.
			if (saveDict.CreateOrGetStateComponent("missile_prefab", out preTaskPromptListComp) ==
			    TorritroResult.Success)
			{
				preTaskPromptListComp.GetAllAttributes(out Dictionary<string, string> outValue);
				// Walks the list backwards so that removing an entry does not skip the next one; a
				// prefab is kept if any saved value equals its name.
				for (int i = missile_prefab.Count - 1; i >= 0; i--)
				{
					var prefab = missile_prefab[i];
					bool isSaved = false;
					foreach (var keyValuePair in outValue)
					{
						var v = keyValuePair.Value;
						if (prefab.name == v)
						{
							isSaved = true;
							break;
						}
					}

					if (!isSaved)
					{
						missile_prefab.Remove(prefab);
					}
				}
			}
			
			saveDict.TryGetAttribute("isInit", out isInit);
		}
	}
}
