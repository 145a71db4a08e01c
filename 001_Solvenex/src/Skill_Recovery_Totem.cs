/*
 * Totem entity with no damage of its own. It moves into the stage's temp layer and relies on the
 * AnimEvtLoop animation event to replay idle until loop_times passes loop_time_limits, then plays
 * die. The loop count and the base-layer animation state are saved and restored, so a restored
 * totem resumes at the same clip, time and loop count.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Recovery_Totem : Entity
    {
        private Animator _animator;

        [SerializeField]
        private int loop_time_limits = 5;

        private int loop_times;

        protected override void Start()
        {
            base.Start();
            loop_times = 0;
            _animator = GetComponent<Animator>();
            base.transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
        }

        /// <summary>
        /// With the default limit of 5, six calls replay idle and the seventh plays die, because
        /// the check is strictly greater-than.
        /// </summary>
        private void AnimEvtLoop()
        {
            if (loop_times > loop_time_limits)
            {
                _animator.Play("Base Layer.die", 0, 0f);
            }
            else
            {
                loop_times++;
                _animator.Play("Base Layer.idle", 0, 0f);
            }
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            if (_animator)
            {
                saveDict.SetAttribute("animFullPathHash", _animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("normalizedTime", _animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("loop", _animator.GetCurrentAnimatorStateInfo(0).loop);
            }
            saveDict.SetAttribute("loop_times", loop_times);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            if (_animator)
            {
                int stateHash = 0;
                float normalizedTime = 0f;
                bool isLoop = false;
                saveDict.TryGetAttribute("animFullPathHash", out stateHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out isLoop);
                // A saved time above 1 resumes at the clip's end. At or below 1, a looping state
                // keeps only its fractional part, so exactly 1.0 restarts at 0.
                if (normalizedTime > 1f)
                {
                    _animator.Play(stateHash, 0, 1f);
                }
                else
                {
                    if (isLoop)
                    {
                        normalizedTime %= 1f;
                    }
                    _animator.Play(stateHash, 0, normalizedTime);
                }
            }
            saveDict.TryGetAttribute("loop_times", out loop_times);
        }
    }
}
