/*
 * Makes a selected text pulse. BeSelected switches it to to_color, and Update then cycles its
 * alpha. HideSelected restores the color captured before the first change and stops the effect.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
    public class TextColorTransition : MonoBehaviour
    {

        //透明过度效果的时间
        float transparentTimer;
        float transparentTime = 2.0f;

        float waitTimer;
        float waitTime = 0.5f;
        bool isWait;

        bool isShowEffect = false;


        public TextMeshProUGUI text;
        public Color to_color;

        /// <summary>
        /// Captured lazily the first time it still equals default, so whichever of Start,
        /// BeSelected or HideSelected runs first records the text's starting color.
        /// </summary>
        Color origin_color;
        void Start()
        {
            if(text == null)
            {
                text = GetComponent<TextMeshProUGUI>();
            }
            if(origin_color == default)
            {
                origin_color = text.color;
            }

        }

        // Update is called once per frame
        void Update()
        {
            if (isShowEffect)
            {
                if (!isWait)
                {
                    transparentTimer += RealTime.deltaTime;

                    if (transparentTimer >= transparentTime)
                    {
                        transparentTimer = 0;
                        isWait = true;
                    }
                    // alpha = |cos(t / 2 * pi)| + 0.2 gives 1.2 at t = 0, 0.2 at t = 1, and 1.2
                    // again at t = 2. On the frame the timer resets, the value is computed with t
                    // = 0, so the 0.5 second wait holds the text at 1.2.
                    float alpha = Mathf.Abs(Mathf.Cos(transparentTimer / transparentTime * Mathf.PI)) + 0.2f;
                    // Only alpha changes here; the RGB values stay at to_color.
                    Color color = text.color;
                    color.a = alpha;
                    text.color = color;
                }
                else 
                {
                    waitTimer += RealTime.deltaTime;
                    if(waitTimer >= waitTime)
                    {
                        isWait = false;
                        waitTimer = 0;
                    }
                }

            }
        }


        public void HideSelected()
        {
            if(null == text)
            {
                text = GetComponent<TextMeshProUGUI>();
            }
            if(origin_color == default)
            {
                origin_color = text.color;
            }
            // Returns the text to its recorded original color and resets the fade timer.
            text.color = origin_color;
            transparentTimer = 0;
            isShowEffect = false;
        }

        public void BeSelected()
        {
            if(null == text)
            {
                text = GetComponent<TextMeshProUGUI>();
            }
            if (origin_color == default)
            {
                origin_color = text.color;
            }

            isShowEffect = true;
            // Starts at to_color with the fade timer at zero, so each selection begins a fresh
            // pulse.
            text.color = to_color;
            transparentTimer = 0;
        }
    }
}
