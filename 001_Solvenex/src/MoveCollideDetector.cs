/*
 * Stops an entity from moving into the move-colliders and walls its trigger touches, and can push
 * it back out of them. OnTriggerStay2D works out which side of the other collider this trigger is
 * on and sends "unableMoveDir" with the blocked direction to the parent Entity. OnTriggerExit2D
 * and Update send "needResetDir" when contact ends or the other object disappears. The flags
 * isHadFly, isResetPos and isFocusReset carry state between stay callbacks to trigger position
 * corrections.
 */
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
	public class MoveCollideDetector : MonoBehaviour
	{
		/// <summary>
		/// Only used so that touched colliders which are destroyed or deactivated still cause
		/// needResetDir.
		/// </summary>
		private List<Collider2D> touchEntityList = new List<Collider2D>();

		private Entity entity;

		/// <summary>
		/// Set when a standing creature passes over a narrow move-collider, and read on landing to
		/// decide whether to arm isResetPos.
		/// </summary>
		private bool isHadFly;

		private bool isResetPos;

		private bool isFocusReset;

		private Vector3 startPos;

		private void Awake()
		{
		}

		private void Start()
		{
			// The Entity sits on the parent. OnTriggerStay2D retries this lookup while it is null.
			entity = base.transform.parent.GetComponent<Entity>();
		}

		private void Update()
		{
			for (int i = touchEntityList.Count - 1; i >= 0; i--)
			{
				if (touchEntityList[i] == null || !touchEntityList[i].gameObject.activeSelf || (touchEntityList[i].attachedRigidbody != null && !touchEntityList[i].attachedRigidbody.gameObject.activeSelf))
				{
					touchEntityList.Remove(touchEntityList[i]);
					if (entity != null)
					{
						entity.SendMessage("needResetDir");
					}
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (base.enabled && (other.CompareTag("move_collider") || other.CompareTag("wall")))
			{
				touchEntityList.Add(other);
			}
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			if (!base.enabled)
			{
				return;
			}
			if (null == entity)
			{
				entity = base.transform.parent.GetComponent<Entity>();
			}
			if (null == entity)
			{
				return;
			}
			if (!other.gameObject.CompareTag("move_collider") && !other.gameObject.CompareTag("wall"))
			{
				return;
			}
			// A move-collider whose parent is named "crucible" never blocks.
			if (other.gameObject.CompareTag("move_collider") && other.transform.parent.name == "crucible")
			{
				return;
			}
			Vector3 center = GetComponent<Collider2D>().bounds.center;
			Vector3 otherCenter = other.bounds.center;
			Vector3 extents = other.bounds.extents;
			bool isBlocking = true;
			// For a creature that has not fallen: a move-collider narrower than 2 units (extents.x
			// < 1) is passed over while the noumenon is raised 1.5 or more. Dropping below 0.5
			// afterwards arms isResetPos if this center lies within 30% of the other's half-size
			// around its center.
			if (entity is Creature && !((Creature)entity).IsFellDown)
			{
				if (other.gameObject.CompareTag("move_collider") && extents.x < 1f && entity.NoumenonTransform.localPosition.y >= 1.5f)
				{
					isBlocking = false;
					isHadFly = true;
					entity.SendMessage("needResetDir");
				}
				else if (entity.NoumenonTransform.localPosition.y < 0.5f && isHadFly)
				{
					isHadFly = false;
					if (IsCanResetPos(center, otherCenter, extents * 0.3f))
					{
						isResetPos = true;
					}
				}
			}
			// Example: extents (1, 0.5) give inset min(0.93, 0.3) = 0.3. That makes cornerAngles
			// ±atan(0.5) ≈ ±0.46 rad and insetCornerAngles ±atan(0.5/0.7) ≈ ±0.62 rad.
			// insetExtents.y equals extents.y, so only the x half-width is shrunk.
			float inset = Mathf.Min(extents.x * 0.93f, 0.3f);
			Vector3 insetExtents = new Vector2(extents.x - inset, extents.y);
			Vector2 insetCornerAngles = new Vector2(Mathf.Atan(extents.y / insetExtents.x), Mathf.Atan(extents.y / (0f - insetExtents.x)));
			Vector2 cornerAngles = new Vector2(Mathf.Atan(insetExtents.y / extents.x), Mathf.Atan(insetExtents.y / (0f - extents.x)));
			float angle = 0f;
			// When the centers share x, the later branches decide by y alone, so this angle is not
			// read in that case.
			angle = ((!(center.x - otherCenter.x == 0f)) ? Mathf.Atan((center.y - otherCenter.y) / (center.x - otherCenter.x)) : ((!(center.y - otherCenter.y > 0f)) ? (-90f) : 90f));
			DIR blockedDir = DIR.LEFT;
			// This trigger is right of the other. Above the corner angle it sits on top, so DOWN
			// is blocked; below the negative corner angle, UP is blocked; otherwise LEFT is
			// blocked. Centers (2, 0.3) and (0, 0) give atan(0.15) ≈ 0.15 rad, which is LEFT.
			if (center.x > otherCenter.x)
			{
				if (angle > cornerAngles.x)
				{
					blockedDir = DIR.DOWN;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.DOWN);
					}
				}
				else if (angle < cornerAngles.y)
				{
					blockedDir = DIR.UP;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.UP);
					}
				}
				else
				{
					blockedDir = DIR.LEFT;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.LEFT);
					}
				}
				// Inside the wider inset band the side block is sent too, so near a corner the
				// entity can receive both UP or DOWN and the side.
				if (angle <= insetCornerAngles.x && angle >= insetCornerAngles.y)
				{
					blockedDir = DIR.LEFT;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.LEFT);
					}
				}
			}
			else if (center.x < otherCenter.x)
			{
				if (angle < cornerAngles.y)
				{
					blockedDir = DIR.DOWN;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.DOWN);
					}
				}
				else if (angle > cornerAngles.x)
				{
					blockedDir = DIR.UP;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.UP);
					}
				}
				else
				{
					blockedDir = DIR.RIGHT;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.RIGHT);
					}
				}
				if (angle <= insetCornerAngles.x && angle >= insetCornerAngles.y)
				{
					blockedDir = DIR.RIGHT;
					if (isBlocking)
					{
						entity.SendMessage("unableMoveDir", DIR.RIGHT);
					}
				}
			}
			else if (center.y > otherCenter.y)
			{
				blockedDir = DIR.DOWN;
				if (isBlocking)
				{
					entity.SendMessage("unableMoveDir", DIR.DOWN);
				}
			}
			else
			{
				blockedDir = DIR.UP;
				if (isBlocking)
				{
					entity.SendMessage("unableMoveDir", DIR.UP);
				}
			}
			// Only a move-collider clears isResetPos; against walls it stays set across stays. The
			// entity is moved only when this center lies in the near half of the other, and it
			// lands a quarter body width past that edge.
			if (isResetPos)
			{
				if (other.gameObject.CompareTag("move_collider"))
				{
					isResetPos = false;
				}
				Vector3 position = entity.transform.position;
				if (other.gameObject.CompareTag("move_collider") || blockedDir == DIR.LEFT || blockedDir == DIR.RIGHT)
				{
					if (center.x > otherCenter.x && center.x < otherCenter.x + extents.x)
					{
						position.x = otherCenter.x + extents.x + entity.BodySize.x / 4f;
						entity.transform.position = position;
					}
					else if (center.x < otherCenter.x && center.x > otherCenter.x - extents.x)
					{
						position.x = otherCenter.x - extents.x - entity.BodySize.x / 4f;
						entity.transform.position = position;
					}
				}
			}
			// Continues only for an armed focus reset, or for a Hero touching a wall, which is
			// corrected on every stay. Vertical pushes use BodySize.z.
			if (!isFocusReset && (!(entity is Hero) || !other.gameObject.CompareTag("wall")))
			{
				return;
			}
			isFocusReset = false;
			Vector3 resetPosition = entity.transform.position;
			if (blockedDir == DIR.LEFT || blockedDir == DIR.RIGHT)
			{
				if (center.x > otherCenter.x && center.x < otherCenter.x + extents.x + entity.BodySize.x / 4f)
				{
					resetPosition.x = otherCenter.x + extents.x + entity.BodySize.x / 4f;
					entity.transform.position = resetPosition;
				}
				else if (center.x < otherCenter.x && center.x > otherCenter.x - extents.x - entity.BodySize.x / 4f)
				{
					resetPosition.x = otherCenter.x - extents.x - entity.BodySize.x / 4f;
					entity.transform.position = resetPosition;
				}
			}
			else if (blockedDir == DIR.UP || blockedDir == DIR.DOWN)
			{
				if (center.y > otherCenter.y && center.y < otherCenter.y + extents.y + entity.BodySize.z / 4f)
				{
					resetPosition.y = otherCenter.y + extents.y + entity.BodySize.z / 4f;
					entity.transform.position = resetPosition;
				}
				else if (center.y < otherCenter.y && center.y > otherCenter.y - extents.y - entity.BodySize.z / 4f)
				{
					resetPosition.y = otherCenter.y - extents.y - entity.BodySize.z / 4f;
					entity.transform.position = resetPosition;
				}
			}
		}

		/// <summary>
		/// Points on the box edge count as outside.
		/// </summary>
		private bool IsCanResetPos(Vector3 self_pos, Vector3 other_pos, Vector3 other_halfSize)
		{
			Vector3 minCorner = other_pos - other_halfSize;
			Vector3 maxCorner = other_pos + other_halfSize;
			if (self_pos.x > minCorner.x && self_pos.x < maxCorner.x && self_pos.y > minCorner.y && self_pos.y < maxCorner.y)
			{
				return true;
			}
			return false;
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (base.enabled && (other.gameObject.CompareTag("move_collider") || other.gameObject.CompareTag("wall")))
			{
				touchEntityList.Remove(other);
				if (entity != null && entity.gameObject.activeSelf)
				{
					entity.SendMessage("needResetDir", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		/// <summary>
		/// Sets the flag that OnTriggerStay2D reads to push the entity out.
		/// </summary>
		[DoNotRename]
		public void ResetPos(bool isReset)
		{
			isResetPos = isReset;
		}

		/// <summary>
		/// Arms a single push-out that the next stay callback performs and clears.
		/// </summary>
		private void FocusResetPos(Vector3 start_pos)
		{
			isFocusReset = true;
			startPos = start_pos;
		}
	}
}
