/*
 * Trades a flat attack bonus for damage over time after attacking. PickUp adds hero_atk_power_up
 * to both the owner's attack attribute and its inspector value, sets the isSoulsGem flags, and
 * subscribes to attack notifications. Each attack by the owner turns on isSoulsGem_damage for 10
 * seconds. During that time, Update deals damage_value once a second as a Confused debuff hit.
 * OnDestroy unsubscribes and takes the attack bonus back.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using InControl;
using System;

namespace Solvenex
{
    public class SoulsGem : PropTreasure, Observer
    {
        /// <summary>
        /// Seconds left before the damage flag clears. Each attack by the owner sets it back to 10.
        /// </summary>
        private float clear_atk_timer = 0;
        /// <summary>
        /// Counts down to the next damage tick. It starts at 0, so the first tick after pickup
        /// lands on the first frame with the flag set.
        /// </summary>
        private float damage_timer = 0;
        private const float damage_interval = 1f;
        private const int damage_value = 1;
        private const int hero_atk_power_up = 10;
        public GameObject effect_prefab;

        protected override void PickUp()
        {
            base.PickUp();
            props.Owner.isSoulsGem = true;
            props.Owner.isSoulsGem_damage = false;
            props.Owner.Attribute.Attack += hero_atk_power_up;
            props.Owner.propertiesInspector.attack += hero_atk_power_up;
            CharacterAttackSub.GetInstance().addObserver(this);
        }

        void Update()
        {
            if (!props.isPickup)
            {
                return;
            }
            if (props.Owner == null)
            {
                return;
            }
            // Both timers pause while the input layer is IGNORE, so that time neither shortens the
            // window nor adds ticks.
            if (ddSystem.inputCtrl.inputLayer == InputController.InputLayer.IGNORE)
            {
                return;
            }
            if (clear_atk_timer > 0)
            {
                clear_atk_timer -= Time.deltaTime;
                if (clear_atk_timer <= 0)
                {
                    props.Owner.isSoulsGem_damage = false;
                }
            }
            if (props.Owner.isSoulsGem_damage)
            {
                damage_timer -= Time.deltaTime;
                if (damage_timer < 0)
                {
                    damage_timer = damage_interval;
                    props.Owner.BeAttackedByDebuff(damage_value, Debuff.DebuffType.Confused);
                }
            }
        }

        /// <summary>
        /// Spawns effect_prefab at the given position, used as a local position under the stage's
        /// temporary-object layer.
        /// </summary>
        public void Break(Vector3 pos)
        {
            GameObject effectObj = Instantiate(effect_prefab);
            if (effectObj != null)
            {
                effectObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                effectObj.transform.localPosition = pos;
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
            // Unity's bool test on props is false when it is null or destroyed, and then the
            // owner's values are left as they are.
            if (props && props.Owner != null)
            {
                props.Owner.isSoulsGem = false;
                props.Owner.isSoulsGem_damage = false;
                props.Owner.propertiesInspector.attack -= hero_atk_power_up;
                props.Owner.Attribute.Attack -= hero_atk_power_up;
                Debug.LogWarning(props.NetId);
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                case ObEventType.CharacterAttack:
                    {
                        if (props.Owner == null)
                        {
                            return;
                        }
                        AttackInfo args = (AttackInfo)obEvent.obj;
                        if (args.attacker != null)
                        {
                            // The attacker is matched to the owner by transform name.
                            if (args.attacker.name == props.Owner.transform.name)
                            {
                                props.Owner.isSoulsGem_damage = true;
                                clear_atk_timer = 10;
                            }
                        }
                    }
                    break;
            }
        }

        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }
    }

}
