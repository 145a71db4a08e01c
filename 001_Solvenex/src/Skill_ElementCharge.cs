/*
 * Keeps the owner hero's weapon imbued with chargeType for duration seconds. Each frame after
 * init, if either hand has a weapon imbue and no element is active, it imbues again. Once duration
 * passes it marks itself over and sets destroy_timer to 1.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Skill_ElementCharge : ExtraObjInNet
{
	public float duration;

	public WeaponImbue.WeaponImbueType chargeType;

	private HeroBase hero;

	private bool isOver;

	private float duration_timer;

	protected override void Start()
	{
		base.Start();
	}

	protected override void InitExtraObj()
	{
		base.InitExtraObj();
		hero = owner_net.GetComponent<HeroBase>();
	}

	protected override void Update()
	{
		base.Update();
		if (!IsInitOver || isOver)
		{
			return;
		}
		duration_timer += Time.deltaTime;
		if (duration_timer > duration)
		{
			isOver = true;
			destroy_timer = 1f;
		}
		// Checking every frame means an imbue that ends is put back while the skill lasts.
		if (!hero.IsImbueElement && (hero.weaponImbue_lHand != null || hero.weaponImbue_rHand != null))
		{
			hero.imbueWeapon(chargeType);
		}
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("duration", duration);
		// The enum is stored as an int and cast back on restore.
		saveDict.SetAttribute("chargeType", (int)chargeType);
		saveDict.SetAttribute("isOver", isOver);
		saveDict.SetAttribute("duration_timer", duration_timer);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("duration", out duration);
		saveDict.TryGetAttribute("chargeType", out int attributeTo);
		chargeType = (WeaponImbue.WeaponImbueType)attributeTo;
		saveDict.TryGetAttribute("isOver", out isOver);
		saveDict.TryGetAttribute("duration_timer", out duration_timer);
	}
}
