/*
 * Heals the owner by recoverHp_eachTime whenever the owner lands a critical hit, then rests for
 * takeEffect_interval seconds. The item listens to the attack subject and matches the attacker to
 * the owner by name. It then shows the healed amount and an effect, and only the owning client
 * reports the trigger.
 */
using UnityEngine;
using static Solvenex.DDSystem;

namespace Solvenex
{
    /// <summary>
    /// 狂暴者之戒： 攻击暴击时 回复hp
    /// </summary>
    public class RingOfBerserker : PropTreasure, Observer
    {
        public int recoverHp_eachTime;

        public int takeEffect_interval;
        public GameObject effect_prefab;

        /// <summary>
        /// Seconds left before the next heal; counts down in Update only after pickup and blocks
        /// onNotify while above zero.
        /// </summary>
        float takeEffect_timer;

        protected override void PickUp()
        {
            base.PickUp();

            CharacterAttackSub.GetInstance().addObserver(this);
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
        
        void Update()
        {
            if (!props.isPickup)
                return;

            if (takeEffect_timer > 0)
            {
                takeEffect_timer -= Time.deltaTime;
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            if (takeEffect_timer > 0)
            {
                return;
            }

            if (props.Owner == null)
                return;

            if (obEvent.type == ObEventType.CharacterAttack)
            {
                if (props.Owner == null)
                    return;

                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                if (attackInfo != null && attackInfo.attacker != null && attackInfo.attacker.name.Equals(props.Owner.transform.name))
                {
                    if (attackInfo.isCritial)
                    {
                        // Starts the rest period before healing: with an interval of 3, crits in
                        // the next 3 s heal nothing.
                        takeEffect_timer = takeEffect_interval;

                        {
                            // Adds directly to CurrentHp and passes the same amount to
                            // DamageValueShow.
                            props.Owner.propertiesInspector.CurrentHp += recoverHp_eachTime;
                            props.Owner.DamageValueShow(recoverHp_eachTime);
                        }

                        // The effect is fetched from the effects manager by the prefab's name, not
                        // instantiated from the prefab.
                        GameObject tempGo = ddSystem.effectsMgr.getEffectByName(effect_prefab.name);
                        Transform mNoumenonTransform = props.Owner.NoumenonTransform;
                        tempGo.transform.parent = mNoumenonTransform;
                        // Under the noumenon, the offsets cancel the noumenon's own x offset and
                        // lower the effect by BodyHeight.
                        tempGo.transform.localPosition = new Vector3(-mNoumenonTransform.transform.localPosition.x, -props.Owner.BodyHeight, 0);

                        if (props.Owner.IsOwner)
                        {
                            PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                        }
                    }
                }
            }
        }
        
        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }
    }
}
