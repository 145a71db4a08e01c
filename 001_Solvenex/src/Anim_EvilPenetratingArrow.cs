/*
 * Makes a penetrating arrow drop explosions while flying, one each time it has travelled more than
 * cast_explosion_interval since the last drop. Each explosion carries 0.8 of the arrow's damage,
 * its tag and its team.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Anim_EvilPenetratingArrow : Anim_PenetratingArrow
{
	public float cast_explosion_interval;

	public GameObject explosion_prefab;

	private Vector3 last_cast_pos;

	protected override void Start()
	{
		base.Start();
		// Starting the trail at the spawn point makes the first explosion appear one interval out.
		last_cast_pos = base.transform.position;
	}

	protected override void Update()
	{
		base.Update();
		if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.flying") && MyMath.DistanceYHalf(last_cast_pos, base.transform.position) > cast_explosion_interval)
		{
			// Updated before casting, so the next interval is measured from this drop.
			last_cast_pos = base.transform.position;
			castExplosion();
		}
	}

	private void castExplosion()
	{
		GameObject explosion = ddSystem.effectsMgr.getEffectByName(explosion_prefab.name);
		explosion.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
		explosion.transform.position = base.transform.position;
		DamageInfo explosionDamage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		DamageInfo arrowDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		// Truncated: damage 10 gives 8, and 7 gives 5 (from 5.6).
		explosionDamage.damage = (int)((float)arrowDamage.damage * 0.8f);
		explosionDamage.tag = arrowDamage.tag;
		explosionDamage.attacker_team_type = team_type;
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("last_cast_pos", last_cast_pos);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("last_cast_pos", ref last_cast_pos);
	}
}
