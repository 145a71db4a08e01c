using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	/// <summary>
	/// Wall-only variant. It reports the blocked side to the creature owning the rigidbody, and
	/// clamps it only horizontally, against the wall it is walking into.
	/// </summary>
	public class MoveWallCollideDetector : MonoBehaviour
	{
		private List<Collider2D> touchWallList = new List<Collider2D>();

		private GameObject creature;

		private void Start()
		{
			// This requires the collider to have an attached rigidbody. Otherwise Start throws.
			creature = GetComponent<Collider2D>().attachedRigidbody.gameObject;
		}

		private void Update()
		{
			// Iterates in reverse so that removal is safe. Destroyed or deactivated walls raise no
			// exit event.
			for (int num = touchWallList.Count - 1; num >= 0; num--)
			{
				if (touchWallList[num] == null || !touchWallList[num].gameObject.activeSelf || (touchWallList[num].attachedRigidbody != null && !touchWallList[num].attachedRigidbody.gameObject.activeSelf))
				{
					touchWallList.Remove(touchWallList[num]);
					if (creature != null)
					{
						creature.SendMessage("needResetDir", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			if (base.enabled && collision.CompareTag("wall"))
			{
				touchWallList.Add(collision);
			}
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			if (!base.enabled || !other.gameObject.CompareTag("wall"))
			{
				return;
			}
			Vector3 center = GetComponent<Collider2D>().bounds.center;
			Vector3 center2 = other.bounds.center;
			Vector3 extents = other.bounds.extents;
			float num = Mathf.Min(extents.x * 0.93f, 0.3f);
			Vector3 vector = new Vector2(extents.x - num, extents.y);
			Vector2 vector2 = new Vector2(Mathf.Atan(extents.y / vector.x), Mathf.Atan(extents.y / (0f - vector.x)));
			Vector2 vector3 = new Vector2(Mathf.Atan(vector.y / extents.x), Mathf.Atan(vector.y / (0f - extents.x)));
			float num2 = 0f;
			num2 = ((!(center.x - center2.x == 0f)) ? Mathf.Atan((center.y - center2.y) / (center.x - center2.x)) : ((!(center.y - center2.y > 0f)) ? (-90f) : 90f));
			DIR dIR;
			if (center.x > center2.x)
			{
				if (num2 > vector3.x)
				{
					dIR = DIR.DOWN;
					creature.SendMessage("unableMoveDir", DIR.DOWN);
				}
				else if (num2 < vector3.y)
				{
					dIR = DIR.UP;
					creature.SendMessage("unableMoveDir", DIR.UP);
				}
				else
				{
					dIR = DIR.LEFT;
					creature.SendMessage("unableMoveDir", DIR.LEFT);
				}
				if (num2 <= vector2.x && num2 >= vector2.y)
				{
					dIR = DIR.LEFT;
					creature.SendMessage("unableMoveDir", DIR.LEFT);
				}
			}
			else if (center.x < center2.x)
			{
				if (num2 < vector3.y)
				{
					dIR = DIR.DOWN;
					creature.SendMessage("unableMoveDir", DIR.DOWN);
				}
				else if (num2 > vector3.x)
				{
					dIR = DIR.UP;
					creature.SendMessage("unableMoveDir", DIR.UP);
				}
				else
				{
					dIR = DIR.RIGHT;
					creature.SendMessage("unableMoveDir", DIR.RIGHT);
				}
				if (num2 <= vector2.x && num2 >= vector2.y)
				{
					dIR = DIR.RIGHT;
					creature.SendMessage("unableMoveDir", DIR.RIGHT);
				}
			}
			else if (center.y > center2.y)
			{
				dIR = DIR.DOWN;
				creature.SendMessage("unableMoveDir", DIR.DOWN);
			}
			else
			{
				dIR = DIR.UP;
				creature.SendMessage("unableMoveDir", DIR.UP);
			}
			Creature component = creature.GetComponent<Creature>();
			Vector3 position = creature.transform.position;
			int dir = component.getDir();
			// The clamp applies only when the facing direction (getDir sign) points into the wall.
			// The creature is held half a body width outside the wall edge, so it can always walk
			// away.
			switch (dIR)
			{
			case DIR.RIGHT:
				if (dir > 0)
				{
					float num3 = center2.x - extents.x - component.BodySize.x / 2f;
					position.x = ((position.x > num3) ? num3 : position.x);
					creature.transform.position = position;
				}
				break;
			case DIR.LEFT:
				if (dir < 0)
				{
					float num4 = center2.x + extents.x + component.BodySize.x / 2f;
					position.x = ((position.x < num4) ? num4 : position.x);
					creature.transform.position = position;
				}
				break;
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (base.enabled && other.gameObject.CompareTag("wall"))
			{
				touchWallList.Remove(other);
				if (creature != null)
				{
					creature.SendMessage("needResetDir", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
