/*
 * A gate that fires magic bullets for gate_duration seconds. The first bullet comes after 1.6 s,
 * then one every cast_interval seconds. Meanwhile it drifts along its facing direction, and the
 * speed falls by one unit per second until it is no longer positive. Each bullet's direction comes
 * from bullet_seed, which is copied from m_seed at init and raised after every bullet, so the same
 * seed gives the same spray. When time runs out, Over sets destroy_timer to 2. Objects whose name
 * contains "lilithStander_skill_door" fire nothing.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex;

public class Skill_Evil_Buillet_Gate : ExtraObjInNet
{
	public GameObject bullet_prefab;

	public float gate_duration;

	public float move_speed;

	private float gate_duration_timer;

	private bool isOver;

	/// <summary>
	/// Advances once per bullet, so each bullet gets its own direction.
	/// </summary>
	private int bullet_seed;

	public float cast_interval;

	private float cast_timer = 1.6f;

	protected override void InitExtraObj()
	{
		base.InitExtraObj();
		bullet_seed = m_seed;
	}

	protected override void Update()
	{
		base.Update();
		if (isOver)
		{
			return;
		}
		gate_duration_timer += Time.deltaTime;
		if (gate_duration_timer > gate_duration)
		{
			isOver = true;
			Over();
			return;
		}
		cast_timer -= Time.deltaTime;
		if (cast_timer < 0f)
		{
			cast_timer = cast_interval;
			CastBullet();
		}
		if (move_speed > 0f)
		{
			// For example, a speed of 1.5 drifts for about 1.5 s and covers about 1.1 units.
			move_speed -= Time.deltaTime;
			Vector3 position = base.transform.position;
			position.x += move_speed * (float)getDir() * Time.deltaTime;
			base.transform.position = position;
		}
	}

	private void CastBullet()
	{
		if (!base.gameObject.name.Contains("lilithStander_skill_door"))
		{
			GameObject bullet = Object.Instantiate(bullet_prefab);
			Anim_MagicBullet component = bullet.GetComponent<Anim_MagicBullet>();
			// The speed is halved before the velocity is built, so the vector uses the halved
			// value.
			component.speed *= 0.5f;
			component.y_a = 0f;
			component.follow_max_angle = 0f;
			component.seed = bullet_seed;
			bullet.transform.position = base.transform.position;
			Vector3 zero = Vector3.zero;
			Random.InitState(bullet_seed);
			// A whole-degree angle from 0 to 359. For example, 180 gives velocity (-speed, 0).
			int angle = Random.Range(0, 360);
			zero.x = Mathf.Cos(Mathf.PI / 180f * (float)angle) * component.speed;
			zero.y = Mathf.Sin(Mathf.PI / 180f * (float)angle) * component.speed;
			component.SetSpeedVec(zero);
			// The bullet faces the sign of its x velocity. An x of exactly 0 faces -1.
			if (zero.x > 0f)
			{
				bullet.GetComponent<Entity>().changeDir(1);
			}
			else
			{
				bullet.GetComponent<Entity>().changeDir(-1);
			}
			DamageInfo bulletDamageInfo = bullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			// Damage and tag come from the gate's damageInfo. hard_value is always 7.
			bulletDamageInfo.damage = damageInfo.damage;
			bulletDamageInfo.tag = damageInfo.tag;
			bulletDamageInfo.hard_value = 7;
			bulletDamageInfo.attacker_team_type = team_type;
			bullet.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			bullet_seed++;
		}
	}

	private void Over()
	{
		destroy_timer = 2f;
	}

	public override void SetSaveState(TorritroStateObject saveDict)
	{
		base.SetSaveState(saveDict);
		// bullet_prefab is not written to the save, only logged.
		Debug.Log($"{bullet_prefab} to be handled manually");
		saveDict.SetAttribute("gate_duration", gate_duration);
		saveDict.SetAttribute("move_speed", move_speed);
		saveDict.SetAttribute("cast_interval", cast_interval);
		saveDict.SetAttribute("cast_timer", cast_timer);
		saveDict.SetAttribute("gate_duration_timer", gate_duration_timer);
		saveDict.SetAttribute("isOver", isOver);
		saveDict.SetAttribute("bullet_seed", bullet_seed);
	}

	public override void RestoreState(TorritroStateObjectRestore saveDict)
	{
		base.RestoreState(saveDict);
		saveDict.TryGetAttribute("gate_duration", out gate_duration);
		saveDict.TryGetAttribute("move_speed", out move_speed);
		saveDict.TryGetAttribute("cast_interval", out cast_interval);
		saveDict.TryGetAttribute("cast_timer", out cast_timer);
		saveDict.TryGetAttribute("gate_duration_timer", out gate_duration_timer);
		saveDict.TryGetAttribute("isOver", out isOver);
		saveDict.TryGetAttribute("bullet_seed", out bullet_seed);
	}
}
