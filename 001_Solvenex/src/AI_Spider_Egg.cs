/*
 * Hatches spiders from an egg on the master client. Update is overridden empty, so none of the
 * base per-frame AI runs, and the egg acts only when BornSpider is invoked. BornSpider picks a
 * random prefab from spider_prefab_list, spawns it through PunGameLobbyCtrl just above the egg and
 * hands it atk_target if one is set. Save state records only whether a target existed, and restore
 * re-targets the first hero.
 */
using UnityEngine;
using PN = Photon.Pun.PhotonNetwork;
using static Solvenex.Monster;
using System.Collections.Generic;
using DrareRix;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class AI_Spider_Egg : MonsterAI
    {
        public List<GameObject> spider_prefab_list;
        public Transform atk_target;
        protected override void Start()
        {
            base.Start();
            needNotFoundTargetMove = false;
        }

        protected override void Update()
        {
        }

        [DoNotRename]
        public void BornSpider()
        {
            // Only the master client spawns. Other clients return at once.
            if (!PN.IsMasterClient)
                return;
            Vector3 pos = transform.position;
            pos.y += 0.05f;
            // The int overload of Random.Range excludes its upper bound, so every index is
            // reachable. The list must hold at least one prefab.
            var prefab = spider_prefab_list[Random.Range(0, spider_prefab_list.Count)];
            var spider = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, pos, Quaternion.identity);
            spider.transform.position = pos;
            if (null != atk_target)
            {
                spider.GetComponent<MonsterAI>().setAttackTarget(atk_target);
            }
            // A prefab name containing "tumour" spawns a pair 0.6 apart. For an egg at x=10, the
            // second spider goes to 10.3 and the first is moved to 9.7.
            if (prefab.name.Contains("tumour"))
            {
                pos.x += 0.3f;
                var secondSpider = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, pos, Quaternion.identity);
                secondSpider.transform.position = pos;
                pos.x -= 0.6f;
                spider.transform.position = pos;
                if (null != atk_target)
                {
                    secondSpider.GetComponent<MonsterAI>().setAttackTarget(atk_target);
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Only a flag is stored, not which transform the target was.
            if (atk_target)
            {
                saveDict.SetAttribute("atk_target", true);
            }
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            TorritroDataType t;
            if (saveDict.IsAttributeExists("atk_target", out t))
            {
                // Whatever the original target was, a restored egg always aims at heros[0].
                atk_target = ddSystem.heros[0].transform;
            }
        }
    }
}
