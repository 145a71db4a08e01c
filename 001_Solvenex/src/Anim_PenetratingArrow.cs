/*
 * Lets an arrow pass through targets: a target hit does nothing, so the arrow keeps flying. Its
 * attached effect object is hidden 0.1 seconds after a blocking wall contact or a fall.
 */
using UnityEngine;

namespace Solvenex
{
    // 貫穿弓箭
    public class Anim_PenetratingArrow : Anim_NormalArrow
    {
        public GameObject effect_obj;
        /// <summary>
        /// The base handler is not called, so no hit animation plays on targets.
        /// </summary>
        protected override void attackCollided()
        {
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            if (null != animator)
            {
                if (collide_dir == DIR.LEFT || collide_dir == DIR.RIGHT ||
                    ((collide_dir == DIR.UP) && speed_vec.y > 0) ||
                    ((collide_dir == DIR.DOWN) && speed_vec.y < 0)
                    )
                {
                    if (effect_obj != null)
                    {
                        StartCoroutine(stopFlyEffect());
                    }
                }
                else
                {
                    isHit = false;
                }
            }
        }

        protected override void arrowFall()
        {
            base.arrowFall();
            if (effect_obj != null)
            {
                StartCoroutine(stopFlyEffect());
            }
        }

        /// <summary>
        /// The short wait lets the effect linger briefly before it is deactivated; a destroyed
        /// effect object is skipped.
        /// </summary>
        System.Collections.IEnumerator stopFlyEffect()
        {
            yield return new WaitForSeconds(0.1f);
            if (effect_obj != null)
            {
                effect_obj.SetActive(false);
            }
            yield break;
        }
    }
}
