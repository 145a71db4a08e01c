/*
 * Keeps a sub-branch's monsters parked and idle until the branch activates, then releases them and
 * reports when they are all dead. Awake captures every child Monster, including inactive ones,
 * along with their starting positions by index. Before activation, Update runs once a second to
 * put each monster back under this object, 100 units above its start. After BranchActive, the next
 * tick moves active monsters into the stage's monster layer at their start positions and stops the
 * repositioning. From then on each frame checks the monsters, and IsAllMonsterDie is set once none
 * is still alive, active, inside ±100 y and with an active photon view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class SubBranch_Monsters : MonoBehaviour
    {
        DDSystem ddSystem;
        Monster[] monsters_arr;
        List<Vector2> monsters_pos;
        bool isBranch_active = false;
        /// <summary>
        /// Parked monsters sit 100 units above their start: a monster starting at y 3 is held at y
        /// 103, outside the y window that the death check uses.
        /// </summary>
        Vector2 monster_offset = new Vector2(0, 100);
        float ctrl_monsters_timer = 0;

        SubBranch sub_branch;

        void Awake()
        {
            // Passing true includes inactive monsters; monsters_pos is filled in the same order,
            // so each index matches monsters_arr.
            monsters_arr = GetComponentsInChildren<Monster>(true);
            monsters_pos = new List<Vector2>();
            foreach (var monster in monsters_arr)
            {
                monsters_pos.Add(monster.transform.position);
            }
        }
        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            sub_branch = GetComponentInParent<SubBranch>();
            sub_branch.sub_branch_monster = this;
            Debug.LogWarning(ddSystem.profileMgr.profileHolder.GetSubBranchInfo(sub_branch.name).isKillMonster);
            // When the profile says the branch was already cleared, the monsters are destroyed and
            // their AI is never stopped.
            if (GameSettingMgr.singleton.isLoadProfile && ddSystem.profileMgr.profileHolder.GetSubBranchInfo(sub_branch.name).isKillMonster)
            {
                for (int i = 0; i < monsters_arr.Length; i++)
                {
                    if (monsters_arr[i] != null)
                    {
                        monsters_arr[i].DestorySelf();
                    }
                }
                return;
            }
            for (int i = 0; i < monsters_arr.Length; i++)
            {
                if (monsters_arr[i] != null)
                {
                    monsters_arr[i].isSetToMonsterLayer = false;
                    // The AI stays stopped until BranchActive calls resumeAI(0.5f).
                    monsters_arr[i].GetComponent<MonsterAI>().stopAI(int.MaxValue);
                }
            }
        }
        IEnumerator DelaySetIgnore()
        {
            yield return new WaitForSeconds(2.3f);
        }
        IEnumerator CtrlMonsters_parent()
        {
            while (true)
            {
                if (!isBranch_active)
                {
                    for (int i = 0; i < monsters_arr.Length; i++)
                    {
                        if (monsters_arr[i] != null)
                        {
                            monsters_arr[i].transform.parent = transform;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < monsters_arr.Length; i++)
                    {
                        if (monsters_arr[i] != null && monsters_arr[i].gameObject.activeInHierarchy)
                        {
                            monsters_arr[i].transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                        }
                    }
                    break;
                }
                yield return new WaitForSeconds(1.0f);
            }
        }
        public void BranchActive()
        {
            isBranch_active = true;
            for (int i = 0; i < monsters_arr.Length; i++)
            {
                if (monsters_arr[i] != null)
                {
                    monsters_arr[i].GetComponent<MonsterAI>().resumeAI(0.5f);
                }
            }
            // The death check still waits for the release tick in Update, which comes up to one
            // second later.
            isBeginCheck = true;
        }
        bool isAllMonsterDie = false;
        public bool IsAllMonsterDie
        {
            get
            {
                return isAllMonsterDie;
            }
        }
        bool isNeedCtrlMonster = true;
        void Update()
        {
            if (isNeedCtrlMonster)
            {
                ctrl_monsters_timer -= Time.deltaTime;
                if (ctrl_monsters_timer < 0)
                {
                    // The timer starts at 0, so the first frame already ticks; resetting it to 1
                    // then gives one tick per second.
                    ctrl_monsters_timer = 1;
                    if (!isBranch_active)
                    {
                        for (int i = 0; i < monsters_arr.Length; i++)
                        {
                            if (monsters_arr[i] != null)
                            {
                                monsters_arr[i].transform.parent = transform;
                                monsters_arr[i].transform.position = monsters_pos[i] + monster_offset;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < monsters_arr.Length; i++)
                        {
                            if (monsters_arr[i] != null && monsters_arr[i].gameObject.activeInHierarchy)
                            {
                                monsters_arr[i].transform.parent = ddSystem.stageCtrl.cur_stage.monster_layer;
                                monsters_arr[i].transform.position = monsters_pos[i];
                                monsters_arr[i].ResetSyncPosTimer = 3;
                            }
                        }
                        // Monsters that are inactive at this tick stay parked, because
                        // repositioning stops here.
                        isNeedCtrlMonster = false;
                    }
                }
            }
            if (isBeginCheck && !isNeedCtrlMonster && !isAllMonsterDie)
            {
                // With no monsters at all, the first check already reports them all dead.
                bool isAllmonsterDie_temp = true;
                if (isAllmonsterDie_temp)
                {
                    for (int i = 0; i < monsters_arr.Length; i++)
                    {
                        Monster monsters = monsters_arr[i];
                        if (monsters != null && monsters.IsAlive && monsters.gameObject.activeInHierarchy && monsters.transform.position.y < 100 && monsters.transform.position.y > -100 && monsters.photonView.isActived)
                        {
                            isAllmonsterDie_temp = false;
                            break;
                        }
                    }
                }
                if (isAllmonsterDie_temp)
                {
                    // The flag only ever becomes true; nothing resets it.
                    isAllMonsterDie = true;
                    try
                    {
                        // If writing the profile fails, the error is logged and the flag stays
                        // set.
                        ddSystem.profileMgr.profileHolder.SetSubBranchInfo(sub_branch.name, true, true);
                    }
                    catch(System.Exception ex)
                    {
                        Debug.LogError(ex.Message);
                    }
                }
            }
        }
        bool isBeginCheck = false;
    }
}
