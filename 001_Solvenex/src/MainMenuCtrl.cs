/*
 * Prepares the main-menu scene on Awake: it moves the camera to the origin when LudeoManager holds
 * a profile string, applies the startup language, then has UIChangeLanguageCtrl spawn the
 * main-menu UI objects.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Solvenex
{
    public class MainMenuCtrl : MonoBehaviour
    {

        public List<GameObject> ui_main_menu_list;

        private void Awake()
        {
            if (ND.LudeoManager.Instance.ProfileString != null)
            {
                Camera.main.transform.position = Vector3.zero;
            }

            SetLanguageFirstTime();

            UITextCtrl.Instance.GetComponent<UIChangeLanguageCtrl>().SpawnUIMainMenuObj();
        }

        void SetLanguageFirstTime()
        {
            if (GameDataPersistance.GetIsFirstGame())
            {
                //第一次游戏
                GameDataPersistance.SaveIsFirstGame(false);
                // The first run applies the platform language but stores the platform's
                // game-setting language, and later runs compare against that stored value.
                GameLanguage gl = NetworkMgr.gameLobbyCtrl.GetPlatformLanguage();
                GameSettingMgr.singleton.SpecialSetLanguage(gl);
                GameDataPersistance.SavePlatformGameSettingLanguage(NetworkMgr.gameLobbyCtrl.GetPlatformGameSettingLanguage());
                GameSettingMgr.singleton.Save();
            }
            else
            {
                //非第一次游戏
                GameLanguage gl = NetworkMgr.gameLobbyCtrl.GetPlatformGameSettingLanguage();
                GameLanguage old_gl = GameDataPersistance.GetPlatformGameSettingLanguage();
                // Later runs apply and store a language only when the platform's game-setting
                // language has changed since it was stored.
                if (gl != old_gl)
                {
                    GameDataPersistance.SavePlatformGameSettingLanguage(gl);
                    GameSettingMgr.singleton.SpecialSetLanguage(gl);
                }
            }
        }


    }
}
