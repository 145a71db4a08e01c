/*
 * Pushes out any creature whose child collider named "shadow" overlaps this trigger, by writing an
 * offset into its moveHandler each physics step. The box's diagonals decide whether the push goes
 * up, down or sideways. DisableDelay shrinks the box and later switches the detector off.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Solvenex
{
	public class OthersOut_MoveCollideDetector : MonoBehaviour
	{
		private void Start()
		{
		}

		/// <summary>
		/// Halves the box after delay seconds and disables the component after the same delay
		/// again; the default gives 5 s and 10 s.
		/// </summary>
		public void DisableDelay(float delay = 5f)
		{
			base.StartCoroutine(this.DisableDelay_Process(delay));
		}

		private IEnumerator DisableDelay_Process(float delay)
		{
			yield return new WaitForSeconds(delay);
			BoxCollider2D box = base.GetComponent<BoxCollider2D>();
			if (box != null)
			{
				box.size = box.size * 0.5f;
			}
			yield return new WaitForSeconds(delay);
			this.enabled = false;
			yield break;
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			// Unity still sends trigger messages to disabled behaviours, so this check is what
			// makes DisableDelay take effect.
			if (!this.enabled)
			{
				return;
			}
			if (other.attachedRigidbody != null && other.transform.name.Equals("shadow"))
			{
				Creature creature = other.attachedRigidbody.GetComponent<Creature>();
				if (creature != null)
				{
					Vector3 center = base.GetComponent<Collider2D>().bounds.center;
					Vector3 extents = base.GetComponent<Collider2D>().bounds.extents;
					Vector3 otherCenter = other.bounds.center;
					// The box's diagonal angles in radians; extents (1, 0.5) give about ±0.46.
					Vector2 cornerAngles = new Vector2(Mathf.Atan(extents.y / extents.x), Mathf.Atan(extents.y / -extents.x));
					float angle;
					if (center.x - otherCenter.x == 0f)
					{
						if (otherCenter.y - center.y > 0f)
						{
							angle = 90f;
						}
						else
						{
							angle = -90f;
						}
					}
					else
					{
						angle = Mathf.Atan((otherCenter.y - center.y) / (otherCenter.x - center.x));
					}
					// The push is stronger the further the centres are from the box edges. Extents
					// (1, 0.5) and a centre gap of (0.4, 0.1) give 0.5 + 1.2 + 0.8 = 2.5, times 10
					// × deltaTime.
					float pushSpeed = 0.5f;
					pushSpeed += Mathf.Abs(extents.x - Mathf.Abs(center.x - otherCenter.x)) * 2f;
					pushSpeed += Mathf.Abs(extents.y - Mathf.Abs(center.y - otherCenter.y)) * 2f;
					pushSpeed = pushSpeed * 10f * Time.deltaTime;
					if (otherCenter.x > center.x)
					{
						if (angle > cornerAngles.x)
						{
							creature.moveHandler.offset_y = pushSpeed;
							return;
						}
						if (angle < cornerAngles.y)
						{
							creature.moveHandler.offset_y = -pushSpeed;
							return;
						}
						creature.moveHandler.offset_x = pushSpeed * 2f;
						return;
					}
					else if (otherCenter.x < center.x)
					{
						if (angle < cornerAngles.y)
						{
							creature.moveHandler.offset_y = pushSpeed;
							return;
						}
						if (angle > cornerAngles.x)
						{
							creature.moveHandler.offset_y = -pushSpeed;
							return;
						}
						creature.moveHandler.offset_x = -pushSpeed * 2f;
						return;
					}
					else
					{
						if (otherCenter.y > center.y)
						{
							creature.moveHandler.offset_y = pushSpeed;
							return;
						}
						creature.moveHandler.offset_y = -pushSpeed;
						return;
					}
				}
			}
		}
	}
}
