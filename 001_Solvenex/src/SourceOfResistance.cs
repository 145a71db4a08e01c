/*
 * Protects the owner against the one debuff type chosen by anti_type: Burned, Freezing or
 * Poisoned. PickUp puts the treasure in the matching resistance slot on the owner and ends any
 * such debuff already present. Trigger ends a given debuff. Both paths show the matching resist
 * effect on the owner's body. Any other anti_type value does nothing in either method.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using InControl;

namespace Solvenex
{
    public class SourceOfResistance : PropTreasure
    {
        public Debuff.DebuffType anti_type;
        public int damage_reduce = 50;
        public GameObject resist_effect_prefab;

        protected override void PickUp()
        {
            base.PickUp();
            // Debuffs are collected from the owner's children at pickup. DebufferTrigger is called
            // on each one, whatever its type, before the type check. Each matching debuff ends and
            // shows the effect, so two burns show it twice.
            Debuff[] debuffs = props.Owner.GetComponentsInChildren<Debuff>();
            switch (anti_type)
            {
                case Debuff.DebuffType.Burned:
                    {
                        props.Owner.burnedResistance = this;
                        for (int i = 0; i < debuffs.Length; i++)
                        {
                            debuffs[i].DebufferTrigger();
                            if (debuffs[i].getInfo().debuffType == Debuff.DebuffType.Burned)
                            {
                                debuffs[i].debuffOver();
                                resistEffect("resist_burn_effect");
                            }
                        }
                        break;
                    }
                case Debuff.DebuffType.Freezing:
                    {
                        props.Owner.freezingResistance = this;
                        for (int i = 0; i < debuffs.Length; i++)
                        {
                            debuffs[i].DebufferTrigger();
                            if (debuffs[i].getInfo().debuffType == Debuff.DebuffType.Freezing)
                            {
                                debuffs[i].debuffOver();
                                resistEffect("resist_freeze_effect");
                            }
                        }
                        break;
                    }
                case Debuff.DebuffType.Poisoned:
                    {
                        props.Owner.poisonedResistance = this;
                        for (int i = 0; i < debuffs.Length; i++)
                        {
                            debuffs[i].DebufferTrigger();
                            if (debuffs[i].getInfo().debuffType == Debuff.DebuffType.Poisoned)
                            {
                                debuffs[i].debuffOver();
                                resistEffect("resist_poison_effect");
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The debuff's own type is not checked here; anti_type alone picks the effect name. Only
        /// the owning client announces the passive trigger, but the debuff ends and the effect
        /// shows on every client that calls this.
        /// </summary>
        public void Trigger(Debuff debuff)
        {
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
            switch (anti_type)
            {
                case Debuff.DebuffType.Burned:
                    {
                        debuff.debuffOver();
                        resistEffect("resist_burn_effect");
                        break;
                    }
                case Debuff.DebuffType.Freezing:
                    {
                        debuff.debuffOver();
                        resistEffect("resist_freeze_effect");
                        break;
                    }
                case Debuff.DebuffType.Poisoned:
                    {
                        debuff.debuffOver();
                        resistEffect("resist_poison_effect");
                        break;
                    }
            }
        }

        void resistEffect(string effect_name)
        {
            // The effect comes from the effects manager by name. It is attached to the owner's
            // body at a fixed local offset so it moves with the owner.
            GameObject effectObj = ddSystem.effectsMgr.getEffectByName(effect_name);
            Transform body  = props.Owner.NoumenonTransform;
            effectObj.transform.parent = body;
            effectObj.transform.localPosition = new Vector3(-0.3f, -0.3f);
        }

    }
}
