/*
 * A one-shot heal. On initialization it restores a fraction of the owner's max HP. It plays a
 * pickup effect and sound at the owner and shows the healed amount. It then sets destroy_timer to
 * 1.
 */
using JoyBravers.Connect;
using DrareRix;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Pray : ExtraObjInNet
    {
        public float recover_percent;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            if (owner_net != null)
            {
                Creature component = owner_net.GetComponent<Creature>();
                // For example, maxHp 500 with recover_percent 0.3 gives 150; the cast to int
                // truncates any fraction.
                int healAmount = (int)((float)component.propertiesInspector.maxHp * recover_percent);
                GameObject effectByName = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                effectByName.transform.parent = component.transform;
                effectByName.transform.localPosition = Vector3.zero;
                ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString());
                component.DamageValueShow(healAmount);
                // The effect, sound and number appear on every client that runs this. Only the
                // client where the owner is IsOwner changes CurrentHp.
                if (component.IsOwner)
                {
                    component.propertiesInspector.CurrentHp += healAmount;
                }
            }

            // This is set even when there is no owner, so the object still expires.
            destroy_timer = 1f;
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("recover_percent", recover_percent);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("recover_percent", out recover_percent);
        }
    }
}
