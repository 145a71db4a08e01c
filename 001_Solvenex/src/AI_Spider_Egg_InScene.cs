/*
 * Drives an egg placed directly in the scene. It does not move while it has no target, it targets
 * the nearest hero within 8, and Start launches the toOtherLayer coroutine with 0.5. BornSpider
 * spawns a random spider prefab on the master client in the same way as AI_Spider_Egg, but gives
 * the spawned spiders no attack target.
 */
using Photon.Pun;
using System.Collections.Generic;
using static Solvenex.Monster;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class AI_Spider_Egg_InScene : MonsterAI
    {
        public List<GameObject> spider_prefab_list;

        protected override void Start()
        {
            base.Start();
            needNotFoundTargetMove = false;
            StartCoroutine(toOtherLayer(0.5f));
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                // Only fills an empty target; an existing target is never replaced here.
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8);
            }
        }

        [DoNotRename]
        private void BornSpider()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;
            Vector3 pos = transform.position;
            pos.y += 0.05f;
            var prefab = spider_prefab_list[Random.Range(0, spider_prefab_list.Count)];
            var spider = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, pos, Quaternion.identity);
            spider.transform.position = pos;
            // Tumour prefabs spawn as a pair: the second spider sits 0.3 right of the spawn point
            // and the first is shifted 0.3 left, leaving them 0.6 apart.
            if (prefab.name.Contains("tumour"))
            {
                pos.x += 0.3f;
                var secondSpider = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, pos, Quaternion.identity);
                secondSpider.transform.position = pos;
                pos.x -= 0.6f;
                spider.transform.position = pos;
            }
        }
    }
}
