/*
 * Money pickup particle effect. init restarts the particle system, and Update counts duration
 * down, stops emission, then waits one more second before setting can_reues. Both timers are saved
 * and restored, so a restored effect resumes at the same phase.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class GetMoneyEffect : Effect
    {
        public ParticleSystem mParticleSystem;
        //持续时间
        public float duration;
        private float duration_timer;
        private float stop_timer;

        public override void init()
        {
            base.init();
            duration_timer = duration;
            stop_timer = 0;
            // Clear removes particles left from a previous use before playing again.
            mParticleSystem.Clear();
            mParticleSystem.Play();
        }

        protected override void Update()
        {
            base.Update();
            if (duration_timer > 0)
            {//经过duration_timer时长后，动画结算
                duration_timer -= Time.deltaTime;
                if (duration_timer <= 0)
                {
                    mParticleSystem.Stop();
                    // Emission has stopped, but live particles keep fading out during this second.
                    stop_timer = 1;//还要保持一会效果，等动画结算完毕
                }
            }
            // stop_timer is set only when duration_timer runs out, so can_reues is set once per
            // init. If duration is 0 or less, neither timer starts and the effect never sets
            // can_reues on its own.
            if (stop_timer > 0)
            {
                stop_timer -= Time.deltaTime;
                if (stop_timer <= 0)
                {
                    can_reues = true;
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("duration_timer", duration_timer);
            saveDict.SetAttribute("stop_timer", stop_timer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("stop_timer", out stop_timer);
        }
    }
}
