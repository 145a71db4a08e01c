/*
 * Mirrors layer-0 animator states over Photon: the owning client polls each listed Animator every
 * frame and, when a state hash changes outside a transition, sends its index and hash by RPC to
 * all clients, where non-owners Play that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
namespace Solvenex
{
    public class BoltSyncAnimator : MonoBehaviourPun
    {

        public Animator sync_animator;
        public List<Animator> sync_animator_list;

        /// <summary>
        /// Last seen layer-0 state hash for each animator, index-aligned with sync_animator_list;
        /// Awake seeds it so the first frame sends nothing.
        /// </summary>
        List<int> lastFrame_action_list;

        void Awake()
        {
            if(sync_animator_list.Count <= 0)
            {
                 sync_animator_list.Add(GetComponent<Animator>());
            }
            if (sync_animator == null)
            {
                 sync_animator = GetComponent<Animator>();
            }
            lastFrame_action_list = new List<int>();
            foreach (var animator in sync_animator_list)
            {
                lastFrame_action_list.Add(animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Strips the suffix Unity adds to the names of instantiated copies.
            transform.name = transform.name.Replace("(Clone)", "");

        }

        // Update is called once per frame
        void Update()
        {
            if (photonView.isActived == false)
            {
                return;
            }

            if (photonView.isActiveAndEnabled == false)
            {
                return;
            }

            if (sync_animator == null)
            {
                return;
            }

            if (!photonView.IsMine)
            {
                return;
            }

            for (int i = 0; i < sync_animator_list.Count; ++i)
            {
                var animator = sync_animator_list[i];
                // States are compared only outside transitions, and the stored hash is updated
                // after each comparison, so each change is sent once.
                if (animator.IsInTransition(0))
                    continue;
                var info = animator.GetCurrentAnimatorStateInfo(0);
                if (info.fullPathHash != lastFrame_action_list[i])
                {
                    photonView.RPC("OnEvnetSyncAnim", RpcTarget.All, i, info.fullPathHash);
                }
                lastFrame_action_list[i] = info.fullPathHash;
            }

        }

        [PunRPC]
        protected void OnEvnetSyncAnim(int animator_index, int action)
        {
            // RpcTarget.All also calls the owner, which skips the call because it already shows
            // the state.
            if (!photonView.IsMine)
            {
                sync_animator_list[animator_index].Play(action);
            }
        }
    }
}
