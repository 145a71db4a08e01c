/*
 * Keeps a creature from walking into walls. While its trigger overlaps a wall, the contact side is
 * found with the same angle test as MoveCollideDetector and sent to the creature as
 * "unableMoveDir". A creature heading into a side wall is clamped to the wall's edge. Exits and
 * vanished walls send "needResetDir".
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class MoveWallCollideDetector : MonoBehaviour
	{
		private List<Collider2D> touchWallList = new List<Collider2D>();

		private GameObject creature;

		private void Start()
		{
			// The creature is the object holding the rigidbody this collider is attached to, so
			// the collider needs an attached Rigidbody2D.
			creature = GetComponent<Collider2D>().attachedRigidbody.gameObject;
		}

		/// <summary>
		/// Backward loop, so removing entry i does not skip the next one. Walls destroyed or
		/// deactivated while touched are dropped, and the creature is told to re-check its
		/// directions.
		/// </summary>
		private void Update()
		{
			for (int i = touchWallList.Count - 1; i >= 0; i--)
			{
				if (touchWallList[i] == null || !touchWallList[i].gameObject.activeSelf || (touchWallList[i].attachedRigidbody != null && !touchWallList[i].attachedRigidbody.gameObject.activeSelf))
				{
					touchWallList.Remove(touchWallList[i]);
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
			Vector3 otherCenter = other.bounds.center;
			Vector3 extents = other.bounds.extents;
			// Same corner setup as MoveCollideDetector: the inset is 93% of the half-width, capped
			// at 0.3.
			float inset = Mathf.Min(extents.x * 0.93f, 0.3f);
			Vector3 insetExtents = new Vector2(extents.x - inset, extents.y);
			Vector2 insetCornerAngles = new Vector2(Mathf.Atan(extents.y / insetExtents.x), Mathf.Atan(extents.y / (0f - insetExtents.x)));
			Vector2 cornerAngles = new Vector2(Mathf.Atan(insetExtents.y / extents.x), Mathf.Atan(insetExtents.y / (0f - extents.x)));
			float angle = 0f;
			angle = ((!(center.x - otherCenter.x == 0f)) ? Mathf.Atan((center.y - otherCenter.y) / (center.x - otherCenter.x)) : ((!(center.y - otherCenter.y > 0f)) ? (-90f) : 90f));
			DIR blockedDir;
			if (center.x > otherCenter.x)
			{
				if (angle > cornerAngles.x)
				{
					blockedDir = DIR.DOWN;
					creature.SendMessage("unableMoveDir", DIR.DOWN);
				}
				else if (angle < cornerAngles.y)
				{
					blockedDir = DIR.UP;
					creature.SendMessage("unableMoveDir", DIR.UP);
				}
				else
				{
					blockedDir = DIR.LEFT;
					creature.SendMessage("unableMoveDir", DIR.LEFT);
				}
				if (angle <= insetCornerAngles.x && angle >= insetCornerAngles.y)
				{
					blockedDir = DIR.LEFT;
					creature.SendMessage("unableMoveDir", DIR.LEFT);
				}
			}
			else if (center.x < otherCenter.x)
			{
				if (angle < cornerAngles.y)
				{
					blockedDir = DIR.DOWN;
					creature.SendMessage("unableMoveDir", DIR.DOWN);
				}
				else if (angle > cornerAngles.x)
				{
					blockedDir = DIR.UP;
					creature.SendMessage("unableMoveDir", DIR.UP);
				}
				else
				{
					blockedDir = DIR.RIGHT;
					creature.SendMessage("unableMoveDir", DIR.RIGHT);
				}
				if (angle <= insetCornerAngles.x && angle >= insetCornerAngles.y)
				{
					blockedDir = DIR.RIGHT;
					creature.SendMessage("unableMoveDir", DIR.RIGHT);
				}
			}
			else if (center.y > otherCenter.y)
			{
				blockedDir = DIR.DOWN;
				creature.SendMessage("unableMoveDir", DIR.DOWN);
			}
			else
			{
				blockedDir = DIR.UP;
				creature.SendMessage("unableMoveDir", DIR.UP);
			}
			// The clamp only applies when the creature heads toward the blocked side: positive
			// getDir for RIGHT, negative for LEFT. UP and DOWN only send the message. Wall center
			// x 5, extents.x 1 and BodySize.x 0.8 give maxX = 5 − 1 − 0.4 = 3.6, so x 3.8 becomes
			// 3.6 while 3.0 stays.
			Creature component = creature.GetComponent<Creature>();
			Vector3 position = creature.transform.position;
			int dir = component.getDir();
			switch (blockedDir)
			{
			case DIR.RIGHT:
				if (dir > 0)
				{
					float maxX = otherCenter.x - extents.x - component.BodySize.x / 2f;
					position.x = ((position.x > maxX) ? maxX : position.x);
					creature.transform.position = position;
				}
				break;
			case DIR.LEFT:
				if (dir < 0)
				{
					float minX = otherCenter.x + extents.x + component.BodySize.x / 2f;
					position.x = ((position.x < minX) ? minX : position.x);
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
