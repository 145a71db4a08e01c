/*
 * Keeps a sprite fill bar in step with a creature's HP fraction, updating the fill only when the
 * fraction changes. It mirrors the bar horizontally while the creature's x scale is negative.
 */
using UnityEngine;

namespace Solvenex
{
    public class UIPVP_HPBar : MonoBehaviour
    {
        [System.NonSerialized]
        public Creature creature;
        private SpriteFilled spriteFilled;
        [System.NonSerialized]
        public Vector3 turn_vec = new Vector3(-1, 1, 1);
        [System.NonSerialized]
        public Vector3 normal_vec = new Vector3(1, 1, 1);
        private float old_percent = 1.0f;
        void Start()
        {
            spriteFilled = GetComponent<SpriteFilled>();
            // If creature is assigned after Start, the fill keeps its initial value until the
            // first Update sees a changed fraction.
            if (creature != null)
            {
                float percent = (float)creature.propertiesInspector.CurrentHp / (float)creature.propertiesInspector.maxHp;
                spriteFilled.fillAmount = percent;
                old_percent = percent;
            }
        }


        void Update()
        {
            if (creature == null)
                return;

            float percent = (float)creature.propertiesInspector.CurrentHp / (float)creature.propertiesInspector.maxHp;
            // old_percent starts at 1, so a creature at full HP causes no fill write.
            if (percent != old_percent)
            {
                spriteFilled.fillAmount = percent;
                old_percent = percent;
            }

            // A negative creature x scale selects turn_vec, which flips the bar's x. Otherwise
            // normal_vec restores it.
            if (creature.transform.localScale.x < 0)
            {
                transform.localScale = turn_vec;
            }
            else
            {
                transform.localScale = normal_vec;
            }
        }
    }
}
