/*
 * Shows a pair of wings on the owning character when the wings are triggered, and closes them
 * again afterwards. Trigger and OnEventTriggerOn follow the same steps. On first use they build
 * the wing object under the owner's body transform, then reactivate it and play the opening clip.
 * Only the owner's client reports the passive trigger and grants the achievement. After pickup,
 * Update checks once per second whether the owner has stopped jumping and, if so, plays the
 * closing clip. TriggerEnd sends the close to every client through an RPC.
 */
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class DemonWings : PropTreasure
    {
        /// <summary>
        /// Prefab instantiated only the first time the wings are triggered.
        /// </summary>
        public GameObject wings_obj_preafb;
        
        /// <summary>
        /// Null until the first trigger. After that the same wing object is reused, so each item
        /// owns at most one wing instance.
        /// </summary>
        private Animator wings_anim;
        /// <summary>
        /// Counts down by frame time. When it drops below zero it resets to one second, so the jump
        /// check runs about once per second instead of every frame.
        /// </summary>
        private float check_close_anim_timer = 0;
        public float jumpHeight_percent = 1.5f;
        private void Update()
        {
            if (!props.isPickup)
            {
                return;
            }
            if ((null == props.Owner))
            {
                return;
            }
            //check close anim
            check_close_anim_timer -= Time.deltaTime;
            if (check_close_anim_timer < 0)
            {
                check_close_anim_timer = 1.0f;
                // The null check covers an owner who lands before ever triggering the wings, when
                // no wing object exists yet.
                if (!props.Owner.IsJumping && wings_anim != null)
                {
                    wings_anim.Play("closeWing");
                }
            }
        }
        protected override void PickUp()
        {
            base.PickUp();

            // Hands the owner a reference to this item. This runs after base.PickUp, so the base
            // pickup steps come first.
            props.Owner.demonWings = this;
        }
        public void Trigger()
        {
            if ((null == props.Owner))
            {
                return;
            }
            
            // Lazy creation: the wing is parented to the owner's body at a fixed local offset, and
            // changeDir(1) is called on it before its Animator is cached.
            if (null == wings_anim)
            {
                GameObject go = Instantiate(wings_obj_preafb);
                go.transform.parent = props.Owner.NoumenonTransform;
                go.transform.localPosition = new Vector3(-0.31f, -0.31f, 0);
                go.GetComponent<Entity>().changeDir(1);
                wings_anim = go.GetComponent<Animator>();
            }
            // SetActive(true) runs on every trigger, not only after creation, so the wing shows
            // even if it was hidden in between.
            wings_anim.gameObject.SetActive(true);
            wings_anim.Play("openWing");
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
            if (props.Owner.IsOwner)
                ddSystem.achievementMgr.GainAchievement(AchievementType.See_me_fly);
        }
        protected void OnEventTriggerOn()
        {
            if ((null == props.Owner))
            {
                return;
            }

            if (null == wings_anim)
            {
                GameObject go = Instantiate(wings_obj_preafb);
                go.transform.parent = props.Owner.NoumenonTransform;
                go.transform.localPosition = new Vector3(-0.31f, -0.31f, 0);
                go.GetComponent<Entity>().changeDir(1);
                wings_anim = go.GetComponent<Animator>();
            }
            wings_anim.gameObject.SetActive(true);
            wings_anim.Play("openWing");
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
            }
            if (props.Owner.IsOwner)
                ddSystem.achievementMgr.GainAchievement(AchievementType.See_me_fly);
        }
        public void TriggerEnd()
        {
            // RpcTarget.All includes the sender, so every client, this one too, runs the close
            // crossfade locally.
            base.photonView.RPC("OnEventTriggerEnd", RpcTarget.All);
        }
        [PunRPC]
        protected void OnEventTriggerEnd()
        {
            if (wings_anim != null)
            {
                // Blends into the closing clip over 0.1 seconds instead of switching at once like
                // Update's Play call.
                wings_anim.CrossFade("closeWing", 0.1f);
            }
        }
    }
}
