/*
 * Gives the holder a timed buff on some kills. After pickup it observes enemy-killed events. When
 * the living owner is the named killer, a roll with the shared seed below triggerPossibility calls
 * TriggerEffect(true). That adds 10 attack, removes 10 defence, raises the move speed factor by
 * 0.2 and attaches an effect. Update ends the buff after duration seconds with
 * TriggerEffect(false), which applies the opposite amounts. Kills during the buff are ignored, so
 * it neither stacks nor restarts.
 */
using System;
using UnityEngine;

namespace Solvenex
{
    public class MadKingsRing : PropTreasure, Observer
    {
        public int triggerPossibility = 5;
        public float duration = 15;
        public GameObject buffEffect_prefab;

        /// <summary>
        /// Seconds the current buff has run, reset to 0 on each state change.
        /// </summary>
        private float duration_timer = 0.0f;
        private bool isTriggerEffect = false;
        private GameObject buffEffectObj;

        void Update()
        {
            if (isTriggerEffect)
            {
                duration_timer += Time.deltaTime;
                // With duration 15, the buff ends on the first frame after more than 15 s have
                // accumulated.
                if (duration_timer > duration)
                {
                    TriggerEffect(false);
                }
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }

        protected override void PickUp()
        {
            base.PickUp();
            EnemyKilledSub.getSingleton().addObserver(this);
            Debug.Log("pick up MadKingsRing");
        }

        public void onNotify(ObEvent obEvent)
        {
            if (isTriggerEffect)
            {
                return;
            }

            if (obEvent.type == ObEventType.MonsterKilled)
            {
                if (obEvent.obj == null)
                {
                    return;
                }

                if (props.Owner == null)
                {
                    return;
                }

                MonsterValue monsterValue = (MonsterValue)obEvent.obj;
                // The killer is matched by name, not by object.
                if (monsterValue.attaker_name != props.Owner.name)
                {
                    return;
                }

                if (props.Owner.IsAlive)
                {
                    // Roll in 0–99 from the shared seed, with the global Random state saved and
                    // restored; only the owner picks the next seed. triggerPossibility 5 passes on
                    // 0–4.
                    UnityEngine.Random.State tmp_state = UnityEngine.Random.state;
                    UnityEngine.Random.InitState(props.Sync_Seed);
                    int result = UnityEngine.Random.Range(0, 100);
                    if (props.IsOwner)
                        props.Sync_Seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                    UnityEngine.Random.state = tmp_state;

                    if (result < triggerPossibility)
                    {
                        TriggerEffect(true);
                    }
                }
            }
        }

        public void TriggerEffect(bool trigger)
        {
            if (null == props.Owner)
            {
                return;
            }

            Debug.Log("TriggerEffect MadKingsRing : " + trigger.ToString());
            // Stats change only when the state flips, so the bonuses are added and removed in
            // pairs, and repeated calls with the same value do nothing.
            if (isTriggerEffect != trigger)
            {
                isTriggerEffect = trigger;
                duration_timer = 0;

                if (trigger)
                {
                    props.Owner.propertiesInspector.attack += 10;
                    props.Owner.propertiesInspector.defence -= 10;
                    props.Owner.moveSpeed_factor += 0.2f;

                    buffEffectObj = GameObject.Instantiate<GameObject>(buffEffect_prefab);
                    buffEffectObj.transform.parent = props.Owner.NoumenonTransform;
                    buffEffectObj.transform.localScale = Vector3.one;
                    // The effect is parented to the noumenon at unit scale and a fixed offset.
                    buffEffectObj.transform.localPosition = new Vector3(-0.4f, -0.32f, 0);
                }
                else
                {
                    props.Owner.propertiesInspector.attack -= 10;
                    props.Owner.propertiesInspector.defence += 10;
                    props.Owner.moveSpeed_factor -= 0.2f;

                    if (buffEffectObj != null)
                    {
                        GameObject.Destroy(buffEffectObj);
                    }
                }
            }
        }
    }
}
