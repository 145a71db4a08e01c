/*
 * Explodes a penetrating fire ball on qualifying wall hits, in place, and on attack hits, 0.5
 * ahead. Each explosion deals 1.2 times the ball's damage with the same tag. When isDestroyWhenHit
 * is set, the ball drops a random present before removing itself. Only the Photon master client
 * rolls for and spawns the present.
 */
using Photon.Pun;
using static Solvenex.Props;
using UnityEngine;

namespace Solvenex;

public class Anim_FireBallForXMASPuppy : Anim_PenetratingArrow
{
	public string explosion_name;

	public bool isDestroyWhenHit;

	protected override void collideWall(DIR collide_dir)
	{
		base.collideWall(collide_dir);
		// Side walls always count, the ceiling only while rising and the floor only while falling.
		if (!(null != animator) || !(collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT || (collide_dir == DIR.UP && speed_vec.y > 0f) || (collide_dir == DIR.DOWN && speed_vec.y < 0f)))
		{
			return;
		}
		GameObject explosion = ddSystem.effectsMgr.getEffectByName(explosion_name);
		explosion.transform.position = base.transform.position;
		explosion.GetComponent<Entity>().changeDir(m_ent.getDir());
		DamageInfo ballDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		DamageInfo explosionDamage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		explosionDamage.tag = ballDamage.tag;
		// Truncated to int: 10 gives 12, and 7 gives 8.
		explosionDamage.damage = (int)((float)ballDamage.damage * 1.2f);
		if (isDestroyWhenHit)
		{
			// The present is spawned at the current position before the ball is unparented and
			// destroyed.
			AnimEvt_BornPresent();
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
		DamageInfo ballDamage = base.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		DamageInfo explosionDamage = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		explosionDamage.tag = ballDamage.tag;
		explosionDamage.damage = (int)((float)ballDamage.damage * 1.2f);
		if (isDestroyWhenHit)
		{
			AnimEvt_BornPresent();
			base.transform.parent = null;
			Object.Destroy(base.gameObject);
		}
	}

	public void AnimEvt_BornPresent()
	{
		// Non-master clients return here, so only the master client spawns a present.
		if (!PhotonNetwork.IsMasterClient)
		{
			return;
		}
		Vector3 position = base.transform.position;
		// Random.Range with ints excludes 100, so roll runs from 0 to 99 and each threshold is a
		// percentage: 25% Boomerang, 25% Dagger, 25% two apples.
		int roll = Random.Range(0, 100);
		if (roll < 25)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.Boomerang);
			return;
		}
		if (roll < 50)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.Dagger);
			return;
		}
		if (roll < 75)
		{
			DDSystem.Instance.itemDropSys.supply_dropSys.GetSupplyApple(position);
			DDSystem.Instance.itemDropSys.supply_dropSys.GetSupplyApple(position);
			return;
		}
		// Thresholds from 75 to 92 give 3% each to MagicOrb, MagicPendantTypeA, MagicPendantTypeB,
		// ScareCrowDoll, SlimeBomb and SpellBook.
		if (roll < 78)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.MagicOrb);
			return;
		}
		if (roll < 81)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.MagicPendantTypeA);
			return;
		}
		if (roll < 84)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.MagicPendantTypeB);
			return;
		}
		if (roll < 87)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.ScareCrowDoll);
			return;
		}
		if (roll < 90)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.SlimeBomb);
			return;
		}
		if (roll < 93)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.SpellBook);
			return;
		}
		// Rolls 93 to 96 give SummonSkull 4%, and the remaining 97 to 99 (3%) fall through to
		// WeirdBlood.
		if (roll < 97)
		{
			DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.SummonSkull);
			return;
		}
		DDSystem.Instance.itemDropSys.props_dropSys.GetActivePropsByType(position, ActiveCategory.WeirdBlood);
	}
}
