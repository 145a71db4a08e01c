/*
 * Heals the holder when they hit a monster, using a seeded chance and a cooldown. PickUp
 * subscribes the item to character-attack events. onNotify keeps only the owner's own attacks, and
 * only once duration seconds have passed since the last heal. Trigger then rolls, heals, shows the
 * number and effect, and reports the trigger from the owning client. OnDestroy unsubscribes the
 * item.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Solvenex
{
    public class HairOfLilith : PropTreasure, Observer
    {
        public int trigger_percent = 15;//触发概率
        public float recovery_hp_percent = 0.3f;//回复生命百分比
        public int duration = 10;
        /// <summary>
        /// Time of the last successful heal, in realtimeSinceStartup seconds; it starts at 0, so no
        /// heal can happen in the first duration seconds after startup.
        /// </summary>
        float last_time = 0;
        protected override void PickUp()
        {
            base.PickUp();
            CharacterAttackSub.GetInstance().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                //【BUG追踪 2023-04-20】 如果装备者物体消失，下面代码会抛出空指针异常，导致其他装备单位后续代码无法执行。
                if (props.Owner == null)
                {
                    return;
                }

                // Cooldown check: with duration 10, a heal at 100.0 s blocks further heals until
                // realtime passes 110.0 s.
                if (Time.realtimeSinceStartup - last_time > duration)
                {
                    AttackInfo attackInfo = (AttackInfo)(obEvent.obj);
                    if (attackInfo != null)
                    {
                        if (attackInfo.attacker != null && attackInfo.attacker.name == props.Owner.name)
                            Trigger(attackInfo);
                    }
                }
            }
        }

        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);//从被动触发道具发放者中移出自己
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        void Trigger(AttackInfo attackInfo)
        {
            if (attackInfo.injurer != null && attackInfo.injurer.GetComponent<Monster>() != null)
            {
                // The global generator is reseeded with the shared Sync_Seed so each client draws
                // the same roll in 0–99, then its earlier state is restored so other Random users
                // see no change; only the owning client chooses the next seed.
                UnityEngine.Random.State tmp_state = UnityEngine.Random.state;
                UnityEngine.Random.InitState(props.Sync_Seed);
                int roll = UnityEngine.Random.Range(0, 100);
                if (props.IsOwner)
                    props.Sync_Seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                UnityEngine.Random.state = tmp_state;
                if (roll < trigger_percent)
                {
                    // The cooldown starts only on a successful roll, so a failed roll can be
                    // retried on the next hit.
                    last_time = Time.realtimeSinceStartup;
                    // Heal is attack times recovery_hp_percent, truncated: attack 45 at 0.3 gives
                    // 13.
                    int hp_value = (int)(props.Owner.propertiesInspector.attack * recovery_hp_percent);
                    props.Owner.propertiesInspector.CurrentHp += hp_value;
                    props.Owner.DamageValueShow(hp_value, false, Debuff.DebuffType.None);

                    if(props.Owner.IsOwner)
                    {
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                    }

                    ShowEffect();
                }
            }
        }

        void ShowEffect()
        {
            GameObject effect_obj = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
            Vector3 pos_base = Vector3.zero;
            pos_base.x = props.Owner.transform.position.x;
            pos_base.y = props.Owner.transform.position.y;
            pos_base.y -= 0.1f;
            effect_obj.transform.position = pos_base;
        }
    }
}
