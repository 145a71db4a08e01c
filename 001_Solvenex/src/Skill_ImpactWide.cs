/*
 * Flying attack that, each frame, copies the height of its shadow child's box collider bounds into
 * its damage info's damage_width.
 */
using UnityEngine;

namespace Solvenex
{
    public class Skill_ImpactWide : FlyingObj
    {
        private DamageInfo damageInfo;

        private BoxCollider2D shadow_boxCollider;

        protected override void Start()
        {
            base.Start();
            damageInfo = noumenon.GetComponentInChildren<DamageInfo>();
            Transform shadowTransform = base.transform.Find("shadow");
            if (shadowTransform != null)
            {
                shadow_boxCollider = shadowTransform.GetComponent<BoxCollider2D>();
            }
        }

        protected override void Update()
        {
            base.Update();
            // With no shadow child, damage_width keeps whatever value the prefab gave it.
            if (!(shadow_boxCollider == null))
            {
                damageInfo.damage_width = shadow_boxCollider.bounds.size.y;
            }
        }
    }
}
