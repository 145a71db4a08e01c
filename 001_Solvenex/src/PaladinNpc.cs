/*
 * Plays a knock-down flight for an NPC and then lets it die. FellDown picks a flight shape, speed
 * and duration from distance, height and PvP mode, then sets m_isFellDown so Update calls Flying
 * each frame. Flying lifts the body along a sine arc and adds decaying velocity to the move
 * offsets. At the end, FellDownTransion starts a bounce and slide run by FlyEndInertia, whose
 * final 0.1 s step clears the flags and schedules the death animation.
 */
using OPS.Obfuscator.Attribute;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class PaladinNpc : Npc
	{
		private enum FlyType
		{
			Vertical,
			Horizontal,
			None
		}

		protected float bodyHeight;

		private FlyType flyType;

		protected Vector3 flyDir;

		protected float flyTime;

		protected float m_flyDis;

		protected float flyTimer;

		protected float flySpeed;

		protected float flyHeight;

		protected float startFellDownDeltaY;

		protected float temp_flySpeed;

		protected bool m_isFellDown;

		protected float flyTimeBase = 0.45f;

		protected float flyTimeMax = 0.55f;

		protected float flySpeedBase = 13f;

		protected float flyHeightBase = 0.8f;

		protected float flyHeightMax = 1f;

		protected float fly_a = 7f;

		protected float floatHeight = 0.25f;

		protected float floatTime = 0.3f;

		[HideInInspector]
		public bool touchWall;

		protected bool isFlyEndInertia;

		protected const float FloatDefautTime = 0.3f;

		protected float floatTimer;

		protected bool isLastFlyEndInertia;

		protected const float LastFlyEndInertia_time = 0.1f;

		protected float LastFlyEndInertia_timer;

		[DoNotRename]
		public void UseItem()
		{
		}

		[DoNotRename]
		public void hadUsedSkill()
		{
		}

		/// <summary>
		/// Knocks the NPC down by forwarding direction, distance, hard value and height to
		/// FellDown.
		/// </summary>
		public void HardValueHandle(int hardValue, float backDis, Vector3 fellDownDir, float fellDownDis, int fellDownDamage = 10, float fellDownHeight = 0.8f)
		{
			FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
		}

		protected void DieOnGround()
		{
			StartCoroutine(DieDelay());
		}

		private void Update()
		{
			if (m_isFellDown)
			{
				Flying(Time.deltaTime);
			}
		}

		protected virtual void FellDown(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
		{
			flyDir = fellDownDir;
			m_flyDis = fellDownDis;
			// Both start values take the current body height, so terms like flyHeight +
			// startFellDownDeltaY - bodyHeight reduce to flyHeight.
			startFellDownDeltaY = entity.NoumenonTransform.localPosition.y;
			bodyHeight = entity.NoumenonTransform.localPosition.y;
			flyHeight = fellDownHeight;

			fellDownDis /= 1f;

			// For long PvP hits, distance 10 gives speed 13 * 3.25 = 42.25 and, at height 0.8,
			// time 0.45 * 1.2 = 0.54 with no cap, plus a doubled x direction.
			if (fellDownDis >= 10f && ddSystem.pvpMgr.getIsPVPMode)
			{
				flySpeed = flySpeedBase * ((fellDownDis - 1f) / 4f + 1f);
				flyTime = flyTimeBase * ((flyHeight + startFellDownDeltaY - bodyHeight - flyHeightBase) / 5f + 1f) * 1.2f;
				flyDir.x *= 2;
				flyType = FlyType.Horizontal;
			}
			else if (fellDownDis > 1f)
			{
				// For example, distance 3 gives speed 13 * 1.5 = 19.5; height 0.8 makes the time
				// factor 1, so 0.45 s, capped at 0.55.
				flySpeed = flySpeedBase * ((fellDownDis - 1f) / 4f + 1f);
				flyTime = flyTimeBase * ((flyHeight + startFellDownDeltaY - bodyHeight - flyHeightBase) / 5f + 1f);
				if (flyTime > flyTimeMax)
				{
					flyTime = flyTimeMax;
				}
				flyType = FlyType.Horizontal;
			}
			else if (fellDownHeight > 1f)
			{
				// Short but high hits fly at reduced speed: distance 1 gives 5.2 and distance 0
				// gives 1.95.
				flySpeed = flySpeedBase * (0.4f - (1f - fellDownDis) / 4f);
				flyTime = flyTimeBase * ((flyHeight + startFellDownDeltaY - bodyHeight - flyHeightBase) / 5f + 1f);
				if (flyTime > flyTimeMax)
				{
					flyTime = flyTimeMax;
				}
				flyType = FlyType.Vertical;
			}
			else
			{
				flyType = FlyType.None;
				flySpeed = flySpeedBase;
				// Time scales with distance, so distance 0 ends the flight on the first Flying
				// frame.
				flyTime = flyTimeBase * fellDownDis;
			}
			temp_flySpeed = flySpeed;
			// The entity's position sync timings are stretched to match the flight length.
			entity.ResetSyncPosTimer = 0.2f;
			entity.SyncPosLerpFactor_Increasing_Duration = flyTime * 0.8f;
			entity.ExtrapolatedPosition_Duration = flyTime * 0.4f;
			Animator animator = GetComponent<Animator>();
			m_isFellDown = true;
			flyTimer = 0f;
			touchWall = false;
			// isDead is reset to 0 before the cross-fade, and DieDelay later sets it to 2.
			animator.SetInteger("isDead", 0);
			GetComponent<Animator>().CrossFade("fellDown", 0.1f);
		}

		protected virtual void Flying(float deltaTime)
		{
			if (!isFlyEndInertia)
			{
				flyTimer += deltaTime;
				Vector3 localPosition = entity.NoumenonTransform.localPosition;
				if (flyTimer >= flyTime)
				{
					// At flight end the body snaps back to bodyHeight and the slide phase begins.
					ShowFog(10, base.transform.localPosition);
					FellDownTransion();

					localPosition.y = bodyHeight;
					entity.NoumenonTransform.localPosition = localPosition;
					return;
				}
				// In PvP with destroyItemAtFlying, the flight ignores blocked sides.
				if (IsCanFly() || ddSystem.pvpMgr.getIsPVPMode && ddSystem.pvpMgr.pvpMode.destroyItemAtFlying)
				{
					float height;
					// The sine runs over 0 to pi and peaks at flyHeight above the start at half
					// time; as FellDown sets the values, both formulas give the same height.
					if (flyTimer <= flyTime * 0.5f)
					{
						height = Mathf.Sin(flyTimer / flyTime * (float)Math.PI) * flyHeight + startFellDownDeltaY;
					}
					else
					{
						height = Mathf.Sin(flyTimer / flyTime * (float)Math.PI) * (flyHeight + startFellDownDeltaY - bodyHeight) + bodyHeight;
					}
					localPosition.y = height;
					entity.NoumenonTransform.localPosition = localPosition;
					// Speed drops by 7 per second but never below 65% of its start; for example,
					// 19.5 floors at 12.675.
					temp_flySpeed -= fly_a * deltaTime;
					if (temp_flySpeed < flySpeed * 0.65f)
					{
						temp_flySpeed = flySpeed * 0.65f;
					}
					Vector3 velocity = flyDir * temp_flySpeed;
					if (flyType != FlyType.Vertical)
					{
						// Outside vertical flights, horizontal velocity is replaced by 7 *
						// flyDir.x once its size reaches 7.
						velocity.x = (Mathf.Abs(velocity.x) < 7f) ? velocity.x : (7f * flyDir.x);
					}
					// Added to the offsets, so it stacks with anything else written this frame.
					entity.moveHandler.offset_x += velocity.x;
					entity.moveHandler.offset_y += velocity.y;
				}
				else if (!touchWall)
				{
					touchWall = true;
					// The first blocked frame moves the timer up to 60% of flyTime, shortening the
					// rest of the flight; later blocked frames change nothing.
					if (flyTimer <= flyTime * 0.6f)
					{
						flyTimer = flyTime * 0.6f;
					}
				}
			}
			else
			{
				FlyEndInertia();
			}
		}

		/// <summary>
		/// Fails when any nonzero direction component points at a side the move handler reports as
		/// blocked.
		/// </summary>
		private bool IsCanFly()
		{
			if (!entity.moveHandler.canLeft && flyDir.x < 0f)
			{
				return false;
			}
			if (!entity.moveHandler.canRight && flyDir.x > 0f)
			{
				return false;
			}
			if (!entity.moveHandler.canUp && flyDir.y > 0f)
			{
				return false;
			}
			if (!entity.moveHandler.canDown && flyDir.y < 0f)
			{
				return false;
			}
			return true;
		}

		protected void FellDownTransion()
		{
			Debug.LogWarning("FellDownTransion");
			isFlyEndInertia = true;
			floatTimer = 0f;
			isLastFlyEndInertia = false;
			// The slide is 70% of the flight distance, kept within 0.9 to 2, and floatTime is 0.3
			// s per 0.9 units; distance 2 gives 1.4 and about 0.467 s, so floatTime always falls
			// between 0.3 and 0.667.
			float slideDistance = Mathf.Clamp(m_flyDis * 0.7f, 0.9f, 2f);
			// The slide speed starts at 80% of the remaining flight speed, kept within 1 to 4.2.
			temp_flySpeed = Mathf.Clamp(temp_flySpeed * 0.8f, 1f, 4.2f);
			floatTime = slideDistance / 0.9f * 0.3f;
			entity.ResetSyncPosTimer = floatTime;
			entity.SyncPosLerpFactor_Increasing_Duration = floatTime;
		}

		public void StopFlyEndInertia()
		{
			isFlyEndInertia = false;
		}

		protected virtual void LieOnGround()
		{
		}

		protected void FlyEndInertia()
		{
			if (!isLastFlyEndInertia)
			{
				floatTimer += Time.deltaTime;
				Vector3 localPosition = entity.NoumenonTransform.localPosition;
				// After floatTime the body lands, dust shows and a fixed 0.1 s tail begins.
				if (floatTimer >= floatTime)
				{
					localPosition.y = bodyHeight;
					entity.NoumenonTransform.localPosition = localPosition;
					ShowFog(10, base.transform.localPosition);
					isLastFlyEndInertia = true;
					LastFlyEndInertia_timer = 0f;
					return;
				}
				// This gives a small bounce, floatHeight above the ground, over floatTime.
				localPosition.y = Mathf.Sin(floatTimer / floatTime * (float)Math.PI) * floatHeight + bodyHeight;
				entity.NoumenonTransform.localPosition = localPosition;
				if (IsCanFly())
				{
					temp_flySpeed -= fly_a * Time.deltaTime;
					// The 0.5 floor keeps the slide moving until the bounce ends.
					if (temp_flySpeed <= 0.5f)
					{
						temp_flySpeed = 0.5f;
					}
					Vector3 velocity = temp_flySpeed * flyDir;
					entity.moveHandler.offset_x += velocity.x;
					entity.moveHandler.offset_y += velocity.y;
					return;
				}
			}
			else
			{
				LastFlyEndInertia_timer += Time.deltaTime;
				if (LastFlyEndInertia_timer >= 0.1f)
				{
					// All flight flags reset so that a later FellDown starts clean, and then death
					// is scheduled.
					m_isFellDown = false;
					isFlyEndInertia = false;
					isLastFlyEndInertia = false;
					LastFlyEndInertia_timer = 0f;
					DieOnGround();
					return;
				}
				if (IsCanFly())
				{
					// The tail keeps the last slide speed without further decay.
					Vector3 velocity = temp_flySpeed * flyDir;
					entity.moveHandler.offset_x += velocity.x;
					entity.moveHandler.offset_y += velocity.y;
				}
			}
		}

		private IEnumerator DieDelay()
		{
			// Waits the last floatTime, so the death state follows the slide's end by that length.
			yield return new WaitForSeconds(floatTime);
            GetComponent<Animator>().SetInteger("isDead", 2);//死亡
		}

        protected void ShowFog(int count, Vector3 pos)
        {
            for (int i = 0; i < count; i++)
            {
                // Each effect is fetched at this object's position, then moved to pos plus a
                // random offset: x within plus or minus 0.8, y within -0.3 to 0.2.
                GameObject effectByName = ddSystem.effectsMgr.getEffectByName("JumpOnGroundEffect", base.transform.localPosition, 5);
                float offsetX = UnityEngine.Random.Range(-0.8f, 0.8f);
                float offsetY = UnityEngine.Random.Range(-0.3f, 0.2f);
                Vector3 localPosition = pos;
                localPosition.x += offsetX;
                localPosition.y += offsetY;
                effectByName.transform.localPosition = localPosition;
            }
        }
	}
}
