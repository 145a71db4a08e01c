/*
 * A particle effect that restarts every child ParticleSystem on init. It marks itself reusable
 * once none of them holds live particles, checked only after a one-second delay. The remaining
 * delay is saved and restored with the effect.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    /// <summary>
    /// 一个发射完后就可重用的粒子特效
    /// </summary>
    public class Effect_Particle : Effect
    {
        /// <summary>
        /// Child systems are collected on first use; the field is protected so subclasses can
        /// adjust them.
        /// </summary>
        protected ParticleSystem[] ps_arr = null;
        private float checkReuseDelay;
        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            if (ps_arr == null)
            {
                ps_arr = GetComponentsInChildren<ParticleSystem>();
            }
        }

        public override void init()
        {
            base.init();
            if (ps_arr == null)
            {
                ps_arr = GetComponentsInChildren<ParticleSystem>();
            }
            for (int i = 0; i < ps_arr.Length; ++i)
            {
                // Stop, Clear, then Play, so particles from a previous use do not carry over.
                ps_arr[i].Stop();
                ps_arr[i].Clear();
                ps_arr[i].Play();
            }
            // Waits one second before counting particles, so systems that have not emitted yet are
            // not taken as finished.
            checkReuseDelay = 1;
        }
        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
            if (can_reues)
            {
                return;
            }
            if (checkReuseDelay > 0)
            {
                checkReuseDelay -= Time.deltaTime;
                return;
            }
            else
            {
                bool t_isEnd = true;
                // Any system still holding particles keeps the effect busy. With no systems at
                // all, it becomes reusable right after the delay.
                for (int i = 0; i < ps_arr.Length; ++i)
                {
                    if (ps_arr[i].particleCount > 0)
                    {
                        t_isEnd = false;
                        break;
                    }
                }

                if (t_isEnd)
                {
                    can_reues = true;
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("checkReuseDelay", checkReuseDelay);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("checkReuseDelay", out checkReuseDelay);
        }
    }
}
