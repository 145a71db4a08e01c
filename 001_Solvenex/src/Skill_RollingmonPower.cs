/*
 * A timed weapon buff for the owner hero. InitExtraObj plays the particle systems and subscribes
 * to CharacterAttackSub. It also multiplies the hero's attack_damage_factor by damageAdd_factor.
 * For a weapon named Rollingmon, it swaps that weapon's sprite for the matching changeSprites
 * entry. While the buff is active, each CharacterAttack event spawns an effect at the injurer. It
 * ends when duration passes or the weapon name changes. Over then sets the originSprites entry,
 * divides the factor back out and unsubscribes. DestroyObj does the same cleanup if Over never
 * ran, but restores prevSprite instead.
 */
using System.Collections.Generic;
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Skill_RollingmonPower : ExtraObjInNet, Observer
{
	public float duration;

	public float damageAdd_factor;

	public ParticleSystem[] skill_effects;

	private float duration_timer;

	private bool isOver;

	/// <summary>
	/// The weapon name at init. A different name ends the buff at once.
	/// </summary>
	private string currentWeaponName;

	/// <summary>
	/// Index 0 is the two-handed sword, 1 the single-handed sword and 2 the bow. originSprites uses
	/// the same order.
	/// </summary>
	[SerializeField]
	private List<Sprite> changeSprites;

	[SerializeField]
	private List<Sprite> originSprites;

	/// <summary>
	/// The sprite shown before the swap. DestroyObj puts it back when the buff is cut short.
	/// </summary>
	private Sprite prevSprite;

	private HeroBase hero;

	protected override void Start()
	{
		base.Start();
	}

	protected override void InitExtraObj()
	{
		base.InitExtraObj();
		hero = owner_net.GetComponent<HeroBase>();
		base.transform.position = hero.transform.position;
		foreach (ParticleSystem particleSystem in skill_effects)
		{
			particleSystem.gameObject.SetActive(value: true);
			particleSystem.Play();
		}
		CharacterAttackSub.GetInstance().addObserver(this);
		currentWeaponName = hero.Weapon.transform.name;
		duration_timer = 0f;
		// The factor is scaled, not set. For example, 1.0 × 1.3 = 1.3, and the later division
		// returns it to 1.0. Each multiply must be matched by exactly one divide.
		hero.attack_damage_factor *= damageAdd_factor;
		// The two-handed check comes first. Weapons without Rollingmon in the name keep their
		// sprite.
		if (hero.Weapon.transform.name.Contains("Rollingmon"))
		{
			if (hero.CheckWeaponCategory(Equipment.EquipCategory.TWO_HANDED_MELEE))
			{
				Sprite sprite = hero.NoumenonTransform.Find("Rhand").Find("Rweapon").Find("THW_rollingmonSword")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite;
				prevSprite = sprite;
				hero.NoumenonTransform.Find("Rhand").Find("Rweapon").Find("THW_rollingmonSword")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite = changeSprites[0];
			}
			else if (hero.CheckWeaponCategory(Equipment.EquipCategory.SINGLE_HANDED_MELEE))
			{
				Sprite sprite2 = hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("SHW_rollingmonSword")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite;
				prevSprite = sprite2;
				hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("SHW_rollingmonSword")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite = changeSprites[1];
			}
			else if (hero.CheckWeaponCategory(Equipment.EquipCategory.Bow))
			{
				Sprite sprite3 = hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("BOW_rollingmonBow")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite;
				prevSprite = sprite3;
				hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("BOW_rollingmonBow")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite = changeSprites[2];
			}
		}
	}

	public void onNotify(ObEvent obEvent)
	{
		// Reacts only once duration_timer is positive, so from the first Update after init. The
		// owner and OwnerHero must still exist.
		if (!(duration_timer <= 0f) && !(owner_net == null) && !(OwnerHero == null) && obEvent.type == ObEventType.CharacterAttack)
		{
			// Assumes CharacterAttack events carry an AttackInfo payload.
			AttackInfo attackInfo = (AttackInfo)obEvent.obj;
			ShowEffect(attackInfo.injurer);
		}
	}

	private void ShowEffect(Transform trans)
	{
		GameObject effectByName = ddSystem.effectsMgr.getEffectByName("particleEffect_rollingmonWeapon");
		Vector3 zero = Vector3.zero;
		zero.x = trans.position.x;
		// Offset 0.15 against the facing and 0.3 up. For example, dir 1 and an injurer at (5,2)
		// place the effect at (4.85,2.3).
		zero.x -= (float)getDir() * 0.15f;
		zero.y = trans.position.y;
		zero.y += 0.3f;
		effectByName.transform.position = zero;
	}

	protected override void Update()
	{
		base.Update();
		if (!IsInitOver || isOver)
		{
			return;
		}
		if (currentWeaponName != hero.Weapon.transform.name)
		{
			isOver = true;
			Over();
			destroy_timer = 1f;
		}
		duration_timer += Time.deltaTime;
		if (duration_timer > duration)
		{
			isOver = true;
			Over();
			destroy_timer = 1f;
		}
	}

	private void Over()
	{
		if (hero == null)
		{
			return;
		}
		// Uses the weapon equipped now. If the buff ended because the weapon changed to a
		// non-Rollingmon one, no sprite is touched.
		if (hero.Weapon.transform.name.Contains("Rollingmon"))
		{
			if (hero.CheckWeaponCategory(Equipment.EquipCategory.TWO_HANDED_MELEE))
			{
				hero.NoumenonTransform.Find("Rhand").Find("Rweapon").Find("THW_rollingmonSword")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite = originSprites[0];
			}
			else if (hero.CheckWeaponCategory(Equipment.EquipCategory.SINGLE_HANDED_MELEE))
			{
				hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("SHW_rollingmonSword")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite = originSprites[1];
			}
			else if (hero.CheckWeaponCategory(Equipment.EquipCategory.Bow))
			{
				hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("BOW_rollingmonBow")
					.GetChild(0)
					.GetComponent<SpriteRenderer>()
					.sprite = originSprites[2];
			}
		}
		// Reverses the multiplication made in InitExtraObj.
		hero.attack_damage_factor /= damageAdd_factor;
		ClearSelfFromSub();
	}

	protected override void DestroyObj()
	{
		base.DestroyObj();
		// When isOver is false, Over has not run, so the boost and sprite swap are still in
		// effect.
		if (!isOver)
		{
			if (hero == null)
			{
				return;
			}
			if (hero.Weapon.transform.name.Contains("Rollingmon"))
			{
				if (hero.CheckWeaponCategory(Equipment.EquipCategory.TWO_HANDED_MELEE))
				{
					hero.NoumenonTransform.Find("Rhand").Find("Rweapon").Find("THW_rollingmonSword")
						.GetChild(0)
						.GetComponent<SpriteRenderer>()
						.sprite = prevSprite;
				}
				else if (hero.CheckWeaponCategory(Equipment.EquipCategory.SINGLE_HANDED_MELEE))
				{
					hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("SHW_rollingmonSword")
						.GetChild(0)
						.GetComponent<SpriteRenderer>()
						.sprite = prevSprite;
				}
				else if (hero.CheckWeaponCategory(Equipment.EquipCategory.Bow))
				{
					hero.NoumenonTransform.Find("Lhand").Find("Lweapon").Find("BOW_rollingmonBow")
						.GetChild(0)
						.GetComponent<SpriteRenderer>()
						.sprite = prevSprite;
				}
			}
			hero.attack_damage_factor /= damageAdd_factor;
		}
		// Runs on every destroy path, including after Over has already unsubscribed.
		ClearSelfFromSub();
	}

	public void ClearSelfFromSub()
	{
		CharacterAttackSub.GetInstance().removeObserver(this);
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("duration", duration);
		saveDict.SetAttribute("damageAdd_factor", damageAdd_factor);
		saveDict.SetAttribute("isOver", isOver);
		saveDict.SetAttribute("duration_timer", duration_timer);
		// Sprites and the hero reference are not saved, only the timing, factor and weapon name.
		saveDict.SetAttribute("currentWeaponName", ND.Utility.ParseToLudeoNull(currentWeaponName));
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("duration", out duration);
		saveDict.TryGetAttribute("duration_timer", out duration_timer);
		saveDict.TryGetAttribute("damageAdd_factor", out damageAdd_factor);
		saveDict.TryGetAttribute("isOver", out isOver);
		saveDict.TryGetAttribute("currentWeaponName", out string attributeTo);
		currentWeaponName = ND.Utility.ParseFromLudeoNull(attributeTo);
	}
}
