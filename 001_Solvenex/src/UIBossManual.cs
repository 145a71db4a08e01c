/*
 * Drives a one-column boss list in the monster manual: which bosses appear, which row is selected,
 * how the list scrolls and what the intro panel shows. InitData filters and copies the boss data
 * and kill counts. Show fills the pooled cells through Init on first use and ReInit afterwards.
 * HandleInput, mouse scroll and cell clicks move current_index, and ShowSelectedItem or
 * ShowSelectedItemPerPage then update the intro panel, the visible row window and the scrollbar,
 * asking GridAndLoop to recycle cells when the selection leaves the view. LateUpdate keeps the
 * highlight sprite on the selected row.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class UIBossManual : MonoBehaviour
    {
        [System.NonSerialized]
        public List<UIMonsterManual.MonsterInfo> monster_list = new List<UIMonsterManual.MonsterInfo>();
        /// <summary>
        /// Private copy of kill counts keyed by boss name; a name missing from it is treated as
        /// zero kills.
        /// </summary>
        private Dictionary<string, int> monsterHadKilled_list;

        public RectTransform grid;

        private int current_index;
        private int max_item_num;

        private ManualUI manualMenu;
        private UIBossManualIntro bossIntro;

        /// <summary>
        /// One column and five visible rows; Awake overwrites page_num with row_num, so a page jump
        /// moves five rows, not ten.
        /// </summary>
        private int col_num = 1;
        private int row_num = 5;
        private int page_num = 10;

        /// <summary>
        /// Off-screen position where Hide parks the panel before deactivating it.
        /// </summary>
        private Vector3 far_pos = new Vector3(-10000, -10000, 0);

        private Transform selected_sprite;

        /// <summary>
        /// Height of one row in grid units; every row-to-position conversion below uses it.
        /// </summary>
        private float item_size = 155f;

        /// <summary>
        /// One-based first and last rows of the visible window, kept row_num - 1 apart (1 and 5 at
        /// start).
        /// </summary>
        private int top_row;
        private int last_row;
        private int total_row;

        private Scrollbar scrollBar;

        private bool isInit;

        private float top_y =0;
        /// <summary>
        /// Visible span of the grid in y: from 0 down to -775, which is row_num rows of item_size
        /// (5 × 155).
        /// </summary>
        private float buttom_y = -775;

        private GridAndLoop gridAndLoop;
        /// <summary>
        /// Number of pooled cells under grid, used to map a list index to a cell by modulo.
        /// </summary>
        private int total_unit_num;
        private TextMeshProUGUI progress_text;

        private DDSystem ddSystem;

        void Awake()
        {
            manualMenu = transform.parent.GetComponent<ManualUI>();
            bossIntro = transform.Find("Intro").GetComponent<UIBossManualIntro>();
            selected_sprite = transform.Find("Scroll View/selectedImage");
            scrollBar = transform.Find("ScrollBar").GetComponent<Scrollbar>();
            page_num = row_num;
            gridAndLoop = transform.Find("Scroll View/Grid").GetComponent<GridAndLoop>();
            progress_text= transform.Find("progress_text").GetComponent<TextMeshProUGUI>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            gridAndLoop.onInitializeItem = UpdateItem;
            // max_item_num is still zero here unless InitData has already run; Init assigns
            // maxIndex again.
            gridAndLoop.maxIndex = max_item_num;
            total_unit_num = grid.childCount;
            current_index = 0;
            top_row = 1; last_row = row_num;
        }

        public void InitData(List<UIMonsterManual.MonsterInfo> monster_list,Dictionary<string,int > killedMonster_list)
        {
            // Copying the dictionary keeps later changes to the caller's dictionary out of this
            // list.
            monsterHadKilled_list = new Dictionary<string, int>(killedMonster_list);
            if (manualMenu == null)
            {
                manualMenu = transform.parent.GetComponent<ManualUI>();
            }
            this.monster_list.Clear();
            foreach (var monster in monster_list)
            {
                UIMonsterManual.MonsterInfo cur_monster = UIMonsterManual.MonsterInfo.Clone(monster);
                // The boss sprite is looked up by icon name and set on the clone; a boss with no
                // entry keeps whatever icon the clone already has.
                if (manualMenu.ManualSpriteData.bossSpriteDict.ContainsKey(monster.icon_name))
                {
                    cur_monster.icon = manualMenu.ManualSpriteData.bossSpriteDict[monster.icon_name];
                }
                // A boss is listed if it is flagged visible or has been killed at least once; any
                // other boss is dropped with a warning.
                bool killVisible = killedMonster_list.ContainsKey(cur_monster.monster_name) && killedMonster_list[cur_monster.monster_name] > 0;
                if (cur_monster.visible||killVisible)
                {
                    this.monster_list.Add(cur_monster);
                }
                else
                {
                    Debug.LogWarning(cur_monster.indexStr+" not include ");
                }
            }
            max_item_num = this.monster_list.Count;
            // Rounds the count up to whole rows; with col_num 1 this equals the count, e.g. 7
            // bosses give 7 rows and 0 bosses give (-1)/1 + 1 = 0.
            total_row = (max_item_num - 1) / col_num + 1;
        }

        void Init()
        {
            // Set first so that UpdateItem callbacks from GridAndLoop stop being ignored.
            isInit = true;
            gridAndLoop.maxIndex = max_item_num;
            // monster_list is indexed by child position; cells past the last boss are left unset.
            for (int i = 0; i < grid.childCount && i < monster_list.Count; i++)
            {
                string monster_name = monster_list[i].monster_name.Trim();

                UIBossManualUnit tempCell = grid.GetChild(i).GetComponent<UIBossManualUnit>();
                tempCell.broadcast_obj = gameObject;

                if (monsterHadKilled_list.ContainsKey( monster_name))
                {
                    tempCell.SetBoss(monster_list[i],i,monsterHadKilled_list[monster_name]);
                }
                else
                {
                    tempCell.SetBoss(monster_list[i], i,0);
                }

            }

            // Content height covers every row at a fixed width of 625, e.g. 7 rows give 7 × 155 =
            // 1085.
            grid.sizeDelta = new Vector2(625, total_row * item_size);
        }

        void ReInit()
        {
            // Keeps each cell's current boss and only refreshes its kill state, using the counts
            // most recently passed to InitData.
            for (int i = 0; i < grid.childCount && i < monster_list.Count; i++)
            {
                UIBossManualUnit tempUnit = grid.GetChild(i).GetComponent<UIBossManualUnit>();
                string monster_name = tempUnit.cur_monster.monster_name.Trim();
                if (monsterHadKilled_list.ContainsKey(monster_name))
                {
                    tempUnit.ResetBoss(monsterHadKilled_list[monster_name]);
                }
                else
                {
                    tempUnit.ResetBoss(0);
                }
            }
        }

        void ShowSelectedItem()
        {
            // Indexes monster_list directly, so the list must hold more than current_index
            // entries.
            var monster = monster_list[current_index];
            string monster_name = monster.monster_name.Trim();
            if (monsterHadKilled_list.ContainsKey(monster_name))
            {
                bossIntro.SetBoss(monster, monsterHadKilled_list[monster_name]);
            }
            else
            {
                bossIntro.SetBoss(monster, 0);
            }
            selected_sprite.gameObject.SetActive(true);

            // One-based row of the selection, e.g. index 0 is row 1.
            int cur_row = current_index / col_num + 1;

            // The scrollbar is shown only when there are more rows than the window
            // holds.
            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                // A single-step move leaves the window by at most one row, so shifting both ends
                // by one brings the selection back inside.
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
                };

                // Position of the selected row relative to the viewport top, e.g. index 6 with
                // grid y 310 gives -930 + 310 = -620, inside the 0 to -775 span, so nothing wraps.
                float real_y = -current_index * item_size + grid.anchoredPosition.y;
                // Maps the window to a scrollbar value of 1 at the top and 0 at the bottom, e.g.
                // with 8 rows, last_row 5 gives 1 and last_row 8 gives 1 - 3/3 = 0.
                scrollBar.value = 1 - (float)(last_row - row_num) / (float)(total_row - row_num);
                ResetScroll(real_y);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }

        }

        void ShowSelectedItemPerPage()
        {
            var monster = monster_list[current_index];
            string monster_name = monster.monster_name;
            if (monsterHadKilled_list.ContainsKey(monster_name))
            {
                bossIntro.SetBoss(monster, monsterHadKilled_list[monster_name]);
            }
            else
            {
                bossIntro.SetBoss(monster,0);
            }
            selected_sprite.gameObject.SetActive(true);

            int cur_row = current_index / col_num + 1;

            if (total_row > row_num)
            {
                scrollBar.gameObject.SetActive(true);
                // A page move shifts the window by a whole page (five rows) in the direction the
                // selection left it.
                if (cur_row < top_row || cur_row > last_row)
                {
                    if (cur_row < top_row)
                    {
                        top_row = top_row - page_num;
                        last_row = last_row - page_num;
                    }
                    else
                    {
                        top_row = top_row + page_num;
                        last_row = last_row + page_num;
                    }
                }

                float real_y = -current_index * item_size + grid.anchoredPosition.y;
                scrollBar.value = 1 - (float)(last_row - row_num) / (float)(total_row - row_num);
                ResetScroll(real_y);
            }
            else
            {
                scrollBar.gameObject.SetActive(false);
            }

        }

        IEnumerator WaitToShowSelected()
        {
            yield return new WaitForEndOfFrame();
            // Waits for the end of the frame so layout has settled, then maps the list index to
            // its pooled cell by modulo.
            int real_index = current_index % grid.childCount;
            selected_sprite.position = grid.GetChild(real_index).position;
        }

        void ResetScroll(float cur_y)
        {
            // Wraps once for each row the selection lies beyond the span, rounded up, e.g. cur_y
            // 200 gives ceil(200 / 155) = 2 wraps.
            if (cur_y > top_y)
            {
                int times = Mathf.CeilToInt((cur_y - top_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
            else if (cur_y < buttom_y)
            {
                int times = Mathf.CeilToInt((buttom_y - cur_y) / item_size);
                StartCoroutine(WrapContentTimer(times));
            }
        }

        IEnumerator WrapContentTimer(int times)
        {
            // Runs one WrapContent per frame, so each wrap happens after the frame that followed
            // the previous one.
            for (int i = 0; i < times; i++)
            {
                gridAndLoop.WrapContent();
                yield return new WaitForEndOfFrame();
            }
        }

        public void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Up:
                    // Up moves only when a row above exists; Down needs more than one column left,
                    // e.g. with 7 bosses it moves from 5 to 6 but not from 6.
                    if (current_index >= col_num)
                    {
                        current_index -= col_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Down:
                    if (max_item_num - current_index > col_num)
                    {
                        current_index += col_num;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Left:
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    // With col_num 1 every index is in the first column, so Left always hands
                    // control back to the manual menu.
                    if (current_index % col_num == 0)
                    {
                        manualMenu.SetControl();
                    }
                    else
                    {
                        current_index--;
                        ShowSelectedItem();
                    }
                    break;
                case InputController.KeyType.Right:
                    // Right stops at the last boss but still refreshes the selection, without
                    // playing a sound.
                    if (current_index != max_item_num - 1)
                    {
                     current_index++;
                    }
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.NextItem:
                    // A page jump needs more than five bosses after the current one, e.g. with 12
                    // bosses it moves from index 6, where 6 remain, to 11.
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
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.click_button.ToString(), false, false, true);
                    manualMenu.SetControl();
                    break;
                default:
                    break;
            }
        }

        void LateUpdate()
        {
            if (isInit)
            {
                // Places the highlight at the centre of the selected row at a fixed x of -13, e.g.
                // index 2 with grid y 0 gives -310 - 77.5 = -387.5.
                float cur_y = -current_index * item_size + grid.localPosition.y - item_size / 2;
                selected_sprite.transform.localPosition = new Vector3(-13, cur_y, 0);
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            transform.localPosition = Vector3.zero;
            // Cells are filled from the list on the first show; later shows only refresh their
            // kill states.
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
                progress_text = transform.Find("progress_text").GetComponent<TextMeshProUGUI>();
            }
           // The numerator counts every key in the kill dictionary, including any with a zero
           // count; the denominator is the number of listed bosses.
           progress_text.text =monsterHadKilled_list.Count +" / "
                             + monster_list.Count;
        }

        public void SetControl()
        {
            ShowSelectedItem(); 
        }

        public void Hide()
        {
            transform.localPosition = far_pos;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Called by name through BroadcastMessage from UIBossManualUnit.MouseClick, with the
        /// clicked cell's list index.
        /// </summary>
        void ItemBeSelected(int index)
        {
            current_index = index;

            int real_index = current_index % total_unit_num;
            float cur_y = grid.GetChild(real_index).localPosition.y + grid.anchoredPosition.y;
            int cur_row = current_index / col_num + 1;
            // Finds which visible slot the clicked row sits in and rebuilds the window around it,
            // e.g. cur_y -200 first passes at i 2, giving top_row cur_row - 1 and last_row cur_row
            // + 3.
            for (int i = 1; i <= row_num; i++)
            {
                if (cur_y > top_y - item_size * i)
                {
                    top_row = cur_row - i + 1;
                    last_row = cur_row + row_num - i;
                    break;
                }
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.change_button.ToString(), false, false, true);
            // Passes control to the other side of the manual without refreshing the intro here.
            manualMenu.SetToOtherControl();
        }

        public void ReturnControl()
        {
            if (selected_sprite != null)
            {
                selected_sprite.gameObject.SetActive(false);
            }     
        }

        void UpdateItem(GameObject item, int wrapIndex, int realIndex)
        {
            // GridAndLoop callback for a cell moved to a new realIndex; it is ignored until Init
            // has run, and an index beyond the list leaves the cell as it was.
            if (!isInit)
            {
                return;
            }
            if (realIndex < monster_list.Count)
            {
                string monster_name = monster_list[realIndex].monster_name;
                UIBossManualUnit tempUnit = item.GetComponent<UIBossManualUnit>();
                tempUnit.broadcast_obj = gameObject;

                if (monsterHadKilled_list.ContainsKey(monster_name))
                {
                    tempUnit.SetBoss(monster_list[realIndex], realIndex, monsterHadKilled_list[monster_name]);
                }
                else
                {
                    tempUnit.SetBoss(monster_list[realIndex], realIndex,0);
                }
            }
           
        }

        /// <summary>
        /// Sent by UIBossManualUnit.OnScroll; scrolling up pages back and scrolling down pages
        /// forward, and a move without room for a full page returns without a sound.
        /// </summary>
        void OnMouseScroll(Vector2 scrollDalta)
        {
            manualMenu.HideSelected();
            // A zero y delta changes no index but still plays the sound and refreshes the
            // selection.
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

        public void OnScrollBarClick()
        {
            manualMenu.HideSelected();
            selected_sprite.gameObject.SetActive(true);
        }
    }
}
