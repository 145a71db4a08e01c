/*
 * When its owner hits something, this treasure rolls a seeded chance of poinsoned_pro out of 100
 * to poison the target monster. The poison does damage over duration, and a poison-burst effect is
 * placed on the target. After a successful roll, a 0.5-second window blocks all further
 * notifications. Update counts that window down.
 */
using UnityEngine;

namespace Solvenex {
public class BramblesFlower : PropTreasure, Observer
    {
        //需编辑数值
        public float poinsoned_pro          = 20;
        public int    duration              = 3;
        public int    damage                = 5;
        
        /// <summary>
        /// While this is above zero, onNotify ignores every event; Update lowers it each frame.
        /// </summary>
        private float canEffect_timer = 0;
        private const float canEffect_interval = 0.5F;


        protected override  void PickUp()
        {
            base.PickUp();
            CharacterAttackSub.GetInstance().addObserver(this);
        }

        private void Update()
        {
            if (canEffect_timer > 0)
                canEffect_timer -= Time.deltaTime;
        }
        #region 观察者接口
        public void onNotify(ObEvent obEvent)
        {
            // Checked before the event type, so the lockout blocks all events.
            if (canEffect_timer > 0)
                return;
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                if (props.Owner == null)
                    return;
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                PoinsonedCalcul(attackInfo);
            }

        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }
        #endregion

        /// <summary>
        /// 触发，伤害计算，给怪物增加中毒DEBUFF
        /// </summary>
        /// <param name="attackInfo"></param>
        private void PoinsonedCalcul(AttackInfo attackInfo)
        {
            if (attackInfo.injurer == null)
                return;
            if (attackInfo.attacker == null)
                return;
            if (props.Owner == null)
                return;
            if (!attackInfo.attacker.name.Equals(props.Owner.transform.name))
                return;

            //伪随机，让其他玩家知道它触发了
            var state = Random.state;
            // The shared seed gives every client the same roll for the same hit.
            Random.InitState(props.Sync_Seed);
            int randomNum = Random.Range(0,100);
            //提前更新随机种子 供下次使用
            if(props.IsOwner)
                props.Sync_Seed = Random.Range(int.MinValue+1,int.MaxValue-1);
            Random.state = state;
            // With poinsoned_pro 20, rolls 0 to 19 succeed, 20 of the 100 values.
            if (randomNum < poinsoned_pro)
            {
                // The lockout starts before the monster check, so a success against a non-monster
                // or an already poisoned monster still blocks triggers for 0.5 seconds.
                canEffect_timer = canEffect_interval;
                Monster monster = attackInfo.injurer.GetComponent<Monster>();
                // A monster that is already poisoned gets no new debuff, no trigger report and no
                // effect.
                if (monster == null || monster.IsDebuffTakeEffect(Debuff.DebuffType.Poisoned))//中毒状态下 不需要触发
                    return;
                monster.GetDebuff(Debuff.DebuffType.Poisoned, damage, duration,1,null);
                if (props.Owner.IsOwner)
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);

                // The effect sits 0.01 below the target, and each of its children sits 0.6 above
                // that point.
                GameObject bombEffect = ddSystem.effectsMgr.getEffectByName("atkWith_PoisonElementForce");
                Vector3 bombPos = attackInfo.injurer.transform.position;
                bombPos.y -= 0.01F;
                bombEffect.transform.position = bombPos;
                Vector3 bombPos2 = bombPos;
                bombPos2.y += 0.6F;
                for (int i = 0; i < bombEffect.transform.childCount; i++)
                {
                    bombEffect.transform.GetChild(i).position = bombPos2;
                }
            }
        }

    }
}
