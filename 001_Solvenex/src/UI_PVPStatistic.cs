/*
 * Fills one UI_PVPPersonalStatistic panel per player slot with appearance and team score, animates
 * the round's winners, then coordinates clients through UIMessageRpcReceiver events addressed to
 * obj_path. Each client reports the end of its animation to the master. The master counts reports,
 * including for players who leave, and once every remaining player has reported it tells all
 * clients what to do next. If pvpMgr says the game is over they show the continue/back menu;
 * otherwise they start the next match. Menu choices come from key input through the observer
 * subscription or from pointer calls; Continue is broadcast, while Back to menu stays local.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex
{
    public class UI_PVPStatistic : MonoBehaviour, Observer, IInRoomCallbacks
    {
        private TextMeshProUGUI statistic_text;
        public List<UI_PVPPersonalStatistic> personalStatistic_list;

        private DDSystem ddSystem;


        public List<GameObject> menuList;
        private int menu_count;
        private int m_index;


		public Transform bottom;

        /// <summary>
        /// Receiver name placed on every UI event sent from here. The callbacks are named by the
        /// strings in method_name, and AnimOverCallBack and ContiunesCallBack are reached only that
        /// way, so renaming them means changing those strings too.
        /// </summary>
        private const string obj_path = "UI_Root/PVP_StatisticsUI";
        /// <summary>
        /// Master-only count of clients that have finished the results animation.
        /// </summary>
        private int showAnimOverNum = 0;

        // Use this for initialization
        void Start()
        {
            if (statistic_text == null)
            {
                // Looked up by child name only if it was not already set.
                statistic_text = transform.Find("statistic_text").GetComponent<TextMeshProUGUI>();
            }
            statistic_text.text = UITextCtrl.Instance.statistics_str[GameSettingMgr.singleton.language];


            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();


            menu_count = menuList.Count;
            ResetMenu();

            // Registers for room callbacks such as OnPlayerLeftRoom; removed again in OnDestroy.
            PhotonNetwork.AddCallbackTarget(this);
        }

        public void Show()
        {
            List<int> valid_list = new List<int>();
            int max_index = -1;
            foreach (var hero in ddSystem.heros)
            {
                int player_index = hero.PlayerIndex;
                if (GameType.OnlineMutilPlayer == GameSettingMgr.singleton.gameType)
                {
                    // Online, the appearance seed comes from the player info of the hero's owner;
                    // locally, it comes from the seed list by player index. Either way, the score
                    // shown is the hero's team score.
                    personalStatistic_list[player_index].ShowPlayer(
                        PunGameLobbyCtrl.GetPlayerInfo_PlayerSeed(hero.OwnerPlayer.ActorNumber),
                        ddSystem.pvpMgr.GetTeamScore(hero.MyTeamType));
                }
                else
                {
                    personalStatistic_list[player_index].ShowPlayer(
                        GameSettingMgr.singleton.player_seed_list[player_index],
                        ddSystem.pvpMgr.GetTeamScore(hero.MyTeamType));
                }

                valid_list.Add(player_index);
                if (player_index > max_index)
                {
                    max_index = player_index;
                }
            }

            // Fills gaps: a slot index up to the highest used one with no hero still gets a panel,
            // using the local seed list and casting the index to a team. Example: heroes at 0 and
            // 2 make panel 1 use player_seed_list[1] and team 1, and panels 3 and up are hidden.
            for (int i = 0; i <= max_index; i++)
            {
                if (!valid_list.Contains(i))
                {
                    personalStatistic_list[i].ShowPlayer(GameSettingMgr.singleton.player_seed_list[i],
                            ddSystem.pvpMgr.GetTeamScore((Creature.TeamType)i));
                }
            }

            for (int i = max_index + 1; i < personalStatistic_list.Count; i++)
            {
                personalStatistic_list[i].Hide();
            }

            StartCoroutine(ShowAnim());
        }

        private IEnumerator ShowAnim()
        {
            yield return new WaitForSeconds(2);
            // Winning teams of the round just played; every hero on one of them gets an icon.
            List<Creature.TeamType> winner_list = ddSystem.pvpMgr.pvpMode.GetWinnerTeam();

            foreach (var hero in ddSystem.heros)
            {
                if (winner_list.Contains(hero.MyTeamType))
                {
                    int player_index = hero.PlayerIndex;
                    personalStatistic_list[player_index].AddScore();
                }
            }

            yield return new WaitForSeconds(2);
            // pvpMgr's team scores are raised only after the icon animation, and IsGameOver is
            // read after that, so it sees this round's points.
            ddSystem.pvpMgr.AddTeamScore(winner_list);

            if (ddSystem.pvpMgr.IsGameOver())
            {
                // Only the first hero found on the overall winning team gets the winner label.
                Creature.TeamType game_winner = ddSystem.pvpMgr.GetWinnerTeam();

                foreach (var hero in ddSystem.heros)
                {
                    if (game_winner == hero.MyTeamType)
                    {
                        int player_index = hero.PlayerIndex;
                        personalStatistic_list[player_index].ShowWinner();
                        break;
                    }
                }


                yield return new WaitForSeconds(2);

                Vector3 pos = bottom.localPosition;
                // Slides the bottom panel up at 400 units per second until its y reaches 0; the
                // last step may carry it slightly past 0.
                float speed = 400;
                while (true)
                {
                    pos = bottom.localPosition;
                    pos.y += speed * Time.deltaTime;
                    bottom.localPosition = pos;

                    if (pos.y >= 0)
                    {
                        break;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                yield return new WaitForSeconds(1);
            }


            //向服务器发送一个事件  通知客户端显示动画已经结束
            UICallMethodEventMessage evet = new UICallMethodEventMessage();
            evet.method_name = "ShowAnimOverCallBack";
            evet.receiver_name = obj_path;
            // Sent to the master only; each client sends one report after its own animation ends.
            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.MasterClient, evet);

        }

        //RPC of server
        private void ShowAnimOverCallBack(UICallMethodEventMessage evet)
        {
            // Master side: counts reports and, once the count reaches the current number of
            // players in the room, broadcasts AnimOverCallBack with the game-over flag to every
            // client. The event argument is never read, which is why OnPlayerLeftRoom can pass
            // null.
            showAnimOverNum++;
            if (showAnimOverNum >= PhotonNetwork.PlayerList.Length)
            {
                UICallMethodEventMessage anim_over = new UICallMethodEventMessage();
                anim_over.method_name = "AnimOverCallBack";
                anim_over.receiver_name = obj_path;
                anim_over.bool_para = ddSystem.pvpMgr.IsGameOver();
                UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, anim_over);



            }
        }

        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            // When the remaining players have all reported already, the lower threshold is met now.
            if (PhotonNetwork.IsMasterClient && showAnimOverNum > 0 && showAnimOverNum == PhotonNetwork.PlayerList.Length)
            {
                // Example: three players, two have reported, and the third leaves. The list now
                // has 2 and the count is 2, so the count drops to 1, and the call below raises it
                // back to 2 and fires the broadcast. If no one has reported yet, nothing happens
                // here.
                showAnimOverNum--;
                ShowAnimOverCallBack(null);
            }
        }

        /// <summary>
        /// Empty members required by IInRoomCallbacks.
        /// </summary>
        public void OnPlayerEnteredRoom(Player newPlayer) { }
        public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
        public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps) { }
        public void OnMasterClientSwitched(Player newMasterClient) { }

        //Revice on client
        private void AnimOverCallBack(UICallMethodEventMessage evet)
        {
            // Game over: enable the menu and route key presses to onNotify through the Listener
            // input layer. Otherwise every client moves straight on to the next match.
            if (evet.bool_para)
            {

                ddSystem.menuInputCtrl.SetMenuButtom();
                InputListeningSub.GetInstance().addObserver(this);
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
            }
            else
            {
                ddSystem.pvpMgr.NextMatch();
            }
        }

        public void HandleInput(InputController.KeyType input)
        {
            // Cleared once a choice is made, so later keys and pointer events are ignored.
            if (!isCanInput)
            {
                return;
            }

            switch (input)
            {
                case InputController.KeyType.Left:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        // Wraps from the first entry to the last; other values step back by one.
                        // With two entries, 0 becomes 1 and 1 becomes 0.
                        if (m_index == 0)
                        {
                            m_index = menu_count - 1;
                        }
                        else
                        {
                            m_index = (m_index -= 1) % menu_count;
                        }

                        ShowSelectItem();
                        break;
                    }

                case InputController.KeyType.Right:
                    {

                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        // Steps forward and wraps from the last entry back to 0.
                        m_index = (m_index += 1) % menu_count;
                        ShowSelectItem();
                        break;
                    }

                case InputController.KeyType.PickUp:
                    {

                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                        ComfirmItem();
                        break;
                    }
            }
        }
        /// <summary>
        /// Called from Start, so the first entry is selected when the screen appears.
        /// </summary>
        private void ResetMenu()
        {
            m_index = 0;
            ShowSelectItem();

            ChangeLanguage();
        }
        private void ChangeLanguage()
        {
            // Expects at least two menu entries; each entry's label is taken from the entry itself
            // or one of its parents.
            menuList[0].GetComponentInParent<TextMeshProUGUI>().text = UITextCtrl.Instance.continues_str[GameSettingMgr.singleton.language];
            menuList[1].GetComponentInParent<TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// Only the selected entry's object is active, so these objects act as the selection
        /// highlight.
        /// </summary>
        private void ShowSelectItem()
        {
            for (int i = 0; i < menu_count; i++)
            {
                if (i == m_index)
                {
                    menuList[i].SetActive(true);
                }
                else
                {
                    menuList[i].SetActive(false);
                }
            }
        }
        private void ComfirmItem()
        {
            // The input layer is switched off before the choice runs, even for an index that has
            // no action.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            switch (m_index)
            {
                case 0:
                    {
                        Contiunes();
                    }
                    break;
                case 1:
                    {
                        BackToMenu();
                    }
                    break;
                default:
                    {

                    }
                    break;

            }



        }

        /// <summary>
        /// These flags make Continue and Back mutually exclusive on this client. Once continue has
        /// run, BackToMenu returns early, and once Back is chosen, incoming continue events are
        /// ignored.
        /// </summary>
        bool isHadContiunes = false;
        bool isBackToMenu = false;
        private void Contiunes()
        {
            isCanInput = false;
            UICallMethodEventMessage evet = new UICallMethodEventMessage();
            evet.receiver_name = obj_path;
            evet.method_name = "ContiunesCallBack";
            // Broadcast to every client, this one included, so all clients run ContiunesCallBack
            // and leave for the next PVP scene together.
            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evet);
        }

        private void ContiunesCallBack(UICallMethodEventMessage evet)
        {
            // A client that already chose Back to menu stays on that path and ignores the
            // broadcast.
            if (isBackToMenu)
            {
                return;//已经选择过返回菜单了
            }
            if (isHadContiunes)
            {
                // Repeated continue events, such as two players both pressing it, are handled only
                // once.
                return;//已经选择过下一轮了
            }
            isHadContiunes = true;


            GameObject oldStage = GameObject.Find("stage");
            if (oldStage)
            {
                // The stage object is kept across the coming scene load; the stage list objects
                // are destroyed before the scene cover starts.
                DontDestroyOnLoad(oldStage);
            }
            
            ddSystem.stageCtrl.DestroyStageListObj();
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.StartPVPMode);
        }



        /// <summary>
        /// Mutes all audio, keeps the stage object and clears the stage list objects, waits half a
        /// second, then restores audio. On the master only, it then asks for the scene change.
        /// </summary>
        private IEnumerator DelayChangeScene(SceneChange.LoadScene scene)
        {
            AudioListener.volume = 0;
            ddSystem.audioMgr.SetAllSoundEffectIsMute(true);


            DontDestroyOnLoad(GameObject.Find("stage"));
            ddSystem.stageCtrl.DestroyStageListObj();
            yield return new WaitForSeconds(0.5f);

         
            AudioListener.volume = 1;
            ddSystem.audioMgr.SetAllSoundEffectIsMute(false);

            if (PhotonNetwork.IsMasterClient)
            {
                UIMgr.Instance.sceneChange.ChangeSceneOnServer(scene);
            }

        }

        private void BackToMenu()
        {
            if (isHadContiunes)
            {
                return;
            }
            isBackToMenu = true;
            isCanInput = false;

            // Unlike Continue, this is local only; no event is sent to other clients.
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }

        private bool isCanInput = true;
        public void MenuOver(int index)
        {
            if (!isCanInput)
            {
                return;
            }

            // Pointer hover: the change sound plays only when the selection actually moves.
            if (m_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            }
            m_index = index;
            ShowSelectItem();
        }

        public void MenuClick(int index)
        {
            if (!isCanInput)
            {
                return;
            }

            // Pointer click follows the same path as the PickUp key: select the entry, then
            // confirm it.
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
            m_index = index;
            ShowSelectItem();
            ComfirmItem();
        }

        public void onNotify(ObEvent obEvent)
        {
            // Only button presses are handled; the event object is cast to InputListeningData.
            if (obEvent.type == ObEventType.ButtomWasPressed)
            {
                InputListeningData data = (InputListeningData)obEvent.obj;
                HandleInput(data.input_key);
            }
        }

        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }

        void OnDestroy()
        {
            // Undoes both registrations, so the destroyed screen gets no more room or input
            // callbacks.
            PhotonNetwork.RemoveCallbackTarget(this);
            ClearSelfFromSub();
        }
    }
}
