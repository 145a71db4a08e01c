/*
 * Runs the online lobby screen: it measures ping to two separate sets of Photon regions, picks and
 * connects to a region, joins the lobby to fill the room list, and then turns menu input into
 * quick-join, create, join, refresh and region-change requests. Key events arrive through onNotify
 * from InputListeningSub, while Photon results arrive through delegates that
 * RegisterPhotonCallBack assigns on PunGameLobbyCtrl and through OnRegionListReceived. The flag
 * isCanInput gates all input, and isSubMenuInput together with current_index decides which panel
 * receives a key. Start fills the dropdown from cached pings, CheckServerPing runs the live
 * measurement, and Show and Hide attach and detach the input observer and the Photon delegates.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using System;
using Hunter;
using MiniJSON;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Solvenex
{
    /// <summary>
    /// Acts as an Observer so InputListeningSub can push key events to it, and as an
    /// IConnectionCallbacks target so Photon delivers the region list to OnRegionListReceived; the
    /// remaining connection callbacks are empty.
    /// </summary>
    public class UIGameLobby : MonoBehaviour, Observer, IConnectionCallbacks
    {
        /// <summary>
        /// Hide moves the panel to this far position rather than deactivating it, so the GameObject
        /// stays active and its coroutines keep running; Show moves it back to tar_pos.
        /// </summary>
        [SerializeField] private Vector3 far_pos = new Vector3(-10000, 0, 0);
        [SerializeField] private Vector3 tar_pos = Vector3.zero;
        /// <summary>
        /// Indexed by current_index. ChangeLanguage and Confirm treat entries 0 to 7 as server
        /// list, quick co-op, quick arena, create room, join room, refresh, recent players and
        /// back, so at least eight entries are required. Each entry is a highlight object whose
        /// parent carries the label and a TextColorTransition.
        /// </summary>
        [SerializeField] public List<GameObject> menu_list;

        [SerializeField] public Hunter.UI.Dropdown server_dropdown;
        /// <summary>
        /// Target character width of one dropdown row; AddRegionData pads the region name with
        /// spaces up to this width, minus six characters kept for the ping text.
        /// </summary>
        [SerializeField] public int dropdown_text_num = 20;

        [SerializeField] public RectTransform grid;
        TextMeshProUGUI tips_text;
        [SerializeField] public GameObject tips_obj;
        TextMeshProUGUI room_list_text;

        /// <summary>
        /// Index into menu_list of the highlighted main menu item; in sub-menu mode it also names
        /// the panel that receives input (0 server list, 3 create, 4 room list or join, 6 recent
        /// players).
        /// </summary>
        private int current_index;
        private int menu_count;
        /// <summary>
        /// Master input gate. Every waiting step and every tip sets it false, and HideTips,
        /// ShowTipsTimer and the end of CheckTheBestRegion set it true again.
        /// </summary>
        private bool isCanInput = true;
        private DDSystem ddSystem;

        /// <summary>
        /// Parallel to avliable_region_list: entry i is the localized name of region code i, and
        /// dropdown option i shows that same region, so GetChoiceRegion and SetBestRegion can
        /// convert between dropdown index and code.
        /// </summary>
        private List<string> region_name_list;
        private bool isServer = false;
        private List<string> avliable_region_list;
        /// <summary>
        /// Region code that the next connection uses. The ping pass, the saved preference, a
        /// dropdown change or JoinRoom with a region can each set it.
        /// </summary>
        private string bestRegion;
        /// <summary>
        /// Cached ping summary handed to PingMinimumOfRegions and replaced by SummaryToCache each
        /// time a ping pass finishes.
        /// </summary>
        private string _previousSummary = string.Empty;
        /// <summary>
        /// Set by ConnectedToServer; OnPhoton_ConnectedToMaster goes on to create or join a room
        /// only when this is true.
        /// </summary>
        private bool isJoinRoom;
        /// <summary>
        /// True while a second-level panel (server dropdown, create room, room list or join panel,
        /// recent players) owns the input instead of the main menu.
        /// </summary>
        private bool isSubMenuInput;

        private UILobbyRoomList lobbyRoomList;
        private UICreateRoom uiCreateRoom;
        private UIJoinRoom uiJoinRoom;
        private UIRecentPlayer uiRecentPlayer;
        /// <summary>
        /// Set by PingMinimumOfRegionsCallback; CheckTheBestRegion clears it before each ping pass
        /// and polls it every frame.
        /// </summary>
        private bool _isPingComplete;
        /// <summary>
        /// Size of the scroll window over the server rows; the visible window is tracked as
        /// server_select_top_index to server_select_bottom_index, with bottom equal to top plus
        /// this value.
        /// </summary>
        private int server_select_row_num = 3;
        private string room_name = "";

        /// <summary>
        /// When true, failures to connect, create or join are reported through the offline* actions
        /// instead of tips or a return to the main menu.
        /// </summary>
        private bool isShowInOfflineUI = false;
        public Action<string> offlineUIJoinError;
        public Action offlineUIConnectedError;
        public Action offlineUICreateError;
        /// <summary>
        /// While true, OnPhoton_ConnectionFail only raises pingServerError, which the waiting loops
        /// poll so they can end early instead of leaving the scene.
        /// </summary>
        private bool isPinging;
        private bool pingServerError;
        /// <summary>
        /// Stored so that the 60 second watchdog can be stopped once the measurement succeeds or an
        /// error path takes over.
        /// </summary>
        private IEnumerator CheckPingTimer_IE;

        /// <summary>
        /// Guards against starting GetRoomListTimer twice; CheckTheBestRegion and ResetServerTimer
        /// wait until it drops back to false.
        /// </summary>
        private bool isGetRoomList;
        /// <summary>
        /// Inside menu 4, chooses between the join-room panel (true) and the room list (false) as
        /// the receiver of input.
        /// </summary>
        private bool isJoinRoomUIInput;
        /// <summary>
        /// Row highlighted by keyboard navigation in the open server dropdown;
        /// cur_server_selected_index below holds the committed choice that OnServerChange restores
        /// when a change is rejected.
        /// </summary>
        private int cur_server_selecting_index;
        private int server_select_top_index;
        private int server_select_bottom_index;
        private int total_server_num;
        private int cur_server_selected_index;
        private Hunter.UI.Toggle[] serverItemList;
        private UnityEngine.UI.Scrollbar server_list_scroll_bar;
        private bool isPrivate;
        private int mode_index;
        private bool isCreatingRoom;
        /// <summary>
        /// Together with isCreatingRoom, this lets OnPhoton_DisconnectFromPhoton choose between the
        /// join-failed and create-failed messages.
        /// </summary>
        private bool m_isJoiningRoom;
        private bool isQuickJoin;
        /// <summary>
        /// One-shot latch; once set, ErrorBackToMainMenu ignores every later call, and nothing in
        /// this class clears it.
        /// </summary>
        private bool isHadBackToMainMenu;
        public bool IsCanInput
        {
            get { return isCanInput; }
            set { isCanInput = value; }
        }
        /// <summary>
        /// 二级菜单是否有输入
        /// </summary>
        public bool IsSubMenuInput { get { return isSubMenuInput; } }

        /// <summary>
        /// Hold-repeat timing for ButtomIsPressed. The repeat interval starts at 0.2 s and shrinks
        /// by ten percent after each repeat down to 0.05 s, for example 0.2, 0.18, 0.162 and so on.
        /// </summary>
        private float pressed_timer;
        private float pressed_time = 0.2f;

        /// <summary>
        /// Set by the max-CCU callback and read by ResetServerTimer to choose between the
        /// server-full and connect-failed messages.
        /// </summary>
        bool isServerFulled;
        // Use this for initialization
        void Start()
        {
            // Looks up the children by path, so the panel needs child objects with these exact
            // names and components, or Start throws a NullReferenceException.
            lobbyRoomList = transform.Find("room_list").GetComponent<UILobbyRoomList>();
            uiCreateRoom = transform.Find("create_room_tips").GetComponent<UICreateRoom>();
            uiJoinRoom = transform.Find("join_room_tips").GetComponent<UIJoinRoom>();

            room_list_text = transform.Find("room_list/room_list_text").GetComponent<TextMeshProUGUI>();
            tips_text = transform.Find("tips/tips_text").GetComponent<TextMeshProUGUI>();
            uiRecentPlayer = transform.Find("RecentPlayer").GetComponent<UIRecentPlayer>();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // The dropdown listeners route hide, highlight change, value change and click into
            // this class; onHide is what takes input back from the server list.
            ddSystem.menuInputCtrl.SetMenuButtom();
            menu_count = menu_list.Count;
            server_dropdown.onHide.AddListener(OnServerDropdownHide);
            server_dropdown.OnSelectingIndexChanged.AddListener(OnSelectingServerItemChange);
            server_dropdown.onValueChanged.AddListener(OnServerChange);
            server_dropdown.onClick.AddListener(OnServerDownListClick);
            current_index = 0;
            // Input stays off until Show or the end of a ping pass turns it on.
            isCanInput = false;

            // Order matters: index i here must match region_name_list[i] and dropdown option i,
            // and region codes outside this list get no dropdown row.
            avliable_region_list = new List<string>()
            {
                "eu",
                "us",
                "asia",
                "usw",
                "sa",
                "cn",
                "jp",
                "au"
            };

            // Each name is picked by the current language index, in the same order as the codes
            // above.
            region_name_list = new List<string>()
            {
                UITextCtrl.Instance.region_eu_str[GameSettingMgr.singleton.language],
                UITextCtrl.Instance.region_use_str[GameSettingMgr.singleton.language],
                UITextCtrl.Instance.region_asia_str[GameSettingMgr.singleton.language],
                UITextCtrl.Instance.region_usw_str[GameSettingMgr.singleton.language],
                UITextCtrl.Instance.region_sa_str[GameSettingMgr.singleton.language],
                UITextCtrl.Instance.region_cn_str[GameSettingMgr.singleton.language],
                UITextCtrl.Instance.region_jp_str[GameSettingMgr.singleton.language],
                UITextCtrl.Instance.region_au_str[GameSettingMgr.singleton.language],
            };

            PunGameLobbyCtrl.isForPing = true;
            // Fills the dropdown from cached pings so the server list has values before any live
            // measurement; ChangeLanguage then labels the menu.
            ReadLocalPingData();
            ChangeLanguage();
        }

        private void OnEnable()
        {
            // Registering with the networking client is what makes OnRegionListReceived fire
            // during a ping pass; OnDisable removes it again.
            PhotonNetwork.NetworkingClient.AddCallbackTarget(this);
        }

        private void OnDisable()
        {
            PhotonNetwork.NetworkingClient.RemoveCallbackTarget(this);
        }

        /// <summary>
        /// Writes the localized label into the parent of each of the first eight menu entries and
        /// into the room list title; it does not re-label the region names already in the dropdown.
        /// </summary>
        private void ChangeLanguage()
        {
            menu_list[0].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.server_list_str[GameSettingMgr.singleton.language];
            menu_list[1].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.quick_join_coop_str[GameSettingMgr.singleton.language];
            menu_list[2].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.quick_join_arena_str[GameSettingMgr.singleton.language];
            menu_list[3].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.create_room_str[GameSettingMgr.singleton.language];
            menu_list[4].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.join_room_str[GameSettingMgr.singleton.language];
            menu_list[5].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.refresh_str[GameSettingMgr.singleton.language];
            menu_list[6].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.recent_player_str[GameSettingMgr.singleton.language];
            menu_list[7].transform.parent.GetComponentInChildren<TextMeshProUGUI>().text = UITextCtrl.Instance.back_str[GameSettingMgr.singleton.language];
            room_list_text.text = UITextCtrl.Instance.room_list_str[GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// Makes the lobby the active screen: input on, key observer and Photon delegates attached,
        /// and the highlight shown on current_index. Hide undoes all of these and clears the
        /// request flags.
        /// </summary>
        public void Show()
        {
            isShowInOfflineUI = false;
            transform.localPosition = tar_pos;
            isSubMenuInput = false;
            isCanInput = true;
            InputListeningSub.GetInstance().addObserver(this);
            RegisterPhotonCallBack();
            ShowSelected();
        }
        public void Hide()
        {
            transform.localPosition = far_pos;
            HideTips();
            InputListeningSub.GetInstance().removeObserver(this);
            UnRegisterPhotonCallBack();
            // Clears the highlight of the item the lobby was left on, so it does not show when the
            // panel comes back.
            GameObject ori_obj = menu_list[current_index];
            if (ori_obj != null)
            {
                TextColorTransition textColor = ori_obj.GetComponentInParent<TextColorTransition>();
                if (textColor != null)
                    textColor.HideSelected();
            }
            isCanInput = false;
            // Clears every in-flight request flag, so a later Show does not resume a quick join,
            // creation or ping that was pending at hide time.
            isQuickJoin = false;
            isJoinRoom = false;
            isServer = false;
            isCreatingRoom = false;
            isGetRoomList = false;
            isPinging = false;
            m_isJoiningRoom = false;
        }

        /// <summary>
        /// Lets another screen drive Photon actions through this object: the Photon delegates are
        /// attached but the key observer is not, input stays off, and failures go to the offline*
        /// actions.
        /// </summary>
        public void ShowInOfflineUI()
        {
            isSubMenuInput = false;
            isCanInput = false;
            isShowInOfflineUI = true;
            RegisterPhotonCallBack();
            ShowSelected();

            isJoinRoom = false;
            isQuickJoin = false;
        }


        public bool IsPinging { get { return isPinging; } }
        /// <summary>
        /// Starts the live region measurement. The disconnect timeout is given in milliseconds, so
        /// 10 * 1000 is ten seconds; isPinging makes connection failures set pingServerError
        /// instead of leaving the lobby.
        /// </summary>
        public void CheckServerPing()
        {

            PhotonNetwork.NetworkingClient.LoadBalancingPeer.DisconnectTimeout = 10 * 1000;
            StartCoroutine(CheckTheBestRegion());

            isCanInput = false;
            isPinging = true;
            UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.connecting_server_str[GameSettingMgr.singleton.language], Color.yellow);
            CheckPingTimer_IE = CheckPingTimer();
            StartCoroutine(CheckPingTimer_IE);
        }

        /// <summary>
        /// Watchdog: unless CheckTheBestRegion or ErrorBackToMainMenu stops it first, it sends the
        /// player back to the main menu after 60 seconds.
        /// </summary>
        private IEnumerator CheckPingTimer()
        {
            yield return new WaitForSeconds(60);
            ErrorBackToMainMenu(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language]);
        }

        /// <summary>
        /// Measures both region sets one after the other, chooses a region from the results and the
        /// saved preference, connects to it, publishes the rows into the dropdown, saves the
        /// results and joins the lobby. Each pass waits on _isPingComplete or pingServerError, so a
        /// hang is cut off only by the 60 second watchdog.
        /// </summary>
        private IEnumerator CheckTheBestRegion()
        {
            // wait for regions, ping them and then connect to the best region
            yield return new WaitForEndOfFrame();

            server_dropdown.ClearOptions();
            Debug.LogWarning("CheckTheBestRegion ,bestRegion : " + bestRegion + " , data region : " + GameDataPersistance.GetBestRegion());
            // Placeholder rows, one per known region, so AddRegionData can write by index and the
            // dropdown order always follows avliable_region_list.
            List<string> data_list = new List<string>();
            for (int i = 0; i < avliable_region_list.Count; i++)
            {
                data_list.Add("");
            }

            Dictionary<string, int> ping_data = new Dictionary<string, int>();
            // The value 4000 marks a set that was not measured or whose pass failed; GetChinaPing
            // and GetForeignPing return it on error, and the checks below compare against it.
            int china_ping = 4000;

            int other_ping = 4000;
            // Fallback codes used when a pass fails before a best region could be read.
            string other_best_region = "usw";
            string china_best_region = "cn";

            {
                // china
                if (!PunGameLobbyCtrl.IsChinaRegion(bestRegion))
                {
                    Debug.LogWarning("Start Ping China Server");
                    // The true argument is used for the China pass and false for the other pass;
                    // the region list that comes back triggers OnRegionListReceived, which starts
                    // the pings.
                    PunGameLobbyCtrl.ConnectToPhotonForPing(true);
                    _isPingComplete = false;

                    // wait for complete
                    while (!_isPingComplete)
                    {
                        if (pingServerError)
                            break;
                        yield return new WaitForEndOfFrame();
                    }

                    // BestRegion is only read when the wait did not end on pingServerError. In that
                    // case the ping value itself is replaced by 4000 in GetChinaPing.
                    china_best_region = pingServerError ? china_best_region : PhotonNetwork.NetworkingClient.RegionHandler.BestRegion.Code;
                    china_ping = GetChinaPing(data_list, ping_data);
                    Debug.LogWarning("china_ping : " + china_ping + " china_best_region :  " + china_best_region);

                    // The name server connection must be fully closed, as reported by
                    // isDisConnectFromPhoton, before the second pass can connect.
                    PunGameLobbyCtrl.DisconnectFromNameServer();

                    while (!PunGameLobbyCtrl.isDisConnectFromPhoton)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    // other
                    Debug.LogWarning("Start Ping foreign Server");

                    // Cleared so that a failure in the first pass does not end the second pass's
                    // wait loop at once.
                    pingServerError = false;
                    PunGameLobbyCtrl.ConnectToPhotonForPing(false);
                    _isPingComplete = false;

                    // wait for complete
                    while (!_isPingComplete)
                    {
                        if (pingServerError)
                            break;
                        yield return new WaitForEndOfFrame();
                    }

                    other_best_region = pingServerError ? other_best_region : PhotonNetwork.NetworkingClient.RegionHandler.BestRegion.Code;
                    other_ping = GetForeignPing(data_list, ping_data);
                    Debug.LogWarning("other ping : " + other_ping +  " other_best_region :  " + other_best_region);

                }
                else
                {
                    // other
                    Debug.LogWarning("Start Ping foreign Server");
                    PunGameLobbyCtrl.ConnectToPhotonForPing(false);
                    _isPingComplete = false;

                    // wait for complete
                    while (!_isPingComplete)
                    {
                        if (pingServerError)
                            break;
                        yield return new WaitForEndOfFrame();
                    }

                    other_best_region = pingServerError ? other_best_region : PhotonNetwork.NetworkingClient.RegionHandler.BestRegion.Code;
                    other_ping = GetForeignPing(data_list, ping_data);

                    PunGameLobbyCtrl.DisconnectFromNameServer();

                    while (!PunGameLobbyCtrl.isDisConnectFromPhoton)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    Debug.LogWarning("other ping : " + other_ping +  " other_best_region :  " + other_best_region);


                    // china
                    Debug.LogWarning("Start Ping China Server");

                    // Cleared so that a failure in the first pass does not end this pass's wait
                    // loop at once.
                    pingServerError = false;
                    PunGameLobbyCtrl.ConnectToPhotonForPing(true);
                    _isPingComplete = false;

                    // wait for complete
                    while (!_isPingComplete)
                    {
                        if (pingServerError)
                            break;
                        yield return new WaitForEndOfFrame();
                    }

                    china_best_region = pingServerError ? china_best_region : PhotonNetwork.NetworkingClient.RegionHandler.BestRegion.Code;
                    china_ping = GetChinaPing(data_list, ping_data);
                    Debug.LogWarning("china_ping : " + china_ping + " china_best_region :  " + china_best_region);
                }
            }

            Debug.LogWarning("China ping : " + china_ping + " , other_ping : " + other_ping);
            // Picks the set with the lower best ping, and a tie goes to the other set. For
            // example, china_ping 4000 and other_ping 120 select other_best_region.
            if (china_ping < other_ping)
            {
                bestRegion = china_best_region;
            }
            else
            {
                bestRegion = other_best_region;
            }

            // A saved preference that is a known region code overrides the measured choice; the
            // stored value "none" means nothing was saved.
            if (GameDataPersistance.GetBestRegion() != "none")
            {
                string last_best = GameDataPersistance.GetBestRegion();
                if (avliable_region_list.Contains(last_best))
                {
                    bestRegion = last_best;
                }
            }

            if (bestRegion == "none")
            {
                bestRegion = "cn";
            }

            // Both passes failed, so no region can be used: the lobby reports a connect error and
            // the coroutine ends.
            if (china_ping == 4000 && other_ping == 4000)
            {
                ErrorBackToMainMenu(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language]);
                yield break;
            }

            // If the chosen region lies in a set whose pass failed, switch to the best region of
            // the other set; if the chosen region was not measured or measured 4000, switch to the
            // best region of its own set. For example, a saved "jp" with no "jp" key in ping_data
            // becomes other_best_region.
            if (PunGameLobbyCtrl.IsChinaRegion(bestRegion) && china_ping == 4000)
            {
                bestRegion = other_best_region;
            }
            else if (!PunGameLobbyCtrl.IsChinaRegion(bestRegion) && other_ping == 4000)
            {
                bestRegion = china_best_region;
            }
            else if (!ping_data.ContainsKey(bestRegion.ToString()) || ping_data[bestRegion.ToString()] == 4000)
            {
                if (PunGameLobbyCtrl.IsChinaRegion(bestRegion))
                {
                    if (bestRegion != china_best_region)
                    {
                        bestRegion = china_best_region;
                    }
                }
                else
                {
                    if (bestRegion != other_best_region)
                    {
                        bestRegion = other_best_region;
                    }
                }
            }

            if (bestRegion == "none")
            {
                bestRegion = other_best_region;
            }
            Debug.LogWarning("Choice bestRegion " + bestRegion);
            pingServerError = false;
            // A disconnect is needed only when the open connection belongs to the other set than
            // the chosen region; otherwise the connection from the last pass is reused.
            if ((!PunGameLobbyCtrl.IsChinaRegion(bestRegion) && PunGameLobbyCtrl.IsUsingChinaServer()) ||
                (PunGameLobbyCtrl.IsChinaRegion(bestRegion) && !PunGameLobbyCtrl.IsUsingChinaServer()))
            {
                PunGameLobbyCtrl.DisconnectFromNameServer();
                while (!PunGameLobbyCtrl.isDisConnectFromPhoton)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // Waits until the client reaches the master server or a failure raises
            // pingServerError, and treats the failure as fatal.
            PunGameLobbyCtrl.ConnectToRegionInNameServer(bestRegion);
            while (PhotonNetwork.NetworkingClient.State != ClientState.ConnectedToMasterServer)
            {
                if (pingServerError)
                    break;
                yield return new WaitForEndOfFrame();
            }

            if (pingServerError)
            {
                ErrorBackToMainMenu(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language]);
                yield break;
            }

            // The rows are added only after the connection succeeds; SetBestRegion then selects
            // the matching option.
            server_dropdown.AddOptions(data_list);
            SetBestRegion(bestRegion);

            // Saves the measured pings as JSON and the chosen region, which ReadLocalPingData
            // reads on the next Start.
            GameDataPersistance.SetRegionPingStr(Json.Serialize(ping_data));
            GameDataPersistance.SaveBestRegion(bestRegion.ToString());

            JoinLobbyAndGetRoomList();

            // Input stays off until the lobby join and the room list refresh have finished.
            while (isGetRoomList)
            {
                yield return new WaitForEndOfFrame();
            }

            // Moves the key tips panel off screen.
            KeyTipsUI keyTipsUI = UIMgr.Instance.forwardCanvas.GetComponentInChildren<KeyTipsUI>();
            keyTipsUI.transform.localPosition = new Vector3(10000, 10000, 0);

            // The measurement completed, so the 60 second watchdog must not fire later and throw
            // the player out.
            if (CheckPingTimer_IE != null)
                StopCoroutine(CheckPingTimer_IE);
            isPinging = false;
            // Input comes back one second after the list is ready.
            yield return new WaitForSeconds(1);
            isCanInput = true;
        }

        /// <summary>
        /// Returns the best ping of the China pass, or 4000 if the pass failed. On success it
        /// writes a row and a ping_data entry for every enabled region, overwriting an existing
        /// key; on failure it writes only "cn" at 4000.
        /// </summary>
        private int GetChinaPing(List<string> data_list, Dictionary<string, int> ping_data)
        {
            int best_ping = 4000;
            if (!pingServerError)
            {
                best_ping = PhotonNetwork.NetworkingClient.RegionHandler.BestRegion.Ping;
                foreach (var region in PhotonNetwork.NetworkingClient.RegionHandler.EnabledRegions)
                {
                    Debug.Log("Region: " + region.Code);
                    AddRegionData(data_list, region.Code, region.Ping);
                    if (!ping_data.ContainsKey(region.Code.ToString()))
                    {
                        ping_data.Add(region.Code.ToString(), region.Ping);
                    }
                    else
                    {
                        ping_data[region.Code.ToString()] = region.Ping;
                    }
                }

                Debug.Log("China Ping: " + best_ping);
            }
            else
            {
                AddRegionData(data_list, "cn", best_ping);
                ping_data.Add("cn", 4000);
            }

            return best_ping;
        }

        private int GetForeignPing(List<string> data_list, Dictionary<string, int> ping_data)
        {
            int best_ping = 4000;
            if (!pingServerError)
            {
                best_ping = PhotonNetwork.NetworkingClient.RegionHandler.BestRegion.Ping;
                foreach (var region in PhotonNetwork.NetworkingClient.RegionHandler.EnabledRegions)
                {
                    AddRegionData(data_list, region.Code, region.Ping);
                    if (!ping_data.ContainsKey(region.Code.ToString()))
                    {
                        ping_data.Add(region.Code.ToString(), region.Ping);
                    }
                    else
                    {
                        ping_data[region.Code.ToString()] = region.Ping;
                    }
                }
            }
            else
            {
                AddRegionData(data_list, "eu", 4000);
                AddRegionData(data_list, "us", 4000);
                AddRegionData(data_list, "asia", 4000);
                AddRegionData(data_list, "jp", 4000);
                AddRegionData(data_list, "au", 4000);
                AddRegionData(data_list, "usw", 4000);
                AddRegionData(data_list, "sa", 4000);
                AddRegionData(data_list, "cae", 4000);
                AddRegionData(data_list, "kr", 4000);
                AddRegionData(data_list, "@in", 4000);

                ping_data.Add("eu", 4000);
                ping_data.Add("us", 4000);
                ping_data.Add("asia", 4000);
                ping_data.Add("jp", 4000);
                ping_data.Add("au", 4000);
                ping_data.Add("usw", 4000);
                ping_data.Add("sa", 4000);
                ping_data.Add("cae", 4000);
                ping_data.Add("kr", 4000);
                ping_data.Add("@in", 4000);
            }

            return best_ping;
        }

        /// <summary>
        /// Rebuilds the dropdown from the cached ping JSON with no network access; any code missing
        /// from the cache is shown as 4000. It also sets total_server_num, restores the saved
        /// region and refreshes the room list shortly after.
        /// </summary>
        private void ReadLocalPingData()
        {
            server_dropdown.ClearOptions();
            List<string> data_list = new List<string>();
            for (int i = 0; i < avliable_region_list.Count; i++)
            {
                data_list.Add("");
            }

            // The deserialized values are boxed numbers, which is why each read goes through
            // Convert.ToInt32 instead of a cast.
            Dictionary<string, object> ping_data = Json.Deserialize(GameDataPersistance.GetRegionPingStr()) as Dictionary<string, object>;

            if (ping_data.ContainsKey("eu"))
            {
                AddRegionData(data_list, "eu", Convert.ToInt32(ping_data[("eu").ToString()]));
            }
            else
            {
                AddRegionData(data_list, "eu", 4000);
            }

            if (ping_data.ContainsKey("us"))
            {
                AddRegionData(data_list, "us", Convert.ToInt32(ping_data["us"]));
            }
            else
            {
                AddRegionData(data_list, "us", 4000);
            }

            if (ping_data.ContainsKey("asia"))
            {
                AddRegionData(data_list, "asia", Convert.ToInt32(ping_data["asia"]));
            }
            else
            {
                AddRegionData(data_list, "asia", 4000);
            }

            if (ping_data.ContainsKey("jp"))
            {
                AddRegionData(data_list, "jp", Convert.ToInt32(ping_data["jp"]));
            }
            else
            {
                AddRegionData(data_list, "jp", 4000);
            }

            if (ping_data.ContainsKey("au"))
            {
                AddRegionData(data_list, "au", Convert.ToInt32(ping_data["au"]));
            }
            else
            {
                AddRegionData(data_list, "au", 4000);
            }

            if (ping_data.ContainsKey("usw"))
            {
                AddRegionData(data_list, "usw", Convert.ToInt32(ping_data["usw"]));
            }
            else
            {
                AddRegionData(data_list, "usw", 4000);
            }

            if (ping_data.ContainsKey("sa"))
            {
                AddRegionData(data_list, "sa", Convert.ToInt32(ping_data["sa"]));
            }
            else
            {
                AddRegionData(data_list, "sa", 4000);
            }

            if (ping_data.ContainsKey("cae"))
            {
                AddRegionData(data_list, "cae", Convert.ToInt32(ping_data["cae"]));
            }
            else
            {
                AddRegionData(data_list, "cae", 4000);
            }

            if (ping_data.ContainsKey("kr"))
            {
                AddRegionData(data_list, "kr", Convert.ToInt32(ping_data["kr"]));
            }
            else
            {
                AddRegionData(data_list, "kr", 4000);
            }

            if (ping_data.ContainsKey("@in"))
            {
                AddRegionData(data_list, "@in", Convert.ToInt32(ping_data["@in"]));
            }
            else
            {
                AddRegionData(data_list, "@in", 4000);
            }

            if (ping_data.ContainsKey("cn"))
            {
                AddRegionData(data_list, "cn", Convert.ToInt32(ping_data["cn"]));
            }
            else
            {
                AddRegionData(data_list, "cn", 4000);
            }

            server_dropdown.AddOptions(data_list);
            // Bounds Down navigation in the server list and the scroll-bar formula in
            // ShowSelectedServer; it equals the number of known regions because data_list is sized
            // from avliable_region_list.
            total_server_num = server_dropdown.options.Count;

            if (GameDataPersistance.GetBestRegion() != "none")
            {
                bestRegion = GameDataPersistance.GetBestRegion();
            }

            SetBestRegion(bestRegion);
            StartCoroutine(DelayUpdateRoomList(0.05f));
        }

        /// <summary>
        /// Delays the first room list refresh by a fraction of a second instead of doing it inside
        /// Start.
        /// </summary>
        private IEnumerator DelayUpdateRoomList(float time)
        {
            yield return new WaitForSeconds(time);
            lobbyRoomList.UpdateRoomList();
        }

        /// <summary>
        /// If the client is ready it joins the lobby directly; otherwise it first connects to
        /// bestRegion and waits for the master server or pingServerError. Each lobby wait gives up
        /// after five seconds without an error, and the list is refreshed either way.
        /// </summary>
        private IEnumerator GetRoomListTimer()
        {
            yield return new WaitForEndOfFrame();
            if (PhotonNetwork.IsConnectedAndReady)
            {
                PhotonNetwork.JoinLobby();

                float timer = 5;
                while (!PhotonNetwork.InLobby)
                {
                    timer -= Time.deltaTime;
                    if (timer <= 0)
                        break;
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                PunGameLobbyCtrl.ConnectToRegion(bestRegion);

                while (PhotonNetwork.NetworkingClient.State != ClientState.ConnectedToMasterServer)
                {
                    if (pingServerError)
                        break;

                    yield return new WaitForEndOfFrame();
                }

                PhotonNetwork.JoinLobby();

                float timer = 5;
                while (!PhotonNetwork.InLobby)
                {
                    timer -= Time.deltaTime;
                    if (timer <= 0)
                        break;
                    yield return new WaitForEndOfFrame();
                }
            }

            lobbyRoomList.UpdateRoomList();

            // isGetRoomList is cleared 0.1 s after the refresh, which is the signal that callers
            // waiting on it poll for.
            yield return new WaitForSeconds(0.1f);
            isGetRoomList = false;
        }

        /// <summary>
        /// Does nothing if a refresh is already running, so repeated calls never stack coroutines.
        /// </summary>
        public void JoinLobbyAndGetRoomList()
        {
            if (!isGetRoomList)
            {
                isGetRoomList = true;
                StartCoroutine(GetRoomListTimer());
            }
        }


        /// <summary>
        /// Formats one dropdown row in place at the region's index. For example, with
        /// dropdown_text_num 20 and a 4-letter name, 20 - 4 - 6 = 10 spaces follow the name; ping
        /// 85 is green, 180 is orange and 4000 is red, giving name, padding, a color-tagged number
        /// and " ms".
        /// </summary>
        private void AddRegionData(List<string> data_list, string region_code, int ping)
        {
            int index = avliable_region_list.IndexOf(region_code);
            if (index != -1)
            {
                string region_name = region_name_list[index];

                int space_intval = dropdown_text_num - region_name.Length - 6;

                string append_space = "";
                // Names of 14 or more characters get no padding, so the ping follows the name
                // directly.
                if (space_intval > 0)
                {
                    append_space = new string(' ', space_intval);
                }

                string ping_str = ping.ToString();
                if (ping < 100)
                {
                    ping_str = "<color=green>" + ping + "</color>";
                }
                else if (ping < 250)
                {
                    ping_str = "<color=orange>" + ping + "</color>";
                }
                else
                {
                    ping_str = "<color=red>" + ping + "</color>";
                }

                data_list[index] = region_name + append_space + ping_str + " ms";
            }
        }

        /// <summary>
        /// Held keys repeat only into the room list, and only while menu 4 owns input and the join
        /// panel is closed; every other held key is ignored.
        /// </summary>
        private void HandleInputIsPressed(InputController.KeyType input)
        {
            if (!isCanInput)
                return;

            if (isSubMenuInput)
            {
                if (current_index == 4 && !isJoinRoomUIInput)
                {
                    lobbyRoomList.HandleInput(input);
                    return;
                }
            }
        }

        /// <summary>
        /// Routes a single key press. In sub-menu mode current_index selects the receiving panel,
        /// and indices 1, 2, 5 and 7 take no keys there; in main menu mode Up and Down move the
        /// highlight with wrap-around, Right jumps into the room list, and PickUp confirms.
        /// </summary>
        private void HandleInput(InputController.KeyType input)
        {
            if (!isCanInput)
                return;

            if (isSubMenuInput)
            {
                if (current_index == 0)
                {
                    switch (input)
                    {
                        case InputController.KeyType.Up:
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            HideSelectedServer();
                            // Server rows are clamped at both ends rather than wrapping, and the
                            // old row's hover state is cleared before the index moves.
                            if (cur_server_selecting_index > 0)
                            {
                                cur_server_selecting_index--;
                            }
                            ShowSelectedServer();
                            break;
                        case InputController.KeyType.Down:
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                            HideSelectedServer();
                            if (cur_server_selecting_index < total_server_num - 1)
                            {
                                cur_server_selecting_index++;
                            }
                            ShowSelectedServer();
                            break;
                        case InputController.KeyType.PickUp:
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                            ConfirmSelectedServer();
                            break;
                        case InputController.KeyType.EXIT:
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                            // Closing the dropdown fires onHide, and OnServerDropdownHide then
                            // hands input back to the main menu.
                            server_dropdown.Hide();
                            break;
                    }
                    return;
                }

                if (current_index == 3)
                {
                    uiCreateRoom.HandleInput(input);
                    return;
                }

                if (current_index == 4)
                {
                    if (isJoinRoomUIInput)
                    {
                        uiJoinRoom.HandleInput(input);
                    }
                    else
                    {
                        lobbyRoomList.HandleInput(input);
                    }
                    return;
                }

                if (current_index == 6)
                {
                    uiRecentPlayer.HandleInput(input);
                    return;
                }
            }
            else
            {
                switch (input)
                {
                    case InputController.KeyType.Up:
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        if (current_index == 0)
                        {
                            // Up from the first item wraps to the last; Down uses a modulo, so
                            // with eight items index 7 goes to 0.
                            current_index = menu_count - 1;
                        }
                        else
                        {
                            current_index--;
                        }
                        ShowSelected();
                        break;
                    case InputController.KeyType.Down:
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        current_index = (current_index + 1) % menu_count;
                        ShowSelected();
                        break;
                    case InputController.KeyType.Right:
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
                        SetToOtherControl(4);
                        break;
                    case InputController.KeyType.PickUp:
                        {
                            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());
                            Confirm();
                        }
                        break;
                }
            }
        }

        /// <summary>
        ///选择菜单
        /// </summary>
        private void Confirm()
        {
            menu_list[current_index].GetComponentInParent<TextColorTransition>().BeSelected();

            if (current_index == 0)
            {
                StartSelecteServer();
                return;
            }
            else if (current_index == 3)
            {
                isSubMenuInput = true;
                uiCreateRoom.Show();
                return;
            }
            else if (current_index == 4)
            {
                isSubMenuInput = true;
                isJoinRoomUIInput = true;
                uiJoinRoom.Show(lobbyRoomList.GetSelecteRoomName());
                return;
            }
            else if (current_index == 5)
            {
                RefreshRoomList();
                return;
            }
            else if (current_index == 6)
            {
                isSubMenuInput = true;
                uiRecentPlayer.Show();
                return;
            }
            else if (current_index == 1)
            {
                QuickJoinAdventure();
                return;
            }
            else if (current_index == 2)
            {
                QuickJoinParty();
                return;
            }

            BackToMainMenu();
        }

        /// <summary>
        /// Opens the server dropdown and resets keyboard selection to the first row with a window
        /// covering rows 0 to server_select_row_num; if the dropdown does not open, it is only made
        /// interactable again.
        /// </summary>
        private void StartSelecteServer()
        {
            if (server_dropdown.Show())
            {
                cur_server_selecting_index = 0;
                serverItemList = server_dropdown.GetComponentsInChildren<Hunter.UI.Toggle>();
                if (serverItemList != null && serverItemList.Length > cur_server_selecting_index && serverItemList[cur_server_selecting_index] != null)
                {
                    serverItemList[cur_server_selecting_index].Select();
                }

                server_list_scroll_bar = server_dropdown.GetComponentInChildren<UnityEngine.UI.Scrollbar>();

                server_select_top_index = 0;
                server_select_bottom_index = server_select_row_num;

                StartCoroutine(DelayStartSelectedServer());
            }
            else
            {
                server_dropdown.interactable = true;
            }
        }

        /// <summary>
        /// Mouse click on the dropdown. It uses the same guards as OnClickMenu, forces the server
        /// list item, confirms it (which opens the dropdown) and repeats the selection setup
        /// directly, setting isSubMenuInput at once instead of waiting for the delayed coroutine.
        /// </summary>
        private void OnServerDownListClick()
        {
            if (!isCanInput)
                return;

            if (isSubMenuInput && current_index != 4)
            {
                return;
            }

            if (isSubMenuInput && current_index == 4 && isJoinRoomUIInput)
            {
                return;
            }

            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());

            current_index = 0;
            ShowSelected();
            Confirm();

            cur_server_selecting_index = 0;
            serverItemList = server_dropdown.GetComponentsInChildren<Hunter.UI.Toggle>();
            if (serverItemList != null && serverItemList.Length > cur_server_selecting_index && serverItemList[cur_server_selecting_index] != null)
            {
                serverItemList[cur_server_selecting_index].Select();
            }

            server_list_scroll_bar = server_dropdown.GetComponentInChildren<UnityEngine.UI.Scrollbar>();

            server_select_top_index = 0;
            server_select_bottom_index = server_select_row_num;

            isSubMenuInput = true;
        }

        /// <summary>
        /// After the dropdown opens, it keeps input off for two frames, then holds the dropdown and
        /// every row non-interactable for three end-of-frame waits before enabling them and
        /// selecting the current row; it expects serverItemList to be filled.
        /// </summary>
        private IEnumerator DelayStartSelectedServer()
        {
            isCanInput = false;
            yield return null;
            yield return null;
            server_dropdown.interactable = false;
            foreach (Hunter.UI.Toggle p in serverItemList)
            {
                p.interactable = false;
            }
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            isSubMenuInput = true;
            isCanInput = true;
            server_dropdown.interactable = true;
            foreach (Hunter.UI.Toggle p in serverItemList)
            {
                p.interactable = true;
            }
            serverItemList[cur_server_selecting_index].Select();
            current_index = 0;
        }

        /// <summary>
        /// Sends a pointer exit to the highlighted row so its hover look is removed before another
        /// row is selected.
        /// </summary>
        private void HideSelectedServer()
        {
            if (serverItemList != null && serverItemList.Length > cur_server_selecting_index && serverItemList[cur_server_selecting_index] != null)
            {
                serverItemList[cur_server_selecting_index].OnPointerExit(null);
            }
        }

        /// <summary>
        /// Toggles the highlighted row, bounded by the number of rows that were found.
        /// </summary>
        private void ConfirmSelectedServer()
        {
            if (cur_server_selecting_index < serverItemList.Length && serverItemList[cur_server_selecting_index] != null)
            {
                serverItemList[cur_server_selecting_index].InternalToggle();
            }
        }

        /// <summary>
        /// Selects the highlighted row and slides the window by one row when the row leaves it,
        /// then maps the window bottom to the scroll bar. With 8 rows and a window of 3, index 4
        /// gives top 1 and bottom 4, so value = 1 - (4 - 3) / (8 - 1 - 3) = 0.75; index 7 gives 0
        /// and index 0 gives 1.
        /// </summary>
        private void ShowSelectedServer()
        {
            if (serverItemList != null && serverItemList.Length > cur_server_selecting_index && serverItemList[cur_server_selecting_index] != null)
            {
                serverItemList[cur_server_selecting_index].Select();

                if (cur_server_selecting_index < server_select_top_index || cur_server_selecting_index > server_select_bottom_index)
                {
                    if (cur_server_selecting_index < server_select_top_index)
                    {
                        server_select_top_index -= 1;
                        server_select_bottom_index -= 1;
                    }
                    else
                    {
                        server_select_top_index += 1;
                        server_select_bottom_index += 1;
                    }
                }

                server_list_scroll_bar.value = 1 - (float)(server_select_bottom_index - server_select_row_num) / (total_server_num - 1 - server_select_row_num);
            }
        }

        /// <summary>
        /// Leaving the server list returns input to the main menu only when the server item is the
        /// current one.
        /// </summary>
        private void OnServerDropdownHide()
        {
            if (current_index == 0)
            {
                isSubMenuInput = false;
                menu_list[current_index].GetComponentInParent<TextColorTransition>().HideSelected();
            }
        }

        /// <summary>
        /// Keeps the keyboard index in step when the dropdown reports that a different row is
        /// highlighted, for example by the pointer.
        /// </summary>
        private void OnSelectingServerItemChange(int index)
        {
            cur_server_selecting_index = index;
        }

        /// <summary>
        /// 选择服务器
        /// </summary>
        public void OnServerChange(int index)
        {
            if (!isCanInput)
                return;

            if (!isSubMenuInput || current_index != 0)
            {
                server_dropdown.value = cur_server_selected_index;
                return;
            }

            string region_code = GetChoiceRegion();
            if (PhotonNetwork.CloudRegion != region_code.ToString())
            {
                cur_server_selected_index = index;
                StartCoroutine(ResetServerTimer(region_code));
            }
        }

        /// <summary>
        /// Switches to another region: it stops Photon, waits up to ten seconds for the disconnect,
        /// connects to the new region and waits for the master server or a failure. On failure the
        /// dropdown goes back to bestRegion's row and a full or failed tip is shown; on success the
        /// region is adopted and the room list reloads. bestRegion is saved in both cases.
        /// </summary>
        private IEnumerator ResetServerTimer(string select_region)
        {
            isCanInput = false;
            isPinging = true;
            isServerFulled = false;
            Debug.LogWarning("ResetServerTimer");
            ShowTips(UITextCtrl.Instance.loading_room_list_str[GameSettingMgr.singleton.language], Color.yellow);
            yield return new WaitForEndOfFrame();
            PunGameLobbyCtrl.StopPhoton();

            float timer = 10;
            while (!PunGameLobbyCtrl.isDisConnectFromPhoton)
            {
                timer -= Time.deltaTime;
                if (timer <= 0)
                {
                    ShowTipsAndHide(UITextCtrl.Instance.load_room_list_error_str[GameSettingMgr.singleton.language], Color.red);
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }

            pingServerError = false;
            PunGameLobbyCtrl.ConnectToRegion(select_region);
            while (PhotonNetwork.NetworkingClient.State != ClientState.ConnectedToMasterServer)
            {
                if (pingServerError)
                    break;
                yield return new WaitForEndOfFrame();
            }

            if (pingServerError)
            {
                for (int i = 0; i < avliable_region_list.Count; i++)
                {
                    if (avliable_region_list[i] == bestRegion)
                    {
                        server_dropdown.value = i;
                    }
                }

                if (isServerFulled)
                    ShowTipsAndHide(UITextCtrl.Instance.server_fulled_str[GameSettingMgr.singleton.language], Color.red);
                else
                    ShowTipsAndHide(UITextCtrl.Instance.connect_server_failed_str[GameSettingMgr.singleton.language], Color.red);
            }
            else
            {
                bestRegion = select_region;

                JoinLobbyAndGetRoomList();

                while (isGetRoomList)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            GameDataPersistance.SaveBestRegion(bestRegion.ToString());
            isPinging = false;
            HideTips();
        }

        /// <summary>
        /// 显示创建房间的界面
        /// </summary>
        private void ShowCreateRoomUI()
        {
            uiCreateRoom.Show();
            isSubMenuInput = true;
        }

        /// <summary>
        /// 创建房间
        /// </summary>
        public void CreateRoom(string room_name, bool isPrivate, int mode_index)
        {
            isServer = true;

            this.room_name = room_name;
            this.isPrivate = isPrivate;
            this.mode_index = mode_index;
            isCreatingRoom = true;

            bestRegion = GetChoiceRegion();
            ShowTips(UITextCtrl.Instance.creating_room_str[GameSettingMgr.singleton.language], Color.yellow);
            Debug.LogWarning("CreateRoom");
            if (PhotonNetwork.IsConnectedAndReady)
            {
                StartCreateRoom();
            }
            else
            {
                Debug.LogWarning("ConnectedToServer");
                ConnectedToServer(true);
            }
        }

        /// <summary>
        /// Mode index 0 creates a PVE room and any other index a PVP_Butcher room. The room
        /// properties carry ping "s_p", mode "m", the creator id "rc_id" and "v_id" = !isPrivate,
        /// and all four are exposed to the lobby; because StartQuickJoin filters on "v_id" true,
        /// private rooms never match a quick join.
        /// </summary>
        private void StartCreateRoom()
        {
            Debug.LogWarning("StartCreateRoom");
            if (mode_index == 0)
            {
                GameSettingMgr.singleton.gameMode = GameMode.PVE;
            }
            else
            {
                GameSettingMgr.singleton.gameMode = GameMode.PVP_Butcher;
            }

            RoomOptions op = new RoomOptions();
            Hashtable expectedCustomRoomProperties = new Hashtable();
            op.MaxPlayers = GameSettingMgr.singleton.MaxPlayerNum;
            op.IsVisible = true;
            op.PublishUserId = true;
            // Cached room events are cleaned up when a player leaves only in PVE.
            op.CleanupCacheOnLeave = GameSettingMgr.singleton.gameMode == GameMode.PVE;
            op.CustomRoomPropertiesForLobby = new string[] { "v_id" };
            expectedCustomRoomProperties.Add("s_p", PhotonNetwork.GetPing());
            expectedCustomRoomProperties.Add("m", mode_index);
            expectedCustomRoomProperties.Add("rc_id", NetworkMgr.gameLobbyCtrl.UniqueId);
            expectedCustomRoomProperties.Add("v_id", !isPrivate);

            // This assignment replaces the one made a few lines above, so the lobby exposes all
            // four keys.
            op.CustomRoomPropertiesForLobby = new string[] { "s_p", "m", "rc_id", "v_id" };
            op.CustomRoomProperties = expectedCustomRoomProperties;

            PhotonNetwork.CreateRoom(room_name, op);
        }

        public bool IsCanRoomListInput()
        {
            return isSubMenuInput && current_index == 4;
        }

        /// <summary>
        /// Joins a named room in a given region. The region is applied by selecting it in the
        /// dropdown, because the join reads its region from GetChoiceRegion; an unknown region code
        /// leaves the dropdown, and so the region used, unchanged.
        /// </summary>
        public void JoinRoom(string room_name, string region_name)
        {
            PhotonNetwork.NetworkingClient.AppId = PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime;
            SetBestRegion(region_name);
            JoinRoom(true, room_name, false);
        }

        /// <param name="isCheckVisibility">是否需要检查可见性，如果需要，则会从房间列表中寻找</param>
        public void JoinRoom(bool isConfirm, string room_name, bool isCheckVisibility = false)
        {
            isSubMenuInput = false;
            isJoinRoomUIInput = false;
            Debug.LogWarning("JoinRoom " + room_name);

            if (isCheckVisibility)
            {
                List<RoomInfo> allRoom = PunGameLobbyCtrl.RoomList;
                RoomInfo findRoom = allRoom?.Find(r => r?.Name != null && r.Name.Equals(room_name));

                //房间不存在或者不可见
                if (findRoom == null || !findRoom.IsVisible)
                {
                    RefreshRoomList();
                    string tips_str = UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language];
                    ShowTipsAndHide(tips_str, Color.red);
                    return;
                }
            }

            if (isConfirm)
            {
                Debug.LogWarning("JoinRoom " + room_name);
                this.room_name = room_name;
                isServer = false;
                m_isJoiningRoom = true;

                bestRegion = GetChoiceRegion();
                ShowTips(UITextCtrl.Instance.joining_room_str[GameSettingMgr.singleton.language], Color.yellow);
                if (PhotonNetwork.IsConnectedAndReady)
                {
                    StartJoinRoom();
                }
                else
                {
                    ConnectedToServer(true);
                }
            }
            else
            {
                isSubMenuInput = false;
                isJoinRoomUIInput = false;
                server_dropdown.interactable = true;
            }
        }

        /// <summary>
        /// Leaves the lobby, stops Photon, waits for the disconnect and reconnects with isJoinRoom
        /// set, so the master callback resumes the pending join or create.
        /// </summary>
        private IEnumerator DisconnectAndReconnectTimer()
        {
            PhotonNetwork.LeaveLobby();
            while (PhotonNetwork.InLobby)
            {
                yield return new WaitForEndOfFrame();
            }

            PunGameLobbyCtrl.StopPhoton();
            while (!PunGameLobbyCtrl.isDisConnectFromPhoton)
            {
                yield return new WaitForEndOfFrame();
            }

            ConnectedToServer(true);
        }

        private void StartJoinRoom()
        {
            Debug.LogWarning("StartJoinRoom");
            PhotonNetwork.JoinRoom(room_name);
        }

        /// <summary>
        /// 刷新房间列表
        /// </summary>
        private void RefreshRoomList()
        {
            isCanInput = false;
            ShowTipsAndHide(UITextCtrl.Instance.loading_room_list_str[GameSettingMgr.singleton.language], Color.yellow);
            UpdateRoomList();
        }

        /// <summary>
        /// Inside the lobby only the panel is refreshed; outside it the lobby is joined first,
        /// which also refreshes the panel.
        /// </summary>
        public void UpdateRoomList()
        {
            if (PhotonNetwork.InLobby)
            {
                lobbyRoomList.UpdateRoomList();
            }
            else
            {
                JoinLobbyAndGetRoomList();
            }
        }

        private void RoomListUpdate(List<RoomInfo> roomInfos)
        {

        }

        /// <summary>
        /// Matches only rooms with the current mode_index and "v_id" true, which excludes rooms
        /// created as private.
        /// </summary>
        private void StartQuickJoin()
        {
            PhotonNetwork.JoinRandomRoom(new Hashtable() { { "m", mode_index }, { "v_id", true } }, GameSettingMgr.singleton.MaxPlayerNum);
        }

        /// <summary>
        /// Quick join for mode 0 (PVE). When not connected, the connection completes in
        /// OnPhoton_ConnectedToMaster, which sees isQuickJoin and starts the random join;
        /// QuickJoinParty does the same for mode 1.
        /// </summary>
        private void QuickJoinAdventure()
        {
            isSubMenuInput = false;
            isJoinRoomUIInput = false;
            isServer = false;
            m_isJoiningRoom = true;
            bestRegion = GetChoiceRegion();
            ShowTips(UITextCtrl.Instance.joining_room_str[GameSettingMgr.singleton.language], Color.yellow);
            isQuickJoin = true;
            mode_index = 0;
            GameSettingMgr.singleton.gameMode = GameMode.PVE;
            if (PhotonNetwork.IsConnectedAndReady)
            {
                StartQuickJoin();
            }
            else
            {
                ConnectedToServer(true);
            }
        }

        private void QuickJoinParty()
        {
            isSubMenuInput = false;
            isJoinRoomUIInput = false;
            isServer = false;
            m_isJoiningRoom = true;
            bestRegion = GetChoiceRegion();
            ShowTips(UITextCtrl.Instance.joining_room_str[GameSettingMgr.singleton.language], Color.yellow);
            isQuickJoin = true;
            mode_index = 1;
            GameSettingMgr.singleton.gameMode = GameMode.PVP_Butcher;
            if (PhotonNetwork.IsConnectedAndReady)
            {
                StartQuickJoin();
            }
            else
            {
                ConnectedToServer(true);
            }
        }

        /// <summary>
        /// 退出大厅
        /// </summary>
        private void BackToMainMenu()
        {
            isCanInput = false;
            ddSystem.inputCtrl.inputLayer = Solvenex.InputController.InputLayer.IGNORE;
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }

        /// <summary>
        /// 恢复控制
        /// </summary>
        public void SetControl()
        {
            isSubMenuInput = false;
            lobbyRoomList.ReturnControl();
            menu_list[current_index].GetComponentInParent<TextColorTransition>().HideSelected();
        }

        /// <summary>
        /// 跳转其他界面的控制
        /// </summary>
        public void SetToOtherControl(int index)
        {
            if (index == 4)
            {
                if (lobbyRoomList.SetControl())
                {
                    isSubMenuInput = true;
                    current_index = index;
                    ShowSelected();
                    menu_list[current_index].GetComponentInParent<TextColorTransition>().BeSelected();
                    isJoinRoomUIInput = false;
                }
            }
            else
            {
                isSubMenuInput = true;
                current_index = index;
                ShowSelected();
                menu_list[current_index].GetComponentInParent<TextColorTransition>().BeSelected();
                isJoinRoomUIInput = false;
            }
        }

        /// <summary>
        /// The dropdown value is used as an index into avliable_region_list, so it must stay below
        /// the number of known regions.
        /// </summary>
        private string GetChoiceRegion()
        {
            Debug.LogWarning("GetChoiceRegion " + server_dropdown.value);
            int index = server_dropdown.value;
            return avliable_region_list[index];
        }

        /// <summary>
        /// Sets bestRegion even for an unknown code, but moves the dropdown and both selection
        /// indices only when the code is in avliable_region_list.
        /// </summary>
        private void SetBestRegion(string region_code)
        {
            bestRegion = region_code;
            for (int i = 0; i < avliable_region_list.Count; i++)
            {
                if (avliable_region_list[i] == region_code)
                {
                    server_dropdown.value = i;
                    cur_server_selected_index = i;
                    cur_server_selecting_index = i;
                    break;
                }
            }

            Debug.LogWarning("SetBestRegion : " + bestRegion + " " + server_dropdown.value);
        }

        public void ExitOnlineGame()
        {
            PunGameLobbyCtrl.StopPhoton();
        }

        /// <summary>
        /// 显示当前选中值
        /// </summary>
        private void ShowSelected()
        {
            for (int i = 0; i < menu_count; i++)
            {
                if (i == current_index)
                {
                    menu_list[i].gameObject.SetActive(true);
                }
                else
                {
                    menu_list[i].gameObject.SetActive(false);
                    TextColorTransition textColor = menu_list[i].GetComponentInParent<TextColorTransition>();
                    if (textColor != null)
                        textColor.HideSelected();
                }
            }
        }

        /// <summary>
        /// 创建房间结束
        /// </summary>
        private void CreateLobbyEnd()
        {
            PunGameLobbyCtrl.SetRoomInfo_Ping();
            isCreatingRoom = false;
        }

        /// <summary>
        /// 加入房间结束
        /// </summary>
        private void JoinLobbyEnd()
        {
            Debug.LogWarning("JoinLobbyEnd " + UnityEngine.Time.frameCount);
            isCanInput = true;
            isJoinRoom = false;
            isQuickJoin = false;
            isServer = false;
            m_isJoiningRoom = false;
            Hide();
            UIMgr.Instance.gameRoomUI.Show();

            PunGameLobbyCtrl.SetPlayerInfo_Level(((GameRecordData)(PhotonNetwork.LocalPlayer.TagObject)).record_level);
            PunGameLobbyCtrl.SetPlayerInfo_GameRound(((GameRecordData)(PhotonNetwork.LocalPlayer.TagObject)).gameRound);

            PunGameLobbyCtrl.SetPlayerInfo_FPS(FPSChecker.Instance.AverageFPS);
        }

        /// <summary>
        /// 开始链接服务器
        /// </summary>
        private void ConnectedToServer(bool isJoinRoom)
        {
            this.isJoinRoom = isJoinRoom;
            PunGameLobbyCtrl.ConnectToRegion(bestRegion);
        }
        [DoNotRename]
        private void ShowTips(string tips_str, Color color)
        {
            isCanInput = false;
            tips_obj.gameObject.SetActive(true);
            tips_text.text = tips_str;
            tips_text.color = color;
        }

        /// <summary>
        /// A tip that hides itself after three seconds and then restores input, through
        /// ShowTipsTimer.
        /// </summary>
        public void ShowTipsAndHide(string tips_str, Color color)
        {
            isCanInput = false;
            tips_obj.gameObject.SetActive(true);
            tips_text.color = color;
            tips_text.text = tips_str;
            StartCoroutine(ShowTipsTimer(tips_str));
        }

        private void HideTips()
        {
            tips_obj.gameObject.SetActive(false);
            isCanInput = true;
        }

        private IEnumerator ShowTipsTimer(string tips_str)
        {
            tips_text.text = tips_str;
            yield return new WaitForSeconds(3);
            tips_obj.gameObject.SetActive(false);
            isCanInput = true;
        }

        /// <summary>
        /// Leaves the lobby because of an error, at most once per instance, and stops the watchdog
        /// so it cannot trigger a second exit.
        /// </summary>
        private void ErrorBackToMainMenu(string tips_str)
        {
            if (isHadBackToMainMenu)
                return;
            
            isHadBackToMainMenu = true;

            if (CheckPingTimer_IE != null)
                StopCoroutine(CheckPingTimer_IE);
            StartCoroutine(ErrorBackToMenuTimer(tips_str));
        }

        /// <summary>
        /// Shows the error in red on the scene cover, plays the error sound, waits half a second,
        /// stops Photon and loads the main menu.
        /// </summary>
        private IEnumerator ErrorBackToMenuTimer(string tips_str)
        {
            UIMgr.Instance.sceneChange.SetTipsStr(tips_str, Color.red);
            ddSystem.audioMgr.playSoundEffect(AudioCategory.error_button.ToString());
            yield return new WaitForSeconds(0.5f);
            ExitOnlineGame();
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
        }

        // 实现观察者接口
        public void onNotify(ObEvent obEvent)
        {
            ObEventType type = obEvent.type;
            switch (type)
            {
                case ObEventType.ButtomWasPressed:
                    {
                        InputListeningData data = (InputListeningData)obEvent.obj;
                        HandleInput(data.input_key);
                        break;
                    }
                case ObEventType.ButtomIsPressed:
                    {
                        InputController.KeyType data = ((InputListeningData)obEvent.obj).input_key;
                        // Uses unscaled time so holding a key still repeats when the game's time
                        // scale is changed or zero.
                        pressed_timer += Time.unscaledDeltaTime;
                        if (pressed_timer > pressed_time)
                        {
                            pressed_timer = 0;

                            pressed_time *= 0.9f;
                            if (pressed_time < 0.05f)
                            {
                                pressed_time = 0.05f;
                            }
                            HandleInputIsPressed(data);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Detaches from the input subject, the dropdown events and the Photon delegates, and
        /// aborts any region pinging still running, null-checked because no region handler may
        /// exist.
        /// </summary>
        private void OnDestroy()
        {
            ClearSelfFromSub();
            server_dropdown.onValueChanged.RemoveAllListeners();
            server_dropdown.OnSelectingIndexChanged.RemoveAllListeners();
            PunGameLobbyCtrl.PhotonRoomListUpdate = null;
            PhotonNetwork.NetworkingClient.RegionHandler?.Abort();
            UnRegisterPhotonCallBack();
        }

        /// <summary>
        /// 从订阅者列表中移除自己
        /// </summary>
        public void ClearSelfFromSub()
        {
            InputListeningSub.GetInstance().removeObserver(this);
        }

        #region 联机
        /// <summary>
        /// Most delegates are assigned with =, so whichever object registers last replaces the
        /// previous handler. ConnectedMasterFailed uses +=, so each registration should be matched
        /// by UnRegisterPhotonCallBack, or OnPhoton_ConnectionFail would run twice per failure.
        /// Both join-failure delegates share one handler.
        /// </summary>
        private void RegisterPhotonCallBack()
        {
            PunGameLobbyCtrl.ConnectedMaster = OnPhoton_ConnectedToMaster;
            PunGameLobbyCtrl.ConnectedPhoton = OnPhoton_ConnectedToPhoton;
            PunGameLobbyCtrl.ConnectedMasterFailed += OnPhoton_ConnectionFail;

            PunGameLobbyCtrl.RoomCreatedFailed = OnPhoton_CreateRoomFailed;
            PunGameLobbyCtrl.RoomCreated = OnPhoton_CreatedRoom;
            PunGameLobbyCtrl.RoomJoined = OnPhoton_JoinedRoom;
            PunGameLobbyCtrl.RoomJoinedFailed = OnPhoton_JoinRoomFailed;
            PunGameLobbyCtrl.PhotonRoomListUpdate = OnPhoton_RoomListUpdate;
            PunGameLobbyCtrl.DisconnectedFromPhoton = OnPhoton_DisconnectFromPhoton;
            PunGameLobbyCtrl.RandomJoinRoomFailed = OnPhoton_JoinRoomFailed;
            PunGameLobbyCtrl.MaxCCUReached = OnPhoton_MaxCCUReach;
        }

        private void UnRegisterPhotonCallBack()
        {
            PunGameLobbyCtrl.ConnectedMaster = null;
            PunGameLobbyCtrl.ConnectedPhoton = null;
            PunGameLobbyCtrl.ConnectedMasterFailed -= OnPhoton_ConnectionFail;

            PunGameLobbyCtrl.RoomCreatedFailed = null;
            PunGameLobbyCtrl.RoomCreated = null;
            PunGameLobbyCtrl.RoomJoined = null;
            PunGameLobbyCtrl.RoomJoinedFailed = null;
            PunGameLobbyCtrl.PhotonRoomListUpdate = null;
            PunGameLobbyCtrl.DisconnectedFromPhoton = null;
            PunGameLobbyCtrl.RandomJoinRoomFailed = null;
            PunGameLobbyCtrl.MaxCCUReached = null;
        }

        void OnPhoton_ConnectedToPhoton()
        {
        }

        void OnPhoton_RoomListUpdate(List<RoomInfo> roomInfos)
        {
            RoomListUpdate(roomInfos);
        }

        /// <summary>
        /// Continues a pending request once the master server is reached. A creator already in a
        /// room is treated as created; otherwise it creates the room. A joiner already in a room
        /// leaves it first; either way it then runs a quick join or a named join depending on
        /// isQuickJoin.
        /// </summary>
        void OnPhoton_ConnectedToMaster()
        {

            Debug.LogWarning("OnPhotonConnectedToMaster " + isJoinRoom);
            if (isJoinRoom)
            {
                if (isServer)
                {
                    if (PhotonNetwork.InRoom)
                    {
                        OnPhoton_CreatedRoom();
                        isCanInput = false;
                    }
                    else
                    {
                        StartCreateRoom();
                    }
                }
                else
                {
                    if (PhotonNetwork.InRoom)
                    {
                        PunGameLobbyCtrl.LeaveRoom();
                        if (isQuickJoin)
                        {
                            StartQuickJoin();
                        }
                        else
                        {
                            StartJoinRoom();
                        }
                        isCanInput = false;
                    }
                    else
                    {
                        if (isQuickJoin)
                        {
                            StartQuickJoin();
                        }
                        else
                        {
                            StartJoinRoom();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 服务器连接失败需要断开连接
        /// </summary>
        void OnPhoton_ConnectionFail(DisconnectCause cause)
        {
            Debug.LogWarning("OnPhotonConnectionFail isPinging : " + isPinging);

            if (isPinging)
            {
                pingServerError = true;
                return;
            }

            if (isShowInOfflineUI)
            {
                offlineUIConnectedError?.Invoke();
                return;
            }
            ErrorBackToMainMenu(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language]);
        }

        /// <summary>
        /// Only records the server-full state; ResetServerTimer reads it when its connection
        /// attempt fails.
        /// </summary>
        void OnPhoton_MaxCCUReach()
        {
            isServerFulled = true;
        }

        void OnPhoton_CreatedRoom()
        {
            CreateLobbyEnd();
        }

        /// <summary>
        /// Offline mode reports through offlineUICreateError. Otherwise code 32766 shows the
        /// same-room-name text formatted with room_name, and every other code shows the generic
        /// create-failed text.
        /// </summary>
        void OnPhoton_CreateRoomFailed(short returnCode, string message)
        {
            Debug.LogWarning("OnPhotonCreateRoomFailed");
            isSubMenuInput = false;

            if (isShowInOfflineUI)
            {
                offlineUICreateError?.Invoke();
                return;
            }

            if (Convert.ToInt32(returnCode) == 32766)
            {
                string tips_str = string.Format(UITextCtrl.Instance.same_room_name_str[GameSettingMgr.singleton.language], room_name);
                ShowTipsAndHide(tips_str, Color.red);
            }
            else
            {
                ShowTipsAndHide(UITextCtrl.Instance.creating_room_failed_str[GameSettingMgr.singleton.language], Color.red);
            }
        }

        void OnPhoton_JoinedRoom()
        {
            JoinLobbyEnd();
        }

        /// <summary>
        /// Codes 32758 and 32765 pick the no-such-room and room-full texts and refresh the list.
        /// Code 32760 skips the error entirely and instead creates a public room named after the
        /// player's nickname, making this client the host; all other codes keep the generic text.
        /// </summary>
        void OnPhoton_JoinRoomFailed(short returnCode, string message)
        {
            isSubMenuInput = false;
            string tips_str = UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language];

            if (Convert.ToInt32(returnCode) == 32758)
            {
                tips_str = string.Format(UITextCtrl.Instance.without_room_str[GameSettingMgr.singleton.language], room_name);
                UpdateRoomList();
            }
            else if (Convert.ToInt32(returnCode) == 32765)
            {
                tips_str = UITextCtrl.Instance.room_member_full_str[GameSettingMgr.singleton.language];
                UpdateRoomList();
            }
            else if (Convert.ToInt32(returnCode) == 32760)
            {
                room_name = NetworkMgr.gameLobbyCtrl.NickName + "'s Room ";
                isPrivate = false;
                isQuickJoin = false;
                isServer = true;
                isCreatingRoom = true;
                StartCreateRoom();
                return;
            }

            if (isShowInOfflineUI)
            {
                offlineUIJoinError?.Invoke(tips_str);
                return;
            }
            ShowTipsAndHide(tips_str, Color.red);
        }

        /// <summary>
        /// A disconnect during a join or a creation shows the matching failure tip; a disconnect at
        /// any other time is silent here.
        /// </summary>
        void OnPhoton_DisconnectFromPhoton()
        {
            if (m_isJoiningRoom)
            {
                ShowTipsAndHide(UITextCtrl.Instance.join_room_failed_str[GameSettingMgr.singleton.language], Color.red);
            }
            else if (isCreatingRoom)
            {
                ShowTipsAndHide(UITextCtrl.Instance.creating_room_failed_str[GameSettingMgr.singleton.language], Color.red);
            }
        }
        #endregion 联机结束

        /// <summary>
        /// Pointer hover moves the highlight on the main menu only; the change sound plays only
        /// when the index actually changes.
        /// </summary>
        public void OnOverMenu(int index)
        {
            if (!isCanInput)
                return;
            
            if (isSubMenuInput)
            {
                return;
            }

            if (current_index != index)
            {
                ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString());
            }
            isSubMenuInput = false;
            current_index = index;
            ShowSelected();
        }


        /// <summary>
        /// Mouse click on a menu item. It is allowed from the main menu and from the room list, but
        /// not while the join panel or another second-level panel is open; the dropdown is made
        /// non-interactable when the previous item was not the server list.
        /// </summary>
        public void OnClickMenu(int index)
        {
            if (!isCanInput)
                return;

            if (isSubMenuInput && current_index != 4)
            {
                return;
            }

            if (isSubMenuInput && current_index == 4 && isJoinRoomUIInput)
            {
                return;
            }

            if (current_index != 0)
            {
                server_dropdown.interactable = false;
            }

            isSubMenuInput = false;

            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString());

            current_index = index;
            ShowSelected();
            Confirm();
        }

        public void OnConnected()
        {
        }

        public void OnConnectedToMaster()
        {
        }

        public void OnDisconnected(DisconnectCause cause)
        {

        }

        /// <summary>
        /// Starts pinging every region in the list, seeded with the cached summary;
        /// PingMinimumOfRegionsCallback then signals completion to CheckTheBestRegion.
        /// </summary>
        public void OnRegionListReceived(RegionHandler regionHandler)
        {
            regionHandler.PingMinimumOfRegions(PingMinimumOfRegionsCallback, _previousSummary);
        }

        public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
        }

        public void OnCustomAuthenticationFailed(string debugMessage)
        {
        }

        /// <summary>
        /// Saves the new summary for the next pass and sets _isPingComplete, which releases the
        /// wait loop in CheckTheBestRegion.
        /// </summary>
        private void PingMinimumOfRegionsCallback(RegionHandler regionHandler)
        {
            _previousSummary = regionHandler.SummaryToCache;
            _isPingComplete = true;

            foreach (var region in regionHandler.EnabledRegions)
            {
                Debug.Log("Region: " + region.Code + " Ping: " + region.Ping);
            }
        }


    }

}
