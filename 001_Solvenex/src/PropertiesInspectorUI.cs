/*
 * Shows a hero's statistics and equipped gear on one page of the properties panel. Init caches
 * every text field and the weapon and armour slots. Show reveals the page and calls
 * UpdateInspector, which writes the localized labels and each stat with its bonus over the hero's
 * base attribute. UpdateInspector then refreshes the gear slots and the selected gear's
 * description. HandleInput scrolls the stat list in four fixed steps or switches the highlighted
 * gear slot, and ShowSelectedItem grows the description box for long text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
namespace Solvenex
{
    public class PropertiesInspectorUI : MonoBehaviour
    {
        //显示数值type的名字
        public List<DictionaryOfGameLanguageAndString> attribute_string_list;
        //属性名和物品信息名
        private List<TextMeshProUGUI> attribute_text_list;
        private TextMeshProUGUI hp_text;
        private TextMeshProUGUI defend_text;
        private TextMeshProUGUI attack_text;
        private TextMeshProUGUI critical_text;
        private TextMeshProUGUI weapon_text;
        private TextMeshProUGUI skill_text;
        private TextMeshProUGUI cd_text;
        private TextMeshProUGUI armour_text;
        private TextMeshProUGUI speed_text;
        private UnityEngine.UI.Scrollbar scrollBar;
        /// <summary>
        /// Scroll step of the stat list, kept between 0 and 3 by HandleInput.
        /// </summary>
        private int current_row = 0;

        private RectTransform rectTransform;
        private Vector2 tar_pos = new Vector2(0f, -215f);
        private Vector2 far_pos = new Vector2(0f, 20000f);

        private TextMeshProUGUI intro_text;
        private TextMeshProUGUI item_name_text;
        private UIItemUnit weapon_unit;
        private UIItemUnit armor_unit;
        /// <summary>
        /// 1 selects the weapon slot; any other value selects the armour slot.
        /// </summary>
        private int equipSelected_index;
        private Transform selected_sprite;

        private RectTransform intro_bg;
        private RectTransform intro_text_rectTransform;
        /// <summary>
        /// Height added per estimated extra line to the description text box (fontSize) and to its
        /// background (bgSize).
        /// </summary>
        private float fontSize = 24f;
        private float bgSize = 25.5f;
        /// <summary>
        /// Box sizes used for short descriptions, and the base that long descriptions grow from.
        /// </summary>
        private Vector2 default_intro_size = new Vector2(370f, 140f);
        private Vector2 default_intro_bg_size = new Vector2(410f, 200f);

        void Awake()
        {
            
        }

        public void Init()
        {
            // Init must run before Show, UpdateInspector or HandleInput, which use these
            // references without null checks.
            scrollBar = transform.Find("Scrollbar").GetComponent<UnityEngine.UI.Scrollbar>();
            hp_text = transform.Find("scroll_rect/grid/Hp/content").GetComponent<TextMeshProUGUI>();
            attack_text = transform.Find("scroll_rect/grid/Attack/content").GetComponent<TextMeshProUGUI>();
            defend_text = transform.Find("scroll_rect/grid/Defend/content").GetComponent<TextMeshProUGUI>();
            critical_text = transform.Find("scroll_rect/grid/Critical/content").GetComponent<TextMeshProUGUI>();
            weapon_text = transform.Find("scroll_rect/grid/Weapon/content").GetComponent<TextMeshProUGUI>();
            skill_text = transform.Find("scroll_rect/grid/Skill/content").GetComponent<TextMeshProUGUI>();
            cd_text = transform.Find("scroll_rect/grid/CD/content").GetComponent<TextMeshProUGUI>();
            armour_text = transform.Find("scroll_rect/grid/Armour/content").GetComponent<TextMeshProUGUI>();
            speed_text = transform.Find("scroll_rect/grid/Speed/content").GetComponent<TextMeshProUGUI>();

            // The order here (Hp, Attack, Defend, Speed, Critical, Armour, Weapon, Skill, CD) must
            // match the order of attribute_string_list, because UpdateInspector pairs the two
            // lists by position and reads one string for each label found here.
            attribute_text_list = new List<TextMeshProUGUI>();
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Hp/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Attack/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Defend/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Speed/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Critical/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Armour/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Weapon/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/Skill/name").GetComponent<TextMeshProUGUI>());
            attribute_text_list.Add(transform.Find("scroll_rect/grid/CD/name").GetComponent<TextMeshProUGUI>());

            intro_text = transform.Find("intro_obj/intro").GetComponent<TextMeshProUGUI>();
            item_name_text = transform.Find("intro_obj/name").GetComponent<TextMeshProUGUI>();
            intro_bg = transform.Find("intro_obj/bg").GetComponent<RectTransform>();
            intro_text_rectTransform = intro_text.GetComponent<RectTransform>();

            weapon_unit = transform.Find("scroll_rect/grid/Equip/weapon").GetComponent<UIItemUnit>();
            armor_unit = transform.Find("scroll_rect/grid/Equip/armor").GetComponent<UIItemUnit>();
            weapon_unit.broadcast_obj = base.gameObject;
            armor_unit.broadcast_obj = base.gameObject;
            selected_sprite = transform.Find("scroll_rect/grid/Equip/selected_sprite");
            rectTransform = GetComponent<RectTransform>();
        }

        private void ShowSelectedItem()
        {
            UIItemUnit item = null;
            if (equipSelected_index == 1)
            {
                item = weapon_unit;
            }
            else
            {
                item = armor_unit;
            }

            // An empty gear slot clears both the name and the description.
            if (item.GetItem() != null)
            {
                string intro = item.GetItem().GetIntro().Replace("\\n", "\n");
                intro_text.text = intro.Replace("\\n", "\n");
                item_name_text.text = item.GetItem().GetItemName();
            }
            else
            {
                intro_text.text = "";
                item_name_text.text = "";
            }

            // Up to 150 characters fit the default box, or 60 characters for Simplified Chinese
            // and Japanese; the length is that of the text after line breaks are converted.
            int small_text_limit = 150;
            
            if (GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese ||
            GameSettingMgr.singleton.language == GameLanguage.Japanese)
            {
                small_text_limit = 60;
            }
            if (intro_text.text.Length > small_text_limit)
            {
                // Extra lines are estimated from the characters past the limit, at 35 per line or
                // 20 for those two languages, plus one. For example, a 200-character English text
                // gives t = 50, and 50/35 truncates to 1, so 2 lines. The background then grows to
                // 200 + 2*25.5 + 10 = 261 and the text box to 140 + 2*24 + 7 = 195.
                int t = intro_text.text.Length - small_text_limit;
                float overflow = 35f;
                if(GameSettingMgr.singleton.language == GameLanguage.SimplifiedChinese ||
                GameSettingMgr.singleton.language == GameLanguage.Japanese)
                {
                    overflow = 20f;
                }
                int line = (int)(t / overflow) + 1;
                Vector2 size = default_intro_bg_size;
                size.y += line * bgSize + 10f;
                intro_bg.sizeDelta = size;

                size = default_intro_size;
                size.y += line * fontSize + 7f;
                intro_text_rectTransform.sizeDelta = size;
            }
            else
            {
                intro_bg.sizeDelta = default_intro_bg_size;
                intro_text_rectTransform.sizeDelta = default_intro_size;
            }

            // The slot's position is read now; only the move of the highlight waits until the end
            // of the frame.
            StartCoroutine(WaitToShowSelected(item.transform.position));
        }

        private IEnumerator WaitToShowSelected(Vector3 pos)
        {
            yield return new WaitForEndOfFrame();
            selected_sprite.transform.position = pos;
        }

        private void ItemBeSelected(int selected_index)
        {
            // Selects a gear slot by number (1 is the weapon, any other value the armour) and
            // refreshes the description and highlight.
            equipSelected_index = selected_index;
            ShowSelectedItem();
        }

        public void UpdateInspector(Hero hero)
        {
            // Labels are read again in the current language on every update, so a language change
            // appears at the next refresh.
            for (int i = 0; i < attribute_text_list.Count; i++)
            {
                attribute_text_list[i].text = attribute_string_list[i][GameSettingMgr.singleton.language];
            }
            //HP
            int increase_hp = hero.propertiesInspector.maxHp - hero.Attribute.HP;
            // The bonus is max HP minus the base attribute. Positive values get a plus sign and
            // others print as they are, so a base of 100 with max 120 and current 90 reads 90 /
            // 120(+20).
            hp_text.text = hero.propertiesInspector.CurrentHp + " / " + hero.propertiesInspector.maxHp +
                (increase_hp > 0 ? "(+" + increase_hp : "(" + increase_hp) + ")";
            //ATTACK
            int increase_attack = hero.propertiesInspector.attack - hero.Attribute.Attack;
            // Missing HP as a rounded percentage, then doubled: with max 120 and current 90,
            // 30/120 is 25%, which gives +50%. It is only appended, in red, while the Sacrifice
            // daily task check returns true.
            int increase_attack_milestone = Mathf.RoundToInt((hero.propertiesInspector.maxHp - hero.propertiesInspector.CurrentHp) * 1.0f / hero.propertiesInspector.maxHp * 100) * 2;
            string increase_msg = (increase_attack > 0 ? "(+" + increase_attack : "(" + increase_attack) + ")";
            string increase_milestone_msg = "";
            if(DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Sacrifice))
            {
                increase_milestone_msg = "<color=#F11C1CFF>(+" + increase_attack_milestone + "%)</color>";
            }
            attack_text.text = hero.propertiesInspector.attack + increase_msg + increase_milestone_msg;
            //DEFEND
            int increase_defend = hero.propertiesInspector.defence - hero.Attribute.Defence;
            defend_text.text = hero.propertiesInspector.defence +
                (increase_defend > 0 ? "(+" + increase_defend : "(" + increase_defend) + ")";
            //CRITIAL
            int increase_critical = hero.propertiesInspector.critical - hero.Attribute.Critical;
            // The shown critical value is clamped to 0 through 100 but the bonus is not, so a
            // critical of 120 over a base of 20 reads 100%(+100%).
            int max_cri = hero.propertiesInspector.critical > 0 ? hero.propertiesInspector.critical : 0;
            if (max_cri > 100)
            {
                max_cri = 100;
            }
            string cri_msg = increase_critical > 0 ? "+" + increase_critical : increase_critical.ToString();
            critical_text.text = max_cri + "%(" + cri_msg + "%)";

            // The move speed factor above 1 is shown as a truncated percentage, capped at 40 but
            // with no floor: a factor of 1.55 shows +40, and 0.9 shows -10.
            int speed_factor = (int)((hero.moveSpeed_factor - 1) * 100);
            if(speed_factor > 40)
            {
                speed_factor = 40;
            }
            string speed_msg = speed_factor > 0 ? "+" + speed_factor : speed_factor.ToString();

            // Speed from equipment is the sum of the weapon and armour values, and each piece is
            // optional.
            int increased_speed = 0;
            if(null != hero.Weapon)
            {
                increased_speed += hero.Weapon.getValueForAttrType(Equipment.EquipAttributeType.Speed, false, true);
            }
            if(null != hero.Armor)
            {
                increased_speed += hero.Armor.getValueForAttrType(Equipment.EquipAttributeType.Speed, false, true);
            }
            string speed_equip_msg = increased_speed > 0 ? "+" + increased_speed : increased_speed.ToString();
            // Displayed speed is MoveSpeed times 10 rounded up, so a MoveSpeed of 5.03 shows as
            // 51.
            speed_text.text = Mathf.CeilToInt(hero.MoveSpeed * 10) + "("+ speed_equip_msg + ")(" + speed_msg + "%)";

            if (hero.Weapon != null)
            {
                weapon_text.text = hero.Weapon.GetItemName();
            }
            else
            {
                weapon_text.text = "";
            }
            if (hero.Armor != null)
            {
                armour_text.text = hero.Armor.GetItemName();
            }
            else
            {
                armour_text.text = "";
            }
            if (hero.Skill != null)
            {
                skill_text.text = hero.Skill.GetSkillName;
            }
            else
            {
                skill_text.text = "";
            }
            if (hero.Skill != null)
            {
                string str = "";
                // Charge types other than Time and Damage leave the value empty, so only the
                // reduction part is shown.
                switch (hero.Skill.chargeType)
                {
                    case ActionInfo.ChargeType.Time:
                        str = hero.Skill.MaxChargeValue + " s";
                        break;
                    case ActionInfo.ChargeType.Damage:
                        str = hero.Skill.MaxChargeValue + " damage";
                        break;
                }
                // The cooldown reduction is always written with a leading minus, even when it is
                // zero.
                cd_text.text = str + "(-" + hero.CD_Reduction + "%)";
            }
            else
            {
                cd_text.text = "";
            }

            // Gear slots always get a count of 1. ShowSelectedItem then refreshes the description
            // for whichever slot is selected.
            weapon_unit.SetItem(hero.Weapon, 1);
            armor_unit.SetItem(hero.Armor, 1);
            ShowSelectedItem();
        }

        public void HandleInput(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Up:
                    // Rows 0 to 3 map to scrollbar values 1, 2/3, 1/3 and 0.
                    current_row--;
                    if (current_row < 0)
                    {
                        current_row = 0;
                    }
                    
                        scrollBar.value = 1f - (float)current_row / 3f;
                    break;
                case InputController.KeyType.Down:
                    current_row++;
                    if (current_row > 3)
                    {
                        current_row = 3;
                    }
                    scrollBar.value = 1f - (float)current_row / 3f;
                    break;
                case InputController.KeyType.Left:
                    // Left and Right both toggle between the two gear slots; Left turns any
                    // non-zero value into 0.
                    if(equipSelected_index == 0)
                    {
                        equipSelected_index = 1;
                    }
                    else
                    {
                        equipSelected_index = 0;
                    }
                    ShowSelectedItem();
                    break;
                case InputController.KeyType.Right:
                    equipSelected_index = (equipSelected_index + 1) % 2;
                    ShowSelectedItem();
                    break;
            }
        }

        public void Show(Hero h)
        {
            // Activation comes first because UpdateInspector ends in ShowSelectedItem, which
            // starts a coroutine, and Unity does not start coroutines on an inactive object.
            this.gameObject.SetActive(true);
            rectTransform.anchoredPosition = tar_pos;
            UpdateInspector(h);
        }

        public void Hide()
        {
            // As in the item page, hiding both deactivates the page and parks it far off at
            // far_pos.
            this.gameObject.SetActive(false);
            rectTransform.anchoredPosition = far_pos;
        }
    }
}
