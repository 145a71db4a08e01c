/*
 * Gives a chance to refill the owner's skill charge once it is used up. Each time the charge
 * reaches exactly zero, one roll against cd_refresh_percent sets it back to just under full. After
 * a refresh, further rolls are blocked until check_timer passes check_timer_limit.
 */
using UnityEngine;

namespace Solvenex
{
    public class Refresher : PropTreasure 
    {
        public float cd_refresh_percent = .5f;
        public float check_timer_limit = 5.0f;

        bool check_when_usedSkill;

        float check_timer;

        /// <summary>
        /// Set once a roll has been made for the current zero; cleared when the charge rises above
        /// zero again.
        /// </summary>
        bool rolled_at_zero;

        protected override void PickUp()
        {
            base.PickUp();

            if (props.Owner.refresher == null)
                props.Owner.refresher = this;
        }
        
        void Update()
        {
            if (props.Owner == null)
                return;
            
            if (props.Owner.Weapon == null)
                return;
            
            if (props.Owner.Skill == null)
                return;

            // Rolls once each time the charge reaches zero, while no refresh has just happened.
            if (props.Owner.Skill.CurChargeValue == 0)
            {
                // During the block the zero is not marked as rolled, so if the charge is still
                // zero when the block ends, the roll happens then.
                if (!check_when_usedSkill && !rolled_at_zero)
                {
                    rolled_at_zero = true;
                    // Random.value lies in 0..1, so 0.5 gives about an even chance.
                    if (Random.value < cd_refresh_percent)
                    {
                        Refresh_CD();
                    }
                }
            }
            else
            {
                rolled_at_zero = false;
            }

            // Counts up to the limit, then clears the block and holds the timer there.
            if (check_timer <= check_timer_limit)
            {
                check_timer += Time.deltaTime;
            }
            else
            {
                check_when_usedSkill = false;
                check_timer = check_timer_limit;
            }
        }

        void Refresh_CD()
        {
            // Sets the charge just below MaxChargeValue; being nonzero, it also clears
            // rolled_at_zero on the next frame.
            props.Owner.Skill.CurChargeValue = props.Owner.Skill.MaxChargeValue - 0.1f;
            check_when_usedSkill = true;
            check_timer = 0;

            GameObject ef = ddSystem.effectsMgr.getEffectByName("getRefresherEffect");
            ef.transform.SetParent(props.Owner.transform.Find("noumenon/body"));
            ef.transform.position = props.Owner.transform.position + new Vector3(0, 0.5f, 0);
        }
    }
}
