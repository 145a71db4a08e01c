/*
 * Lets a ball flagged isBornSlime spawn a networked slime at its own position when EvtBornSlime
 * fires; only the copy whose FlyingObj has isServerObj set spawns one.
 */
using System;
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
	public class SlimeBall_Born_Slime : MonoBehaviour
	{
		private void Start()
		{
			this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			this.flyObj = base.GetComponent<FlyingObj>();
		}

		[DoNotRename]
		private void EvtBornSlime()
		{
			if (!this.isBornSlime)
			{
				return;
			}
			if (!this.flyObj.isServerObj)
			{
				return;
			}
			GameObject slime = PunGameLobbyCtrl.InstantiateMasterObject(this.slime_prefab.name, base.transform.position, Quaternion.identity, 0, null);
			slime.transform.position = base.transform.position;
			slime.transform.parent = this.ddSystem.stageCtrl.cur_stage.monster_layer;
			slime.GetComponent<Entity>().changeDir(base.GetComponent<Entity>().getDir());
			MonsterAI slimeAI = slime.GetComponent<MonsterAI>();
			// The slime starts aware of the heroes, targets a random one, and drops no items or
			// souls. ddSystem.heros must not be empty, or the index throws.
			slimeAI.IsDiscover = true;
			int index = UnityEngine.Random.Range(0, this.ddSystem.heros.Count);
			slimeAI.setAttackTarget(this.ddSystem.heros[index].transform);
			Monster slimeMonster = slime.GetComponent<Monster>();
			slimeMonster.m_isDropThings = false;
			slimeMonster.m_dropSoulNum = 0;
			slime.AddComponent<FadeInObj>();
			slime.GetComponent<FadeInObj>().fade_time = 0.3f;
		}

		public bool isBornSlime;

		public GameObject slime_prefab;

		private DDSystem ddSystem;

		private FlyingObj flyObj;
	}
}
