/*
 * Strikes back at whoever hurts the holder. PickUp subscribes the item to be-attacked events.
 * While the item is charged, a hit on the owner makes Refelect roll with the shared seed. On
 * success it spawns revenge_prefab at the owner's feet with a damage collider scaled from the
 * damage taken, then discharges. Update recharges the item about ten seconds after each discharge.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solvenex
{
    public class HeartOfRevenge : PropTreasure, Observer
    {
        public int refelect_rate = 30;//触发概率
        public int refelect_damage_percent = 300;//反射伤害比例
        public GameObject revenge_prefab;

        private bool canActive = false;
        /// <summary>
        /// Recharge countdown; it starts at 0, so the item charges on the first Update after
        /// pickup, and each recharge sets it back to 10 for the next cycle.
        /// </summary>
        private float active_interval_timer = 0.0f;

        void Update()
        {
            if (!props.isPickup)
            {
                return;
            }

            if (!canActive)
            {
                // Counts down only while discharged, so a trigger at time t is followed by a
                // recharge roughly 10 s later.
                active_interval_timer -= Time.deltaTime;
                if (active_interval_timer < 0)
                {
                    canActive = true;
                    active_interval_timer = 10;
                }
            }
        }

        protected override void PickUp()
        {
            base.PickUp();
            CharacterBeAttackedSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (!canActive)
            {
                return;
            }

            if (obEvent.type == ObEventType.CharacterBeAttacked)
            {
                AttackInfo attackInfo = (AttackInfo)(obEvent.obj);
                Refelect(attackInfo);
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);//从被动触发道具发放者中移出自己
        }

        void Refelect(AttackInfo attackInfo)
        {
            if (attackInfo.attacker == null)
            {
                return;
            }

            if (props.Owner == null)
            {
                return;
            }

            // The injured object is matched to the owner by name, so hits on other characters are
            // ignored.
            if (attackInfo.injurer.name != props.Owner.transform.name)
            {
                return;
            }

            // Roll in 0–99 drawn from the shared seed, with the global Random state saved and
            // restored; only the owner picks the next seed.
            UnityEngine.Random.State tmp_state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(props.Sync_Seed);
            int roll = UnityEngine.Random.Range(0, 100);
            if (props.IsOwner)
                props.Sync_Seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            UnityEngine.Random.state = tmp_state;

            if (roll < refelect_rate)
            {
                GameObject effect_obj = GameObject.Instantiate<GameObject>(revenge_prefab);
                effect_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                Vector3 pos = props.Owner.transform.position;
                pos.y -= 0.02f;
                effect_obj.transform.position = pos;
                DamageInfo damageInfo = effect_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                // Example: 20 real damage at 300 percent gives a 60 damage collider, tagged with
                // the owner's team type.
                damageInfo.damage = attackInfo.real_damage * refelect_damage_percent / 100;
                damageInfo.tag = "mDamage_collider";
                damageInfo.attacker_team_type = props.Owner.MyTeamType;

                // A failed roll leaves the item charged; only a success starts the cooldown.
                canActive = false;

                if(props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
            }
        }
    }
}
