/*
 * Sets up a skill object that plays a buff animation on its animator and, unless it was restored
 * from a save, drops six lightning strikes 0.2 seconds apart. Start sets its own damage object's
 * damage to the owner hero's attack times damage_factor, truncated to an int. Each strike reads
 * whatever damage that object holds when the strike spawns and takes 80% of it, along with its tag
 * and this object's team type. A strike lands on the nearest monster within 6 units of the owner,
 * or at a random offset from this object when none is in range. After the sixth strike, the
 * removal countdown is set to one second.
 */
using UnityEngine;
using System.Collections;
using DrareRix;

namespace Solvenex
{
	/// <summary>
	///  废墟王之怒
	/// </summary>
	public class Skill_AngerOfRuinKing : ExtraObjInNet
	{
		public GameObject lighting_prefab;
		public float damage_factor;
		private HeroBase hero;

		protected override void Start()
		{
			base.Start();
			if(OwnerHero != null)
				transform.Find("noumenon/damageObject").gameObject.GetComponent<DamageInfo>().damage = (int)(OwnerHero.propertiesInspector.attack * damage_factor);
		}

		protected override void Update(){
			base.Update();
		}

		protected override void DestroyObj(){
			base.DestroyObj();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();

			hero = owner_net.GetComponent<HeroBase>();
			if(hero == null)
			{
				return;
			}
			animator.Play("ruin_skill_net_madKingAnger_Buff_action");
			// Evaluating the animator with zero elapsed time applies the buff state in this same
			// frame, not on the animator's next tick.
			animator.Update( 0 );

			// A restored skill has already cast its strikes.
			if (!isRestored)
				StartCoroutine( CastExplosionOuter_Process() );
		}

		private IEnumerator DelayDisableDamageObject()
		{
			yield return new WaitForSeconds(0.5f);
			transform.Find("noumenon/damageObject").gameObject.SetActive( false );
		}

		/// <summary>
		/// 向外释放六次球形爆炸
		/// </summary>
		private IEnumerator CastExplosionOuter_Process()
		{
			for ( int i = 0; i < 6; i++ )
			{
				Transform monster = MyAI.getNearestTransform( ddSystem.stageCtrl.cur_stage.monster_layer, owner_net.transform, 6.0f );
				GameObject spearObj = GameObject.Instantiate( lighting_prefab ) as GameObject;
				if ( monster == null )
				{
					// The integer overload of Random.Range excludes its upper bound, so x gets -2,
					// -1, 0 or 1 and y gets -1 or 0: whole-unit offsets only.
					spearObj.transform.position = transform.position + new Vector3(Random.Range(-2, 2), Random.Range(-1, 1), 0);
				}
				else
				{
					spearObj.transform.position = monster.position;
				}
				spearObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
				DamageInfo atk = spearObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
				DamageInfo atk_hero = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
				// Worked example: a skill damage of 125 gives each strike (int)(125 * 0.8) = 100.
				atk.damage = (int)(atk_hero.damage * 0.8f);
				atk.hard_value = 5;
				atk.tag = atk_hero.tag;
				atk.attacker_team_type = team_type;
				yield return new WaitForSeconds(0.2f);
			}
			// Removal is scheduled only after the loop, once all six strikes (about 1.2 seconds)
			// have spawned.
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
