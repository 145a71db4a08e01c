using UnityEngine;
namespace Solvenex
{
    public class CharacterDeadSub : Subject
    {
        private static CharacterDeadSub m_instance;

        private CharacterDeadSub()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static CharacterDeadSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CharacterDeadSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Notifies that a character died.
        /// </summary>
        /// <param name="deadInfo">Dead info.</param>
        public void CharacterDead(CharacterDeadInfo deadInfo)
        {
            ObEvent oe = new ObEvent();
            oe.obj = deadInfo;
            oe.type = ObEventType.CharacterDead;
            this.notify(oe);
        }
    }
}
