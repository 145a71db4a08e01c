/*
 * Drops waves of bomb barrels at random points inside the rectangle from range_lb to range_rt
 * while a PVP match is started. Only the master client runs the timer in Update and the BornTimer
 * coroutine. It picks each position and broadcasts it through RpcBornBombBarrl, so every client
 * instantiates its own barrel at the same spot. Waves repeat every 0.7 to 1.1 times born_interval.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    [RequireComponent(typeof(PhotonView))]
    public class PVP_BombBarrel_Ctrl : MonoBehaviourPun
    {
        public GameObject bomb_barrel_prefab;
        public Vector2 range_lb;
        public Vector2 range_rt;

        public int born_min_count = 5;
        public int born_max_count = 7;
        public float born_interval = 25f;
        float born_timer;
        PVPMode pvpmode;
        DDSystem ddSystem;

        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // The first wave waits one full born_interval, counted only while the match is started
            // and only on the master client.
            born_timer = born_interval;
        }
        private void Update()
        {
            if (!PhotonNetwork.IsMasterClient) return;

            if (null == pvpmode && null != ddSystem.pvpMgr.pvpMode)
            {
                pvpmode = ddSystem.pvpMgr.pvpMode;
            }
            if (null == pvpmode || !pvpmode.IsStartMode) return;

            // No barrels spawn while this object's local x is above 50.
            if (transform.localPosition.x > 50) return;

            if (born_timer > 0)
            {
                born_timer -= Time.deltaTime;
                return;
            }
            born_timer = Random.Range(0.7f, 1.1f) * born_interval;
            // Random.Range with ints excludes the upper bound, so the defaults give 5 or 6 barrels
            // per wave.
            StartCoroutine(BornTimer(Random.Range(born_min_count, born_max_count)));
        }
        IEnumerator BornTimer(int born_count)
        {
            int count = born_count;
            while (count > 0)
            {
                --count;
                float repeat = 5;
                var randomPos = Vector2.zero;
                // Tries up to six candidate points, as repeat counts from 5 down to 0, and stops
                // at the first one with no hero within 1.5 units. If all six are near a hero, the
                // last candidate is still used.
                while (repeat-- >= 0)
                {
                    randomPos = new Vector2(Random.Range(range_lb.x, range_rt.x), Random.Range(range_lb.y, range_rt.y));
                    bool cannotUse = true;
                    foreach (var h in ddSystem.heros)
                    {
                        if (MyMath.Distance(h.transform.localPosition, randomPos) < 1.5f)
                        {
                            cannotUse = false;
                            break;
                        }
                    }
                    if (cannotUse) break;
                }
                photonView.RPC("RpcBornBombBarrl", RpcTarget.All, randomPos);
                float delay = Random.Range(0.1F, 0.8F);
                yield return new WaitForSeconds(delay);
            }
        }
        [PunRPC]
        void RpcBornBombBarrl(Vector2 pos)
        {
            var barrel = Instantiate(bomb_barrel_prefab);
            barrel.transform.position = pos;
            // Position is set before parenting, and assigning Transform.parent keeps the world
            // position.
            barrel.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            if (barrel.GetComponent<Animator>())
            {
                barrel.GetComponent<Animator>().Play("barrel_drop", 0);
            }
        }
    }
}
