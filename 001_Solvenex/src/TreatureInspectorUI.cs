/*
 * Shows a hero's passive props as a grid of four per row with three visible rows, a scrollbar, a
 * selection frame and a description panel. Init must run first to find the child nodes. Show then
 * looks up the hero's bag, matches the number of grid cells to the prop count and fills them.
 * HandleInput and clicks, which arrive through ItemBeSelected from the cells' BroadcastMessage,
 * change index. ShowSelectedItem resizes the description panel and shifts the visible row window,
 * and LateUpdate keeps the frame over the selected cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex {
    /**
     * @brief 道具查看UI
     */
    public class TreatureInspectorUI : MonoBehaviour
    {
        DDSystem ddSystem;

        Transform item_list;//物品UI父节点
        /// <summary>
        /// Zero-based cell index; row = index / 4 and column = index % 4.
        /// </summary>
        int index = 0;//当前选择的物品
        Transform selected_sprite;//选中框
        int item_list_size;//物品数量

        const int per_list_num = 4;//每行最大容量
        const int row_num = 3;//可以显示的行数
        GameObject intro_obj;//物品介绍节点
        RectTransform intro_bg;
        RectTransform intro_text_rectTransform;
        TextMeshProUGUI intro_text;//物品介绍
        float fontSize = 24;
        float bgSize = 25.5f;//刚好就一行文字
        const float item_size = 94;//每个item间的间隔
        Vector2 default_intro_size = new Vector2(376, 140);
        Vector2 default_intro_bg_size = new Vector2(410, 170);

        Vector2 tar_pos = new Vector2(0, -215);//UI位置：显示时的位置
        Vector2 far_pos = new Vector2(0, 20000);//UI位置：隐藏时的位置

        Scrollbar scrollBar;
        /// <summary>
        /// top_row and last_row are 1-based and always three rows apart; they mark the rows
        /// currently inside the scroll view.
        /// </summary>
        int top_row;
        int last_row;
        RectTransform rectTransform;


        /// <summary>
        /// Bounds of the visible band, in grid-parent coordinates, used to map a clicked cell to
        /// one of the three visible rows.
        /// </summary>
        float top_y = 220;
        float buttom_y = -50;
        void Awake()
        {
            StartCoroutine(GetTopYButtomY());
        }
        IEnumerator GetTopYButtomY() {
            // After two end-of-frame waits, the defaults are replaced with 150 and -150.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            top_y = 150;
            buttom_y = -150;
        }
        //初始化
        public void Init()
        {
            
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            item_list = transform.Find("scroll_rect/grid");
            scrollBar = transform.Find("ScrollBar").GetComponent<Scrollbar>();
            selected_sprite = transform.Find("scroll_rect/selected_sprite");
            intro_obj = transform.Find("intro_obj").gameObject;
            intro_bg = intro_obj.transform.Find("bg").GetComponent<RectTransform>();
            intro_text = intro_obj.transform.Find("intro").GetComponent<TextMeshProUGUI>();
            intro_text_rectTransform = intro_text.GetComponent<RectTransform>();

            rectTransform = GetComponent<RectTransform>();


        }
        /// <summary>
        /// 处理方向键输入，移动选中的物品
        /// </summary>
        /// <param name="input"></param>
        public void HandleInput(InputController.KeyType input)
        {
            // With no props there is no cell to select, so input is ignored.
            if (item_list_size <= 0)
                return;
            switch (input)
            {
                case InputController.KeyType.Up:
                    // Up moves one row only when not already in the first row.
                    if (index >= per_list_num)
                        index = index - per_list_num;
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.Down:
                    // Down requires a cell directly below. For example, with 10 props, index 5
                    // moves to 9, but index 6 stays because 10 - 6 = 4 is not more than 4.
                    if ((item_list_size - index) > per_list_num)
                        index = index + per_list_num;
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.Left:
                    // Left from the very first cell wraps to the end of the first row: index 3
                    // when there are at least four props, otherwise the last prop. For example, 3
                    // props gives 2. Any other cell just steps back, crossing into the previous
                    // row.
                    if (index == 0)
                    {
                        int res = item_list_size % per_list_num;
                        if (item_list_size >= per_list_num)
                            index = per_list_num - 1;
                        else
                            index = res - 1;
                    }
                    else
                        index--;
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.Right:
                    // Right from the last cell wraps to the start of the last row. For example,
                    // with 10 props, 10 % 4 = 2, so index 9 becomes 8; with 8 props the remainder
                    // is 0, so index 7 becomes 4.
                    if (index == (item_list_size - 1))
                    {
                        int res = item_list_size % per_list_num;
                        if (res != 0)
                            index = index - (res - 1);
                        else
                            index = index - (per_list_num - 1);
                    }
                    else
                        index++;
                    ShowSelectedItem();
                    break;
            }
        }


        void ShowSelectedItem()
        {
            Item item = item_list.GetChild(index).GetComponent<UIItemUnit>().GetItem();
            if (item == null)
            {
                intro_obj.SetActive(false);
            }
            else
            {
                intro_obj.SetActive(true);
                intro_text.text = item.GetIntro().Replace("\\n", "\n");

                // The character threshold before the panel grows is 150, or 60 for Simplified
                // Chinese and Japanese.
                int word_num_per_line = 150;
                if (GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese || GameSettingMgr.singleton.language == GameLanguage.Japanese)
                {
                    word_num_per_line = 60;
                }
                if (intro_text.text.Length > word_num_per_line)
                {
                    int i = intro_text.text.Length - word_num_per_line;
                    float per_line_word = 35f;
                    if (GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese || GameSettingMgr.singleton.language == GameLanguage.Japanese)
                    {
                        per_line_word = 20;
                    }
                    // Extra lines are computed from the overflow. For example, 100 Chinese
                    // characters give i = 40, so j = 40 / 20 + 1 = 3; the background height
                    // becomes 170 + 3 * 25.5 + 10 = 256.5 and the text height 140 + 3 * 24 + 7 =
                    // 219.
                    int j = (int)(i / per_line_word) + 1;
                    Vector2 b = default_intro_bg_size;
                    b.y += (j * bgSize) + 10;
                    intro_bg.sizeDelta = b;
                    Vector2 t = default_intro_size;
                    t.y += (j * fontSize) + 7;
                    intro_text_rectTransform.sizeDelta = t;
                }else
                {
                    intro_bg.sizeDelta = default_intro_bg_size;
                    intro_text_rectTransform.sizeDelta = default_intro_size;
                }
            }

            selected_sprite.gameObject.SetActive(true);

            int current_row = index / per_list_num + 1;
            // Ceiling of size / 4: 9 props give 3 rows, 13 give 4.
            int all_row = (item_list_size - 1) / per_list_num + 1;
            if (all_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                // The window moves by one row per call, which keeps up with arrow input because
                // each key press changes the row by at most one.
                if (current_row < top_row || current_row > last_row)
                {
                    if (current_row < top_row)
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
                // Maps the window to 1 at the top and 0 at the bottom. For example, with 5 rows
                // and last_row 4, the value is 1 - 1/2 = 0.5.
                scrollBar.value = 1 - (float)(last_row - row_num) / (float)(all_row - row_num);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }
        }
        //显示UI
        public void Show(Hero h)
        {
            if (null == ddSystem)
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            
            // If the hero has no bag, the UI stays as it was.
            BagSystem bag = ddSystem.bagMgr.GetBagSystem(h.NetId);
            if(bag == null)
            {
                return;
            }

            gameObject.SetActive(true);
            rectTransform.anchoredPosition = tar_pos;

            item_list_size = bag.passive_props.Count;
            int item_size = bag.passive_props.Count;
            // Positive means surplus cells and negative means missing cells; new cells come from a
            // language-specific prefab under Resources.
            int delta_num = item_list.childCount - item_list_size;
            if (delta_num < 0)
            {

                for (int i = 0; i < Math.Abs(delta_num); i++)
                {
                    string language = GameSettingMgr.singleton.language.ToString();
                    GameObject cell = Instantiate((GameObject)Resources.Load("UI/Game/passive_prop_" + language));
                    cell.transform.SetParent(item_list);
                    cell.transform.localScale = Vector3.one;
                }
            }else
            {
                for (int i = 0; i < Math.Abs(delta_num); i++)
                {
                    // Destroy takes effect at the end of the frame, so childCount and GetChild
                    // indexes stay stable while this loop and the fill loop below run.
                    Destroy(item_list.GetChild(i + item_list_size).gameObject);
                }
            }
            
            // Stacked common props are packed into cells 0 onward and all other props into cells
            // from common_stack.Count onward. The two runs meet exactly when the number of stacked
            // common props equals common_stack.Count.
            int Supply_list_index = bag.common_stack.Count;
            int passive_props_index = 0;
            int row_index = (item_list_size - 1) / per_list_num;
            int new_index = 0;
            for (int i = 0; i < item_list_size; i++)
            {   
                Props prop = bag.passive_props[i];
                
                if (prop.passive_type == Props.PassiveType.Common && bag.common_stack.ContainsKey(prop.common_category))
                {
                    new_index = passive_props_index;
                    passive_props_index++;

                    UIItemUnit u = item_list.GetChild(new_index).GetComponent<UIItemUnit>();
                    u.broadcast_obj = this.gameObject;
                    u.SetItem(prop, bag.common_stack[prop.common_category]);

                }
                else
                {
                    new_index = Supply_list_index;
                    Supply_list_index++;

                    UIItemUnit u = item_list.GetChild(new_index).GetComponent<UIItemUnit>();
                    u.broadcast_obj = this.gameObject;
                    u.SetItem(prop, 1);
                }
                
            }
            // Each Show resets the selection to the first cell and the window to rows 1 to 3.
            index = 0;
            top_row = 1;
            last_row = row_num;
            if (item_size > 0)
                ShowSelectedItem();
            else
            {
                selected_sprite.gameObject.SetActive(false);
                intro_obj.SetActive(false);
                scrollBar.gameObject.SetActive(false);
            }

            // With four or more rows, the grid height is rows * 94; otherwise it is fixed at 282,
            // which is 3 * 94.
            if (row_index >= row_num)
                item_list.GetComponent<RectTransform>().sizeDelta = new Vector2(369, (row_index + 1) * TreatureInspectorUI.item_size);
            else
                item_list.GetComponent<RectTransform>().sizeDelta = new Vector2(369, 282);
        }

        
        IEnumerator WaitToShowSelected()
        {
            yield return new WaitForEndOfFrame();
            selected_sprite.transform.position = item_list.GetChild(index).position;
        }

        /// <summary>
        /// 隐藏UI
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            // The panel is parked far off screen as well as deactivated; Show moves it back to
            // tar_pos.
            rectTransform.anchoredPosition = far_pos;
        }

        /// <summary>
        /// Receives the sibling index of a clicked cell and rebuilds the row window around it.
        /// </summary>
        void ItemBeSelected(int selected_index)
        {
            index = selected_index;
            // Vertical position of the cell inside the scroll view, combining the cell offset and
            // the grid scroll offset.
            float w = item_list.GetChild(index).localPosition.y + item_list.localPosition.y;
            float piece = (top_y - buttom_y) / 3;
            int current_row = index / per_list_num + 1;
            // Finds which third of the band the cell is in. For example, with 150 and -150 each
            // third is 100 high, so w = 20 fails the first test (20 > 50) and passes the second
            // (20 > -50); the clicked row becomes the middle visible row. If no third matches, the
            // window keeps its old rows.
            for (int i = 1; i <= row_num; i++)
            {
                if (w > top_y - piece * i)
                {
                    top_row = current_row - i + 1;
                    last_row = current_row + row_num - i;
                    break;
                }
            }
            ShowSelectedItem();
        }



        void LateUpdate()
        {
            if (item_list_size <= 0)
                return;
            // Snaps the frame to the selected cell every frame, so it follows the grid while it
            // scrolls.
            selected_sprite.transform.position = item_list.GetChild(index).position;
        }

        public void OnScrollBarChange()
        {
        }
        void ShowSelectedItemWithScrollBar()
        {
            Item item = item_list.GetChild(index).GetComponent<UIItemUnit>().GetItem();
            if (item == null)
            {
                intro_obj.SetActive(false);
            }
            else
            {
                intro_obj.SetActive(true);
                intro_text.text = item.GetIntro().Replace("\\n", "\n");
            }
        }

    }

}
