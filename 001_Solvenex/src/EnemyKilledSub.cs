/*
 * Publishes monster deaths: monsterKilled wraps the given MonsterValue in a MonsterKilled event
 * and notifies every observer of the single shared subject.
 */
using UnityEngine;

namespace Solvenex
{
    public class EnemyKilledSub : Subject
    {

        private static EnemyKilledSub enemyKilledSub = null;

        private EnemyKilledSub()
        {

        }
        /// <summary>
        /// Creates the subject on the first call and returns the same one afterwards.
        /// </summary>
        public static EnemyKilledSub getSingleton()
        {
            if (enemyKilledSub == null)
                enemyKilledSub = new EnemyKilledSub();

            return enemyKilledSub;
        }


        /// <summary>
        /// 怪物死亡
        /// </summary>
        /// <param name="mv"></param>
        public void monsterKilled(MonsterValue mv)
        {
            ObEvent e = new ObEvent();
            e.obj = mv;
            e.type = ObEventType.MonsterKilled;
            this.notify(e);
        }

    }// end class define.

}
