/*
 * Keeps a hand-placed list of monsters dormant and wakes them one at a time, at random, during a
 * PVP match. Start switches off each MonsterAI, puts its MonsterAnim into the unactivated state
 * and disables its box colliders. Update, on the master client only, reverses that for one
 * randomly chosen monster every born_monster_interval seconds and then drops it from the list, so
 * each monster is woken at most once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class PVP_BrambleAttacker_Ctrl : MonoBehaviour
    {
        public List<MonsterAI> monster_list;
        public float born_monster_interval = 3;
        float born_monster_timer = 1;
        DDSystem ddsystem;

        private void Start()
        {
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
            for (int i = 0; i < monster_list.Count; ++i)
            {
                monster_list[i].enabled = false;
                monster_list[i].GetComponent<MonsterAnim>().unactivated();
                foreach (var col in monster_list[i].GetComponentsInChildren<BoxCollider2D>())
                {
                    col.enabled = false;
                }
            }
        }
        void Update()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient) return;
            // With no pvpMode yet, this gate is skipped and monsters still wake.
            if (ddsystem.pvpMgr.pvpMode)
            {
                if (ddsystem.pvpMgr.pvpMode.IsEndMode ||
                    !ddsystem.pvpMgr.pvpMode.IsStartMode) return;
            }

            if (transform.localPosition.x > 50)
            {
                return;
            }

            // The timer starts at 1 and counts up, so with the defaults the first monster wakes
            // after 2 s and later ones every 3 s.
            if (born_monster_timer < born_monster_interval)
            {
                born_monster_timer += Time.deltaTime;
                return;
            }
            born_monster_timer = 0f;

            if (monster_list.Count > 0)
            {
                int born_monster_index = UnityEngine.Random.Range(0, monster_list.Count);

                if (monster_list[born_monster_index] != null)
                {
                    monster_list[born_monster_index].enabled = true;
                    monster_list[born_monster_index].GetComponent<MonsterAnim>().born();

                    foreach (var col in monster_list[born_monster_index].GetComponentsInChildren<BoxCollider2D>())
                    {
                        col.enabled = true;
                    }
                }
                // The entry is removed even when it was null, so the list shrinks by one on every
                // spawn tick.
                monster_list.RemoveAt(born_monster_index);
            }
        }
    }
}
