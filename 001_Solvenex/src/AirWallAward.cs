/*
 * Keeps a walled reward area closed until every monster of its branch is dead, then opens the
 * gates, makes the chest collectable and moves the blocking collider away. Start adds the
 * component to the parent SubBranch's list, and SubBranchActive then calls BeginCheckEnemiesOver.
 * One second later the master client starts polling SubBranch_Monsters.IsAllMonsterDie each frame.
 * When that turns true, the master sends OnEventOpenWall once, and every client runs the same
 * timed open sequence. Both flags are saved and restored through the state interface, so a
 * restored session resumes at the same point.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using ND;
using System.Linq;

namespace Solvenex
{
    public class AirWallAward : MonoBehaviourPun, IStateSaveable
    {
        public GameObject chest_obj;
        DDSystem ddSystem;
        Gate[] gate_arr;
        bool isBeginCheck;
        bool isOpenWall;
        BoxCollider2D move_collider;
        SubBranch_Monsters branch_Monsters;

        private void Awake()
        {
            // Registration here and removal in OnDestroy are paired, so the manager holds only
            // live instances; the null-conditional skips both when no manager instance exists.
            LudeoManager.Instance?.RegisterStateSaveable(this);

        }
        private void OnDestroy()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        // Start is called before the first frame update
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            gate_arr = GetComponentsInChildren<Gate>();
            if (chest_obj != null)
            {
                SceneItemCollideDetector collide = chest_obj.GetComponentInChildren<SceneItemCollideDetector>();
                if (collide != null)
                {
                    // The chest cannot be collected at first; its detector is turned back on only
                    // at the end of OpenWallProcess.
                    collide.enabled = false;
                }
            }
            // A child named "collider" with a BoxCollider2D must exist, because the result is used
            // without a check.
            move_collider = transform.Find("collider").GetComponent<BoxCollider2D>();
            SubBranch sub_branch = GetComponentInParent<SubBranch>();
            if (sub_branch != null)
            {
                // Joining this list is what lets SubBranch.SubBranchActive start this component's
                // check.
                sub_branch.airWallAward_list.Add(this);
            }
            // Update reads this lookup without a check once checking begins, so a
            // SubBranch_Monsters must sit above this object.
            branch_Monsters = GetComponentInParent<SubBranch_Monsters>();
        }

        // Update is called once per frame
        void Update()
        {
            // Only the master decides when the wall opens; other clients learn it through the RPC.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (!isBeginCheck)
            {
                return;
            }
            if (isOpenWall)
            {
                return;
            }
            //在开启检测后,所有怪都死掉了
            if (branch_Monsters.IsAllMonsterDie)
            {
                // The flag is set before the RPC is sent, so the RPC goes out once even though
                // Update keeps running.
                isOpenWall = true;
                photonView.RPC("OnEventOpenWall", RpcTarget.All);
            }
        }
        [PunRPC]
        protected void OnEventOpenWall()
        {
            StartCoroutine(OpenWallProcess());
        }
        IEnumerator OpenWallProcess()
        {
            // Total timing is about 1.5 seconds: one second, then the gates open, then half a
            // second, then the chest and the collider change.
            yield return new WaitForSeconds(1f);
            for (int i = 0; i < gate_arr.Length; i++)
            {
                if (gate_arr[i] != null)
                {
                    gate_arr[i].OpenGate();
                }
            }
            yield return new WaitForSeconds(0.5f);
            if (chest_obj != null)
            {
                SceneItemCollideDetector collide = chest_obj.GetComponentInChildren<SceneItemCollideDetector>();
                if (collide != null)
                {
                    collide.enabled = true;
                }
            }
            // Moving the collider 100 units up takes it out of the way without disabling the
            // component.
            move_collider.offset = new Vector2(0, 100f);
        }
        public void BeginCheckEnemiesOver()
        {
            StartCoroutine(BeginCheckDelay());
        }
        IEnumerator BeginCheckDelay()
        {
            //等待怪物初始化
            yield return new WaitForSeconds(1f);
            isBeginCheck = true;
        }

        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("isBeginCheck", isBeginCheck);
            saveDict.SetAttribute("isOpenWall", isOpenWall);
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // Only the two flags come back; a restore with isOpenWall already true replays the
            // open sequence locally instead of sending the open RPC again.
            saveDict.TryGetAttribute("isBeginCheck", out isBeginCheck);
            saveDict.TryGetAttribute("isOpenWall", out isOpenWall);
            if (isOpenWall)
            {
                StartCoroutine(OpenWallProcess());
            }
        }

        public GameObject GetRootObject()
        {
            return gameObject;
        }

        public string GetKey()
        {
            // SubBranch appends the level and stage index to its own name in Awake, so the key of
            // an award under a branch includes those values.
            return Utility.GetGameObjectPath(gameObject, true, true);
        }
    }
}
