/*
 * Fills the item detail panel. An uncollected item shows only the cover and question marks. A
 * collected one shows its name, its intro with literal \n sequences turned into line breaks, and
 * its icon fitted within 150 units.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solvenex
{  
    public class UIItemManualIntro : MonoBehaviour
    {
        TextMeshProUGUI name_text;
        TextMeshProUGUI intro_text;
        public Image icon_image;
        public Image cover_image;
        int iconMaxSize = 150;

        /// <summary>
        /// The panel shows placeholder text until an item is set.
        /// </summary>
        void Start()
        {
            name_text = transform.Find("Name").GetComponent<TextMeshProUGUI>();
            intro_text = transform.Find("Intro").GetComponent<TextMeshProUGUI>();

            name_text.text = "???";
            name_text.alignment = TextAlignmentOptions.Center;
            intro_text.text = "???";
        }

        public void SetItem(ItemInfo item,bool isHadPick=false)
        {
            if (!isHadPick)
            {
                cover_image.enabled = true;
                icon_image.enabled = false;
                name_text.text = "???";
                intro_text.text = "????";
            }
            else
            {
                cover_image.enabled = false;

                name_text.text = item.GetItemNameForShow();
                intro_text.text = item.GetIntro().Replace("\\n", "\n");

                icon_image.enabled = true;
                icon_image.sprite = item.icon;
                Rect rect = item.icon.rect;
                // Width is tested first, so a 300x200 sprite becomes 150x100; otherwise a tall
                // sprite is scaled by height, so 100x300 becomes 50x150. Smaller sprites keep
                // their native size.
                if (rect.width > iconMaxSize)
                {
                    icon_image.rectTransform.sizeDelta = new Vector2(iconMaxSize, rect.height * iconMaxSize / rect.width);
                }
                else if (rect.height > iconMaxSize)
                {
                    icon_image.rectTransform.sizeDelta = new Vector2(rect.width * iconMaxSize / rect.height, iconMaxSize);
                }
                else
                {
                    icon_image.SetNativeSize();
                }

            }
          
        }
    }
}
