/*
 * Announces that a game round has ended by notifying observers of the shared subject with a
 * GameRoundUp event.
 */
using UnityEngine;

namespace Solvenex
{
    public class GameRoundUpSub : Subject
    {

        private static GameRoundUpSub m_instance;

        private GameRoundUpSub()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static GameRoundUpSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new GameRoundUpSub();
            }

            return m_instance;
        }



        /// <summary>
        /// 游戏回合加一
        /// </summary>
        /// <param name="whichGameRoundOver">Which game round over.</param>
        public void GameRoundUp(int whichGameRoundOver)
        {
            ObEvent oe = new ObEvent();
            // The round number goes into obj as a boxed int, so listeners unbox it from object
            // rather than reading the event's int value field.
            oe.obj = whichGameRoundOver;
            oe.type = ObEventType.GameRoundUp;
            this.notify(oe);
        }

    }

}
