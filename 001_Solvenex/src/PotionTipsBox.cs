/*
 * Shows a line of white text at full opacity for three seconds, fades it out over half a second,
 * and then moves the box off-screen. ShowTip restarts that cycle from the beginning; Hide cuts it
 * short by deactivating the object.
 */
using UnityEngine;
using TMPro;
namespace Solvenex
{
    public class PotionTipsBox : MonoBehaviour
    {
        Vector3 farPos = new Vector3(-5000, 0, 0);
        private TextMeshProUGUI tip_text;
        private float showIntroTime = 3.0f;
        private float hideIntroTime = 0.5f;
        private bool isShowIntro;
        private float showIntroTimer;
        private float hideIntroTimer;
        private void Start()
        {
            tip_text = transform.Find("tips_text").GetComponent<TextMeshProUGUI>();
        }
        private void Update()
        {
            if (isShowIntro)
            {
                showIntroTimer -= Time.deltaTime;
                if (showIntroTimer <= 0)
                {
                    hideIntroTimer += Time.deltaTime;
                    if (hideIntroTimer >= hideIntroTime)
                    {
                        hideIntroTimer = hideIntroTime;
                        isShowIntro = false;
                        transform.localPosition = farPos;
                    }
                    // Alpha follows a quarter cosine. At hideIntroTimer 0.25 of 0.5 it is
                    // cos(π/4), about 0.71, and it reaches cos(π/2), effectively 0, once the timer
                    // is clamped at the end.
                    float alpha = Mathf.Cos(hideIntroTimer / hideIntroTime * Mathf.PI / 2);
                    tip_text.color = new Color(1.0f, 1.0f, 1.0f, alpha);
                }
            }
        }
        public void ShowTip(string tip)
        {
            gameObject.SetActive(true);
            // tip_text may still be null if ShowTip runs before Start, so it is looked up here
            // too.
            if (tip_text == null)
            {
                tip_text = transform.Find("tips_text").GetComponent<TextMeshProUGUI>();
            }
            tip_text.text = tip;
            tip_text.color = Color.white;
            isShowIntro = true;
            showIntroTimer = showIntroTime;
            hideIntroTimer = 0f;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            hideIntroTimer = hideIntroTime;
            isShowIntro = false;
            transform.localPosition = farPos;
        }
    }
}
