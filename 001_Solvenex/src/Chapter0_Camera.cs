using System.Collections;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// On the main camera in the story scenes: the camera trembles while a monster is summoned
    /// through the portal or sent back.
    /// </summary>
    public class Chapter0_Camera : MonoBehaviour
    {
        public float shake_time = 1.5f;
        public float shake_range = 0.08f;

        private Coroutine shakeCoroutine;

        public void SummonMonster()
        {
            Shake();
        }

        public void HideMonster()
        {
            Shake();
        }

        private void Shake()
        {
            if (shakeCoroutine != null)
            {
                StopCoroutine(shakeCoroutine);
            }
            shakeCoroutine = StartCoroutine(ShakeTimer());
        }

        private IEnumerator ShakeTimer()
        {
            Vector3 origin = transform.localPosition;
            float timer = 0f;
            while (timer < shake_time)
            {
                transform.localPosition = origin + new Vector3(Random.Range(-shake_range, shake_range), Random.Range(-shake_range, shake_range), 0f);
                timer += Time.deltaTime;
                yield return null;
            }
            transform.localPosition = origin;
            shakeCoroutine = null;
        }
    }
}
