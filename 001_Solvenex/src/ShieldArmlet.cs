/*
 * Grants a white-HP shield on pickup and again on each EffectiveStageChange notification, adding a
 * percent of max HP to the owner's current WhiteHp. PickUp grants the first shield and subscribes
 * to the stage-change subject, and OnDestroy unsubscribes. Each grant also announces the passive
 * trigger on the owning client and shows an effect 0.2 s later.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;
using Photon.Realtime;
using InControl;
using System.Collections.Generic;

namespace Solvenex
{
    public class ShieldArmlet : PropTreasure, Observer
    {
        /// <summary>
        /// Integer percent of max HP. With maxHp 125 and a value of 10, integer division gives 1250
        /// / 100 = 12, which is added on top of the existing WhiteHp, so shields from repeated
        /// grants stack.
        /// </summary>
        public int resist_max_hp_percent = 10;
        public GameObject shield_armlet_effect_prefab;
        protected override void Start()
        {
            base.Start();
        }
        protected override void PickUp()
        {
            base.PickUp();
            NewShield();
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }

        void NewShield()
        {
            int extraShield = props.Owner.propertiesInspector.maxHp * resist_max_hp_percent / 100 + props.Owner.propertiesInspector.WhiteHp;
            props.Owner.propertiesInspector.WhiteHp = extraShield;
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }

            StartCoroutine(castShieldEffect());
        }

        IEnumerator castShieldEffect()
        {
            yield return new WaitForSeconds(0.2f);
            GameObject effectObj = Instantiate(shield_armlet_effect_prefab);
            // Parented to the owner's body transform so the effect follows the owner.
            effectObj.transform.parent = props.Owner.NoumenonTransform;
            effectObj.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.02f);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (props.Owner == null)
            {
                Debug.LogWarning("props owner === null");
                return;
            }
            switch (obEvent.type)
            {
                case ObEventType.EffectiveStageChange:
                    {
                        if (props.Owner == null)
                        {
                            return;
                        }
                        NewShield();
                        break;
                    }
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }
    }

}
