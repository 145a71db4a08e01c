/*
 * Extends the normal arrow so that its first attack hit spawns one crystal explosion 0.5 ahead in
 * its facing direction. The explosion's damage is scaled from the arrow's damage and it carries
 * the same tag. The arrow also keeps moving while in the fall state.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Anim_CrystalArrow : Anim_NormalArrow
{
	public GameObject crystal_explosion_prefab;

	public float explosion_damage_factor;

	/// <summary>
	/// Latched on the first explosion and saved, so a restored arrow does not explode a second
	/// time.
	/// </summary>
	private bool isCrystalExplode;

	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();
		if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.fall"))
		{
			NormalFlying();
		}
	}

	protected override void attackCollided()
	{
		base.attackCollided();
		if (isCrystalExplode)
		{
			return;
		}
		isCrystalExplode = true;
		GameObject explosion = Object.Instantiate(crystal_explosion_prefab);
		explosion.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
		Vector3 position = base.transform.position;
		position.x += 0.5f * (float)m_ent.getDir();
		explosion.transform.position = position;
		explosion.GetComponent<Entity>().changeDir(m_ent.getDir());
		DamageInfo arrowDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		DamageInfo explosionDamage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		// Truncated to int: damage 7 with factor 1.5 gives 10.5, stored as 10.
		explosionDamage.damage = (int)((float)arrowDamage.damage * explosion_damage_factor);
		explosionDamage.tag = arrowDamage.tag;
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("isCrystalExplode", isCrystalExplode);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("isCrystalExplode", out isCrystalExplode);
	}
}
