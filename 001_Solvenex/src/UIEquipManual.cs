/*
 * Drives a scrolling equipment manual list. InitData filters and clones the equipment catalogue
 * into equip_list and records which entries have been collected. Show fills the pooled grid cells
 * on the first display and afterwards only refreshes whether each one is collected. HandleInput
 * moves a selection index through the list. After each move, the selected entry goes to the intro
 * panel, a one-based window of visible rows (top_row..last_row) is shifted, the scrollbar value is
 * derived from that window, and GridAndLoop is asked to recycle cells. Cells report clicks and
 * scrolls back through SendMessage to ItemBeSelected and OnMouseScroll, and LateUpdate keeps the
 * highlight sprite on the selected row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Photon.Pun;

namespace Solvenex
{
    public class UIEquipManual : MonoBehaviour
    {
        /// <summary>
        /// Holds the entries returned by EquipmentInfo.Clone, so icons are assigned on these copies
        /// and not on the passed-in entries; its positions are the realIndex values the grid cells
        /// use.
        /// </summary>
        [System.NonSerialized]
        public List<EquipmentInfo> equip_list = new List<EquipmentInfo>();
        /// <summary>
        /// Names of collected entries that also exist in the catalogue given to InitData;
        /// membership decides whether a cell shows the item or a placeholder.
        /// </summary>
        List<string> itemPickup_list;

        public RectTransform grid;
        /// <summary>
        /// Zero-based position of the selection in equip_list.
        /// </summary>
        int current_index;
        int max_item_num;
        ManualUI manualMenu;
        UIEquipManualIntro equipIntro;
        Transform selected_sprite;

        /// <summary>
        /// With a single column each item is its own row, so row index equals item index plus one.
        /// </summary>
        int col_num = 1;
        int row_num = 7;
        /// <summary>
        /// Overwritten with row_num in Awake, so a page jump moves 7 items.
        /// </summary>
        int page_num = 10;

        /// <summary>
        /// One-based rows currently treated as visible; every assignment moves both together, so
        /// last_row - top_row + 1 stays equal to row_num.
        /// </summary>
        int top_row;
        int last_row;
        int total_row;
        UnityEngine.UI.Scrollbar scrollBar;
        bool isInit = false;

        /// <summary>
        /// Height of one row in grid units; used for the grid height, row offsets and wrap counts.
        /// </summary>
        const float item_size = 110f;
        /// <summary>
        /// Where Hide parks the panel before deactivating it.
        /// </summary>
        Vector3 far_pos = new Vector3(-10000, -10000, 0);
        float top_y;
        /// <summary>
        /// Lower edge of the visible band; a selection whose y falls below it triggers wrapping.
        /// </summary>
        float buttom_y = -770f;

        TextMeshProUGUI progress_text;

        GridAndLoop gridAndLoop;
        DDSystem ddSystem;
        /// <summary>
        /// Number of pooled cells, captured in Awake; a list index maps to a cell by modulo this
        /// count.
        /// </summary>
        int total_unit_num;

        /// <summary>
        /// Finds sibling components by fixed child paths, so the prefab hierarchy must keep these
        /// names, and registers UpdateItem so recycled cells get refilled.
        /// </summary>
        void Awake()
        {
            manualMenu = transform.parent.GetComponent<ManualUI>();
            equipIntro = transform.Find("Intro")
                .GetComponent<UIEquipManualIntro>();
            selected_sprite = transform.Find("Scroll View/selectedImage");
            scrollBar = transform.Find("ScrollBar")
                .GetComponent<UnityEngine.UI.Scrollbar>();
            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();              
            }
            // A page jump now equals one screen of rows.
            page_num = row_num;
            gridAndLoop = transform.Find("Scroll View/Grid")
                .GetComponent<GridAndLoop>();
            if (progress_text == null)
            {
                progress_text = transform.Find("Canvas/progress_text")
                    .GetComponent<TextMeshProUGUI>();
            }
            gridAndLoop.onInitializeItem = UpdateItem;
            total_unit_num = grid.childCount;
            current_index = 0;
            top_row = 1;
            last_row = row_num;
        }

        /// <summary>
        /// Must run before the first Show, because Init reads max_item_num, equip_list and
        /// itemPickup_list. An entry is kept if it is marked visible or its name is in
        /// collected_equip_list. A missing icon only logs an error, and the clone keeps the icon
        /// Clone gave it.
        /// </summary>
        public void InitData(List<EquipmentInfo> equip_data_list,
                                HashSet<string> collected_equip_list)
        {
            if (manualMenu == null)
            {
                manualMenu = transform.parent.GetComponent<ManualUI>();
            }
            // Rebuilt on each call. A collected name is added only when some catalogue entry has
            // exactly that itemName; other names are logged and left out of the progress count.
            itemPickup_list = new List<string>();
            equip_list.Clear();
            foreach (EquipmentInfo equip in equip_data_list)
            {
                EquipmentInfo clone_equip = EquipmentInfo.Clone(equip);
                if (manualMenu.ManualSpriteData.equipmentSpriteDict.ContainsKey(equip.icon_name))
                {
                    clone_equip.icon = manualMenu.ManualSpriteData.equipmentSpriteDict[equip.icon_name];
                }
                else
                {
                    Debug.LogError(equip.itemName + " without icon " + equip.icon_name);
                }
                if (clone_equip.visible || collected_equip_list.Contains(clone_equip.itemName))
                {
                    equip_list.Add(clone_equip);
                }
                else
                {
                    Debug.LogWarning(clone_equip.typeIndex + " not include ");
                }
            }
            foreach (string equip_name in collected_equip_list)
            {
                bool isHadDate = false;
                foreach (EquipmentInfo equip in equip_data_list)
                {
                    if (equip.itemName.Equals(equip_name))
                    {
                        isHadDate = true;
                        itemPickup_list.Add(equip_name);
                        break;
                    }
                }
                if (!isHadDate)
                {
                    Debug.LogWarning("equipPickup_list had special equip " + equip_name);
                }
            }
            // With col_num 1 this is the item count: 20 items give (20 - 1) / 1 + 1 = 20 rows. An
            // empty list gives (-1) / 1 + 1 = 0, because integer division truncates toward zero.
            max_item_num = equip_list.Count;
            total_row = (max_item_num - 1) / col_num + 1;
        }

        /// <summary>
        /// Runs once, from the first Show. It binds each pooled cell to the list entry at the same
        /// position and sizes the grid to span every row; for example, 20 rows make it 20 * 110 =
        /// 2200 tall.
        /// </summary>
        void Init()
        {
            isInit = true;
            gridAndLoop.maxIndex = max_item_num;
            // equip_list is indexed by child position; cells past the last entry are left unset.
            for (int i = 0; i < grid.childCount && i < equip_list.Count; i++)
            {

                UIEquipManualUnit unit = grid.GetChild(i).GetComponent<UIEquipManualUnit>();
                // Cells forward clicks and scroll events to this object by SendMessage.
                unit.broadcast_obj = gameObject;
                var itemName = equip_list[i].itemName.Trim();
                unit.SetEquip(equip_list[i], i, itemPickup_list.Contains(itemName));
            }
            grid.sizeDelta = new Vector2(625, total_row * item_size);
        }

        /// <summary>
        /// Keeps each cell's current entry and only re-evaluates whether it is collected, so a
        /// later InitData changes what a cell shows only once the cell is recycled through
        /// UpdateItem.
        /// </summary>
        void ReInit()
        {
            for (int i = 0; i < grid.childCount && i < equip_list.Count; i++)
            {
                UIEquipManualUnit unit = grid.GetChild(i).GetComponent<UIEquipManualUnit>();
                var itemName = unit.cur_item.itemName.Trim();
                unit.ResetEquip(itemPickup_list.Contains(itemName));
            }
        }

        /// <summary>
        /// When the list is taller than row_num rows, shifts the visible window by a single row if
        /// the selection stepped outside it. That matches Up, Down and Left, which change the index
        /// by at most one row.
        /// </summary>
        void ShowSelectedItem()
        {
            EquipmentInfo equip = equip_list[current_index];
            var itemName = equip.itemName.Trim();
            equipIntro.SetEquip(equip, itemPickup_list.Contains(itemName));
            selected_sprite.gameObject.SetActive(true);
            // One-based row, so index 0 is row 1.
            int row_index = current_index / col_num + 1;
            // The scrollbar only appears when the list is taller than a full screen.
            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                if (row_index < top_row || row_index > last_row)
                {
                    if (row_index < top_row)
                    {
                        top_row -= 1;
                        last_row -= 1;
                    }
                    else
                    {
                        top_row += 1;
                        last_row += 1;
                    }
                }
                // The selected row's y relative to the viewport: its offset inside the grid plus
                // how far the grid has scrolled.
                float cur_pos = -current_index * item_size
                                + grid.anchoredPosition.y;
                // Maps the window to 1 at the top and 0 at the bottom. With 20 rows and row_num 7,
                // last_row 7 gives 1 - 0 / 13 = 1, last_row 14 gives 1 - 7 / 13 ≈ 0.46, and
                // last_row 20 gives 0.
                scrollBar.value = 1 - (float)(last_row - row_num) / (float)(total_row - row_num);
                ResetScroll(cur_pos);
                return;
            }
            scrollBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Like ShowSelectedItem, but the window moves by page_num rows, matching the page-sized
        /// index jumps of NextItem, PreItem and the mouse wheel.
        /// </summary>
        void ShowSelectedItemPerPage()
        {
            EquipmentInfo equip = equip_list[current_index];
            var itemName = equip.itemName.Trim();
            equipIntro.SetEquip(equip, itemPickup_list.Contains(itemName));
            selected_sprite.gameObject.SetActive(true);
            int row_index = current_index / col_num + 1;
            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                if (row_index < top_row || row_index > last_row)
                {
                    if (row_index < top_row)
                    {
                        top_row -= page_num;
                        last_row -= page_num;
                    }
                    else
                    {
                        top_row += page_num;
                        last_row += page_num;
                    }
                }
                float cur_pos = -current_index * item_size
                                + grid.anchoredPosition.y;
                scrollBar.value = 1 - (float)(last_row - row_num) / (float)(total_row - row_num);
                ResetScroll(cur_pos);
                return;
            }
            scrollBar.gameObject.SetActive(false);
        }

        IEnumerator WaitToShowSelected()
        {
            yield return new WaitForEndOfFrame();
            int cur_index = current_index % grid.childCount;
            selected_sprite.transform.position =
                grid.GetChild(cur_index).position;
        }

        /// <summary>
        /// Counts how many rows the selection lies outside the top_y..buttom_y band and requests
        /// that many wraps. For example, cur_y -990 is 220 below -770, so CeilToInt(220 / 110) = 2
        /// wraps; inside the band nothing happens.
        /// </summary>
        void ResetScroll(float cur_y)
        {
            if (cur_y > top_y)
            {
                int cur_times = Mathf.CeilToInt((cur_y - top_y) / item_size);
                StartCoroutine(WrapContentTimer(cur_times));
                return;
            }
            if (cur_y < buttom_y)
            {
                int cur_times = Mathf.CeilToInt((buttom_y - cur_y) / item_size);
                StartCoroutine(WrapContentTimer(cur_times));
            }

        }

        /// <summary>
        /// Performs one WrapContent per end of frame rather than all wraps in a single frame.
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
        /// A sound plays only when the index changes, with two exceptions: Left always plays the
        /// click sound first, and Right is silent and refreshes even at the last item.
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
                        return;
                    }
                    break;
                case InputController.KeyType.Down:
                    // Moves only if an entry exists col_num ahead: with 20 items, index 18 can go
                    // to 19, but index 19 stays.
                    if ((max_item_num - current_index) > col_num)
                    {
                        current_index += col_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItem();
                        return;
                    }
                    break;
                case InputController.KeyType.Left:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    // In the first column, Left leaves the list and hands control back to the
                    // manual menu; with col_num 1 that applies to every item.
                    if (current_index % col_num == 0)
                    {
                        manualMenu.SetControl();
                        return;
                    }
                    current_index--;
                    ShowSelectedItem();
                    return;
                case InputController.KeyType.Right:
                    if (current_index != (max_item_num - 1))
                    {
                        current_index++;
                    }
                    ShowSelectedItem();
                    return;
                case InputController.KeyType.NextItem:
                    // Jumps only if more than a page of items lies ahead. With 20 items, index 10
                    // goes to 17 because 20 - 10 = 10 > 7, while index 13 stays because 20 - 13 =
                    // 7 is not greater than 7.
                    if ((max_item_num - current_index) > (col_num * page_num))
                    {
                        current_index += (col_num * page_num);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItemPerPage();
                        return;
                    }
                    break;
                case InputController.KeyType.PreItem:
                    if (current_index >= (col_num * page_num))
                    {
                        current_index -= (col_num * page_num);
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItemPerPage();
                        return;
                    }
                    break;
                case InputController.KeyType.EXIT:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    manualMenu.SetControl();
                    return;

            }
        }

        /// <summary>
        /// Skipped until Init has run, then re-places the highlight each frame so it follows the
        /// grid as it scrolls; the 55 subtracted is half of item_size.
        /// </summary>
        void LateUpdate()
        {
            if (!isInit)
            {
                return;
            }
            float y_pos = -current_index * item_size
                            + grid.localPosition.y - 55;
            selected_sprite.transform.localPosition = new Vector3(-13, y_pos, 0f);
        }

        /// <summary>
        /// The position is reset here because Hide parks the panel at far_pos.
        /// </summary>
        public void Show()
        {
            this.gameObject.SetActive(true);
            transform.localPosition = Vector3.zero;
            if (!isInit)
            {
                Init();
            }
            else
            {
                ReInit();
            }
            if(progress_text == null)
            {
                progress_text = transform.Find("Canvas/progress_text")
                    .GetComponent<TextMeshProUGUI>();
            }
            // Clamped so the display never shows more collected entries than listed ones.
            int collectedCount = itemPickup_list.Count;
            if (collectedCount > equip_list.Count)
            {
                collectedCount = equip_list.Count;
            }
            progress_text.text = collectedCount.ToString() + " / " + equip_list.Count.ToString();
        }

        public void SetControl()
        {
            ShowSelectedItem();
        }

        /// <summary>
        /// Called through SendMessage from a cell's MouseClick with that cell's list index. It
        /// finds which visible slot, 1 to row_num, the clicked cell occupies by comparing its y
        /// against item_size bands below top_y. It then rebuilds the window so that row sits in
        /// that slot: row 10 in slot 3 gives top_row 8 and last_row 14. If no slot matches, the
        /// window is unchanged.
        /// </summary>
        void ItemBeSelected(int index)
        {
            current_index = index;
            int cur_index = current_index % total_unit_num;
            float cur_y = grid.GetChild(cur_index).localPosition.y
                            + grid.anchoredPosition.y;
            int row_index = current_index / col_num + 1;
            for (int i = 1; i <= row_num; i++)
            {
                if (cur_y > (top_y - item_size * i))
                {
                    top_row = row_index - i + 1;
                    last_row = row_index + row_num - i;
                    break;
                }
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            manualMenu.SetToOtherControl();
        }

        public void Hide()
        {
            transform.localPosition = far_pos;
            this.gameObject.SetActive(false);
        }

        public void ReturnControl()
        {
            if (selected_sprite != null)
            {
                selected_sprite.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// GridAndLoop callback for a recycled cell, where realIndex is the list position the cell
        /// now stands for. Calls before Init and indices past the list are ignored, so the cell
        /// keeps its previous content.
        /// </summary>
        void UpdateItem(GameObject item, int wrapIndex, int realIndex)
        {
            if (!isInit)
            {
                return;
            }
            if (realIndex < equip_list.Count)
            {
                var itemName = equip_list[realIndex].itemName;
                item.GetComponent<UIEquipManualUnit>().SetEquip(equip_list[realIndex], realIndex, itemPickup_list.Contains(itemName));
            }
        }


        /// <summary>
        /// Reached through SendMessage from a cell's OnScroll. Wheel up moves back a page and wheel
        /// down moves forward a page, under the same limits as PreItem and NextItem. A zero
        /// vertical delta changes no index but still plays the sound and refreshes.
        /// </summary>
        void OnMouseScroll(Vector2 scrollDalta)
        {
            manualMenu.HideSelected();
            if (scrollDalta.y > 0)
            {
                if (current_index >= (col_num * page_num))
                {
                    current_index -= (col_num * page_num);
                }
                else
                {
                    return;
                }
            }
            else if (scrollDalta.y < 0)
            {
                if ((max_item_num - current_index) > (col_num * page_num))
                {
                    current_index += (col_num * page_num);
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
        /// Hides the manual menu's own selection and keeps the list highlight visible while the
        /// scrollbar is in use.
        /// </summary>
        public void OnScrollBarClick()
        {
            manualMenu.HideSelected();
            selected_sprite.gameObject.SetActive(true);
        }
    }
}
