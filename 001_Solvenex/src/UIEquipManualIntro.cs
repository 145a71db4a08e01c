/*
 * Fills the detail panel for the selected manual entry. Start puts placeholders in the three text
 * fields, and SetEquip relies on those fields being assigned. SetEquip removes the previous
 * preview, then either shows the cover with placeholder text for an uncollected entry, or loads a
 * prefab named after the item from Resources, moves it onto the UI layer under icon_transform and
 * fills in the name, effect and intro text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

namespace Solvenex
{
    public class UIEquipManualIntro : MonoBehaviour
    {
        TextMeshProUGUI name_text;
        TextMeshProUGUI effect_text;
        TextMeshProUGUI intro_text;
        public Transform icon_transform;
        public Image cover_image;
        public Material material;

        void Start()
        {
            name_text = transform.Find("Name").GetComponent<TextMeshProUGUI>();
            intro_text = transform.Find("Intro").GetComponent<TextMeshProUGUI>();
            effect_text = transform.Find("Effect").GetComponent<TextMeshProUGUI>();
            name_text.text = "???";
            intro_text.text = "???";
            effect_text.text = "???";
        }

        public void SetEquip(EquipmentInfo equip, bool isHadKill = false)
        {
            // Each call adds at most one preview, so removing the first child clears the previous
            // one.
            if (icon_transform.childCount > 0)
            {
                Destroy(icon_transform.GetChild(0).gameObject);
            }
            if (!isHadKill)
            {
                cover_image.enabled = true;
                name_text.text = "???";
                intro_text.text = "????";
                effect_text.text = "????";
                return;
            }
            GameObject clone = Instantiate(Resources.Load(equip.itemName) as GameObject);

            GameObjectProcessor.ChangeObjectLayer(clone, "UI", "UI", material, 8);
            clone.transform.parent = icon_transform;
            clone.transform.localPosition = new Vector3(0, 0, -6);
            clone.transform.localScale = new Vector3(100, 100, 1);
            cover_image.enabled = false;
            name_text.text = equip.GetItemNameForShow();
            var passive_string = equip.GetIntro();
            // GetIntro can contain a "({0})" slot that has no value here, so the slot is removed
            // instead of formatted.
            passive_string = passive_string.Replace("({0})", "");
            effect_text.text = passive_string;
            intro_text.text = equip.GetManualIntro();

            // Strips scripts so the preview only displays. GetComponentsInChildren includes the
            // clone itself, so the second loop also covers root behaviours that the first loop
            // does not.
            foreach (var m in clone.GetComponents<MonoBehaviourPun>())
            {
                Destroy(m);
            }

            foreach (var m in clone.GetComponentsInChildren<MonoBehaviour>())
            {
                Destroy(m);
            }
        }

    }
}
