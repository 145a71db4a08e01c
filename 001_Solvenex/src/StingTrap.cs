/*
 * Runs a spike trap. Start pushes its damage value into each child DamageInfo, and a collider
 * tagged hero_shadow starts the activate animation. While enabled, the trap is registered with the
 * state-save manager so its animation state can be saved and restored.
 */
using UnityEngine;
using ND;
using DrareRix;

namespace Solvenex
{
    public class StingTrap : MonoBehaviour, ND.IStateSaveable
    {
        public int damage;

        private Animator animator;

        // Use this for initialization
        void Start()
        {
            animator = GetComponent<Animator>();
            DamageInfo[] damages = GetComponentsInChildren<DamageInfo>();
            foreach (DamageInfo d in damages)
            {
                d.damage = damage;
            }
        }

        void OnEnable()
        {
            // The null-conditional call skips registration when no manager instance exists;
            // OnDisable deregisters to match.
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                animator.CrossFade("activate", 0.05f);
            }
        }
        public void SetSaveState(TorritroStateObject saveDict)
        {
            if (animator)
            {
                // Saves layer 0's current state hash and normalized time, plus the object's path
                // and key, so RestoreState can resume at the same point.
                var clipInfos = animator.GetCurrentAnimatorStateInfo(0);
                saveDict.SetAttribute("animFullPathHash", clipInfos.fullPathHash);
                saveDict.SetAttribute("normalizedTime", clipInfos.normalizedTime);
            }

            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(gameObject, true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            if (animator)
            {
                int hash = 0;
                float normalizedTime = 0;
                saveDict.TryGetAttribute("animFullPathHash", out hash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);

                // The integer part of normalizedTime counts completed loops, so 2.3 becomes 0.3
                // before Play jumps to that point in the saved state.
                normalizedTime %= 1;
                animator.Play(hash, 0, normalizedTime);
            }
        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return ND.Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}
