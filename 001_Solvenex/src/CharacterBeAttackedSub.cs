using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 玩家被攻击
    /// </summary>
    public class CharacterBeAttackedSub : Subject
    {

        private static CharacterBeAttackedSub m_instance;

        private CharacterBeAttackedSub()
        {
        }

        /// <summary>
        /// Gets the couter observable player attack instance.
        /// </summary>
        /// <returns>The couter observable player attack instance.</returns>
        public static CharacterBeAttackedSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CharacterBeAttackedSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Players the attack.
        /// </summary>
        /// <param name="attackInfo">Attack info.</param>
        public void CharacterBeAttacked(AttackInfo attackInfo)
        {
            ObEvent oe = new ObEvent();
            oe.obj = attackInfo;
            oe.type = ObEventType.CharacterBeAttacked;
            this.notify(oe);
        }
    }
}
