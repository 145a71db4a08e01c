/*
 * Once the system's synchronous load finishes, takes LudeoManager's profile JSON, stores it as the
 * active profile and checks its version. If the version matches, it points the stage controller at
 * the profile's stage and activates the configured objects. The profile is stored even when the
 * version check fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GGMLib;
using Solvenex;
using MiniJSON;

namespace ND
{
    public class StateReconstructor : MonoBehaviour
    {
        private IEnumerator Start()
        {
            yield return new WaitUntil(() => DDSystem.Instance.IsSyncLoadEnd);

            ReconstructProfile(LudeoManager.Instance?.ProfileString);
        }

        private void ReconstructProfile(string profileString)
        {
            // Throws if the profile string does not parse to a JSON object with a "profile"
            // object, for example when it is null.
            Dictionary<string, object> dictionary = (Json.Deserialize(profileString) as Dictionary<string, object>)["profile"] as Dictionary<string, object>;
            if (this.LoadProfile(profileString))
            {
                Debug.Log("Load Profile success");
                GameSettingMgr.singleton.isLoadProfile = true;
                DDSystem.Instance.stageCtrl.setCurrentStage(this._gameStage);
                // stageIndex in the profile is one-based and is passed zero-based; for example,
                // stageIndex 3 becomes 2.
                DDSystem.Instance.stageCtrl.SetProfileScene(Convert.ToString(dictionary["curStage"]), (StageLevel)Convert.ToInt32(dictionary["stageLevel"]), (StageType)Convert.ToInt32(dictionary["stageType"]), Convert.ToInt32(dictionary["stageIndex"]) - 1, 0);
                foreach (GameObject gameObject in this._loadProfileGameObjects)
                {
                    gameObject.gameObject.SetActive(true);
                }
            }
        }

        private bool LoadProfile(string profile)
        {
            GameDataPersistance.SetProfile(profile);
            string profileVersionInfo = GameDataPersistance.GetProfileVersionInfo();
            // An empty stored version is treated as the current version and saved, so only a
            // different non-empty version makes this return false.
            if (profileVersionInfo.Equals(""))
            {
                profileVersionInfo = this.versionData.profile_version;
                GameDataPersistance.SaveProfileVersionInfo(this.versionData.profile_version);
            }
            if (this.versionData.profile_version != profileVersionInfo)
            {
                return false;
            }
            return true;
        }

        [SerializeField]
        private GameStage _gameStage;

        [SerializeField]
        private VersionData versionData;

        [SerializeField]
        private GameObject[] _loadProfileGameObjects;
    }
}
