/*
 * Spawns attack effects around its owner for a set time. It follows the owner each frame, set
 * slightly lower. Every few moments it strikes a random creature found within 9 units, or a random
 * spot nearby if none is found. InitExtraObj sets the damage from the owner hero's attack. On a
 * fresh start it also runs CastPrice, which takes 10% of max HP from the hero unless isPassive is
 * set. Random picks are reseeded from m_seed before each cast, so a given seed and cast count
 * always give the same choices.
 */
using System.Collections;
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class EvilOldOne : ExtraObjInNet
{
	public float duration;

	/// <summary>
	/// Set once duration_timer passes duration. After that, Update only keeps the effect on its
	/// owner.
	/// </summary>
	private bool isOver;

	private int atk_damage;

	public GameObject evil_atk_prefab;

	private float duration_timer;

	public float cast_interval;

	/// <summary>
	/// Counts down to the next cast and is reset to a random fraction of cast_interval.
	/// </summary>
	private float cast_timer;

	public bool isPassive;

	protected override void Start()
	{
		base.Start();
	}

	protected override void InitExtraObj()
	{
		base.InitExtraObj();
		// The first cast comes 0.8 s after init.
		cast_timer = 0.8f;
		// Used when there is no owner, or the owner has no HeroBase.
		atk_damage = 30;
		if (!(owner_net != null))
		{
			return;
		}
		HeroBase hero = owner_net.GetComponent<HeroBase>();
		if (hero != null)
		{
			// For example, Attack 10 gives 32 damage per strike.
			atk_damage = 22 + hero.Attribute.Attack;
			// A restored skill has already charged its health cost.
			if (!isRestored)
				StartCoroutine(CastPrice());
		}
	}

	private IEnumerator CastPrice()
	{
		yield return new WaitForSeconds(0.7f);
		HeroBase hero = owner_net.GetComponent<HeroBase>();
		if (!isPassive)
		{
			// For example, maxHp 250 costs 25. If CurrentHp is 20, the cost drops to 19 so the
			// hero keeps 1 HP.
			int hp_cost = (int)(0.1f * (float)hero.propertiesInspector.maxHp);
			if (hp_cost > hero.propertiesInspector.CurrentHp)
			{
				hp_cost = hero.propertiesInspector.CurrentHp - 1;
			}
			hero.BeAttackedByDebuff(hp_cost, Debuff.DebuffType.None);
		}
		if (hero.IsOwner)
		{
			ddSystem.achievementMgr.GainAchievement(AchievementType.Eroded);
		}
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
		if (isOver)
		{
			return;
		}
		duration_timer += Time.deltaTime;
		// The same frame can still cast below, because the timers are checked separately.
		if (duration_timer > duration)
		{
			isOver = true;
			destroy_timer = 1f;
		}
		cast_timer -= Time.deltaTime;
		if (!(cast_timer < 0f))
		{
			return;
		}
		// Reseeding and then advancing m_seed ties each cast's random values to the seed and the
		// cast count.
		Random.InitState(m_seed);
		m_seed++;
		Transform target = null;
		// An Enemy owner searches monster_layer first, then hero_layer for another team. Other
		// owners search hero_layer only.
		if (ownerType == Creature.CreatureType.Enemy)
		{
			target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.monster_layer, base.transform, 9f);
			if (target == null)
			{
				target = MyAI.getRandomTransformDiscoveredWithOtherTeam(ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 9f, team_type);
			}
		}
		else
		{
			target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 9f);
		}
		if (target != null)
		{
			// With cast_interval 2, the next cast comes after 0.8–3 s. When no target is found, it
			// comes after 0.8–2 s.
			cast_timer = Random.Range(0.4f, 1.5f) * cast_interval;
			OnEventCastEvilAtk(target.position);
			return;
		}
		cast_timer = Random.Range(0.4f, 1f) * cast_interval;
		Vector2 v = base.transform.position;
		v.x += Random.Range(-3f, 3f);
		v.y += Random.Range(-1.5f, 1.5f);
		OnEventCastEvilAtk(v);
	}

	private void OnEventCastEvilAtk(Vector3 atk_pos)
	{
		// The strike effect is looked up by the prefab's name and placed 0.05 below the chosen
		// point.
		GameObject effectByName = ddSystem.effectsMgr.getEffectByName(evil_atk_prefab.name);
		atk_pos.y -= 0.05f;
		effectByName.transform.position = atk_pos;
		DamageInfo strike_info = effectByName.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		// The tag is copied from this object's own damageInfo, so the strike hits the same side.
		strike_info.tag = damageInfo.tag;
		strike_info.damage = atk_damage;
		strike_info.attacker_team_type = team_type;
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		saveDict.SetAttribute("duration", duration);
		saveDict.SetAttribute("cast_interval", cast_interval);
		saveDict.SetAttribute("isPassive", isPassive);
		saveDict.SetAttribute("isOver", isOver);
		saveDict.SetAttribute("duration_timer", duration_timer);
		saveDict.SetAttribute("cast_timer", cast_timer);
		saveDict.SetAttribute("atk_damage", atk_damage);
	}

	/// <summary>
	/// The keys must match those written in SetSaveState.
	/// </summary>
	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("duration", out duration);
		saveDict.TryGetAttribute("cast_interval", out cast_interval);
		saveDict.TryGetAttribute("isPassive", out isPassive);
		saveDict.TryGetAttribute("isOver", out isOver);
		saveDict.TryGetAttribute("duration_timer", out duration_timer);
		saveDict.TryGetAttribute("cast_timer", out cast_timer);
		saveDict.TryGetAttribute("atk_damage", out atk_damage);
	}
}
