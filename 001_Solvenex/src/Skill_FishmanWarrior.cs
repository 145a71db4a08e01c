/*
 * Gives the owning hero a timed weapon buff. While it lasts, the weapon is kept imbued with
 * poison, and anyone who attacks the hero while it blocks with a shield or can counter is frozen.
 * InitExtraObj turns on the effect found under the weapon, records the weapon's name and
 * subscribes to hit events. Update ends the buff after the duration or as soon as the weapon
 * changes. onNotify then passes qualifying hits on to FreezingAttacker. The subscription is
 * removed when the buff ends and again in OnDestroy.
 */
using ND;
using UnityEngine;

namespace Solvenex
{
	public class Skill_FishmanWarrior : ExtraObjInNet, Observer
	{
		public float duration = 15f;

		public string shieldPath = "noumenon/Rhand/Rweapon";

		public string effectPath = "noumenon/iceBuff";

		private HeroBase hero;

		private bool isOver;

		private float duration_timer;

		private string buffWeapon;

		private Transform shieldEffect;

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			hero = owner_net.GetComponent<HeroBase>();
			if (hero == null)
			{
				// Without a HeroBase owner, the buff ends at once and the object is destroyed one
				// second later.
				isOver = true;
				destroy_timer = 1f;
				return;
			}
			WeaponImbue componentInChildren = hero.transform.Find(shieldPath).GetComponentInChildren<WeaponImbue>();
			if (componentInChildren != null)
			{
				// Only a weapon carrying a WeaponImbue component gets an effect. If shieldEffect
				// stays null, onNotify never freezes anyone.
				shieldEffect = componentInChildren.transform.Find(effectPath);
			}
			if (shieldEffect != null)
			{
				shieldEffect.gameObject.SetActive(value: true);
			}
			// The weapon's name is recorded here. Update compares the current name against it to
			// end the buff when the weapon is swapped.
			buffWeapon = hero.Weapon.itemName;
			CharacterBeAttackedSub.GetInstance().addObserver(this);
		}

		protected override void Update()
		{
			if (IsInitOver && !isOver)
			{
				duration_timer += Time.deltaTime;
				// Either ending condition hides the effect and unsubscribes from hit events.
				if (duration_timer > duration || hero.Weapon.itemName != buffWeapon)
				{
					if (shieldEffect != null)
					{
						shieldEffect.gameObject.SetActive(value: false);
					}
					isOver = true;
					destroy_timer = 1f;
					ClearSelfFromSub();
				}
				else if (!hero.IsImbueElement && (hero.weaponImbue_lHand != null || hero.weaponImbue_rHand != null))
				{
					// Poison is reapplied whenever the hero has lost its imbue but still has an
					// imbue hand.
					WeaponImbue.WeaponImbueType element = WeaponImbue.WeaponImbueType.poison;
					hero.imbueWeapon(element);
				}
			}
		}

		public void onNotify(ObEvent obEvent)
		{
			// Hits only count while the buff is active and the hero is blocking with a shield or
			// able to counter.
			if (IsInitOver && !isOver && !(shieldEffect == null) && obEvent.type == ObEventType.CharacterBeAttacked && (hero.isDefenseByShield || hero.isCanCounterAttack))
			{
				AttackInfo attackInfo = (AttackInfo)obEvent.obj;
				FreezingAttacker(attackInfo);
			}
		}

		public void ClearSelfFromSub()
		{
			CharacterBeAttackedSub.GetInstance().removeObserver(this);
		}

		protected override void OnDestroy()
		{
			ClearSelfFromSub();
			base.OnDestroy();
		}

		private void FreezingAttacker(AttackInfo attackInfo)
		{
			// Injurers are matched to the hero by transform name, so a different creature with the
			// same name would also pass.
			if (attackInfo.attacker == null || shieldEffect == null || attackInfo.injurer.name != hero.transform.name)
			{
				return;
			}
			Creature component = attackInfo.attacker.GetComponent<Creature>();
			if (!(component == null))
			{
				component.GetDebuff(Debuff.DebuffType.Freezing, 0, 5f, 2f);
			}
		}

		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("duration", duration);
			saveDict.SetAttribute("isOver", isOver);
			saveDict.SetAttribute("duration_timer", duration_timer);
			// The strings pass through the utility's null helpers when saved and restored, so a
			// null value comes back as null.
			saveDict.SetAttribute("buffWeapon", ND.Utility.ParseToLudeoNull(buffWeapon));
			saveDict.SetAttribute("shieldPath", ND.Utility.ParseToLudeoNull(shieldPath));
			saveDict.SetAttribute("effectPath", ND.Utility.ParseToLudeoNull(effectPath));
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("duration", out duration);
			saveDict.TryGetAttribute("isOver", out isOver);
			saveDict.TryGetAttribute("duration_timer", out duration_timer);
			saveDict.TryGetAttribute("buffWeapon", out string val);
			buffWeapon = ND.Utility.ParseFromLudeoNull(val);
			saveDict.TryGetAttribute("shieldPath", out string val2);
			shieldPath = ND.Utility.ParseFromLudeoNull(val2);
			saveDict.TryGetAttribute("effectPath", out string val3);
			effectPath = ND.Utility.ParseFromLudeoNull(val3);
		}
	}
}
