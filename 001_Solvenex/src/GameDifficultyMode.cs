namespace Solvenex
{
    /// <summary>
    /// The difficulty of the running game, shared by every monster and stage. It is set from the
    /// records when a game starts and can be switched during a run (the evil mage's offer); a switch
    /// in game is also written to the records that reached the next round.
    /// </summary>
    public class GameDifficultyMode
    {
        /// <summary>
        /// Stored in the records as its int value; a fresh record holds 0, Normal.
        /// </summary>
        public enum DifficultyMode
        {
            Normal,
            Nightmare,
            Hell,
            Easy
        }

        private static GameDifficultyMode m_singleton;

        private DifficultyMode m_mode = DifficultyMode.Normal;

        private GameDifficultyMode()
        {
        }

        public static GameDifficultyMode getSingleton()
        {
            if (m_singleton == null)
            {
                m_singleton = new GameDifficultyMode();
            }
            return m_singleton;
        }

        public DifficultyMode Mode
        {
            get { return m_mode; }
        }

        public void SetModeBeforeGame(DifficultyMode mode, DDSystem ddSystem)
        {
            m_mode = mode;
        }

        public void ChangeModeInGame(DifficultyMode mode, DDSystem ddSystem)
        {
            m_mode = mode;
            if (ddSystem != null && ddSystem.gameDataMgr != null)
            {
                ddSystem.gameDataMgr.SetGameMode(mode);
            }
        }
    }
}
