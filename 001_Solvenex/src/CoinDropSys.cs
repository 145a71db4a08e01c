/*
 * Spawns coins into the current stage's item layer when enemies die, entities break or other
 * callers ask, and throws each one at a random angle and distance. Every entry point runs only on
 * the master client and returns null elsewhere. They differ in the chance check, the coin type and
 * the throw distance. The far drop also flags its coin as already picked up.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class CoinDropSys : MonoBehaviour
    {
        public int coin_drop_prob_forEnemy = 30;
        public int coin_drop_prob_forEntity = 30;

        private DDSystem ddSystem = null;
        
        // Use this for initialization
        void Start() {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public Coin EnemyKilled(MonsterValue mv ) {

            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            // Random.Range(0, 100) gives 0 to 99, so a coinDropProp of 30 drops on 30 of 100
            // rolls, and 0 never drops.
            if (UnityEngine.Random.Range(0, 100) >= mv.coinDropProp)
            {
                return null;
            }
            Coin c = ddSystem.coinMgr.getCoinCloneByType(Coin.CoinType.COIN);

            if(null!= c)
            {
                DropItem(c, mv.position);
            }

            return c;
           
        }

        public Coin GetCoin(Vector3 pos)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }


            Coin c = ddSystem.coinMgr.getCoinCloneByType(Coin.CoinType.COIN);

            if (null != c)
            {
                DropItem(c, pos);
            }

            return c;

        }

        public Coin EntityBreak(Vector3 pos, int dropProp)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            // This uses > rather than >=, so a dropProp of 30 drops on rolls 0 to 30, which is 31
            // of 100. A dropProp of 0 still drops on a roll of 0.
            if (UnityEngine.Random.Range(0, 100) > dropProp)
            {
                return null;
            }
            Coin c = ddSystem.coinMgr.getCoinCloneByType(Coin.CoinType.COIN);

            if (null != c)
            {
                DropItem(c, pos);
            }

            return c;
        }

        public Coin GetCoinByRandom(Vector3 pos)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            
            Coin c = ddSystem.coinMgr.getCoinCloneByRandomProb();

            DropItem(c, pos);

            return c;
        }
        public Coin GetCoinDropFar(Vector3 pos)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            Coin c = ddSystem.coinMgr.getCoinCloneByType(Coin.CoinType.COIN);

            if (null != c)
            {
                // Set before DropFarItem activates the coin, so Coin.Start on the master sees it
                // and broadcasts it.
                c.isGetBefore = true;
                DropFarItem(c, pos);
            }

            return c;
        }

        private void DropItem(Item item, Vector3 pos)
        {                      

            item.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;

            item.transform.localPosition = pos;
            item.gameObject.SetActive(true);

            DropEntity de = item.GetComponent<DropEntity>();

            // The integer overload is used, so the roll is 60 to 299. It is folded into a throw
            // angle: 75 becomes 15, 180 becomes -90 and 280 becomes 170. Results lie in 0..30,
            // -179..-1 or 151..180 degrees.
            float drop_angle = UnityEngine.Random.Range(60, 300);
            if (drop_angle <= 90)
            {
                drop_angle = 90 - drop_angle;
            }
            else if (drop_angle >= 270)
            {
                drop_angle = 180 - (drop_angle - 270);
            }
            else
            {
                drop_angle = -(drop_angle - 90);
            }

            float drop_distance = UnityEngine.Random.Range(1.0f, 3.0f);
            
            // Cosine feeds the first Drop argument and sine the second. At -90 degrees and
            // distance 2 that is about 0 and -2, and 179 of the 240 rolls land on the
            // negative-sine side.
            float drop_y = drop_distance * Mathf.Cos(drop_angle * Mathf.Deg2Rad);
            float drop_x = drop_distance * Mathf.Sin(drop_angle * Mathf.Deg2Rad);
            de.Drop(drop_y, drop_x, pos);
        }
        private void DropFarItem(Item item, Vector3 pos)
        {

            item.transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;

            item.transform.localPosition = pos;
            item.gameObject.SetActive(true);

            DropEntity de = item.GetComponent<DropEntity>();

            float drop_angle = UnityEngine.Random.Range(60, 300);
            if (drop_angle <= 90)
            {
                drop_angle = 90 - drop_angle;
            }
            else if (drop_angle >= 270)
            {
                drop_angle = 180 - (drop_angle - 270);
            }
            else
            {
                drop_angle = -(drop_angle - 90);
            }

            // Same angle fold as DropItem, but thrown 3.2 to 4 units out instead of the 1 to 3 of
            // a normal drop.
            float drop_distance = UnityEngine.Random.Range(3.2f, 4.0f);
            float drop_y = drop_distance * Mathf.Cos(drop_angle * Mathf.Deg2Rad);
            float drop_x = drop_distance * Mathf.Sin(drop_angle * Mathf.Deg2Rad);
            de.Drop(drop_y, drop_x, pos);

        }






    }





   
}
