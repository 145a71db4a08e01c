/*
 * Runs two timed phases on the potion's owner. Drinking sets the total duration and starts a
 * coroutine that applies an inspired phase: faster animation and movement, extra white HP, a
 * scaled cooldown factor and an attached effect. After take_effect_time seconds the coroutine
 * swaps that phase for a weak phase that slows animation and movement. Each stop method reverses
 * what its start method applied, and the isInspired and isWeak flags make a stop method return
 * early when its phase is not active. Update and StopEffect call the stop methods when the owner
 * dies or the potion ends.
 */
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class Adrenaline : Potion
    {
        public float speedAdd_factor = 1.25f;  
        public float speedDown_factor = 0.8f;
        public float cd_speed = 2f;     
        public int white_hp_percent = 10;
        public GameObject inspire_effect_prefab;
        public GameObject weak_effect_prefab;

        public int take_effect_time = 35;
        public int weak_time = 10;
        public string weak_effect_name;
        /// <summary>
        /// True from Inspire until StopInspire, so the stop method skips when there is nothing to
        /// undo; isWeak plays the same role for the weak phase.
        /// </summary>
        private bool isInspired;
        private bool isWeak;

        protected override void Update()
        {
            base.Update();

            if (Owner == null)
            {
                return;
            }

            // If the owner dies mid-phase, the modifiers are reverted at once instead of waiting
            // for the timer; the stop methods return early once their flag is clear, so reaching
            // this every frame changes nothing further.
            if (isInspired && !Owner.IsAlive)
            {
                StopInspire();
            }
            if (isWeak && !Owner.IsAlive)
            {
                StopWeak();
            }
        }

        protected override void DrinkPotion(int seed)
        {
            // The whole effect lasts both phases, e.g. 35 + 10 = 45 seconds with the defaults; it
            // is assigned before the base call.
            duration = take_effect_time + weak_time;
            base.DrinkPotion(seed);
            StartCoroutine(UserTimer());
        }

        IEnumerator UserTimer()
        {
            Inspire();
            yield return new WaitForSeconds(take_effect_time);
            Weak();
        }

        void Inspire()
        {
            isInspired = true;
            isWeak = false;
            // Animation speed is scaled only on the owning client, while the movement and cooldown
            // factors below are changed on every client.
            if (Owner.IsOwner)
            {
                Owner.multiplyAnimSpeedFactor(speedAdd_factor);
            }
            // Additive change: 1.25 adds 0.25 to the factor, and StopInspire subtracts the same
            // 0.25.
            Owner.moveSpeed_factor += (speedAdd_factor - 1f);

            // White HP bonus is a percentage of max HP, e.g. 10 percent of 200 gives 20.
            int add = Mathf.CeilToInt((white_hp_percent * Owner.propertiesInspector.maxHp) / 100);
            Owner.propertiesInspector.WhiteHp += add;

            // With cd_speed 2 the cooldown factor doubles; StopInspire divides it back.
            Owner.CDTimeFactor *= cd_speed;

            //添加 持续特效
            if (inspire_effect_prefab != null)
            {
                GameObject effect = Instantiate(inspire_effect_prefab);
                // The instance takes the prefab's name so StopInspire can find it under Owner.tip
                // by that name and destroy it.
                effect.transform.name = inspire_effect_prefab.transform.name;
                effect.transform.parent = Owner.tip;
                effect.transform.localPosition = new Vector3(0f, 0.3f, -0.3f);
                effect.transform.localScale = new Vector3(1.4f, 1.4f, 1f);
                effect.transform.localRotation = inspire_effect_prefab.transform.localRotation;
            }
        }

        void StopInspire()
        {
            if (isInspired == false)
            {
                return;
            }

            isInspired = false;
            if (Owner.IsOwner)
            {
                // Dividing by the same factor undoes the earlier multiply: 1 / 1.25 = 0.8.
                Owner.multiplyAnimSpeedFactor(1f / speedAdd_factor);
            }
            Owner.moveSpeed_factor -= (speedAdd_factor - 1f);
            Owner.CDTimeFactor /= cd_speed;

            if (inspire_effect_prefab != null)
            {
                Transform effect = Owner.tip.Find(inspire_effect_prefab.transform.name);
                if (effect != null)
                {
                    Destroy(effect.gameObject);
                }
            }
        }

        void Weak()
        {
            // Ends the inspired phase first, so its modifiers are reverted before the slowdown is
            // applied.
            StopInspire();

            isWeak = true;
            // Switches the displayed effect name to the weak phase.
            effectName = weak_effect_name;
            if (Owner.IsOwner)
            {
                Owner.multiplyAnimSpeedFactor(speedDown_factor);
            }
            // speedDown_factor 0.8 adds -0.2 to the movement factor; StopWeak removes it.
            Owner.moveSpeed_factor += (speedDown_factor - 1f);

            //添加 持续特效
            if (weak_effect_prefab != null)
            {
                GameObject effect = Instantiate(weak_effect_prefab);
                effect.transform.name = weak_effect_prefab.transform.name;
                effect.transform.parent = Owner.tip;
                effect.transform.localPosition = new Vector3(0f, 0.3f, -0.3f);
                effect.transform.localScale = new Vector3(1.4f, 1.4f, 1f);
                effect.transform.localRotation = weak_effect_prefab.transform.localRotation;
            }
        }

        void StopWeak()
        {
            if (isWeak == false)
            {
                return;
            }

            isWeak = false;
            if (Owner.IsOwner)
            {
                // 1 / 0.8 = 1.25 restores the animation speed that Weak scaled down.
                Owner.multiplyAnimSpeedFactor(1f / speedDown_factor);
            }
            Owner.moveSpeed_factor -= (speedDown_factor - 1f);

            if (weak_effect_prefab != null)
            {
                Transform effect = Owner.tip.Find(weak_effect_prefab.transform.name);
                if (effect != null)
                {
                    Destroy(effect.gameObject);
                }
            }
        }

        /// <summary>
        /// Only shows the effect; the phase changes come from UserTimer, not from this call.
        /// </summary>
        [DoNotRenameAttribute]
        protected override void TakeEffect()
        {
            ShowEffect();
        }

        protected override void StopEffect()
        {
            if (IsUsing == false)
            {
                return;
            }
            // After the base stop, StopWeak reverts the slowdown if the weak phase is active and
            // returns early otherwise.
            base.StopEffect();
            StopWeak();
        }
    }

}
