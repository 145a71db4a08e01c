/*
 * Trigger on an entity's body that reacts to what enters it. Bomb characters are made able to
 * explode, and flying objects get a downward wall-collision message. Damage colliders from
 * non-creature objects whose name contains "bomb" or "Bomb" report a bomb hit to the parent
 * entity, but only when their vertical ranges overlap.
 */
using UnityEngine;
namespace Solvenex
{
    public class SubBranch_BodyCollider : MonoBehaviour
    {
        Entity entity;
        private void Start()
        {
            entity = GetComponentInParent<Entity>();
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.GetComponent<Anim_Bomb_Character>() != null)
            {
                other.GetComponent<Anim_Bomb_Character>().SetToCanExplode();
            }
            if (other.attachedRigidbody != null)
            {
                Transform trans = other.attachedRigidbody.transform;
                if (trans.GetComponent<FlyingObj>() != null)
                {
                    // DontRequireReceiver lets the broadcast pass silently when no component
                    // defines collideWall.
                    trans.BroadcastMessage("collideWall", DIR.DOWN, SendMessageOptions.DontRequireReceiver);
                }
                if (other.gameObject.CompareTag("mDamage_collider") || other.gameObject.CompareTag("eDamage_collider") || other.gameObject.CompareTag("damage_collider"))
                {
                    if (trans != null && trans.GetComponent<Creature>() == null)
                    {
                        if (trans.name.Contains("bomb") || trans.name.Contains("Bomb"))
                        {
                            DamageInfo damage = other.gameObject.GetComponent<DamageInfo>();
                            // An object with one of these tags and a bomb name must carry
                            // DamageInfo, because damage is read without a check.
                            if (IsAttacked(trans, damage.damage_width))
                            {
                                entity.BroadcastMessage("BeAttackedByBomb", SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The entity spans y1 ± h1, using the shadow's centre or its own y and half of BodySize.z.
        /// The bomb spans y2 ± attackWidth/2. They miss only when one range lies wholly above the
        /// other. For example, with y1=0, h1=1, y2=2.5 and width 2, 1 &lt; 1.5, so the result is
        /// false.
        /// </summary>
        bool IsAttacked(Transform other, float attackWidth)
        {
            //这里只考虑炸弹被创造出来在其他生物身体上的情况
            float y1 = entity.transform.localPosition.y;
            Transform self_shadow = entity.transform.Find("shadow");
            if (self_shadow != null)
            {
                BoxCollider2D collider2D = self_shadow.GetComponent<BoxCollider2D>();
                if (collider2D != null)
                {
                    y1 = collider2D.bounds.center.y;
                }
            }
            float h1 = entity.BodySize.z / 2;

            float y2 = other.position.y;
            Transform shadow = other.Find("shadow");
            // Breakable entities always use their transform position, even when they have a
            // shadow.
            if (shadow != null && other.GetComponent<BreakableEntity>() == null)
            {
                BoxCollider2D collider2D = shadow.GetComponent<BoxCollider2D>();
                if (collider2D != null)
                {
                    y2 = collider2D.bounds.center.y;
                }
            }
            if (y1 + h1 < y2 - attackWidth / 2 || y1 - h1 > y2 + attackWidth / 2)
            {
                return false;
            }
            return true;
        }
    }
}
