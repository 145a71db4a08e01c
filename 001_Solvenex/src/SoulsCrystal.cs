/*
 * A consumable that permanently raises one of four stats of its owner by a small random amount.
 * UseItem seeds Unity's random generator with the given seed, so the stat and amount are the same
 * for any call with that seed. It applies the stat and shows a localized tip only to the
 * controlling client. It then restores the previous random state and attaches the matching effect
 * under the owner's noumenon child.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using InControl;
using System;
using Random = UnityEngine.Random;

namespace Solvenex
{
    public class SoulsCrystal : Props
    {
        /// <summary>
        /// Localized tip formats keyed by game language. The text goes through string.Format with
        /// the gained value as argument {0}.
        /// </summary>
        public DictionaryOfGameLanguageAndString atk_drinkTips;
        public DictionaryOfGameLanguageAndString def_drinkTips;
        public DictionaryOfGameLanguageAndString crit_drinkTips;
        public DictionaryOfGameLanguageAndString hp_drinkTips;
        // 预制体
        public GameObject atk_effect_prefab;
        public GameObject def_effect_prefab;
        public GameObject crit_effect_prefab;
        public GameObject hp_effect_prefab;
        /// <summary>
        /// The stat chosen by the most recent UseItem.
        /// </summary>
        private SoulsCrystalType type;

        enum SoulsCrystalType
        {
            ATK,
            DEF,
            HP,
            CRIT
        }

        protected override void Start()
        {
            base.Start();
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void UseItem(int seed)
        {
            base.UseItem(seed);

            Random.State save_state = Random.state;
            Random.InitState(seed);
            // The stat is picked uniformly from the enum's four values, so each has a one-in-four
            // chance.
            Array types = Enum.GetValues(typeof(SoulsCrystalType));
            type = (SoulsCrystalType)types.GetValue(Random.Range(0, types.Length));
            GameObject effect = null;
            int value = 0;
            // A second draw from the same seeded sequence chooses the size of the gain.
            int random = Random.Range(0, 100);
            switch (type)
            {
                case SoulsCrystalType.ATK:
                    {
                        // Rolls 0–49 give 1, 50–79 give 2 and 80–99 give 3: a 50/30/20 split.
                        if (random < 50)
                        {
                            value = 1;
                        }
                        else if (random < 80)
                        {
                            value = 2;
                        }
                        else
                        {
                            value = 3;
                        }
                        Owner.Attribute.Attack += value;
                        Owner.PickUpRectfyProper();
                        ShowDrinkTips(atk_drinkTips, value);
                        effect = atk_effect_prefab;
                        break;
                    }
                case SoulsCrystalType.DEF:
                    {
                        // Rolls 0–59 give 1 and 60–99 give 2: a 60/40 split.
                        if (random < 60)
                        {
                            value = 1;
                        }
                        else
                        {
                            value = 2;
                        }
                        Owner.Attribute.Defence += value;
                        Owner.PickUpRectfyProper();
                        ShowDrinkTips(def_drinkTips, value);
                        effect = def_effect_prefab;
                        break;
                    }
                case SoulsCrystalType.CRIT:
                    {
                        if (random < 50)
                        {
                            value = 1;
                        }
                        else if (random < 80)
                        {
                            value = 2;
                        }
                        else
                        {
                            value = 3;
                        }
                        Owner.Attribute.Critical += value;
                        Owner.PickUpRectfyProper();
                        ShowDrinkTips(crit_drinkTips, value);
                        effect = crit_effect_prefab;
                        break;
                    }

                case SoulsCrystalType.HP:
                    {
                        // Integer Range excludes its upper bound, so the gain is 3–5, 6–8 or 9–10
                        // with the same 50/30/20 split. The base HP attribute, max HP and current
                        // HP all rise by that amount.
                        if (random < 50)
                        {
                            value = Random.Range(3, 6);
                        }
                        else if (random < 80)
                        {
                            value = Random.Range(6, 9);
                        }
                        else
                        {
                            value = Random.Range(9, 11);
                        }
                        Owner.Attribute.HP += value;
                        Owner.propertiesInspector.maxHp += value;
                        Owner.propertiesInspector.CurrentHp += value;
                        Owner.PickUpRectfyProper();
                        ShowDrinkTips(hp_drinkTips, value);
                        effect = hp_effect_prefab;
                        break;
                    }
            }
            // Restored before the effect lookup, so only the draws above use the seeded sequence.
            Random.state = save_state;
            GameObject effectObj = ddSystem.effectsMgr.getEffectByName(effect.name);
            effectObj.transform.parent = Owner.transform.Find("noumenon");
            Vector3 pos = Owner.transform.position;
            // The effect is raised from the owner's world position by the noumenon's local y minus
            // BodyHeight, and moved 0.1 along z.
            pos.y += Owner.transform.Find("noumenon").localPosition.y - Owner.BodyHeight;
            pos.z += 0.1f;
            effectObj.transform.position = pos;
        }

        private void ShowDrinkTips(DictionaryOfGameLanguageAndString drink_tips, int value)
        {
            // Tips appear only on the client controlling the owner. A language with no entry logs
            // an error instead.
            if (!Owner.IsOwner)
            {
                return;
            }
            if (drink_tips.ContainsKey(GameSettingMgr.singleton.language))
            {
                string text = drink_tips[GameSettingMgr.singleton.language];
                text = string.Format(text, value);
                GameObject.Find("UI_Root").GetComponent<UIMgr>().potionTipMgr.ShowTips(Owner, text);
                return;
            }
            Debug.LogError("tip error" + transform.name);
        }
    }
}
