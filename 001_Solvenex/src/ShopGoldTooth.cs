/*
 * Lets the owner sometimes get shop, NPC or bandit items for free, at a cost in health. PickUp
 * registers the treasure on the owner as gold_tooth. Each CanFreeToGet method rolls 0–99 against a
 * percent picked by the current stage level, scaled down by a ratio for NPCs and bandits.
 * TakeEffects costs 10% of max HP and spawns a tooth chip plus a flying tooth effect, both
 * destroyed after 5 seconds.
 */
using OPS.Obfuscator.Attribute;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class ShopGoldTooth : PropTreasure
    {
        /// <summary>
        /// Indexed by the current stage level cast to int, so it needs an entry for every level
        /// reached.
        /// </summary>
        public List<int> free_percent_by_level = new List<int>();
        public float percent_NPC_ratio = 0.7f;
        public float percent_Bandit_ratio = 0.5f;
        [SerializeField]
        private GameObject gold_tooth;
        [SerializeField]
        private GameObject gold_tooth_effect;

        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.gold_tooth = this;
        }

        public bool CanFreeToGet_Shop()
        {
            int random_percent = Random.Range(0, 100);
            int limit_percent = free_percent_by_level[(int)ddSystem.stageCtrl.cur_stage.level];
            Debug.LogWarning("GOLDTOOTH SHOP: " + random_percent + " " + limit_percent + " " + (random_percent <= limit_percent));
            // The test is inclusive, so a limit of 30 passes on rolls 0 to 30, which is 31 of the
            // 100 values.
            return random_percent <= limit_percent;
        }

        public bool CanFreeToGet_NPC()
        {
            int random_percent = Random.Range(0, 100);
            int limit_percent = free_percent_by_level[(int)ddSystem.stageCtrl.cur_stage.level];
            limit_percent = (int)(limit_percent * percent_NPC_ratio);
            Debug.LogWarning("GOLDTOOTH NPC: " + random_percent + " " + limit_percent + " " + (random_percent <= limit_percent));
            return random_percent <= limit_percent;
        }

        public bool CanFreeToGet_Bandit()
        {
            int random_percent = Random.Range(0, 100);
            int limit_percent = free_percent_by_level[(int)ddSystem.stageCtrl.cur_stage.level];
            // Scaled, then truncated: a level percent of 40 with ratio 0.5 gives 20.
            limit_percent = (int)(limit_percent * percent_Bandit_ratio);
            Debug.LogWarning("GOLDTOOTH BANDIT: " + random_percent + " " + limit_percent + " " + (random_percent <= limit_percent));
            return random_percent <= limit_percent;
        }

        public void TakeEffects()
        {
            if (props.Owner == null)
            {
                Debug.LogWarning("Gold Tooth's owner is null");
                return;
            }
            // Costs 10% of max HP, truncated, so 125 max HP costs 12. The loss goes through
            // DamageCalculate, is shown as a negative number, and is followed by the hit reaction.
            int hp = (int)(props.Owner.propertiesInspector.maxHp * 0.1f);
            props.Owner.DamageCalculate(hp);
            props.Owner.DamageValueShow(-hp, props.Owner.getDir(), false, Vector3.zero);
            props.Owner.BeAttacked();

            // 牙齿播放
            GameObject chip = Instantiate(gold_tooth);
            chip.transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            chip.transform.position = props.Owner.transform.position + new Vector3(0, -0.03f, 0);
            GameObject counter_effect = Instantiate(gold_tooth_effect);

            // The destination sits half the body collider's height above the owner's local
            // position.
            float yScale = props.Owner.NoumenonTransform.GetComponent<BoxCollider2D>().bounds.size.y;
            Vector3 originPoint = new Vector3(0f, yScale / 2, 0);
            Vector3 launchPoint = props.Owner.transform.localPosition;
            Vector3 destinationPoint = props.Owner.transform.localPosition + originPoint;
            float flightDeltaY = Random.Range(-0.2f, 0.2f);
            // Picks the horizontal direction: rolls 0–4 (half the time) fly the way the owner
            // faces, roll 9 (one in ten) flies the other way, and 5–8 get no horizontal force.
            int flightDir = Random.Range(0, 10);
            if (flightDir < 5)
            {
                flightDir = props.Owner.getDir();
            }
            else if (flightDir > 8)
            {
                flightDir = -props.Owner.getDir();
            }
            else
            {
                flightDir = 0;
            }
            float flightDeltaZ = Random.Range(-5f, 5f);
            float forcePower = Random.Range(3f, 6f) * flightDir;
            Vector3 flyForce = new Vector3(forcePower, flightDeltaY, flightDeltaZ);
            PhysicalSimulate teethScript = counter_effect.GetComponent<PhysicalSimulate>();
            teethScript.transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            teethScript.transform.localPosition = launchPoint;
            // The last argument is true when the random vertical offset came out negative.
            teethScript.Init(destinationPoint, flyForce, flightDeltaY < 0);
            Destroy(chip, 5);
            Destroy(counter_effect, 5);
        }
    }
}
