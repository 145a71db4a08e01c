/*
 * Drives a scripted camera on the same object as its CameraEffectCtrl, which Start fetches before
 * any effect runs. After 2.5 seconds it fades in over 4 seconds and pans right at 3.8 units per
 * second for 5.8 seconds, about 22 units. MoveCamera starts further pans, SummonMonster plays a
 * twirl and AnimEnd fades the camera out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class Chapter3_Camera : MonoBehaviour
    {
        CameraEffectCtrl camEffectCtrl;
        // Start is called before the first frame update
        void Start()
        {
            camEffectCtrl = GetComponent<CameraEffectCtrl>();
            StartCoroutine(StartTimer());
        }

        IEnumerator StartTimer()
        {
            yield return new WaitForSeconds(2.5f);
            camEffectCtrl.FadeInCamera(4f);
            StartCoroutine(MoveCam(3.8f, 5.8f));
        }

        public void MoveCamera(float speed, float duration)
        {
            StartCoroutine(MoveCam(speed, duration));
        }

        IEnumerator MoveCam(float speed, float duration)
        {
            float timer = 0;
            // Distance scales with frame time, so a pan covers about speed × duration whatever the
            // frame rate; pans running at once add their shifts together.
            while (timer < duration)
            {
                timer += Time.deltaTime;
                Vector3 movePos = this.transform.localPosition;
                movePos.x += speed * Time.deltaTime;
                this.transform.localPosition = movePos;
                yield return new WaitForEndOfFrame();
            }
        }

        public void SummonMonster()
        {
            // A 360-degree twirl lasting 4, centred at (0.6, 0.4) in what look like normalized
            // screen coordinates.
            camEffectCtrl.TwirlCamera(new Vector2(0.6f, 0.4f), new Vector2(0.2f, 0.25f), 360, 4);
        }

        [DoNotRenameAttribute]
        public void AnimEnd()
        {
            camEffectCtrl.FadeOutCamera(2.5f);
        }
    }

}
