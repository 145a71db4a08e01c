/*
 * Knocks back monsters that hit the holder. After pickup it observes after-hit events.
 * PushAwayAttacker filters the attacker and records or refreshes one PushUnit per monster, with a
 * direction. Update moves each recorded monster through moveHandler.offset_x for rebound_duration
 * seconds. It drops each entry 10 s after that monster's last hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solvenex
{
    public class MutantSharkskin : PropTreasure, Observer
    {
        public float rebound_speed = 6;
        public float rebound_duration = 1.0f;

        /// <summary>
        /// Created in Start; holds one entry per monster, reused when the same monster hits again.
        /// </summary>
        List<PushUnit> push_list;

        class PushUnit
        {
            public Monster push_monster = null;
            public float push_timer = 0;
            public int push_dir = 0;//-1 left 1right
        }

        protected override void Start()
        {
            base.Start();
            push_list = new List<PushUnit>();
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        protected override void PickUp()
        {
            base.PickUp();
            CharacterBeAttackedAfterSub.GetInstance().addObserver(this);
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);//从被动触发道具发放者中移出自己
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterBeAttackedAfter)
            {
                if (props.Owner == null)
                {
                    return;
                }

                AttackInfo attackInfo = (AttackInfo)(obEvent.obj);
                if (attackInfo.injurer != null && attackInfo.injurer.name.Equals(props.Owner.transform.name))
                {
                    PushAwayAttacker(attackInfo);
                }
            }
        }

        void PushAwayAttacker(AttackInfo atkInfo)
        {
            // Hits with hard_value 25 or more, missing attackers, non-monsters and bosses cause no
            // push.
            if (atkInfo.hard_value >= 25)
            {
                return;
            }

            if (atkInfo.attacker == null)
            {
                return;
            }

            Monster monster = atkInfo.attacker.GetComponent<Monster>();
            if (monster == null)
            {
                return;
            }

            if (monster.m_isBoss)
            {
                return;
            }

            //【不知道怎么统计那些怪物能被击退，那些怪物不能被击退，此处是强行设定】
            if (!(monster.m_isEffectByDebuff && monster.m_isCanKonckBack && monster.m_isCanFellDown)) {
                if (!monster.name.Contains("demonArmor") 
                    && !monster.name.Contains("bat") 
                    && !monster.name.Contains("gargoyle") 
                    && !monster.name.Contains("ghostInArms") 
                    && !monster.name.Contains("giantSalamander") 
                    && !monster.name.Contains("skull_bronzeGuard"))
                {
                    return;
                }
            }

            PushUnit pushUnit = null;
            for (int i = 0; i < push_list.Count; ++i)
            {
                PushUnit tmp = push_list[i];
                if (tmp.push_monster == monster)
                {
                    pushUnit = tmp;
                    break;
                }
            }

            if (pushUnit == null)
            {
                pushUnit = new PushUnit();
                push_list.Add(pushUnit);
            }

            // Refreshing an existing entry restarts its push from full speed with the new
            // direction.
            pushUnit.push_monster = monster;
            pushUnit.push_timer = 0;
            // attack_dir RIGHT maps to push_dir -1, and any other direction maps to 1.
            pushUnit.push_dir = atkInfo.attack_dir == DIR.RIGHT ? -1 : 1;
        }

        void Update()
        {
            // Without an owner no timers advance, so entries neither move nor expire.
            if (props.Owner == null)
            {
                return;
            }

            for (int i = 0; i < push_list.Count; i++)
            {
                PushUnit pushUnit = push_list[i];
                pushUnit.push_timer += Time.deltaTime;
                // A destroyed monster is skipped, but its timer still grows, so its entry is
                // removed later.
                if (pushUnit.push_monster != null)
                {
                    if (pushUnit.push_timer < rebound_duration)
                    {
                        float percent = pushUnit.push_timer / rebound_duration;
                        // Speed eases from rebound_speed to 0 along a quarter cosine and is added
                        // once per Update, unscaled by frame time: rebound_speed 6,
                        // rebound_duration 1 and timer 0.5 give 6 × cos(π/4) ≈ 4.24.
                        float rebound_speed_once_time = rebound_speed * Mathf.Cos(Mathf.PI / 2 * percent);
                        rebound_speed_once_time *= pushUnit.push_dir;
                        pushUnit.push_monster.moveHandler.offset_x += rebound_speed_once_time;
                    }
                }
            }

            for (int i = push_list.Count - 1; i >= 0; i--)
            {
                // Entries stay for 10 s, well past the push, before removal; looping backwards
                // keeps RemoveAt from shifting items not yet visited.
                if (push_list[i].push_timer > 10)
                {
                    push_list.RemoveAt(i);
                }
            }
        }
    }
}
