/*
 * Shows a stage name as text that fades in, holds, and fades out. UpdateStageName sets the text,
 * activates the object and starts ShowStageName, which drives the alpha each frame. HideStageName
 * clears the text at once and sets isHide so a running loop stops. Start must run first, because
 * it caches the text component and starts the object hidden.
 */
using System.Collections;
using TMPro;
using UnityEngine;
namespace Solvenex
{
    public class StageName : MonoBehaviour
    {
        private TextMeshProUGUI stageText;

        float fadeOutTime = 1.0f;
        float stayTime = 2.0f;

        bool isHide;

        void Start()
        {
            stageText = GetComponent<TextMeshProUGUI>();
            gameObject.SetActive(false);
        }

        public void UpdateStageName(string stageName)
        {
            isHide = false;
            stageText.text = stageName;

            gameObject.SetActive(true);
            StartCoroutine(ShowStageName());
        }

        public void HideStageName()
        {
            isHide = true;
            Color c = stageText.color;
            c.a = 0;
            stageText.color = c;
            gameObject.SetActive(false);
        }

        IEnumerator ShowStageName()
        {
            // Alpha follows sin(t / fadeOutTime * pi), rising from 0 to 1 over the first half
            // second. The loop then holds for stayTime (2 s) and falls back to 0 by t = 1, about 3
            // seconds in all. For example, t = 0.25 gives an alpha of about 0.71.
            float fadeOutTimer = 0.0f;
            float stayTimer = 0.0f;
            bool isStay = false;
            while (true)
            {
                if (isHide)
                {
                    Color c = stageText.color;
                    c.a = 0;
                    stageText.color = c;
                    gameObject.SetActive(false);
                    break;
                }
                if (!isStay)
                {
                    fadeOutTimer += Time.deltaTime;
                    // The stayTimer == 0 test lets the hold start only once. After the hold,
                    // stayTimer is at least 2 and the fade continues.
                    if(fadeOutTimer>=fadeOutTime/2f && stayTimer == 0)
                    {
                        isStay = true;
                    }

                    // Forces alpha to exactly 0 at the end, since the last sine value may not be
                    // 0. The object stays active but invisible.
                    if (fadeOutTimer >= fadeOutTime)
                    {
                        Color c = stageText.color;
                        c.a = 0;
                        stageText.color = c;
                        break;
                    }
                    float alpha = Mathf.Sin(fadeOutTimer/fadeOutTime*Mathf.PI);
                    Color color = stageText.color;
                    color.a = alpha;
                    stageText.color = color;
                }
                else
                {
                    stayTimer += Time.deltaTime;
                    if(stayTimer >= stayTime)
                    {
                        isStay = false;
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
