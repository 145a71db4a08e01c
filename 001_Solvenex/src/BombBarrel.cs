/*
 * Exploding barrel that plays its animator's "bomb" state on request and reports whether layer 0
 * is in the barrel_drop state. It saves and restores its animation position through the Ludeo
 * state interface. It is registered with LudeoManager only between OnEnable and OnDisable. Start
 * copies bombDamge into the child DamageInfo once, so later edits to bombDamge are not passed on.
 */
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex
{
    public class BombBarrel : MonoBehaviour, IStateSaveable
    {
        public int bombDamge = 50;

        private Animator animator;

        void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }
        void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        void Start()
        {
            animator = GetComponent<Animator>();

            DamageInfo damage = GetComponentInChildren<DamageInfo>();
            damage.damage = bombDamge;
            damage.hard_value = 50;
        }

        public void Bomb()
        {
            animator.CrossFade("bomb", 0.03f);
        }

        public bool IsDroping()
        {
            // True only while layer 0's current state is exactly Base Layer.barrel_drop; the hash
            // of that name is recomputed on every call.
            return animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.barrel_drop");
        }
        #region 保存与恢复
        public void SetSaveState(TorritroStateObject saveDict)
        {
            if (animator)
            {
                saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);
            }

            // Path and key both come from this GameObject's hierarchy path, so renaming or
            // re-parenting the barrel changes the saved identity.
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {

        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // The animator is set in Start, so if it has not been set yet, the animation part of
            // the restore is skipped.
            if (animator)
            {
                int fullHash = 0;
                float normalizedTime = 0;
                bool loop = false;

                saveDict.TryGetAttribute("animFullPathHash", out fullHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);

                // Any saved time above 1 is clamped to the clip end, looping or not; for example,
                // 1.4 restores at 1. The modulo below therefore only sees values up to 1.
                if (normalizedTime > 1)
                { //setup to the end animation
                    animator.Play(fullHash, 0, 1);
                }
                else
                {
                    // For a looping clip a value such as 0.75 stays 0.75; only exactly 1 wraps
                    // back to 0.
                    if (loop) normalizedTime = normalizedTime % 1;
                    animator.Play(fullHash, 0, normalizedTime);
                }
            }
        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }
        #endregion
    }
}
