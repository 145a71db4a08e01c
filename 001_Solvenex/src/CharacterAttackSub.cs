using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// This is the singleton notifier for attacks made by characters. Each call passes its
    /// AttackInfo to observers through notify.
    /// </summary>
    public class CharacterAttackSub : Subject
    {

        private static CharacterAttackSub m_instance;

        private CharacterAttackSub()
        {
        }

        /// <summary>
        /// Gets the couter observable player attack instance.
        /// </summary>
        /// <returns>The couter observable player attack instance.</returns>
        public static CharacterAttackSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CharacterAttackSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Players the attack.
        /// </summary>
        /// <param name="attackInfo">Attack info.</param>
        public void CharacterAttack(AttackInfo attackInfo)
        {
            ObEvent oe = new ObEvent();
            oe.obj = attackInfo;
            oe.type = ObEventType.CharacterAttack;
            this.notify(oe);
        }
    }
}
