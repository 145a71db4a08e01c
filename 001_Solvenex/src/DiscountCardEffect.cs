/*
 * Shows a price label that follows a world object on screen. Show sets the text to "$" followed by
 * the price and starts tracking. Each Update projects the owner's world position through the main
 * camera to the screen, then back through the UI camera into world space. Hide stops tracking and
 * moves the label to a far-off local position.
 */
using TMPro;
using UnityEngine;

namespace Solvenex
{
    public class DiscountCardEffect : MonoBehaviour
    {
        /// <summary>
        /// Parking position used by Hide to move the label out of view.
        /// </summary>
        Vector3 farPos = new Vector3(10000, 10000, 10000);
        bool isShow = false;
        [System.NonSerialized]
        public Transform owner = null;
        TextMeshProUGUI price_text = null;
        // Start is called before the first frame update
        void Start()
        {
         
        }

        // Update is called once per frame
        void Update()
        {
            if (!isShow)    return;
            // owner must be assigned before Show, because Update reads its position every frame
            // while the label is shown.
            Vector3 screenpos = Camera.main.WorldToScreenPoint(owner.position);
            Vector3 pos = UIMgr.Instance.uiCamera.ScreenToWorldPoint(screenpos);
            transform.position = pos;
        }

        public void Hide()
        {
            isShow = false;
            transform.localPosition = farPos;
        }
        public void Show(int price)
        {
            isShow = true;
            if(price_text == null)
            {
                // The child text is looked up once and then cached for later calls.
                price_text = transform.Find("price_text").GetComponent<TextMeshProUGUI>();
            }
            price_text.text = "$" + price;
        }
    }
}
