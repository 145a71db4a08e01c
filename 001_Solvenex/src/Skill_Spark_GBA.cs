/*
 * Networked skill object bound to an owner creature, with damage equal to the owner's attack times
 * damage_factor. Update advances timer only while the spark_GBA_loop state plays. Once timer
 * passes explodeTime, or the owner dies, End cross-fades to the end clip, waits five seconds and
 * destroys the object. isEnd is set at the start of End, so Update stops acting after the first
 * trigger. Timer, isEnd and animator state are saved and restored.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Spark_GBA : ExtraObjInNet
    {
        public float explodeTime;

        private float timer;

        public float damage_factor = 0.5f;

        private Creature creature;

        private Animator creatureAnimator;

        private Animator anim;

        private bool isEnd;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            creature = getOwner().GetComponent<Creature>();
            if (creature != null)
            {
                creatureAnimator = creature.GetComponent<Animator>();
            }
            anim = GetComponent<Animator>();
            timer = 0f;
            // Damage is taken from the owner's attack only when a creature is present.
            if (creature != null)
            {
                // The cast truncates, so attack 75 with a factor of 0.5 gives 37.
                damageInfo.damage = (int)((float)creature.propertiesInspector.attack * damage_factor);
            }
        }

        protected override void Update()
        {
            base.Update();
            if (isEnd)
            {
                return;
            }
            // The null check covers an owner without a Creature component; such an owner never
            // ends the spark by dying.
            if (creature != null && !creature.IsAlive)
            {
                StartCoroutine(End());
                return;
            }
            AnimatorStateInfo currentAnimatorStateInfo = anim.GetCurrentAnimatorStateInfo(0);
            // Time spent in the start state, or in any state other than the loop, does not count
            // toward explodeTime.
            if (currentAnimatorStateInfo.fullPathHash != Animator.StringToHash("Base Layer.spark_GBA_start"))
            {
                if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.spark_GBA_loop"))
                {
                    timer += Time.deltaTime;
                    if (timer > explodeTime)
                    {
                        StartCoroutine(End());
                    }
                }
            }
        }

        private IEnumerator End()
        {
            // Setting isEnd first makes Update return early from now on, so End is started only
            // once.
            isEnd = true;
            anim.CrossFade("spark_GBA_end", 0.1f);
            yield return new WaitForSeconds(5f);
            base.transform.parent = null;
            UnityEngine.Object.Destroy(base.gameObject);
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("timer", timer);
            if (anim)
            {
                saveDict.SetAttribute("animFullPathHash", anim.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("normalizedTime", anim.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("loop", anim.GetCurrentAnimatorStateInfo(0).loop);
            }
            saveDict.SetAttribute("isEnd", isEnd);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // timer and isEnd are read before the animator block because that block can return
            // early.
            saveDict.TryGetAttribute("timer", out timer);
            saveDict.TryGetAttribute("isEnd", out isEnd);
            if (anim)
            {
                int stateHash = 0;
                float normalizedTime = 0f;
                bool isLoop = false;
                saveDict.TryGetAttribute("animFullPathHash", out stateHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out isLoop);
                // A saved time above 1 resumes at the clip's end; otherwise a looping state keeps
                // only its fractional part.
                if (normalizedTime > 1f)
                {
                    anim.Play(stateHash, 0, 1f);
                    return;
                }
                if (isLoop)
                {
                    normalizedTime %= 1f;
                }
                anim.Play(stateHash, 0, normalizedTime);
            }
        }
    }
}
