/*
 * Holds one monster kind's stats, drop values, manual text and icons, and its attack list, and
 * saves and restores part of that through the state-save system. The component registers with the
 * save manager while enabled and deregisters when disabled. Saving writes the name, hp and attack,
 * one sub-component per ActionData, and the object's scene path and key. Restoring reads back hp
 * and attack and rebuilds Attack_Data from every saved sub-component. ActionData carries the
 * per-attack hit parameters and can be written to either a state object or a state component.
 */
using DrareRix;
using ND;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class MonsterData : MonoBehaviour, ND.IStateSaveable
    {
        public string indexStr;
        public string Name;
        public string Manual_Name;
        public int hp;
        public int attack;
        public int defence;
        public int Speed;
        public int Attack_Dis;
        public DictionaryOfGameLanguageAndString manual_name;
        public DictionaryOfGameLanguageAndString manual_intro;
        public Sprite manual_icon;
        public DictionaryOfGameLanguageAndSprite manual_icon_dict;
        [HideInInspector]
        public List<ActionData> Attack_Data;
        public int potionDropProp = 1;

        public int coinDropNum = 3;
        public int coinDropProp = 12;
        public int supplyDropProp = 6;
        public int commonPropsDropProp = 2;

        public string Reserve;

        public int Equip_Drop;

        /// <summary>
        /// Returns the icon for the current game language from manual_icon_dict; a missing language
        /// makes the dictionary lookup fail.
        /// </summary>
        public Sprite Manual_Icon
        {
            get
            {
                return manual_icon_dict[GameSettingMgr.singleton.language];
            }
        }

        private void OnEnable()
        {
            // The null-conditional skips registration when no manager instance exists.
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        void Start()
        {

        }

        #region 棱镜存档

        //存档
        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("monsterdata.name", Name.ParseToLudeoNull());
            saveDict.SetAttribute("monsterdata.hp", hp);
            saveDict.SetAttribute("monsterdata.attack", attack);

            for (int i = 0; i < Attack_Data.Count; i++)
            {
                ActionData actionData = Attack_Data[i];
                // Component names are "0Attack_Data", "1Attack_Data" and so on. RestoreState
                // ignores these names and takes the components in the order the dictionary
                // enumerates them.
                saveDict.CreateOrGetStateComponent(i + "Attack_Data", out TorritroStateComponent subDict);
                actionData.SetSaveState(subDict);
            }

            // 将当前物体在场景中的路径保存下来
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
            // GetKey calls the same path helper as the saved path but passes true as its last
            // flag, where the path above passes false.
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {

        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // Only hp, attack and the attack list are read back; the saved name is not.
            saveDict.TryGetAttribute("monsterdata.hp", out hp);

            saveDict.TryGetAttribute("monsterdata.attack", out attack);

            saveDict.GetAllComponents(out Dictionary<string, TorritroStateComponentRestore> all_action_data);
            // The saved attacks replace those already in Attack_Data; the list is cleared in place,
            // as Monster holds the same list.
            Attack_Data.Clear();
            foreach (KeyValuePair<string, TorritroStateComponentRestore> pair in all_action_data)
            {
                // Each restored attack starts from ActionData's field defaults before the saved
                // values are read into it.
                ActionData actionData = new ActionData();

                actionData.RestoreState(pair.Value);
                Attack_Data.Add(actionData);


            }
        }

        public GameObject GetRootObject()
        {
            // The monster's own object is the root the save system works with.
            return gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }

        #endregion


        [System.Serializable]
        public class ActionData : IStateSaveable
        {
            public string action;
            public int hardValue = 1;
            public float damage_factor = 1;
            public float back_dis = 0.2f;
            public float fell_down_dis = 2;
            public float fell_down_height = 0.8f;
            public float damage_width = 0.3f;
            public string attack_effect = "";
            public bool isEffectMoreThanOnce;

            /// <summary>
            /// Writes the same keys as the component overload below. MonsterData calls the
            /// component overload, once per attack.
            /// </summary>
            public void SetSaveState(TorritroStateObject saveDict)
            {
                saveDict.SetAttribute("actiondata.action", action.ParseToLudeoNull());
                saveDict.SetAttribute("actiondata.hardValue", hardValue);
                saveDict.SetAttribute("actiondata.damage_factor", damage_factor);
                saveDict.SetAttribute("actiondata.back_dis", back_dis);
                saveDict.SetAttribute("actiondata.fell_down_dis", fell_down_dis);
                saveDict.SetAttribute("actiondata.fell_down_height", fell_down_height);
                saveDict.SetAttribute("actiondata.damage_width", damage_width);
                saveDict.SetAttribute("actiondata.attack_effect", attack_effect.ParseToLudeoNull());
                saveDict.SetAttribute("actiondata.isEffectMoreThanOnce", isEffectMoreThanOnce);
            }

            public void SetSaveState(TorritroStateComponent saveDict)
            {
                saveDict.SetAttribute("actiondata.action", action.ParseToLudeoNull());
                saveDict.SetAttribute("actiondata.hardValue", hardValue);
                saveDict.SetAttribute("actiondata.damage_factor", damage_factor);
                saveDict.SetAttribute("actiondata.back_dis", back_dis);
                saveDict.SetAttribute("actiondata.fell_down_dis", fell_down_dis);
                saveDict.SetAttribute("actiondata.fell_down_height", fell_down_height);
                saveDict.SetAttribute("actiondata.damage_width", damage_width);
                saveDict.SetAttribute("actiondata.attack_effect", attack_effect.ParseToLudeoNull());

                saveDict.SetAttribute("actiondata.isEffectMoreThanOnce", isEffectMoreThanOnce);
            }

            public void PreRestoreState(TorritroStateObjectRestore saveDict)
            {

            }

            public void RestoreState(TorritroStateObjectRestore saveDict)
            {
                saveDict.TryGetAttribute("actiondata.action", out string action_parse);
                action = action_parse.ParseFromLudeoNull();
                saveDict.TryGetAttribute("actiondata.hardValue", out hardValue);
                saveDict.TryGetAttribute("actiondata.damage_factor", out damage_factor);
                saveDict.TryGetAttribute("actiondata.back_dis", out back_dis);
                saveDict.TryGetAttribute("actiondata.fell_down_dis", out fell_down_dis);
                saveDict.TryGetAttribute("actiondata.fell_down_height", out fell_down_height);
                saveDict.TryGetAttribute("actiondata.damage_width", out damage_width);
                saveDict.TryGetAttribute("actiondata.attack_effect", out attack_effect);
                attack_effect = attack_effect.ParseFromLudeoNull();
                saveDict.TryGetAttribute("actiondata.isEffectMoreThanOnce", out isEffectMoreThanOnce);
            }

            public void RestoreState(TorritroStateComponentRestore saveDict)
            {
                // Like the object overload, action and attack_effect pass through
                // ParseFromLudeoNull so an empty or null value survives the round trip.
                saveDict.TryGetAttribute("actiondata.action", out action);
                action = action.ParseFromLudeoNull();
                // These overloads take the fields by ref rather than out, so each field is passed
                // in and written by the call.
                saveDict.TryGetAttribute("actiondata.hardValue", ref hardValue);
                saveDict.TryGetAttribute("actiondata.damage_factor", ref damage_factor);
                saveDict.TryGetAttribute("actiondata.back_dis", ref back_dis);
                saveDict.TryGetAttribute("actiondata.fell_down_dis", ref fell_down_dis);
                saveDict.TryGetAttribute("actiondata.fell_down_height", ref fell_down_height);
                saveDict.TryGetAttribute("actiondata.damage_width", ref damage_width);
                saveDict.TryGetAttribute("actiondata.attack_effect", out attack_effect);
                attack_effect = attack_effect.ParseFromLudeoNull();
                saveDict.TryGetAttribute("actiondata.isEffectMoreThanOnce", ref isEffectMoreThanOnce);

            }

            /// <summary>
            /// Returns null because an ActionData has no scene object or key of its own; here it is
            /// saved through its owning MonsterData.
            /// </summary>
            public GameObject GetRootObject()
            {
                return null;
            }

            public string GetKey()
            {
                return null;
            }

        }


    }


}
