/*
 * Runs the pre-game room panel for a Photon room. It shows up to four player slots and a menu of
 * Exit, Dialog, Invite and Start, where Start is for the room master only. Input reaches
 * HandleInput through onNotify and is routed by current_index and isSubMenuInput to this menu, the
 * dialog list, the invite panel, the player row or the kick dialog. Room-wide actions are sent as
 * RPCs to every client and come back by name to the private Rpc methods. Show registers the room
 * callbacks; Hide, StartLoadScene and OnDestroy remove them again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ND;
using ExitGames.Client.Photon;
using MiniJSON;
using System.Linq;
using Solvenex;

namespace Solvenex
{
public class UIGameRoom : MonoBehaviourPunCallbacks, Observer
{
    /// <summary>
    /// Off-screen position used by Hide to park the panel instead of deactivating it.
    /// </summary>
    private UnityEngine.Vector3 far_pos = new UnityEngine.Vector3(-10000, -10000, 0);
    /// <summary>
    /// On-screen position that Show moves the panel back to.
    /// </summary>
    private UnityEngine.Vector3 tar_pos = UnityEngine.Vector3.zero;
    private TMPro.TextMeshProUGUI tips_text;
    public TMPro.TextMeshProUGUI room_name_text;
    public GameObject tips_obj;
    public List<GameObject> menu_list;
    /// <summary>
    /// Index into menu_list of the highlighted entry: 0 Exit, 1 Dialog, 2 Invite, 3 Start. The
    /// value -1 means the focus is on the player-slot row rather than on any menu entry.
    /// </summary>
    private int current_index = 0;
    /// <summary>
    /// Number of menu entries that navigation wraps over. ChangeLanguage sets it to 4 for the room
    /// master and 3 for everyone else.
    /// </summary>
    private int menu_count = 0;

    public List<UI_ShowJoinedPlayer> player_list;
    /// <summary>
    /// Master gate for all input handlers. ShowTips clears it, so any tip message also blocks input
    /// until Show runs again.
    /// </summary>
    private bool isCanInput = false;
    public SameKeyTips kick_tips;

    private const string obj_path = "UI_Root/GameRoomUI";
    /// <summary>
    /// True while input is diverted away from the main menu, to the dialog list, the invite panel
    /// or the player row, depending on current_index.
    /// </summary>
    private bool isSubMenuInput = false;
    private DialogListCtrl dialogListCtrl;
    /// <summary>
    /// Player count from the last ReflashPlayerList, read by CheckedIsCanStart.
    /// </summary>
    private int cur_player_num = 0;
    private bool isCanStart = false;
    private bool isCanReStart = false;
    private bool isCanInviteFriend = true;

    /// <summary>
    /// Set once the start RPC has arrived. After that, any member joining or leaving aborts back to
    /// the lobby.
    /// </summary>
    private bool isStartGame = false;
    private DDSystem ddSystem;

    [SerializeField]
    private ND.UI_InviteFriend _inviteFriend;

    /// <summary>
    /// Handle of the 240-second idle timer, kept so BackToMenu can stop it for the room master.
    /// </summary>
    private Coroutine CreateRoomTimerRoutine;
    /// <summary>
    /// Highlighted player slot in the player row. It wraps over PlayerNumber.
    /// </summary>
    private int current_selected_player = 0;
    /// <summary>
    /// True while the kick confirmation dialog owns input in the player row.
    /// </summary>
    private bool isKickPlayerConfirmInput = false;
    /// <summary>
    /// Copy of the chosen slot taken when the kick dialog opens, so ChoiceEnd kicks that slot even
    /// if the highlight moves afterwards.
    /// </summary>
    private int currentSelectedKickPlayer = 0;

    /// <summary>
    /// Compares the local player with the room master stored in the room info, which is not
    /// necessarily Photon's master client.
    /// </summary>
    private bool IsRoomMaster
    {
        get
        {
            return PhotonNetwork.LocalPlayer.Equals(PunGameLobbyCtrl.GetRoomInfo_RoomMaster());
        }
    }

    /// <summary>
    /// Number of slots that player-row navigation wraps over. It uses the room's MaxPlayers when in
    /// a room, otherwise the number of slot widgets.
    /// </summary>
    protected int PlayerNumber
    {
        get
        {
            int playerNumber = player_list.Count;
            if (PhotonNetwork.CurrentRoom != null)
            {
                playerNumber = PhotonNetwork.CurrentRoom.MaxPlayers;
            }

            return playerNumber;
        }
    }

    void Awake()
    {
        // Initial value only; ChangeLanguage overwrites menu_count with 3 or 4 whenever it runs.
        menu_count = menu_list.Capacity;
        // Needs a scene object named "system" with a DDSystem component, and this panel needs
        // children named "DialogList" and "tips" under tips_obj.
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        tips_text = tips_obj.transform.Find("tips").GetComponent<TMPro.TextMeshProUGUI>();
        dialogListCtrl = transform.Find("DialogList").GetComponent<DialogListCtrl>();
        kick_tips.sendMsgObj = transform;
    }

    /// <summary>
    /// Greys out or enables the Start label for the room master and records the result in
    /// isCanStart. Non-masters return early because they have no Start entry.
    /// </summary>
    void CheckedIsCanStart()
    {
        if (!IsRoomMaster)
        {
            return;
        }
        //有两个及以上的玩家才可以开始游戏
        if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
        {
            // PVE can start with any number of players, including one.
            menu_list[3].GetComponentInParent<TMPro.TextMeshProUGUI>().color = UnityEngine.Color.white;
            isCanStart = true;
        }
        else
        {
            // For other modes, two or more players are needed. With one player the label turns
            // grey and isCanStart stays false.
            if (cur_player_num >= 2)
            {
                menu_list[3].GetComponentInParent<TMPro.TextMeshProUGUI>().color = UnityEngine.Color.white;
                isCanStart = true;
            }
            else
            {
                isCanStart = false;
                menu_list[3].GetComponentInParent<TMPro.TextMeshProUGUI>().color = new Color(0.37f, 0.37f, 0.37f, 1);
            }
        }
    }

    /// <summary>
    /// Decides whether invites are possible and, for the room master with free slots, asks the game
    /// lobby controller to create its lobby. A non-master polls until the client is in a room
    /// before enabling invites.
    /// </summary>
    void JoinPaltformLobby()
    {
        if(PhotonNetwork.CurrentRoom.MaxPlayers-PhotonNetwork.CurrentRoom.PlayerCount>0 && !PhotonNetwork.InRoom)
        {
            if (IsRoomMaster)
            {
                NetworkMgr.gameLobbyCtrl.CreateLobby();
            }
            else
            {
                StartCoroutine(DelayJoinPaltformLobby());
            }
        }
        else if(PhotonNetwork.InRoom)
        {
            SetIsCanInvite(true);
            if (IsRoomMaster)
            {
                OnCreateLobby();
            }
        }
        else
        {
            SetIsCanInvite(false);
        }
    }

    /// <summary>
    /// Polls every 0.1 s until the client is in a room, then refreshes the invite state once and
    /// stops.
    /// </summary>
    System.Collections.IEnumerator DelayJoinPaltformLobby()
    {
        while (true)
        {
            if (PhotonNetwork.InRoom)
            {
                SetIsCanInvite(true);
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Pairs with UnRegisterGamelobbyCallback. Show adds the handler, and Hide, StartLoadScene and
    /// OnDestroy remove it, so each Show needs one of those before the next Show.
    /// </summary>
    void RegisterGamelobbyCallback()
    {
        NetworkGameLobbyCtrl.OnEnterLobby += OnEnterLobby;
    }

    void UnRegisterGamelobbyCallback()
    {
        NetworkGameLobbyCtrl.OnEnterLobby -= OnEnterLobby;
    }

    void OnCreateLobby()
    {
        SetIsCanInvite(true);
    }

    void OnCreateLobbyFailed()
    {
        SetIsCanInvite(false);
    }

    void OnEnterLobby()
    {
        SetIsCanInvite(true);
    }

    /// <summary>
    /// Rebuilds the slot widgets from PhotonNetwork.PlayerList. Every slot is first hidden, then
    /// players fill slots 0..n-1 in list order, so a player's slot can shift when someone earlier
    /// in the list leaves.
    /// </summary>
    void ReflashPlayerList()
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }
        int playerNumber = PhotonNetwork.PlayerList.Length;
        // Stored for CheckedIsCanStart, which runs at the end of this method.
        cur_player_num = playerNumber;
        for (int i = 0; i < player_list.Count; ++i)
        {
            player_list[i].HidePlayer();
            player_list[i].HideJoinTips();
        }

        for (int i = 0; i < playerNumber; ++i)
        {
            Player player = PhotonNetwork.PlayerList[i];
            // Fills a slot only if it does not already report a player, using the seed and
            // nickname stored in that actor's player info.
            if (!player_list[i].IsHadPlayer())
            {
                player_list[i].ShowPlayer(PunGameLobbyCtrl.GetPlayerInfo_PlayerSeed(player.ActorNumber),
                    PunGameLobbyCtrl.GetPlayerInfo_NickName(player.ActorNumber),
                    player.ActorNumber,
                    true);
            }

            // Only the local player's slot shows the change-face hint.
            if (player_list[i].IsPlayer(PhotonNetwork.LocalPlayer.ActorNumber))
            {
                player_list[i].ShowChangeFaceTips();
            }
            else
            {
                player_list[i].HideChangeFaceTips();
            }
        }
        CheckedIsCanStart();

        if (PhotonNetwork.InRoom)
        {
            // A full room turns invites off. SetIsCanInvite recomputes the same condition itself.
            if (playerNumber >= PhotonNetwork.CurrentRoom.MaxPlayers)
            {
                SetIsCanInvite(false);
            }
            else
            {
                SetIsCanInvite(true);
            }
        }
    }

   
    /// <summary>
    /// Routes one key event. In sub-menu mode, current_index selects the receiver: 2 goes to the
    /// invite panel, 1 to the dialog list, and -1 to the player row or the kick dialog. Otherwise
    /// the keys move through the main menu. Nothing happens while isCanInput is false.
    /// </summary>
    public void HandleInput(ObEvent obEvent)
    {
        if (!isCanInput)
        {
            return;
        }
        InputController.KeyType input_type = ((InputListeningData)obEvent.obj).input_key;

        if (isSubMenuInput)
        {
            switch (current_index)
            {
                case 2:
                    {
                        _inviteFriend.HandleInput(input_type);
                    }
                    break;
                case 1:
                    {
                        dialogListCtrl.HandleInput(input_type);
                    }
                    break;
                case -1:
                    {
                        if (isKickPlayerConfirmInput)
                        {
                            kick_tips.HandleInput(input_type);
                        }
                        else
                        {
                            // Player-row keys: face change, leave the row with EXIT or Down, kick
                            // with PickUp, and move the highlight with Left and Right.
                            switch (input_type)
                            {
                                case InputController.KeyType.TAB:
                                case InputController.KeyType.SP_ATK:
                                    ChangeFace();
                                    break;
                                case InputController.KeyType.EXIT:
                                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                                    isSubMenuInput = false;
                                    // EXIT leaves the player row and lands on menu entry 0.
                                    current_index = 0;
                                    ShowSelected();
                                    HideAllSelectedPlayer();
                                    break;
                                case InputController.KeyType.PickUp:
                                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                                    KickPlayer();
                                    break;
                                case InputController.KeyType.Right:
                                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                                    // Wraps forward over PlayerNumber. With a 4-player room, slot
                                    // 3 plus Right gives (3+1)%4 = 0.
                                    current_selected_player = (current_selected_player + 1) % PlayerNumber;
                                    Debug.LogWarning(current_index);
                                    ShowSelectedPlayer();
                                    break;
                                case InputController.KeyType.Left:
                                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                                    // Wraps backward, so Left from slot 0 jumps to the last slot,
                                    // PlayerNumber - 1.
                                    if (current_selected_player == 0)
                                    {
                                        current_selected_player = PlayerNumber - 1;
                                    }
                                    else
                                    {
                                        current_selected_player--;
                                    }
                                    Debug.LogWarning(current_index);
                                    ShowSelectedPlayer();
                                    break;
                                case InputController.KeyType.Down:
                                    ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                                    isSubMenuInput = false;
                                    // Down leaves the player row onto the last menu entry, which
                                    // is Start for the room master (index 3).
                                    current_index = menu_count - 1;
                                    ShowSelected();
                                    HideAllSelectedPlayer();
                                    break;

                            }
                        }
                    }
                    break;

            }
        }
        else
        {
            switch (input_type)
            {
                case InputController.KeyType.TAB:
                case InputController.KeyType.SP_ATK:
                    ChangeFace();
                    break;
                case InputController.KeyType.Up:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        // Up moves to the next entry. For the room master, wrapping past the last
                        // entry enters the player row instead of returning to 0. With menu_count
                        // 4, index 3 becomes 0 and then -1.
                        if (IsRoomMaster)
                        {
                            current_index = (current_index + 1) % menu_count;
                            if (current_index == 0)
                            {
                                //enter the player list
                                current_index = -1;
                                isSubMenuInput = true;
                                current_selected_player = 0;
                                ShowSelectedPlayer();
                            }
                        }
                        else
                        {
                            // Non-masters have no player row, so Up simply wraps. With menu_count
                            // 3, index 2 goes to 0.
                            current_index = (current_index+1) % menu_count;
                        }
                        ShowSelected();
                    }
                    break;
                case InputController.KeyType.Down:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        // Clears any slot highlight so that only a menu entry appears selected.
                        HideAllSelectedPlayer();
                        // Down steps backward and wraps from 0 to the last entry.
                        if (current_index == 0)
                        {
                            current_index = menu_count - 1;
                        }
                        else
                        {
                            current_index--;
                        }
                        ShowSelected();
                    }
                    break;
                case InputController.KeyType.PickUp:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    Confirm();
                    break;
            }
        }
    }

    /// <summary>
    /// Runs the action for current_index. Index -1, the player row, matches no case and does
    /// nothing here.
    /// </summary>
    void Confirm() 
    {
        switch (current_index)
        {
            case 0:
                //Exit
                BackToMenu(UITextCtrl.Instance.leaving_room_str[GameSettingMgr.singleton.language]);
                break;
            case 1:
                ShowDialog();
                break;
            case 2:
                InviteFirend();
                break;
            case 3:
                StartGame();
                break;
        }
    }

    /// <summary>
    /// A restart is possible only in PVE, when every player in the room has a saved record matching
    /// both their unique id and their current level, and when a current stage name is set that is
    /// neither of the two names listed below. One player without such a record makes the whole
    /// check false.
    /// </summary>
    bool IsCanReStart()
    {
        if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
        {
            return false;
        }
        bool isCan = true;
        foreach (var player in PhotonNetwork.PlayerList)
        {
            string playerID = PunGameLobbyCtrl.GetPlayerInfo_UniqueId(player.ActorNumber);
            int level = PunGameLobbyCtrl.GetPlayerInfo_Level(player.ActorNumber);

            bool isHadRecord = false;
            foreach (var data in OffLineDataMgr.singleton.gameRecordDataList)
            {
                if (data.user_unique_id == playerID && data.record_level == level)
                {
                    isHadRecord = true;
                    break;
                }
            }

            if (!isHadRecord)
            {
                isCan = false;
                break;
            }
        }

        // A null stage name or one of these two names also rules out a restart, whatever the
        // records say.
        if(OffLineDataMgr.singleton.cur_stage_name == null || OffLineDataMgr.singleton.cur_stage_name.Equals("LoadData") || OffLineDataMgr.singleton.cur_stage_name.Equals("SteamGameLobby"))
        {
            isCan = false;
        }

        return isCan;
    }

    bool IsCanJoinGame()
    {
        var gameMode = GameSettingMgr.singleton.gameMode;
        return false;
    }

    /// <summary>
    /// Room-master start sequence. It clears pending platform invites, closes and hides the room,
    /// chooses the client to host the game, and broadcasts RpcReadyStartGame to all clients,
    /// including this one. Non-masters reach only the invite clearing.
    /// </summary>
    void StartGame()
    {
        foreach (var platform in PlatformManager.PlatformInterfaces)
        {
            platform.Value.ClearInvites();
        }

        if (IsRoomMaster)
        {
            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                // Outside PVE, a room holding only the master does not start.
                if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
                {
                    return;
                }
            }

            //更新游戏房间状态
            StopAllCoroutines();
            PhotonNetwork.CurrentRoom.IsVisible = false;
            PhotonNetwork.CurrentRoom.IsOpen = false;

            // Chooses the new host before the RPC so that every client receives the same actor
            // number.
            int best_id = GetBestClientId();

            PunGameLobbyCtrl.SetRoomInfo_RoomMaster(PunGameLobbyCtrl.GetRoomInfo_RoomMaster()
                    .ActorNumber);

            // The receiver finds this panel by obj_path and the method by the name in method_name,
            // so the private Rpc methods here are reached only through these strings. Renaming one
            // of them means changing its string too.
            UICallMethodEventMessage evnt = new UICallMethodEventMessage();
            evnt.method_name = "RpcReadyStartGame";
            evnt.receiver_name = obj_path;
            evnt.int_para = best_id;
            // The restart decision is evaluated once on the room master and sent in the RPC, so
            // every client follows the same path in StartLoadScene.
            evnt.bool_para = IsCanReStart();
            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evnt);
        }
    }

    /// <summary>
    /// Runs on every client. It stores the restart flag, locks input, and lets the current master
    /// client hand the master role to the chosen actor if it differs, then begins loading.
    /// </summary>
    void RpcReadyStartGame(UICallMethodEventMessage evnt)
    {
        isCanReStart = evnt.bool_para;

        isCanInput = false;
        isStartGame = true;
        int mast_client_id = evnt.int_para;
        Debug.Log(mast_client_id);
        if (PhotonNetwork.CurrentRoom.MasterClientId != mast_client_id) 
        {
            // Only the present master client calls SetMasterClient, so exactly one client requests
            // the handover.
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer.Get(mast_client_id));
            }
        }

        StartLoadScene();
    }

    /// <summary>
    /// Returns the actor number of the player with the highest reported FPS. On a tie, the first
    /// one in PlayerList wins because the comparison is strict. The current master client keeps the
    /// role when its FPS is within 2 of the best.
    /// </summary>
    int GetBestClientId()
    {
        // The starting value is below any real FPS, so the first player always replaces it.
        float best_fps = int.MinValue;
        Player best_player = PhotonNetwork.MasterClient;
        foreach (var player in PhotonNetwork.PlayerList)
        {
            float fps = PunGameLobbyCtrl.GetPlayerInfo_FPS(player.ActorNumber);
            if (fps > best_fps)
            {
                best_fps = fps;
                best_player = player;
            }
        }

        float master_fps = PunGameLobbyCtrl.GetPlayerInfo_FPS(PhotonNetwork.MasterClient.ActorNumber);

        //保证主机优先
        if (best_player != PhotonNetwork.LocalPlayer)
        {
            // Example: master at 58 FPS and another player at 59.5 FPS. The difference of 1.5 is
            // under 2, so the master is kept. At 61 FPS the other player would win.
            if (Mathf.Abs(master_fps - best_fps) < 2f)
            {
                best_player = PhotonNetwork.MasterClient;
            }
        }

        Debug.LogWarning("max_fps_player.ID " + best_player.ActorNumber);
        return best_player.ActorNumber;
    }

    /// <summary>
    /// Loads the scene named in the room's "curScn" custom property. It returns early when that
    /// scene, given as a build index or a scene name, is already active.
    /// </summary>
    public void JoinPVPGame()
    {
        for (int i = 0; i < player_list.Count; ++i)
        {
            if (player_list[i].IsHadPlayer())
            {
                int player_id = player_list[i].PlayerID;
            }
        }

        object sceneToLoad = null;
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("curScn"))
        {
            sceneToLoad = PhotonNetwork.CurrentRoom.CustomProperties["curScn"];
            if (sceneToLoad is int && (SceneManagerHelper.ActiveSceneBuildIndex == (int)sceneToLoad))
            {
                return;
            }

            if (sceneToLoad is string && SceneManagerHelper.ActiveSceneName != null &&
                SceneManagerHelper.ActiveSceneName.Equals((string)sceneToLoad))
            {
                return;
            }
        }

        Debug.LogWarning(sceneToLoad);

        if (sceneToLoad is int)
        {
            PhotonNetwork.LoadLevel((int)sceneToLoad);
        }
        else
        {
            PhotonNetwork.LoadLevel((string)sceneToLoad);
        }
    }

    /// <summary>
    /// Covers the screen, waits 3 seconds, then loads the given scene. An int is treated as a build
    /// index and anything else as a scene name.
    /// </summary>
    System.Collections.IEnumerator DelayChangeToPVPScene(object scene)
    {
        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.Null);
        yield return new WaitForSeconds(3.0f);
        if (scene is int)
        {
            PhotonNetwork.LoadLevel((int)scene);
        }
        else
        {
            PhotonNetwork.LoadLevel((string)scene);
        }
    }

    /// <summary>
    /// Prepares the session and leaves the room UI. It has three paths: restart from records, a
    /// solo player switched to local offline PVE, or online multiplayer with saved player data and
    /// an updated recent-player list. All paths then leave the lobby and drop this panel's input
    /// and callbacks.
    /// </summary>
    void StartLoadScene()
    {
        // Photon's DisconnectTimeout is in milliseconds, so this allows 20 seconds during scene
        // loading.
        PhotonNetwork.NetworkingClient.LoadBalancingPeer.DisconnectTimeout = 20 * 1000;

        isStartGame = true;
        isCanInput = false;
        ddSystem.stageCtrl.ResetEveryClientsLoadSceneOverTag();
        // The session always starts with a single controller entry, Controller_1.
        GameSettingMgr.singleton.type_list = new List<ControllerType>();
        GameSettingMgr.singleton.type_list.Add(ControllerType.Controller_1);

        if (isCanReStart)
        {
            int player_num = PhotonNetwork.CurrentRoom.PlayerCount;

            // On restart, MaxPlayers shrinks to the current count so that the room cannot be
            // refilled, and the game type follows the count: 1 is single player, more is online
            // multiplayer.
            if (player_num == 1)
            {
                PhotonNetwork.CurrentRoom.MaxPlayers = player_num;
                GameSettingMgr.singleton.player_num = player_num;
                GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
            }
            else
            {
                PhotonNetwork.CurrentRoom.MaxPlayers = player_num;
                GameSettingMgr.singleton.player_num = player_num;
                GameSettingMgr.singleton.gameType = GameType.OnlineMutilPlayer;
            }
            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                OffLineDataMgr.singleton.SavePlayerData();
            }
            
            

            // The restart path loads through the reconnect scene instead of the covers at the end
            // of this method.
            StartCoroutine(DelayLoadReconnectSceneSetTips());
        }
        else
        {
            Debug.LogWarning("Start game player count" + PhotonNetwork.CurrentRoom.PlayerCount);
            // A lone player is forced into PVE and moved to a local offline room by
            // SinglePlayerLoadScene.
            if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                PhotonNetwork.CurrentRoom.MaxPlayers = 1;
                GameSettingMgr.singleton.player_num = 1;
                GameSettingMgr.singleton.gameType = GameType.SingelPlayer;
                // change game mode to P V E
                GameSettingMgr.singleton.gameMode = GameMode.PVE;
                StartCoroutine(SinglePlayerLoadScene());
            }
            else
            {
                GameSettingMgr.singleton.player_num = PhotonNetwork.CurrentRoom.PlayerCount;
                GameSettingMgr.singleton.gameType = GameType.OnlineMutilPlayer;
                if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
                {
                
                    // For each occupied slot, remote players get a fresh GameRecordData as their
                    // TagObject, while the local player's existing record only gets its actor
                    // number. Each slot's face seed is copied into player_seed_list by slot index.
                    for(int i = 0; i < player_list.Count; i++)
                    {
                        if (player_list[i].IsHadPlayer())
                        {
                            int network_player_id = player_list[i].PlayerID;
                            Player p = PhotonNetwork.LocalPlayer.Get(network_player_id);
                            if (!p.IsLocal)
                            {
                                GameRecordData data = new GameRecordData();
                                data.record_index = 0;
                                data.user_unique_id = PunGameLobbyCtrl.GetPlayerInfo_UniqueId(network_player_id);
                                data.photonPlayerId = p.ActorNumber;
                                p.TagObject = data;
                            }
                            else
                            {
                                ((GameRecordData)p.TagObject).photonPlayerId = network_player_id;
                            }
                            GameSettingMgr.singleton.player_seed_list[i] = PunGameLobbyCtrl.GetPlayerInfo_PlayerSeed(network_player_id);
                        }
                    }

                    OffLineDataMgr.singleton.SavePlayerData();
                }

                

                // Loads the saved recent-player list, a JSON object whose "RecentPlayerList" array
                // holds entries with NickName, PlayerId and Platform.
                var resultDictionary = Json.Deserialize(GameDataPersistance.GetRecentPlayerList()) as Dictionary<string, object>;
                var trackedList = resultDictionary["RecentPlayerList"] as List<object>;
                var illegalList = new List<object>();

                //remove illegal player
                foreach(var obj in trackedList)
                {
                    var trackedListDic = obj as Dictionary<string, object>;
                    if (!trackedListDic.ContainsKey("PlayerId"))
                    {
                        continue;
                    }

                    string playerID = Convert.ToString(trackedListDic["PlayerId"]);

                    if (!NetworkMgr.gameLobbyCtrl.IsLegalUniqueId(playerID))
                    {
                        illegalList.Add(obj);
                        continue;
                    }

                    foreach (var p in PhotonNetwork.PlayerList)
                    {
                        if (p == PhotonNetwork.LocalPlayer) { continue; }

                        string id = PunGameLobbyCtrl.GetPlayerInfo_PlayerId(p.ActorNumber);
                        if (playerID == id)
                        {
                            illegalList.Add(obj);
                            break;
                        }
                    }
                }

                //remove illegal data
                for(int i = illegalList.Count - 1; i >= 0; --i)
                {
                    trackedList.Remove(illegalList[i]);
                }



                //remove unused data
                int sum = trackedList.Count + PhotonNetwork.PlayerList.Length - 8;
                if (sum > 0)
                {
                    for(int i = sum - 1; i >= 0; --i)
                    {
                        trackedList.RemoveAt(i);
                    }
                }

                // Appends every player except the local one, so the newest contacts sit at the
                // end, where the trimming above does not reach.
                foreach(var p in PhotonNetwork.PlayerList)
                {
                    if (p == PhotonNetwork.LocalPlayer) { continue; }

                    string nickName = PunGameLobbyCtrl.GetPlayerInfo_NickName(p.ActorNumber);
                    string playerId = PunGameLobbyCtrl.GetPlayerInfo_PlayerId(p.ActorNumber);
                    string platform = PunGameLobbyCtrl.GetPlayerInfo_Platform(p.ActorNumber).ToString();

                    var dic = new Dictionary<string, string>();
                    dic.Add("NickName", nickName);
                    dic.Add("PlayerId", playerId);
                    dic.Add("Platform", platform);

                    trackedList.Add(dic);
                }


                GameDataPersistance.SaveRecentPlayerList(Json.Serialize(resultDictionary));
            }
        }
        PhotonNetwork.LeaveLobby();

        // From here this panel stops receiving input and room callbacks. The room-property
        // callback is cleared outright, not just unsubscribed.
        InputListeningSub.GetInstance().removeObserver(this);

        PunGameLobbyCtrl.PhotonRoomMasterSwitch -= PhotonRoomMasterSwitch;
        PunGameLobbyCtrl.PhotonRoomCustomRoomPropertiesChanged = null;
        UnRegisterGamelobbyCallback();

        // Only the non-restart multiplayer path covers here. The solo and restart paths start
        // their own covers inside their coroutines.
        if(!isCanReStart && PhotonNetwork.CurrentRoom.PlayerCount != 1)
        {
            if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.LoadDataOnline);
            }
            else
            {
                UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.StartPVPMode);
            }
        }
    }

    /// <summary>
    /// Moves a lone player into a local offline room. It stops Photon, waits until the client is
    /// neither connected nor in a room, then turns on offline mode and creates a room with a random
    /// suffix from 0 to 9999 before covering with the data-loading scene.
    /// </summary>
    System.Collections.IEnumerator SinglePlayerLoadScene()
    {
        yield return new WaitForEndOfFrame();
        UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.record_load_str[GameSettingMgr.singleton.language], Color.white);
        yield return new WaitForEndOfFrame();
        PunGameLobbyCtrl.StopPhoton();
        yield return new WaitForSeconds(0.1f);
        // Offline mode is switched on only after the client has fully disconnected, as checked by
        // the loop below.
        PhotonNetwork.OfflineMode = false;
        while (PhotonNetwork.IsConnected || PhotonNetwork.InRoom)
        {
            yield return new WaitForSeconds(0.1f);
        }
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("LocalRoom" + UnityEngine.Random.Range(0, 10000).ToString(), new RoomOptions()
        { 
            CleanupCacheOnLeave = false
        }, null);
        yield return new WaitForEndOfFrame();
        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.LoadDataOnline);
    }

    /// <summary>
    /// Sets the record-loading tip 1.5 seconds after being started.
    /// </summary>
    System.Collections.IEnumerator ClientDelayLoadRecordSetTips()
    {
        yield return new WaitForSeconds(1.5f);
        UIMgr.Instance.sceneChange.SetTipsStr(UITextCtrl.Instance.record_load_str[GameSettingMgr.singleton.language], Color.white);
    }

    /// <summary>
    /// Restart path. It covers with the reconnect scene and waits 1.5 seconds. For a single player
    /// it then swaps to a local offline room as SinglePlayerLoadScene does, and for every count it
    /// loads "ReconnectScene".
    /// </summary>
    System.Collections.IEnumerator DelayLoadReconnectSceneSetTips()
    {
        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.ReconnectScene);
        yield return new WaitForSeconds(1.5f);

        if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
        {
            PunGameLobbyCtrl.StopPhoton();
            yield return new WaitForSeconds(0.1f);
            PhotonNetwork.OfflineMode = false;
            while (PhotonNetwork.IsConnectedAndReady || PhotonNetwork.InRoom)
            {
                yield return new WaitForSeconds(0.1f);
            }
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("LocalRoom" + UnityEngine.Random.Range(0, 10000).ToString(), null, null);
        }
        PhotonNetwork.LoadLevel("ReconnectScene");
    }

    /// <summary>
    /// Opens the invite panel and hands it input through isSubMenuInput. It does nothing while the
    /// room is full.
    /// </summary>
    void InviteFirend()
    {
        if (isCanInviteFriend)
        {
            isSubMenuInput = true;
            _inviteFriend.gameObject.SetActive(true);
            _inviteFriend.Refresh();
        }
    }

    /// <summary>
    /// The flag depends only on whether the room has a free slot; the isCan argument does not
    /// change it. Example: 3 players in a 4-slot room enables invites with a white label, and 4 of
    /// 4 disables them with a grey label.
    /// </summary>
    public void SetIsCanInvite(bool isCan)
    {
        if (PhotonNetwork.PlayerList.Length < PhotonNetwork.CurrentRoom.MaxPlayers)
        {
            isCanInviteFriend = true;
        }
        else
        {
            isCanInviteFriend = false;
        }

        if (isCanInviteFriend)
        {
            menu_list[2].transform.parent.GetComponent<TMPro.TextMeshProUGUI>().color = UnityEngine.Color.white;
        }
        else
        {
            menu_list[2].transform.parent.GetComponent<TMPro.TextMeshProUGUI>().color = new Color(0.317f, 0.317f, 0.317f);
        }
    }

    void ShowDialog()
    {
        isSubMenuInput = true;
        dialogListCtrl.Show();
    }

    /// <summary>
    /// Hands input back to the main menu by clearing the sub-menu mode. It is public, so other
    /// panels can call it.
    /// </summary>
    public void GetControl()
    {
        isSubMenuInput = false;
    }

    /// <summary>
    /// Leaves the room and returns to the lobby UI after showing tips. Only the room master has the
    /// idle timer to stop first.
    /// </summary>
    void BackToMenu(string tips)
    {
        if (IsRoomMaster)
        {
            if (CreateRoomTimerRoutine != null)
            {
                StopCoroutine(CreateRoomTimerRoutine);
                CreateRoomTimerRoutine = null;
            }
        }

        StartCoroutine(BackToMenuTimer(tips));
    }

    /// <summary>
    /// Shows the tip, which also locks input, and waits three frames. If connected, it leaves the
    /// room and lobby and waits until out of the lobby. It then waits up to 8 seconds to be
    /// connected and up to 8 seconds to enter the lobby; if either runs out, it goes to the main
    /// menu. Otherwise it hides this panel, which shows the lobby UI.
    /// </summary>
    System.Collections.IEnumerator BackToMenuTimer(string tips)
    {
        ShowTips(tips, Color.white);
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (PhotonNetwork.IsConnectedAndReady)
        {
            PunGameLobbyCtrl.LeaveRoom();
            NetworkMgr.gameLobbyCtrl.LeaveLobby();

            yield return new WaitForSeconds(1);

            while (PhotonNetwork.InLobby)
            {
                yield return new WaitForEndOfFrame();
            }

        }
        float time = 8.0f;
        ShowTips(UITextCtrl.Instance.joining_lobby_str[GameSettingMgr.singleton.language], Color.white);
        // Counts down 0.1 per 0.1-second wait, so about 80 checks before giving up.
        while (!PhotonNetwork.IsConnectedAndReady)
        {
            time -= 0.1f;
            if (time <= 0)
            {
                ShowTips(UITextCtrl.Instance.join_lobby_failed_str[GameSettingMgr.singleton.language], Color.red);
                yield return new WaitForSeconds(2f);
                BackToMainMenu();
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }

        bool isCanJoin = false;

        // JoinLobby is called only when not already in a lobby. If it is not called, isCanJoin
        // stays false and the wait below is skipped.
        if (!PhotonNetwork.InLobby)
        {
            isCanJoin = PhotonNetwork.JoinLobby();
        }

        time = 8.0f;
        if (isCanJoin)
        {
            
            while (!PhotonNetwork.InLobby)
            {
                time -= Time.deltaTime;
                if (time <= 0)
                {
                    ShowTips(UITextCtrl.Instance.join_lobby_failed_str[GameSettingMgr.singleton.language], Color.red);
                    yield return new WaitForSeconds(2f);
                    BackToMainMenu();
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        Debug.LogWarning("isCanJoin" + isCanJoin);
        Hide();
    }

    /// <summary>
    /// Locks all input and covers to the main menu scene; this is the fallback when the lobby
    /// cannot be reached.
    /// </summary>
    void BackToMainMenu()
    {
        isCanInput = false;
        ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
        
        UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.MainMenu);
    }

    /// <summary>
    /// If the start RPC has already arrived, any member change cancels loading, removes the cover
    /// and returns to the lobby with a connection error. In every case the labels and slots are
    /// refreshed.
    /// </summary>
    private void PhotonRoomMerberEnterOrLeave(Player player)
    {
        if (isStartGame)
        {
            UIMgr.Instance?.sceneChange?.UnCover();
            BackToMenu(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language]);
        }
        Debug.LogWarning("PhotonRoomMerberEnterOrLeave ");
        ChangeLanguage();
        ReflashPlayerList();
    }

    /// <summary>
    /// Called when the master changes. The new master also publishes its ping and starts its own
    /// 240-second idle timer, since the room-master timer belongs to whoever is master.
    /// </summary>
    private void PhotonRoomMasterSwitch(Player player)
    {
        ChangeLanguage();
        ReflashPlayerList();
        JoinPaltformLobby();

        if (PhotonNetwork.IsMasterClient)
        {
            PunGameLobbyCtrl.SetRoomInfo_Ping();

            CreateRoomTimerRoutine = StartCoroutine(CreateRoomTimer());
        }
    }

    private void FailedToConnectToPhoton(DisconnectCause cause)
    {
        DisconnectedFromPhoton();
    }

    private void DisconnectedFromPhoton()
    {
        BackToMenu(UITextCtrl.Instance.connect_error_str[GameSettingMgr.singleton.language]);
    }

    private void PhotonRoomCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable table)
    {
        IsCanJoinGame();
    }

    /// <summary>
    /// Picks a new random face seed, stores it in the local player's info and broadcasts it with
    /// the local actor number, so every client, this one included, redraws that slot through
    /// RpcChangeFace.
    /// </summary>
    void ChangeFace()
    {
        //change face img
        UICallMethodEventMessage evnt = new UICallMethodEventMessage();
        evnt.method_name = "RpcChangeFace";
        evnt.receiver_name = obj_path;

        int playerSeed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
        evnt.int_para = playerSeed;
        evnt.string_para = PhotonNetwork.LocalPlayer.ActorNumber.ToString();

        PunGameLobbyCtrl.SetPlayerInfo_PlayerSeed(playerSeed);

        UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evnt);
    }

    void RpcChangeFace(UICallMethodEventMessage evnt)
    {
        int playerSeed = evnt.int_para;
        // The actor number travels as a string and is parsed with the invariant culture to get the
        // same digits on every client.
        int ActorNumber = Int32.Parse(evnt.string_para, System.Globalization.CultureInfo.InvariantCulture);
        foreach (var player in player_list)
        {
            if (player.IsPlayer(ActorNumber))
            {
                player.ChangeFace(playerSeed);
            }
        }
    }

    /// <summary>
    /// Shows a message 100 units below the panel centre and locks input. Input returns only through
    /// Show.
    /// </summary>
    void ShowTips(string tips_str, Color color)
    {
        isCanInput = false;
        tips_obj.SetActive(true);
        tips_obj.transform.localPosition = new Vector3(0, -100, 0);
        tips_text.text = tips_str;
        tips_text.color = color;
    }

    /// <summary>
    /// Activates only the highlight object at current_index. With current_index -1, every highlight
    /// is hidden.
    /// </summary>
    void ShowSelected()
    {
        for (int i=0;i< menu_count; i++)
        {
            if(i == current_index)
            {
                menu_list[i].gameObject.SetActive(true);
            }
            else
            {
                menu_list[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Brings the panel on screen and enables input. It sets the room name, passed through the chat
    /// filter, positions the slots, registers room and lobby callbacks, refreshes players and
    /// invite state, and for the room master starts the idle timer.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        transform.localPosition = tar_pos;
        isCanInput = true;


        string str = UITextCtrl.Instance.room_name_str[GameSettingMgr.singleton.language] + " : " + PhotonNetwork.CurrentRoom.Name;
        // The filter is given the room master's unique id together with the room-name text.
        str = NetworkMgr.sensitiveWordFilter.FilterSensitiveWord_Chat(str, PunGameLobbyCtrl.GetPlayerInfo_UniqueId(PunGameLobbyCtrl.GetRoomInfo_RoomMaster().ActorNumber));
        room_name_text.text = str;
        var show_player_pos = new List<Vector3>();
        // Four fixed slot positions, so player_list must hold no more than four widgets.
        show_player_pos.Add(new Vector3(-690, 137, 0));
        show_player_pos.Add(new Vector3(-230, 137, 0));
        show_player_pos.Add(new Vector3(230, 137, 0));
        show_player_pos.Add(new Vector3(690, 137, 0));

        for (int i=0;i< player_list.Count; ++i)
        {
            player_list[i].HidePlayer();
            player_list[i].Show(show_player_pos[i]);
        }
        // ChangeLanguage sets menu_count before ShowSelected uses it.
        ChangeLanguage();
        ShowSelected();
        // Some callbacks are assigned, replacing any earlier handler, and others are added with
        // +=. Hide removes the += ones again so that repeated Show calls do not stack them.
        PunGameLobbyCtrl.PhotonRoomMerberEnterOrLeave = PhotonRoomMerberEnterOrLeave;
        PunGameLobbyCtrl.PhotonRoomMasterSwitch += PhotonRoomMasterSwitch;
        PunGameLobbyCtrl.DisconnectedFromPhoton = DisconnectedFromPhoton;
        PunGameLobbyCtrl.ConnectedMasterFailed += FailedToConnectToPhoton;
        PunGameLobbyCtrl.PhotonRoomCustomRoomPropertiesChanged = PhotonRoomCustomRoomPropertiesChanged;
        ReflashPlayerList();
        SetIsCanInvite(false);
        RegisterGamelobbyCallback();

        ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;
        InputListeningSub.GetInstance().addObserver(this);
        CheckedIsCanStart();
        JoinPaltformLobby();


        if (IsRoomMaster)
        {
            CreateRoomTimerRoutine = StartCoroutine(CreateRoomTimer());
        }

    }

    /// <summary>
    /// Runs the restart check once more 2 seconds later and relabels Start as continue or start.
    /// </summary>
    System.Collections.IEnumerator CheckIsCanReStartTimer()
    {
        yield return new WaitForSeconds(2f);
        if (IsCanReStart())
        {
            menu_list[3].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.continues_str[GameSettingMgr.singleton.language];
        }
        else
        {
            menu_list[3].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.start_str[GameSettingMgr.singleton.language];
        }
    }

    /// <summary>
    /// Labels Start at once, then restarts the delayed check. Both coroutine calls use the string
    /// name, because StopCoroutine with a string only stops coroutines that were started by name.
    /// </summary>
    void CheckIsCanReStart()
    {
        if (IsCanReStart())
        {
            menu_list[3].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.continues_str[GameSettingMgr.singleton.language];
        }
        else
        {
            menu_list[3].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.start_str[GameSettingMgr.singleton.language];
        }

        StopCoroutine("CheckIsCanReStartTimer");
        StartCoroutine("CheckIsCanReStartTimer");
    }

    /// <summary>
    /// Idle timeout for the room master. After 240 seconds it shows a warning, waits 3 seconds,
    /// leaves the room and lobby, waits until out of the room and rejoins the lobby. It reports a
    /// disconnect if the lobby is not reached within 10 seconds, otherwise it hides the panel.
    /// </summary>
    System.Collections.IEnumerator CreateRoomTimer()
    {
        Debug.LogWarning("CreateRoomTimer");
        yield return new WaitForSeconds(240f);

        isCanInput = false;
        ShowTips(UITextCtrl.Instance.wait_to_long_and_exit_str[GameSettingMgr.singleton.language], Color.red);

        yield return new WaitForSeconds(3f);

        PunGameLobbyCtrl.LeaveRoom();
        NetworkMgr.gameLobbyCtrl.LeaveLobby();
        ShowTips(UITextCtrl.Instance.leaving_room_str[GameSettingMgr.singleton.language], Color.white);

        yield return new WaitForSeconds(1f);
        while (PhotonNetwork.InRoom)
        {
            yield return new WaitForEndOfFrame();
        }

        if (!PhotonNetwork.InLobby)
        {
            PhotonNetwork.JoinLobby();
        }
        float timer = 10.0f;
        while (!PhotonNetwork.InLobby)
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                DisconnectedFromPhoton();
                CreateRoomTimerRoutine = null;
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
        CreateRoomTimerRoutine = null;
        Hide();
    }

    /// <summary>
    /// Applies the current language to the menu labels and rebuilds the master-only state: the
    /// Start entry is shown and menu_count is 4 for the room master, hidden and 3 for others. It
    /// also refreshes the voice-key hint.
    /// </summary>
    void ChangeLanguage()
    {
        menu_list[0].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.exit_str[GameSettingMgr.singleton.language];
        menu_list[1].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.show_dialog_str[GameSettingMgr.singleton.language];
        menu_list[2].GetComponentInParent<TMPro.TextMeshProUGUI>().text = UITextCtrl.Instance.invite_str[GameSettingMgr.singleton.language];
        if (IsRoomMaster)
        {
            menu_list[3].transform.parent.gameObject.SetActive(true);

            CheckIsCanReStart();

            menu_count = 4;
        }
        else
        {
            menu_count = 3;
            menu_list[3].transform.parent.gameObject.SetActive(false);
        }

        //VoiceKey
        var voice_key = transform.Find("KeyTips_VoiceTips").GetComponent<KeyTipsUI>();
        voice_key.tips_str = UITextCtrl.Instance.openOrCloseMic;
        voice_key.ShowInMenu(false, false);
        // The voice-key hint is hidden when the Photon cloud region is "cn".
        voice_key.gameObject.SetActive(PhotonNetwork.NetworkingClient.CloudRegion != "cn");
    }

    /// <summary>
    /// Returns to the lobby UI. It parks the tips and the panel off-screen, closes an open dialog
    /// list, resets to menu entry 0, shows and refreshes the lobby room list, and detaches input
    /// and the += callbacks registered in Show.
    /// </summary>
    void Hide()
    {
        //重置menu
        ShowSelected();
        foreach (var player in player_list)
        {
            player.HideSelected();
        }

        tips_obj.SetActive(false);
        tips_obj.transform.localPosition = new Vector3(-10000, -10000, 0);


        transform.localPosition = far_pos;
        isCanInput = false;
        // The dialog list is closed only when it was the active sub-menu and its object is still
        // active.
        if (isSubMenuInput)
        {
            if (dialogListCtrl != null && dialogListCtrl.gameObject.activeSelf)
            {
                dialogListCtrl?.BackToMenu();
            }
        }
        isSubMenuInput = false;
        current_index = 0;

        UIMgr.Instance.gameLobbyUI.Show();

        UIMgr.Instance.gameLobbyUI.UpdateRoomList();

        InputListeningSub.GetInstance().removeObserver(this);

        PunGameLobbyCtrl.PhotonRoomMerberEnterOrLeave = null;
        PunGameLobbyCtrl.PhotonRoomMasterSwitch -= PhotonRoomMasterSwitch;
        PunGameLobbyCtrl.ConnectedMasterFailed -= FailedToConnectToPhoton;

        UnRegisterGamelobbyCallback();

        _inviteFriend.gameObject.SetActive(false);
        kick_tips.gameObject.SetActive(false);
    }

    /// <summary>
    /// Mouse hover over a menu entry. It is ignored while the invite panel or dialog list holds
    /// input, but it can pull focus out of the player row. The change sound plays only when the
    /// entry actually changes.
    /// </summary>
    public void OnOverMenu(int index)
    {
        if (!isCanInput)
        {
            return;
        }

        if (isSubMenuInput && current_index != -1)
        {
            return;
        }
        if (current_index != index)
        {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
        }
        isSubMenuInput = false;

        HideAllSelectedPlayer();
        current_index = index;
        ShowSelected();
    }

    /// <summary>
    /// Mouse click on a menu entry. It uses the same gate as hover, then selects the entry and runs
    /// it through Confirm.
    /// </summary>
    public void OnClickMenu(int index)
    {
        if (!isCanInput)
        {
            return;
        }

        if (isSubMenuInput && current_index != -1)
        {
            return;
        }

        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
        HideAllSelectedPlayer();

        current_index = index;
        ShowSelected();

        Confirm();
    }

    /// <summary>
    /// Hovering a player slot, for the room master only, enters the player row with that slot
    /// highlighted and clears every menu highlight.
    /// </summary>
    public void OnOverPlayer(int index)
    {
        if (!isCanInput)
        {
            return;
        }
        if (!IsRoomMaster)
        {
            return;
        }
        if (current_index != index)
        {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
        }

        current_selected_player = index;
        isSubMenuInput = true;
        current_index = -1;
        ShowSelectedPlayer();
        ShowSelected();
    }

    /// <summary>
    /// Clicking a player slot, for the room master only, selects it and opens the kick
    /// confirmation.
    /// </summary>
    public void OnClickPlayer(int index)
    {
        if (!isCanInput)
        {
            return;
        }
        if (!IsRoomMaster)
        {
            return;
        }
        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);

        current_selected_player = index;
        KickPlayer();
    }

    /// <summary>
    /// Loops over PlayerNumber, so this assumes the room's MaxPlayers does not exceed the number of
    /// slot widgets.
    /// </summary>
    void ShowSelectedPlayer()
    {
        for(int i = 0; i < PlayerNumber; ++i)
        {
            if(i == current_selected_player)
            {
                player_list[i].ShowSelected();
            }
            else
            {
                player_list[i].HideSelected();
            }
        }
    }

    void HideAllSelectedPlayer()
    {
        for (int i = 0; i < PlayerNumber; ++i)
        {
            player_list[i].HideSelected();
        }
    }

    /// <summary>
    /// Opens the kick confirmation only for an occupied slot that is not the local player. While it
    /// is open, the player row sends its keys to kick_tips.
    /// </summary>
    void KickPlayer()
    {
        if (!IsRoomMaster)
        {
            return;
        }
        currentSelectedKickPlayer = current_selected_player;
        if(
            player_list[currentSelectedKickPlayer].IsHadPlayer() &&
            !player_list[currentSelectedKickPlayer].IsPlayer(PhotonNetwork.LocalPlayer.ActorNumber)
        ) {
            isKickPlayerConfirmInput = true;
            string tips_str = string.Format(UITextCtrl.Instance.kick_confirm_str[GameSettingMgr.singleton.language],
                player_list[currentSelectedKickPlayer].GetNickName());
            kick_tips.tips_string = tips_str;
            kick_tips.no_string = UITextCtrl.Instance.no_str[GameSettingMgr.singleton.language];
            kick_tips.yes_string = UITextCtrl.Instance.yes_str[GameSettingMgr.singleton.language];
            kick_tips.Show(true);
        }
    }

    /// <summary>
    /// Handles the result of the kick dialog. On yes, it broadcasts the kicked slot's actor number,
    /// and only the client with that number reacts in RpcKickPlayer.
    /// </summary>
    void ChoiceEnd(bool isConfirm)
    {
        isKickPlayerConfirmInput = false;
        if (!IsRoomMaster)
        {
            return;
        }

        if (isConfirm)
        {
            int playerKickID = player_list[currentSelectedKickPlayer].PlayerID;

            UICallMethodEventMessage evnt = new UICallMethodEventMessage();
            evnt.method_name = "RpcKickPlayer";
            evnt.receiver_name = obj_path;
            evnt.int_para = playerKickID;
            UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.All, evnt);
        }
    }

    void RpcKickPlayer(UICallMethodEventMessage evnt)
    {
        int kickPlayerID = evnt.int_para;
        if(kickPlayerID == PhotonNetwork.LocalPlayer.ActorNumber)
        {
            StartCoroutine(BeKickBackToMenuTimer());
        }
    }

    /// <summary>
    /// Runs on the kicked client. It shows the kick notice, leaves the room and lobby at once,
    /// waits until out of the room, then rejoins the lobby within 10 seconds or reports a
    /// disconnect, and finally hides the panel.
    /// </summary>
    System.Collections.IEnumerator BeKickBackToMenuTimer()
    {
        ShowTips(UITextCtrl.Instance.you_have_been_kick_str[GameSettingMgr.singleton.language], Color.red);
        PunGameLobbyCtrl.LeaveRoom();
        NetworkMgr.gameLobbyCtrl.LeaveLobby();

        yield return new WaitForSeconds(1f);

        ShowTips(UITextCtrl.Instance.leaving_room_str[GameSettingMgr.singleton.language], Color.white);

        yield return new WaitForSeconds(1f);
        while (PhotonNetwork.InRoom)
        {
            yield return new WaitForEndOfFrame();
        }

        if (!PhotonNetwork.InLobby)
        {
            PhotonNetwork.JoinLobby();
        }
        float timer = 10.0f;
        while (!PhotonNetwork.InLobby)
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                DisconnectedFromPhoton();
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }

        Hide();
    }

    /// <summary>
    /// Key-repeat state for held buttons; it only applies while the invite panel is open.
    /// </summary>
    float pressed_time = 0.2f;
    float pressed_timer = 0.0f;

    /// <summary>
    /// Dispatches raw input events. Single presses always reach HandleInput. A held button repeats
    /// only while the invite panel is open: the first repeat comes after 0.2 s and each later
    /// interval is 90% of the last, down to 0.05 s (0.2, 0.18, 0.162, …). Releasing the button
    /// resets the timing.
    /// </summary>
    public void onNotify(ObEvent obEvent)
    {
        switch (obEvent.type)
        {
            case ObEventType.ButtomIsPressed:
                {
                    if (_inviteFriend.gameObject.activeSelf)
                    {
                        // Unscaled time keeps the repeat speed independent of Time.timeScale.
                        pressed_timer += Time.unscaledDeltaTime;
                        if (pressed_timer > pressed_time)
                        {
                            pressed_timer = 0;
                            pressed_time *= 0.9f;
                            if (pressed_time < 0.05f)
                            {
                                pressed_time = 0.05f;
                            }

                            HandleInput(obEvent);
                        }
                    }
                }
                break;
            case ObEventType.ButtomWasPressed:
                {
                    HandleInput(obEvent);
                }
                break;
            case ObEventType.ButtomReleased:
                {
                    if (_inviteFriend.gameObject.activeSelf)
                    {
                        pressed_time = 0.2f;
                        pressed_timer = 0;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Removes this panel from input and from the room callbacks so that a destroyed panel is not
    /// called back.
    /// </summary>
    private void OnDestroy()
    {
        InputListeningSub.GetInstance().removeObserver(this);

        PunGameLobbyCtrl.PhotonRoomMerberEnterOrLeave = null;
        PunGameLobbyCtrl.PhotonRoomMasterSwitch -= PhotonRoomMasterSwitch;
        PunGameLobbyCtrl.ConnectedMasterFailed -= FailedToConnectToPhoton;

        UnRegisterGamelobbyCallback();

        ClearSelfFromSub();
    }

    public void ClearSelfFromSub()
    {
        InputListeningSub.GetInstance().removeObserver(this);
    }

    #region PUN_CALLBACKS

    /// <summary>
    /// Ignored in offline mode, which is the local single-player room created when starting alone.
    /// </summary>
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);
        if (PhotonNetwork.OfflineMode)
        {
            return;
        }
        Debug.Log("OnMasterClientSwitched: " + newMasterClient.NickName);

        PhotonRoomMasterSwitch(newMasterClient);
    }

    #endregion PUN_CALLBACKS
}

}
