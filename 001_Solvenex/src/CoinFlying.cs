/*
 * Moves a coin each frame toward a target transform in the x/y plane, slowing as it gets closer.
 * On arrival it spawns a pickup effect attached to the target and destroys itself, and it also
 * destroys itself once the target is gone.
 */
using UnityEngine;

namespace Solvenex {
    public class CoinFlying : MonoBehaviour {
        [System.NonSerialized]
        public Transform target;

        float speed = 3;
        private DDSystem ddSystem;

        // Use this for initialization
        void Start() {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            Debug.LogError("CoinFlying");
        }

        // Update is called once per frame
        void Update() {
            if (target == null) {
                Destroy(gameObject);
                return;
            }

            // d includes any z difference between the two local positions, but only x and y are
            // moved below.
            Vector3 dir = target.localPosition - transform.localPosition;
            Vector3 temp = dir;
            float d = temp.magnitude;
            if (d < 0.3f) {
                GameObject getEffect = ddSystem.effectsMgr.getEffectByName("getMoneyEffect");

                getEffect.transform.parent = target;
                Vector3 pos = Vector3.zero;
                pos.x = Random.Range(-.5f, .5f);
                pos.z = Random.Range(-.5f, .5f);
                getEffect.transform.localPosition = pos;
                Destroy(gameObject);

            } else {
                // Speed grows linearly with distance: at d = 1.3 it is 3 * (0.5 + 1.0) = 4.5 units
                // per second, falling to 1.5 at the 0.3 arrival radius.
                float _speed = speed * (.5f + (d - 0.3f) / 1);
                dir = dir.normalized * _speed * Time.deltaTime;
                temp = transform.localPosition;
                temp.x = transform.localPosition.x + dir.x;
                temp.y = transform.localPosition.y + dir.y;
                transform.localPosition = temp;
            }
        }
    }
}
