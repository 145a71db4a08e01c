/*
 * Makes the owning hero unattackable for 5.8 seconds and multiplies its hit-hardness factor by 20,
 * with an effect attached to its body. DestroyObj undoes both changes.
 */
using UnityEngine;

namespace Solvenex
{
	public class Skill_Immortal_Shield : ExtraObjInNet
	{
		private float duration = 5.8f;

		public GameObject invincible_effect_prefab;

		private GameObject effect_obj;

		protected override void Start()
		{
			base.Start();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			HeroBase component = owner_net.GetComponent<HeroBase>();
			component.CanBeAtackedLockTimer = duration;
			component.SetIsCanBeAttacked(isCan: false);
			component.beAttacked_hardValue_factor *= 20f;
			component.ResetHardValueByArmor();
			effect_obj = Object.Instantiate(invincible_effect_prefab);
			effect_obj.transform.parent = component.transform.Find("noumenon");
			effect_obj.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.02f);
			// The extra 0.1 seconds let the attack lock expire before DestroyObj restores the
			// hero.
			destroy_timer = duration + 0.1f;
		}

		protected override void DestroyObj()
		{
			base.DestroyObj();
			if (owner_net != null)
			{
				HeroBase component = owner_net.GetComponent<HeroBase>();
				// Dividing by 20 must mirror the multiply in InitExtraObj. Otherwise the hero's
				// factor drifts with each use.
				component.beAttacked_hardValue_factor /= 20f;
				component.SetIsCanBeAttacked(isCan: true);
				component.ResetHardValueByArmor();
				// A positive destroy_timer means the shield ended early, so the hero's attackable
				// state is forced back on.
				if (destroy_timer > 0f)
				{
					component.SetCanBeAttacked_Force();
				}
			}
			if (effect_obj != null)
			{
				Object.Destroy(effect_obj);
			}
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("duration", duration);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("duration", out duration);
		}
	}
}
