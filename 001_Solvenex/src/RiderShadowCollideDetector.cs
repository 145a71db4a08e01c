/*
 * Works only while its owner is in the run state. Hitting the shadow of a non-creature breakable
 * wrecks it by passing the owner's damage collider to the breakable's detector. Running into a
 * wall knocks the owner back with a hit animation, camera and joystick shake, and stone and dust
 * effects.
 */
using UnityEngine;

namespace Solvenex
{
	public class RiderShadowCollideDetector : MonoBehaviour
	{
		private DDSystem ddSystem;

		private Animator animator;

		private Creature my_creature;

		private DamageInfo damageInfo;

		private void Start()
		{
			// Needs a scene object named "system" and, on the parent, an Animator, a Creature and
			// a "noumenon/damageObject" child.
			ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
			animator = base.transform.parent.GetComponent<Animator>();
			my_creature = base.transform.parent.GetComponent<Creature>();
			damageInfo = base.transform.parent.Find("noumenon/damageObject").GetComponent<DamageInfo>();
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			// Only the current state of layer 0 is compared, so during a transition out of run the
			// old state still counts.
			if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.run"))
			{
				if (other.transform.name.Equals("shadow"))
				{
					BreakableEntity breakable = other.transform.parent.GetComponent<BreakableEntity>();
					if (!(breakable != null) || breakable.m_isCreature)
					{
						return;
					}
					BreakableEntityCollideDetector breakableDetector = breakable.transform.Find("noumenon").GetComponent<BreakableEntityCollideDetector>();
					if (breakableDetector == null)
					{
						Debug.LogWarning("other breakable entity collide detector is null :  " + breakable.transform.name);
						return;
					}
					// Blood is set to 0 before the damage collider is enabled and forwarded to the
					// breakable's detector as if it had entered that trigger.
					breakable.m_blood = 0;
					damageInfo.GetComponent<Collider2D>().enabled = true;
					breakableDetector.BroadcastMessage("OnTriggerEnter2D", damageInfo.GetComponent<Collider2D>());
					ddSystem.camCtrl.Shake();
					ddSystem.joystickCtrl.ShakeJoystick(0.3f);
				}
				else if (other.gameObject.CompareTag("wall"))
				{
					animator.CrossFade("beAttackedA", 0.1f);
					// The knockback is opposite the facing: with getDir() 1 the argument is −0.8.
					my_creature.BroadcastMessage("KnockBack", -0.8f * (float)my_creature.getDir());
					ddSystem.camCtrl.Shake();
					ddSystem.joystickCtrl.ShakeJoystick(0.3f);
					GameObject effectByName = ddSystem.effectsMgr.getEffectByName("beHit");
					if (effectByName != null)
					{
						Vector3 position = my_creature.transform.position;
						// beHit is placed half a unit ahead in the facing direction and 0.05
						// lower.
						position.x += (float)my_creature.getDir() * 0.5f;
						position.y -= 0.05f;
						effectByName.transform.position = position;
					}
					// Six debris and dust effects are spawned. The dust offset adds to debrisPos,
					// so the jitter of each iteration carries into the stone position of that same
					// pass only.
					for (int i = 0; i < 6; i++)
					{
						Vector3 debrisPos = my_creature.transform.position;
						GameObject effectByName2 = ddSystem.effectsMgr.getEffectByName("smallStoneEffect");
						if (effectByName2 != null)
						{
							// Each stone is placed 0.8 ahead of the creature in its facing
							// direction.
							debrisPos.x += (float)my_creature.getDir() * 0.8f;
							effectByName2.transform.position = debrisPos;
							effectByName2.GetComponent<SmallStoneEffect>().SetupStone(2f);
						}
						GameObject effectByName3 = ddSystem.effectsMgr.getEffectByName("runningEffect", base.transform.localPosition, 5);
						if (effectByName3 != null)
						{
							debrisPos.x += Random.Range(-0.5f, 0.5f);
							debrisPos.y += Random.Range(-0.2f, 0.2f);
							effectByName3.transform.position = debrisPos;
						}
					}
				}
			}
		}
	}
}
