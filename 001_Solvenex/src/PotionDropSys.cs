/*
 * Spawns potions as drops on the master client, either on an enemy kill with a percentage chance
 * or on demand as any potion or a positive one. Each drop is cloned through the potion manager,
 * placed, activated and launched by its DropEntity at a random angle and speed. Non-master clients
 * get null and spawn nothing.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;
namespace Solvenex
{
    [DoNotRename]
    public class PotionDropSys : MonoBehaviour
    {
        public int soul_drop_prob_forEnemy = 10;
        DDSystem ddSystem;
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }
        public Potion EnemyKilled(MonsterValue mv)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            int random = UnityEngine.Random.Range(0, 100);
            // Range(0, 100) yields 0 to 99, and only values above the threshold fail. A threshold
            // of 10 therefore leaves 11 passing values, an 11% chance.
            if (random > soul_drop_prob_forEnemy)
            {
                return null;
            }
            Potion drop = ddSystem.potionMgr.GetAllPotionByRandom();
            if (drop != null)
            {
                DropItem(drop, mv.position);
            }
            return drop;
        }

        public Potion GetPotion(Vector3 pos)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            Potion drop = ddSystem.potionMgr.GetAllPotionByRandom();
            if (drop != null)
            {
                DropItem(drop, pos);
            }
            return drop;
        }
        public Potion GetPositivePotion(Vector3 pos)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            Potion drop = ddSystem.potionMgr.GetAllPositivePotionByRandom();
            if (drop != null)
            {
                DropItem(drop, pos);
            }
            return drop;
        }


        [DoNotRename]
        void DropItem(Item item, Vector3 pos)
        {
            item.transform.localPosition = pos;
            item.gameObject.SetActive(true);
            DropEntity dropCtrl = item.GetComponent<DropEntity>();
            // With int arguments, Range returns an int from 60 to 299, which is stored as a float.
            float max = UnityEngine.Random.Range(60, 300);
            // The remap turns the pick into a launch angle in degrees: 60 gives 30, 200 gives -110
            // and 280 gives 170.
            if (max <= 90)
            {
                max = 90 - max;
            }
            else if (max >= 270)
            {
                max = 180 - (max - 270);
            }
            else
            {
                max = -(max - 90);
            }
            float radis = UnityEngine.Random.Range(1f, 3f);
            // Example: a radis of 2 at 30 degrees gives an initial velocity of about (1.73, 1.0).
            float init_speed_x = radis * Mathf.Cos(max * Mathf.Deg2Rad);
            float init_speed_y = radis * Mathf.Sin(max * Mathf.Deg2Rad);
            dropCtrl.Drop(init_speed_x, init_speed_y, pos);
        }
    }
}
