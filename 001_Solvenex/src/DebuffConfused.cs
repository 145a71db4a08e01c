/*
 * Confusion debuff that sets hero_disorientation on a Hero creature when init succeeds and deals
 * no damage. debuffOver clears the flag before the base call sets creature to null.
 */
using UnityEngine;

namespace Solvenex
{
	public class DebuffConfused : Debuff
	{
		private void Awake()
		{
			debuff_type = DebuffType.Confused;
		}
		protected override void Start()
		{
			base.Start();
		}

		protected override bool init()
		{
			if (!base.init())
			{
				return false;
			}
			if(!needInit && creature != null)
			{
				Hero hero = creature.GetComponent<Hero>();
				if(hero != null)
				{
					hero.hero_disorientation = true;
				}
			}
			return true;
		}

		public override void debuffOver()
		{
			if (creature != null)
			{
				Hero hero = creature.GetComponent<Hero>();
				if (hero != null)
				{
					hero.hero_disorientation = false;
					Debug.Log("hero recover dir");
				}
			}
			base.debuffOver();
		}
	}
}
