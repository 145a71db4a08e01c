/*
 * On the Photon master client only, rolls drops at this object's position through the item drop
 * systems of the object named "system". Each of coin_num rolls may drop one coin, and each of
 * supply_drop_num rolls may drop one supply item.
 */
using UnityEngine;
using DD_Device;
using Game;

namespace Solvenex
{
    public class CrystalItemDrop : MonoBehaviour
    {
        private DDSystem ddSystem;
        public int coin_num = 2;
        public int coin_drop_prob = 30;
        public int supply_drop_num = 2;
        public int supply_drop_prob = 30;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        void ItemDrop()
        { 
            if(Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                for(int i = 0; i < coin_num; i++)
                {
                    // The integer Range(0,100) excludes 100, so a probability of 30 passes on 30
                    // of the 100 values. A probability of 0 never drops, and 100 or more always
                    // drops.
                    if(UnityEngine.Random.Range(0,100) < coin_drop_prob)
                    {
                        ddSystem.itemDropSys.coin_dropSys.GetCoinByRandom(transform.position);
                    }
                }
                for(int i = 0; i < supply_drop_num; i++)
                {
                    if(UnityEngine.Random.Range(0,100) < supply_drop_prob)
                    {
                        ddSystem.itemDropSys.supply_dropSys.GetSupply(transform.position);
                    }
                }
            }
        }
        
    }
}
