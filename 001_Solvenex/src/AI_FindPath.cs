/*
 * Keeps the base MonsterAI movement and attack and only replaces targeting, choosing the nearest
 * hero in both cases.
 */
using UnityEngine;
using RuntimeBT;

namespace Solvenex
{
    public class AI_FindPath : MonsterAI
    {
        #region 怪物AI
        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                // 10 is passed when no target is held and 12 once one is, so a held target is
                // looked for with the larger value.
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform, 10f
                );
            }
            else
            {
                attack_target = MyAI.getNearestTransform(
                    hero_layer.transform, transform, 12f
                );
            }
        }

        /// <summary>
        /// move and attack only forward to the base.
        /// </summary>
        protected override void move()
        {
            base.move();
        }

        protected override void attack()
        {
            base.attack();
        }
        #endregion

        #region LudeoObject
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
        #endregion
    }
}
