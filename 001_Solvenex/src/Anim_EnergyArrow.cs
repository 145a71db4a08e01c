/*
 * Adds an explosion to a penetrating arrow. A qualifying wall hit spawns the named effect at the
 * arrow, and an attack hit spawns it 0.5 ahead in the facing direction. Each explosion deals 1.2
 * times the arrow's damage with the same tag, and isDestroyWhenHit then removes the arrow.
 */
using UnityEngine;

namespace Solvenex;

public class Anim_EnergyArrow : Anim_PenetratingArrow
{
	public string explosion_name;

	public bool isDestroyWhenHit;

	protected override void collideWall(DIR collide_dir)
	{
		base.collideWall(collide_dir);
		// Only side walls, the ceiling while rising or the floor while falling explode; other
		// contacts return after the base handling.
		if (!(null != animator) || !(collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT || (collide_dir == DIR.UP && speed_vec.y > 0f) || (collide_dir == DIR.DOWN && speed_vec.y < 0f)))
		{
			return;
		}
		GameObject explosion = ddSystem.effectsMgr.getEffectByName(explosion_name);
		explosion.transform.position = base.transform.position;
		explosion.GetComponent<Entity>().changeDir(m_ent.getDir());
		DamageInfo arrowDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		DamageInfo explosionDamage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		explosionDamage.tag = arrowDamage.tag;
		// Truncated to int: 10 becomes 12, and 7 becomes 8 (from 8.4).
		explosionDamage.damage = (int)((float)arrowDamage.damage * 1.2f);
		if (isDestroyWhenHit)
		{
			// Unparenting first takes the arrow out of its hierarchy at once, since Object.Destroy
			// only completes after the current frame.
			base.transform.parent = null;
			Object.Destroy(base.gameObject);
		}
	}

	protected override void attackCollided()
	{
		base.attackCollided();
		GameObject explosion = ddSystem.effectsMgr.getEffectByName(explosion_name);
		Vector3 position = base.transform.position;
		position.x += (float)m_ent.getDir() * 0.5f;
		explosion.transform.position = position;
		explosion.GetComponent<Entity>().changeDir(m_ent.getDir());
		DamageInfo arrowDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		DamageInfo explosionDamage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		explosionDamage.tag = arrowDamage.tag;
		explosionDamage.damage = (int)((float)arrowDamage.damage * 1.2f);
		if (isDestroyWhenHit)
		{
			base.transform.parent = null;
			Object.Destroy(base.gameObject);
		}
	}
}
