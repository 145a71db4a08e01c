/*
 * Shows one prompt box for a hero standing at something usable: a title, intro text, a localized
 * action word, the button to press and, for equipment, a stat comparison against what the hero
 * already wears. Start caches the child widgets, builds the localized action list and deactivates
 * the object. ShowTip then activates and fills the box, and ShowCompareBox or ShowHad may add to
 * it afterwards, because ShowTip hides both of those parts. HideTip hides the box only for the
 * hero that owns it, and it does so after a half-second coroutine; a ShowTip during that wait sets
 * m_isHide back to false, so the box stays visible. HideTipSoon hides the box at once.
 */
using OPS.Obfuscator.Attribute;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class TipBox : MonoBehaviour
    {
        /// <summary>
        /// The int value of each member indexes action_list. The order PickUp, Buy, Use, Help must
        /// therefore match the order of the Add calls in InitTextStr.
        /// </summary>
        public enum TipsType
        {
            PickUp, Buy, Use, Help
        }

        /// <summary>
        /// farPos is the off-screen parking spot used whenever the box is hidden. tarPos is the
        /// on-screen spot that ShowTip moves the box to.
        /// </summary>
        private Vector3 farPos = new Vector3(-5000, 0, 0);
        private Vector3 tarPos = new Vector3(0, -400, 0);

        private TextMeshProUGUI contentText;
        private TextMeshProUGUI nameText;

        private TextMeshProUGUI tipText_1;
        private TextMeshProUGUI tipsText;

        private Image indexImage;

        /// <summary>
        /// Optional key_image child. It stays null when the prefab has no such child, and ShowTip
        /// then skips the key icon.
        /// </summary>
        private Transform buttom;

        /// <summary>
        /// Indexed first by (int)TipsType and then by the current language. For example, Buy gives
        /// buy_str[language].
        /// </summary>
        private List<DictionaryOfGameLanguageAndString> action_list;

        private DDSystem ddSystem;

        private Transform compare_box;
        private TextMeshProUGUI hp_text;
        private TextMeshProUGUI atk_text;
        private TextMeshProUGUI def_text;
        private TextMeshProUGUI speed_text;
        private TextMeshProUGUI critical_text;
        private TextMeshProUGUI cd_text;
        private TextMeshProUGUI had_text;

        /// <summary>
        /// Colors for the comparison rows: a gain, a loss and no change.
        /// </summary>
        private Color up_color = new Color(0f, 0.862f, 0);
        private Color down_color = new Color(0.945f, 0.11f, 0.11f);
        private Color normal_color = new Color(0.698f, 0.698f, 0.698f);

        /// <summary>
        /// The hero the box is currently shown for. While it is set, HideTip calls from any other
        /// hero are ignored. HideTip clears it.
        /// </summary>
        private Hero owner;

        /// <summary>
        /// Indexed by owner.PlayerIndex, so it needs an entry for every player index that can show
        /// a tip.
        /// </summary>
        public List<Sprite> index_sprite_list;
        /// <summary>
        /// When true, the intro text area is set to 320x160 for a plain tip and narrowed to 240x160
        /// when the compare box is shown.
        /// </summary>
        public bool isNeedResetInfoSize;

        /// <summary>
        /// The children tip_1, tip and key_image are checked before use. Every other child lookup
        /// assumes the child exists. ShowTip and ShowCompareBox rely on the references cached here,
        /// so Start must have run before either is called.
        /// </summary>
        private void Start()
        {
            contentText = transform.Find("intro").GetComponent<TextMeshProUGUI>();
            nameText = transform.Find("name").GetComponent<TextMeshProUGUI>();
            if (transform.Find("tip_1") != null)
            {
                tipText_1 = transform.Find("tip_1").GetComponent<TextMeshProUGUI>();
            }
            if (transform.Find("tip") != null)
            {
                tipsText = transform.Find("tip").GetComponent<TextMeshProUGUI>();
            }
            if (transform.Find("key_image") != null)
            {
                buttom = transform.Find("key_image");
            }
            indexImage = transform.Find("index_image").GetComponent<Image>();

            had_text = transform.Find("had_text").GetComponent<TextMeshProUGUI>();

            compare_box = transform.Find("CompareBox");
            hp_text = transform.Find("CompareBox/Hp/content").GetComponent<TextMeshProUGUI>();
            atk_text = transform.Find("CompareBox/Atk/content").GetComponent<TextMeshProUGUI>();
            def_text = transform.Find("CompareBox/Def/content").GetComponent<TextMeshProUGUI>();
            speed_text = transform.Find("CompareBox/Speed/content").GetComponent<TextMeshProUGUI>();
            critical_text = transform.Find("CompareBox/Critical/content").GetComponent<TextMeshProUGUI>();
            cd_text = transform.Find("CompareBox/CD/content").GetComponent<TextMeshProUGUI>();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            m_isHide = true;

            InitTextStr();

            // Creating an unstarted Hide enumerator means HideTip always has one to pass to
            // StopCoroutine, even on its first call.
            hideTipsIenumerator = Hide();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The isInitTextStr flag makes repeated calls return early instead of rebuilding the list.
        /// </summary>
        private void InitTextStr()
        {
            if (isInitTextStr)
            {
                return;
            }
            isInitTextStr = true;

            action_list = new List<DictionaryOfGameLanguageAndString>();  //初始化列表
            action_list.Add(UITextCtrl.Instance.pick_str);
            action_list.Add(UITextCtrl.Instance.buy_str);
            action_list.Add(UITextCtrl.Instance.use_str);
            action_list.Add(UITextCtrl.Instance.help_str);
        }

        /// <summary>
        /// Two-character "\n" sequences in content become real line breaks, so "A\nB" shows on two
        /// lines. Clearing m_isHide makes any pending Hide coroutine leave the box visible.
        /// had_text starts disabled on every show, so ShowHad must follow this call.
        /// </summary>
        public void ShowTip(string name, string content, TipsType type, Hero h)
        {
            gameObject.SetActive(true);
            owner = h;

            nameText.text = name;
            // 把换行符转义
            string r_str = content.Replace("\\n", "\n");
            contentText.text = r_str;

            m_isHide = false;
            had_text.enabled = false;

            // The player badge appears only when the hero has an index other than -1 and the game
            // is not single-player. In every other case the badge is turned off.
            if (owner.PlayerIndex != -1)
            {
                if (GameSettingMgr.singleton.gameType != GameType.SingelPlayer)
                {
                    indexImage.enabled = true;
                    indexImage.SetNativeSize();
                    indexImage.sprite = index_sprite_list[owner.PlayerIndex];
                }
                else
                {
                    indexImage.enabled = false;
                }
            }
            else
            {
                indexImage.enabled = false;
            }

            transform.localPosition = tarPos;

            if (tipText_1 != null)
            {
                // The action word comes from the tip type, for example Use gives action_list[2] in
                // the current language.
                tipText_1.text = action_list[(int)type][GameSettingMgr.singleton.language];
            }
            if (tipsText != null)
            {
                tipsText.text = UITextCtrl.Instance.press_str[GameSettingMgr.singleton.language];
            }
            // The key icon always shows the binding for KeyType.PickUp, whatever the tip type. It
            // shows the joystick binding or the keyboard binding depending on the owner's input.
            if (buttom != null)
            {
                if (owner.isUseJoystick)
                {
                    buttom.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetJoystickInfo(InputController.KeyType.PickUp));
                }
                else
                {
                    buttom.GetComponent<KeySpriteUI>().SetInfo(ddSystem.inputMapping.GetKeyInfo(InputController.KeyType.PickUp));
                }
            }

            // Hides any comparison left from the previous item. ShowCompareBox shows it again when
            // it is needed.
            compare_box.gameObject.SetActive(false);

            if(isNeedResetInfoSize)
            {
                contentText.rectTransform.sizeDelta = new Vector2(320, 160);
            }
        }

        /// <summary>
        /// For each of six stats, computes the gain from switching to equip. That is equip's value,
        /// plus its weapon extras if it is a weapon, minus the same for the item in the matching
        /// slot. ARMOR is compared with h.Armor, and every other type is compared with h.Weapon.
        /// For example, a new weapon with attack 12 against a current weapon with attack 8, with no
        /// extras, shows "+4" in green.
        /// </summary>
        public void ShowCompareBox(Hero h, Equipment equip)
        {
            compare_box.gameObject.SetActive(true);
            // equip.Owner is set to h while the values below are read, and set back to null before
            // the text is written.
            equip.Owner = h;

            Equipment compare_equip = null;
            if (equip.type == Equipment.EquipType.ARMOR)
            {
                compare_equip = h.Armor;
            }
            else
            {
                compare_equip = h.Weapon;
            }
            int hp_price = equip.getValueForAttrType(Equipment.EquipAttributeType.HP, false, true);
            int atk_price = equip.getValueForAttrType(Equipment.EquipAttributeType.ATTACK, false, true);
            int def_price = equip.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE, false, true);
            int critical_price = equip.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL, false, true);
            int cd_price = equip.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD, false, true);
            float speed_price = equip.getValueForAttrType(Equipment.EquipAttributeType.Speed, false, true);

            // A weapon's extra attributes are worked out against the hero's currently equipped
            // weapon and armor.
            if (equip.type == Equipment.EquipType.WEAPON)
            {
                hp_price += equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.HP, h.Weapon, h.Armor);
                atk_price += equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.ATTACK, h.Weapon, h.Armor);
                def_price += equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.DEFENCE, h.Weapon, h.Armor);
                critical_price += equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.CRITICAL, h.Weapon, h.Armor);
                cd_price += equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.ReductionOfCD, h.Weapon, h.Armor);
                speed_price += equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.Speed, h.Weapon, h.Armor);
            }

            // With nothing equipped in that slot, each delta is simply the new item's own value.
            if (compare_equip != null)
            {
                hp_price -= compare_equip.getValueForAttrType(Equipment.EquipAttributeType.HP, false, true);
                atk_price -= compare_equip.getValueForAttrType(Equipment.EquipAttributeType.ATTACK, false, true);
                def_price -= compare_equip.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE, false, true);
                critical_price -= compare_equip.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL, false, true);
                cd_price -= compare_equip.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD, false, true);
                speed_price -= compare_equip.getValueForAttrType(Equipment.EquipAttributeType.Speed, false, true);

                if (compare_equip.type == Equipment.EquipType.WEAPON)
                {
                    hp_price -= compare_equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.HP, h.Weapon, h.Armor);
                    atk_price -= compare_equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.ATTACK, h.Weapon, h.Armor);
                    def_price -= compare_equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.DEFENCE, h.Weapon, h.Armor);
                    critical_price -= compare_equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.CRITICAL, h.Weapon, h.Armor);
                    cd_price -= compare_equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.ReductionOfCD, h.Weapon, h.Armor);
                    speed_price -= compare_equip.GetWeaponAdditionAttributes(Equipment.EquipAttributeType.Speed, h.Weapon, h.Armor);
                }
            }

            // For armor, the difference in the hero's armor speed is scaled by 10 and added to the
            // speed delta. A difference of 1 therefore adds 10.
            if (equip.type == Equipment.EquipType.ARMOR)
            {
                speed_price += (h.GetArmorSpeed(equip) - h.GetArmorSpeed(compare_equip)) * 10;
            }

            // Owner is cleared before the early UI work below.
            equip.Owner = null;

            if (isNeedResetInfoSize)
            {
                contentText.rectTransform.sizeDelta = new Vector2(240, 160);
            }

            // Each row follows the same rule. A positive value gets a "+" prefix and the gain
            // color. A negative value keeps its own minus sign and gets the loss color. Zero is
            // shown as "0" in gray.
            if (hp_price > 0)
            {
                hp_text.text = "+" + hp_price.ToString();
                hp_text.color = up_color;
            }
            else if(hp_price < 0)
            {
                hp_text.text = hp_price.ToString();
                hp_text.color = down_color;
            }
            else
            {
                hp_text.text = "0";
                hp_text.color = normal_color;
            }

            if (atk_price > 0)
            {
                atk_text.text = "+" + atk_price.ToString();
                atk_text.color = up_color;
            }
            else if (atk_price < 0)
            {
                atk_text.text = atk_price.ToString();
                atk_text.color = down_color;
            }
            else
            {
                atk_text.text = "0";
                atk_text.color = normal_color;
            }

            if (def_price > 0)
            { 
                def_text.text = "+" + def_price.ToString();
                def_text.color = up_color;
            }
            else if(def_price < 0)
            {
                def_text.text = def_price.ToString();
                def_text.color = down_color;
            }
            else
            {
                def_text.text = "0";
                def_text.color = normal_color;
            }

            // Critical is the same, with a "%" suffix.
            if (critical_price > 0)
            {
                critical_text.text = "+" + critical_price.ToString() + "%";
                critical_text.color = up_color;
            }
            else if(critical_price < 0)
            {
                critical_text.text = critical_price.ToString() + "%";
                critical_text.color = down_color;
            }
            else
            {
                critical_text.text = "0%";
                critical_text.color = normal_color;
            }

            // The cooldown row inverts the sign for display. A reduction delta of 5 shows as "-5%"
            // in green, and -3 shows as "+3%" in red.
            if (cd_price > 0)
            {
                cd_text.text = "-" + cd_price.ToString() + "%";  // 反转
                cd_text.color = up_color;
            }
            else if(cd_price < 0)
            {
                cd_text.text = "+" + (-cd_price).ToString() + "%";
                cd_text.color = down_color;
            }
            else
            {
                cd_text.text = "0%";
                cd_text.color = normal_color;
            }

            // Speed is a float that is truncated by the int cast, so 2.7 is shown as "+2".
            if (speed_price > 0)
            {
                speed_text.text = "+" + ((int)speed_price).ToString();
                speed_text.color = up_color;
            }
            else if(speed_price < 0)
            {
                speed_text.text = ((int)speed_price).ToString();
                speed_text.color = down_color;
            }
            else
            {
                speed_text.text = "0";
                speed_text.color = normal_color;
            }

        }

        /// <summary>
        /// Only turns the owned marker on. Passing false leaves it in the disabled state that
        /// ShowTip set.
        /// </summary>
        public void ShowHad(bool isHad)
        {
            if(isHad)
            {
                had_text.enabled = true;
                had_text.text = UITextCtrl.Instance.owned_str[GameSettingMgr.singleton.language];
            }
        }

        /// <summary>
        /// True after Start and after HideTip, and false after ShowTip. HideTipSoon does not change
        /// it.
        /// </summary>
        private bool m_isHide;
        public bool IsHide
        {
            get
            {
                return m_isHide;
            }
        }

        /// <summary>
        /// A call from a hero other than the owner does nothing. When no owner is set, any hero may
        /// hide the box. An inactive box is skipped, because a coroutine cannot be started on an
        /// inactive GameObject.
        /// </summary>
        public void HideTip(Hero h)
        {
            // 判断提示正在属于此人，才关闭
            if (owner != null && owner != h)
            {
                return;
            }

            if(!gameObject.activeSelf)
            {
                return;
            }

            if (!m_isHide)
            {
                m_isHide = true;

                owner = null;

                // Stops any earlier Hide enumerator before starting a new one, so only one delayed
                // hide runs.
                StopCoroutine(hideTipsIenumerator);

                hideTipsIenumerator = Hide();

                StartCoroutine(hideTipsIenumerator);
            }
        }

        private bool isInitTextStr;
        private System.Collections.IEnumerator hideTipsIenumerator;
        /// <summary>
        /// WaitForSeconds uses scaled time, so the half-second delay stretches or stalls with
        /// Time.timeScale. The box is parked only if no ShowTip arrived during the wait.
        /// </summary>
        private System.Collections.IEnumerator Hide()
        {
            yield return new WaitForSeconds(0.5f);

            if (m_isHide)
            {
                transform.localPosition = farPos;
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides at once without touching m_isHide or owner.
        /// </summary>
        public void HideTipSoon()
        {
            transform.localPosition = farPos;
            gameObject.SetActive(false);
        }
    }
}
