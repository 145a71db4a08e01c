/*
 * Drops a burst of meteors ahead of the caster. InitExtraObj sets the damage, seeds the random
 * generator and precomputes meteor_num landing points with setupMeteorPosList. Update then drops
 * one point per cast tick, rolling each time for a huge meteor, and ends the controller once the
 * list is empty. OnEventCastMeteor takes a meteor from the effects manager, starts it five units
 * behind the point and gives it this controller's tag, team and damage. Each tick reseeds the
 * random generator from m_seed and then moves it forward.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class Skill_MeteorCtrl : ExtraObjInNet
	{
		public GameObject meteor_prefab;

		public GameObject meteor_huge_prefab;

		public int meteor_num;

		public float atk_damage_factor;

		public float cast_interval;

		public int meteor_huge_percent;

		private float meteor_min_interval = 0.8f;

		private List<Vector3> meteor_pos_list;

		private float cast_timer;

		private bool isOver;

		private int atk_damage;

		protected override void Start()
		{
			base.Start();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			cast_timer = 0.05f;
			Creature component = owner_net.GetComponent<Creature>();
			if (null == component)
			{
				// Without a Creature owner, the damage is a flat 40. Otherwise it is the factor
				// times attack, truncated: 1.5 * 40 gives 60.
				atk_damage = 40;
			}
			else
			{
				atk_damage = (int)(atk_damage_factor * (float)component.propertiesInspector.attack);
			}
			UnityEngine.Random.InitState(m_seed);
			meteor_pos_list = new List<Vector3>();
			setupMeteorPosList();
		}

		protected override void Update()
		{
			base.Update();
			if (!IsInitOver || isOver)
			{
				return;
			}
			cast_timer -= Time.deltaTime;
			if (cast_timer < 0f)
			{
				UnityEngine.Random.InitState(m_seed);
				m_seed++;
				// The next meteor comes 50% to 100% of cast_interval later. For example, an
				// interval of 1 gives 0.5 to 1 second.
				cast_timer = UnityEngine.Random.Range(0.5f, 1f) * cast_interval;
				if (meteor_pos_list == null || meteor_pos_list.Count == 0)
				{
					isOver = true;
					destroy_timer = 1f;
					return;
				}
				Vector3 meteorPos = meteor_pos_list[0];
				// Each tick uses the front position; when the list is empty the controller ends.
				meteor_pos_list.RemoveAt(0);
				// With a meteor_huge_percent of 30, the 30 values from 0 to 29 of the 100 possible
				// give a huge meteor.
				if (Random.Range(0, 100) < meteor_huge_percent)
				{
					OnEventCastMeteor(meteorPos, isHuge: true);
				}
				else
				{
					OnEventCastMeteor(meteorPos, isHuge: false);
				}
				// Ending right after the last drop means the next tick never sees an empty list.
				if (meteor_pos_list.Count == 0)
				{
					isOver = true;
					destroy_timer = 1f;
				}
			}
		}

		private void setupMeteorPosList()
		{
			int target_dir = getDir();
			int y_sign = 1;
			// A coin flip picks whether the first meteor lands above or below. The sign then
			// alternates with every meteor.
			if (Random.Range(0, 2) == 0)
			{
				y_sign = -1;
			}
			BoxCollider2D[] componentsInChildren = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<BoxCollider2D>();
			List<BoxCollider2D> list = new List<BoxCollider2D>();
			foreach (BoxCollider2D boxCollider2D in componentsInChildren)
			{
				if (boxCollider2D != null && (boxCollider2D.gameObject.CompareTag("move_collider") || boxCollider2D.gameObject.CompareTag("wall")))
				{
					list.Add(boxCollider2D);
				}
			}
			for (int j = 0; j < meteor_num; j++)
			{
				Vector3 pos = base.transform.position;
				// Each meteor gets up to ten tries at a point 1 to 9 units ahead and 0.2 to 1.5
				// units off vertically. A point is accepted only if it is at least
				// meteor_min_interval from every earlier point. If all ten tries fail, the meteor
				// uses the controller's own position.
				for (int i = 0; i < 10; i++)
				{
					Vector3 cast_pos = pos;
					cast_pos.x += Random.Range(1f, 9f) * (float)target_dir;
					cast_pos.y += Random.Range(0.2f, 1.5f) * (float)y_sign;
					bool is_far_enough = true;
					for (int k = 0; k < meteor_pos_list.Count; k++)
					{
						if (MyMath.Distance(cast_pos, meteor_pos_list[k]) < meteor_min_interval)
						{
							is_far_enough = false;
							break;
						}
					}
					if (is_far_enough)
					{
						pos = cast_pos;
						break;
					}
				}
				y_sign *= -1;
				meteor_pos_list.Add(pos);
			}
		}

		private void OnEventCastMeteor(Vector3 pos, bool isHuge)
		{
			int dir = getDir();
			// The meteor spawns five units behind its landing x, opposite the facing. Facing
			// right, a landing point at x = 6 spawns at x = 1.
			pos.x -= 5 * dir;
			GameObject meteor = null;
			meteor = ((!isHuge) ? ddSystem.effectsMgr.getEffectByName(meteor_prefab.name) : ddSystem.effectsMgr.getEffectByName(meteor_huge_prefab.name));
			meteor.GetComponent<Entity>().changeDir(dir);
			meteor.transform.position = pos;
			DamageInfo component = meteor.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			component.tag = damageInfo.tag;
			component.damage = atk_damage;
			component.attacker_team_type = team_type;
		}

		/// <summary>
		/// The precomputed landing points are not among these keys. RestoreState reads back exactly
		/// this set.
		/// </summary>
		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("meteor_num", meteor_num);
			saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
			saveDict.SetAttribute("cast_interval", cast_interval);
			saveDict.SetAttribute("meteor_huge_percent", meteor_huge_percent);
			saveDict.SetAttribute("cast_timer", cast_timer);
			saveDict.SetAttribute("meteor_min_interval", meteor_min_interval);
			saveDict.SetAttribute("isOver", isOver);
			saveDict.SetAttribute("atk_damage", atk_damage);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("meteor_num", out meteor_num);
			saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
			saveDict.TryGetAttribute("cast_interval", out cast_interval);
			saveDict.TryGetAttribute("meteor_huge_percent", out meteor_huge_percent);
			saveDict.TryGetAttribute("cast_timer", out cast_timer);
			saveDict.TryGetAttribute("meteor_min_interval", out meteor_min_interval);
			saveDict.TryGetAttribute("isOver", out isOver);
			saveDict.TryGetAttribute("atk_damage", out atk_damage);
		}
	}
}
