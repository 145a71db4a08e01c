/*
 * Drives one player's panel on the PVP results screen: a character model dressed from a seed, a
 * row of score icons and a winner label. The score field holds how many icons are lit and is also
 * the index of the next icon to reveal, so ShowPlayer has to set it before AddScore is used.
 * AddScore and ShowWinner each start a coroutine that animates scale frame by frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class UI_PVPPersonalStatistic : MonoBehaviour
    {
        public Transform player_parent;
        public Transform score_parent;

        public Transform winner_text;

        public GameObject player_obj;

        public List<Image> score_image_list;

        private int score = 0;

        /// <summary>
        /// Icons below score are left untouched, and those from index score onward are hidden. With
        /// score 2 and five icons, indices 2 to 4 are switched off; a score at or above the icon
        /// count hides none.
        /// </summary>
        public void ShowPlayer(int seed, int score)
        {
            player_obj.GetComponent<Animator>().CrossFade("idle", 0.1f);
            player_obj.GetComponent<HumanAppearance>().ResetAppearent(seed);
            for (int i = score; i < score_image_list.Count; i++)
            {
                score_image_list[i].gameObject.SetActive(false);
            }

            this.score = score;
        }

        public void Hide()
        {
            // Moves the panel far off-screen rather than deactivating it.
            transform.localPosition = new Vector3(10000, 10000);
            
        }

        public void AddScore()
        {
            // The coroutine runs up to its first yield right here, so it reads score before the
            // increment. With score 2 it reveals icon index 2, and score then becomes 3.
            StartCoroutine(AddScoreAnim());

            score++;
        }

        public void ShowWinner()
        {
            StartCoroutine(ShowWinnerAnim());
        }

        private IEnumerator ShowWinnerAnim()
        {
            winner_text.gameObject.SetActive(true);
            Vector3 scale = new Vector3(1f, 1f);
            winner_text.transform.localScale = scale;
            yield return new WaitForEndOfFrame();

            // Starts halfway through the 0.4 s curve, so the scale begins near 0.82 (cos of a
            // quarter pi, times 0.6, plus 0.4). It eases down to 0.4 and is clamped there on the
            // last frame.
            float timer = 0.2f;
            float scale_time = 0.4f;
            while (timer < scale_time)
            {
                timer += Time.deltaTime;
                Vector3 score_scale = winner_text.transform.localScale;
                float score_target_scale = Mathf.Cos(timer / scale_time * Mathf.PI * 0.5f) * 0.6f + 0.4f;
                if (timer >= scale_time)
                {
                    score_target_scale = 0.4f;
                }
                score_scale.x = score_scale.y = score_target_scale;
                winner_text.transform.localScale = score_scale;
                yield return new WaitForEndOfFrame();
            }

            timer = 0f;
            scale_time = 0.2f;
            RectTransform win_rectTransform = winner_text.GetComponent<RectTransform>();
            Vector2 old_pos = win_rectTransform.anchoredPosition;
            // For 0.2 s the label jitters within 5 units of its old anchored position while its
            // scale rises from 0.4 toward 0.5.
            while (timer < scale_time)
            {
                timer += Time.deltaTime;

                win_rectTransform.anchoredPosition = old_pos + Random.insideUnitCircle * 5;

                Vector3 score_scale = winner_text.transform.localScale;
                float score_target_scale = Mathf.Sin(timer / scale_time * Mathf.PI * 0.5f) * 0.1f + 0.4f;
                score_scale.x = score_scale.y = score_target_scale;
                winner_text.transform.localScale = score_scale;

                yield return new WaitForEndOfFrame();
            }

        }


        //得分动画
        private IEnumerator AddScoreAnim()
        {
            // Scores beyond the last icon show nothing.
            if (score >= score_image_list.Count)
            {
                yield break;
            }
            Image score_image = score_image_list[score];
            score_image.gameObject.SetActive(true);

            score_image.transform.localScale = new Vector3(0.3f, 0.3f, 1f);

            float timer = 0f;
            float scale_time = 0.8f;
            while (timer < scale_time)
            {
                timer += Time.deltaTime;
                Vector3 score_scale = score_image.transform.localScale;
                // A sine bump from 0.3 up to 1.8 at the halfway point. After halfway, the first
                // frame whose value is back at or below 1 snaps the icon to scale 1 and ends the
                // loop; with steady frames this is around 0.68 s.
                float score_target_scale = Mathf.Sin(timer / scale_time * Mathf.PI) * 1.5f + 0.3f;
                if (timer > scale_time * 0.5f && score_target_scale <= 1.0f)
                {
                    score_target_scale = 1.0f;
                    score_scale.x = score_scale.y = score_target_scale;
                    score_image.transform.localScale = score_scale;
                    break;
                }
                score_scale.x = score_scale.y = score_target_scale;
                score_image.transform.localScale = score_scale;

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
