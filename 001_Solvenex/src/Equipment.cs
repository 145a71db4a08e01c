/*
 * Defines an equippable item whose random extras are derived on each client from the shared
 * Sync_Seed. Once Update sees a nonzero seed it calls InitAttribute, which reseeds
 * UnityEngine.Random, rolls at most one rarity attribute from AttributesMgr, picks and attaches a
 * skill component for weapons, then restores the generator's earlier state. Stats are read through
 * getValueForAttrType, which totals basic, appended, armor-weapon bonus, enchant and affix values.
 * Enchanting stores only an index into the enchant pool and resolves it to the pool's own entry.
 * The intro methods turn the same attributes into localized, color-tagged text.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon;
using System;

namespace Solvenex
{
    public class Equipment : Item
    {
        public enum EquipType
        {
            WEAPON, ARMOR
        }//end enum

        public enum EquipCategory
        {
            TWO_HANDED_MELEE, SINGLE_HANDED_MELEE, STAFF, LIGHT, NORMAL, HEAVY, GUN, SPEAR,Dual_Sword,Bow
        }

        public enum EquipAttributeType
        {//词条类型
            ATTACK, DEFENCE, HP, CRITICAL, ReductionOfCD, Speed,AnimSpeed
        }

        /// <summary>
        /// One stat modifier: the stat type it affects and a signed amount that is summed into that
        /// stat's total.
        /// </summary>
        [Serializable]
        public class EquipAttribute
        {  //词条类
            public EquipAttributeType type;
            public int value;
            public string reserve;
            [HideInInspector]
            public int index;
            /// <summary>
            /// Appended attributes are stored as these clones, so changes to them do not reach the
            /// pool entries in AttributesMgr; index is not carried over and stays 0.
            /// </summary>
            public EquipAttribute clone()
            {
                return new EquipAttribute()
                {
                    type = this.type,
                    value = this.value,
                    reserve = this.reserve
                };
            }
        }

        public EquipType type;
        public EquipCategory category;

        [HideInInspector]
        public GameObject main_hand_prefab;
        [HideInInspector]
        public GameObject off_hand_prefab;
        [HideInInspector]
        public Sprite helmet_sprite;
        [HideInInspector]
        public Sprite helmetBack_sprite;
        [HideInInspector]
        public GameObject head_spEffect;
        [HideInInspector]
        public Sprite haircut_sprite;
        [HideInInspector]
        public Sprite clothes_sprite;
        [HideInInspector]
        public Sprite shoulder_sprite;
        [HideInInspector]
        public Sprite glove_sprite;
        [HideInInspector]
        public Sprite shoes_sprite;
        [HideInInspector]
        public GameObject foot_effect;
        public string reserve;

        [HideInInspector]
        public string skill = " ";

        public List<EquipAttribute> basicAttributes;
        /// <summary>
        /// basicAttributes always count, while these count only on armor whose owner wields a
        /// weapon with a category listed in weaponCategory_of_additionAttributes.
        /// </summary>
        public List<EquipAttribute> weaponAdditionAttributes;
        public List<EquipCategory> weaponCategory_of_additionAttributes;
        /// <summary>
        /// Filled by InitAttribute and holds at most one entry after a roll; it is created in the
        /// constructor, so the intro and stat methods can iterate it directly.
        /// </summary>
        List<EquipAttribute> appendAttributes;
        /// <summary>
        /// Percent weights for the three rarity tiers: together they choose the tier, then the
        /// chosen tier's own value is the percent chance that an attribute is actually added.
        /// </summary>
        [Range(0, 100)]
        public int appendRandomAttr1 = 0;
        [Range(0, 100)]
        public int appendRandomAttr2 = 0;
        [Range(0, 100)]
        public int appendRandomAttr3 = 0;
        /// <summary>
        /// -1 means not enchanted; any other value is an index into
        /// AttributesMgr.attribute_enchant.
        /// </summary>
        int enchant_attribute_index = -1;
        public int EnchantAttributeIndex
        {
            get
            {
                return enchant_attribute_index;
            }
            set
            {
                enchant_attribute_index = value;
                // Any index other than -1 is resolved immediately, so enchantAttribute is the
                // pool's own object rather than a clone; the system object is looked up only when
                // no DDSystem is cached yet.
                if (enchant_attribute_index != -1)
                {
                    if (ddSystem == null)
                    {
                        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
                    }
                    enchantAttribute = ddSystem.attrsMgr.GetAttrEnchantByIndex(enchant_attribute_index);
                }
            }
        }
        EquipAttribute enchantAttribute;

        [HideInInspector]
        public GameObject fly_prefab;
        [HideInInspector]
        public GameObject special_fly_prefab;

        [HideInInspector]
        public bool isRandomSkill = false;

        private bool isInit = false;
        public bool IsInit
        {
            get
            {
                return isInit;
            }
        }

        public bool isCanDrop = true;

        public DictionaryOfGameLanguageAndString manual_intor;
        /// <summary>
        /// Returns the text for the current game language with literal backslash-n sequences turned
        /// into line breaks, or an empty string when no text is configured.
        /// </summary>
        public string GetManualIntro()
        {
            if (manual_intor.Count >0)
            {
                return manual_intor[GameSettingMgr.singleton.language].Replace("\\n","\n");
            }
            return "";

        }

        public int reward_id = 0;





        public Equipment()
        {
            enchantAttribute = null;
            appendAttributes = new List<EquipAttribute>();
        }

        protected override void Start()
        {
            base.Start();
            PickUpOrder = ItemPickUpOrder.Equip;
            ddSystem.equipMgr.AddSpwanEquip(this.itemName);



        }

        protected override void Update()
        {
            if (!photonView.isActived) { return; }
            base.Update();

            // A Sync_Seed of 0 counts as not yet received, so attributes are built on the first
            // active frame that has a seed; isInit stops this from repeating.
            if (!isInit && Sync_Seed != 0)
            {

                InitAttribute();
            }
        }

        public ActionInfo AttachedSkill { get; protected set; }


        public override bool PickUpOnLocal(int player_id)
        {
            if (!base.PickUpOnLocal(player_id))
            {
                return false;
            }
            ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_equip.ToString(), false, false, true);
            return true;
        }

        private void InitAttribute()
        {
            // Set before anything else, so Update will not call this method again even if a later
            // step throws.
            isInit = true;
            // Saves the global generator state and reseeds it with Sync_Seed, so every client
            // holding the same seed rolls the same tier, attribute and skill; the state is
            // restored at the end for other users of UnityEngine.Random.
            UnityEngine.Random.State rand_state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(Sync_Seed);

            if (ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            AttributesMgr mgr = ddSystem.attrsMgr;

            appendAttributes.Clear();
            // Example with weights 20, 10 and 0: the total is 30 and rareKindIndex runs from 0 to
            // 29. Values 0 to 19 pick tier 1, which then adds an attribute only if a roll from 0
            // to 99 is below 20. If all weights are 0, Range(0, 0) returns 0, the else branch
            // runs, and the roll against 0 adds nothing.
            int totalAttrRateMax = this.appendRandomAttr1 + this.appendRandomAttr2 + this.appendRandomAttr3;
            int rareKindIndex = UnityEngine.Random.Range(0, totalAttrRateMax);
            if (rareKindIndex < appendRandomAttr1)
            {
                if (UnityEngine.Random.Range(0, 100) < appendRandomAttr1)
                {
                    EquipAttribute attribute = mgr.getRandomAttrRare1();
                    appendAttributes.Add(attribute.clone());
                }
            }
            else if (rareKindIndex < appendRandomAttr1 + appendRandomAttr2)
            {
                if (UnityEngine.Random.Range(0, 100) < appendRandomAttr2)
                {
                    EquipAttribute attribute = mgr.getRandomAttrRare2();
                    appendAttributes.Add(attribute.clone());
                }
            }
            else
            {
                if (UnityEngine.Random.Range(0, 100) < appendRandomAttr3)
                {
                    EquipAttribute attribute = mgr.getRandomAttrRare3();
                    appendAttributes.Add(attribute.clone());
                }
            }
            //InitAttachedSkill
            if (type == EquipType.WEAPON)
            {
                // Skills for this weapon's category; the chosen skill name is also matched against
                // this unfiltered list below.
                List<ActionInfo> existingSkills = ddSystem.actionMgr.GetSkillListByType(category);

                if (isRandomSkill)
                {
                    // Filters a copy, so the category list itself keeps every entry; names
                    // containing any of the listed substrings are never picked at random.
                    List<ActionInfo> skilllist = new List<ActionInfo>(existingSkills);
                    for (int i = skilllist.Count - 1; i >= 0; i--)
                    {
                        if (skilllist[i].name.Contains("Transform") || skilllist[i].name.Contains("Divider") || skilllist[i].name.Contains("Thrower") || skilllist[i].name.Contains("Summon_SoulSpider")
                            || skilllist[i].name.Contains("banana") || skilllist[i].name.Contains("Banana") || skilllist[i].name.Contains("skull")|| skilllist[i].name.Contains("Skull"))
                        {
                            skilllist.RemoveAt(i);
                        }
                    }
                    if (skilllist != null && skilllist.Count > 0)
                    {
                        // Reseeds with Sync_Seed % 10, so the skill choice depends only on that
                        // remainder and the filtered list, not on the earlier rolls.
                        UnityEngine.Random.InitState(Sync_Seed % 10);
                        int index = UnityEngine.Random.Range(0, skilllist.Count);
                        ActionInfo actionInfo = skilllist[index];
                        skill = actionInfo.gameObject.name;
                    }
                }


                // A single space marks no skill. A named skill is attached as a new ActionInfo
                // cloned from the first matching category entry; a name with no match attaches
                // nothing.
                if (skill != " ")
                {
                    foreach (ActionInfo actionInfo in existingSkills)
                    {
                        if (actionInfo.name.Equals(skill))
                        {
                            this.AttachedSkill = this.gameObject.AddComponent<ActionInfo>();
                            this.AttachedSkill.Clone(actionInfo, true);
                            break;
                        }
                    }
                }
            }



            UnityEngine.Random.state = rand_state;
        }

        /// <summary>
        /// Clears the rolled attribute, removes the ActionInfo component, and rolls again from the
        /// same Sync_Seed.
        /// </summary>
        public void ReInitAttribute()
        {
            this.appendAttributes.Clear();
            UnityEngine.Object.Destroy(this.GetComponent<ActionInfo>());
            InitAttribute();
        }

        /// <summary>
        /// Attaches the skill named in skill the same way InitAttribute does, but with no random
        /// roll and without setting AttachedSkill; it always looks up the system object again.
        /// </summary>
        public void InitSkill()
        {
            if (skill != " ")
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
                List<ActionInfo> existingSkills = ddSystem.actionMgr.GetSkillListByType(category);
                foreach (ActionInfo actionInfo in existingSkills)
                {
                    if (actionInfo.name.Equals(skill))
                    {
                        var skillinfo = this.gameObject.AddComponent<ActionInfo>();
                        skillinfo.Clone(actionInfo, true);
                        break;
                    }
                }
            }
        }

        public override void UseItem(int seed)
        {
            base.UseItem(seed);
            switch (type)
            {
                case EquipType.WEAPON:
                    Owner.ChangeWeapon(this);
                    break;
                case EquipType.ARMOR:
                    Owner.ChangeArmor(this);
                    break;
            }
        }

        /// <summary>
        /// Passes the appended attributes plus any current enchant as exclusions, so the new
        /// enchant differs in type from all of them; the EnchantAttributeIndex setter then resolves
        /// the index.
        /// </summary>
        public void EnchantEquip()
        {
            List<EquipAttribute> attrList = new List<EquipAttribute>(appendAttributes);
            if (enchantAttribute != null)
            {
                attrList.Add(enchantAttribute);
            }
            int index = ddSystem.attrsMgr.getRandomAttrEnchantIndexExcept(attrList);
            this.EnchantAttributeIndex = index;

        }

        /// <summary>
        /// Writes each appended attribute as its localized name, a sign and the value, followed by
        /// three spaces. ReductionOfCD flips the sign: value 10 shows as -10% and -5 as +5%.
        /// CRITICAL shows +15% for 15, and a negative value keeps its own minus. Other types show
        /// no percent sign.
        /// </summary>
        public string GetAppendAttributeIntro()
        {
            GameLanguage lang = GameSettingMgr.singleton.language;
            string intro = "";
            foreach (EquipAttribute attribute in appendAttributes)
            {
                if (attribute.type== EquipAttributeType.ReductionOfCD)
                {
                    intro += ddSystem.equipMgr.attributeTypeNameList[(int)attribute.type][lang] + (attribute.value > 0 ? "-" : "+") + Mathf.Abs(attribute.value) + "%";
                }
                else if (attribute.type == EquipAttributeType.CRITICAL)
                {
                    intro += ddSystem.equipMgr.attributeTypeNameList[(int)attribute.type][lang] + (attribute.value > 0 ? "+" : "") + attribute.value + "%";
                }
                else
                {
                    intro += ddSystem.equipMgr.attributeTypeNameList[(int)attribute.type][lang] + (attribute.value > 0 ? "+" : "") + attribute.value;
                }
                intro += "   ";
            }

            return intro;
        }
        /// <summary>
        /// Uses the same formatting as GetAppendAttributeIntro for the single enchant attribute,
        /// without trailing spaces; returns an empty string when no enchant attribute is set.
        /// </summary>
        public string GetEnchantAttributeIntro()
        {
            GameLanguage lang = GameSettingMgr.singleton.language;
            string intro = "";
            if (enchantAttribute != null)
            {
                if (enchantAttribute.type == EquipAttributeType.ReductionOfCD)
                {
                    intro += ddSystem.equipMgr.attributeTypeNameList[(int)enchantAttribute.type][lang] + (enchantAttribute.value > 0 ? "-" : "+") + Mathf.Abs(enchantAttribute.value) + "%";
                }
                else if (enchantAttribute.type == EquipAttributeType.CRITICAL)
                {
                    intro += ddSystem.equipMgr.attributeTypeNameList[(int)enchantAttribute.type][lang] + (enchantAttribute.value > 0 ? "+" : "") + enchantAttribute.value + "%";
                }
                else
                {
                    intro += ddSystem.equipMgr.attributeTypeNameList[(int)enchantAttribute.type][lang] + (enchantAttribute.value > 0 ? "+" : "") + enchantAttribute.value;
                }
            }
            return intro;
        }

        public override string GetIntro(Hero hero = null)
        {
            GameLanguage lang = GameSettingMgr.singleton.language;
            // The base intro serves as a format string: when an ActionInfo component is present,
            // its skill name fills the {0} placeholder.
            string thisintro = base.GetIntro() + "\n";

            if (this.GetComponent<ActionInfo>() != null)
            {
                thisintro = string.Format(thisintro, this.GetComponent<ActionInfo>().GetSkillName);
            }

            string appendStatusInfo = "";
            if (appendAttributes.Count > 0)
            {
                appendStatusInfo += "<color=yellow>" + ddSystem.equipMgr.appendAttributeIntro[lang];
                appendStatusInfo += GetAppendAttributeIntro();
                appendStatusInfo += "</color>";
            }

            string enchantAtr = "";
            if (this.enchant_attribute_index != -1)
            {
                enchantAtr += "<color=purple>";
                enchantAtr += GetEnchantAttributeIntro();
                enchantAtr += "</color>\n";
            }

            return thisintro + appendStatusInfo+ enchantAtr;
        }


        /// <summary>
        /// Sums each source of the given stat: basic attributes, appended attributes, the armor's
        /// weapon-category bonus, the enchant and, if isUseAffix is true, the affix. Example: basic
        /// ATTACK 10, appended ATTACK 3 and enchant ATTACK 2 with no affix give 15. Every matching
        /// entry in a list is added, not just the first.
        /// </summary>
        public int getValueForAttrType(EquipAttributeType type, bool isUseSpAffix = false, bool isUseAffix = true)
        {
            int value = 0;
            foreach (EquipAttribute attribute in basicAttributes)
            {
                if (attribute.type == type)
                {
                    value += attribute.value;
                }
            }
            foreach (EquipAttribute attribute in appendAttributes)
            {
                if (attribute.type == type)
                {
                    value += attribute.value;
                }
            }
            // The category bonus applies only to armor, and only while the owner's current weapon
            // has a category listed in weaponCategory_of_additionAttributes.
            if (this.type == EquipType.ARMOR)
            {
                if (Owner != null)
                {
                    if (Owner.Weapon != null)
                    {
                        if (weaponCategory_of_additionAttributes.Contains(Owner.Weapon.category))
                        {
                            foreach (EquipAttribute attribute in this.weaponAdditionAttributes)
                            {
                                if (attribute.type == type)
                                {
                                    value += attribute.value;
                                }
                            }
                        }
                    }
                }
            }

            if (enchantAttribute != null)
            {
                if (enchantAttribute.type == type)
                {
                    value += enchantAttribute.value;
                }
            }

            if (isUseAffix) {
				value += getValueForAttrType_Affix (type,isUseSpAffix);
			}
            return value;
        }

        /// <summary>
        /// Returns the category bonus between a weapon and an armor piece from either side: called
        /// on a weapon it reads the given armor's lists, and called on armor it reads its own lists
        /// against the given weapon. It returns only the first matching value, and 0 when the other
        /// piece is null or its category is not listed.
        /// </summary>
        public int GetWeaponAdditionAttributes(EquipAttributeType type,Equipment weapon,Equipment armor)
        {
            if (this.type==EquipType.WEAPON)
            {
                if (armor == null) return 0;
                if (armor.weaponCategory_of_additionAttributes.Contains(this.category))
                {
                    foreach (EquipAttribute attribute in armor.weaponAdditionAttributes)
                    {
                        if (attribute.type == type)
                        {
                            return attribute.value;
                        }
                    }
                }
            }
            else
            {
                if (weapon == null) return 0;
                if (weaponCategory_of_additionAttributes.Contains(weapon.category))
                {
                    foreach (EquipAttribute attribute in weaponAdditionAttributes)
                    {
                        if (attribute.type == type)
                        {
                            return attribute.value;
                        }
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Affix values count only in PVE mode and only when an affix is set; armor ignores its
        /// affix when isUseSpAffix is true.
        /// </summary>
        public int getValueForAttrType_Affix(EquipAttributeType type,bool isUseSpAffix)
        {


            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            { return 0; }

            if (this.affixAttribute != null)
            {
                if (this.affixAttribute.type == type && CanUseAffix(isUseSpAffix))
                {
                    return this.affixAttribute.value;
                }
            }

            return 0;
        }

        bool CanUseAffix(bool isUseSpAffix)
        {
            if (this.type == EquipType.ARMOR && isUseSpAffix)
            {
                return false;
            }

            return true;
        }

        EquipAttribute affixAttribute;

    }//end class Equipment
}
