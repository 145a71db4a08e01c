/*
 * Drives a horizontal carousel of bag slots plus a fading item-name label. Start records each
 * slot's resting local position. UpdateItemList writes icons and stack counts into the slots in
 * ring order, so the slot at current_index lands on the centre position. NextItem or PreItem then
 * raise a flag that LateUpdate turns into a 0.3 second eased slide, after which current_index
 * steps one slot along the ring. Every slot lookup wraps modulo item_conut through the index
 * properties, and ShowItemIntro starts a hold-then-fade timer that LateUpdate advances on the same
 * frame loop.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;
using TMPro;
using UnityEngine;

/// <summary>
/// 背包UI
/// </summary>
namespace Solvenex
{
    /// <summary>
    /// 背包UI
    /// </summary>
    public class BagUI : MonoBehaviour
    {
        //可用空间
        public List<UIBagItemUnit> item_list;

        /// <summary>
        /// Slot index of the centred, full-size item; the neighbour properties in the index region
        /// are all derived from it.
        /// </summary>
        int current_index;
        /// <summary>
        /// Ring size used by every modulo in the index properties; Awake replaces the default with
        /// item_list.Count and ChangeBagSize can lower it.
        /// </summary>
        int item_conut = 5;

        float max_scale = 1;
        float min_scale = 0.8f;
        float interval_width = 10;
        Vector2 big_size = new Vector2(100, 100);
        Vector2 small_size = new Vector2(80, 80);

        /// <summary>
        /// At most one of these is set at a time, because NextItem and PreItem both refuse to start
        /// while either is set.
        /// </summary>
        bool next_move;
        bool pre_move;
        /// <summary>
        /// Counts from 0 up to moveTime during a slide and is clamped at moveTime, so the last
        /// frame lands exactly on the end positions.
        /// </summary>
        float moveTimer;
        float moveTime = 0.3f;

        //初始坐标
        List<Vector3> start_pos_list;

        /// <summary>
        /// Grid density for RoundToNearestPixel: with 100, offsets are snapped to multiples of
        /// 0.01.
        /// </summary>
        public float pixelToUnits = 100f;

        TextMeshProUGUI intro_text;

        void Awake()
        {
            // Runs before Start, so the position capture in Start loops over every assigned slot.
            item_conut = item_list.Count;
        }




        void Start()
        {

            // Index 2 is the third captured position, so positions 0 to 4 hold PrePre, Pre,
            // current, Next and NextNext when there are five slots.
            current_index = 2;

            //初始化过程
            start_pos_list = new List<Vector3>();
            // The resting positions must be captured before anything moves; UpdateItemList and
            // both slide methods read them, so Start has to run before those calls.
            for (int i = 0; i < item_conut; i++)
            {
                start_pos_list.Add(item_list[i].transform.localPosition);
            }
            //更新道具介绍位置
            intro_text = transform.Find("ItenIntro").GetComponent<TextMeshProUGUI>();
        }

        [NonSerialized]
        public Hero owner;

        void LateUpdate()
        {

            if (next_move)
            {
                NextMoving();
            }

            if (pre_move)
            {
                PreMoving();
            }

            // The label stays fully opaque while showIntroTimer counts down from 3 seconds, then
            // fades over hideIntroTime.
            if (isShowIntro)
            {
                showIntroTimer -= Time.deltaTime;
                if (showIntroTimer <= 0)
                {
                    hideIntroTimer += Time.deltaTime;
                    if (hideIntroTimer >= hideIntroTime)
                    {
                        hideIntroTimer = hideIntroTime;
                        isShowIntro = false;
                    }
                    // Alpha follows a cosine ease-out: halfway through, at 0.25 of 0.5 seconds,
                    // cos(pi/4) gives about 0.71; at the clamped end it reaches cos(pi/2),
                    // effectively 0.
                    float delta = Mathf.Cos(hideIntroTimer / hideIntroTime * Mathf.PI / 2);
                    intro_text.color = new Color(1, 1, 1, delta);
                }

            }
        }

        /// <summary>
        /// 更新item列表
        /// </summary>
        /// <param name="list"></param>
        public void UpdateItemList(List<Item> list, Dictionary<string, ObscuredInt> supply_stack)
        {
            // Places list[i] in the slot that sits at resting position i, so the layout is rebuilt
            // from scratch before each slide. The list may not be longer than the number of
            // captured positions, or start_pos_list[i] is out of range.
            int itemCount = list.Count;
            // The slot at position 0 is normally PrePreIndex. For example, with current_index 3
            // and five slots it is slot 1, so list[2] goes to slot 3 at the centre. If a slide is
            // already running, the start is shifted one slot forward or back to match where
            // current_index will end up.
            int temp = PrePreIndex;
            if (next_move)
            {
                temp = PreIndex;
            }
            if (pre_move)
            {
                if (PrePreIndex == 0)
                {
                    temp = item_conut - 1;
                }
                else
                {
                    temp = PrePreIndex - 1;
                }
            }
            ResetItemList();

            for (int i = 0; i < itemCount; i++)
            {
                // A null entry empties its slot; otherwise the count comes from supply_stack keyed
                // by itemName, defaulting to 1.
                if (null == list[i])
                {
                    item_list[temp].SetItem(null, 1);
                }
                else if (supply_stack.ContainsKey(list[i].itemName))
                {
                    item_list[temp].SetItem(list[i].icon, (int)supply_stack[list[i].itemName]);
                }
                else
                {
                    item_list[temp].SetItem(list[i].icon, 1);
                }
                item_list[temp].transform.localPosition = start_pos_list[i];
                // Wraps around the ring, so five entries starting at slot 3 fill slots 3, 4, 0, 1
                // and 2.
                temp = (temp + 1) % item_conut;
            }
        }


        /// <summary>
        /// 切换至下一个物品
        /// </summary>
        /// <returns>true: 物品成功切换;false:当前无法切换</returns>
        public bool NextItem(List<Item> list, Dictionary<string, ObscuredInt> supply_stack)
        {
            // Refuses to queue a second slide; the caller gets false and nothing is redrawn.
            if (next_move || pre_move)
            {
                return false;
            }
            // The slots are refilled and reset to their resting positions before the flag is
            // raised, so the slide always starts from the base layout.
            UpdateItemList(list, supply_stack);
            next_move = true;
            moveTimer = 0;
            return true;
        }
        /// <summary>
        /// 切换至上一个物品
        /// </summary>
        /// <returns>true: 物品成功切换;false:当前无法切换</returns>
        public bool PreItem(List<Item> list, Dictionary<string, ObscuredInt> supply_stack)
        {
            if (next_move || pre_move)
            {
                return false;
            }
            UpdateItemList(list, supply_stack);
            pre_move = true;
            moveTimer = 0;
            return true;
        }

        /// <summary>
        /// Slides four slots one place left: Pre, current, Next and NextNext. The current slot
        /// shrinks from scale 1 to 0.8 while Next grows from 0.8 to 1. When the timer is full, Next
        /// becomes the new centre.
        /// </summary>
        void NextMoving()
        {
            moveTimer += Time.deltaTime;
            if (moveTimer >= moveTime)
                moveTimer = moveTime;

            // The sine ease runs from 0 to 1: fast at the start and slowing into the end.
            float temp = Mathf.Sin(moveTimer / moveTime * Mathf.PI / 2);
            float delta_scale = temp * (max_scale - min_scale);

            // Full offsets are (80+100)/2+15 = 105 for the two centre slots and 80+15 = 95 for the
            // outer ones. Both are snapped to the pixel grid.
            float delta_x_1 = temp * ((small_size.x + big_size.x) / 2 + 15);
            float delta_x_2 = temp * (small_size.x + 15);
            float round_x_2 = RoundToNearestPixel(delta_x_2);
            delta_x_1 = RoundToNearestPixel(delta_x_1);
            //上一个物道具和前两个道具
            Vector3 v = start_pos_list[1];
            // The Pre slot leaves position 1 toward position 0; the PrePre slot is not moved.
            v.x -= delta_x_2;
            item_list[PreIndex].transform.localPosition = v;

            v = start_pos_list[2];
            v.x -= delta_x_1;
            Vector3 new_scale = new Vector3(max_scale, max_scale, 1);
            new_scale.x -= delta_scale;
            new_scale.y -= delta_scale;
            item_list[current_index].ScaleItem(new_scale);
            item_list[current_index].transform.localPosition = v;
            //下一个物品及后两个道具
            v = start_pos_list[3];
            v.x -= delta_x_1;

            new_scale = new Vector3(min_scale, min_scale, 1);
            new_scale.x += delta_scale;
            new_scale.y += delta_scale;
            item_list[NextIndex].ScaleItem(new_scale);
            item_list[NextIndex].transform.localPosition = v;

            v = start_pos_list[4];
            v.x -= round_x_2;
            item_list[NextNextIndex].transform.localPosition = v;
            //移动完成
            if (moveTimer >= moveTime)
            {
                // current_index changes only here, so the index properties used above refer to the
                // pre-slide ring on every frame of the slide.
                current_index = NextIndex;
                next_move = false;
            }
        }


        /// <summary>
        /// Mirror of NextMoving: it slides PrePre, Pre, current and Next one place right, and Pre
        /// grows into the centre.
        /// </summary>
        void PreMoving()
        {
            moveTimer += Time.deltaTime;
            if (moveTimer >= moveTime)
                moveTimer = moveTime;

            float temp = Mathf.Sin(moveTimer / moveTime * Mathf.PI / 2);
            float delta_scale = temp * (max_scale - min_scale);

            // With interval_width 10, the full offsets are 90+10 = 100 for the centre pair and
            // 80+10 = 90 for the outer slots.
            float delta_x_1 = temp * ((small_size.x + big_size.x) / 2 + interval_width);
            float delta_x_2 = temp * (small_size.x + interval_width);
            delta_x_2 = RoundToNearestPixel(delta_x_2);
            float round_x_1 = RoundToNearestPixel(delta_x_1);
            Vector3 v = start_pos_list[3];
            v.x += delta_x_2;
            item_list[NextIndex].transform.localPosition = v;

            v = start_pos_list[2];
            v.x += round_x_1;
            Vector3 new_scale = new Vector3(max_scale, max_scale, 1);
            new_scale.x -= delta_scale;
            new_scale.y -= delta_scale;
            item_list[current_index].ScaleItem(new_scale);
            item_list[current_index].transform.localPosition = v;
            v = start_pos_list[1];
            v.x += delta_x_1;

            new_scale = new Vector3(min_scale, min_scale, 1);
            new_scale.x += delta_scale;
            new_scale.y += delta_scale;
            item_list[PreIndex].ScaleItem(new_scale);
            item_list[PreIndex].transform.localPosition = v;

            v = start_pos_list[0];
            v.x += delta_x_2;
            item_list[PrePreIndex].transform.localPosition = v;
            //移动完成
            if (moveTimer >= moveTime)
            {
                // Once the slide ends, Pre becomes the centre and input is accepted again.
                current_index = PreIndex;
                pre_move = false;
            }
        }
        public float RoundToNearestPixel(float unityUnits)
        {
            // Example with pixelToUnits 100: 0.1234 becomes round(12.34) = 12, times 0.01, giving
            // 0.12.
            return Mathf.Round(unityUnits * pixelToUnits) * (1.0f / pixelToUnits);
        }

        void ResetItemList()
        {
        }


        #region 索引

        int NextIndex
        {
            get
            {
                // Wraps past the end: with five slots, current_index 4 gives 0, and NextNextIndex
                // gives 1.
                return (current_index + 1) % item_conut;

            }
        }
        int NextNextIndex
        {
            get
            {
                return (current_index + 2) % item_conut;
            }
        }
        int PreIndex
        {
            get
            {
                // Steps back one slot, wrapping 0 to item_conut - 1.
                int Previndex_temp = current_index;
                if (current_index == 0)
                {
                    Previndex_temp = item_conut - 1;
                }
                else
                {
                    Previndex_temp = current_index - 1;
                }

                return Previndex_temp;
            }
        }

        int PrePreIndex
        {
            get
            {
                // Steps back two slots with explicit wrapping: with five slots, current_index 0
                // gives 3 and 1 gives 4.
                int Previndex_temp = current_index;
                if (current_index == 0)
                {
                    Previndex_temp = item_conut - 2;

                }
                else if (current_index == 1)
                {
                    Previndex_temp = item_conut - 1;
                }
                else
                {
                    Previndex_temp = current_index - 2;
                }

                return Previndex_temp;
            }
        }

        #endregion

        #region 道具介绍

        string item_intro;
        bool isShowIntro;
        float showIntroTimer;
        /// <summary>
        /// Seconds the label stays fully visible before the fade starts.
        /// </summary>
        float showIntroTime = 3f;
        float hideIntroTimer;
        float hideIntroTime = 0.5f;
        /// <summary>
        /// Shows the name at full opacity and restarts both timers, so a call made during a fade
        /// brings the label straight back to opaque.
        /// </summary>
        public void ShowItemIntro(string name, string intro)
        {
            intro = intro.Replace("\\n", "\n");
            intro_text.text = name;

            isShowIntro = true;
            showIntroTimer = showIntroTime;
            hideIntroTimer = 0;
            intro_text.color = Color.white;


            //调整说明位置
            Vector2 v = intro_text.rectTransform.anchoredPosition;
            v.x += name.Length * intro_text.fontSize / 2;
        }

        #endregion

        void ResetItemList_Other()
        {
            for (int i = 0; i < item_conut; i++)
            {
                item_list[i].SetItem(null, 1);
            }
        }

        /// <summary>
        /// Non-rotating fill: list[i] goes into slot i. Slots beyond the list stay empty from the
        /// reset, and the list may not be longer than item_list.
        /// </summary>
        public void UpdateItemList_Other(List<Item> list, Dictionary<string, ObscuredInt> supply_stack)
        {
            ResetItemList_Other();

            int itemCount = list.Count;
            for (int i = 0; i < itemCount; i++)
            {
                if (null == list[i])
                {
                    item_list[i].SetItem(null, 1);
                }
                else if (supply_stack.ContainsKey(list[i].itemName))
                {
                    item_list[i].SetItem(list[i].icon, (int)supply_stack[list[i].itemName]);
                }
                else
                {
                    item_list[i].SetItem(list[i].icon, 1);
                }
            }
        }
        public void ChangeBagSize(int size)
        {

            // Every ring wrap now uses the new size. Slots from size onward are hidden, so size
            // must not exceed item_list.Count.
            item_conut = size;
            for (int i = 0; i < size; i++)
            {
                item_list[i].gameObject.SetActive(true);
            }
            for (int i = size; i < item_list.Count; i++)
            {
                item_list[i].gameObject.SetActive(false);
            }
        }
    }
}
