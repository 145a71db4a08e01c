/*
 * Fills one tutorial row with a keyboard key sprite and its label, a joystick button sprite and an
 * action text, scaling both icons to at most iconMaxSize.
 */
using UnityEngine;

using TMPro;

namespace Solvenex
{
    public class TutorUI : MonoBehaviour
    {
        public UnityEngine.UI.Image keyboard_image;
        private TextMeshProUGUI keyboard_text;

        public UnityEngine.UI.Image joystick_image;

        private TextMeshProUGUI action_text;

        private int iconMaxSize = 80;

        /// <summary>
        /// The children are looked up on every call, so nothing needs to run before this method.
        /// </summary>
        public void SetTutor(KeyBoardInfo kb_btn, Sprite js_btn, string action_str)
        {
            keyboard_text = transform.Find("keyboard_buttom/keyboard_text").GetComponent<TextMeshProUGUI>();
            action_text = transform.Find("do_text").GetComponent<TextMeshProUGUI>();

            keyboard_image.sprite = kb_btn.sprite;
            keyboard_text.text = kb_btn.name;
            joystick_image.sprite = js_btn;

            UIMgr.SpriteScale(keyboard_image, kb_btn.sprite, iconMaxSize);
            UIMgr.SpriteScale(joystick_image, js_btn, iconMaxSize);

            action_text.text = action_str;
        }
    }
}
