/*
 * Tracks which heroes' shadow colliders are inside the gate trigger. When that count matches the
 * number of heroes in the system, the master client tells every client to stop position syncing
 * and start the stage change on the parent's Chapter2_StageChangeCtrl. Enter and Stay add heroes,
 * Exit removes them, and a flag keeps the change from starting twice.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Chapter2_StageGateCollider : MonoBehaviourPun
    {
        private Chapter2_StageChangeCtrl stageChangeCtrl;
        private List<Hero> hero_list;
        private DDSystem ddSystem;

        // Use this for initialization
        void Start()
        {
            hero_list = new List<Hero>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            stageChangeCtrl = base.transform.parent.GetComponent<Chapter2_StageChangeCtrl>();
        }

        /// <summary>
        /// Every client that sees the full count sets this flag, but only the master client sends
        /// the RPC.
        /// </summary>
        bool isBeginTranslate;
        void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.gameObject.CompareTag("hero_shadow"))
                return;
            Hero hero = other.attachedRigidbody.GetComponent<Hero>();
            if (!hero_list.Contains(hero))
                hero_list.Add(hero);
            // The list holds each hero once, so with three heroes in the system the change starts
            // when the third distinct shadow enters.
            if (hero_list.Count == ddSystem.heros.Count && !isBeginTranslate)
            {
                isBeginTranslate = true;
                if (PhotonNetwork.IsMasterClient)
                    photonView.RPC("RpcTranslateToHall", RpcTarget.All);
            }
        }

        /// <summary>
        /// Stay adds heroes that are inside but not in the list; only Enter can start the change.
        /// </summary>
        void OnTriggerStay2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero hero = other.attachedRigidbody.GetComponent<Hero>();
                if (!hero_list.Contains(hero))
                    hero_list.Add(hero);
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero hero = other.attachedRigidbody.GetComponent<Hero>();
                hero_list.Remove(hero);
            }
        }

        [PunRPC]
        void RpcTranslateToHall()
        {
            foreach (var hero in ddSystem.heros)
            {
                hero.IsSyncPos = false;
            }
            stageChangeCtrl.TranslateToNextStage();
        }
    }
}
