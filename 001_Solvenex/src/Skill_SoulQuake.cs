/*
 * Flying attack that raises its damage by 20% once at Start. Each frame, it sets damage_width to
 * the height of its shadow child's box collider when that child exists.
 */
using UnityEngine;

namespace Solvenex
{
    public class Skill_SoulQuake : FlyingObj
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
            // The bonus is truncated, so 33 becomes 33 + 6 = 39.
            damageInfo.damage = damageInfo.damage + (int)((float)damageInfo.damage * 0.2f);
        }

        protected override void Update()
        {
            base.Update();
            if (!(shadow_boxCollider == null))
            {
                damageInfo.damage_width = shadow_boxCollider.bounds.size.y;
            }
        }
    }
}
