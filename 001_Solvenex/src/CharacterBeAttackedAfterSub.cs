using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 玩家被攻击之后
    /// </summary>
    public class CharacterBeAttackedAfterSub : Subject
    {

        private static CharacterBeAttackedAfterSub m_instance;

        private CharacterBeAttackedAfterSub()
        {
        }

        /// <summary>
        /// Gets the couter observable player attack instance.
        /// </summary>
        /// <returns>The couter observable player attack instance.</returns>
        public static CharacterBeAttackedAfterSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CharacterBeAttackedAfterSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Players the attack.
        /// </summary>
        /// <param name="attackInfo">Attack info.</param>
        public void CharacterBeAttackedAfter(AttackInfo attackInfo)
        {
            ObEvent oe = new ObEvent();
            oe.obj = attackInfo;
            oe.type = ObEventType.CharacterBeAttackedAfter;
            this.notify(oe);
        }
    }
}
