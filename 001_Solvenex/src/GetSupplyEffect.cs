/*
 * Supply pickup particle effect. init clears and restarts the particles, and Update counts
 * duration down, stops emission, then waits two more seconds before setting can_reues. Both timers
 * go through save and restore, so a restored effect continues from the same phase.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class GetSupplyEffect : Effect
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
            mParticleSystem.Clear();
            // Stopping before Play makes emission restart from the beginning even if the system
            // was still playing.
            mParticleSystem.Stop();
            mParticleSystem.Play();
        }

        protected override void Update()
        {
            base.Update();
            if (duration_timer > 0)
            {
                duration_timer -= Time.deltaTime;
                if (duration_timer <= 0)
                {
                    mParticleSystem.Stop();
                    // The two-second tail lets already emitted particles finish before the effect
                    // reports can_reues.
                    stop_timer = 2;
                }
            }
            // With duration 0 or less this branch is never reached, because stop_timer stays 0.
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
