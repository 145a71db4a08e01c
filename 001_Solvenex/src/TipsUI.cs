/*
 * Shows a control hint. ShowTips moves the panel to its on-screen spot, sets the localized text
 * and the sprite for the given key, and starts a looping fade. The sprite comes from the joystick
 * map or the keyboard map, depending on the setting. Update fades the text and button image along
 * a cosine over transparentTime, then holds for waitTime, and repeats. The loop runs until
 * HideTips moves the panel off screen and stops the effect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class TipsUI : MonoBehaviour
    {
        public DictionaryOfKeyTypeAndSprite m_keyBoardImage;
        public DictionaryOfKeyTypeAndSprite m_joystickImage;
        private TextMeshProUGUI last_text;
        private Image buttom_image;
        /// <summary>
        /// Hiding moves the panel to this far position; the object itself stays active.
        /// </summary>
        private Vector3 farPos = new Vector3(-1000, -1000, 0);
        private Vector3 tarPos = new Vector3(-238, 37, 0);
        float transparentTime = 1.0f;
        float transparentTimer = 0;
        float waitTime = 0.8f;
        float waitTimer = 0;
        /// <summary>
        /// isWait switches Update between the fading phase and the hold phase.
        /// </summary>
        bool isWait = false;
        bool isShowEffect = false;
        public DictionaryOfGameLanguageAndString text_content;
        void Start()
        {
            last_text = transform.Find("Last_Text").GetComponent<TextMeshProUGUI>();
            buttom_image = transform.Find("Buttom_Image").GetComponent<Image>();
        }

        void Update()
        {
            if (isShowEffect)
            {
                if (!isWait)
                {
                    transparentTimer += Time.deltaTime;
                    if (transparentTimer >= transparentTime)
                    {
                        transparentTimer = 0;
                        isWait = true;
                    }
                    // With transparentTime 1: alpha is 1 at t=0, 0 at t=0.5 and near -1 just
                    // before t=1. When the timer reaches the limit it is reset first, so that
                    // frame sets alpha back to cos(0)=1, and the hold phase keeps it fully
                    // visible.
                    float alph = Mathf.Cos(transparentTimer / transparentTime * Mathf.PI);
                    Color a = last_text.color;
                    a.a = alph;
                    last_text.color = a;
                    a = buttom_image.color;
                    a.a = alph;
                    buttom_image.color = a;
                }
                else
                {
                    waitTimer += Time.deltaTime;
                    if (waitTimer >= waitTime)
                    {
                        isWait = false;
                        waitTimer = 0;
                    }
                }

            }
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        public void ShowTips(InputController.KeyType key)
        {
            isShowEffect = true;
            // Resetting the timer makes each ShowTips call start the fade from full alpha.
            transparentTimer = 0;
            GetComponent<RectTransform>().anchoredPosition = tarPos;
            last_text.text = text_content[GameSettingMgr.singleton.language];
            // The joystick setting is read at each call, so a new ShowTips after switching devices
            // picks the matching icon set.
            if (GameSettingMgr.singleton.isUseJoystick)
            {
                buttom_image.sprite = m_joystickImage[key];
            }
            else
            {
                buttom_image.sprite = m_keyBoardImage[key];
            }
        }
        public void HideTips()
        {
            // HideTips does not reset waitTimer or isWait, so the next ShowTips can resume in the
            // hold phase.
            GetComponent<RectTransform>().anchoredPosition = farPos;
            transparentTimer = 0;
            isShowEffect = false;
        }
    }
}
