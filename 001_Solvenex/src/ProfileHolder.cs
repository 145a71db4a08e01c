/*
 * Holds a saved session's state (stage position and seed, heroes with equipment and item counts,
 * per-stage chest, NPC, side-branch and dropped-item records, used potions and camera position)
 * and converts it in two ways. GetProfile and SetProfile build and read a tree of
 * Dictionary<string,object> and List values under a "profile" key. SetSaveState and RestoreState
 * write and read a TorritroStateObject as flat attributes plus named components. The nested types
 * carry matching converters, so the top-level methods walk each collection and pass every element
 * to its own converter. RestoreState appends to existing collections and so expects a fresh
 * instance, while SetProfile replaces or clears them itself.
 */
using LitJson;
using ND;
using ND.Localization;
using ND.Models;
using ND.Utilities;
using System.Linq;
using Photon;
using Photon.Pun;
using Solvenex;
using System.Collections.Generic;
using UnityEngine;
using ND.Platforms;
using DrareRix;
namespace Solvenex
{
    /// <summary>
    /// The parameterless constructor creates every collection field, and RestoreState relies on
    /// that because it calls Add on them without creating them first. Key names differ between the
    /// two formats: stage_chest_state is "stage_chest_state" in the state object but
    /// "stageChestState" in the dictionary tree. A new field therefore has to be named separately
    /// in each pair of methods.
    /// </summary>
    public class ProfileHolder: IStateSaveable
    {
#region Sub Class
        /// <summary>
        /// A plain float triple that carries a Vector3 through the dictionary form. GetVector3Data
        /// and the dictionary constructor are inverses over the keys "x", "y" and "z".
        /// </summary>
        [System.Serializable]
        public struct SerializableVector3{
            public float x;
            public float y;
            public float z;
            
            /// <summary>
            /// Returns a new dictionary with the three floats boxed. SetProfile later reads this
            /// form back through the dictionary constructor.
            /// </summary>
            public object GetVector3Data()
            {
                Dictionary<string,object> data_obj = new Dictionary<string, object>();
                data_obj["x"] = x;
                data_obj["y"] = y;
                data_obj["z"] =z;
                return data_obj;
            }
            /// <summary>
            /// Each key must be present, or the indexer throws KeyNotFoundException.
            /// Convert.ToSingle accepts any numeric boxing, so a value parsed as a double or a
            /// long, such as 2.5 or 3L, becomes 2.5f or 3f.
            /// </summary>
            public SerializableVector3(Dictionary<string,object> data_obj)
            {
                x = System.Convert.ToSingle(data_obj["x"]);
                y = System.Convert.ToSingle(data_obj["y"]);
                z = System.Convert.ToSingle(data_obj["z"]);

            }
            public SerializableVector3(Vector3 vector)
            {
                x = vector.x;
                y = vector.y;
                z = vector.z;
            }
            public SerializableVector3(SerializableVector3 vector3_data)
            {
                x = vector3_data.x;
                y = vector3_data.y;
                z = vector3_data.z;
            }

            public Vector3 ToVector3()
            {
                return new Vector3(x,y,z);
            }
           
        }
        /// <summary>
        /// Follows the same pattern as SerializableVector3 but with only the keys "x" and "y".
        /// </summary>
        [System.Serializable]
        public struct SerializableVector2
        {
            public float x;
            public float y;

            public object GetVector2Data()
            {
                Dictionary<string, object> data_obj = new Dictionary<string, object>();
                data_obj["x"] = x;
                data_obj["y"] = y;
                return data_obj;
            }
            /// <summary>
            /// Requires both "x" and "y"; a missing key throws KeyNotFoundException.
            /// </summary>
            public SerializableVector2(Dictionary<string, object> data_obj)
            {
                x = System.Convert.ToSingle(data_obj["x"]);
                y = System.Convert.ToSingle(data_obj["y"]);
                

            }
            /// <summary>
            /// Takes a Vector3 and keeps only x and y, dropping z: (1, 2, 3) becomes (1, 2).
            /// </summary>
            public SerializableVector2(Vector3 vector)
            {
                x = vector.x;
                y = vector.y;
               
            }
            public SerializableVector2(SerializableVector2 vector2_data)
            {
                x = vector2_data.x;
                y = vector2_data.y;
               
            }

            public Vector2 ToVector2()
            {
                return new Vector2(x, y);
            }

        }
        /// <summary>
        /// Stores a Color as four floats. Its dictionary uses the keys "r", "g", "b" and "a", and
        /// the dictionary constructor requires all four when reading back.
        /// </summary>
        [System.Serializable]
        public struct SerializableColor{
            public float r;
            public float g;
            public float b;
            public float a;
           
            
            /// <summary>
            /// Builds the four-channel dictionary that
            /// SerializableColor(Dictionary&lt;string,object&gt;) reads back.
            /// </summary>
            public object GetVector2Data()
            {
                Dictionary<string,object> data_obj = new Dictionary<string, object>();
                data_obj["r"] = r;
                data_obj["g"] = g;
                data_obj["b"] = b;
                data_obj["a"] = a;
                return data_obj;
            }
            public SerializableColor(Dictionary<string,object> data_obj)
            {
                r = System.Convert.ToSingle(data_obj["r"]);
                g = System.Convert.ToSingle(data_obj["g"]);
                b = System.Convert.ToSingle(data_obj["b"]);
                a = System.Convert.ToSingle(data_obj["a"]);

            }
            public SerializableColor(Color color)
            {
                r = color.r;
                g = color.g;
                b = color.b;
                a = color.a;
            }
            public SerializableColor(SerializableColor color_data)
            {
                r = color_data.r;
                g = color_data.g;
                b = color_data.b;
                a = color_data.a;

            }
            public Color ToColor()
            {
                return new Color(r,g,b,a);
            }
           
        }
        
        /// <summary>
        /// Holds one hero's saved data: stats, equipment, currency and item counts. It converts to
        /// and from the dictionary form through GetHeroData and SetHeroData, and to and from a
        /// TorritroStateComponent through SetSaveState and RestoreState. Instances must come from
        /// one of the two constructors, because both create properties and item_dict, which the
        /// other methods use without null checks.
        /// </summary>
        public class HeroData:IStateSaveable
        {

            /// <summary>
            /// Holds maxHp, CurrentHp, attack, critical, defence and WhiteHp. base_hp is a separate
            /// field, but in the dictionary form it travels inside the same "properties"
            /// dictionary.
            /// </summary>
            public Creature.PropertiesInspector properties;
            public System.Int32 base_hp;
            public System.Int32 sync_seed;
            public System.Int32 cd;
            public EquipmentData weapon;
            public EquipmentData armor;
            public System.Int32 money;
            public System.Int32 soulNum;
            
            /// <summary>
            /// Maps an item key to its count. In the component form the keys become part of
            /// attribute names, so RestoreState finds them by the "item_dict" text in each key.
            /// </summary>
            public Dictionary<string,System.Int32> item_dict;

            public int recordIndex;
            public string unique_id;
            public bool isFreeToBuy;

            /// <summary>
            /// Writes each field as a top-level attribute of the object, with no key prefixes.
            /// ProfileHolder stores its heroes through the component overload instead.
            /// </summary>
            public void SetSaveState(TorritroStateObject saveDict)
            {
                properties.SetSaveState(saveDict);
                saveDict.SetAttribute("base_hp",base_hp);
                saveDict.SetAttribute("sync_seed",sync_seed);
                saveDict.SetAttribute("cd",cd);
                weapon.SetSaveState(saveDict);
                armor.SetSaveState(saveDict);
                saveDict.SetAttribute("money",money);
                saveDict.SetAttribute("soulNum",soulNum);
                // Each item count becomes its own attribute, keyed by the bare item key.
                foreach (KeyValuePair<string,int> temp in item_dict)
                {
                    saveDict.SetAttribute(temp.Key,temp.Value);
                }
                saveDict.SetAttribute("recordIndex",recordIndex);
                // Strings pass through Utility.ParseToLudeoNull before storage, and the restore
                // side applies Utility.ParseFromLudeoNull. The two calls must stay paired.
                saveDict.SetAttribute("unique_id",Utility.ParseToLudeoNull(unique_id));
                saveDict.SetAttribute("isFreeToBuy",isFreeToBuy);
            }

            /// <summary>
            /// ProfileHolder.SetSaveState calls this with a separate component per hero, so keys
            /// need only be unique within one hero. Example: item_dict {"Potion": 2} and a weapon
            /// with seed 7 produce the attributes "item_dictPotion" = 2 and "weapon.seed" = 7, next
            /// to "money" and "cd".
            /// </summary>
            public void SetSaveState(TorritroStateComponent saveDict)
            {
                properties.SetSaveState(saveDict);
                saveDict.SetAttribute("base_hp",base_hp);
                saveDict.SetAttribute("sync_seed",sync_seed);
                saveDict.SetAttribute("cd",cd);
                // Weapon and armor share this component, so the weapon's keys carry a "weapon."
                // prefix; the armor keeps the plain keys.
                weapon.SetSaveState(saveDict,"weapon.");
                armor.SetSaveState(saveDict);
                saveDict.SetAttribute("money",money);
                saveDict.SetAttribute("soulNum",soulNum);
                foreach (KeyValuePair<string,int> temp in item_dict)
                {
                    // The prefix keeps item counts separate from hero fields in the same
                    // component. RestoreState(TorritroStateComponentRestore) strips it again.
                    saveDict.SetAttribute("item_dict"+temp.Key,temp.Value);
                }
                saveDict.SetAttribute("recordIndex",recordIndex);
                saveDict.SetAttribute("unique_id",Utility.ParseToLudeoNull(unique_id));
                saveDict.SetAttribute("isFreeToBuy",isFreeToBuy);
            }

            /// <summary>
            /// Does nothing. Heroes are restored only through the component overload, which
            /// ProfileHolder.RestoreState calls for each hero component.
            /// </summary>
            public void RestoreState(TorritroStateObjectRestore saveDict)
            {
                
            }
            /// <summary>
            /// Reverses SetSaveState(TorritroStateComponent) key for key, reading the weapon with
            /// the "weapon." prefix and the armor without one. It expects a HeroData from the
            /// parameterless constructor, because item counts go into item_dict with Add, and a key
            /// already present would throw ArgumentException.
            /// </summary>
            public void RestoreState(TorritroStateComponentRestore saveDict)
            {
                properties.RestoreState(saveDict);
                saveDict.TryGetAttribute("base_hp",ref base_hp);
                saveDict.TryGetAttribute("sync_seed",ref sync_seed);
                saveDict.TryGetAttribute("cd",ref cd);
                weapon.RestoreState(saveDict,"weapon.");
                armor.RestoreState(saveDict);
                saveDict.TryGetAttribute("money",ref money);
                saveDict.TryGetAttribute("soulNum",ref soulNum);
                Dictionary<string,int> attributes;
                // Reads the attributes into a Dictionary<string,int>. Item counts are picked out
                // of it by key text, since no separate list of item keys is stored.
                saveDict.GetAllAttributes(out attributes);
                foreach (KeyValuePair<string,int> temp in attributes)
                {
                    string attributesKey = temp.Key;
                    // Any key containing "item_dict" counts as an item, and Replace removes every
                    // occurrence of that text, so "item_dictPotion" becomes "Potion". Keys such as
                    // "money" or "cd" do not match and are skipped here, having been read above.
                    if (attributesKey.Contains("item_dict"))
                    {
                        attributesKey = attributesKey.Replace("item_dict","");
                        item_dict.Add(attributesKey,temp.Value);
                    }
                }
                
                saveDict.TryGetAttribute("recordIndex",ref recordIndex);
                
                // The value is read into a local first so that ParseFromLudeoNull can convert it
                // before it reaches the field.
                string unique_id;
                saveDict.TryGetAttribute("unique_id",out unique_id);
                this.unique_id = Utility.ParseFromLudeoNull(unique_id);
                
                saveDict.TryGetAttribute("isFreeToBuy",ref isFreeToBuy);
            }

            /// <summary>
            /// Creates the two reference members the other methods need. weapon and armor are
            /// structs and start with default values, and unique_id starts null.
            /// </summary>
            public HeroData ()
            {
                properties = new Creature.PropertiesInspector();
                item_dict = new Dictionary<string, int>();
            }
            
            /// <summary>
            /// Copies every field. properties is a new PropertiesInspector filled by SetProperties
            /// and item_dict is a new dictionary, so changing the copy's stats or item counts
            /// leaves the source unchanged.
            /// </summary>
            public HeroData(HeroData heroData_copy)
            {
                properties = new Creature.PropertiesInspector();
                properties.SetProperties(heroData_copy.properties);
                base_hp = heroData_copy.base_hp;
                sync_seed = heroData_copy.sync_seed;
                cd = heroData_copy.cd;
                weapon = new EquipmentData(heroData_copy.weapon);
                armor = new EquipmentData(heroData_copy.armor);
                money = heroData_copy.money;
                soulNum = heroData_copy.soulNum;
                item_dict = new Dictionary<string, int>(heroData_copy.item_dict);
                recordIndex = heroData_copy.recordIndex;
                unique_id = heroData_copy.unique_id;
                isFreeToBuy = heroData_copy.isFreeToBuy;
            }
            

            /// <summary>
            /// Fills this hero from one entry of the profile's "hero_list", the inverse of
            /// GetHeroData. The keys properties, humanAppearentDNA, cd, weapon, armor, money, soul,
            /// item_dict and recordIndex are required and throw KeyNotFoundException when missing;
            /// unique_id and isFreeToBuy are optional. Item counts are added into the existing
            /// item_dict, so callers use a fresh HeroData, as SetProfile does.
            /// </summary>
            public void SetHeroData(object heroData_obj)
            {
                Dictionary<string, object> data_obj = heroData_obj as Dictionary<string, object>;
                // SetProperties replaces properties and also sets base_hp from the nested "baseHP"
                // key. No top-level key holds base_hp.
                SetProperties(data_obj["properties"]);
                
                // The seed is stored under "humanAppearentDNA", and soulNum is stored under "soul"
                // further down. GetHeroData writes the same names.
                sync_seed = System.Convert.ToInt32(data_obj["humanAppearentDNA"]);
                cd = System.Convert.ToInt32(data_obj["cd"]);
                weapon = new EquipmentData(data_obj["weapon"]);
                armor = new EquipmentData(data_obj["armor"]);
               

                money = System.Convert.ToInt32(data_obj["money"]);
                soulNum = System.Convert.ToInt32(data_obj["soul"]);
                Dictionary<string, object> item_obj =data_obj["item_dict"] as Dictionary<string, object>;
                foreach (string key in item_obj.Keys)
                {
                    item_dict.Add(key, System.Convert.ToInt32(item_obj[key]));
                }

                recordIndex = System.Convert.ToInt32(data_obj["recordIndex"]);
                
                // When the data has no unique_id, the hero takes the UniqueId of
                // NetworkMgr.gameLobbyCtrl at load time.
                if (data_obj.ContainsKey("unique_id"))
                {
                    unique_id = System.Convert.ToString(data_obj["unique_id"]);
                }
                else
                {
                    unique_id = NetworkMgr.gameLobbyCtrl.UniqueId;
                }

                // A missing isFreeToBuy loads as false.
                if (data_obj.ContainsKey("isFreeToBuy"))
                {
                    isFreeToBuy = System.Convert.ToBoolean(data_obj["isFreeToBuy"]);
                }
                else
                {
                    isFreeToBuy = false;
                }
            }


            /// <summary>
            /// Builds the dictionary that SetHeroData reads. Weapon and armor become their own
            /// dictionaries, but item_dict goes in by reference. Later changes to the hero's items
            /// therefore also show in an already built dictionary until it is serialized.
            /// </summary>
            public object GetHeroData()
            {
                Dictionary<string, object> data_obj = new Dictionary<string, object>();
                data_obj["properties"] = GetProperties();
                
                data_obj["humanAppearentDNA"] = sync_seed;
                data_obj["cd"] = cd;
                data_obj["weapon"] = weapon.GetEquipData();
                data_obj["armor"] = armor.GetEquipData();
               
                data_obj["money"] = money;
                data_obj["soul"] = soulNum;
                data_obj["item_dict"] = item_dict;
                data_obj["recordIndex"] = recordIndex;
                data_obj["unique_id"] = unique_id;

                data_obj["isFreeToBuy"] = isFreeToBuy;
                
                return data_obj;
            }

            /// <summary>
            /// Packs the stats, plus base_hp as "baseHP". SetProperties reads the same seven keys
            /// and requires all of them.
            /// </summary>
            object GetProperties()
            {
                Dictionary<string,object> properties_obj = new Dictionary<string, object>();
                properties_obj["maxHp"] =properties.maxHp;
                properties_obj["currentHp"] = properties.CurrentHp;
                properties_obj["attack"] = properties.attack;
                properties_obj["critical"] = properties.critical;
                properties_obj["defence"] = properties.defence;
                properties_obj["whiteHp"] = properties.WhiteHp;
                properties_obj["baseHP"] = base_hp;
                return properties_obj;
            }

            /// <summary>
            /// Replaces properties with a new instance rather than updating the old one. Anything
            /// else holding the previous PropertiesInspector keeps the old values.
            /// </summary>
            void SetProperties(object proper_obj)
            {
                properties = new Creature.PropertiesInspector();
                Dictionary<string, object> data_obj = proper_obj as Dictionary<string, object>;
                properties.maxHp = System.Convert.ToInt32(data_obj["maxHp"]);
                properties.CurrentHp = System.Convert.ToInt32(data_obj["currentHp"]);
                properties.attack = System.Convert.ToInt32(data_obj["attack"]);
                properties.critical = System.Convert.ToInt32(data_obj["critical"]);
                properties.defence = System.Convert.ToInt32(data_obj["defence"]);
                properties.WhiteHp = System.Convert.ToInt32(data_obj["whiteHp"]);
                base_hp = System.Convert.ToInt32(data_obj["baseHP"]);
            }

            public void PreRestoreState(TorritroStateObjectRestore saveDict)
            {
                
            }

            public GameObject GetRootObject()
            {
                return null; 
            }

            /// <summary>
            /// The nested state types return null here and from GetRootObject; ProfileHolder.GetKey
            /// is the only one that returns a non-null key.
            /// </summary>
            public string GetKey()
            {
                return null;
            }
        }
        /// <summary>
        /// Describes one piece of equipment: its name and seed, an enchant index and a current
        /// cooldown. Because it is a struct, it is copied on assignment, so HeroData.weapon and
        /// armor each hold their own values.
        /// </summary>
        public struct EquipmentData:IStateSaveable
        {

            public string name;
            public int seed;
            public int enchant_attr_index;
            public float cur_cd;
            
            public void SetSaveState(TorritroStateObject saveDict)
            {
                saveDict.SetAttribute("name",Utility.ParseToLudeoNull(name));
                saveDict.SetAttribute("seed",seed);
                saveDict.SetAttribute("enchant_attr_index",enchant_attr_index);
                saveDict.SetAttribute("cur_cd",cur_cd);
            }

            /// <summary>
            /// key_prefix keeps two pieces of equipment apart within one component. With "weapon."
            /// the keys are "weapon.name", "weapon.seed", "weapon.enchant_attr_index" and
            /// "weapon.cur_cd"; with the default empty prefix they are the bare names.
            /// </summary>
            public void SetSaveState(TorritroStateComponent saveDict,string key_prefix = "")
            {
                saveDict.SetAttribute(key_prefix+"name",Utility.ParseToLudeoNull(name));
                saveDict.SetAttribute(key_prefix+"seed",seed);
                saveDict.SetAttribute(key_prefix+"enchant_attr_index",enchant_attr_index);
                saveDict.SetAttribute(key_prefix+"cur_cd",cur_cd);
            }

            public void RestoreState(TorritroStateObjectRestore saveDict)
            {
                
            }
            
            /// <summary>
            /// Must receive the same prefix that SetSaveState used, or it reads the other
            /// equipment's keys. The name goes through a local so that ParseFromLudeoNull can
            /// convert it.
            /// </summary>
            public void RestoreState(TorritroStateComponentRestore saveDict,string key_prefix = "")
            {
                string name;
                saveDict.TryGetAttribute(key_prefix+"name",out name);
                this.name = Utility.ParseFromLudeoNull(name);
                
                saveDict.TryGetAttribute(key_prefix+"seed",ref seed);
                saveDict.TryGetAttribute(key_prefix+"enchant_attr_index",ref enchant_attr_index);
                saveDict.TryGetAttribute(key_prefix+"cur_cd",ref cur_cd);
                // Logs the local name as read from the state, before ParseFromLudeoNull is
                // applied.
                Debug.Log("Equipment: "+name);
            }
            public object GetEquipData()
            {
                Dictionary<string, object> data_obj = new Dictionary<string, object>();
                data_obj["name"] = name;
                data_obj["seed"] = seed;
                data_obj["enchant_attr_index"] = enchant_attr_index;
                data_obj["cur_cd"] = cur_cd;
                return data_obj;
            }
            
            /// <summary>
            /// "name" and "seed" are required. Data without "enchant_attr_index" gets -1 and data
            /// without "cur_cd" gets 0, so profiles that lack those keys still load.
            /// </summary>
            public EquipmentData(object data_obj)
            {
                Dictionary<string, object> data = data_obj as Dictionary<string, object>;
                name = System.Convert.ToString(data["name"]);
                seed = System.Convert.ToInt32(data["seed"]);
                if (data.ContainsKey("enchant_attr_index"))
                {
                    enchant_attr_index = System.Convert.ToInt32(data["enchant_attr_index"]);
                }
                else
                {
                    enchant_attr_index = -1;
                }
                if (data.ContainsKey("cur_cd"))
                {
                    cur_cd = System.Convert.ToSingle(data["cur_cd"]);
                }
                else
                {
                    cur_cd = 0f;
                }
            }
            /// <summary>
            /// The cd argument sets cur_cd.
            /// </summary>
            public EquipmentData(string name,int seed,int enchant_attr_index,float cd)
            {
                this.name = name;
                this.seed = seed;
                this.enchant_attr_index = enchant_attr_index;
                this.cur_cd = cd;
            }
            public EquipmentData(EquipmentData equip_data)
            {
                name = equip_data.name;
                seed = equip_data.seed;
                enchant_attr_index = equip_data.enchant_attr_index;
                cur_cd = equip_data.cur_cd;
            }

            public void PreRestoreState(TorritroStateObjectRestore saveDict)
            {

            }

            public GameObject GetRootObject()
            {
                return null;
            }

            public string GetKey()
            {
                return null;
            }
        }

        /// <summary>
        /// Holds two flags for one side branch: whether its door has been opened and whether its
        /// monsters have been killed. ProfileHolder keeps one per branch name in
        /// stage_subBranch_state.
        /// </summary>
        public struct SubBranchInfo:IStateSaveable
        {
            public bool isHadOpenDoor;
            public bool isKillMonster;

            public SubBranchInfo(bool isHadOpen,bool isKill)
            {
                isHadOpenDoor = isHadOpen;
                isKillMonster = isKill;
            }
            
            public SubBranchInfo(SubBranchInfo subBranchInfo_copy)
            {
                isHadOpenDoor = subBranchInfo_copy.isHadOpenDoor;
                isKillMonster = subBranchInfo_copy.isKillMonster;
            }

            /// <summary>
            /// The inverse of SubBranchInfo(object), which requires both keys when reading.
            /// </summary>
            public object GetSubBranchInfo()
            {
                Dictionary<string, object> data_obj = new Dictionary<string, object>();
                data_obj["isHadOpenDoor"] = isHadOpenDoor;
                data_obj["isKillMonster"] = isKillMonster;
                return data_obj;
            }

            public SubBranchInfo(object data_obj)
            {
                Dictionary<string, object> data = data_obj as Dictionary<string, object>;
                isHadOpenDoor = System.Convert.ToBoolean(data["isHadOpenDoor"]);
                isKillMonster = System.Convert.ToBoolean(data["isKillMonster"]);
            }

            public void SetSaveState(TorritroStateObject saveDict)
            {
                saveDict.SetAttribute("isHadOpenDoor",isHadOpenDoor);
                saveDict.SetAttribute("isKillMonster",isKillMonster);
            }

            /// <summary>
            /// Writes the same two keys as the object overload. ProfileHolder gives each branch its
            /// own component, so the keys stay apart from other branches'.
            /// </summary>
            public void SetSaveState(TorritroStateComponent saveDict)
            {
                saveDict.SetAttribute("isHadOpenDoor",isHadOpenDoor);
                saveDict.SetAttribute("isKillMonster",isKillMonster);
            }

            public void PreRestoreState(TorritroStateObjectRestore saveDict)
            {
                
            }
            
            public void RestoreState(TorritroStateObjectRestore saveDict)
            {
                
            }
            
            /// <summary>
            /// Reads both flags back from a branch component. ProfileHolder.RestoreState calls it
            /// for each component whose name contains "stage_subBranch_state".
            /// </summary>
            public void RestoreState(TorritroStateComponentRestore saveDict)
            {
                saveDict.TryGetAttribute("isHadOpenDoor",ref isHadOpenDoor);
                saveDict.TryGetAttribute("isKillMonster",ref isKillMonster);
            }

            public GameObject GetRootObject()
            {
                return null;
            }

            public string GetKey()
            {
                return null;
            }
        }
        /// <summary>
        /// Describes an item lying in a stage: its name, position, seed, cooldown and enchant
        /// index. ProfileHolder groups these per stage key in stage_item_list.
        /// </summary>
        public struct ItemInfo:IStateSaveable
        {
            public string name;
            public float x;
            public float y;
            public float z;
            public int seed;

            public float cur_cd;
            public int enchant_attr_index;
            
            /// <summary>
            /// Builds a new Vector3 from the stored floats on each read.
            /// </summary>
            public Vector3 Position { get { return new Vector3(x,y,z); } }

            public void SetSaveState(TorritroStateObject saveDict)
            {
                saveDict.SetAttribute("name",Utility.ParseToLudeoNull(name));
                saveDict.SetAttribute("x",x);
                saveDict.SetAttribute("y",y);
                saveDict.SetAttribute("z",z);
                saveDict.SetAttribute("seed",seed);
                saveDict.SetAttribute("cur_cd",cur_cd);
                saveDict.SetAttribute("enchant_attr_index",enchant_attr_index);
            }

            /// <summary>
            /// Writes the name under the plain key "name" and prefixes every other key with the
            /// name, so each value can be traced back to its item. Example: an item "Potion" at (1,
            /// 2, 3) with seed 5 writes "Potionx" = 1, "Potiony" = 2, "Potionz" = 3 and
            /// "Potionseed" = 5, plus "Potioncur_cd" and "Potionenchant_attr_index".
            /// ProfileHolder.RestoreState strips the name off again to find each field.
            /// </summary>
            public void SetSaveState(TorritroStateComponent saveDict)
            {
                saveDict.SetAttribute("name",Utility.ParseToLudeoNull(name));
                saveDict.SetAttribute(name+"x",x);
                saveDict.SetAttribute(name+"y",y);
                saveDict.SetAttribute(name+"z",z);
                saveDict.SetAttribute(name+"seed",seed);
                saveDict.SetAttribute(name+"cur_cd",cur_cd);
                saveDict.SetAttribute(name+"enchant_attr_index",enchant_attr_index);
            }
            
            /// <summary>
            /// The optional arguments default seed and enchant_index to -1 and cd to 0.
            /// </summary>
            public ItemInfo(string name, Vector3 pos, int seed = -1, float cd = 0f, int enchant_index = -1)
            {
                this.name = name;
                this.x = pos.x;
                this.y = pos.y;
                this.z = pos.z;
                
                this.seed = seed;
                this.cur_cd = cd;
                this.enchant_attr_index = enchant_index;
            }

            public object GetItemInfo()
            {
                Dictionary<string, object> data_obj = new Dictionary<string, object>();
                data_obj["name"] = name;
                data_obj["seed"] = seed;
                data_obj["x"] = x;
                data_obj["y"] = y;
                data_obj["z"] = z;
                data_obj["cur_cd"] = cur_cd;
                data_obj["enchant_attr_index"] = enchant_attr_index;
                return data_obj;
            }
            /// <summary>
            /// Reads the dictionary form that GetItemInfo builds. name, seed, x, y and z are
            /// required, while a missing cur_cd becomes 0 and a missing enchant_attr_index becomes
            /// -1.
            /// </summary>
            public ItemInfo(object data_obj)
            {
                Dictionary<string,object> data = data_obj as Dictionary<string,object>;
                name = System.Convert.ToString(data["name"]);
                seed = System.Convert.ToInt32(data["seed"]);
                x = System.Convert.ToSingle(data["x"]);
                y = System.Convert.ToSingle(data["y"]);
                z = System.Convert.ToSingle(data["z"]);
                if (data.ContainsKey("cur_cd"))
                {
                    cur_cd = System.Convert.ToSingle(data["cur_cd"]);
                }
                else
                {
                    cur_cd = 0f;
                }
                if (data.ContainsKey("enchant_attr_index"))
                {
                    enchant_attr_index = System.Convert.ToInt32(data["enchant_attr_index"]);
                }
                else
                {
                    enchant_attr_index = -1;
                }
                
            }
            
            /// <summary>
            /// Reads the position through Position, which yields the same x, y and z that this
            /// constructor assigns.
            /// </summary>
            public ItemInfo(ItemInfo itemInfo_copy)
            {
                name=itemInfo_copy.name;
                x=itemInfo_copy.Position.x;
                y=itemInfo_copy.Position.y;
                z=itemInfo_copy.Position.z;
                seed = itemInfo_copy.seed;
                cur_cd = itemInfo_copy.cur_cd;
                enchant_attr_index = itemInfo_copy.enchant_attr_index;
            }

            public void PreRestoreState(TorritroStateObjectRestore saveDict)
            {
                
            }

            /// <summary>
            /// Does nothing. ProfileHolder.RestoreState rebuilds items itself from each stage's
            /// component.
            /// </summary>
            public void RestoreState(TorritroStateObjectRestore saveDict)
            {

            }

            public GameObject GetRootObject()
            {
                return null;
            }
            public string GetKey()
            {
                return null;
            }
        }
        
        #endregion
        
        public System.Int32 stageSeed;
        public StageLevel stageLevel;
        public StageType stageType;
        public System.Int32 stageIndex;
        public string lastStage="";
        public string curStage="";
        public System.Int32 roomIndex;
        public System.Boolean isKillMonster;
        public System.Boolean isStartChallenge;
        /// <summary>
        /// SetSaveState casts each value to int, so only boxed int values can go into a state
        /// object. The dictionary form passes the whole dictionary through unchanged.
        /// </summary>
        public Dictionary<string,object> challengeData;
        public List<HeroData> hero_list;
        public List<ControllerType> type_list;
        public Dictionary<string, System.Boolean> stage_chest_state;
        public Dictionary<string, System.Int32> stage_npc_state;
        public Dictionary<string,SubBranchInfo> stage_subBranch_state;
        /// <summary>
        /// Maps a stage key to the list of items recorded in that stage.
        /// </summary>
        public Dictionary<string, List<ItemInfo>> stage_item_list;
        //for ludeo entities
        public Dictionary<string,Dictionary<string, object>> entities;
        public System.Boolean isInRoom;
        public List<string> usedPotionList; 
        /// <summary>
        /// Filled by SetProfile and RestoreState, and written out by GetProfile. SetSaveState saves
        /// the live main camera position instead of this field.
        /// </summary>
        public SerializableVector3 cameraPosition;
        /// <summary>
        /// Writes the whole profile into saveDict. Scalars become top-level attributes, and
        /// challengeData, type_list, stage_chest_state, stage_npc_state and usedPotionList each get
        /// one component. Each hero gets "hero_list" plus its index, each side branch
        /// "stage_subBranch_state_" plus its key, and each stage's items "stage_item_list_" plus
        /// the stage key. RestoreState tells these apart by those name fragments, so a new
        /// component name must not contain any of them.
        /// </summary>
        public void SetSaveState(TorritroStateObject saveDict)
        {
            //stage info
            saveDict.SetAttribute("stageSeed",stageSeed);
            // Enums are stored as their int values and cast back in RestoreState, so changing the
            // numeric values of StageLevel or StageType members changes what stored values mean.
            saveDict.SetAttribute("stageLevel",(int)stageLevel);
            saveDict.SetAttribute("stageType",(int)stageType);
            saveDict.SetAttribute("stageIndex",stageIndex);
            saveDict.SetAttribute("lastStage",Utility.ParseToLudeoNull(lastStage));
            saveDict.SetAttribute("curStage",Utility.ParseToLudeoNull(curStage));
            saveDict.SetAttribute("roomIndex",roomIndex);
            
            saveDict.SetAttribute("isKillMonster",isKillMonster);
            saveDict.SetAttribute("isStartChallenge",isStartChallenge);
            TorritroStateComponent challengeDataComponent;
            saveDict.CreateOrGetStateComponent("challengeData",out challengeDataComponent);
            foreach (KeyValuePair<string,object> temp in challengeData)
            {
                // The unboxing cast (int) throws InvalidCastException for any value that is not a
                // boxed int, such as a long or double from parsed JSON.
                challengeDataComponent.SetAttribute(temp.Key,(int)temp.Value);
            }
            //hero_info
            for (int i = 0; i < hero_list.Count; i++)
            {
                TorritroStateComponent hero_list_i_Component;
                // Example: the third hero is written into the component "hero_list2".
                saveDict.CreateOrGetStateComponent($"hero_list{i}",out hero_list_i_Component);
                hero_list[i].SetSaveState(hero_list_i_Component);
            }
            //type_list
            
            TorritroStateComponent typeListComponent;
            saveDict.CreateOrGetStateComponent("type_list",out typeListComponent);
            for (int i = 0; i < type_list.Count; i++)
            {
                ControllerType controllerType=type_list[i];
                // Type entries are keyed "0", "1" and so on, in list order.
                typeListComponent.SetAttribute($"{i}",(int)controllerType);
            }
            
            //stageChestState
            
            TorritroStateComponent stageChestState;
            saveDict.CreateOrGetStateComponent("stage_chest_state",out stageChestState);
            foreach (KeyValuePair<string,System.Boolean> temp in stage_chest_state)
            {
                stageChestState.SetAttribute(temp.Key,temp.Value);
            }
            //stageNPCState
            TorritroStateComponent stageNPCState;
            saveDict.CreateOrGetStateComponent("stage_npc_state",out stageNPCState);
            foreach (KeyValuePair<string,System.Int32> temp in stage_npc_state)
            {
                stageNPCState.SetAttribute(temp.Key,temp.Value);
            }
            
            //stageSubBranchInfo
            foreach (KeyValuePair<string,SubBranchInfo> temp in stage_subBranch_state)
            {
                TorritroStateComponent stage_subBranch_state_i;
                
                // Creates one component per branch, named with the branch key; branch "A" gets
                // "stage_subBranch_state_A".
                saveDict.CreateOrGetStateComponent("stage_subBranch_state_"+temp.Key,out stage_subBranch_state_i);
                temp.Value.SetSaveState(stage_subBranch_state_i);
            }

            //stageItemInfo
            foreach (KeyValuePair<string,List<ItemInfo>> temp in stage_item_list)
            {
                TorritroStateComponent stage_item_list_i;
                saveDict.CreateOrGetStateComponent("stage_item_list_"+temp.Key,out stage_item_list_i);
                
                foreach (ItemInfo tempItemInfo in temp.Value)
                {
                    // Every item of one stage is written into the same component.
                    tempItemInfo.SetSaveState(stage_item_list_i);                       
                }
            }
            
            
            //Others 
            saveDict.SetAttribute("isInRoom",isInRoom);
            
            TorritroStateComponent usedPotionInfo;
            saveDict.CreateOrGetStateComponent("usedPotionList",out usedPotionInfo);
            for (int i = 0; i < usedPotionList.Count; i++)
            {
                string potionName=usedPotionList[i];
                // Potion names are keyed by list index, as type_list is.
                usedPotionInfo.SetAttribute($"{i}",potionName);
            }
            
            // Reads Camera.main at save time, so a camera tagged MainCamera must exist when this
            // runs; Unity returns null for Camera.main otherwise.
            saveDict.SetAttribute("cameraPosition",Camera.main.transform.position);
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
            
        }

        /// <summary>
        /// Reads back what SetSaveState wrote. Collections are filled with Add on the existing
        /// instances, so a ProfileHolder from the parameterless constructor is expected. A second
        /// call on the same instance would append heroes again and throw on repeated dictionary
        /// keys. entities is left unchanged, because the state object carries none.
        /// </summary>
        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("stageSeed",out stageSeed);
            int temp;
            saveDict.TryGetAttribute("stageLevel",out temp);
            stageLevel = (StageLevel) temp ;
            saveDict.TryGetAttribute("stageType",out temp);
            stageType = (StageType)temp;
            saveDict.TryGetAttribute("stageIndex",out stageIndex);
            //lastStage,curStage
            string stageStr;
            saveDict.TryGetAttribute("lastStage",out stageStr);
            lastStage = Utility.ParseFromLudeoNull(stageStr);
            
            // curStage is read into the field and then converted in place, which gives the same
            // result as the local used for lastStage.
            saveDict.TryGetAttribute("curStage",out curStage);
            curStage = Utility.ParseFromLudeoNull(curStage);
            
            saveDict.TryGetAttribute("roomIndex",out roomIndex);
            
            saveDict.TryGetAttribute("isKillMonster",out isKillMonster);
            saveDict.TryGetAttribute("isStartChallenge",out isStartChallenge);
            saveDict.TryGetAttribute("isInRoom",out isInRoom);

            Vector3 tempCam=new Vector3();
            // tempCam starts at the zero vector before the read.
            saveDict.TryGetAttribute("cameraPosition",ref tempCam);
            cameraPosition = new SerializableVector3(tempCam);

            TorritroStateComponentRestore challengeDataComponent;
            // On restore, each component is fetched with CreateOrGetStateComponent under the same
            // name that SetSaveState used.
            saveDict.CreateOrGetStateComponent("challengeData",out challengeDataComponent);
            Dictionary<string,int> temp_challenge_data;
            challengeDataComponent.GetAllAttributes(out temp_challenge_data);

            foreach (KeyValuePair<string,int> temp_data in temp_challenge_data)
            {
                challengeData.Add(temp_data.Key,temp_data.Value);
            }
            
            TorritroStateComponentRestore typeListComponent;
            saveDict.CreateOrGetStateComponent("type_list",out typeListComponent);
            Dictionary<string,int> type_list_info;
            typeListComponent.GetAllAttributes(out type_list_info);
            // Types are appended in the order GetAllAttributes yields them. The "0", "1" keys are
            // not parsed, so list order follows that enumeration.
            foreach (KeyValuePair<string,int> temp_type in type_list_info)
            {
                type_list.Add((ControllerType)temp_type.Value);
            }
            
            TorritroStateComponentRestore stage_chest_state_component;
            saveDict.CreateOrGetStateComponent("stage_chest_state",out stage_chest_state_component);

            Dictionary<string,bool> stage_chest_state;
            stage_chest_state_component.GetAllAttributes(out stage_chest_state);

            foreach (KeyValuePair<string,bool> temp_chest_data in stage_chest_state)
            {
                this.stage_chest_state.Add(temp_chest_data.Key,temp_chest_data.Value);
            }

            TorritroStateComponentRestore stage_npc_state_component;
            saveDict.CreateOrGetStateComponent("stage_npc_state",out stage_npc_state_component);
            Dictionary<string, int> stage_npc_state; 
            stage_npc_state_component.GetAllAttributes(out stage_npc_state);
            foreach (KeyValuePair<string,int> temp_npc_data in stage_npc_state)
            {
                this.stage_npc_state.Add(temp_npc_data.Key,temp_npc_data.Value);
            }
            TorritroStateComponentRestore usedPotionListComponent;
            saveDict.CreateOrGetStateComponent("usedPotionList",out usedPotionListComponent);
            Dictionary<string, string> used_potion;
            usedPotionListComponent.GetAllAttributes(out used_potion);
            foreach (KeyValuePair<string,string> temp_used_potion_data in used_potion)
            {
                usedPotionList.Add(temp_used_potion_data.Value);
            }
            
            //restore each component
            Dictionary<string, TorritroStateComponentRestore > allComponents;
            // Every component comes back here, including challengeData, type_list and the others
            // already read above. Those match none of the tests below and are skipped.
            saveDict.GetAllComponents(out allComponents);
            foreach (KeyValuePair<string,TorritroStateComponentRestore> tempComponent in allComponents)
            {
                string key = tempComponent.Key;
                // Matching uses Contains, and the tests run in this order, so any component with
                // "hero_list" anywhere in its name goes to heroes first. Heroes are appended in
                // enumeration order; the index in the name is not parsed.
                if (key.Contains("hero_list"))
                {
                    HeroData heroData=new HeroData();
                    heroData.RestoreState(tempComponent.Value);
                    hero_list.Add(heroData);
                }
                else if (key.Contains("stage_subBranch_state"))
                {
                    SubBranchInfo subBranchInfo = new SubBranchInfo();
                    subBranchInfo.RestoreState(tempComponent.Value);
                    // Strips the prefix to recover the branch key: "stage_subBranch_state_A" gives
                    // "A".
                    stage_subBranch_state.Add(key.Replace("stage_subBranch_state_",""),subBranchInfo);
                }else if (key.Contains("stage_item_list"))
                {
                    key = key.Replace("stage_item_list_","");
                    List<ItemInfo> stage_item_list=new List<ItemInfo>();
                    Dictionary<string,string> item_list_id;
                    // The component holds attributes of several types, so it is read three times,
                    // once per type. Each string entry is an item name. Float and int entries are
                    // matched back to that name by the prefix SetSaveState(TorritroStateComponent)
                    // put on them.
                    tempComponent.Value.GetAllAttributes(out item_list_id);
                    Dictionary<string,float> item_list_float;
                    tempComponent.Value.GetAllAttributes(out item_list_float);
                    Dictionary<string,int> item_list_int;
                    tempComponent.Value.GetAllAttributes(out item_list_int);

                    // Trace for an item "Potion" saved at (1, 2, 3) with seed 5: the string entry
                    // gives the name "Potion". The float keys "Potionx", "Potiony" and "Potionz"
                    // lose "Potion" and set x, y and z. The int key "Potionseed" becomes "seed"
                    // and sets seed to 5.
                    foreach (KeyValuePair<string,string> tempData in item_list_id)
                    {
                        ItemInfo itemInfo=new ItemInfo();
                        string tempName=tempData.Value;
                        itemInfo.name = Utility.ParseFromLudeoNull(tempName);
                        foreach (KeyValuePair<string,float> tempData_float in item_list_float)
                        {
                            string tempKey = tempData_float.Key;
                            // Any float key that contains the name is taken, and Replace removes
                            // every occurrence of the name before the rest is compared with the
                            // field names. A key whose remainder is none of x, y, z or cur_cd is
                            // ignored.
                            if (tempKey.Contains(tempName))
                            {
                                //change the temp_Key to the attribute position
                                tempKey = tempKey.Replace(tempName,"");
                                if (tempKey == "x")
                                {
                                    itemInfo.x = tempData_float.Value;
                                }else if (tempKey == "y")
                                {
                                    itemInfo.y = tempData_float.Value;
                                }else if (tempKey == "z")
                                {
                                    itemInfo.z = tempData_float.Value;
                                }else if (tempKey == "cur_cd")
                                {
                                    itemInfo.cur_cd = tempData_float.Value;
                                }
                            }
                        }
                        
                        // Int keys go through the same name match and accept only seed and
                        // enchant_attr_index. A field with no matching key keeps the 0 from new
                        // ItemInfo(), not the -1 that the other constructors default to.
                        foreach (KeyValuePair<string,int> tempData_int in item_list_int)
                        {
                            string tempKey = tempData_int.Key;
                            if (tempKey.Contains(tempName))
                            {
                                //change the temp_Key to the attribute position
                                tempKey = tempKey.Replace(tempName,"");
                                if (tempKey == "seed")
                                {
                                    itemInfo.seed = tempData_int.Value;
                                }else if (tempKey == "enchant_attr_index")
                                {
                                    itemInfo.enchant_attr_index = tempData_int.Value;
                                }
                            }
                        }
                        stage_item_list.Add(itemInfo);
                    }
                    
                    // Add throws ArgumentException if the stage key is already in stage_item_list.
                    this.stage_item_list.Add(key,stage_item_list);
                }
            }            
        }

        public GameObject GetRootObject()
        {
            return null;
        }

        /// <summary>
        /// Returns the runtime type name, such as "ProfileHolder".
        /// </summary>
        public string GetKey()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Creates every collection empty so that RestoreState and the insert-or-update helpers can
        /// add to them. cameraPosition starts at (0, 0, 0).
        /// </summary>
        public ProfileHolder()
        {
            hero_list = new List<HeroData>();
            entities = new Dictionary<string, Dictionary<string, object>>();
            type_list = new List<ControllerType>();
            stage_chest_state = new Dictionary<string, bool>();
            stage_npc_state = new Dictionary<string, int>();
            stage_subBranch_state = new Dictionary<string, SubBranchInfo>();
            stage_item_list = new Dictionary<string, List<ItemInfo>>();
            usedPotionList = new List<string>();
            challengeData=new Dictionary<string, object>();
            
            cameraPosition=new SerializableVector3();
        }

        /// <summary>
        /// Copies a profile so the copy can change without affecting the source. Heroes, side
        /// branches, items, the two lists and the chest and NPC dictionaries are rebuilt.
        /// challengeData gets a new dictionary whose values are shared, and entities starts empty
        /// rather than copying the source's.
        /// </summary>
        public ProfileHolder(ProfileHolder profile_copy)
        {
            stageSeed = profile_copy.stageSeed;
            stageLevel = profile_copy.stageLevel;
            stageType = profile_copy.stageType;
            stageIndex = profile_copy.stageIndex;
            lastStage = profile_copy.lastStage;
            curStage = profile_copy.curStage;
            roomIndex = profile_copy.roomIndex;
            isKillMonster = profile_copy.isKillMonster;
            isStartChallenge = profile_copy.isStartChallenge;
            challengeData = new Dictionary<string, object>(profile_copy.challengeData);
            
            hero_list = new List<HeroData>();
            foreach (HeroData tempHeroData in profile_copy.hero_list)
            {
                hero_list.Add(new HeroData(tempHeroData));
            }
            type_list = new List<ControllerType>(profile_copy.type_list);
            stage_chest_state = new Dictionary<string, bool>(profile_copy.stage_chest_state);
            stage_npc_state = new Dictionary<string, int>(profile_copy.stage_npc_state);
            stage_subBranch_state = new Dictionary<string, SubBranchInfo>();
            foreach (string key in profile_copy.stage_subBranch_state.Keys)
            {
                stage_subBranch_state.Add(key, new SubBranchInfo(profile_copy.stage_subBranch_state[key]));
            }
            entities = new Dictionary<string, Dictionary<string, object>>();
            stage_item_list = new Dictionary<string, List<ItemInfo>>();
            foreach (string key in profile_copy.stage_item_list.Keys)
            {
                List<ItemInfo> temp_item_list = new List<ItemInfo>();
                foreach (ItemInfo itemInfo in profile_copy.stage_item_list[key])
                {
                    temp_item_list.Add(new ItemInfo(itemInfo));
                }
                stage_item_list.Add(key,temp_item_list);
            }
            isInRoom = profile_copy.isInRoom;
            usedPotionList = new List<string>(profile_copy.usedPotionList);
            cameraPosition=new SerializableVector3(profile_copy.cameraPosition);
        }

        /// <summary>
        /// Builds the dictionary tree that SetProfile reads, with all data under res["profile"].
        /// challengeData, stage_chest_state, stage_npc_state, usedPotionList and each entity
        /// dictionary go in by reference, so the result reflects later changes to this profile
        /// until it is serialized. It also reads StatisticsData.Instance and DDSystem.Instance,
        /// which must exist when it is called.
        /// </summary>
        public object GetProfile(bool isCanLoadProfile)
        {
            Dictionary<string, object> res = new Dictionary<string, object>();
            Dictionary<string, object> data = new Dictionary<string, object>();
            //global Info
            data["stageSeed"] = stageSeed;
            data["lastStage"] = lastStage;
            data["curStage"] = curStage;
            
            data["isKillMonster"] = isKillMonster;
            data["isStartChallenge"] = isStartChallenge;
            data["challengeData"] = challengeData;
            
            //hero_info
            List<object> hero_data_list = new List<object>();
            // Each hero becomes its GetHeroData dictionary, in list order.
            foreach (HeroData hero_i in hero_list)
            {
                hero_data_list.Add(hero_i.GetHeroData());
            }
            data["hero_list"] = hero_data_list;
            
            //entities_Info
            Dictionary<string,object> entities_dict = new Dictionary<string,object>();
            foreach (string key in entities.Keys)
            {
                // The outer dictionary is new, but each entity's inner dictionary is shared with
                // entities.
                entities_dict.Add(key,entities[key]);
            }
            data["entities_dict"] = entities_dict;
            //stage info
            data["stageLevel"] = (int)stageLevel;
            data["stageType"] = (int)stageType;
            data["stageIndex"] = stageIndex;
            data["roomIndex"] = roomIndex;
            
            data["isInRoom"]=isInRoom;
            //type_list
            List<int> controllerList=new List<int>();
            foreach (ControllerType temp in type_list)
            {
                controllerList.Add((int)temp);
            }
            data["type_list"] = controllerList;
            // isCanLoadProfile comes only from the argument, and SetProfile does not read it back.
            data["isCanLoadProfile"] = isCanLoadProfile;
            // These keys are renamed from the field names: stage_chest_state becomes
            // "stageChestState", stage_npc_state becomes "stageNPCState", stage_subBranch_state
            // becomes "stageSubBranchInfo" and stage_item_list becomes "stageItemInfo". SetProfile
            // reads the same names.
            data["stageChestState"] = stage_chest_state;
            data["stageNPCState"] = stage_npc_state;
            Dictionary<string, object> subBranch_dict = new Dictionary<string, object>();
            foreach (string branch_name in stage_subBranch_state.Keys)
            {
                subBranch_dict.Add(branch_name, stage_subBranch_state[branch_name].GetSubBranchInfo());
            }
            data["stageSubBranchInfo"] = subBranch_dict;
            Dictionary<string, object> stage_itemInfo = new Dictionary<string, object>();
            foreach (string keyRoom in stage_item_list.Keys)
            {
                List<ItemInfo> stageItemList = stage_item_list[keyRoom];
                List<object> stageItemInfo=new List<object>();
                foreach (ItemInfo itemInfo in stageItemList)
                {
                    stageItemInfo.Add(itemInfo.GetItemInfo());
                }
                // Each stage key maps to a list of GetItemInfo dictionaries, the shape SetProfile
                // expects as a List<object>.
                stage_itemInfo.Add(keyRoom,stageItemInfo);
            }
            data["stageItemInfo"] = stage_itemInfo;
            data["StatisticsDataInfo"] = StatisticsData.Instance.GetStatisticsData();
            // A local-time stamp in year/month/day hour:minute form. SetProfile does not read it.
            data["time"] = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm");
            data["usedPotionList"] = usedPotionList;
            // This writes the stored cameraPosition field, not the live camera.
            data["cameraPosition"] = cameraPosition.GetVector3Data();
            // Counts the DamageValue components that GetComponentsInChildren finds under
            // damageValueMgr. Count runs on the projected sequence, which has one entry per
            // component. SetProfile does not read this value.
            data["damageValueCount"] = DDSystem.Instance.damageValueMgr.GetComponentsInChildren<DamageValue>().Select(d=>d.target!=null).Count();
            res["profile"] = data;  
            
            return res;
        }

        /// <summary>
        /// Loads the tree that GetProfile builds, or its parsed JSON form, where objects arrive as
        /// Dictionary&lt;string,object&gt; and arrays as List&lt;object&gt;. stageSeed, lastStage,
        /// curStage, stageLevel, stageType, stageIndex, roomIndex, the three flags, hero_list,
        /// type_list and cameraPosition are required; the other sections fall back when missing.
        /// Unlike RestoreState, it replaces or clears its collections first, except that
        /// challengeData is kept when its key is absent.
        /// </summary>
        public void SetProfile(object data_obj)
        {
            //global Info
            Dictionary<string, object> data = (data_obj as Dictionary<string, object>)["profile"] as Dictionary<string, object>;
            // Convert.ToInt32 accepts any numeric boxing; a parsed long 42 or double 42.0 both
            // give 42.
            stageSeed = System.Convert.ToInt32(data["stageSeed"]);
            lastStage =System.Convert.ToString(data["lastStage"]);
            curStage = System.Convert.ToString(data["curStage"]);

            this.stageLevel = (StageLevel)System.Convert.ToInt32(data["stageLevel"]);
            this.stageType = (StageType)System.Convert.ToInt32(data["stageType"]);
            this.stageIndex = System.Convert.ToInt32(data["stageIndex"]);
            this.roomIndex = System.Convert.ToInt32(data["roomIndex"]);
            this.isKillMonster = System.Convert.ToBoolean(data["isKillMonster"]);
            this.isStartChallenge = System.Convert.ToBoolean(data["isStartChallenge"]);
            
            this.isInRoom = System.Convert.ToBoolean(data["isInRoom"]);
            // Without "challengeData" the current dictionary is kept. With it, the parsed
            // dictionary itself becomes challengeData and is shared with the caller's data.
            if (data.ContainsKey("challengeData"))
            {
                challengeData = (data["challengeData"] as Dictionary<string, object>);
            }
            // Each optional section is rebuilt into a new dictionary when present and reset to
            // empty when absent, so nothing from the previous profile remains in it.
            if (data.ContainsKey("stageChestState"))
            {
                Dictionary<string, object> chestData = data["stageChestState"] as Dictionary<string, object>;
                stage_chest_state = new Dictionary<string, bool>();
                foreach (string key in chestData.Keys)
                {
                    stage_chest_state.Add(key, System.Convert.ToBoolean(chestData[key]));
                }
            }
            else
            {
                stage_chest_state = new Dictionary<string, bool>();
            }

            if (data.ContainsKey("stageNPCState"))
            {
                Dictionary<string, object> npcData = data["stageNPCState"] as Dictionary<string, object>;
                stage_npc_state = new Dictionary<string, int>();
                foreach (string key in npcData.Keys)
                {
                    stage_npc_state.Add(key, System.Convert.ToInt32(npcData[key]));
                }
            }else
            {
                stage_npc_state = new Dictionary<string, int>();
            }

            if (data.ContainsKey("stageSubBranchInfo"))
            {
                Dictionary<string, object> subBranch_data = data["stageSubBranchInfo"] as Dictionary<string, object>;
                stage_subBranch_state = new Dictionary<string, SubBranchInfo>();
                foreach (string key in subBranch_data.Keys)
                {
                    stage_subBranch_state.Add(key,  new SubBranchInfo(subBranch_data[key]));
                }
            }
            else
            {
                stage_subBranch_state = new Dictionary<string, SubBranchInfo>();
            }

            if (data.ContainsKey("stageItemInfo"))
            {
                Dictionary<string,object> stage_data=data["stageItemInfo"] as Dictionary<string,object>;
                this.stage_item_list = new Dictionary<string, List<ItemInfo>>();
                foreach (string key in stage_data.Keys)
                {
                    // Each stage entry must be a List<object> of item dictionaries, each read by
                    // ItemInfo(object).
                    var value = stage_data[key] as List<object>;
                    List<ItemInfo> stageItemList=new List<ItemInfo>();
                    foreach (object itemInfo in value)
                    {
                        stageItemList.Add(new ItemInfo(itemInfo));
                    }
                    this.stage_item_list.Add(key,stageItemList);
                }
            }
            else
            {
                stage_item_list=new Dictionary<string, List<ItemInfo>>();
            }

            // Loading pushes the statistics into the StatisticsData singleton as a side effect.
            if (data.ContainsKey("StatisticsDataInfo"))
            {
                StatisticsData.Instance.SetStatisticsData(data["StatisticsDataInfo"]);
            }

            //hero_info
            if (hero_list == null)
                hero_list = new List<HeroData>();
            else
                hero_list.Clear();
            // hero_list has no fallback, so the key must exist. Each entry goes into a fresh
            // HeroData so that SetHeroData can add item counts without clashes.
            var temp = data["hero_list"] as List<object>;
            for (int i = 0; i < temp.Count; i++)
            {
                HeroData heroData = new HeroData();
                
                heroData.SetHeroData(temp[i]);
                hero_list.Add(heroData);
            }
            
            //typeList
            var typeObjects = data["type_list"] as List<object>;
            // Reuses the existing list when there is one, clearing it so that no earlier types
            // remain.
            if (type_list == null)
                type_list = new List<ControllerType>();
            else
                type_list.Clear();
            foreach (object inputType in typeObjects)
            {
                // Each entry is converted to int and cast to ControllerType, the inverse of the
                // (int) casts in GetProfile.
                ControllerType type = (ControllerType) (System.Convert.ToInt32(inputType));
                type_list.Add(type);
            }
            // A missing usedPotionList gives an empty list.
            if (data.ContainsKey("usedPotionList"))
            {
                var used_potion_list = data["usedPotionList"] as List<object>;
                if (usedPotionList == null)
                {
                    usedPotionList=new List<string>();
                }
                else
                {
                    usedPotionList.Clear();
                }
                
                foreach (object potions in used_potion_list)
                {
                    usedPotionList.Add(System.Convert.ToString(potions));
                }
            }
            else
            {
                usedPotionList=new List<string>();
            }
            

            // cameraPosition is required and must be a dictionary with x, y and z.
            var tempVec = data["cameraPosition"] as Dictionary<string, object>;
            cameraPosition=new SerializableVector3(tempVec);
            // Entities load last, from the same profile dictionary.
            LoadLudeoEntitites(data);
        }

        /// <summary>
        /// Replaces entities with a new outer dictionary whose inner dictionaries are the ones held
        /// in profile. A missing "entities_dict" leaves entities empty.
        /// </summary>
        void LoadLudeoEntitites(Dictionary<string, object> profile)
        {
            if (profile.ContainsKey("entities_dict"))
            {
                Dictionary<string, object> entitiesDict = profile["entities_dict"] as Dictionary<string, object>;
                entities = new Dictionary<string, Dictionary<string, object>>();
                foreach (string key in entitiesDict.Keys)
                {
                    Dictionary<string, object> data = entitiesDict[key] as Dictionary<string, object>;
                    entities.Add(key, data);
                }
            }
            else
            {
                entities = new Dictionary<string, Dictionary<string, object>>();
            }
        }
        /// <summary>
        /// Inserts or updates a chest's flag, with isHad defaulting to true. Only names set here,
        /// by SetProfile or by RestoreState are present, and GetCurStageChestState treats any other
        /// name as true.
        /// </summary>
        public void SetCurStageChest(string chest_name,bool isHad=true)
        {
            
            if (stage_chest_state.ContainsKey(chest_name))
            {
                //被删除
                stage_chest_state[chest_name] = isHad;
            }
            else
            {
                stage_chest_state.Add(chest_name,isHad);
            }
        }

        /// <summary>
        /// An unknown chest name reports true, the same value as the default of SetCurStageChest.
        /// </summary>
        public bool GetCurStageChestState(string chest_name)
        {
            if(stage_chest_state.ContainsKey(chest_name))
            {
                return stage_chest_state[chest_name];
            }
            return true;
        }

        /// <summary>
        /// Inserts or overwrites the NPC's index, which defaults to 0.
        /// </summary>
        public void SetCurStageNPC(string npc_name,int index=0)
        {
            if (stage_npc_state.ContainsKey(npc_name))
            {
                stage_npc_state[npc_name] = index;
            }
            else
            {
                stage_npc_state.Add(npc_name,index);
            }
        }
        /// <summary>
        /// An unknown NPC reports 0, so to callers an NPC stored with index 0 looks the same as one
        /// never stored.
        /// </summary>
        public int GetCurStageNPCState(string npc_name)
        {
            if (stage_npc_state.ContainsKey(npc_name))
            {
                return stage_npc_state[npc_name];
            }
            return 0;
        }
        /// <summary>
        /// Removing a name that is not present does nothing.
        /// </summary>
        public void RemoveCurStageNPCState(string npc_name)
        {
            if (stage_npc_state.ContainsKey(npc_name))
            {
               stage_npc_state.Remove(npc_name);
            }
        }
        /// <summary>
        /// An unknown branch gets a new SubBranchInfo with both flags false, and that value is not
        /// stored.
        /// </summary>
        public SubBranchInfo GetSubBranchInfo(string branch_name)
        {
            if (stage_subBranch_state.ContainsKey(branch_name))
            {
                return stage_subBranch_state[branch_name];
            }
            return new SubBranchInfo(false, false);
        }

        /// <summary>
        /// Replaces both flags at once, so omitted arguments reset to false. Example: after
        /// SetSubBranchInfo("A", true, true), calling SetSubBranchInfo("A", true) keeps
        /// isHadOpenDoor true and sets isKillMonster to false.
        /// </summary>
        public void SetSubBranchInfo(string branch_name,bool isOpened=false,bool isKillMon=false)
        {
            SubBranchInfo subBranchInfo = new SubBranchInfo(isOpened, isKillMon);
            // The field is public and may have been set to null, so the dictionary is recreated
            // before use.
            if (stage_subBranch_state == null)
            {
                stage_subBranch_state=new Dictionary<string, SubBranchInfo>();
            }
            if(stage_subBranch_state.ContainsKey(branch_name))
            {
                stage_subBranch_state[branch_name] = subBranchInfo;
                return;
            }
            else
            {
                stage_subBranch_state.Add(branch_name,subBranchInfo);
            }
        }
    }

}
