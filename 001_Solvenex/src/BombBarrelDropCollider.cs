/*
 * Trigger on a child of a falling bomb barrel that explodes the barrel when it lands on an entity.
 * A hit needs, in this order, a rigidbody with an Entity, the parent barrel in its drop state, a
 * "shadow" child tagged move_collider, a collider whose name contains "noumenon", this collider at
 * local y of 4 or lower, and an overlapping height band. The barrel then plays its bomb animation
 * and breaks.
 */
using UnityEngine;

namespace Solvenex
{
    public class BombBarrelDropCollider : MonoBehaviour
    {
        private BombBarrel bombBarrel;
        private BreakableEntity breakableEntity;

        private void Start()
        {
            bombBarrel = transform.parent.GetComponent<BombBarrel>();
            breakableEntity = transform.parent.GetComponent<BreakableEntity>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.attachedRigidbody == null)
                return;

            if (other.attachedRigidbody.GetComponent<Entity>() == null)
                return;

            if (!bombBarrel.IsDroping())
                return;

            Transform tr = other.attachedRigidbody.transform.Find("shadow");
            if (tr == null || !tr.CompareTag("move_collider"))
                return;

            if (!other.name.Contains("noumenon"))
                return;

            if (transform.localPosition.y > 4f)
                return;

            tr = other.attachedRigidbody.transform;
            if (IsAttacked(tr, 0.3f))
            {
                bombBarrel.Bomb();
                // Break direction is -1 when the target is to the barrel's right and 1 otherwise,
                // with a power of 100.
                breakableEntity.Break(tr.position.x > transform.position.x ? -1 : 1,100);
            }
        }

        private bool IsAttacked(Transform other, float attackWidth)
        {
            // Vertical band test: the barrel spans y ± BodySize.z/2 and the target spans y ±
            // attackWidth/2. For example, a barrel at y 2 with z 1 covers 1.5..2.5, and a target
            // at 2.6 with width 0.3 covers 2.45..2.75; these overlap, so it is a hit.
            float attack_high = breakableEntity.transform.position.y;
            float attackLength_half = breakableEntity.BodySize.z / 2;
            float other_high = other.position.y;
            if ((attack_high + attackLength_half) < (other_high - attackWidth / 2) ||
                (attack_high - attackLength_half) > (other_high + attackWidth / 2))
            {
                return false;
            }
            return true;
        }
    }
}
