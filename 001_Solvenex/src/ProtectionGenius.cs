/*
 * Gives the owning hero a level-based chance to regain a share of max HP on each effective-stage
 * change. Start subscribes to the stage-change subject and destruction unsubscribes. Notifications
 * that arrive before TakeEffect has set the owner are ignored.
 */
using System;
using Photon.Pun;
using UnityEngine;
using System.Collections.Generic;

namespace Solvenex
{
    public class ProtectionGenius : Genius, Observer
    {
        public int recover_hp_percent = 5;
        /// <summary>
        /// Chance in percent per level, indexed by Level - 1.
        /// </summary>
        public List<int> addHpProb;
        private Hero owner;

        protected override void Start()
        {
            base.Start();
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            owner = h;
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                if (owner == null)
                    return;

                Trigger();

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

        void Trigger()
        {
            // Only the owning client rolls; Random.Range(0, 100) gives 0 to 99, so a value of 40
            // succeeds 40 times in 100.
            if (owner.IsOwner && UnityEngine.Random.Range(0, 100) < addHpProb[Level - 1])
            {
                // Truncated share of max HP; 5 percent of 130 is 6.5, which recovers 6.
                int recover_hp = (int)((owner.propertiesInspector.maxHp * recover_hp_percent / 100.0f));
                owner.RecoverHp(recover_hp);
            }
        }


    }
}
