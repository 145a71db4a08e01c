/*
 * 0.2 s after start, takes 10% of max HP from the owner hero, capped so that 1 HP is left. Owners
 * without HeroBase pay nothing.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex;

public class SelfDamge : FlyingObj
{
	protected override void Start()
	{
		base.Start();
		if (owner != null)
		{
			HeroBase component = owner.GetComponent<HeroBase>();
			if (component != null)
			{
				StartCoroutine(CastPrice(component));
			}
		}
	}

	private IEnumerator CastPrice(HeroBase hero)
	{
		yield return new WaitForSeconds(0.2f);
		int hpCost = (int)(0.1f * (float)hero.propertiesInspector.maxHp);
		if (hpCost > hero.propertiesInspector.CurrentHp)
		{
			hpCost = hero.propertiesInspector.CurrentHp - 1;
		}
		hero.BeAttackedByDebuff(hpCost, Debuff.DebuffType.None);
	}
}
