/*
 * A treasure that, once picked up, watches attack events and can instantly kill a non-boss monster
 * that its owner hits. The kill needs the monster's HP to be at or below trigger_hp_percent of its
 * max. The roll draws from Unity's global Random, reseeded from props.Sync_Seed, then restores the
 * previous random state, and the owning client advances the seed. A success starts a cooldown of
 * duration seconds, zeroes the monster's HP, reports the trigger from the owner's client and
 * places the execute effect. The subscription made in PickUp is removed when the object is
 * destroyed.
 */
using UnityEngine;

namespace Solvenex
{
    public class ArmletOfAssassin : PropTreasure, Observer
    {
        //需编辑数值
        public int trigger_percent              = 30;
        public int trigger_hp_percent           = 40;
        public int duration                     = 5;
        /// <summary>
        /// Real time of the last kill, read with Time.realtimeSinceStartup, so the cooldown is not
        /// stretched or shortened by Time.timeScale.
        /// </summary>
        private float last_time                 = 0;
        protected override  void PickUp()
        {
            base.PickUp();
            CharacterAttackSub.GetInstance().addObserver(this);
        }

        #region 观察者接口
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                if (props.Owner == null)
                    return;
                // Strictly greater than: with duration 5 and a kill at 12.0 s, attacks up to 17.0
                // s are ignored.
                if (Time.realtimeSinceStartup - last_time > duration)
                {
                    AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                    // The attacker is matched to the owner by GameObject name.
                    if (attackInfo != null && attackInfo.attacker != null && attackInfo.attacker.name == props.Owner.name)
                        Trigger(attackInfo);
                }
                    
            }
        }

        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }
        #endregion


        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        void Trigger(AttackInfo attackInfo)
        {
            if (attackInfo.injurer != null)
            {
                Monster monster = attackInfo.injurer.GetComponent<Monster>();
                // The float casts avoid integer division, which would give 0 for any HP below max;
                // e.g. 35 of 100 gives 35, which is at or below 40, so the roll goes ahead.
                if (monster != null && !monster.m_isBoss && ((float)monster.propertiesInspector.CurrentHp / (float)monster.propertiesInspector.maxHp) * 100 <= trigger_hp_percent)
                {
                    
                    
                    //伪随机，让其他玩家知道它触发了
                    var state = Random.state;
                    // Seeding from the shared seed makes every client draw the same randomNum for
                    // this hit.
                    Random.InitState(props.Sync_Seed);
                    int randomNum = Random.Range(0, 100);
                    //提前更新随机种子 供下次使用
                    if (props.IsOwner)
                        props.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
                    // Restoring the saved state keeps this roll from shifting the random sequence
                    // other code sees.
                    Random.state = state;
                    if (randomNum < trigger_percent)
                    {
                        last_time = Time.realtimeSinceStartup;
                        monster.IsAlive = false;
                        monster.propertiesInspector.CurrentHp = 0;
                        if (props.Owner.IsOwner)
                            PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                        ShowEffect(monster);
                    }

                }
            }
        }

        void ShowEffect(Creature creature)
        {
            GameObject effect = ddSystem.effectsMgr.getEffectByName("execute");
            Vector3 pos = Vector3.zero;
            pos.x = creature.transform.position.x;
            // The effect sits 0.15 behind the creature's facing direction and 0.10 below its
            // position.
            pos.x -= creature.getDir() * 0.15f;
            pos.y = creature.transform.position.y;
            pos.y -= 0.10f;
            effect.transform.position = pos;
        }
    }
}
