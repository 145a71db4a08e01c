/*
 * Drives a scrolling invite-friends panel. Refresh gathers friends from every platform interface
 * into friendInfoList, then Init fills a fixed pool of FriendItem rows under grid, sizes the grid
 * and asks GridAndLoop to wrap. As GridAndLoop recycles rows it calls UpdateItem to refill them
 * from the list. The selection is an index into the list, mapped onto a pooled row by modulo the
 * pool size and moved by keys or mouse scroll, while ShowSelectedItem keeps a visible-row window
 * and the scrollbar in step. BackToMenu disables the panel, which empties the list, and returns
 * control to UIGameRoom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ND {
    public class UI_InviteFriend : MonoBehaviour {
        [SerializeField] RectTransform grid;
        [SerializeField] TextMeshProUGUI title_text;
        [SerializeField] TextMeshProUGUI exit_text;
        [SerializeField] ScrollRect scrollView;
        [SerializeField] GridAndLoop gridAndLoop;
        private UIGameRoom uiGameRoom;
        private DDSystem ddSystem;

        public int current_index;
        /// <summary>
        /// Rows per page; also the minimum grid height in rows and the step for page scrolling.
        /// </summary>
        private int page_row_num = 11;
        /// <summary>
        /// top_row and last_row bound the visible window of list rows; Refresh resets them to 0 and
        /// 10.
        /// </summary>
        private int top_row = 0;
        private int last_row;
        private float item_size = 66;
        /// <summary>
        /// Pool size, read from grid.childCount in Refresh; it is the divisor for every row lookup,
        /// so it stays zero and lookups fail until Refresh has run.
        /// </summary>
        public int total_unit_num;
        private int total_row;
        private float top_y;
        private float buttom_y = -737;
        private bool isInit;

        List<FriendInfo> friendInfoList;
        private FriendItem[] friendItems;

        /// <summary>
        /// Hooks UpdateItem in as the recycle callback and caches the FriendItem components,
        /// including those on inactive rows.
        /// </summary>
        void Awake() {
            friendInfoList = new List<FriendInfo>();
            gridAndLoop.onInitializeItem = UpdateItem;
            friendItems = grid.GetComponentsInChildren<FriendItem>(true);
        }

        /// <summary>
        /// Finds the room panel on the parent and the system object by name, and sets the title and
        /// exit text from tables indexed by the current language.
        /// </summary>
        private void Start() {
            if (uiGameRoom == null) {
                uiGameRoom = transform.parent.GetComponent<UIGameRoom>();
            }
            title_text.text = UITextCtrl.Instance.invite_friend_str[GameSettingMgr.singleton.language];
            exit_text.text = UITextCtrl.Instance.exit_str[GameSettingMgr.singleton.language];
            if (ddSystem == null) {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
        }

        /// <summary>
        /// Resets the window to rows 0 to 10, takes the pool size, then appends every platform's
        /// friends before Init; the list is emptied only in OnDisable.
        /// </summary>
        public void Refresh() {
            total_unit_num = 0;
            top_row = 0;
            last_row = 0;
            transform.localPosition = Vector3.zero;
            total_unit_num = grid.childCount;
            last_row = page_row_num - 1;
            foreach (var p in PlatformManager.PlatformInterfaces) {
                List<FriendInfo> temp = new List<FriendInfo>();
                p.Value.GetFriendInfo(ref temp);
                Debug.Log("Num Friends: " + temp.Count);
                foreach (var f in temp) {
                    friendInfoList.Add(f);
                }
            }
            Init();
        }

        /// <summary>
        /// Parks the panel at x = -6000 and clears the list so the next Refresh starts from empty.
        /// </summary>
        private void OnDisable() {
            transform.localPosition = new Vector3(-6000, 0, 0);
            friendInfoList.Clear();
        }

        private void Init() {
            // isInit gates UpdateItem, so recycle callbacks that arrive before this point are
            // ignored.
            isInit = true;
            total_row = friendInfoList.Count;
            gridAndLoop.maxIndex = total_row;
            // Fills the first pooled rows directly; a friend whose ID matches the player info of
            // any actor already in the current Photon room counts as invited, and its row is left
            // as it was.
            for (var i = 0; i < gridAndLoop.transform.childCount; i++) {
                if (i < friendInfoList.Count) {
                    bool invited = false;
                    foreach (KeyValuePair<int, Photon.Realtime.Player> r in Photon.Pun.PhotonNetwork.CurrentRoom.Players) {
                        if (r.Value == null) {
                            continue;
                        }
                        var InfoHolder = PunGameLobbyCtrl.GetPlayerInfo_PlayerId(r.Value.ActorNumber);
                        if (InfoHolder == friendInfoList[i].ID) {
                            invited = true;
                            break;
                        }
                    }
                    if (!invited) {
                        grid.GetChild(i).GetComponent<FriendItem>().SetInfo(friendInfoList[i]);
                    }
                }
            }
            // All rows are unselected before index 0 is highlighted; with no friends the highlight
            // is skipped, because ShowSelectedItem would clamp the index to -1.
            foreach (Transform child in grid) {
                child.GetComponent<FriendItem>().UnSelected();
            }
            current_index = 0;
            if (total_row > 0) {
                ShowSelectedItem();
            }
            // Below a page the grid keeps a full page's height, 11 × 66 = 726; otherwise it grows
            // with the list, so 20 friends give 1320.
            if (total_row < page_row_num) {
                scrollView.verticalScrollbar.gameObject.SetActive(false);
                grid.sizeDelta = new Vector2(520, page_row_num * item_size);
            } else {
                scrollView.verticalScrollbar.gameObject.SetActive(true);
                grid.sizeDelta = new Vector2(520, total_row * item_size);
            }
            gridAndLoop.WrapContent();
        }

        public void HideSelectedItem() {
            var index = current_index % total_unit_num;
            grid.GetChild(index).GetComponent<FriendItem>().UnSelected();
        }

        public void ShowSelectedItem() {
            if (current_index >= friendInfoList.Count) {
                current_index = friendInfoList.Count - 1;
            }
            // Clamped to the last friend above (-1 on an empty list), the index maps to a pooled
            // row: with 11 rows, friend 14 maps to row 3.
            var index = current_index % total_unit_num;
            grid.GetChild(index).GetComponent<FriendItem>().Selected();

            int cur_row = current_index;
            // Scrolling applies only once rows fill a page (total_row of 11 or more); the window
            // then slides by one row when the selection steps just past its top or bottom,
            // matching single Up and Down moves.
            if (total_row > page_row_num - 1) {
                scrollView.verticalScrollbar.gameObject.SetActive(true);
                if (cur_row < top_row || cur_row > last_row) {
                    if (cur_row < top_row) {
                        top_row -= 1;
                        last_row -= 1;
                    } else {
                        top_row += 1;
                        last_row += 1;
                    }
                }
                // The row's y relative to the view: with grid y at 0, index 12 gives -792, which
                // is below buttom_y, so ResetScroll asks for ceil(55 / 66) = 1 wrap.
                float cur_y = -current_index * item_size + grid.anchoredPosition.y;
                // Scrollbar value 1 is the top. With 20 rows and last_row 14: 1 - (15 - 11) / (20
                // - 11) = 0.556. When total_row equals page_row_num the divisor is held at one.
                scrollView.verticalScrollbar.value = 1f - (float)(last_row + 1 - page_row_num) / (float)Mathf.Max(1, total_row - page_row_num);
                ResetScroll(cur_y);
            } else {
                scrollView.verticalScrollbar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Variant for page jumps: there is no end-of-list clamp, and the window moves a whole page
        /// when the selection leaves it, matching OnMouseScroll's steps.
        /// </summary>
        private void ShowSelectedItemPerPage() {
            var index = current_index % total_unit_num;
            grid.GetChild(index).GetComponent<FriendItem>().Selected();

            int cur_row = current_index;
            if (total_row > page_row_num - 1) {
                scrollView.verticalScrollbar.gameObject.SetActive(true);
                if (cur_row < top_row || cur_row > last_row) {
                    if (cur_row < top_row) {
                        top_row -= page_row_num;
                        last_row -= page_row_num;
                    } else {
                        top_row += page_row_num;
                        last_row += page_row_num;
                    }
                }
                float cur_y = -current_index * item_size + grid.anchoredPosition.y;
                scrollView.verticalScrollbar.value = 1f - (float)(last_row + 1 - page_row_num) / (float)Mathf.Max(1, total_row - page_row_num);
                ResetScroll(cur_y);
            } else {
                scrollView.verticalScrollbar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Turns the distance outside top_y..buttom_y into a count of wraps of one row height each;
        /// top_y is never assigned here and stays 0, so y = 100 gives ceil(100 / 66) = 2. Rows
        /// inside the range need no wraps.
        /// </summary>
        private void ResetScroll(float cur_y) {
            if (cur_y > top_y) {
                int times = Mathf.CeilToInt((cur_y - top_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            } else if (cur_y < buttom_y) {
                int times = Mathf.CeilToInt((buttom_y - cur_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
        }

        IEnumerator WrapContentTimer(int times) {
            for (int i = 0; i < times;) {
                gridAndLoop.WrapContent();
                i++;
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// GridAndLoop's recycle callback refills a pooled row with the friend at realIndex and
        /// ignores indexes outside the list; unlike Init, it does not skip friends already in the
        /// room.
        /// </summary>
        void UpdateItem(GameObject item, int wrapIndex, int realIndex) {
            if (!isInit) {
                return;
            }
            if (realIndex >= 0 && realIndex < total_row) {
                item.GetComponent<FriendItem>().SetInfo(friendInfoList[realIndex]);
            }
        }
        /// <summary>
        /// 接受键盘鼠标输入
        /// </summary>
        /// <param name="input"></param>
        public void HandleInput(InputController.KeyType input) {
            switch (input) {
                case InputController.KeyType.PickUp:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    // The pooled child is found with the same modulo used for selection.
                    grid.GetChild(current_index % total_unit_num).GetComponent<FriendItem>().SendInvite();
                    break;
                case InputController.KeyType.Up:
                    // Up and Down keep the index within 0 to total_row - 1; each move unhighlights
                    // the old row, plays a sound, then highlights the new row and scrolls.
                    if (current_index > 0) {
                        HideSelectedItem();
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        current_index -= 1;
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Down:
                    if (current_index < total_row - 1) {
                        HideSelectedItem();
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        current_index += 1;
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.EXIT:
                    BackToMenu();
                    break;
            }
        }

        /// <summary>
        /// Indexes the cached friendItems array with current_index directly, without the pool
        /// modulo.
        /// </summary>
        private void ItemBeSelected(int index) {
            friendItems[current_index].UnSelected();
            current_index = index;
            friendItems[current_index].SendInvite();
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
        }

        /// <summary>
        /// Records a clicked index; index 7 closes the panel.
        /// </summary>
        public void OnMouseCilck(int index) {
            current_index = index;
            if (current_index == 7) {
                BackToMenu();
            }
        }

        /// <summary>
        /// Scrolling up pages back by 11 only when a full page lies above; scrolling down pages
        /// forward only if more than a page remains, so with 20 rows index 5 moves to 16.
        /// </summary>
        private void OnMouseScroll(Vector2 scrollDalta) {
            HideSelectedItem();
            //向上滑动
            if (scrollDalta.y > 0) {
                if (current_index >= page_row_num) {
                    current_index -= page_row_num;
                }
                //向下滑动
            } else if (scrollDalta.y < 0) {
                if (total_row - current_index > page_row_num) {
                    current_index += page_row_num;
                }
            }
            ShowSelectedItemPerPage();
        }

        /// <summary>
        /// Deactivating runs OnDisable, which empties the list, before control goes back to the
        /// room panel.
        /// </summary>
        private void BackToMenu() {
            ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
            gameObject.SetActive(false);
            uiGameRoom.GetControl();
        }

        /// <summary>
        /// Pins the scrollbar to 1 or 0 when the given y leaves 0..1; values in range leave it
        /// untouched.
        /// </summary>
        public void ClampScrollbarValue(Vector2 value) {
            if (value.y > 1) {
                scrollView.verticalScrollbar.value = 1;
            } else if (value.y < 0) {
                scrollView.verticalScrollbar.value = 0;
            }
        }
    }
}
