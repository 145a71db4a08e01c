/*
 * Runs the monster manual list. It keeps a filtered copy of the monster data and kill counts,
 * fills a pooled grid of UIMonsteManualUnit cells, tracks the selected index and shows that
 * monster in the intro panel. InitData must run before Show; Show fills the cells on first display
 * and later only redraws them with current kills. Key input, cell clicks and wheel messages all
 * move current_index and then call ShowSelectedItem or ShowSelectedItemPerPage, which update the
 * visible row window, the scrollbar and, through GridAndLoop, the pooled rows. LateUpdate keeps
 * the highlight aligned to the selected row.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class UIMonsterManual : MonoBehaviour
    {
        /// <summary>
        /// One monster's entry. The icon sprite is not serialized; it is looked up by icon_name
        /// when the list is filled.
        /// </summary>
        [System.Serializable]
        public class MonsterInfo
        {
        
            [System.NonSerialized]
            public Sprite icon;
            public string icon_name;
            public string monster_name;
            public string preafab_name;
            public DictionaryOfGameLanguageAndString name;
            public DictionaryOfGameLanguageAndString intro;
            public float scaleInIntro = 70f;
            public float scaleInUnit = 50f;
            public Vector2 offset_pos;
            public Vector3 intro_offset_pos;
            public bool visible = true;
            //搜索功能：图鉴添加编号
            public string indexStr;

            /// <summary>
            /// True when an icon name is set, in which case a list cell shows a sprite instead of a
            /// prefab copy.
            /// </summary>
            public bool IsHadIcon()
            {
                return !string.IsNullOrEmpty(icon_name);
            }

            /// <summary>
            /// Copies the fields one by one but leaves icon unset, so InitData can fill it
            /// afterwards.
            /// </summary>
            public static MonsterInfo Clone(MonsterInfo clone)
            {
                MonsterInfo newMonster = new MonsterInfo();              
                newMonster.icon_name = clone.icon_name;
                newMonster.monster_name = clone.monster_name;
                newMonster.monster_name = clone.monster_name;
                newMonster.preafab_name = clone.preafab_name;
                newMonster.name = clone.name;
                newMonster.intro = clone.intro;
                newMonster.scaleInIntro = clone.scaleInIntro;
                newMonster.scaleInUnit = clone.scaleInUnit;
                newMonster.offset_pos = clone.offset_pos;
                newMonster.intro_offset_pos = clone.intro_offset_pos;               
                //搜索功能：图鉴添加编号
                newMonster.indexStr = clone.indexStr;
                newMonster.visible = clone.visible;
                
                return newMonster;
            }
        }

        [System.NonSerialized]
        public System.Collections.Generic.List<MonsterInfo> monster_list = new System.Collections.Generic.List<MonsterInfo>();
        /// <summary>
        /// Kill counts keyed by monster name. InitData copies the caller's dictionary, so later
        /// changes to that dictionary do not show here.
        /// </summary>
        System.Collections.Generic.Dictionary<string, int> monsterHadKilled_list;
        public RectTransform grid;
        /// <summary>
        /// One column, so an item index maps directly to a row: row = index + 1.
        /// </summary>
        int col_num = 1;
        int row_num = 7;
        /// <summary>
        /// Number of rows moved per page step; Awake sets it to row_num, that is 7.
        /// </summary>
        private int page_num = 10;
        int current_index;
        int max_item_num;
        Vector3 far_pos = new Vector3(-10000, -10000, 0);
        ManualUI manualMenu;
        UIMonsterManualIntro monsterIntro;
        Transform selected_sprite;
        /// <summary>
        /// top_row and last_row are the 1-based first and last rows of the visible window. Every
        /// assignment keeps them row_num - 1 apart.
        /// </summary>
        int top_row;
        int last_row;
        int total_row;
        /// <summary>
        /// Height of one row in UI units; it is also the content height added per row.
        /// </summary>
        float item_size = 110.0f;
        /// <summary>
        /// Lower bound of the visible area in grid coordinates; top_y, the upper bound, keeps its
        /// default of 0.
        /// </summary>
        float buttom_y = -770;
        Scrollbar scrollBar;
        bool isInit = false;
        float top_y;
        //inifinte scroll
        GridAndLoop gridAndLoop;
        int total_unit_num;
        //图鉴完成进度
        TextMeshProUGUI progress_text;
        DDSystem ddSystem;

        /// <summary>
        /// Caches child components by path and hooks UpdateItem into GridAndLoop. max_item_num may
        /// still be 0 here, so Init sets maxIndex again once the count is known.
        /// </summary>
        void Awake()
        {
            manualMenu = transform.parent.GetComponent<ManualUI>();
            monsterIntro = transform.Find("Intro").GetComponent<UIMonsterManualIntro>();
            selected_sprite = transform.Find("Scroll View/selectedImage");
            scrollBar = transform.Find("ScrollBar").GetComponent<Scrollbar>();
            page_num = row_num;
            gridAndLoop = transform.Find("Scroll View/Grid").GetComponent<GridAndLoop>();
            progress_text = transform.Find("Canvas/progress_text").GetComponent<TextMeshProUGUI>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            gridAndLoop.onInitializeItem = UpdateItem;
            gridAndLoop.maxIndex = max_item_num;
            // Number of pooled cells; ItemBeSelected uses it to map a data index onto a cell.
            total_unit_num = grid.childCount;
            current_index = 0;    
            top_row = 1;
            last_row = row_num;
        }
        /// <summary>
        /// Copies the kill dictionary and rebuilds monster_list from clones, attaching each icon
        /// sprite found by icon_name. An entry marked invisible is kept only if its monster_name
        /// has a kill count above 0; otherwise it is skipped with a warning.
        /// </summary>
        public void InitData(System.Collections.Generic.List<MonsterInfo> monster_list, System.Collections.Generic.Dictionary<string, int> killedMonster_list)
        {
            // InitData may run before Awake, so the menu is looked up here as well.
            if (manualMenu == null)
            {
                manualMenu = transform.parent.GetComponent<ManualUI>();
            }
            monsterHadKilled_list = new System.Collections.Generic.Dictionary<string, int>(killedMonster_list);
            this.monster_list.Clear();
            foreach (MonsterInfo monsterInfo in monster_list)
            {
                MonsterInfo tempMonsterInfo = MonsterInfo.Clone(monsterInfo);
                if (manualMenu.ManualSpriteData.monsterSpriteDict.ContainsKey(monsterInfo.icon_name))
                {
                    tempMonsterInfo.icon = manualMenu.ManualSpriteData.monsterSpriteDict[monsterInfo.icon_name];
                }
                if (tempMonsterInfo.visible || ( killedMonster_list.ContainsKey(tempMonsterInfo.monster_name) && killedMonster_list[tempMonsterInfo.monster_name] > 0 ))
                {
                    this.monster_list.Add(tempMonsterInfo);
                }
                else
                {
                    Debug.LogWarning(tempMonsterInfo.monster_name + " not include ");
                }
            }

            max_item_num = this.monster_list.Count;

            // For example, 15 entries with one column give total_row = 14 / 1 + 1 = 15, and 0
            // entries give -1 / 1 + 1 = 0.
            total_row = (max_item_num - 1) / col_num + 1;
        }
        //第一次被显示设置玩家显隐
        void Init()
        {
            // Fills the first pooled cells directly from the list. Later rows are filled by
            // UpdateItem as GridAndLoop recycles cells, and UpdateItem only acts once isInit is
            // true.
            isInit = true;
            gridAndLoop.maxIndex = max_item_num;            
            // monster_list is indexed by pooled row; rows past the last entry are left unset.
            for (int i = 0; i < grid.childCount && i < monster_list.Count; i++)
            {
                // Kill counts are looked up by the trimmed monster_name.
                string monster_name = monster_list[i].monster_name.Trim();
                UIMonsteManualUnit monster_unit = grid.GetChild(i).GetComponent<UIMonsteManualUnit>();
                monster_unit.broadcast_obj = gameObject;
                if (monsterHadKilled_list.ContainsKey(monster_name))
                {
                    monster_unit.SetMonster(monster_list[i], i, monsterHadKilled_list[monster_name]);
                }
                else
                {
                    monster_unit.SetMonster(monster_list[i], i, 0);
                }
            }
            // Content height covers every row, so the scroll range matches the data: 15 rows give
            // 15 * 110 = 1650 units.
            grid.sizeDelta = new Vector2(625, (total_row) * item_size);
        }
        /// <summary>
        /// Redraws each filled cell from the monster it already holds, using the current kill
        /// counts, so each cell keeps its data index after recycling.
        /// </summary>
        void ReInit()
        {
            for (int i = 0; i < grid.childCount && i < monster_list.Count; i++)
            {
                UIMonsteManualUnit monster_unit = grid.GetChild(i).GetComponent<UIMonsteManualUnit>();
                string monster_name = monster_unit.cur_monster.monster_name.Trim();
                if (monsterHadKilled_list.ContainsKey(monster_name))
                {
                    monster_unit.ResetMonster(monsterHadKilled_list[monster_name]);
                }
                else
                {
                    monster_unit.ResetMonster(0);
                }
            }
        }
        /// <summary>
        /// Shows current_index in the intro panel. When the list needs scrolling and the selection
        /// has left the visible window, it moves the window by one row, then updates the scrollbar
        /// and the pooled rows.
        /// </summary>
        void ShowSelectedItem()
        {
            MonsterInfo monster_info = monster_list[current_index];
            string monster_name = monster_info.monster_name.Trim();
            if (monsterHadKilled_list.ContainsKey(monster_name))
            {
                monsterIntro.SetMonster(monster_info, monsterHadKilled_list[monster_name]);
            }
            else
            {
                monsterIntro.SetMonster(monster_info, 0);
            }

            selected_sprite.gameObject.SetActive(true);
            int cur_row = current_index / col_num + 1;
            // The scrollbar only shows when there are more than row_num rows, that is 8 or more.
            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                // For example, with 20 rows and a window of 1..7, moving the selection to row 8
                // makes the window 2..8.
                if (cur_row < top_row || cur_row > last_row)
                {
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
                // The selection's y within the viewport is its offset down the content plus the
                // grid's current scroll offset; for index 3 with the grid at 0 this is -330.
                // ResetScroll compares it against the visible bounds.
                float position_y = -current_index * item_size + grid.anchoredPosition.y;
                // A scrollbar value of 1 is the top. With total_row 20, last_row 8 gives 1 - (8 -
                // 7) / (20 - 7) ≈ 0.92, and last_row 20 gives 0.
                scrollBar.value = 1.0f - (float)(last_row - row_num) / (float)(total_row - row_num);
                ResetScroll(position_y);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Works like ShowSelectedItem, except that a selection outside the window moves the window
        /// by page_num rows at once; the page keys and the mouse wheel use this path.
        /// </summary>
        void ShowSelectedItemPerPage()
        {
            MonsterInfo monster_info = monster_list[current_index];
            string monster_name = monster_info.monster_name;
            if (monsterHadKilled_list.ContainsKey(monster_name))
            {
                monsterIntro.SetMonster(monster_info, monsterHadKilled_list[monster_name]);
            }
            else
            {
                monsterIntro.SetMonster(monster_info, 0);
            }

            selected_sprite.gameObject.SetActive(true);
            int cur_row = current_index / col_num + 1;
            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                if (cur_row < top_row || cur_row > last_row)
                {
                    if (cur_row < top_row)
                    {
                        // For example, with page_num 7 and a window of 1..7, paging from row 3 to
                        // row 10 shifts the window to 8..14.
                        top_row -= page_num;
                        last_row -= page_num;
                    }
                    else
                    {
                        top_row += page_num;
                        last_row += page_num;
                    }
                }
                float position_y = -current_index * item_size + grid.anchoredPosition.y;
                scrollBar.value = 1.0f - (float)(last_row - row_num) / (float)(total_row - row_num);
                ResetScroll(position_y);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }
        //处理switch的问题
        IEnumerator WaitToShowSelected()
        {
            // At the end of the current frame, places the highlight on the pooled cell at
            // current_index modulo the cell count; for example, index 12 with 9 cells uses cell 3.
            yield return new WaitForEndOfFrame();
            int real_index = current_index % grid.childCount;
            selected_sprite.transform.position = grid.GetChild(real_index).position;
        }

        /// <summary>
        /// Converts the distance by which cur_y lies outside the top_y..buttom_y range into whole
        /// rows and wraps the pooled grid that many times. For example, cur_y -1000 with buttom_y
        /// -770 gives ceil(230 / 110) = 3 wraps.
        /// </summary>
        void ResetScroll(float cur_y)
        {
            if (cur_y > top_y)
            {
                int times = (int)Mathf.Ceil((cur_y - top_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
            else if (cur_y < buttom_y)
            {
                int times = (int)Mathf.Ceil((buttom_y - cur_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
        }

        /// <summary>
        /// Calls GridAndLoop.WrapContent once per frame, times times; a count of zero or less does
        /// nothing.
        /// </summary>
        IEnumerator WrapContentTimer(int times)
        {
            for (int i = 0; i < times; i++)
            {
                gridAndLoop.WrapContent();
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Moves the selection for one key. Up and Down step one row. Right stays on the last entry
        /// but still refreshes the view. Left and EXIT hand control back to the menu. NextItem and
        /// PreItem move a full page, but only when a whole page fits. Up, Down and the page keys
        /// play a sound only when the selection moves, Left and EXIT always click, and Right plays
        /// none.
        /// </summary>
        public void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Up:
                    if (current_index >= col_num)
                    {
                        current_index -= col_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Down:
                    // For example, with 20 entries at index 18, 20 - 18 = 2 > 1, so Down moves to
                    // 19; at 19 the difference is 1 and nothing happens.
                    if (max_item_num - current_index > col_num)
                    {
                        current_index += col_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Left:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    // With one column, every index satisfies this test, so Left always returns
                    // control to the menu.
                    if (current_index % col_num == 0)
                    {
                        manualMenu.SetControl();
                    }
                    else
                    {
                        current_index -= 1;
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Right:
                    if (current_index != max_item_num - 1)
                    {
                        current_index += 1;                       
                    }
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.NextItem:
                    // With a page of 7 and 20 entries, index 5 leaves 15 > 7, so the selection
                    // jumps to 12; at 13 the remaining 7 is not more than 7, so the key is
                    // ignored.
                    if (max_item_num - current_index > col_num * page_num)
                    {
                        current_index += col_num * page_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItemPerPage();
                    }
                    break;
                case InputController.KeyType.PreItem:
                    if (current_index >= col_num * page_num)
                    {
                        current_index -= col_num * page_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItemPerPage();
                    }
                    break;
                case InputController.KeyType.EXIT:
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                        manualMenu.SetControl();
                    }
                    break;
            }
        }
       
        /// <summary>
        /// After Init, pins the highlight to the selected row every frame: the row top sits at
        /// -index * item_size plus the grid's scroll, lowered half a row. For example, index 2 with
        /// the grid at 0 gives -220 - 55 = -275.
        /// </summary>
        void LateUpdate()
        {
            if (isInit)
            {
                float position_y = -current_index * item_size + grid.localPosition.y - (item_size / 2);
                selected_sprite.transform.localPosition = new Vector3(-13, position_y, 0);
            }
        }
        /// <summary>
        /// Activates and re-centres the panel, fills the cells on first show or refreshes them
        /// afterwards, and writes progress as the kill dictionary's entry count over the listed
        /// entry count.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            transform.localPosition = Vector3.zero;
            if (!isInit)
            {
                Init();
            }
            else
            {
                ReInit();
            }
            
            if (progress_text == null)
            {
                progress_text = transform.Find("Canvas/progress_text").GetComponent<TextMeshProUGUI>();
            }
            progress_text.text = monsterHadKilled_list.Count.ToString() + " / " + monster_list.Count.ToString();
        }


        /// <summary>
        /// Re-shows the current selection, including its highlight and intro.
        /// </summary>
        public void SetControl()
        {
            ShowSelectedItem();
        }
        /// <summary>
        /// Moves the panel far off screen before deactivating it; Show moves it back to the origin.
        /// </summary>
        public void Hide()
        {
            transform.localPosition = far_pos;
            gameObject.SetActive(false);
        }
        /// <summary>
        /// Message target for a cell click that carries the cell's data index. It finds which
        /// visible slot the clicked cell occupies by comparing its y against top_y minus 1..row_num
        /// row heights, then rebuilds the window so that this slot shows cur_row. For example,
        /// clicking row 10 in slot 2 gives a window of 9..15. Control then passes to
        /// manualMenu.SetToOtherControl.
        /// </summary>
        void ItemBeSelected(int index)
        {
            current_index = index;
            // The data index is wrapped onto the pooled cells; for example, 12 with 9 cells gives
            // cell 3.
            int real_index = current_index % total_unit_num;
            float position_y = grid.GetChild(real_index).localPosition.y + grid.anchoredPosition.y;
            int cur_row = current_index / col_num + 1;
            for (int i = 1; i <= row_num; i++)
            {
                if (position_y > top_y - item_size * i)
                {
                    top_row = cur_row - i + 1;
                    last_row = cur_row + row_num - i;
                    break;
                }
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            manualMenu.SetToOtherControl();
        }
        public void ReturnControl()
        {
            if (selected_sprite != null)
            {
                selected_sprite.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Invoked through gridAndLoop.onInitializeItem to fill a pooled cell with the entry at
        /// realIndex; wrapIndex is not used. It is ignored before Init and for indexes past the
        /// list, which leaves that cell's previous content.
        /// </summary>
        void UpdateItem(GameObject item, int wrapIndex, int realIndex)
        {
            if (!isInit)
            {
                return;
            }
            if (realIndex < monster_list.Count)
            {
                string monster_name = monster_list[realIndex].monster_name;
                UIMonsteManualUnit monster_unit = item.GetComponent<UIMonsteManualUnit>();
                monster_unit.broadcast_obj = gameObject;
                if (monsterHadKilled_list.ContainsKey(monster_name))
                {
                    monster_unit.SetMonster(monster_list[realIndex], realIndex, monsterHadKilled_list[monster_name]);
                }
                else
                {
                    monster_unit.SetMonster(monster_list[realIndex], realIndex, 0);
                }
            }          
        }
        /// <summary>
        /// Wheel message from a cell. Positive y pages up and negative y pages down, under the same
        /// full-page rule as PreItem and NextItem; a move that would not fit returns without a
        /// sound. A y of 0 still plays the sound and re-shows the selection.
        /// </summary>
        void OnMouseScroll(Vector2 scrollDalta)
        {
            manualMenu.HideSelected();
            if (scrollDalta.y > 0)
            {
                if (current_index >= col_num * page_num)
                {
                    current_index -= col_num * page_num;
                }
                else
                {
                    return;
                }
            }
            else if (scrollDalta.y < 0)
            {
                if (max_item_num - current_index > col_num * page_num)
                {
                    current_index += col_num * page_num;
                }
                else
                {
                    return;
                }
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            ShowSelectedItemPerPage();

        }
        /// <summary>
        /// Hides the menu's own selection and shows this list's highlight instead.
        /// </summary>
        public void OnScrollBarClick()
        {
            manualMenu.HideSelected();
            selected_sprite.gameObject.SetActive(true);
        }
    }
}
