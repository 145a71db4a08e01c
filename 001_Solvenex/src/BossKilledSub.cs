using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// boss击杀通知类
    /// </summary>
    public class BossKilledSub : Subject
    {

        private static BossKilledSub m_instance;

        private BossKilledSub()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static BossKilledSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new BossKilledSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Bosses the killed.
        /// </summary>
        /// <param name="m">The m.</param>
        public void BossKilled(Monster m)
        {
            ObEvent oe = new ObEvent();
            oe.obj = m;
            oe.type = ObEventType.BossKilled;
            this.notify(oe);
        }

    }
}
