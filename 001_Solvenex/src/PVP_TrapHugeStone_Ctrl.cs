/*
 * Spawns waves of huge stone traps during a started PVP match, with more frequent waves, more
 * stones and more damage as the match goes on. On the master client, Update shortens the wave
 * interval, starts BornTimer for each wave and sends the raised damage to other clients. BornTimer
 * places half the stones at random in the range_lb to range_rt rectangle and half near a random
 * living hero. It broadcasts each position, so every client instantiates and triggers its own
 * stone using its local stone_damage.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    [RequireComponent(typeof(PhotonView))]
    public class PVP_TrapHugeStone_Ctrl : MonoBehaviourPun
    {
        public GameObject huge_stone_prefab;
        public Vector2 range_lb;
        public Vector2 range_rt;

        public int stone_damage = 50;
        const float uplevel_duration = 30;
        public float born_first = 60;
        public float born_interval = 15;
        float born_huge_stone_interval;
        float born_huge_stone_timer;
        public int born_min_count = 2;
        public int born_max_count = 5;
        public float per_born_interval = 1; //多少秒出一个石头
        PVPMode pvpmode;
        DDSystem ddSystem;

        void Start()
        {
            // The first wave comes after born_first seconds (60 by default) of started time on the
            // master client.
            born_huge_stone_timer = born_first;
            born_huge_stone_interval = born_interval;
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        void Update()
        {
            if (!PhotonNetwork.IsMasterClient) return;

            if (null == pvpmode && null != ddSystem.pvpMgr.pvpMode)
            {
                pvpmode = ddSystem.pvpMgr.pvpMode;
            }
            if (null == pvpmode || !pvpmode.IsStartMode) return;

            if (transform.localPosition.x > 50)
            {
                return;
            }
            //随着游戏进行，石头掉落会频繁
            const float delta = 0.5f;
            // The interval drops by born_interval × 0.5 every uplevel_duration seconds until it
            // reaches half. With 15, it goes from 15 to 7.5 over 30 s of started time and stays
            // there.
            if (born_huge_stone_interval > born_interval * delta)
            {
                born_huge_stone_interval -= Time.deltaTime * born_interval * delta / uplevel_duration;
            }
            if (born_huge_stone_timer > 0)
            {
                born_huge_stone_timer -= Time.deltaTime;
                return;
            }
            // Each wait is drawn between 90% and 100% of the current interval.
            born_huge_stone_timer = Random.Range(born_huge_stone_interval * 0.9f, born_huge_stone_interval * 1f);
            // Stone count uses integer Random.Range, so the first wave has 2 to 4 stones, and each
            // wave then raises the bounds by 1 and 2 and damage by 10. The coroutine runs to its
            // first yield here, so the first stone of a wave is requested before the new damage is
            // set and sent.
            StartCoroutine(BornTimer(Random.Range(born_min_count, born_max_count)));
            born_min_count += 1;
            born_max_count += 2;
            stone_damage += 10;
            photonView.RPC("RpcSetStoneDamage", RpcTarget.Others, stone_damage);
        }
        [PunRPC]
        void RpcSetStoneDamage(int damage)
        {
            stone_damage = damage;
        }
        IEnumerator BornTimer(int born_count)
        {
            int count = born_count;
            while (count > 0)
            {
                --count;
                if (photonView == null) { break; }
                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    photonView.RPC("RpcBornHugeStone", RpcTarget.All, new Vector2(Random.Range(range_lb.x, range_rt.x), Random.Range(range_lb.y, range_rt.y)));
                }
                else
                {
                    Hero hero = ddSystem.heros[Random.Range(0, ddSystem.heros.Count)];//随机选择一个英雄
                    if (hero != null && hero.IsAlive)
                    {
                        // Targets a point within 1 unit horizontally and 0.5 vertically of the
                        // hero, then clamps each axis into the spawn rectangle. A missing or dead
                        // hero falls back to a random point.
                        var pos = new Vector2(Random.Range(hero.transform.position.x - 1, hero.transform.position.x + 1), Random.Range(hero.transform.position.y - 0.5f, hero.transform.position.y + 0.5f));
                        if (pos.x < range_lb.x)
                        {
                            pos.x = range_lb.x;
                        }
                        else if (pos.x > range_rt.x)
                        {
                            pos.x = range_rt.x;
                        }
                        if (pos.y < range_lb.y)
                        {
                            pos.y = range_lb.y;
                        }
                        else if (pos.y > range_rt.y)
                        {
                            pos.y = range_rt.y;
                        }
                        photonView.RPC("RpcBornHugeStone", RpcTarget.All, pos);
                    }
                    else
                        photonView.RPC("RpcBornHugeStone", RpcTarget.All, new Vector2(Random.Range(range_lb.x, range_rt.x), Random.Range(range_lb.y, range_rt.y)));
                }
                yield return new WaitForSeconds(per_born_interval);
            }
        }
        [PunRPC]
        void RpcBornHugeStone(Vector2 pos)
        {
            var stone = Instantiate(huge_stone_prefab);
            stone.transform.position = pos;
            stone.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // Damage comes from this client's stone_damage, which RpcSetStoneDamage keeps in step
            // with the master client.
            stone.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = stone_damage;
            if (stone.GetComponent<HugeAxeTrap>())
            {
                stone.GetComponent<HugeAxeTrap>().triggerTrap();
            }
        }
    }
}
