/*
 * Drives the boss's skill animations. At start it sets a flag if any hero's bag holds a
 * pacification potion. Each PlaySkillLoop call then replays skillA until the loop counter runs
 * out, and finally picks skillB or skillC by comparing the hard value gathered since the counting
 * event against a threshold that grows with the number of living heroes. The loop counter and the
 * flag are saved and restored alongside the base state.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex
{
    public class BossMadKingAnim : MonsterAnim
    {

        private Monster _monster;
        private Animator m_Animator;
        private AI_Boss_MadKing _madKing;

        /// <summary>
        /// The hashes use the full "Base Layer." path, so Play matches these states by their full
        /// path on layer 0.
        /// </summary>
        private int SKILLA_HASH = Animator.StringToHash("Base Layer.skillA");
        private int SKILLB_HASH = Animator.StringToHash("Base Layer.skillB");
        private int SKILLC_HASH = Animator.StringToHash("Base Layer.skillC");

        [SerializeField]
        private int skill_loop_times = 5;
        [SerializeField]
        private int skill_hardvalue;

        private bool pacification;

        protected override void Start()
        {
            base.Start();

            _monster = GetComponent<Monster>();
            m_Animator = GetComponent<Animator>();
            _madKing = GetComponent<AI_Boss_MadKing>();

            // One hero carrying the potion is enough to set the flag, and nothing in this class
            // clears it again.
            for(int i=0;i< DDSystem.Instance.heros.Count; i++)
            {
                Hero hero = DDSystem.Instance.heros[i];
                if (hero == null) { continue; }

                BagSystem bag_sys = DDSystem.Instance.bagMgr.GetBagSystem(hero.NetId);
                if(bag_sys == null) { continue; }
                Item item = bag_sys.GetTreasureByType(Props.TreasureCategory.PotionOfPacification);
                Debug.LogWarning(item);
                if (item != null)
                {
                    Debug.LogWarning("HasPotion");
                    pacification = true;

                }
            }
        }


        [DoNotRename]
        void AnimEvtStartCalHardValue()
        {
            // Resets the accumulator so that only hard value added after this event counts in
            // PlaySkillLoop's threshold test.
            _monster.HardValueAddupFellDown = 0;
        }

        [DoNotRename]
        public void PlaySkillLoop()
        {
            // With the flag set, every loop call jumps straight to skillC, skips the skillA
            // replays and leaves the counter untouched.
            if (pacification) {

                PlaySkillFailed();
                return;
            }

            if (skill_loop_times> 0)
            {
                Debug.Log("LoopTimes:" + skill_loop_times.ToString());
                // Restarts skillA from time 0. With the default of 5, the counter allows five
                // replays before the hard value is judged.
                m_Animator.Play(SKILLA_HASH, 0, 0f);
                skill_loop_times--;
                return;
            }

            int total_hard_value = _monster.HardValueAddupFellDown;
            Debug.LogWarning("total_hard_value  " + total_hard_value.ToString());

            // Example: skill_hardvalue 100 and 2 living heroes give 100 × 2^0.6 ≈ 151.6, so a
            // total of 150 plays skillB. With no living heroes the threshold is 0, so any
            // non-negative total plays skillC.
            if ((float)total_hard_value < (float)skill_hardvalue * Mathf.Pow((float)DDSystem.Instance.GetAliveHerosCount(),0.6f))
            {
                PlaySkillSucceed();
            }
            else
            {
                PlaySkillFailed();
            }

        }

        public void PlaySkillSucceed()
        {
            m_Animator.Play(SKILLB_HASH, 0, 0f);
        }

        public void PlaySkillFailed()
        {
            m_Animator.Play(SKILLC_HASH, 0, 0f);
        }

        void InitLoopTimes(int loopTimes)
        {
            skill_loop_times = loopTimes;
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {

            base.SetSaveState(saveDict);
            // These keys must match the ones RestoreState reads back.
            saveDict.SetAttribute("skill_loop_times", skill_loop_times);
            saveDict.SetAttribute("pacification", pacification);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("skill_loop_times", out skill_loop_times);
            saveDict.TryGetAttribute("pacification", out pacification);
        }
    }
}
