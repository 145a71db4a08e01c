/*
 * Runs a multi-round PVP session on this object. StartGame loads per-mode scene lists once from a
 * JSON text resource, then fills mode_list with one randomly drawn mode per round, drawing only
 * modes that still have appearance budget and allow the current player count. For each round the
 * master client reads the mode at cur_matchs_index, picks a scene and broadcasts both through the
 * RpcPVPSetCurrentMode RPC. RpcSetCurrentMode applies a mode locally: it selects the matching
 * PVPMode component and loads the level. Team points build up through AddTeamScore until
 * IsGameOver, NextMatch moves to the next round, and EndGame clears session state so StartGame can
 * run again.
 */
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using InControl;
using System;
using System.Linq;

namespace Solvenex {
    public class PVPMgr : MonoBehaviour {
        [SerializeField]
        private List<PVPMode.PVPModeData> mode_data_list;
        /// <summary>
        /// Position in mode_list of the round being played; StartGame sets it to zero and NextMatch
        /// advances it.
        /// </summary>
        private int cur_matchs_index = 0;
        private List<GameMode> mode_list;
        private GameMode mode;
        private bool isPVPMode;

        public bool getIsPVPMode => isPVPMode;

		public int win_game_need_matchs = 3;	//需要赢得的局数

        /// <summary>
        /// Teams with no entry count as zero through GetTeamScore.
        /// </summary>
        protected Dictionary<Creature.TeamType, int> team_score;

		protected DDSystem ddSystem;

        [System.NonSerialized]
        public PVPMode pvpMode;
        
        void Start() {
            isPVPMode = false;
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            team_score = new Dictionary<Creature.TeamType, int>();
        }

        public void StartPVPMode() {
            pvpMode.StartGameMode();
        }

        public void RestartGame() {
            EndGame();
            ddSystem.RestartGame();
        }

        /// <summary>
        /// Makes StartGame and StartGameTest no-ops until EndGame clears it, so a session's mode
        /// queue is built only once.
        /// </summary>
        private bool isHadStartGame;
        public bool IsHadStartGame => isHadStartGame;  //判断游戏开始了没有，用于解决地精镜子复活无效的问题

		public void StartGame(int seed) {
            if(isHadStartGame) {
                return;
            }
            isHadStartGame = true;
            SetUpScenesList();
            mode_list = new List<GameMode>();
            cur_matchs_index = 0;
            // With win_game_need_matchs 3 and player_num 4 this gives (3-1)*4+1 = 9 rounds: if
            // four teams split the first eight rounds two each, the ninth gives someone a third
            // win.
            int mode_data_list_count = (win_game_need_matchs - 1) * GameSettingMgr.singleton.player_num + 1; //总共几局


            // In test-all mode the round count becomes a scene count: under PVE the scenes of
            // every mode are summed; otherwise only the configured mode's scenes are counted, and
            // testAllmodeTag starts the scene cycle at that mode.
            if (GameSettingMgr.singleton.isTestAllPvPMode) {
                mode_data_list_count = 0;
                foreach (var mode_data in mode_data_list) {
                    GameMode gameMode = (GameMode)mode_data_list.IndexOf(mode_data);
                    if (GameSettingMgr.singleton.gameMode == GameMode.PVE) {
                        if(mode_data.scene_list != null) {
                            mode_data_list_count += mode_data.scene_list.Count;
                        }
                    } else {
                        if (mode_data.scene_list != null && gameMode == GameSettingMgr.singleton.gameMode) {
                            testAllmodeTag = (int)gameMode;
                            mode_data_list_count += mode_data.scene_list.Count; //计算一共有几个场景,确定总局数
                            break;//一个模式测试到死
                        }
                    }
                }
            }

			// Each round draws uniformly among eligible modes and lowers the chosen mode's budget,
			// so a mode stops being drawn once its budget hits zero.
			for (var i = 0; i < mode_data_list_count; ++i) {
                List<GameMode> tmp_mode_list = new List<GameMode>();
                //计算有几个可以出现的游戏模式
                for (var j = 0; j < mode_data_list.Count; ++j) {
					if(mode_data_list[j].temp_max_appearent_times_per_game > 0 && mode_data_list[j].allowed_player_num_list.Contains(GameSettingMgr.singleton.player_num)) {
						tmp_mode_list.Add((GameMode)j);
					}
				}
				if(tmp_mode_list.Count == 0) {
					// Random.Range with int bounds excludes the maximum, so this fallback yields
					// enum values 0 to 5 and ignores budgets and player counts.
					int cur_mode = UnityEngine.Random.Range(0, 6);
                    mode_list.Add((GameMode)cur_mode);
				} else {
					int cur_mode_data_index = UnityEngine.Random.Range(0, tmp_mode_list.Count);
					GameMode cur_mode = tmp_mode_list[cur_mode_data_index];
					mode_data_list[(int)cur_mode].temp_max_appearent_times_per_game--;
					mode_list.Add(cur_mode);
				}
			}
            PlayBgm();
        }

        public void EndGame() {
            Debug.LogWarning("End PVP Game");
            // EndGameMode is called on every PVPMode component attached here, not only the active
            // one.
            pvpMode = null;
            foreach (var component in GetComponents<PVPMode>()) {
                component.EndGameMode();
            }
            isPVPMode = false;
            isHadStartGame = false;
            // Clearing the used-scene list lets scenes repeat in the next session.
            use_scene_name_list = new List<string>();
            team_score = new Dictionary<Creature.TeamType, int>();
            foreach (var mode_data in mode_data_list) {
                mode_data.Reset();
            }
		}

        /// <summary>
        /// Builds the same number of rounds as StartGame, but every round uses the configured
        /// gameMode and no budgets are touched.
        /// </summary>
        public void StartGameTest(int seed) {
            if(isHadStartGame) {
                return;
            }
            isHadStartGame = true;
            SetUpScenesList();
            mode_list = new List<GameMode>();
            cur_matchs_index = 0;
            int mode_data_list_count = (win_game_need_matchs - 1) * GameSettingMgr.singleton.player_num + 1; //总共几局
            for (var i = 0; i < mode_data_list_count; ++i) {
                mode_list.Add(GameSettingMgr.singleton.gameMode);
            }
            PlayBgm();
        }

        private void PlayBgm() {
            int rndBgmIndex = UnityEngine.Random.Range(0, 5);
            int pre_bgm_index = PlayerPrefs.GetInt("PVP_BGM_Index", 0);
            int rerollsLeft = 5;
            // The post-decrement test passes for rerollsLeft 5 down to 0, giving up to six draws
            // that try to avoid the index stored by the previous session; if all six match it, the
            // same track plays again.
            while (rerollsLeft-- >= 0) {
                rndBgmIndex = UnityEngine.Random.Range(0, 5);
                if (rndBgmIndex != pre_bgm_index) {
                    break;
                }
            }
            // Saved in PlayerPrefs, so the avoided index carries over between sessions and app
            // runs.
            PlayerPrefs.SetInt("PVP_BGM_Index", rndBgmIndex);
            if (rndBgmIndex == 0) {
                ddSystem.RpcChangeBGM(AudioCategory.sceneBGM_goblinTower.ToString());
            } else if (rndBgmIndex == 1) {
                ddSystem.RpcChangeBGM(AudioCategory.sceneBGM_courtyard.ToString());
            } else if (rndBgmIndex == 2) {
                ddSystem.RpcChangeBGM(AudioCategory.sceneBGM_cave.ToString());
            } else if (rndBgmIndex == 3) {
                ddSystem.RpcChangeBGM(AudioCategory.sceneBGM_skullDungeon.ToString());
            } else if (rndBgmIndex == 4) {
                ddSystem.RpcChangeBGM(AudioCategory.sceneBGM_demonCastle.ToString());
            }
        }

        /// <summary>
        /// mode must be set before GetModeComponent, which switches on it, and the component is
        /// initialized before the level load starts.
        /// </summary>
        public void RpcSetCurrentMode(GameMode cur_mode, string scene_name) {
            mode = cur_mode;
            GameSettingMgr.singleton.gameMode = cur_mode;
            Debug.LogWarning(mode);
            isPVPMode = true;
            GetModeComponent();
            PhotonNetwork.LoadLevel(scene_name);
        }

        /// <summary>
        /// Hands scene-entry setup to the active mode component and only logs an error when no
        /// component is selected.
        /// </summary>
        public void InitMode() {
            if (pvpMode != null) {
                pvpMode.EnterSceneInitMode();
            } else {
                Debug.LogError("Error Mode");
            }
        }
              
        /// <summary>
        /// Maps the current mode to its PVPMode component on this GameObject; if that component is
        /// not attached, GetComponent gives null and InitMode is skipped.
        /// </summary>
        private void GetModeComponent() {
            switch (mode) {
                case GameMode.PVP_Wealthy:
                    isPVPMode = true;
                    pvpMode = GetComponent<PVPWealthyMode>(); break;
                case GameMode.PVP_Survival:
                    isPVPMode = true;
                    pvpMode = GetComponent<PVPSurvivalMode>(); break;
                case GameMode.PVP_Butcher:
                    isPVPMode = true;
                    pvpMode = GetComponent<PVPButcherMode>(); break;
                case GameMode.PVP_ActiveProps:
                    isPVPMode = true;
                    pvpMode = GetComponent<PVPActivePropsMode>(); break;
                case GameMode.PVP_SameWeapon:
                    isPVPMode = true;
                    pvpMode = GetComponent<PVPSameWeaponMode>(); break;
                case GameMode.PVP_SpecialStatus:
                    isPVPMode = true;
                    pvpMode = GetComponent<PVPSpecialStatusMode>(); break;
                // A non-PVP mode leaves pvpMode as it was, and the InitMode call below then runs
                // on that value, or is skipped if nothing was set.
                default: isPVPMode = false; break;
            }
            if (pvpMode != null) {
                pvpMode.InitMode();
            }
        }

        /// <summary>
        /// Delegates to the active mode with no null check, so pvpMode must already be set.
        /// </summary>
        public float GetReviveTime() {
            return pvpMode.ReviveTime();
        }

        /// <summary>
        /// Only the master client chooses the next round; the other clients act when the RPC
        /// arrives.
        /// </summary>
        public void ChangeToNextMatchScene() {
            if (PhotonNetwork.IsMasterClient) {
                if(GameSettingMgr.singleton.isTest) {
                    isPVPMode = true;
                    string sceneName;
                    if (GameSettingMgr.singleton.isTestAllPvPMode) {
                        // The scene is computed before the RPC call because
                        // GetNextSceneTestAllMode also updates mode, which the RPC then sends.
                        sceneName = GetNextSceneTestAllMode();
                        ddSystem.photonView.RPC("RpcPVPSetCurrentMode", RpcTarget.All, mode, sceneName);
                    } else {
                        string testSceneName = PlayerPrefs.GetString("Test_SceneName");
                        ddSystem.photonView.RPC("RpcPVPSetCurrentMode", RpcTarget.All, GameSettingMgr.singleton.gameMode, testSceneName);
                    }
                    return;
                }
                // mode is assigned before GetNextScene runs because that method picks from this
                // mode's scene list; cur_matchs_index must be below mode_list.Count.
                mode = mode_list[cur_matchs_index];
                ddSystem.photonView.RPC("RpcPVPSetCurrentMode", RpcTarget.All, mode, GetNextScene());
            } 
        }

        /// <summary>
        /// Every listed team gains one point, so several teams can score in one round, and a team
        /// listed twice gains two.
        /// </summary>
        public void AddTeamScore(List<Creature.TeamType> winner_list) {
            foreach(var winner in winner_list) {
                SetTeamScore(winner, GetTeamScore(winner) + 1);
                Debug.LogWarning(winner.ToString() + " " + GetTeamScore(winner).ToString());
            }
        }

        public void NextMatch() {
            cur_matchs_index++;
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.LoadPVPScene);
        }

        /// <summary>
        /// Test-all sessions never end; otherwise the session ends as soon as any team reaches
        /// win_game_need_matchs.
        /// </summary>
        public bool IsGameOver() {
            if (GameSettingMgr.singleton.isTestAllPvPMode) { return false; }
            foreach(var score in team_score.Values) {
                if(score >= win_game_need_matchs) {
                    return true;
                }
            }
            return false;
        }

        public Creature.TeamType GetWinnerTeam() {
            int max_score = -1;
            Creature.TeamType max_score_team = Creature.TeamType.Team_1;
            foreach (var team_type in team_score.Keys){
                int score = team_score[team_type];
                // The strict comparison keeps the first team met in dictionary order when scores
                // tie; with no scores at all, Team_1 is returned.
                if (score > max_score) {
                    max_score = score;
                    max_score_team = team_type;
                }
            }
            Debug.LogWarning(max_score_team.ToString() + " " + GetTeamScore(max_score_team).ToString());
            return max_score_team;
        }

        #region TeamScore
        private void SetTeamScore(Creature.TeamType team_type, int score){
            if (team_score.ContainsKey(team_type)){
                team_score[team_type] = score;
            }else{
                team_score.Add(team_type,score);
            }
        }

        public int GetTeamScore(Creature.TeamType team_type){
            if (team_score.ContainsKey(team_type)){
                return team_score[team_type];
            }
            return 0;
        }
        #endregion

        bool isSetUpScenesList = false;
        /// <summary>
        /// Runs once per component lifetime because EndGame does not reset the flag, and the flag
        /// is set before reading, so a failed read is not attempted again.
        /// </summary>
        private void SetUpScenesList() {
            if (isSetUpScenesList) { return; }
            isSetUpScenesList = true;
            // The JSON object maps GameMode names to arrays of scene names; Enum.Parse throws on a
            // key that is not a GameMode name.
            var dict = Json.Deserialize(SolvenexTextReader.readTxt("PVPSceneList")) as Dictionary<string, object>;
            if (dict == null) {
                Debug.LogError("scene dict is null");
                return;
            }
            List<string> scene_list;
            foreach (var mode_tag in dict.Keys) {
                scene_list = new List<string>();
                SetHolderScenes(scene_list, dict[mode_tag] as List<object>);
                GameMode cur_game_mode = (GameMode)Enum.Parse(typeof(GameMode), mode_tag);
                mode_data_list[(int)cur_game_mode].scene_list = new List<string>(scene_list);
            }
        }

        /// <summary>
        /// Appends each source entry, cast to string, unless already present, so duplicates are
        /// dropped and first-seen order is kept.
        /// </summary>
        private void SetHolderScenes(List<string> scenes_list_to, List<object> scenes_list_source) {
            foreach (var scene in scenes_list_source) {
                if (!scenes_list_to.Contains((string)scene)) {
                    scenes_list_to.Add((string)scene);
                }
            }
        }

        //发送rpc前获取正确的场景名称
        List<string> use_scene_name_list;
        string GetNextScene() {
            // A stored test scene name is used once and then cleared, so later rounds fall back to
            // random picks.
            string sceneName = PlayerPrefs.GetString("Test_SceneName", "");
            if (GameSettingMgr.singleton.isTest && sceneName != "") {
                PlayerPrefs.SetString("Test_SceneName", "");
                return sceneName;
            }
            if(use_scene_name_list == null) {
                use_scene_name_list = new List<string>();
            }
            List<string> scene_list = mode_data_list[(int)mode].scene_list;
            int cur_num = 5;
            string scene_name = "";
            // Up to five random draws look for a scene not yet used this session; with three
            // scenes and two used, each draw has a one-in-three chance.
            while (cur_num-- > 0) {
                int index = UnityEngine.Random.Range(0, scene_list.Count);
                if (!use_scene_name_list.Contains(scene_list[index])) {
                    scene_name = scene_list[index];
                    use_scene_name_list.Add(scene_name);
                    break;
                }
            }
            // If all draws hit used scenes, any scene is returned and it is not recorded as used.
            if(scene_name == "") {
                int index = UnityEngine.Random.Range(0, scene_list.Count);
                scene_name = scene_list[index];
            }
            return scene_name;
        }

        /// <summary>
        /// Together these form a cursor for test-all mode: the mode index and the scene position
        /// within that mode's list.
        /// </summary>
        int testAllmodeTag = 0;
        int testAllNumTag = 0;
        string GetNextSceneTestAllMode() {
            List<string> scene_list = mode_data_list[testAllmodeTag].scene_list;
            // Once the cursor passes the end of a mode's list it moves to the next mode, wrapping
            // from 5 back to 0; with mode 2 holding three scenes, calls return its scenes 0, 1 and
            // 2, then mode 3's scene 0.
            if (testAllNumTag >= scene_list.Count) {
                testAllNumTag = 0;
                testAllmodeTag++;
                if(testAllmodeTag > 5) {
                    testAllmodeTag = 0;
                }
                scene_list = mode_data_list[testAllmodeTag].scene_list;
            }
            mode = (GameMode)testAllmodeTag;
            GameSettingMgr.singleton.gameMode = mode;
            Debug.LogWarning(mode);
			return scene_list[testAllNumTag++];
        }
    }
}
