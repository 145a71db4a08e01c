using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 游戏语言改变
    /// 否则调用 ChangeLanguage 通知
    /// </summary>
    public class GameLanguageChangeSub : Subject
    {

        private static GameLanguageChangeSub m_instance;

        private GameLanguageChangeSub()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static GameLanguageChangeSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new GameLanguageChangeSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Notifies that the game language changed.
        /// </summary>
        public void GameLanuageChange()
        {
            ObEvent oe = new ObEvent();
            oe.type = ObEventType.GameLanguageChange;
            this.notify(oe);
        }
    }
}
