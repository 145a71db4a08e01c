/*
 * One pooled cell of the boss list, showing a number, name and icon, or a cover and "???" for a
 * boss never killed. It reports clicks and scrolls to the object in broadcast_obj. UIBossManual
 * fills it through the three-argument SetBoss, which records the list index that MouseClick later
 * sends back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Solvenex;

namespace Solvenex
{
    public class UIBossManualUnit : MonoBehaviour, IScrollHandler
    {
        private TextMeshProUGUI name_text;
        private TextMeshProUGUI num_text;

        public Image cover_image;
        public Image icon_image;

        [System.NonSerialized]
        public GameObject broadcast_obj;

        public int iconMaxSize = 60;

        /// <summary>
        /// Starts as the sibling index and is replaced by the list index once the three-argument
        /// SetBoss runs.
        /// </summary>
        protected int real_index;

        [System.NonSerialized]
        public UIMonsterManual.MonsterInfo cur_monster;

        void Start()
        {
            real_index = transform.GetSiblingIndex();
            name_text = transform.Find("name_text").GetComponent<TextMeshProUGUI>();
            num_text = transform.Find("num_text").GetComponent<TextMeshProUGUI>();

        }

        public void SetBoss(UIMonsterManual.MonsterInfo monster_info,int killNum)
        {
            cur_monster = monster_info;
            // A null boss or zero kills hides the icon and shows "???" as the name; the number
            // text is left as it was.
            if (monster_info == null || killNum == 0)
            {
                cover_image.enabled = true;
                icon_image.enabled = false;
                name_text.text = "???";
            }
            else
            {
               
                name_text.text = monster_info.name[GameSettingMgr.singleton.language];
                icon_image.enabled = true;

                icon_image.sprite = monster_info.icon;
                icon_image.SetNativeSize();
                // Applies a 0.34 scale after native sizing, e.g. a 300-pixel sprite shows at 102.
                icon_image.transform.localScale = new Vector3(0.34f, 0.34f, 1);
             
                cover_image.enabled = false;
            }
        }

        public void SetBoss(UIMonsterManual.MonsterInfo monster_info, int child_index, int killNum)
        {
            // This can run before Start, so the text references are found here if they are still
            // unset.
            if (name_text == null)
            {
                name_text = transform.Find("name_text").GetComponent<TextMeshProUGUI>();
            }
            if (num_text == null)
            {
                num_text = transform.Find("num_text").GetComponent<TextMeshProUGUI>();
            }
            real_index = child_index;
            num_text.text = monster_info.indexStr;
            SetBoss(monster_info, killNum);
        }

        public void ResetBoss(int killNum = 0)
        {
            
            SetBoss(cur_monster,killNum);
        }

        public void MouseClick()
        {
            // Sends ItemBeSelected to broadcast_obj and all its children; nothing fails if no
            // receiver has it.
            broadcast_obj.BroadcastMessage("ItemBeSelected", real_index,SendMessageOptions.DontRequireReceiver);
        }

        public void OnScroll(PointerEventData eventData)
        {
            // Forwards the wheel delta to OnMouseScroll on broadcast_obj only.
            broadcast_obj.SendMessage("OnMouseScroll",eventData.scrollDelta,SendMessageOptions.DontRequireReceiver);
        }
    }
}
