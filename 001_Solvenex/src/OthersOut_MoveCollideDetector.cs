using System;
using System.Collections;
using UnityEngine;

namespace Solvenex
{
	/// <summary>
	/// Pushes creatures out of this collider's area while they overlap it, along the side they are
	/// nearest.
	/// </summary>
	public class OthersOut_MoveCollideDetector : MonoBehaviour
	{
		private void Start()
		{
		}

		public void DisableDelay(float delay = 5f)
		{
			base.StartCoroutine(this.DisableDelay_Process(delay));
		}

		/// <summary>
		/// After delay seconds the box halves, and after another delay the push stops.
		/// </summary>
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
			if (!this.enabled)
			{
				return;
			}
			// Only the "shadow" collider of a creature with a rigidbody is pushed.
			if (other.attachedRigidbody != null && other.transform.name.Equals("shadow"))
			{
				Creature component = other.attachedRigidbody.GetComponent<Creature>();
				if (component != null)
				{
					Vector3 center = base.GetComponent<Collider2D>().bounds.center;
					Vector3 extents = base.GetComponent<Collider2D>().bounds.extents;
					Vector3 center2 = other.bounds.center;
					// These are the corner angles of the box, in radians. They are compared with
					// the angle of the other creature's centre to choose which face it is pushing
					// through.
					Vector2 vector = new Vector2(Mathf.Atan(extents.y / extents.x), Mathf.Atan(extents.y / -extents.x));
					float num;
					if (center.x - center2.x == 0f)
					{
						if (center2.y - center.y > 0f)
						{
							num = 90f;
						}
						else
						{
							num = -90f;
						}
					}
					else
					{
						num = Mathf.Atan((center2.y - center.y) / (center2.x - center.x));
					}
					// Push strength grows with how far the centres sit from the box edges and is
					// scaled per frame.
					float num2 = 0.5f;
					num2 += Mathf.Abs(extents.x - Mathf.Abs(center.x - center2.x)) * 2f;
					num2 += Mathf.Abs(extents.y - Mathf.Abs(center.y - center2.y)) * 2f;
					num2 = num2 * 10f * Time.deltaTime;
					if (center2.x > center.x)
					{
						if (num > vector.x)
						{
							component.moveHandler.offset_y = num2;
							return;
						}
						if (num < vector.y)
						{
							component.moveHandler.offset_y = -num2;
							return;
						}
						component.moveHandler.offset_x = num2 * 2f;
						return;
					}
					else if (center2.x < center.x)
					{
						if (num < vector.y)
						{
							component.moveHandler.offset_y = num2;
							return;
						}
						if (num > vector.x)
						{
							component.moveHandler.offset_y = -num2;
							return;
						}
						component.moveHandler.offset_x = -num2 * 2f;
						return;
					}
					else
					{
						if (center2.y > center.y)
						{
							component.moveHandler.offset_y = num2;
							return;
						}
						component.moveHandler.offset_y = -num2;
						return;
					}
				}
			}
		}
	}
}
