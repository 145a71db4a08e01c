/*
 * Strikes six hits at the owner hero, alternating 0.75 units above and below, 0.11 seconds apart.
 * Each hit is an instance of effect_prefab on the stage's temporary object layer that plays its
 * impact animation and carries the mDamage_collider tag and the fixed `damage`. One more
 * 0.11-second wait after the last hit, the one-second removal countdown starts. A restored skill
 * casts no hits, and RestoreState sets the removal countdown if none is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DrareRix;

namespace Solvenex
{
	public class Skill_RuinKing_Charge : ExtraObjInNet
	{
		public GameObject effect_prefab;
		public int damage;

		protected override void Start()
		{
			base.Start();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();

			// A restored skill has already cast its hits.
			if (!isRestored)
				StartCoroutine( CreateSword_Process() );
		}

		/// <summary>
		/// Timing: hits land at 0, 0.11, 0.22, 0.33, 0.44 and 0.55 seconds, and removal is
		/// scheduled at 0.66. Each block reads the hero's position when it runs, so later hits
		/// follow the hero.
		/// </summary>
		private IEnumerator CreateSword_Process()
		{
			{
				// The first hit spawns in the same frame the coroutine starts, with no initial
				// wait.
				GameObject tmp_obj = GameObject.Instantiate( effect_prefab );
				tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				tmp_obj.transform.position = OwnerHero.transform.position + new Vector3( 0, 0.75f, 0 );
				tmp_obj.GetComponent<Animator>().Play( "ImpactLight_takeEffect" );
				// Both the root and the damage child get the tag; the damage object's tag is set
				// separately from the root's.
				tmp_obj.transform.tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>().damage = damage;
			}

			// Hits alternate between +0.75 and -0.75 in y, so six hits give three above and three
			// below.
			yield return new WaitForSeconds(0.11f);
			{
				GameObject tmp_obj = GameObject.Instantiate(effect_prefab);
				tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				tmp_obj.transform.position = OwnerHero.transform.position + new Vector3(0, -0.75f, 0);
				tmp_obj.GetComponent<Animator>().Play( "ImpactLight_takeEffect" );
				tmp_obj.transform.tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>().damage = damage;
			}

			yield return new WaitForSeconds(0.11f);
			{
				GameObject tmp_obj = GameObject.Instantiate(effect_prefab);
				tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				tmp_obj.transform.position = OwnerHero.transform.position + new Vector3(0, 0.75f, 0);
				tmp_obj.GetComponent<Animator>().Play( "ImpactLight_takeEffect" );
				tmp_obj.transform.tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>().damage = damage;
			}

			yield return new WaitForSeconds(0.11f);
			{
				GameObject tmp_obj = GameObject.Instantiate(effect_prefab);
				tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				tmp_obj.transform.position = OwnerHero.transform.position + new Vector3(0, -0.75f, 0);
				tmp_obj.GetComponent<Animator>().Play( "ImpactLight_takeEffect" );
				tmp_obj.transform.tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>().damage = damage;
			}

			yield return new WaitForSeconds(0.11f);
			{
				GameObject tmp_obj = GameObject.Instantiate(effect_prefab);
				tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				tmp_obj.transform.position = OwnerHero.transform.position + new Vector3(0, 0.75f, 0);
				tmp_obj.GetComponent<Animator>().Play( "ImpactLight_takeEffect" );
				tmp_obj.transform.tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>().damage = damage;
			}

			yield return new WaitForSeconds(0.11f);
			{
				GameObject tmp_obj = GameObject.Instantiate(effect_prefab);
				tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				tmp_obj.transform.position = OwnerHero.transform.position + new Vector3(0, -0.75f, 0);
				tmp_obj.GetComponent<Animator>().Play( "ImpactLight_takeEffect" );
				tmp_obj.transform.tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).tag = "mDamage_collider";
				tmp_obj.transform.Find( "noumenon/damageObject" ).GetComponent<DamageInfo>().damage = damage;
			}

			yield return new WaitForSeconds(0.11f);
			// This countdown is reached only when the coroutine runs to the end; RestoreState
			// covers the case where it never ran.
			destroy_timer = 1.0f;
		}

		public override void RestoreState(TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			// A skill saved mid-cast never reaches the end of its cast, so its removal is scheduled here.
			if (destroy_timer <= 0)
				destroy_timer = 1.0f;
		}
	}
}
