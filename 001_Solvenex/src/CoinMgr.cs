/*
 * Creates coins as master-instantiated objects chosen by type, name or chance, and pools the two
 * UI coin animations. A coin type is mapped to a prefab name through coin_prefab_list, given a
 * random sync seed and spawned off-map at born_pos. Callers such as CoinDropSys then move and
 * activate the coin. The animation pools hand out an idle instance or load a new one from
 * Resources, and Update trims either pool once it grows past 30.
 */
using UnityEngine;
using System.Collections.Generic;
using Photon.Pun;

namespace Solvenex
{
    public class CoinMgr : MonoBehaviour
    {
        /// <summary>
        /// Off-map spawn point; coins sit here until the caller moves them.
        /// </summary>
        private Vector3 born_pos = new Vector3(-50.0f, -50.0f, 0.0f);
        public List<CoinInfo> coin_prefab_list = null;
        /// <summary>
        /// Percent chance that getCoinCloneByRandomProb picks a plain coin over a bag.
        /// </summary>
        public int coin_prob = 80;
        private List<GetMoneyAnim> getMoneyAnim_list;
        private List<GetMoneyFlyAnim> getMoneyFlyAnim_list;

        // Use this for initialization
        void Start()
        {
            Init();
        }
        public void Init()
        {
            getMoneyAnim_list = new List<GetMoneyAnim>();
            getMoneyFlyAnim_list = new List<GetMoneyFlyAnim>();
        }
        public Coin getCoinCloneByType(Coin.CoinType type)
        {
            // Fallback prefab name when no entry has the type. The loop does not break, so with
            // duplicate types the last entry wins.
            string item_name = "COIN";
            
            for (int i = 0; i < coin_prefab_list.Count; i++)
            {
                if ( coin_prefab_list[i].type == type)
                {
                    item_name = coin_prefab_list[i].itemName;
                }
            }
            EntityToken entity_token = new EntityToken();
            // The seed is drawn from nearly the full int range and passed in the instantiation
            // data.
            entity_token.sync_seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
            GameObject entity = PunGameLobbyCtrl.InstantiateMasterObject(item_name,
                                                                    born_pos,
                                                                    Quaternion.identity,
                                                                    0,
                                                                    entity_token.data
                                                                    );

            return entity.GetComponent<Coin>();
        }

        public Coin GetCoinCloneByName(string name)
        {
            // Enum.Parse here is case-sensitive and throws for a name that is not a CoinType
            // member: "BagOfCoins" works, "bag" throws.
            return getCoinCloneByType((Coin.CoinType)System.Enum.Parse(typeof(Coin.CoinType), name));
        }

        public Coin getCoinCloneByRandom()
        {
            // Uniform over all three CoinType values, NewYearCoins included, so each comes up
            // about one time in three.
            Coin.CoinType[] items_type_array = (Coin.CoinType[])Coin.CoinType.GetValues(typeof(Coin.CoinType));
            int random_index = UnityEngine.Random.Range(0, items_type_array.Length);
            Coin.CoinType type = items_type_array[random_index];

            return getCoinCloneByType(type);
        }
        public Coin getCoinCloneByRandomProb()
        {
            // With coin_prob 80, rolls 0 to 79 give a coin and 80 to 99 a bag, an 80/20 split.
            if(UnityEngine.Random.Range(0, 100) < coin_prob)
            {
                return getCoinCloneByType(Coin.CoinType.COIN);
            }
            else
            {
                return getCoinCloneByType(Coin.CoinType.BagOfCoins);
            }
        }

        /// <summary>
        /// Returns an empty list when no entry has that name or count is zero or below.
        /// </summary>
        public List<Item> GetAllCoinByName(string item_name, int count)
        {
            List<Item> list = new List<Item>();
            CoinInfo info = null;
            // The first entry whose itemName matches wins. Count coins of its type are then
            // spawned, each through the type lookup again.
            foreach (CoinInfo i in coin_prefab_list)
            {
                if (i.itemName.Equals(item_name))
                {
                    info = i;
                    break;
                }
            }
            if (info != null)
            {
                for (int ii = 0; ii < count; ii++)
                {
                    Coin c = getCoinCloneByType(info.type);
                    list.Add(c);
                }
            }

            return list;
        }
        public GetMoneyAnim GetMoneyAnimObj()
        {
            bool can_create = true;
            GetMoneyAnim gameObj = null;
            int count = getMoneyAnim_list.Count;
            // Hands out the first idle instance, reset by ReUse. An instance becomes idle when its
            // own DestroySelf sets isCanReuse.
            for (int i = 0; i < count; i++)
            {
                gameObj = getMoneyAnim_list[i];
                if (gameObj != null)
                {
                    if (gameObj.isCanReuse)
                    {
                        gameObj.ReUse();
                        can_create = false;
                        break;
                    }
                }
            }

            if (can_create)
            {
                // When the pool is empty or every instance is busy, this loads a new one. It
                // strips the "(Clone)" suffix from the name, adds the instance to the pool and
                // resets it the same way.
                gameObj = ((GameObject)GameObject.Instantiate(Resources.Load("UI/Game/money"))).GetComponent<GetMoneyAnim>();
                getMoneyAnim_list.Add(gameObj);
                gameObj.transform.name = gameObj.transform.name.Replace("(Clone)", "");

                gameObj.ReUse();
            }

            return gameObj;
        }
        /// <summary>
        /// Same pooling as GetMoneyAnimObj, for the flying coins, loaded from UI/Game/money_fly.
        /// </summary>
        public GetMoneyFlyAnim GetMoneyFlyAnimObj()
        {
            bool can_create = true;
            GetMoneyFlyAnim gameObj = null;
            int count = getMoneyFlyAnim_list.Count;
            for (int i = 0; i < count; i++)
            {
                gameObj = getMoneyFlyAnim_list[i];
                if (gameObj != null)
                {
                    if (gameObj.isCanReuse)
                    {
                        gameObj.ReUse();
                        can_create = false;
                        break;
                    }
                }
            }

            if (can_create)
            {
                gameObj = ((GameObject)GameObject.Instantiate(Resources.Load("UI/Game/money_fly"))).GetComponent<GetMoneyFlyAnim>();
                getMoneyFlyAnim_list.Add(gameObj);
                gameObj.transform.name = gameObj.transform.name.Replace("(Clone)", "");

                gameObj.ReUse();
            }

            return gameObj;
        }


        private void Update()
        {
            // Above 30 entries, this removes nine from the end, idle or busy. With 31 entries it
            // drops indices 30 down to 22, leaving 22. Null entries are removed without a Destroy.
            if (getMoneyAnim_list.Count > 30)
            {
                int count = getMoneyAnim_list.Count;
                for (int i = count - 1; i > count - 10; i--)
                {
                    GetMoneyAnim gameObj = getMoneyAnim_list[i];
                    getMoneyAnim_list.Remove(gameObj);
                    if (gameObj != null)
                    {
                        Destroy(gameObj.gameObject);
                    }
                }
            }
            // Same trim for the flying-coin pool.
            if (getMoneyFlyAnim_list.Count > 30)
            {
                int count = getMoneyFlyAnim_list.Count;
                for (int i = count - 1; i > count - 10; i--)
                {
                    GetMoneyFlyAnim gameObj = getMoneyFlyAnim_list[i];
                    getMoneyFlyAnim_list.Remove(gameObj);
                    if (gameObj != null)
                    {
                        Destroy(gameObj.gameObject);
                    }
                }
            }
        }
    }

}
