/*
 * Runs a timed orb that, after a 0.8 second start delay, repeatedly fires an exploding bullet at a
 * random target until its duration ends and it crossfades to "disappear". It works like the
 * crystal: Update drives a lifetime timer and a cast timer, and OnEventCastBullet spawns, aims and
 * tags each bullet. Its damage comes from a fixed formula, and its target search has no second
 * pass. Each cast reseeds the random generator from m_seed and then moves it forward, which keeps
 * the picks repeatable.
 */
using UnityEngine;

namespace Solvenex
{
	public class MagicCrystal_DemonOrb : ExtraObjInNet
	{
		public float duration;

		public float cast_interval;

		public GameObject cast_bullet_prefab;

		public float bullet_born_height;

		private float duration_timer;

		private float cast_timer;

		private bool isOver;

		private int explode_damage;

		protected override void Start()
		{
			base.Start();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			cast_timer = 0.8f;
			// The damage is 35 when no hero owns the orb. With a hero owner it is 25 plus the
			// hero's attack, so an attack of 30 gives 55.
			explode_damage = 35;
			if (owner_net != null)
			{
				HeroBase ownerHero = owner_net.GetComponent<HeroBase>();
				if (ownerHero != null)
				{
					explode_damage = 25 + ownerHero.Attribute.Attack;
				}
			}
		}

		protected override void Update()
		{
			base.Update();
			if (!IsInitOver || isOver)
			{
				return;
			}
			if (duration_timer < duration)
			{
				duration_timer += Time.deltaTime;
			}
			else
			{
				// Casting can still run for the rest of this frame. After that, the early return
				// in Update stops everything.
				isOver = true;
				animator.CrossFade("disappear", 0.1f);
			}
			if (cast_timer > 0f)
			{
				cast_timer -= Time.deltaTime;
				return;
			}
			UnityEngine.Random.InitState(m_seed);
			m_seed++;
			Transform target = null;
			// A player-owned orb targets monsters within 8.5. Any other owner targets heroes
			// within 9. No other team's heroes are tried.
			target = ((ownerType != Creature.CreatureType.Player) ? MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 9f) : MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.monster_layer, base.transform, 8.5f));
			if (target != null)
			{
				// The next cast comes 80% to 120% of cast_interval later. If no target is found,
				// the timer stays expired and the search repeats every frame.
				cast_timer = UnityEngine.Random.Range(0.8f, 1.2f) * cast_interval;
				OnEventCastBullet(target.position);
			}
		}

		private void OnEventCastBullet(Vector3 atk_pos)
		{
			GameObject bulletObj = Object.Instantiate(cast_bullet_prefab);
			bulletObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			bulletObj.transform.position = base.transform.position;
			Anim_DemonOrb_Bullet bulletAnim = bulletObj.GetComponent<Anim_DemonOrb_Bullet>();
			bulletAnim.SendMessage("MsgSetupAttackPos", atk_pos);
			bulletAnim.born_height = bullet_born_height;
			// The bullet faces right only if the target x is strictly greater. Otherwise it faces
			// left.
			if (atk_pos.x > base.transform.position.x)
			{
				bulletObj.GetComponent<Entity>().changeDir(1);
			}
			else
			{
				bulletObj.GetComponent<Entity>().changeDir(-1);
			}
			DamageInfo bulletDamageInfo = bulletObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
			bulletDamageInfo.tag = damageInfo.tag;
			bulletDamageInfo.damage = explode_damage;
			bulletDamageInfo.attacker_team_type = team_type;
		}

		/// <summary>
		/// These keys match RestoreState one for one.
		/// </summary>
		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("duration", duration);
			saveDict.SetAttribute("cast_interval", cast_interval);
			saveDict.SetAttribute("bullet_born_height", bullet_born_height);
			saveDict.SetAttribute("duration_timer", duration_timer);
			saveDict.SetAttribute("cast_timer", cast_timer);
			saveDict.SetAttribute("isOver", isOver);
			saveDict.SetAttribute("explode_damage", explode_damage);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("duration", out duration);
			saveDict.TryGetAttribute("cast_interval", out cast_interval);
			saveDict.TryGetAttribute("bullet_born_height", out bullet_born_height);
			saveDict.TryGetAttribute("duration_timer", out duration_timer);
			saveDict.TryGetAttribute("cast_timer", out cast_timer);
			saveDict.TryGetAttribute("isOver", out isOver);
			saveDict.TryGetAttribute("explode_damage", out explode_damage);
		}
	}
}
