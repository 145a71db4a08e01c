/*
 * Builds and navigates the lobby's room list. UpdateRoomList takes the rooms in
 * PunGameLobbyCtrl.RoomList and keeps those whose "v_id" property is true. It sorts them by their
 * "s_p" property in ascending order and binds them to the pooled row objects under grid.
 * GridAndLoop recycles those children as the list scrolls and calls UpdateItem to rebind them.
 * current_index is a position in room_list, and the child that shows it is current_index modulo
 * the child count, while top_row and last_row track the visible window that drives the scrollbar.
 * Row units send mouse events here by message name. ShowJoinRoomUI sets isOtherInput so
 * HandleInput forwards keys to UIJoinRoom until JoinRoomConfirmEnd clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Pun;
using Photon.Realtime;

namespace Solvenex{
    

    public class UILobbyRoomList : MonoBehaviour
    {
        /// <summary>
        /// Its children are the pooled UILobbyRoomUnit rows, and their count becomes
        /// total_unit_num.
        /// </summary>
        public RectTransform grid;
        int current_index = 0;//当前选择的索引
        int top_row = 0;//当前页最上面一行
        /// <summary>
        /// Start sets it to page_row_num - 1, so the first window covers rows 0 to 13.
        /// </summary>
        int last_row;//当前页面最下面一行

        Scrollbar scrollBar;
        GridAndLoop gridAndLoop;
        List<RoomInfo> room_list;

        bool isInit = false;

        int total_unit_num = 0;//总共显示的个数
        /// <summary>
        /// The number of rows visible per page. It is also the minimum height of the grid in rows.
        /// </summary>
        int page_row_num = 14;
        int total_row = 0;//总列数
        /// <summary>
        /// The height of a row. The grid height is rows * 50, so a full page of 14 rows is 700,
        /// which matches buttom_y.
        /// </summary>
        float item_size = 50;

        /// <summary>
        /// top_y and buttom_y bound the y range a selected row may sit in. ResetScroll wraps
        /// content when the row falls outside it.
        /// </summary>
        float top_y = 0;
        float buttom_y = -700;

        UIGameLobby gameLobby;

        /// <summary>
        /// True while the join dialog is open. Selection and input changes on the list are ignored
        /// or redirected while it is set.
        /// </summary>
        bool isOtherInput = false;
        UIJoinRoom uiJoinRoom;

        // Start is called before the first frame update
        void Start()
        {
            if (room_list == null)
            {
                room_list = new List<RoomInfo>();
            }
            
            total_unit_num = grid.childCount;
            gameLobby = transform.parent.GetComponent<UIGameLobby>();
            gridAndLoop = grid.GetComponent<GridAndLoop>();
            scrollBar = transform.Find("ScrollBar").GetComponent<Scrollbar>();
            uiJoinRoom = transform.parent.Find("join_room_tips").GetComponent<UIJoinRoom>();
            last_row = page_row_num - 1;
            

            //自定义数据绑定
            gridAndLoop.onInitializeItem = UpdateItem;
        }
        #region//外部调用功能
        public void UpdateRoomList()
        {
            // When not connected, the list is emptied but still drawn, so the lobby shows an empty
            // room list.
            if(PhotonNetwork.NetworkingClient.IsConnectedAndReady)//in lobby
            {
                room_list.Clear();
                RoomInfo[] rooms_photon = PunGameLobbyCtrl.RoomList.ToArray();//从服务器获取房间列表
                foreach (RoomInfo r in rooms_photon)
                {
                    Hashtable custom_data = r.CustomProperties;//获取自定义属性
                    // Rooms without a "v_id" key are dropped, as are rooms whose value is false.
                    if (custom_data.ContainsKey("v_id"))
                    {
                        bool v_id = System.Convert.ToBoolean(custom_data["v_id"]);
                        if (v_id == true)//过滤掉开发测试和离线模式产生的房间
                        {
                            room_list.Add(r);
                        }
                    }
                    
                }
                total_row = room_list.Count;
                gridAndLoop.maxIndex = total_row;
            }
            else//in single
            {
                room_list.Clear();
                total_row = 0;
                gridAndLoop.maxIndex = 0;//在单机模式下找对战，仍要显示对战大厅
            }
            
            // isInit lets UpdateItem begin binding. total_row and maxIndex are taken from the
            // filtered list whichever branch ran.
            isInit = true;
            total_row = room_list.Count;
            gridAndLoop.maxIndex = total_row;

            //房间按延时排序
            for (int i = 0; i < total_row; i++)
            {
                //nx数据排序
                int cur_ping = System.Convert.ToInt32(room_list[i].CustomProperties["s_p"]);

                // A selection sort: each pass finds the smallest "s_p" from i onward and swaps it
                // into slot i. Example: pings [80,30,50] become [30,80,50] after pass 0 and
                // [30,50,80] after pass 1.
                int min_index = i;
                for (int k = i; k < total_row; k++)
                {
                    int new_ping = System.Convert.ToInt32(room_list[k].CustomProperties["s_p"]);
                    if (new_ping < cur_ping)
                    {
                        cur_ping = new_ping;
                        min_index = k;
                    }
                }

                //nx数据交换
                RoomInfo temp = room_list[i];
                room_list[i] = room_list[min_index];
                room_list[min_index] = temp;
            }


            // Binds rooms to children in order, up to the number of children. Rooms past that are
            // bound later by UpdateItem as GridAndLoop wraps the children.
            for (int i = 0; i < room_list.Count; i++)
            {
                if (i < grid.childCount)
                {
                    
                    UILobbyRoomUnit unit = grid.GetChild(i).GetComponent<UILobbyRoomUnit>();
                    unit.broadcast_obj = gameObject;

                    unit.SetRoomInfo(room_list[i], i);
                }
            }
            // Clears the highlight at the old index before the selection is reset to the first
            // room.
            HideSelectedItem();
            current_index = 0;
            if (total_row>0)
            {
                ShowSelectedItem();
            }
            // With fewer rooms than a page, the scrollbar is hidden and the grid keeps a full page
            // height (14 * 50 = 700). Otherwise the height grows with the rooms, so 20 rooms give
            // 1000.
            if (total_row < page_row_num)
            {
                scrollBar.gameObject.SetActive(false);
                grid.sizeDelta = new Vector2(740, page_row_num * item_size);

                
            }
            else
            {
                scrollBar.gameObject.SetActive(true);
                grid.sizeDelta = new Vector2(740, total_row * item_size);
            }
            gridAndLoop.WrapContent();

        }

        /// <summary>
        /// Maps the list index to its pooled child by modulo. With 16 children, room 18 is drawn by
        /// child 2.
        /// </summary>
        private void HideSelectedItem()
        {
            int item_index = current_index % total_unit_num;
            grid.GetChild(item_index).GetComponent<UILobbyRoomUnit>().UnSelected();
        }

        /// <summary>
        /// Highlights the row at current_index and, when the list fills at least a page, slides the
        /// visible window and updates the scrollbar.
        /// </summary>
        private void ShowSelectedItem()
        {
            // Clamps the index to the last room, for example after the list shrinks.
            if (current_index >= room_list.Count)
            {
                current_index = room_list.Count - 1;
            }
            int item_index = current_index % total_unit_num;

            grid.GetChild(item_index).GetComponent<UILobbyRoomUnit>().Selected();
            RoomInfo roomInfo = room_list[current_index];

            

            int cur_row = current_index;//当前行

            // True when total_row is at least 14, a full page.
            if (total_row > page_row_num-1)
            {
                //更新视野
                scrollBar.gameObject.SetActive(true);
                //判断是否需要更新top_row或者last_row
                if (cur_row < top_row || cur_row > last_row)
                {
                    // The window moves only one row per call, which matches Up and Down stepping
                    // one row at a time.
                    if (cur_row < top_row)
                    {
                        top_row--;
                        last_row--;
                    }
                    else
                    {
                        top_row++;
                        last_row++;
                    }
                }
                //更新位置
                float cur_y = -current_index * item_size + grid.anchoredPosition.y;
                // The scrollbar goes from 1 at the top to 0 at the bottom. With 20 rooms, window 0
                // to 13 gives 1 - 0/6 = 1, and window 6 to 19 gives 1 - 6/6 = 0.
                scrollBar.value = (1 - (float)(last_row + 1- page_row_num) / (float)(total_row- page_row_num));
                ResetScroll(cur_y);
                
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same as ShowSelectedItem but shifts the window by a whole page, for page keys and the
        /// mouse wheel. It does not clamp the index, so callers change it only when it stays in
        /// range.
        /// </summary>
        private void ShowSelectedItemPerPage()
        {
            int item_index = current_index % total_unit_num;

            grid.GetChild(item_index).GetComponent<UILobbyRoomUnit>().Selected();



            int cur_row = current_index;//当前行

            if (total_row > page_row_num - 1)
            {
                //更新视野
                scrollBar.gameObject.SetActive(true);
                //判断是否需要更新top_row或者last_row
                if (cur_row < top_row || cur_row > last_row)
                {
                    if (cur_row < top_row)
                    {
                        // Example: with window 14 to 27 and the index moved to 5, the window
                        // becomes 0 to 13.
                        top_row-=page_row_num;
                        last_row-=page_row_num;
                    }
                    else
                    {
                        top_row+=page_row_num;
                        last_row+=page_row_num;
                    }
                }
                //更新位置
                float cur_y = -current_index * item_size + grid.anchoredPosition.y;
                scrollBar.value = (1 - (float)(last_row + 1 - page_row_num) / (float)(total_row - page_row_num));
                ResetScroll(cur_y);

            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// When the selected row lies above top_y or below buttom_y, it asks for ceil(distance /
        /// 50) wraps. Example: cur_y of -760 is 60 below -700, giving 1.2, which rounds up to 2
        /// WrapContent calls.
        /// </summary>
        void ResetScroll(float cur_y)
        {
            if (cur_y > top_y)//往上滚动
            {
                int times = Mathf.CeilToInt((cur_y - top_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
            else if (cur_y < buttom_y)//往下滚动
            {
                int times = Mathf.CeilToInt((buttom_y - cur_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
        }

        IEnumerator WrapContentTimer(int times)
        {
            // Spreads the wraps out with one WrapContent per frame end, not all in the same frame.
            for (int i = 0; i < times; ++i)
            {
                gridAndLoop.WrapContent();//瞬间不要频繁调用
                yield return new WaitForEndOfFrame();
            }
        }


        /// <summary>
        /// Called to hand input to the list. It returns false while the lobby is in transition,
        /// while a popup is open or when there are no rooms, and otherwise highlights the current
        /// row and returns true.
        /// </summary>
        public bool SetControl()
        {
            if (!UIMgr.Instance.gameLobbyUI.IsCanInput)//in transition
            {
                return false;
            }
            if (isOtherInput)//弹框等
            {
                return false;
            }
            if (total_row>0)
            {
                
                isOtherInput = false;
                ShowSelectedItem();
                return true;
            }
            return false;
            
        }

        #endregion
        /// <summary>
        /// A hover sent from a row unit through BroadcastMessage. Unlike a click, it also requires
        /// gameLobby.IsCanRoomListInput.
        /// </summary>
        void ItemBeSelected(int index)
        {
            if (!gameLobby.IsCanRoomListInput())//不满足才可以输入的条件
            {
                return;
            }
            if (!UIMgr.Instance.gameLobbyUI.IsCanInput)//太早输入不合格
            {
                return;
            }
            if (isOtherInput)//太早输入不合格
            {
                return;
            }
            HideSelectedItem();
            current_index = index;
            ShowSelectedItem();
        }

        void ItemBeClicked(int index)
        {
            Debug.LogWarning(UIMgr.Instance.gameLobbyUI.IsCanInput);
            if (!UIMgr.Instance.gameLobbyUI.IsCanInput)//太早输入不合格
            {
                return;
            }
            if (isOtherInput)//太早输入不合格
            {
                return;
            }
            HideSelectedItem();
            current_index = index;
            ShowSelectedItem();

            // Passes 4 to gameLobby.SetToOtherControl, the same value OnScrollBarClick passes.
            gameLobby.SetToOtherControl(4);
        }

        /// <summary>
        /// Opens the join dialog for the room at current_index and does not use the index argument.
        /// The first click of the double click has already selected that row through ItemBeClicked.
        /// </summary>
        void ItemBeDoubleClicked(int index)
        {
            Debug.LogWarning(UIMgr.Instance.gameLobbyUI.IsCanInput);
            if (!UIMgr.Instance.gameLobbyUI.IsCanInput)//太早输入不合格
            {
                return;
            }
            if (isOtherInput)//太早输入不合格
            {
                return;
            }
            ShowJoinRoomUI();

        }
        public void ShowJoinRoomUI()
        {
            // Set before Show so that every later key goes to the dialog.
            isOtherInput = true;
            uiJoinRoom.Show(GetSelecteRoomName());
        }

        public void JoinRoomConfirmEnd(bool isConfirm, string room_name)
        {
            // Called by UIJoinRoom after it hides itself. Input returns to the list, and both the
            // outcome and the name go on to the lobby.
            isOtherInput = false;
            JoinRoom(isConfirm, room_name);
        }

        void JoinRoom(bool isConfirm, string room_name)
        {
            gameLobby.JoinRoom(isConfirm, room_name, isConfirm);
        }

        public void ReturnControl()
        {

        }

        /// <summary>
        /// Returns "" when the index is past the end, as with an empty list. UIJoinRoom.Show then
        /// starts on its input row.
        /// </summary>
        public string GetSelecteRoomName()
        {
            if(current_index>= room_list.Count)
            {
                return "";
            }
            else
            {
                return room_list[current_index].Name;
            }
            

        }

        /// <summary>
        /// The GridAndLoop callback. A realIndex outside 0 to total_row - 1 leaves the child
        /// unchanged.
        /// </summary>
        private void UpdateItem(GameObject item, int wrapIndex, int realIndex)
        {
            if (!isInit)//可能没有数据没有初使化（还没有加载房间列表），减少update调用次数
            {
                return;
            }
            if(realIndex>=0 && realIndex<total_row)
            {
                RoomInfo room_info = room_list[realIndex];
                UILobbyRoomUnit gridItem = item.gameObject.GetComponent<UILobbyRoomUnit>();
                gridItem.broadcast_obj = gameObject;
                gridItem.SetRoomInfo(room_info, realIndex);
            }
            
        }

        /// <summary>
        /// Compares exact names, and only against the filtered list, so rooms dropped by the "v_id"
        /// filter are never matched.
        /// </summary>
        public bool CheckIsHadSameRoom(string room_name)
        {
            foreach (RoomInfo r in room_list)
            {
                if (room_name == r.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The wheel jumps a page, and the list receives it through SendMessage from the row units.
        /// Example: with 30 rooms at index 10, scrolling down gives 24 because 20 &gt; 14. At index
        /// 20 it stays put because 10 is not &gt; 14.
        /// </summary>
        private void OnMouseScroll(Vector2 scrollDalta)
        {
            Debug.LogWarning("OnMouseScroll " + scrollDalta.y.ToString());
            HideSelectedItem();
            if (scrollDalta.y>0)
            {
                if (current_index >= page_row_num)
                {
                    current_index -= page_row_num;
                }
            }
            else if(scrollDalta.y<0)
            {
                if (total_row - current_index > page_row_num)
                {
                    current_index += page_row_num;
                }
            }
            ShowSelectedItemPerPage();
        }

        public void OnScrollBarClick()
        {
            Debug.LogWarning("OnScrollBarClick ");
            gameLobby.SetToOtherControl(4);
        }


        //UI控制
        public void HandleInput(InputController.KeyType input)
        {
            // While the join dialog is open, every key goes to UIJoinRoom, and its returned index
            // is ignored here.
            if (isOtherInput)
            {
                //房间名称操作
                uiJoinRoom.HandleInput(input);
            }
            else
            {
                switch (input)
                {
                    case InputController.KeyType.Up:
                        HideSelectedItem();
                        // Up stops at the first room and Down stops at the last, so the index
                        // never leaves 0 to total_row - 1 here.
                        if (current_index > 0)
                        {
                            current_index -= 1;
                        }
                        ShowSelectedItem();

                        break;

                    case InputController.KeyType.Down:
                        HideSelectedItem();
                        if (current_index < total_row - 1)
                        {
                            current_index += 1;
                        }
                        ShowSelectedItem();
                        break;

                    // The page keys follow the same limits as the mouse wheel in OnMouseScroll.
                    case InputController.KeyType.PreItem:
                        HideSelectedItem();
                        if (current_index >= page_row_num)
                        {
                            current_index -= page_row_num;
                        }
                        ShowSelectedItemPerPage();
                        break;

                    case InputController.KeyType.NextItem:
                        HideSelectedItem();
                        if (total_row - current_index > page_row_num)
                        {
                            current_index += page_row_num;
                        }
                        ShowSelectedItemPerPage();
                        break;

                    case InputController.KeyType.PickUp:
                        ShowJoinRoomUI();
                        break;


                    // Left and EXIT both hand control back to the lobby menu.
                    case InputController.KeyType.Left:
                        gameLobby.SetControl();
                        break;

                    case InputController.KeyType.EXIT:
                        gameLobby.SetControl();
                        break;

                    // TAB, Dialog_show and Voice_Chat are taken here and do nothing.
                    case InputController.KeyType.TAB:
                        break;

                    case InputController.KeyType.Dialog_show:
                        break;

                    case InputController.KeyType.Voice_Chat:
                        break;
                }
            }

        }



    }
}
