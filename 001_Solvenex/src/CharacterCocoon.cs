/*
 * Wraps a networked hero in a cocoon that they break out of by alternating left and right turns.
 * Start finds the hero through the view id in the instantiation data, registers itself with the
 * hero and shows a prompt on the hero owner's client. On the owning client, Update counts each
 * completed change of turn direction against recover_times. When the counter runs out, or the hero
 * dies or falls, it broadcasts CocoonCtr(true) and destroys itself three seconds later. LateUpdate
 * on every client keeps the cocoon on the hero and hides the hero's hands and body until isEnd is
 * set.
 */
using System;
using System.Collections;
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class CharacterCocoon : Entity
    {
        private Animator animator;

        /// <summary>
        /// Remaining turn changes before the cocoon breaks; it starts at 10 and the break happens
        /// once it drops below zero.
        /// </summary>
        private float recover_times;

        /// <summary>
        /// Last direction that was counted, so repeating the same turn never lowers recover_times
        /// twice.
        /// </summary>
        private DIR dir;

        /// <summary>
        /// Gates UpdateCocoon; it is set in Start and cleared by LateUpdate once isEnd is seen.
        /// </summary>
        private bool isBegin;

        private Hero hero;

        public GameObject tips_prefab;

        private GameObject tips_obj;

        /// <summary>
        /// Set by CocoonCtr on every client; LateUpdate reads it to choose between hiding and
        /// restoring the hero's parts.
        /// </summary>
        private bool isEnd;

        protected override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();
        }

        protected override void Start()
        {
            base.Start();
            base.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
            recover_times = 10f;
            isBegin = true;
            // The instantiation data carries the view id of the hero this cocoon belongs to.
            EntityToken entityToken = new EntityToken((object[])base.photonView.InstantiationData);
            int sync_view_id = entityToken.sync_view_id;
            PhotonView photonView = PhotonView.Find(sync_view_id);
            if (photonView != null)
            {
                hero = photonView.GetComponent<Hero>();
                hero.SetCharacterCocoon(gameObject);
                hero.ToIdleState();
                // Called locally rather than as an RPC, so each client sets its own isEnd to
                // false; only where the hero is owned does this create the tips object.
                CocoonCtr(false);
            }
            else
            {
                // Without a hero there is nothing to bind to, so the cocoon removes itself and
                // logs the missing view id.
                DestorySelf();
                Debug.LogError("can't find owner for " + sync_view_id);
            }
        }

        protected override void Update()
        {
            base.Update();
            // Only the owner of this object runs the struggle logic; other clients follow the
            // isEnd flag broadcast through CocoonCtr.
            if (isBegin && base.IsOwner)
            {
                UpdateCocoon();
            }
        }

        /// <summary>
        /// Runs on each client through the RPC, and once locally from Start. With false it creates
        /// the prompt under the cocoon. With true it removes the prompt, tells the hero the cocoon
        /// broke and plays the break clip. The prompt is handled only where the hero is owned, so
        /// only that player sees it.
        /// </summary>
        [PunRPC]
        protected void CocoonCtr(bool isEnd)
        {
            if (hero == null)
            {
                return;
            }
            this.isEnd = isEnd;
            if (hero.IsOwner)
            {
                if (!isEnd)
                {
                    tips_obj = UnityEngine.Object.Instantiate(tips_prefab);
                    tips_obj.transform.parent = base.transform;
                    tips_obj.transform.localPosition = Vector3.zero;
                }
                else
                {
                    UnityEngine.Object.Destroy(tips_obj);
                }
            }
            if (isEnd)
            {
                hero.CharacterCocoonBreak();
                animator.Play("break");
            }
        }

        /// <summary>
        /// Takes the player's turn input. From idle, a turn clip starts at once. During the
        /// opposite turn, a to_left or to_right flag is set instead, and UpdateCocoon clears it
        /// once the new turn state is active. Input in any other state is ignored.
        /// </summary>
        public void HandleInput(InputController.KeyType input)
        {
            // The lazy lookup covers input that arrives before Awake has assigned animator.
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            switch (input)
            {
                case InputController.KeyType.Left:
                    {
                        if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle"))
                        {
                            animator.Play("turn_left", 0, 0f);
                            // Update(0) applies the Play immediately, so a second input in the
                            // same frame already sees the turn state rather than idle.
                            animator.Update(0f);
                        }
                        else if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.turn_right"))
                        {
                            animator.SetBool("to_left", true);
                        }
                        break;
                    }
                case InputController.KeyType.Right:
                    {
                        if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle"))
                        {
                            animator.Play("turn_right", 0, 0f);
                            animator.Update(0f);
                        }
                        else if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.turn_left"))
                        {
                            animator.SetBool("to_right", true);
                        }
                        break;
                    }
            }
        }

        private void UpdateCocoon()
        {
            AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.turn_left"))
            {
                animator.SetBool("to_left", false);
                // A turn counts once its clip passes 30% and it differs from the last counted
                // direction, so only alternating turns wear the cocoon down. Starting from 10, the
                // eleventh counted turn leaves -1 and triggers the break.
                if (currentAnimatorStateInfo.normalizedTime > 0.3f && dir != DIR.LEFT)
                {
                    dir = DIR.LEFT;
                    recover_times -= 1f;
                }
            }
            else if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.turn_right"))
            {
                animator.SetBool("to_right", false);
                if (currentAnimatorStateInfo.normalizedTime > 0.3f && dir != DIR.RIGHT)
                {
                    dir = DIR.RIGHT;
                    recover_times -= 1f;
                }
            }
            // Any of three conditions breaks the cocoon: the hero is dead, the hero has fallen
            // down, or recover_times is negative.
            if (!hero.IsAlive || hero.IsFellDown || recover_times < 0f)
            {
                animator.CrossFade("break", 0.1f);
                // The three-second delay lets the break clip play before the object is removed.
                StartCoroutine(DelayCheckIsBreak());
                base.photonView.RPC("CocoonCtr", RpcTarget.All, new object[1] { true });
            }
        }

        private IEnumerator DelayCheckIsBreak()
        {
            yield return new WaitForSeconds(3f);
            DestorySelf();
        }

        /// <summary>
        /// Runs on all clients each frame, so every view keeps the cocoon placed on the hero and
        /// shows or hides the hero's parts to match isEnd.
        /// </summary>
        private void LateUpdate()
        {
            if (hero == null)
            {
                return;
            }
            if (isEnd)
            {
                hero.transform.Find("noumenon/Lhand").gameObject.SetActive(true);
                hero.transform.Find("noumenon/Rhand").gameObject.SetActive(true);
                hero.transform.Find("noumenon/body").gameObject.SetActive(true);
                // Clearing isBegin here stops the owner's Update from running UpdateCocoon again
                // after the break.
                isBegin = false;
            }
            else
            {
                // The cocoon tracks the hero's local position with a 0.01 downward offset.
                base.transform.localPosition = hero.transform.localPosition + new Vector3(0f, -0.01f);
                hero.transform.Find("noumenon/Lhand").gameObject.SetActive(false);
                hero.transform.Find("noumenon/Rhand").gameObject.SetActive(false);
                hero.transform.Find("noumenon/body").gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Shows the hero's parts again in case the cocoon is destroyed while they are still
            // hidden.
            if (hero != null)
            {
                hero.transform.Find("noumenon/Lhand").gameObject.SetActive(true);
                hero.transform.Find("noumenon/Rhand").gameObject.SetActive(true);
                hero.transform.Find("noumenon/body").gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Records the current base-layer animation state and the struggle fields so that
        /// RestoreState can rebuild them; dir is stored as its int value.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            if (animator)
            {
                saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);
            }
            saveDict.SetAttribute("recover_times", recover_times);
            saveDict.SetAttribute("dir", (int)dir);
            saveDict.SetAttribute("isBegin", isBegin);
            saveDict.SetAttribute("isEnd", isEnd);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            if (animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0f;
                bool loop = false;
                saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);
                // Any saved time above 1 resumes at the clip's end, looping or not. At or below 1,
                // a looping state keeps only its fractional part, so exactly 1.0 restarts at 0
                // while 0.7 resumes at 0.7.
                if (normalizedTime > 1f)
                {
                    animator.Play(animFullPathHash, 0, 1f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime %= 1f;
                    }
                    animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
            saveDict.TryGetAttribute("recover_times", out recover_times);
            saveDict.TryGetAttribute("dir", out int savedDir);
            dir = (DIR)savedDir;
            saveDict.TryGetAttribute("isBegin", out isBegin);
            saveDict.TryGetAttribute("isEnd", out isEnd);
        }
    }
}
