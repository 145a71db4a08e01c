/*
 * Spawns gate keys on the master client. One method drops a key after an enemy kill with a small
 * chance, and the other drops one unconditionally at a given position. Other clients get null and
 * spawn nothing.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class KeyDropSys : MonoBehaviour
    {
        public int key_drop_prob_forEnemy = 5;
        private DDSystem ddSystem;
        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        //返回掉落的钥匙对象
        public GateKey EnemyKilled(MonsterValue mv)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            // Random.Range(0, 100) gives 0..99, so the default 5 drops on rolls 0 to 4, a 5
            // percent chance.
            if (Random.Range(0, 100) >= key_drop_prob_forEnemy)
            {
                return null;
            }
            // Null when no key prefabs are configured, and that null is returned as is.
            GateKey gateKey = ddSystem.keyMgr.getKeyColneByRandom();
            if (null != gateKey)
            {
                DropItem(gateKey, mv.position);
            }
            return gateKey;
        }


        public GateKey GetKey(Vector3 pos)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            GateKey gateKey = ddSystem.keyMgr.getKeyColneByRandom();
            if (null != gateKey)
            {
                DropItem(gateKey, pos);
            }
            return gateKey;
        }

        [DoNotRenameAttribute]
        void DropItem(Item item, Vector3 pos)
        {
            // Activates the instance at the drop point and hands it to its DropEntity.
            item.transform.localPosition = pos;
            item.gameObject.SetActive(true);
            item.GetComponent<DropEntity>().Drop(pos);
        }
    }
}
