/*
 * Shock debuff that stops the creature while speeding up its animations, and replays a hit
 * animation on each tick. It ends early once the creature has fallen down. PreInit must run first
 * because it sets creature, the animator and the particle size, and Update does nothing while
 * creature is null.
 */
using UnityEngine;

namespace Solvenex
{
	public class DebuffElectrical : Debuff
	{
		private Animator creature_animator;
		public ParticleSystem particle_sys;
		private float beElectric_animSpeedUp = 1.5f;
		private bool isTriggerEle = false;

		private void Awake()
		{
			debuff_type = DebuffType.Electrical;
		}

		protected override void Start()
		{
			base.Start();
		}

		public override void setCanReuse()
		{
			base.setCanReuse();
			isTriggerEle = false;
		}

		protected override bool init()
		{
			if (!base.init())
			{
				return false;
			}
			if (!isOver && !needInit)
			{
				if (creature != null)
				{
					isTriggerEle = true;
					if (creature is Hero hero)
					{
						// 速度不变，直接IgnoreInput
						hero.IgnoreInput(true);
					}
					else
					{
						// Non-heroes get a speed factor of 0, and debuffOver sets it back to
						// exactly 1.
						creature.moveSpeed_factor = 0;
					}
					// 不影响Gscale
					creature.multiplyAnimSpeedFactor(beElectric_animSpeedUp);
				}
			}
			return true;
		}

		public override void PreInit()
		{
			base.PreInit();
			creature = transform.parent.parent.GetComponent<Creature>();
			creature_animator = creature.GetComponent<Animator>();
			Vector3 body_size = creature.BodySize;
			// A body of 2 by 1.5 gives 1 + (3 - 1) / 2.5 = 1.8, which is capped to 1.5. The rate
			// is then 10 + (int)0.5 * 8 = 10, because the cast truncates 0.5 to 0.
			float particle_size = 1 + (body_size.x * body_size.y - 1) / 2.5f;
			if (particle_size > 1.5f)
			{
				particle_size = 1.5f;
			}
			int rate = 10 + (int)(particle_size - 1) * 8;
			particle_sys.startSize = particle_size;
			ParticleSystem.EmissionModule emission = particle_sys.emission;
			emission.rate = new ParticleSystem.MinMaxCurve(rate);
			Vector3 position = particle_sys.transform.localPosition;
			position.y = body_size.y / 2;
			particle_sys.transform.localPosition = position;
		}

		public override void debuffOver()
		{
			// isTriggerEle limits the undo to once per successful init, pairing the 1.5 animation
			// speed-up with its reciprocal.
			if (isTriggerEle && creature != null)
			{
				isTriggerEle = false;
				if (creature is Hero hero)
				{
					hero.IgnoreInput(false);
				}
				else
				{
					creature.moveSpeed_factor = 1;
				}
				creature.multiplyAnimSpeedFactor(1f / beElectric_animSpeedUp);
			}
			base.debuffOver();
		}

		protected override void Update()
		{
			if (creature == null)
			{
				return;
			}
			if (creature.IsFellDown)
			{
				if (!isOver)
				{
					debuffOver();
				}
			}
			base.Update();
		}

		public override void takeEffect()
		{
			base.takeEffect();
			if (creature == null)
			{
				return;
			}
			if (creature.IsAlive && !creature.IsFellDown)
			{
				creature_animator.CrossFade("beAttackedA", 0.1f);
			}
		}
	}
}
