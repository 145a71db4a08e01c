/*
 * Runs a timed crystal that, after a 0.8 second start delay, keeps firing bullets at random nearby
 * targets until its duration runs out and then fades out with the "disappear" animation.
 * InitExtraObj fixes the bullet damage once. Update counts down both the lifetime and the gap
 * between casts. OnEventCastBullet spawns each bullet, aims it and gives it this crystal's damage
 * tag and team. Before each target pick, the random generator is reseeded from m_seed, which then
 * moves up by one, so a given seed always gives the same picks.
 */
using UnityEngine;

namespace Solvenex
{
	public class MagicCrystal : ExtraObjInNet
	{
		public float duration;

		public GameObject bullet_prefab;

		public float born_bullet_height;

		public float cast_interval;

		public int damage;

		private float duration_timer;

		private float cast_timer;

		private bool isOver;

		private int bullet_damage;

		protected override void Start()
		{
			base.Start();
		}

		protected override void InitExtraObj()
		{
			base.InitExtraObj();
			cast_timer = 0.8f;
			bullet_damage = damage;
			if (owner_net != null)
			{
				HeroBase ownerHero = owner_net.GetComponent<HeroBase>();
				if (ownerHero != null)
				{
					// Bullet damage is the base damage plus the hero's attack, scaled by the
					// hero's factor and truncated. For example, (20 + 30) * 1.5 gives 75, and a
					// result of 74.9 would give 74. Without a hero owner, the plain damage value
					// is used.
					bullet_damage = (int)(((float)damage + (float)ownerHero.Attribute.Attack) * ownerHero.actPropsDamageFactor);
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
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			// While the disappear state is playing, the timers and casting stay frozen.
			if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.disappear"))
			{
				return;
			}
			if (duration_timer < duration)
			{
				duration_timer += Time.deltaTime;
			}
			else
			{
				// The rest of this frame still runs, so one last cast can happen on the frame the
				// duration expires.
				isOver = true;
				animator.CrossFade("disappear", 0.1f);
			}
			if (cast_timer > 0f)
			{
				cast_timer -= Time.deltaTime;
				return;
			}
			// Reseeding per cast and moving the seed forward makes each cast's random choices
			// distinct but repeatable.
			UnityEngine.Random.InitState(m_seed);
			m_seed++;
			Transform target = null;
			if (ownerType == Creature.CreatureType.Player)
			{
				// A player-owned crystal looks for monsters within 8.5 first. Only if it finds
				// none does it look for heroes of another team within 9.
				target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.monster_layer, base.transform, 8.5f);
				if (target == null)
				{
					target = MyAI.getRandomTransformDiscoveredWithOtherTeam(ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 9f, team_type);
				}
			}
			else
			{
				target = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, base.transform, 9f);
			}
			// With no target, cast_timer stays at or below zero, so the search runs again next
			// frame.
			if (target != null)
			{
				// For example, a cast_interval of 2 puts the next cast between 1.6 and 2.4 seconds
				// away.
				cast_timer = UnityEngine.Random.Range(0.8f, 1.2f) * cast_interval;
				OnEventCastBullet(target.position, bullet_damage);
			}
		}

		private void OnEventCastBullet(Vector3 atk_pos, int b_damage)
		{
			GameObject bulletObj = Object.Instantiate(bullet_prefab);
			bulletObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
			bulletObj.transform.position = base.transform.position;
			Anim_MagicCrystal_Bullet bulletAnim = bulletObj.GetComponent<Anim_MagicCrystal_Bullet>();
			bulletAnim.SendMessage("MsgSetupAttackPos", atk_pos);
			bulletAnim.born_height = born_bullet_height;
			// The bullet faces right only when the target is strictly to the right. Equal x faces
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
			bulletDamageInfo.damage = b_damage;
			bulletDamageInfo.attacker_team_type = team_type;
			Debug.LogWarning(team_type);
		}

		/// <summary>
		/// RestoreState reads back these same keys, so a key added here must be read there too.
		/// </summary>
		public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
		{
			base.SetSaveState(saveDict);
			saveDict.SetAttribute("duration", duration);
			saveDict.SetAttribute("born_bullet_height", born_bullet_height);
			saveDict.SetAttribute("cast_interval", cast_interval);
			saveDict.SetAttribute("damage", damage);
			saveDict.SetAttribute("duration_timer", duration_timer);
			saveDict.SetAttribute("cast_timer", cast_timer);
			saveDict.SetAttribute("isOver", isOver);
			saveDict.SetAttribute("bullet_damage", bullet_damage);
		}

		public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
		{
			base.RestoreState(saveDict);
			saveDict.TryGetAttribute("duration", out duration);
			saveDict.TryGetAttribute("born_bullet_height", out born_bullet_height);
			saveDict.TryGetAttribute("cast_interval", out cast_interval);
			saveDict.TryGetAttribute("damage", out damage);
			saveDict.TryGetAttribute("duration_timer", out duration_timer);
			saveDict.TryGetAttribute("cast_timer", out cast_timer);
			saveDict.TryGetAttribute("isOver", out isOver);
			saveDict.TryGetAttribute("bullet_damage", out bullet_damage);
		}
	}
}
