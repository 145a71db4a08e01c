/*
 * Each frame, moves this object onto the gold chest point nearest the boss that still lies farther
 * than a minimum distance from it. The points are copied into a scratch list and the nearest one
 * is picked; if it is too close, it is dropped and the search repeats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Boss_GoldChestPosition : MonoBehaviour
    {
        public Transform boss;
        public List<Transform> goldChestPos_list;
        public float chest_min_away_boss_dist;

        /// <summary>
        /// Cleared and refilled every frame, so the removals below never touch the public list.
        /// </summary>
        private List<Transform> temp_goldChestPos_list;

        // Start is called before the first frame update
        void Start()
        {
            temp_goldChestPos_list = new List<Transform>();
        }

        // Update is called once per frame
        void Update()
        {
            if (boss == null)
            {
                return;
            }

            temp_goldChestPos_list.Clear();

            for (int i = 0; i < goldChestPos_list.Count; i++)
            {
                temp_goldChestPos_list.Add(goldChestPos_list[i]);
            }

            // Stays null only when the list is empty, and then the object does not move. If every
            // point is too close, it ends as the last one removed, and the object still moves
            // there.
            Transform target = null;

            while (temp_goldChestPos_list.Count > 0)
            {
                float minDist = float.MaxValue;
                for (int i = 0; i < temp_goldChestPos_list.Count; i++)
                {
                    float dist = MyMath.Distance(temp_goldChestPos_list[i].position, boss.transform.position);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        target = temp_goldChestPos_list[i];
                    }
                }


                // Only the y term is scaled by 0.4: dx 3, dy 5 gives sqrt(9 + 10) ≈ 4.36.
                if (Mathf.Pow((target.position.x - boss.position.x) * (target.position.x - boss.position.x)
                    + (target.position.y - boss.position.y) * (target.position.y - boss.position.y)
                    * 0.4f, 0.5f) > chest_min_away_boss_dist)
                {
                    break;
                }
                //아니면 현재꺼 제외하고 처음부터 다시 찾아봄
                temp_goldChestPos_list.Remove(target);

            }

            if (target != null)
            {
                this.transform.position = target.transform.position;
            }
        }
    }
}
