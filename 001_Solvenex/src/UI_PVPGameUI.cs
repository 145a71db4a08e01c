/*
 * Runs the in-match PVP HUD. Each frame, Update shows the mode's remaining time as mm : ss. The
 * first frame the mode reports overtime, it starts an endless pulse on the timer text. Show plays
 * a start countdown through four images.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Solvenex
{
public class UI_PVPGameUI : MonoBehaviour
{
    public TextMeshProUGUI time_text;
    public List<Image> countdown_list;


    /// <summary>
    /// Looked up in Start, so it is unset until Start has run.
    /// </summary>
    private DDSystem ddSystem;

    private void Start()
    {
        ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        transform.name = "PVP_GameUI";
        // Replaces any inspector value with the child named "time_text".
        time_text = transform.Find("time_text").GetComponent<TextMeshProUGUI>();
    }

    private bool isHadStartOverTimeAnim = false;
    private void Update()
    {
        if (ddSystem.pvpMgr.pvpMode == null)
        {
            return;
        }
        //计时显示
        int gameTime = Mathf.CeilToInt(ddSystem.pvpMgr.pvpMode.CurrentGameTime);
        int min_time = gameTime / 60;
        int second_time = gameTime % 60;
        time_text.text = min_time.ToString("00") + " : " + second_time.ToString("00");

        // The flag ensures the pulse coroutine starts only once, even though IsOverTime stays
        // true.
        if (ddSystem.pvpMgr.pvpMode.IsOverTime && !isHadStartOverTimeAnim)
        {
            isHadStartOverTimeAnim = true;
            StartCoroutine(OverTimeAnim());

        }

    }

    /// <summary>
    /// Repeats forever: grows the scale by 0.8 over 0.4 s with a sine ease, then shrinks it by 0.8
    /// over the next 0.4 s.
    /// </summary>
    private IEnumerator OverTimeAnim()
    {
        while (true)
        {
            float scale_timer = 0;
            float scale_duration = 0.4f;
            Vector3 old_scale = time_text.transform.localScale;
            while (scale_timer < scale_duration)
            {
                scale_timer += Time.deltaTime;
                if (scale_timer >= scale_duration)
                {
                    scale_timer = scale_duration;
                }
                Vector3 now_pos = time_text.transform.localScale;
                now_pos.x = old_scale.x + Mathf.Sin(scale_timer / scale_duration * Mathf.PI / 2) * 0.8f;
                now_pos.y = old_scale.y + Mathf.Sin(scale_timer / scale_duration * Mathf.PI / 2) * 0.8f;

                time_text.transform.localScale = now_pos;

                yield return new WaitForEndOfFrame();
            }
            scale_timer = 0;
            old_scale = time_text.transform.localScale;
            while (scale_timer < scale_duration)
            {
                scale_timer += Time.deltaTime;
                if (scale_timer >= scale_duration)
                {
                    scale_timer = scale_duration;
                }
                Vector3 now_pos = time_text.transform.localScale;
                now_pos.x = old_scale.x - Mathf.Sin(scale_timer / scale_duration * Mathf.PI / 2) * 0.8f;
                now_pos.y = old_scale.y - Mathf.Sin(scale_timer / scale_duration * Mathf.PI / 2) * 0.8f;
                time_text.transform.localScale = now_pos;
                yield return new WaitForEndOfFrame();
            }
        }

    }



    public void Show()
    {
        StartCoroutine(CountTimeTimer());
    }

    /// <summary>
    /// Shows countdown_list from index 3 down to 0, so it needs four images. Each image shows at
    /// full alpha for 0.4 s, fades out along a cosine over about 0.2 s, then hides after another
    /// 0.2 s, for roughly 3.2 s in total.
    /// </summary>
    private IEnumerator CountTimeTimer()
    {
        yield return new WaitForEndOfFrame();
        for (int i = 3; i >= 0; i--)
        {
            Image countdown_img = countdown_list[i];
            countdown_img.gameObject.SetActive(true);
            Color color = countdown_img.color;
            color.a = 1;
            countdown_img.color = color;
            yield return new WaitForSeconds(0.4f);

            for (float timer = 0; timer < 0.2f; timer += Time.deltaTime)
            {
                color = countdown_img.color;
                float alpha = Mathf.Cos(timer / 0.2f * Mathf.PI / 2);
                if (timer >= 0.2f)
                {
                    alpha = 0;
                }
                color.a = alpha;
                countdown_img.color = color;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.2f);
            countdown_img.gameObject.SetActive(false);
        }
    }
}
}
