/*
 * Trigger that finishes off a weakened monster. When a collider tagged eBody_collider enters and
 * its parent has a Monster, the monster's current HP is set to 0 if it is at or below
 * trigger_hp_percent of its max HP.
 */
using UnityEngine;

namespace Solvenex
{
    public class SoulQuakeCollider : MonoBehaviour
    {
        public int trigger_hp_percent = 20;

        private DamageInfo damageInfo;

        private Monster monsterInfo;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.tag == "eBody_collider")
            {
                monsterInfo = other.transform.parent.GetComponent<Monster>();
                if (monsterInfo == null)
                {
                    return;
                }
                // Float division avoids integer truncation. 150 of 1000 HP gives 15, which is at
                // or below 20, so the monster drops to 0; 250 gives 25 and is left alone.
                float hpPercent = (float)monsterInfo.propertiesInspector.CurrentHp / (float)monsterInfo.propertiesInspector.maxHp * 100f;
                if (hpPercent <= (float)trigger_hp_percent)
                {
                    monsterInfo.propertiesInspector.CurrentHp = 0;
                    Debug.LogWarning("Cutter!!!");
                }
            }
        }
    }
}
