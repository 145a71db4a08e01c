/*
 * Lets observers see an attack on a monster before it is applied, by passing the AttackInfo in a
 * MonsterBeAttackedBefore event.
 */
using UnityEngine;

namespace Solvenex
{
    // 怪物被攻击前
    public class MonsterBeAttackedSub : Subject
    {

        private static MonsterBeAttackedSub one;
        /// <summary>
        /// Exposed as a property that creates the subject on first access and returns it
        /// afterwards.
        /// </summary>
        public static MonsterBeAttackedSub Instance
        {
            get
            {
                if(one == null)
                    one = new MonsterBeAttackedSub();
                return one;
            }
        }

        //--------------------------------------------
        // main body
        public void beAttackedBefore(AttackInfo info)
        {
            ObEvent eve = new ObEvent();
            eve.obj = info;
            eve.type = ObEventType.MonsterBeAttackedBefore;
            this.notify(eve);
        }
    }
}
