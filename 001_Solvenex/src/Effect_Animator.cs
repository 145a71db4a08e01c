/*
 * An effect that restarts its Animator on each init. It marks itself reusable once layer 0's
 * normalized time passes 2, meaning the current state has run for twice its length. Save and
 * restore record the state, its time and its loop flag so a restored effect continues where it
 * stopped.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
	public class Effect_Animator : Effect
	{
		private Animator animator;

        // Use this for initialization
        protected override void Start () {
			base.Start();

			// init, reached through base.Start, normally assigns the animator before this line.
			if (null == animator)
				animator = GetComponent<Animator>();
		}

		// Update is called once per frame
		protected override void Update()
		{
			base.Update();
			if (!can_reues)
			{
                // normalizedTime counts whole plays, so 2.0 means two full runs of the state.
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 2)
                    can_reues = true;
            }
		}

		public override void init()
		{
			base.init();
			if (null == animator)
				animator = GetComponent<Animator>();
            animator.Play(0, 0, 0);
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            if (animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);

                // Saved times beyond 1 are restored at the clip's end; for example, 1.4 plays at
                // 1. For a looping state in the other branch, only an exact 1 changes, wrapping to
                // 0.
                if (normalizedTime > 1)
                {
                    animator.Play(animFullPathHash, 0, 1);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime %= 1;
                    }
                    animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
        }
    }
}
