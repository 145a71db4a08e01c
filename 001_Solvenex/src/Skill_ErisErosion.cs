/*
 * Follows its owner and fires four lightning strikes: three small ones, then one big one. The big
 * strike also ends the skill. Each strike targets a random creature within 9 units on the opposing
 * layer, or a random point near the skill if none is found. InitExtraObj sets the damage from the
 * owner hero's attack. On a fresh start it also runs CastPrice, which takes 10% of max HP from the
 * hero 0.7 s later. The counter, timer and effect names are saved, so a restored copy continues
 * the sequence.
 */
using System.Collections;
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Skill_ErisErosion : ExtraObjInNet
{
	private bool isOver;

	private int atk_damage;

	public string small_lightning_name;

	public string big_lightning_name;

	/// <summary>
	/// The delay between strikes. Update doubles it when trigger_counter is 3.
	/// </summary>
	private float trigger_interval = 0.5f;

	private float trigger_timer;

	private int trigger_counter;

	protected override void InitExtraObj()
	{
		base.InitExtraObj();
		atk_damage = 30;
		// The first strike comes 0.6 s after init.
		trigger_timer = 0.6f;
		if (!(owner_net != null))
		{
			return;
		}
		HeroBase component = owner_net.GetComponent<HeroBase>();
		if (component != null)
		{
			// For example, Attack 12 gives 42 per small strike and 63 for the big one.
			atk_damage = 30 + component.Attribute.Attack;
			// A restored skill has already charged its health cost.
			if (!isRestored)
				StartCoroutine(CastPrice());
		}
	}

	private IEnumerator CastPrice()
	{
		yield return new WaitForSeconds(0.7f);
		HeroBase component = owner_net.GetComponent<HeroBase>();
		// This is capped below at CurrentHp - 1 so the hero keeps 1 HP. For example, maxHp 300
		// costs 30.
		int hpCost = (int)(0.1f * (float)component.propertiesInspector.maxHp);
		if (hpCost > component.propertiesInspector.CurrentHp)
		{
			hpCost = component.propertiesInspector.CurrentHp - 1;
		}
		component.BeAttackedByDebuff(hpCost, Debuff.DebuffType.None);
	}

	protected override void Update()
	{
		base.Update();
		if (!IsInitOver)
		{
			return;
		}
		if (owner_net != null)
		{
			Vector3 position = owner_net.transform.position;
			position.y -= 0.02f;
			base.transform.position = position;
		}
		if (!isOver)
		{
			trigger_timer -= Time.deltaTime;
			if (trigger_timer < 0f)
			{
				// The counter is read before TriggerLightning raises it. The strikes land at about
				// 0.6, 1.1, 1.6 and 2.1 s.
				trigger_timer = ((trigger_counter != 3) ? trigger_interval : (trigger_interval * 2f));
				TriggerLightning();
			}
		}
	}

	private void TriggerLightning()
	{
		trigger_counter++;
		Vector3 v = Vector3.zero;
		Transform target = null;
		// An Enemy owner targets monster_layer. Any other owner targets hero_layer.
		target = ((ownerType != Creature.CreatureType.Enemy) ? MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 9f) : MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.monster_layer, base.transform, 9f));
		if (target == null)
		{
			v = base.transform.position;
			// The fallback point lies within ±4 on x and ±1.5 on y of the skill.
			v.x += Random.Range(-4f, 4f);
			v.y += Random.Range(-1.5f, 1.5f);
		}
		else
		{
			v = target.position;
		}
		DamageInfo component;
		// Strikes 1–3 use the small effect, and strike 4 uses the big one.
		if (trigger_counter < 4)
		{
			GameObject effectByName = ddSystem.effectsMgr.getEffectByName(small_lightning_name);
			effectByName.transform.position = v;
			component = effectByName.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			component.damage = atk_damage;
			if (ownerType == Creature.CreatureType.Enemy)
			{
				// The collider tag depends only on the owner type. It is not copied from
				// damageInfo.
				component.tag = "mDamage_collider";
			}
			else
			{
				component.tag = "eDamage_collider";
			}
		}
		else
		{
			GameObject effectByName2 = ddSystem.effectsMgr.getEffectByName(big_lightning_name);
			effectByName2.transform.position = v;
			component = effectByName2.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			// The result is truncated. For example, 45 × 1.5 = 67.5 becomes 67.
			component.damage = (int)((float)atk_damage * 1.5f);
			if (ownerType == Creature.CreatureType.Enemy)
			{
				component.tag = "mDamage_collider";
			}
			else
			{
				component.tag = "eDamage_collider";
			}
			// Ends the sequence, so Update stops calling this method.
			isOver = true;
			destroy_timer = 1f;
		}
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		// The names go through ND.Utility before saving, and RestoreState reverses this with
		// ParseFromLudeoNull.
		saveDict.SetAttribute("small_lightning_name", ND.Utility.ParseToLudeoNull(small_lightning_name));
		saveDict.SetAttribute("big_lightning_name", ND.Utility.ParseToLudeoNull(big_lightning_name));
		saveDict.SetAttribute("isOver", isOver);
		saveDict.SetAttribute("atk_damage", atk_damage);
		saveDict.SetAttribute("trigger_interval", trigger_interval);
		saveDict.SetAttribute("trigger_timer", trigger_timer);
		saveDict.SetAttribute("trigger_counter", trigger_counter);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("small_lightning_name", out string attributeTo);
		small_lightning_name = ND.Utility.ParseFromLudeoNull(attributeTo);
		saveDict.TryGetAttribute("big_lightning_name", out string attributeTo2);
		big_lightning_name = ND.Utility.ParseFromLudeoNull(attributeTo2);
		saveDict.TryGetAttribute("isOver", out isOver);
		saveDict.TryGetAttribute("atk_damage", out atk_damage);
		saveDict.TryGetAttribute("trigger_interval", out trigger_interval);
		saveDict.TryGetAttribute("trigger_timer", out trigger_timer);
		saveDict.TryGetAttribute("trigger_counter", out trigger_counter);
	}
}
