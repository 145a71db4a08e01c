using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Sits on the "noumenon" child of a BreakableEntity and passes hits from damage colliders on
    /// to it. The attacker is the collider's grandparent, as for creatures. A collider hits once
    /// per action unless its DamageInfo may hit more than once.
    /// </summary>
    public class BreakableEntityCollideDetector : MonoBehaviour
    {
        private BreakableEntity entity;
        private Collider2D lastAtk_collide;
        private string lastAtk_actionName;

        void Awake()
        {
            entity = GetComponentInParent<BreakableEntity>();
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (entity == null || other == null)
            {
                return;
            }
            if (!other.gameObject.CompareTag("mDamage_collider") && !other.gameObject.CompareTag("eDamage_collider") && !other.gameObject.CompareTag("damage_collider"))
            {
                return;
            }
            DamageInfo damageInfo = other.GetComponent<DamageInfo>();
            if (damageInfo == null)
            {
                return;
            }
            if (other == lastAtk_collide && damageInfo.action_name == lastAtk_actionName && !damageInfo.isEffectMoreThanOnce)
            {
                return;
            }
            lastAtk_collide = other;
            lastAtk_actionName = damageInfo.action_name;
            Transform attacker = other.transform.parent != null && other.transform.parent.parent != null ? other.transform.parent.parent : other.transform;
            entity.BeAttacked(damageInfo, attacker, other.bounds.center);
        }
    }
}
