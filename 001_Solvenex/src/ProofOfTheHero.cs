/*
 * Grants a conditional +20 bonus that depends on proofType. Hero adds attack while HP is full, and
 * Zealot adds critical while HP is at or below 20% of max. Update checks the condition every frame
 * and uses isTriggerProof to add the bonus once when it starts to hold and remove it once when it
 * stops. PickUp stores the item on the owner under the field for its type.
 */
using UnityEngine;

namespace Solvenex
{
    public class ProofOfTheHero : PropTreasure 
    {
        public enum ProofType
        {
            Hero,
            Zealot
        }

        public ProofType proofType;

        /// <summary>
        /// True while the bonus is applied; pairs each addition with one removal in Update.
        /// </summary>
        bool isTriggerProof;

        protected override void PickUp()
        {
            base.PickUp();

            if (proofType == ProofType.Hero)
                props.Owner.isHeroProof = this;
            else
                props.Owner.isZealotProof = this;
        }

        void Update()
        {
            if (props.Owner == null)
                return;

            if (proofType == ProofType.Hero)
            {
                // Exact equality: any missing HP, even one point, removes the attack bonus.
                if (props.Owner.propertiesInspector.CurrentHp == props.Owner.propertiesInspector.maxHp)
                {
                    if (!isTriggerProof)
                    {
                        isTriggerProof = true;
                        props.Owner.propertiesInspector.attack += 20;
                    }
                }
                else
                {
                    if (isTriggerProof)
                    {
                        isTriggerProof = false;
                        props.Owner.propertiesInspector.attack -= 20;
                    }
                }


            }
            else
            {
                // Example: with maxHp 100, the bonus turns on at 20 HP or less and off above 20.
                if (props.Owner.propertiesInspector.CurrentHp <= props.Owner.propertiesInspector.maxHp * 0.2f)
                {
                    if (!isTriggerProof)
                    {
                        isTriggerProof = true;
                        props.Owner.propertiesInspector.critical += 20;
                    }
                }
                else
                {
                    if (isTriggerProof)
                    {
                        isTriggerProof = false;
                        props.Owner.propertiesInspector.critical -= 20;
                    }
                }
            }

        }

        /// <summary>
        /// Applies the bonus right away if its condition already holds, and sets the flag so a
        /// later Update removes it when the condition ends.
        /// </summary>
        public void TriggerEffect()
        {
            if (null == props.Owner)
                return;

            if (proofType == ProofType.Hero)
            {
                if (props.Owner.propertiesInspector.CurrentHp == props.Owner.propertiesInspector.maxHp)
                {
                    isTriggerProof = true;
                    props.Owner.propertiesInspector.attack += 20;
                }
            }
            else
            {
                if (props.Owner.propertiesInspector.CurrentHp <= props.Owner.propertiesInspector.maxHp * 0.2f)
                {
                    isTriggerProof = true;
                    props.Owner.propertiesInspector.critical += 20;
                }
            }
        }
    }
}
