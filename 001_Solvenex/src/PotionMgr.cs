/*
 * Keeps the game's potion catalogue: the full, positive and negative lists, plus a type-keyed
 * dictionary built from the full list at Start. The dictionary entries also carry each type's
 * identified flag. Potions are spawned through PunGameLobbyCtrl at an off-screen point with a
 * fresh random sync seed, and the clone suffix is removed from their names. The random pickers,
 * name lookups and identification calls all read these lists or the dictionary, so Start must run
 * before any of them.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex
{

    public class PotionMgr : MonoBehaviour
    {
        [NonSerialized]
        public DictionaryOfGameLanguageAndString DefaultDialog;
        [NonSerialized]
        public DictionaryOfGameLanguageAndString DefaultItemName;
        [NonSerialized]
        public DictionaryOfGameLanguageAndString DefaultItro;
        public List<PotionInfo> potion_prefab_list;
        public List<PotionInfo> positive_prefab_list;
        public List<PotionInfo> negative_prefab_list;

        Dictionary<Potion.PotionType, PotionInfo> potion_dict;
        /// <summary>
        /// Spawn point for new potions, which sit at (-50, -50) until a caller such as the drop
        /// system moves them.
        /// </summary>
        private Vector3 born_pos = new Vector3(-50, -50, 0);

        void Start()
        {
            Init();
            DefaultDialog = UITextCtrl.Instance.pick_potion_default_str;
            DefaultItemName = UITextCtrl.Instance.unknow_potion;
            DefaultItro = UITextCtrl.Instance.unknow_potion_effect_str;
        }
        void Init()
        {
            potion_dict = new Dictionary<Potion.PotionType, PotionInfo>();
            // Dictionary.Add throws on a repeated type, so each type may appear only once in
            // potion_prefab_list.
            for (int i = potion_prefab_list.Count, j = 0; j < i; j++)
            {
                PotionInfo info = potion_prefab_list[j];
                potion_dict.Add(info.type, info);
            }
        }
        /// 克隆一个药水
        public Potion GetPotionCloneByType(Potion.PotionType type)
        {
            var data = new EntityToken();
            // The seed is drawn from int.MinValue + 1 up to int.MaxValue - 2, since the maximum is
            // exclusive, and is sent as instantiation data.
            data.sync_seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            var potion = PunGameLobbyCtrl.InstantiateMasterObject(potion_dict[type].itemName, born_pos, Quaternion.identity, 0, data.data).GetComponent<Potion>();
            // Strips the "(Clone)" suffix Unity adds, so the object name matches the prefab name.
            potion.transform.name = potion.transform.name.Replace("(Clone)", "");
            return potion;
        }
        public Potion GetPotionCloneByName(string name)
        {
            // Enum.Parse throws on a name that is not a PotionType, and the dictionary indexer
            // throws on a type that is not in the dictionary.
            return GetPotionCloneByType((Potion.PotionType)Enum.Parse(typeof(Potion.PotionType), name));
        }

        /// 鉴定一个药水
        public void UsePotion(Potion.PotionType type)
        {
            // The flag lives on the shared PotionInfo entry, so it applies to every potion of that
            // type.
            potion_dict[type].IsHadUsed = true;
        }
        public bool IsHadUsed(Potion.PotionType type)
        {
            return potion_dict[type].IsHadUsed;
        }
        //鉴定药水
        public void IdentifyAllPotion()
        {
            foreach (var potion in potion_dict.Values)
            {
                potion.IsHadUsed = true;
            }
        }
        //得到被鉴定的药水
        public List<string> GetHadDrinkPotion()
        {
            // Returns type names in the same form SetHadDrinkPotion parses, so the two round-trip
            // the identified set.
            List<string> result = new List<string>();
            foreach (Potion.PotionType type in potion_dict.Keys)
            {
                if (potion_dict[type].IsHadUsed)
                {
                    result.Add(type.ToString());
                }
            }
            return result;
        }
        //设置药水被鉴定
        public void SetHadDrinkPotion(List<string> result)
        {
            for (int i = 0; i < result.Count; i++)
            {
                // This only sets flags to true; types missing from the list keep their current
                // flag.
                Potion.PotionType type = (Potion.PotionType)Enum.Parse(typeof(Potion.PotionType), result[i]);
                potion_dict[type].IsHadUsed = true;
            }
        }
        //重置药水
        public void UnIdentifyAllPotion()
        {
            foreach (var potion in potion_dict.Values)
            {
                potion.IsHadUsed = false;
            }
        }
        public bool IsNegativePotion(Potion.PotionType type)
        {
            // Membership is checked by type in negative_prefab_list, not in the dictionary.
            foreach (var potion in negative_prefab_list)
            {
                if (potion.type == type)
                {
                    return true;
                }
            }

            return false;
        }
        //得到随机的药水
        public Potion GetAllPotionByRandom()
        {
            // Range(0, Count) can pick any index; on an empty list Range returns 0 and the indexer
            // throws.
            int index = UnityEngine.Random.Range(0, potion_prefab_list.Count);
            PotionInfo info = potion_prefab_list[index];
            return GetPotionCloneByType(info.type);
        }
        public Potion GetAllPositivePotionByRandom()
        {
            int index = UnityEngine.Random.Range(0, positive_prefab_list.Count);
            PotionInfo info = positive_prefab_list[index];
            return GetPotionCloneByType(info.type);
        }
        public Potion GetAllNegativePotionByRandom()
        {
            int index = UnityEngine.Random.Range(0, negative_prefab_list.Count);
            PotionInfo info = negative_prefab_list[index];
            return GetPotionCloneByType(info.type);
        }

        public Potion GetAllPotionByName(string item_name)
        {
            PotionInfo info = null;
            foreach (var potionInfo in potion_prefab_list)
            {
                // The first entry whose itemName matches exactly wins; with no match the method
                // returns null.
                if (potionInfo.itemName.Equals(item_name))
                {
                    info = potionInfo;
                    break;
                }
            }
            if (info != null)
            {
                var data = new EntityToken();
                data.sync_seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                var potion = PunGameLobbyCtrl.InstantiateMasterObject(info.itemName, born_pos, Quaternion.identity, 0, data.data).GetComponent<Potion>();
                potion.transform.name = potion.transform.name.Replace("(Clone)", "");
                return potion;
            }
            return null;
        }
        public List<Item> GetAllPotionByName(string item_name, int count)
        {
            List<Item> list = new List<Item>();
            PotionInfo info = null;
            foreach (var potionInfo in potion_prefab_list)
            {
                if (potionInfo.itemName.Equals(item_name))
                {
                    info = potionInfo;
                    break;
                }
            }
            if (info != null)
            {
                // Each copy gets its own seed; with no match or a count of 0 the returned list is
                // empty.
                for (int i = 0; i < count; i++)
                {
                    var data = new EntityToken();
                    data.sync_seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                    var potion = PunGameLobbyCtrl.InstantiateMasterObject(info.itemName, born_pos, Quaternion.identity, 0, data.data).GetComponent<Potion>();
                    potion.transform.name = potion.transform.name.Replace("(Clone)", "");
                    list.Add(potion);
                }
            }
            return list;
        }

        public void DeletePotionList(List<string> potionList)
        {
            // Walks backwards so removals do not shift entries not yet visited. The dictionary and
            // the positive and negative lists are left unchanged.
            for (int i = potion_prefab_list.Count - 1; i >= 0; i--)
            {
                var potion = potion_prefab_list[i];
                if (potionList.Contains(potion.itemName))
                {
                    potion_prefab_list.Remove(potion);
                }
            }
        }
    }
}
