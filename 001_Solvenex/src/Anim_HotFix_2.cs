/*
 * Behaves exactly like FlyingObj, since each of its four overrides (Start, Update, attackCollided
 * and collideWall) just calls the matching base method.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_HotFix_2 : FlyingObj
    {
        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        protected override void attackCollided()
        {
            base.attackCollided();
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
        }
    }

}
