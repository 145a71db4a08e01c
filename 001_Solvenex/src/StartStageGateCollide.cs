/*
 * Gate trigger that tracks which heroes' shadow colliders are inside it and starts the move to the
 * hall. Outside local multiplayer, the first entering hero owned by this client sends the RPC, and
 * later entries are skipped. In local multiplayer, the move fires only when every player's hero is
 * inside at the same time.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;
namespace Solvenex
{
    public class StartStageGateCollide : MonoBehaviour
    {
        public StartStageCtrl startStageCtrl;
        public int room_index;
        bool isBeginTranslate;
        DDSystem ddSystem;
        List<Hero> hero_list;
        // Start is called before the first frame update
        void Start()
        {
            this.hero_list = new List<Hero>();
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        // Update is called once per frame
        void Update()
        {
        }

        void OnTriggerEnter2D(Collider2D other)
        {

            if (!other.gameObject.CompareTag("hero_shadow"))
            {
                return;
            }

            // The Hero is taken from the Rigidbody that the shadow collider is attached to.
            Hero hero = other.attachedRigidbody.GetComponent<Hero>();

            if (!hero_list.Contains(hero))
            {
                hero_list.Add(hero);
            }

            if (!isBeginTranslate)
            {
                if (GameSettingMgr.singleton.gameType != GameType.LocalMutilPlayer)
                {
                    RpcTranslateToHall(hero.IsOwner, hero.NetId);
                }
                else
                {
                    // All heroes must be inside together, because OnTriggerExit2D removes any hero
                    // that leaves. isOwner is forced true so this client sends the RPC.
                    if (hero_list.Count == GameSettingMgr.singleton.player_num)
                    {
                        isBeginTranslate = true;
                        this.RpcTranslateToHall(true, hero.NetId);
                    }
                }
            }
        }

        void OnTriggerStay2D(Collider2D other)
        {

            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Hero hero = other.attachedRigidbody.GetComponent<Hero>();

                if (!hero_list.Contains(hero))
                {
                    hero_list.Add(hero);
                }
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

        /// <summary>
        /// Every hero's dialog is ended on each call, even when the caller is not the owner and no
        /// RPC is sent.
        /// </summary>
        void RpcTranslateToHall(bool isOwner, int hero_id)
        {
            //清楚所有的对话,防止对话无法走到底
            foreach (Hero hero in ddSystem.heros)
            {
                hero.EndTalking();
            }

            if (!isOwner)
            {
                return;
            }

            isBeginTranslate = true;

            this.ddSystem.photonView.RPC("RpcStartStageTranslateToHall", RpcTarget.All, room_index, hero_id);
        }
    }
}
