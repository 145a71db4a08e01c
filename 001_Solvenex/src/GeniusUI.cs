/*
 * Runs the talent screen shown between runs. It mirrors a player's talent trees into a grid of
 * cells at indices 0 to 30, with a sacrifice button at index 31, moves the selection with keys or
 * the mouse, and spends soul to level a talent up. Show calls Init and then LoadGenius, which
 * picks the current player's RecordMgr, rebuilds the cells from the data tree and turns input back
 * on after a short delay. Picking index 31 calls SacrificeLocal; its coroutine counts the soul
 * down, saves, then loads the next local player or, online, waits until every room member has
 * sacrificed before RestartGame reloads the stage. Online, level-ups and sacrifices go to the
 * other clients as RPC messages naming GeniusLevelUpNetCallback or SacrificeNetCallback, and a
 * 60-second countdown can sacrifice on the player's behalf.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PlayerSetting;
using InControl;
using Photon.Pun;
using Photon.Realtime;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    /// <summary>
    /// One instance serves every local player in turn: player_index moves forward after each
    /// sacrifice, and LoadGenius swaps recordMgr and the cell contents for the next player.
    /// </summary>
    public class GeniusUI : MonoBehaviour
    {
        /// <summary>
        /// Found in Awake by the scene object name "system"; it supplies audio, save data, input
        /// control and the stage restart used throughout.
        /// </summary>
        private DDSystem ddSystem;
        public Transform genius_root;

        /// <summary>
        /// Selected cell. 0-30 index menu_list entries that carry a GeniusUnitUI, and 31 is the
        /// sacrifice button. HandleInputOnClient moves it by fixed rules, and ShowSelected must run
        /// with false before a change and with true after it, or the old highlight stays on.
        /// </summary>
        private int item_index;//栏目index
        private int player_index;//玩家index
        /// <summary>
        /// ActorNumbers of room members who have sacrificed. A restart fires once its count reaches
        /// the room's player count.
        /// </summary>
        private List<int> sacrificePlayerList;
        /// <summary>
        /// Controller assigned to each local player, indexed by player_index. Filled in Init from
        /// the game settings, so it stays null until Show has run.
        /// </summary>
        private List<ControllerType> controllType_list;

        //UI控件
        private TextMeshProUGUI soul_text;
        private TextMeshProUGUI level_text;
        private Image player_image;
        private TextMeshProUGUI genius_name_text;//天赋名称
        private TextMeshProUGUI genius_intro_text;//天赋介绍
        private TextMeshProUGUI genius_price_text;//天赋售价文字
        private TextMeshProUGUI genius_soul_text;//天赋售价
        private TextMeshProUGUI count_down_text;//倒计时文本
        private Transform readyPlayerList;//用于网络游戏中，显示当前房间列表的准备 或 是 祭祀完成状态
        public List<Sprite> player_sprite_list;//玩家头像
        /// <summary>
        /// Indices match item_index: 0-30 must have a GeniusUnitUI component, and entry 31 is only
        /// shown or hidden as the sacrifice highlight.
        /// </summary>
        public List<GameObject> menu_list;//所有可进行升级的按钮的list
        private RecordMgr recordMgr;//玩家数据管理
        /// <summary>
        /// Set in LoadGeniusTraversal. It stays true only when every tree object under the data
        /// root is active, and it decides whether navigation passes through cells 27-30.
        /// </summary>
        private bool isUnlockTree4;
        //控制面板移动位置
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);
        /// <summary>
        /// Position that Show moves the panel to.
        /// </summary>
        private Vector3 tar_pos = Vector3.zero;
        //台词
        public EvilTalk evilTalk;

        /// <summary>
        /// Cleared in Start only for OnlineMutilPlayer. It picks between per-controller local input
        /// and the networked path with its ready list, RPCs and countdown.
        /// </summary>
        private bool isLocalGame = true;//是否为本地离线模式
        /// <summary>
        /// Cleared when a sacrifice animation starts and set again 0.5 s after LoadGenius, so key
        /// and mouse input are ignored during the soul count-down and while a new player's cells
        /// load.
        /// </summary>
        private bool isCanInput = true;

        /// <summary>
        /// 祭祀完成玩家的 唯一ID
        /// </summary>
        private string ownerUniqueID;
        /// <summary>
        /// Sent as receiver_name in every RPC message so the other clients can find this component
        /// by its scene path. It must match where this object sits in the hierarchy.
        /// </summary>
        private const string obj_path = "UI_Root/GeniusUI";

        //按键提示
        public List<KeyTipsUI> key_tips_ui_list;
        public GameObject ready_tips_obj;

        //倒计时相关，倒计时结束后强制进行一次祭祀
        private int count_time = 60;
        /// <summary>
        /// Guard that lets RestartGame act once. OnPlayerLeft, SacrificeNetCallback and
        /// RecoverSoulAnim can each reach it.
        /// </summary>
        private bool isRestartGame = false;
        /// <summary>
        /// The running countdown coroutine, kept so SacrificeLocal and LoadGenius can stop it
        /// before starting another one.
        /// </summary>
        private IEnumerator countDownIEnum;
        private int loadGeniusOverNum;
        
        /// <summary>
        /// Caches the UI parts by fixed child paths under this object. A missing child makes Find
        /// return null and GetComponent throw, so the prefab layout must match these paths.
        /// </summary>
        private void Awake()
        {
            // genius_root is reassigned here even though it is public, so a value set in the
            // inspector is replaced by the "genius_list" child.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            genius_root = this.transform.Find("genius_list");

            #region Init
            if (soul_text == null)
            {
                soul_text = this.transform.Find("soul_text/soul").GetComponent<TextMeshProUGUI>();
            }
            if (level_text == null)
            {
                level_text = this.transform.Find("level_text/level").GetComponent<TextMeshProUGUI>();
            }
            if (genius_name_text == null)
            {
                genius_name_text = this.transform.Find("intro/name").GetComponent<TextMeshProUGUI>();
            }
            if (genius_intro_text == null)
            {
                genius_intro_text = this.transform.Find("intro/intro").GetComponent<TextMeshProUGUI>();
            }
            if (genius_price_text == null)
            {
                genius_price_text = this.transform.Find("intro/price_text").GetComponent<TextMeshProUGUI>();
            }
            if (genius_soul_text == null)
            {
                genius_soul_text = this.transform.Find("intro/price").GetComponent<TextMeshProUGUI>();
            }
            if (count_down_text == null)
            {
                count_down_text = this.transform.Find("countdown_text").GetComponent<TextMeshProUGUI>();
            }
            // The player portrait and the ready list are fetched each time, with no null check.
            player_image = this.transform.Find("player_name").GetComponent<Image>();
            readyPlayerList = this.transform.Find("ReadyPlayerList");
            #endregion
        }

        /// <summary>
        /// Runs after Awake. It only settles the game mode and the sacrifice list; the per-player
        /// setup waits for Show.
        /// </summary>
        private void Start()
        {
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                isLocalGame = false;
            }
            // Created here and not in Awake, so network callbacks that arrive before Start would
            // find it null.
            sacrificePlayerList = new List<int>();
            // A static event, so OnDestroy and RestartGame both unsubscribe to keep a destroyed
            // panel from being called. Removing a handler that is already gone has no effect.
            PunGameLobbyCtrl.OthersDisconnectedFromPhotonOrLeaveRoom += OnPlayerLeft;
        }

        /// <summary>
        /// Drops a leaving player from the sacrificed set and re-checks completion against the
        /// room's current player count, so the others do not wait on someone who has left.
        /// </summary>
        private void OnPlayerLeft(Player otherPlayer)
        {
            sacrificePlayerList.Remove(otherPlayer.ActorNumber);

            // Uses >= rather than == because the room can shrink below the number already
            // recorded.
            if (sacrificePlayerList.Count >= PhotonNetwork.CurrentRoom.PlayerCount)
            {
                RestartGame();
            }
        }

        /// <summary>
        /// Pairs with the subscription in Start.
        /// </summary>
        private void OnDestroy()
        {
            PunGameLobbyCtrl.OthersDisconnectedFromPhotonOrLeaveRoom -= OnPlayerLeft;
        }

        #region 输入
        /// <summary>
        /// Single entry point for key input from the input controller. Local play filters by
        /// controller, while networked play takes all input from this client.
        /// </summary>
        public void HandleInput(ControllerType contrl_type, InputController.KeyType input)
        {
            if (isLocalGame)
            {
                HandleInputOnLocal(contrl_type, input);
            }
            else
            {
                HandleInputOnNet(input);
            }
        }

        /// <summary>
        /// Only the controller that belongs to the player whose turn it is may drive the screen.
        /// Other controllers' presses are dropped.
        /// </summary>
        public void HandleInputOnLocal(ControllerType contrl_type, InputController.KeyType input)
        {
            // After the last local player sacrifices, player_index equals the list count, so all
            // further input is ignored instead of indexing past the end.
            if(player_index >= controllType_list.Count)
            {
                return;
            }
            if (controllType_list[player_index] != contrl_type)
            {
                return;
            }
            HandleInputOnClient(input);
        }

        /// <summary>
        /// Online each client drives only its own panel, so no controller filtering is needed.
        /// </summary>
        public void HandleInputOnNet(InputController.KeyType input)
        {
            HandleInputOnClient(input);
        }

        /// <summary>
        /// Mouse hover in online mode. The move sound plays only when the hovered cell differs from
        /// the current one, so resting on a cell does not repeat it.
        /// </summary>
        public void HandleMouseInputOnNet(InputController.KeyType input, int index)
        {
            if(item_index != index)//播放移动音效
            {
                this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            }
            this.ShowSelected(false);
            item_index = index;
            this.ShowSelected(true);
        }

        /// <summary>
        /// Applies another client's navigation message to this panel: direction keys copy the
        /// sender's selected_index, and EXIT jumps to the sacrifice button. PickUp and other keys
        /// are not acted on here.
        /// </summary>
        public void HandleInputNetCallBack(UIInputEventMessage uiInputEvent)
        {
            // Messages this client sent itself are dropped, matched by owner id.
            if (ownerUniqueID == uiInputEvent.unique_id)//自己发送的消息自己不再处理 Rpc 的消息
            {
                return;
            }
            // Converts by name through the enum's string form. Enum.Parse throws if input_key's
            // text does not name a KeyType member.
            InputController.KeyType type = (InputController.KeyType)System.Enum.Parse(typeof(InputController.KeyType), uiInputEvent.input_key.ToString());
            switch (type)
            {
                case InputController.KeyType.Up:
                case InputController.KeyType.Down:
                case InputController.KeyType.Left:
                case InputController.KeyType.Right:
                    this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    this.ShowSelected(false);
                    this.item_index = uiInputEvent.selected_index;
                    this.ShowSelected(true);
                    break;
                case InputController.KeyType.EXIT:
                    this.ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false, false, true);
                    this.ShowSelected(false);
                    this.item_index = 31;
                    this.ShowSelected(true);
                    break;
            }
        }
        /// <summary>
        /// 客户端（本地）输入统一处理
        /// </summary>
        /// <param name="input"></param>
        private void HandleInputOnClient(InputController.KeyType input)
        {
            // Input is locked during the sacrifice animation and for 0.5 s after a new load.
            if(isCanInput == false)
            {
                return;
            }
            // Grid layout as the moves below treat it: column 0 holds 0-2 and column 1 holds 3-5,
            // then columns of six (6-11, 12-17, 18-23), then 24-26, then the sacrifice button 31.
            // Cells 27-30 form an extra row reached only when isUnlockTree4 is set. Up and Down
            // wrap inside a column, and Left and Right step between columns.
            switch (input)
            {
                case InputController.KeyType.Up:
                    this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    this.ShowSelected(false);
                    // First two columns. From the top cell, Up wraps to the bottom: 0 goes to 2,
                    // and 3 goes to 5, or to 27 when the extra row is unlocked. Other cells step
                    // up by one.
                    if (item_index < 6)//currect 0~5
                    {
                        if (item_index == 0 || item_index == 3)
                        {
                            if (isUnlockTree4)
                            {
                                item_index = (item_index == 0) ? 2 : 27;
                            }
                            else
                            {
                                item_index += 2;
                            }
                        }
                        else
                        {
                            item_index--;
                        }
                    }
                    else if (item_index < 24)//current 6~23
                    {
                        // Six-cell columns start at 6, 12 and 18, so index % 6 == 0 marks a top
                        // cell. Example: 12 wraps to 17 (12 + 5), or to 29 when the extra row is
                        // unlocked.
                        if (item_index % 6 == 0)
                        {
                            if (isUnlockTree4)
                            {
                                if (item_index == 6) item_index = 28;
                                if (item_index == 12) item_index = 29;
                                if (item_index == 18) item_index = 30;
                            }
                            else
                            {
                                item_index += 5;
                            }
                        }
                        else
                        {
                            item_index--;
                        }
                    }
                    else if (item_index < 27)//current 24~26
                    {
                        // Column 24-26 wraps from 24 to 26.
                        if(item_index == 24)
                        {
                            item_index = 26;
                        }
                        else
                        {
                            item_index--;
                        }
                    }
                    else//current 27~30
                    {
                        // From the extra row, Up lands on the bottom cell of the column it sits
                        // under: 27 to 5, 28 to 11, 29 to 17, 30 to 23. The sacrifice button at 31
                        // matches none of these and stays put.
                        if (item_index == 27) item_index = 5;
                        if (item_index == 28) item_index = 11;
                        if (item_index == 29) item_index = 17;
                        if (item_index == 30) item_index = 23;
                    }
                    this.ShowSelected(true);
                    break;
                case InputController.KeyType.Down:
                    this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    this.ShowSelected(false);
                    // Mirror of Up: the bottom cell 2 wraps to 0, and 5 wraps to 3, or to 27 when
                    // the extra row is unlocked.
                    if (item_index < 6)//currect 0~5
                    {
                        if (item_index == 2 || item_index == 5)
                        {
                            if (isUnlockTree4)
                            {
                                item_index = (item_index == 2) ? 0 : 27;
                            }
                            else
                            {
                                item_index -= 2;
                            }
                        }
                        else
                        {
                            item_index++;
                        }
                    }
                    else if (item_index < 24)//current 6~23
                    {
                        // (index - 5) % 6 == 0 holds for 11, 17 and 23, the bottom cells. Example:
                        // 17 wraps to 12 (17 - 5), or to 29 when unlocked.
                        if ((item_index - 5) % 6 == 0)
                        {
                            if (isUnlockTree4)
                            {
                                if (item_index == 11) item_index = 28;
                                if (item_index == 17) item_index = 29;
                                if (item_index == 23) item_index = 30;
                            }
                            else
                            {
                                item_index -= 5;
                            }
                        }
                        else
                        {
                            item_index++;
                        }
                    }
                    else if (item_index < 27)//current 24~26
                    {
                        if (item_index == 26)
                        {
                            item_index = 24;
                        }
                        else
                        {
                            item_index++;
                        }
                    }
                    else//current 27~30
                    {
                        if (item_index == 27) item_index = 3;
                        if (item_index == 28) item_index = 6;
                        if (item_index == 29) item_index = 12;
                        if (item_index == 30) item_index = 18;
                    }
                    this.ShowSelected(true);
                    break;
                case InputController.KeyType.Left:
                    this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    this.ShowSelected(false);
                    // Left from column 0 wraps to the 24-26 column at the far side: 0 to 24, 1 to
                    // 25, 2 to 26. Column 3-5 shifts back by 3.
                    if (item_index < 6)//currect 0~5
                    {
                        if (item_index == 0)
                        {
                            item_index = 24;
                        }
                        else if (item_index == 1)
                        {
                            item_index = 25;
                        }
                        else if (item_index == 2)
                        {
                            item_index = 26;
                        }
                        else
                        {
                            item_index -= 3;
                        }
                    }
                    else if (item_index < 12)//current 6~11
                    {
                        // Halving maps the six-cell column onto the three-cell one: 6 and 7 go to
                        // 3, 8 and 9 to 4, 10 and 11 to 5.
                        item_index /= 2;
                    }
                    else if (item_index < 24)//current 12~23
                    {
                        item_index -= 6;
                    }
                    else if (item_index < 27)//current 24~26
                    {
                        // 24-26 each line up with every second cell of column 18-23: 24 to 18, 25
                        // to 20, 26 to 22.
                        if (item_index == 24) item_index = 18;
                        if (item_index == 25) item_index = 20;
                        if (item_index == 26) item_index = 22;
                    }
                    else//current 27~31
                    {
                        // Also covers 31: 27 goes to 31, and 31 goes to 30 when unlocked or to 26
                        // when not. From 28-30 it steps back within the extra row.
                        if (item_index == 27) item_index = 31;
                        else
                        {
                            if (isUnlockTree4)
                            {
                                item_index--;
                            }
                            else
                            {
                                item_index = 26;
                            }
                        }
                    }
                    this.ShowSelected(true);
                    break;
                case InputController.KeyType.Right:
                    this.ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                    this.ShowSelected(false);
                    // Mirrors Left: 0-2 go to 3-5, and doubling takes 3-5 to 6, 8 or 10.
                    if (item_index < 3)//currect 0~2
                    {
                        item_index += 3;
                    }
                    else if (item_index < 6)//currect 3~5
                    {
                        item_index *= 2;
                    }
                    else if (item_index < 18)//currect 6~17
                    {
                        item_index += 6;
                    }
                    else if (item_index < 24)
                    {
                        // Pairs of cells in column 18-23 fold onto 24-26: 18 and 19 to 24, 20 and
                        // 21 to 25, 22 and 23 to 26.
                        if (item_index < 20)
                        {
                            item_index = 24;
                        }
                        else if (item_index < 22)
                        {
                            item_index = 25;
                        }
                        else if (item_index < 24)
                        {
                            item_index = 26;
                        }
                    }
                    else if (item_index < 27)
                    {
                        // Anything in 24-26 goes to the sacrifice button.
                        item_index = 31;
                    }
                    else
                    {
                        // From 31, Right wraps to the extra row's start (27) or back to 2. Cells
                        // 27-30 step forward, so 30 reaches 31.
                        if (item_index == 31)
                        {
                            if (isUnlockTree4)
                            {
                                item_index = 27;
                            }
                            else
                            {
                                item_index = 2;
                            }
                        }
                        else
                        {
                            item_index++;
                        }
                    }
                    this.ShowSelected(true);
                    break;
                case InputController.KeyType.PickUp:
                    // Confirm on a talent cell tries a level-up; confirm on 31 sacrifices.
                    if (item_index < 31)
                    {
                        GeniusLevelUpLocal();
                    }
                    else
                    {
                        SacrificeLocal();
                    }
                    break;
                case InputController.KeyType.EXIT:
                    this.ddSystem.audioMgr.playSoundEffect(AudioCategory.back_button.ToString(), false, false, true);
                    this.ShowSelected(false);
                    this.item_index = 31;
                    this.ShowSelected(true);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Runs on the other clients when a player levels a talent, and applies the same
        /// GeniusLevelUp to that player's copy of the record so every client's data matches. If no
        /// record has the owner id, nothing changes.
        /// </summary>
        private void GeniusLevelUpNetCallback(UICallMethodEventMessage evnt)
        {
            int tree_index = evnt.int_para_1;
            int genius_index = evnt.int_para;
            string owner_unique_id = evnt.string_para;

            // Records are matched by owner id and not by list position, because the local list
            // order need not match the sender's.
            foreach (RecordMgr reco_mgr in this.ddSystem.gameDataMgr.recordMgr_list)
            {
                if (reco_mgr.ownerUniqueId == owner_unique_id)
                {
                    reco_mgr.geniusMgr.GeniusLevelUp(tree_index, genius_index);
                    break;
                }
            }
        }

        /// <summary>
        /// Tries to level the selected talent. On success it redraws the grid from the updated data
        /// and, online, tells the other clients which tree and talent changed. On failure nothing
        /// is redrawn or sent.
        /// </summary>
        private void GeniusLevelUpLocal()
        {
            int tar_index = item_index;
            GeniusUnitUI gn_ui = this.menu_list[tar_index].GetComponent<GeniusUnitUI>();
            // LevelUp reports whether the upgrade happened; the rules for that sit in
            // GeniusUnitUI.
            if (gn_ui.LevelUp())
            {
                // ReLoadGenius resets every cell, which clears the highlight, so
                // ShowSelected(true) must follow it.
                ReLoadGenius();
                ShowSelected(true);
                this.ddSystem.audioMgr.playSoundEffect(AudioCategory.upgrade_button.ToString(), false, false, true);

                // The message carries the talent's tree index and in-tree index, which
                // GeniusLevelUpNetCallback reads as int_para_1 and int_para, plus the owner id
                // used to find the record.
                if (isLocalGame == false)
                { 
                    UICallMethodEventMessage eventMessage = new UICallMethodEventMessage();
                    eventMessage.method_name = "GeniusLevelUpNetCallback";//声明本次Rpc调用的方法名
                    eventMessage.int_para = gn_ui.genius.index;//传入 genius 的 序号
                    eventMessage.int_para_1 = gn_ui.genius.GetParentTreeIndex();//传入 genius 所在树的 序号
                    eventMessage.string_para = ownerUniqueID;//传入本次升级Genius的 主人
                    eventMessage.receiver_name = obj_path;//指定Rpc调用方法的接受者路径
                    // Sent to others only: the sender has already applied the level-up locally, so
                    // applying it again would double it.
                    UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.Others, eventMessage);//开始Rpc调用某方法，RpcUICallMethodEvent为添加Rpc Attribute的固定方法名
                }
            }
        }
        /// <summary>
        /// Runs on the other clients when a player sacrifices. The method_name string in
        /// SacrificeLocal must match this method's name. It marks the sender ready in the list,
        /// applies RecoverSoul to that player's record and saves it, records the ActorNumber once,
        /// and restarts when everyone is done.
        /// </summary>
        [DoNotRenameAttribute]
        private void SacrificeNetCallback(UICallMethodEventMessage evnt)
        {
            int actor_number = evnt.int_para;
            string owener_unique_id = evnt.string_para;

            //添加玩家祭祀完成标记
            for (int i = 0; i < PhotonNetwork.CurrentRoom.PlayerCount; ++i)
            {
                // The ready rows are ordered like PhotonNetwork.PlayerList, which is also how Show
                // picks the local player's row.
                if(PhotonNetwork.PlayerList[i].ActorNumber == actor_number)
                {
                    readyPlayerList.GetChild(i).Find("ready_text").GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.ready_str[GameSettingMgr.singleton.language];
                    break;
                }
            }
            //修改复苏之火值
            foreach (RecordMgr reco_mgr in this.ddSystem.gameDataMgr.recordMgr_list)
            {
                if (reco_mgr.ownerUniqueId == owener_unique_id)
                {
                    // Brings the remote player's copy of the data to the post-sacrifice state that
                    // the sender reached in RecoverSoulAnim.
                    reco_mgr.geniusMgr.RecoverSoul();
                    //修改后进行存档
                    this.ddSystem.gameDataMgr.SaveData();
                    break;
                }
            }
            //添加玩家祭祀数据
            if (sacrificePlayerList.Contains(actor_number) == false)
            {
                // Contains keeps a repeated message from counting one player twice.
                sacrificePlayerList.Add(actor_number);
            }
            //如果所有玩家都祭祀了，则重启关卡
            if (sacrificePlayerList.Count >= PhotonNetwork.CurrentRoom.PlayerCount)
            {
                // The last client to hear about the final sacrifice meets this condition and
                // restarts.
                RestartGame();
            }
        }
        /// <summary>
        /// 祭祀
        /// </summary>
        private void SacrificeLocal()
        {
            // Starts the animated sacrifice, stops any running countdown, and online marks this
            // player ready and notifies the others.
            this.ddSystem.audioMgr.playSoundEffect(AudioCategory.demon_roar.ToString(), false, false, true);
            // StartCoroutine runs RecoverSoulAnim up to its first yield right away, so RecoverSoul
            // is applied to the current recordMgr before player_index moves on below.
            StartCoroutine(RecoverSoulAnim());//开始祭祀
            // Stopping here keeps the countdown from calling SacrificeLocal a second time.
            if (countDownIEnum != null)
            {
                count_down_text.text = "";
                StopCoroutine(countDownIEnum);
                countDownIEnum = null;
            }

            if (isLocalGame == false)
            {
                // Online, player_index is the local player's position in PlayerList, set in Show,
                // so this marks this client's own row.
                readyPlayerList.GetChild(player_index).Find("ready_text").GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.ready_str[GameSettingMgr.singleton.language];
                UICallMethodEventMessage eventMessage = new UICallMethodEventMessage();
                eventMessage.method_name = "SacrificeNetCallback";//声明本次Rpc调用的方法名
                // ActorNumber identifies who is ready on the receivers, while string_para picks
                // whose record to update.
                eventMessage.int_para = PhotonNetwork.LocalPlayer.ActorNumber;//传入 玩家的 ActorNumber 用于判断这一次祭祀完成的玩家，
                eventMessage.string_para = ownerUniqueID;//传入本次升级Genius的 主人
                eventMessage.receiver_name = obj_path;//指定Rpc调用方法的接受者路径
                UIMessageRpcReceiver.Instance.photonView.RPC("RpcUICallMethodEvent", RpcTarget.Others, eventMessage);//开始Rpc调用某方法，RpcUICallMethodEvent为添加Rpc Attribute的固定方法名
            }

            // In local play this moves the turn to the next player. RecoverSoulAnim reads the new
            // value only after its later yields, to choose between loading that player and
            // restarting.
            player_index++;
        }
        /// <summary>
        /// 祭祀动画
        /// </summary>
        /// <returns></returns>
        private IEnumerator RecoverSoulAnim()
        {
            // Blocks input until the next LoadGenius re-enables it. Online, input stays off while
            // waiting for the others.
            isCanInput = false;
            // The soul total is read before RecoverSoul changes it, so the display can count down
            // from the old value.
            int current_soul = recordMgr.geniusMgr.SoulNum;
            int target_soul = recordMgr.geniusMgr.RecoverSoul();
            // Count-down speed in soul per second. Drops of more than 300 speed it up: from 1000
            // to 200 the drop is 800, so (800 - 300) * 0.2 + 100 = 200 per second.
            int per_sub = 50;
            if(current_soul - target_soul > 300)
            {
                per_sub = Mathf.FloorToInt((current_soul - target_soul - 300) * 0.2f + 100);
            }
            while (true)
            {
                // Scales by frame time so the speed is the same at any frame rate. At 60 fps and
                // 50 per second, 50 * 0.0167 is about 0.83, which rounds up to 1, so the count
                // keeps moving.
                int sub_step = Mathf.CeilToInt(per_sub * Time.deltaTime);
                // When the target is not below the current value, this fails at once and the
                // display jumps straight to the target.
                if (current_soul - target_soul > sub_step)
                {
                    current_soul -= sub_step;
                    soul_text.text = current_soul.ToString();
                }
                else
                {
                    current_soul = target_soul;
                    soul_text.text = current_soul.ToString();
                    break;
                }

                // One step per rendered frame.
                yield return new WaitForEndOfFrame();
            }

            //存档
            this.ddSystem.gameDataMgr.SaveData();
            // A short pause after saving, before the screen changes.
            yield return new WaitForSeconds(0.5f);
            if (isLocalGame)//离线模式，清档
            {
                // player_index has already been advanced by SacrificeLocal. With two local
                // players, the first sacrifice makes it 1 (< 2, load the next player) and the
                // second makes it 2 (restart).
                if (player_index < GameSettingMgr.singleton.player_num)
                {
                    LoadGenius();
                }
                else
                {
                    RestartGame();
                }
            }
            else//联机模式，则等所有玩家祭祀完成后再重新开始游戏
            {
                // Adds without a Contains check; SacrificeNetCallback only receives other players'
                // ActorNumbers.
                sacrificePlayerList.Add(PhotonNetwork.LocalPlayer.ActorNumber);
                if (sacrificePlayerList.Count >= PhotonNetwork.CurrentRoom.PlayerCount)
                {
                    RestartGame();
                }
                else
                {
                    ready_tips_obj.gameObject.SetActive(true);
                    ready_tips_obj.transform.Find("tips_text").GetComponent<TextMeshProUGUI>().text = UITextCtrl.Instance.sacrifice_over_tips_str[GameSettingMgr.singleton.language];
                    // Uses count_time, which the first countdown lowers each second, so the wait
                    // shows only the time left. Since isCanInput is still false, this countdown
                    // ends without another sacrifice.
                    countDownIEnum = CountDownIEnum(ready_tips_obj.transform.Find("countdown_text").GetComponent<TextMeshProUGUI>(), count_time);
                    StartCoroutine(countDownIEnum);
                }
            }
        }

        /// <summary>
        /// 祭祀完成之后重启游戏
        /// </summary>
        [DoNotRenameAttribute]
        private void RestartGame()
        {
            // Runs at most once per panel, whichever path reaches it first.
            if (isRestartGame == true)
            {
                return;
            }
            else
            {
                isRestartGame = true;
                Debug.LogError("RestartGame");
            }

            // Stops leave events from re-entering during the stage reload.
            PunGameLobbyCtrl.OthersDisconnectedFromPhotonOrLeaveRoom -= OnPlayerLeft;

            // Game input is ignored until the new stage takes over. The menu buttons are switched
            // back to game mode before the system restart.
            this.ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;
            this.ddSystem.menuInputCtrl.SetGameButtom();
            ddSystem.RestartGame();
            //调整转场起始位置
            UIMgr.Instance.sceneChange.transform.localPosition = new Vector3(0, 0, 0);
            // Resets the transition overlay to the center and then covers the screen while the
            // start stage loads.
            UIMgr.Instance.sceneChange.Cover(SceneChange.LoadScene.StartStage);
        }

        /// <summary>
        /// Turns the highlight of the cell at item_index on or off. For talent cells, turning it on
        /// also fills the name, intro, cost label and cost. For the sacrifice button, the intro
        /// texts are cleared and its highlight object is shown instead.
        /// </summary>
        private void ShowSelected(bool isShow)
        {
            if (isShow)
            {
                // Any index above 31 would throw here, since menu_list is indexed directly.
                if (item_index < 31)
                {
                    GeniusUnitUI gn_ui = this.menu_list[item_index].GetComponent<GeniusUnitUI>();
                    gn_ui.BeSelected(true);
                    if (genius_name_text != null)
                    {
                        genius_name_text.text = gn_ui.GetName();
                    }
                    if (genius_intro_text != null)
                    {
                        genius_intro_text.text = gn_ui.GetIntro();
                    }
                    if (genius_price_text != null)
                    {
                        genius_price_text.text = UITextCtrl.Instance.cost_str[GameSettingMgr.singleton.language];
                    }
                    if (genius_soul_text != null)
                    {
                        genius_soul_text.text = gn_ui.GetSoul();
                    }
                }
                else
                {
                    if (genius_name_text != null)
                    {
                        genius_name_text.text = "";
                    }
                    if (genius_intro_text != null)
                    {
                        genius_intro_text.text = "";
                    }
                    if (genius_price_text != null)
                    {
                        genius_price_text.text = "";
                    }
                    if (genius_soul_text != null)
                    {
                        genius_soul_text.text = "";
                    }
                    // Index 31 has no GeniusUnitUI, so its highlight is a separate object that is
                    // simply shown or hidden.
                    this.menu_list[item_index].gameObject.SetActive(true);
                }
            }
            else
            {
                // Off only removes the highlight; the intro texts stay until the next on call
                // replaces them.
                if (item_index < 31)
                {
                    this.menu_list[item_index].GetComponent<GeniusUnitUI>().BeSelected(false);
                }
                else
                {
                    this.menu_list[item_index].gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// 显示 升级界面
        /// </summary>
        public void Show()
        {
            // Sizes the sacrifice button's parent image to its sprite before the panel appears.
            menu_list[31].transform.parent.GetComponent<Image>().SetNativeSize();//控制升级附加的文本的显示
            this.gameObject.transform.localPosition = tar_pos;
            // Finds the local player's position in the room's player list. That position drives
            // the portrait sprite and the ready-list row online.
            for (int i = 0; i < PhotonNetwork.PlayerList.Length; ++i)
            {
                if (PhotonNetwork.PlayerList[i].IsLocal)
                {
                    this.player_index = i;
                }
            }
            // Init must come first: LoadGenius needs the owner id it sets to find the online
            // record, and the controller list for local key tips.
            Init();
            LoadGenius();
            evilTalk.Talking();
        }

        /// <summary>
        /// 延时设置可输入状态
        /// </summary>
        /// <returns></returns>
        private IEnumerator DelaySetInput()
        {
            // Delay before input is allowed again after LoadGenius.
            yield return new WaitForSeconds(0.5f);
            isCanInput = true;
        }

        /// <summary>
        /// Shows a seconds countdown in the given text. The color changes only when t equals
        /// exactly 60, 40 or 20, so a countdown starting at 45 keeps its current color until 40.
        /// When it reaches zero it sacrifices for the player if input is allowed and a record is
        /// loaded.
        /// </summary>
        private IEnumerator CountDownIEnum(TextMeshProUGUI text, int start_time)
        {
            int t = start_time;
            while (t >= 0)
            {
                text.text = "( " + t.ToString() + " )";
                if (t == 60)
                {
                    text.color = Color.green;
                }
                if(t == 40)
                {
                    text.color = Color.yellow;
                }
                if (t == 20)
                {
                    text.color = Color.red;
                }
                yield return new WaitForSeconds(1);
                t--;
                // Also lowers the shared count_time, so a later countdown that starts from
                // count_time continues from the remaining seconds.
                count_time--;
            }

            // isCanInput is false while a sacrifice is running or finished, so a sacrifice that
            // already started is not repeated.
            if(isCanInput && recordMgr != null)
            {
                SacrificeLocal();
            }
        }

        /// <summary>
        /// 加载天赋数据
        /// </summary>
        private void LoadGenius()
        {
            // Loads the current player's data into the screen: picks the record, fills the ready
            // list online, rebuilds the cells, resets the selection to cell 3, sets the key tips
            // and manages the countdown.
            Debug.LogWarning("LoadGenius " + isLocalGame.ToString());

            ready_tips_obj.gameObject.SetActive(false);
            // Local play reads records by player position. Online, the record is found by this
            // client's owner id; if none matches, recordMgr keeps its previous value.
            if (isLocalGame)
            {
                recordMgr = this.ddSystem.gameDataMgr.recordMgr_list[player_index];
                readyPlayerList.gameObject.SetActive(false);
            }
            else
            {
                foreach (RecordMgr reco_mgr in this.ddSystem.gameDataMgr.recordMgr_list)
                {
                    if (reco_mgr.ownerUniqueId == ownerUniqueID)
                    {
                        recordMgr = reco_mgr;
                        break;
                    }
                }

                // The ready list is assumed to hold four rows. Rows for current room members are
                // shown with empty ready text, and the rest are hidden.
                int i = 0;
                for (; i < PhotonNetwork.PlayerList.Length; ++i)
                {
                    readyPlayerList.GetChild(i).gameObject.SetActive(true);
                    readyPlayerList.GetChild(i).Find("ready_text").GetComponent<TextMeshProUGUI>().text = "";
                }
                for (; i < 4; ++i)
                {
                    readyPlayerList.GetChild(i).gameObject.SetActive(false);
                }
            }

            // player_index must be within player_sprite_list, or this throws.
            player_image.sprite = this.player_sprite_list[player_index];
            level_text.text = recordMgr.geniusMgr.level.ToString();
            soul_text.text = recordMgr.geniusMgr.SoulNum.ToString();
            // All cells are cleared before the traversal turns on only those the data allows, so
            // talents from the previous player do not show through.
            ResetGeniusList(genius_root);
            LoadGeniusTraversal(recordMgr.geniusMgr.transform, genius_root);
            // The old highlight is turned off before the selection returns to cell 3, the default
            // starting cell.
            this.ShowSelected(false);
            this.item_index = 3;
            this.ShowSelected(true);
            // Input comes back 0.5 s after loading, which covers the one left from the previous
            // player's sacrifice.
            StartCoroutine(DelaySetInput());

            // In local multiplayer the tips follow the current player's controller. In other modes
            // they depend on whether InControl sees any device.
            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                if (controllType_list[player_index] == ControllerType.KeyBoard)
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(false, false);
                }
                else
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(true, false);
                }
            }
            else
            {
                if (InputManager.Devices.Count > 0)
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(true, false);
                }
                else
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(false, false);
                }
            }

            // Online each load starts a fresh 60-second countdown and stops any older one. Other
            // modes only stop a leftover countdown.
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
            {
                //启动倒计时
                if (countDownIEnum != null)
                {
                    StopCoroutine(countDownIEnum);
                }
                countDownIEnum = CountDownIEnum(count_down_text, 60);
                StartCoroutine(countDownIEnum);
            }
            else
            {
                if (countDownIEnum != null)
                {
                    StopCoroutine(countDownIEnum);
                }
            }
        }

        /// <summary>
        /// Redraws after a level-up without moving the selection, player or countdown; only the
        /// numbers, cells and key tips are refreshed.
        /// </summary>
        private void ReLoadGenius()
        {
            level_text.text = recordMgr.geniusMgr.level.ToString();
            soul_text.text = recordMgr.geniusMgr.SoulNum.ToString();
            ResetGeniusList(genius_root);
            LoadGeniusTraversal(recordMgr.geniusMgr.transform, genius_root);

            // Same key-tip choice as in LoadGenius.
            if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {

                if (controllType_list[player_index] == ControllerType.KeyBoard)
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(false, false);
                }
                else
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(true, false);
                }
            }
            else
            {
                if (InputManager.Devices.Count > 0)
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(true, false);
                }
                else
                {
                    foreach (KeyTipsUI key_tip in key_tips_ui_list)
                        key_tip.ShowInMenu(false, false);
                }
            }
        }

        /// <summary>
        /// 复位天赋列表
        /// </summary>
        /// <param name="genius_list_root"></param>
        private void ResetGeniusList(Transform genius_list_root)
        {
            // Each child of the UI root is one tree column.
            int tree_num = genius_list_root.childCount;
            //遍历Tree（大类）
            for (int i = 0; i < tree_num; ++i)
            {
                //获得Tree
                Transform tree = genius_list_root.GetChild(i);
                //遍历Tree下的天赋 （每个大类下的小项）
                int gn_num = tree.childCount;
                // Starts at 1 because the first child of each column is not a talent cell; talent
                // j sits at child j + 1, as LoadGeniusTraversal also assumes.
                for (int j = 1; j < gn_num; ++j)
                {
                    tree.GetChild(j).GetComponent<GeniusUnitUI>().SetUnActived();
                }
            }
        }

        /// <summary>
        /// 遍历天赋树并加载天赋数据
        /// </summary>
        /// <param name="genius_list_root"></param>
        /// <param name="genius_ui_root"></param>
        private void LoadGeniusTraversal(Transform genius_list_root, Transform genius_ui_root)
        {
            // Walks the data trees and the UI columns in parallel by child position, so both roots
            // must list the trees in the same order.
            int tree_num = genius_list_root.childCount;
            // Starts true and is cleared by any inactive tree.
            isUnlockTree4 = true;
            //遍历Tree（大类）
            for (int i = 0; i < tree_num; ++i)
            {
                //获得Tree
                Transform tree = genius_list_root.GetChild(i);
                //获得当前Tree的UI列
                Transform cur_tree_ui_transform = genius_ui_root.GetChild(i);
                // An inactive tree hides its whole column, and its talents are skipped.
                if (tree.gameObject.activeSelf == false)
                {
                    isUnlockTree4 = false;
                    cur_tree_ui_transform.gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    cur_tree_ui_transform.gameObject.SetActive(true);
                }

                //遍历Tree下的天赋
                int gn_num = tree.childCount;
                // The talent at data position j maps to UI child j + 1.
                for (int j = 0; j < gn_num; ++j)
                {
                    Genius gn = tree.GetChild(j).GetComponent<Genius>();
                    // A talent is shown if its object is active or if it has no parents (a root of
                    // its tree).
                    Transform cur_gn_ui_transform = cur_tree_ui_transform.GetChild(j + 1);
                    //判断当前天赋是否解锁
                    if (gn.gameObject.activeSelf || gn.parent_list == null || gn.parent_list.Count == 0)
                    {
                        // A shown talent also reveals each child whose IsCanShow is true, placed
                        // by the child's own index + 1. A child can therefore appear through its
                        // parent even when its own check above fails.
                        cur_gn_ui_transform.GetComponent<GeniusUnitUI>().SetGeniusAndActived(gn);
                        // Leaf talents have nothing more to reveal.
                        if (gn.child_list == null || gn.child_list.Count == 0)
                        {
                            continue;
                        }
                        int child_num = gn.child_list.Count;
                        for (int k = 0; k < child_num; ++k)
                        {
                            Genius child_gn = gn.child_list[k];
                            if (child_gn.IsCanShow())
                            {
                                // Placement uses the child's own index and not k, so the layout
                                // follows each talent's index field rather than its list order.
                                cur_tree_ui_transform.GetChild(child_gn.index + 1).GetComponent<GeniusUnitUI>().SetGeniusAndActived(child_gn);
                            }
                        }
                    }
                }
            }
        }

        #region 初始化
        private void Init()
        {
            // Takes the controller list from the game settings; HandleInputOnLocal and the key
            // tips depend on it.
            controllType_list = GameSettingMgr.singleton.type_list;
            // The owner id that ties this client to its RecordMgr and is sent with each RPC. Other
            // clients' messages carrying it are ignored.
            this.ownerUniqueID = NetworkMgr.gameLobbyCtrl.UniqueId;
            ddSystem.menuInputCtrl.SetMenuButtom();


            count_down_text.text = "";

            // Single player hides the portrait.
            if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
            {
                player_image.enabled = false;
            }

            // The first two key tips show the confirm and finish texts.
            key_tips_ui_list[0].tips_str = UITextCtrl.Instance.confirm_str;
            key_tips_ui_list[1].tips_str = UITextCtrl.Instance.finish_str;
        }
        #endregion

        /// <summary>
        /// Hover handler. When input is locked nothing changes. Local play moves the highlight
        /// silently, while online goes through HandleMouseInputOnNet, which also plays the move
        /// sound.
        /// </summary>
        [DoNotRenameAttribute]
        public void MouseOver(int index)
        {
            if (isCanInput == false)
                return;
            if (isLocalGame)
            {
                ShowSelected(false);
                item_index = index;
                ShowSelected(true);
            }
            else
            {
                // The key argument is only passed along; the hovered index decides the selection.
                HandleMouseInputOnNet(InputController.KeyType.Up, index);
            }
        }

        /// <summary>
        /// Click handler: selects the clicked cell, then confirms it as a PickUp, which levels a
        /// talent or sacrifices at index 31.
        /// </summary>
        [DoNotRenameAttribute]
        public void MouseClick(int index)
        {
            // Also checked inside HandleInputOnClient. This early return also keeps the selection
            // from moving while input is locked.
            if (isCanInput == false)
                return;

            if (isLocalGame)
            {
                ShowSelected(false);
                item_index = index;
                ShowSelected(true);
                // The click goes through the same confirm path as a key press, so local clicks are
                // not limited to the current player's controller.
                HandleInputOnClient(InputController.KeyType.PickUp);
            }
            else
            {
                ShowSelected(false);
                item_index = index;
                ShowSelected(true);
                // Online, HandleInputOnNet also ends in HandleInputOnClient, so clicks behave the
                // same in both modes.
                HandleInputOnNet(InputController.KeyType.PickUp);
            }
        }
    }
}
