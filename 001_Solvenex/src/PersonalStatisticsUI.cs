/*
 * Fills one per-player statistics panel. It looks up its value and label texts by child path,
 * writes the counts from a stored PersonalStatisticsData record or from an underscore-separated
 * string, and sets the labels in the current language. SetPersonalData must be given a non-null
 * record before Show, because Show reads every count from that record without a check. SetData
 * instead depends on the value texts already found in Awake or Show. Hide parks the panel off
 * screen and deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Solvenex {
    public class PersonalStatisticsUI : MonoBehaviour {
        public int chara_index;
        /// <summary>
        /// Set only through SetPersonalData, so it stays null until a non-null record arrives; Show
        /// dereferences it without checking.
        /// </summary>
        private StatisticsData.PersonalStatisticsData _personalStatisticsData;
        TextMeshProUGUI kill_monster_num_text;
        TextMeshProUGUI money_text;
        TextMeshProUGUI souls_text;
        TextMeshProUGUI damage_text;
        TextMeshProUGUI received_damage_text;
        TextMeshProUGUI time_text;
        Image nightmare_image;
        Image index_image;
        List<TextMeshProUGUI> name_text_list;

        void Awake() {
            // Each value text sits under a parent of the same name, for example
            // kill_monster/kill_monster, and the null checks keep any reference that is already
            // set.
            if (kill_monster_num_text == null ) {
                kill_monster_num_text = transform.Find("kill_monster/kill_monster").GetComponent<TextMeshProUGUI>();
            }
            if (money_text == null) {
                money_text = transform.Find("money/money").GetComponent<TextMeshProUGUI>();
            }
            if (souls_text == null ) {
                souls_text = transform.Find("souls/souls").GetComponent<TextMeshProUGUI>();
            }
            if (damage_text == null ) {
                damage_text = transform.Find("damage/damage").GetComponent<TextMeshProUGUI>();
            }
            if (received_damage_text == null ) {
                received_damage_text = transform.Find("received_damage/received_damage").GetComponent<TextMeshProUGUI>();
            }
            if (time_text == null ) {
                time_text = transform.Find("time/time").GetComponent<TextMeshProUGUI>();
            }
        }

        public void HideIndexImage() {
            // The Image is looked up on every call, and only that component is disabled, so the
            // object and its children stay active.
            this.index_image = transform.Find("index_image").GetComponent<Image>();
            this.index_image.enabled = false;
        }

        public void SetPersonalData(StatisticsData.PersonalStatisticsData data ) {
            // A null argument is ignored, so the panel keeps whatever record it already had.
            if ( data != null ) {
                this._personalStatisticsData = data;
            }
        }

        public  void Show(Vector3 pos,bool isNightmareMode = false) {
            gameObject.SetActive(true);
            transform.localPosition = pos;
            // These lookups repeat the ones in Awake and fill any reference that is still null
            // when Show runs.
            if (kill_monster_num_text == null) {
                kill_monster_num_text = transform.Find("kill_monster/kill_monster").GetComponent<TextMeshProUGUI>();
            }
            if (money_text == null) {
                money_text = transform.Find("money/money").GetComponent<TextMeshProUGUI>();
            }
            if (souls_text == null) {
                souls_text = transform.Find("souls/souls").GetComponent<TextMeshProUGUI>();
            }
            if (damage_text == null) {
                damage_text = transform.Find("damage/damage").GetComponent<TextMeshProUGUI>();
            }
            if (received_damage_text == null) {
                received_damage_text = transform.Find("received_damage/received_damage").GetComponent<TextMeshProUGUI>();
            }
            if (time_text == null) {
                time_text = transform.Find("time/time").GetComponent<TextMeshProUGUI>();
            }
            var data = _personalStatisticsData;
            kill_monster_num_text.text = data.kill_monster_num.ToString();
            money_text.text = data.pick_money.ToString();
            souls_text.text = data.pick_soul.ToString();
            damage_text.text = data.total_damage.ToString();
            received_damage_text.text = data.received_damage.ToString();
            // Time is not taken from the per-player record, so every panel shows the same total
            // from StatisticsData.Instance.
            time_text.text = StatisticsData.Instance.GetTotalTimeString();

            // The label list is rebuilt on each Show. Indexes 0 to 5 below rely on this order:
            // kill, money, souls, damage, received damage, time.
            name_text_list = new List<TextMeshProUGUI>();
            name_text_list.Add(transform.Find("kill_monster/kill_monster_text").GetComponent<TextMeshProUGUI>());
            name_text_list.Add(transform.Find("money/money_text").GetComponent<TextMeshProUGUI>());
            name_text_list.Add(transform.Find("souls/souls_text").GetComponent<TextMeshProUGUI>());
            name_text_list.Add(transform.Find("damage/damage_text").GetComponent<TextMeshProUGUI>());
            name_text_list.Add(transform.Find("received_damage/received_damage_text").GetComponent<TextMeshProUGUI>());
            name_text_list.Add(transform.Find("time/time_text").GetComponent<TextMeshProUGUI>());
            // Each label array is indexed by the language setting, so it needs an entry for every
            // language value.
            name_text_list[0].text = UITextCtrl.Instance.kill_monster_str[GameSettingMgr.singleton.language];
            name_text_list[1].text = UITextCtrl.Instance.gold_str[GameSettingMgr.singleton.language];
            name_text_list[2].text = UITextCtrl.Instance.souls_str[GameSettingMgr.singleton.language];
            name_text_list[3].text = UITextCtrl.Instance.total_damage_str[GameSettingMgr.singleton.language];
            name_text_list[4].text = UITextCtrl.Instance.received_damage_str[GameSettingMgr.singleton.language];
            name_text_list[5].text = UITextCtrl.Instance.time_str[GameSettingMgr.singleton.language];

            // The nightmare marker is enabled exactly when isNightmareMode is true and hidden
            // otherwise.
            nightmare_image = transform.Find("nightmare_image").GetComponent<Image>();
            if ( isNightmareMode ) {
                nightmare_image.enabled = true;
            } else {
                nightmare_image.enabled = false;
            }
        }

        public void SetData( string data_str ) {
            // Expects at least five parts in the order kill, money, souls, damage, received
            // damage. For example, 12_300_5_980_40 shows 12 kills, 300 money, 5 souls, 980 damage
            // and 40 received. Fewer parts make the indexing throw, and any extra parts are
            // ignored.
            string[] tmp = data_str.Split('_');
            kill_monster_num_text.text = tmp[0];
            money_text.text = tmp[1];
            souls_text.text = tmp[2];
            damage_text.text = tmp[3];
            received_damage_text.text = tmp[4];
            time_text.text = StatisticsData.Instance.GetTotalTimeString();
        }

        public  void Hide() {
            // Show always sets its own position, so this far-off spot only matters while the panel
            // is not being shown.
            transform.localPosition = new Vector3(-10000f, -10000f, 0f);
            gameObject.SetActive(false);
        }
    }
}
