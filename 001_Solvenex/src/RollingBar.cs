/*
 * Animates one reel of the slot machine and reports to the parent OneArmBandit when it stops. The
 * sprite renderers in obj_list slide down by up to itemSize, then SetSprite snaps them back and
 * moves every symbol one place, so the reel appears to scroll. The middle slot shows
 * item_sprite_list at current_item_index. Roll sets the target symbol, and RollPicture runs a
 * state machine through speed up, steady roll, adjust to the target, one slowed full lap, and
 * stop. Each stop calls RollingEnd once, and the bandit waits for three.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class RollingBar : MonoBehaviour
    {
        /// <summary>
        /// Rolling shares the SpeedUp case; Inertia is the final state, which reports the stop.
        /// </summary>
        enum RollType
        {
            SpeedUp = 0,
            Rolling,
            Adjust,
            SpeedDown,
            Inertia,
            None
        }

        public List<Sprite> item_sprite_list;
        /// <summary>
        /// MoveItem uses the first three stored positions, so at least three renderers are needed.
        /// </summary>
        public List<SpriteRenderer> obj_list;
        
        private List<Vector3> obj_pos;

        /// <summary>
        /// Index into item_sprite_list of the symbol in the middle slot. It only ever steps down,
        /// wrapping below 0 to the last item.
        /// </summary>
        private int current_item_index;
        private int item_count;

        private int current_obj_index;
        private int obj_count;

        private float speedUpTime = 0.5f;
        private float speedUpTimer;
        private float rollTime = 2;
        private float rollTimer;
        /// <summary>
        /// itemMoveTime is the number of seconds one symbol takes to pass. It starts at 2.5, and
        /// the speed-up and slow-down curves reshape it, but they never take it below this 0.02.
        /// </summary>
        private float baseItemMoveTime = 0.02f;
        private float itemMoveTimer;
        private float itemMoveTime;
        public float itemSize = 0.24f;

        private bool isRolling;
        private int targetIndex;
        private int adjustNum;
        
        private float speedDownTime = 2.0f;
        private float speedDownMoveTime = 0.4f;
        private float speedDownTimer;
        private int speedDownLeftNum;
        
        private float shakingTime = 0.2f;
        private float shakingTimer;
        private float shakingOffsetY = 0.03f;
        private const int MaxShakingTime = 3;
        private int shakingTimes;
        private int shakingDir = 1;
        
        private OneArmBandit oneArmBandit;
        private RollType type;

        // Start is called before the first frame update
        void Start()
        {
            item_count = item_sprite_list.Count;
            obj_count = obj_list.Count;
            obj_pos = new List<Vector3>();
            for (int i = 0; i < obj_count; ++i)
            {
                obj_pos.Add(obj_list[i].transform.localPosition);
            }
            
            // The bandit must be the reel's grandparent in the hierarchy.
            oneArmBandit = transform.parent.parent.GetComponent<OneArmBandit>();
            
            SetSprite();
        }

        // Update is called once per frame
        void Update()
        {
            if (isRolling)
            {
                RollPicture(Time.deltaTime);
            }
        }

        /// <summary>
        /// index is the symbol to stop on and must be less than the number of sprites. Setting
        /// speedDownLeftNum to item_count makes the slow-down last exactly one lap, so the reel
        /// ends where Adjust left it.
        /// </summary>
        public void Roll(int index)
        {
            targetIndex = index;
            isRolling = true;
            speedDownLeftNum = item_count;
            
            speedUpTimer = 0;
            rollTimer = 0;
            itemMoveTimer = 0;
            speedDownTimer = 0;
            itemMoveTime = 2.5f;

            type = RollType.SpeedUp;
        }

        void RollPicture(float deltaTime)
        {
            switch (type)
            {
                    case RollType.SpeedUp:
                    case RollType.Rolling:
                        speedUpTimer += deltaTime;
                        itemMoveTimer += deltaTime;
                        MoveItem();
                        if (itemMoveTimer >= itemMoveTime)
                        {
                            itemMoveTimer = 0;
                            current_item_index = PreIndex(current_item_index, item_count);
                            SetSprite();
                        }

                        if (speedUpTimer < speedUpTime)
                        {
                            // Speed-up curve over 0.5 s: at the start a step takes 1.02 s, at 0.25
                            // s about 0.73 s, and it nears 0.02 s at the end. After that the value
                            // stays as last set.
                            itemMoveTime = Mathf.Cos((speedUpTimer / speedUpTime) * Mathf.PI / 2) * 1 + baseItemMoveTime;
                        }
                        else
                        {
                            // rollTimer is reset in Roll, so every spin holds the steady roll
                            // before Adjust.
                            rollTimer += deltaTime;
                            if (rollTimer >= rollTime)
                            {
                                type = RollType.Adjust;
                                
                                // Counts the steps needed to bring the index down to the target,
                                // with wrap. With 9 sprites, going from 5 to target 2 takes 3
                                // steps, and going from 1 to target 4 takes 9 - 4 + 1 = 6 steps
                                // (1, 0, 8, 7, 6, 5, 4).
                                if (current_item_index >= targetIndex)
                                {
                                    adjustNum = current_item_index - targetIndex;
                                }
                                else
                                {
                                    adjustNum = item_count - targetIndex + current_item_index;
                                }

                                // If the reel is already on the target, Adjust is skipped.
                                if (adjustNum == 0)
                                {
                                    type = RollType.SpeedDown;
                                }
                            }
                        }
                        
                        break;
                    
                    case RollType.Adjust:
                        // Adjust keeps the final steady speed while it steps.
                        itemMoveTimer += deltaTime;
                        MoveItem();
                        if (itemMoveTimer >= itemMoveTime)
                        {
                            itemMoveTimer = 0;
                            current_item_index = PreIndex(current_item_index, item_count);
                            adjustNum -= 1;
                            if (adjustNum <= 0)
                            {
                                type = RollType.SpeedDown;
                            }
                            
                            SetSprite();
                        }
                        
                        break;

                    case RollType.SpeedDown:
                        itemMoveTimer += deltaTime;
                        speedDownTimer += deltaTime;
                        MoveItem();
                        if (itemMoveTimer >= itemMoveTime)
                        {
                            itemMoveTimer = 0;
                            current_item_index = PreIndex(current_item_index, item_count);
                            // Each step of the slow-down lap is counted down, and Inertia follows
                            // after the full lap.
                            speedDownLeftNum -= 1;
                            SetSprite();
                            
                            if (speedDownLeftNum <= 0)
                            {
                                type = RollType.Inertia;
                            }
                        }

                        if (speedDownTimer < speedDownTime)
                        {
                            // Slow-down curve over 2 s: a step takes 0.02 s at the start, about
                            // 0.30 s at 1 s, and about 0.42 s from 2 s on.
                            itemMoveTime = Mathf.Sin((speedDownTimer / speedDownTime) * Mathf.PI / 2) * speedDownMoveTime + baseItemMoveTime;
                        }
                        break;

                    // Stops updates and reports to the bandit exactly once.
                    case RollType.Inertia:
                        isRolling = false;
                        oneArmBandit.RollingEnd();
                        break;
            }
        }

        void ShakingInertia(float deltaTime)
        {
            shakingTimer += deltaTime;
            if (shakingTimer >= shakingTime)
            {
                shakingTimer = 0;
                shakingTimes += 1;
                shakingDir *= -1;
                shakingOffsetY /= 2;
            }

            float offsetY = shakingDir * Mathf.Sin(shakingTimer / shakingTime * Mathf.PI / 2) * shakingOffsetY;

            Vector3 pos = obj_pos[0];
            pos.y -= offsetY;
            obj_list[PreIndex(current_obj_index, obj_count)].transform.localPosition = pos;
            pos = obj_pos[1];
            pos.y -= offsetY;
            obj_list[current_obj_index].transform.localPosition = pos;
            pos = obj_pos[2];
            pos.y -= offsetY;
            obj_list[NextIndex(current_obj_index, obj_count)].transform.localPosition = pos;

            if (shakingTimes >= MaxShakingTime)
            {
                isRolling = false;
                oneArmBandit.RollingEnd();
            }
        }

        /// <summary>
        /// Rebuilds the three visible slots, starting one position above the current one. The upper
        /// slot gets the previous sprite, the middle the current one and the lower the next. Each
        /// renderer is reset to its resting position, which undoes MoveItem's offset.
        /// </summary>
        void SetSprite()
        {
            int current_obj_index_temp = PreIndex(current_obj_index, obj_count);
            int current_item_index_temp = PreIndex(current_item_index, item_count);
            for (int i = 0; i < obj_count; ++i)
            {
                obj_list[current_obj_index_temp].sprite = item_sprite_list[current_item_index_temp];
                obj_list[current_obj_index_temp].transform.localPosition = obj_pos[i];

                current_obj_index_temp = (current_obj_index_temp + 1) % obj_count;
                current_item_index_temp = (current_item_index_temp + 1) % item_count;
            }
        }

        /// <summary>
        /// Slides all three renderers down by an eased fraction of itemSize; halfway through a
        /// step, sin(pi/4) times 0.24 gives about 0.17. Clamping the timer keeps the offset from
        /// passing one full item.
        /// </summary>
        void MoveItem()
        {
            if (itemMoveTimer >= itemMoveTime) itemMoveTimer = itemMoveTime;
            float offsetY = Mathf.Sin((itemMoveTimer / itemMoveTime) * Mathf.PI / 2) * itemSize;
            
            Vector3 pos = obj_pos[0];
            pos.y -= offsetY;
            obj_list[PreIndex(current_obj_index, obj_count)].transform.localPosition = pos;
            pos = obj_pos[1];
            pos.y -= offsetY;
            obj_list[current_obj_index].transform.localPosition = pos;
            pos = obj_pos[2];
            pos.y -= offsetY;
            obj_list[NextIndex(current_obj_index, obj_count)].transform.localPosition = pos;
        }

        int NextIndex(int index, int count)
        {
            return (index + 1) % count;
        }
        int NextNextIndex(int index, int count)
        {
            return (index + 2) % count;
        }
        /// <summary>
        /// Steps back by one with wrap: with count 9, 0 becomes 8 and 5 becomes 4. count must be
        /// positive.
        /// </summary>
        int PreIndex(int index, int count)
        {
            int id = index;
            if (index == 0)
            {
                id = count - 1;
            }
            else
            {
                id = index - 1;
            }

            return id;
        }

        int PrePreIndex(int index, int count)
        {
            int id = index;
            if (index == 0)
            {
                id = count - 2;
            }
            else if (index == 1)
            {
                id = count - 1;
            }
            else
            {
                id = index - 2;
            }

            return id;
        }
    }
}
