/*
 * Repeats a skill animation a counted number of times, then ends it. Each PlaySkillLoop call
 * restarts the loop state and decrements the counter while it is positive; at zero it plays the
 * end state, which resets the counter to 5.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 红龙王动作动画相关接口<br/>
    /// 主要包括：<br/>
    /// - 技能循环<br/>
    /// - 循环结束
    /// </summary>
    public class BossRedDragonAnim : MonsterAnim
    {
        private int SKILL_START_HASH = Animator.StringToHash("Base Layer.skill");
        private int SKILL_ING_HASH = Animator.StringToHash("Base Layer.skillA");
        private int SKILL_END_HASH = Animator.StringToHash("Base Layer.skillC");

        /// <summary>
        /// The Inspector value only sets the first cycle; with 5, calls one to five replay the loop
        /// and the sixth plays the end.
        /// </summary>
        [SerializeField]
        private int skill_loop_times = 5;

        private Monster _monster;
        private Animator _animator;
        private AI_Boss_Red_Dragon _redDragon;

        protected override void Start()
        {
            base.Start();

            _monster = GetComponent<Monster>();
            _animator = GetComponent<Animator>();
            _redDragon = GetComponent<AI_Boss_Red_Dragon>();
        }
        
        [DoNotRename]
        public void PlaySkillLoop()
        {
            if (skill_loop_times > 0)
            {
                Debug.Log("LoopTimes:" + skill_loop_times);
                // Layer 0 at time 0 restarts the state from its first frame even if it is already
                // playing.
                _animator.Play(SKILL_ING_HASH, 0, 0);
                skill_loop_times--;
                return;
            }
            PlaySkillEnd();
        }
        
        public void PlaySkillEnd()
        {
            _animator.Play(SKILL_END_HASH, 0, 0);
            InitLoopTimes(5);
        }

        private void InitLoopTimes(int loopTimes)
        {
            skill_loop_times = loopTimes;
        }
    }
}
