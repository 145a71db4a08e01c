/*
 * Keeps one object alive across scenes that listens for Steam callbacks and pauses or resumes the
 * game when the Steam overlay opens or closes. Registration waits for the first Update and happens
 * only if PlatformManager lists Steam, after which current user stats are requested and their
 * result is only logged. Overlay events act only while the input layer is GAME, going to the pause
 * menu on UI_Root. Disabling the object shuts down the Steam API.
 */
using UnityEngine;
using Steamworks;
using ND;

namespace Solvenex
{
    public class SteamScript : MonoBehaviour
    {
        /// <summary>
        /// Held in fields so the callback registrations stay referenced for the life of the object.
        /// </summary>
        protected Callback<UserStatsReceived_t> m_UserStatsReceived;
        protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;     //监听SteamOverlay弹出/退出的信息

        void Start()
        {
            DontDestroyOnLoad(this.gameObject);
        }
        private bool isInit = false;
        void Update()
        {
            // init runs once, on the first Update rather than in Start; isInit prevents a retry
            // even when Steam is absent.
            if (!isInit)
            {
                isInit = true;
                init();
            }
        }

        private void init()
        {
            if (PlatformManager.PlatformInterfaces.ContainsKey(Platform.Steam))
            {
                m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
                m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);           //监听SteamOverlay弹出/退出的信息
                SteamUserStats.RequestCurrentStats();
            }
            else
            {
                Debug.LogWarning("Steam Mannager is not init");
            }
        }
        private void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            Debug.Log("steam user state received call back .  " + pCallback.m_nGameID.ToString() + "  " + pCallback.m_eResult.ToString());
        }
        private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {
            // Needs an object named "system" carrying DDSystem; outside the GAME input layer the
            // overlay neither pauses nor resumes.
            if (GameObject.Find("system").GetComponent<DDSystem>().inputCtrl.inputLayer != InputController.InputLayer.GAME)
            {
                return;
            }
            // m_bActive is 1 when the overlay opens and 0 when it closes.
            if (pCallback.m_bActive == 1)                      //本地玩家弹出SteamOverlay
            {
                GameObject uiRoot = GameObject.Find("UI_Root");
                if (null != uiRoot)
                {
                    var uiMgr = uiRoot.GetComponent<UIMgr>();
                    if (null != uiMgr && null != uiMgr.pauseMenu)
                    {
                        uiMgr.pauseMenu.PauseGame();
                    }
                }
            }
            else
            {
                GameObject uiRoot = GameObject.Find("UI_Root");
                if (null != uiRoot)
                {
                    var uiMgr = uiRoot.GetComponent<UIMgr>();
                    if (null != uiMgr && null != uiMgr.pauseMenu)
                    {
                        uiMgr.pauseMenu.ResumeGame();
                    }
                }
            }
        }
        /// <summary>
        /// OnDisable also runs when the object is destroyed, so Steam is shut down on quit as well.
        /// </summary>
        private void OnDisable()
        {
            ShutDownSteamAPI();
        }

        public void ShutDownSteamAPI()
        {
            SteamAPI.Shutdown();
            Debug.Log("shut down steam api");
        }
    }
}
