/*
 * Gives the owner's non-critical attacks an extra chance to become critical. After pickup it
 * listens for attack events and handles those whose attacker name matches the owner. It rolls 0–99
 * from a seed shared through props, so clients holding the same seed get the same roll. A roll
 * below critical_pro marks the attack critical, reports the trigger and attaches an effect. A
 * successful roll also starts a half-second cooldown during which every notification is ignored.
 */
using UnityEngine;
namespace Solvenex
{
    public class Eyepatch : PropTreasure, Observer
    {
        public float critical_pro = 10f;
        /// <summary>
        /// Set to the interval on success and counted down by Update.
        /// </summary>
        private float canEffect_timer = 0f;
        private const float canEffect_interval = 0.5f;
        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        void Update()
        {
            if(canEffect_timer > 0)
            {
                canEffect_timer -= Time.deltaTime;
            }
        }

        void OnDestroy() 
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }
        protected override void PickUp()
        {
            base.PickUp();
            CharacterAttackSub.GetInstance().addObserver(this);
        }
        public void onNotify(ObEvent obEvent)
        {
            // The cooldown is checked before the event type, so any event that arrives during the
            // cooldown is skipped.
            if (canEffect_timer > 0) return;

            if (obEvent.type == ObEventType.CharacterAttack)
            {
                if ((null == props.Owner))
                {
                    return;
                }
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                CriticalCalcul(attackInfo);
            }
        }
        void CriticalCalcul(AttackInfo attackInfo)
        {
            if (attackInfo.attacker == null)
            {
                return;
            }

            if ((null == props.Owner))
            {
                return;
            }
            
            if (attackInfo.attacker.name != props.Owner.transform.name)
            {
                return;
              
            }
            // Attacks that are already critical are left alone and use no roll, so the seed does
            // not change for them.
            if(attackInfo.isCritial == false)
            {
                // Unity's global random state is saved and later restored, so this seeded roll
                // does not shift other code that uses UnityEngine.Random.
                var state = UnityEngine.Random.state;
                UnityEngine.Random.InitState(props.Sync_Seed);
                int roll = UnityEngine.Random.Range(0, 100);
                if (props.IsOwner)
                props.Sync_Seed = UnityEngine.Random.Range(-2147483647, 2147483646);
                UnityEngine.Random.state = state;

                // With roll in the range 0 to 99 and the default of 10, the values 0 to 9 succeed,
                // which gives 10 percent.
                if (roll < critical_pro)
                {
                    canEffect_timer = canEffect_interval;
                    attackInfo.isCritial = true;
                    if (props.Owner.IsOwner)
                    {
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                    }
                    GameObject critical_effect = ddSystem.effectsMgr.getEffectByName("eyepatch_effect");
                    // Parented to the owner so the effect follows them, placed slightly forward on
                    // z.
                    critical_effect.transform.parent = props.Owner.transform;
                    critical_effect.transform.localPosition = new Vector3(0, 0, -0.1f);
                }
            }
        }

    }
}
