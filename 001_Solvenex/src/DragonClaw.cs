/*
 * Raises the damage of the owner's attacks on targets that are still above a health threshold.
 * After pickup it listens for attack events and handles only those whose attacker name matches the
 * owner. For those, Trigger computes the injured creature's HP percentage. If it is above
 * trigger_hp_percent, Trigger scales origin_damage in the AttackInfo by damage_percent and places
 * a claw effect at the target. OnDestroy unsubscribes.
 */
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
    public class DragonClaw : PropTreasure, Observer
    {
        /// <summary>
        /// Multiplier applied to origin_damage when the health check passes.
        /// </summary>
        public float damage_percent = 1.5f;
        /// <summary>
        /// The comparison is strict, so a target at exactly this percentage is not boosted.
        /// </summary>
        public int trigger_hp_percent = 80;
        protected override void PickUp()
        {
            base.PickUp();
            CharacterAttackSub.GetInstance().addObserver(this);
        }
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                if ((null == props.Owner))
                {
                    return;
                }
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                if (attackInfo != null)
                {
                    if (attackInfo.attacker != null)
                    {
                        if (attackInfo.attacker.name == props.Owner.name)
                        {
                            Trigger(attackInfo);
                        }
                    }

                }
            }
        }
        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }
        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        void Trigger(AttackInfo attackInfo)
        {
            if(attackInfo.injurer != null)
            {
                Creature hurtor = attackInfo.injurer.GetComponent<Creature>();
                // The cast to float avoids integer division. For example, 85 of 100 HP gives 85.0,
                // which is above 80, so the boost applies; 80 of 100 gives exactly 80, which does
                // not pass.
                if (hurtor != null && (float)hurtor.propertiesInspector.CurrentHp / hurtor.propertiesInspector.maxHp * 100f > trigger_hp_percent)
                {
                    // The AttackInfo object from the event is changed in place. The result is
                    // truncated to an int: 20 × 1.5 gives 30, and 15 × 1.5 gives 22.5, which
                    // becomes 22.
                    attackInfo.origin_damage = (int)(attackInfo.origin_damage * damage_percent);
                    if (props.Owner.IsOwner)
                    {
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                    }
                    ShowEffect(hurtor);
                }
            }
        }
        void ShowEffect(Creature creature)
        {
            GameObject effect = ddSystem.effectsMgr.getEffectByName("evilClaw");
            Vector3 effect_pos = Vector3.zero;
            effect_pos.x = creature.transform.position.x;
            // The effect is moved 0.15 against the creature's facing direction and 0.1 down from
            // its position.
            effect_pos.x -= creature.getDir() * 0.15f;
            effect_pos.y = creature.transform.position.y;
            effect_pos.y -= 0.1f;
            effect.transform.position = effect_pos;
        }
    }
}
