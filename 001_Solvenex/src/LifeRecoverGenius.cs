/*
 * Heals the owning hero over time once its health drops below 30 percent of maximum. TakeEffect
 * records the hero and arms the trigger. On the first such drop, Update starts a heal window of
 * duration_list[Level - 1] seconds that heals once at once and then about once per second. The
 * trigger stays spent until an effective-stage-change notification rearms it; Start subscribes to
 * that subject and destruction unsubscribes. Each heal adds a floored recover_hp_percent share of
 * max health, shows the number and places a supply effect under the hero's body.
 */
using System;
using Photon.Pun;
using UnityEngine;
using System.Collections.Generic;


namespace Solvenex
{
    public class LifeRecoverGenius : Genius, Observer
    {
        /// <summary>
        /// Percent of max HP restored on each tick.
        /// </summary>
        public int recover_hp_percent = 5;

        private Hero owner;
        private DDSystem ddSystem;
        /// <summary>
        /// Armed by TakeEffect and by each stage change, and cleared when the low-health heal
        /// starts, so the heal fires at most once per stage.
        /// </summary>
        private bool isCanTrigger;


        /// <summary>
        /// Heal window length in seconds per level, indexed by Level - 1.
        /// </summary>
        public List<int> duration_list;
        /// <summary>
        /// Seconds left in the current heal window.
        /// </summary>
        private float timer;
        /// <summary>
        /// Seconds until the next tick inside the window; reset to 1 after each tick.
        /// </summary>
        private float interval_timer;
        private float delayTriggerTimer;
        protected override void Start()
        {
            base.Start();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            owner = h;
            timer = 0;
            isCanTrigger = true;
        }

        protected override void Update()
        {
            if (owner == null)
                return;

            // While this value is positive it grows each frame and blocks the rest of Update; once
            // past 2 seconds it becomes -1 and stops blocking.
            if (delayTriggerTimer > 0)
            {
                delayTriggerTimer += Time.deltaTime;
                if (delayTriggerTimer > 2f)
                {
                    delayTriggerTimer = -1;
                }
                return;
            }


            // A dead hero cancels any heal window that is running.
            if (!owner.IsAlive)
            {
                timer = 0;
                return;
            }

            base.Update();

            // Health ratio; 25 of 100 gives 0.25, which is below the 0.3 threshold.
            float cur_hp_percent = (float)owner.propertiesInspector.CurrentHp / (float)owner.propertiesInspector.maxHp;
            if (isCanTrigger && cur_hp_percent < 0.3f)
            {
                isCanTrigger = false;

                timer = duration_list[Level - 1];
                interval_timer = 1;
                Healing();

            }

            // A tick happens each time interval_timer reaches zero, so a 5-second window gives the
            // first heal plus about one more per second.
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                interval_timer -= Time.deltaTime;

                if (interval_timer <= 0)
                {
                    interval_timer = 1;
                    Healing();
                }
            }

        }


        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                if (owner == null)
                    return;

                isCanTrigger = true;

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


        void Healing()
        {
            // Floor of the percentage of max HP; 5 percent of 130 is 6.5, which heals 6.
            int healHp = Mathf.FloorToInt((float)recover_hp_percent / 100 * owner.propertiesInspector.maxHp);
            owner.propertiesInspector.CurrentHp += healHp;
            owner.DamageValueShow(healHp, false);

            // The effect is optional; if none is returned, the heal still applies without the
            // visual.
            GameObject get_supply_effect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
            if (get_supply_effect != null)
            {
                Transform noumenon = owner.transform.Find("noumenon");
                get_supply_effect.transform.parent = noumenon;
                // Cancels the noumenon child's own local x offset and lowers the effect by
                // BodyHeight.
                get_supply_effect.transform.localPosition = new Vector3(-noumenon.transform.localPosition.x, -owner.BodyHeight, 0);
                Entity entity = get_supply_effect.GetComponent<Entity>();
                entity.changeDir(owner.getDir());
            }
        }

        public override string Intro
        {
            get
            {
                // Format arguments are next-level duration, then current duration; at the cap the
                // next value repeats the last list entry.
                int cur_duration = Level == 0 ? 0 : duration_list[Level - 1];
                int max_duration = Level >= MaxLevel ? duration_list[MaxLevel - 1] : duration_list[Level];
                string full = string.Format(base.Intro, max_duration, cur_duration);
                if (Level >= MaxLevel)
                {
                    string[] strArrTmp = full.Split('\n');
                    full = "";
                    for (int i = 0; i < strArrTmp.Length; i++)
                    {
                        if (i == 1)
                            continue;
                        full += strArrTmp[i] + "\n";
                    }
                }

                return full;
            }
        }


    }



}
