/*
 * Moves this water drop to its breakable entity once that entity breaks, then shows the "water"
 * child at a point timed from its own animation. A drop with no entity disables itself at Start.
 * The reset runs at most once.
 */
using OPS.Obfuscator.Attribute;
using Photon;
using System.Collections;
using UnityEngine;

namespace Solvenex {
    public class WaterDrop : MonoBehaviour {

        public BreakableEntity breakEntity;

        private bool isResetPos;

        // Use this for initialization
        void Start() {
            if (breakEntity == null)
            {
                gameObject.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update() {
            if (breakEntity == null) return;
            if (!isResetPos && breakEntity.IsBreak) {
                ResetPos();
            }
        }

        [DoNotRename]
        private void ResetPos() {
            // Set first, so Update does not start the delay coroutine again on later frames.
            isResetPos = true;
            Vector3 last_pos = transform.position;
            last_pos.y = breakEntity.transform.position.y;
            transform.position = breakEntity.transform.position;
            StartCoroutine(DelayShowWater());
        }

        private IEnumerator DelayShowWater() {
            yield return new WaitForSeconds(2f);
            // Takes the fractional part of the looping state's normalizedTime and waits the
            // distance to the next 0.5 mark. A fraction of 0.2 gives 0.3, and 0.7 gives 1 − 0.7 +
            // 0.5 = 0.8. That value is then used as seconds.
            float elapsed_time = transform.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime;
            elapsed_time -= Mathf.FloorToInt(elapsed_time);
            if (elapsed_time > 0.5f) {
                elapsed_time = 1f - elapsed_time + 0.5f;
            } else {
                elapsed_time = 0.5f - elapsed_time;
            }
            yield return new WaitForSeconds(elapsed_time);
            transform.Find("water").gameObject.SetActive(true);

        }
    }
}
