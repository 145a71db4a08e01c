/*
 * Revives the holder once per charge. PickUp subscribes to after-hit and effective-stage-change
 * events and charges the item; only the owner's client acts on events. When a hit leaves the owner
 * dead while charged, BeAttack sets HP to 1 and marks the owner alive. It also makes the owner
 * unhittable with a lock timer of 5 and reports the trigger. At frame end it sends an RPC so every
 * client applies the same state and shows the effect. A stage change recharges the item if the
 * owner is alive.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class LifeProtector : PropTreasure, Observer
    {
        /// <summary>
        /// Charge flag: false until pickup, cleared by a revival and set again by a stage change.
        /// </summary>
        bool isCanUse = false;
        public GameObject protect_effect_prefab;

        protected override void Start()
        {
            base.Start();
        }

        void Update()
        {
            if (props.isPickup)
            {

            }
        }

        protected override void PickUp()
        {
            base.PickUp();
            CharacterBeAttackedAfterSub.GetInstance().addObserver(this, 0);
            EffectiveStageChangeSub.GetInstance().addObserver(this);

            isCanUse = true;
        }

        public void onNotify(ObEvent obEvent)
        {
            if (props.Owner == null)
            {
                Debug.LogWarning("props owner === null");
                return;
            }

            // Only the owner's client decides on revivals; other clients learn of them through the
            // RPC.
            if (!props.Owner.IsOwner)
            {
                return;
            }

            switch (obEvent.type)
            {
                case ObEventType.EffectiveStageChange:
                    {
                        if (props.Owner == null)
                        {
                            return;
                        }

                        if (props.Owner.IsAlive)
                        {
                            isCanUse = true;
                        }
                        break;
                    }
                case ObEventType.CharacterBeAttackedAfter:
                    {
                        if (props.Owner == null)
                        {
                            return;
                        }

                        AttackInfo attackInfo = (AttackInfo)(obEvent.obj);
                        if (attackInfo != null)
                        {
                            StartCoroutine(BeAttack(attackInfo));
                        }
                        break;
                    }
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
            CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// Runs as a coroutine so the RPC can wait until end of frame.
        /// </summary>
        IEnumerator BeAttack(AttackInfo attackInfo)
        {
            if (attackInfo.injurer == null)
            {
                yield break;
            }

            if (attackInfo.injurer.name != props.Owner.transform.name)
            {
                yield break;
            }

            if (isCanUse)
            {
                if (props.Owner.IsAlive == false)
                {
                    // Cleared before the first yield, which still runs inside StartCoroutine, so a
                    // second lethal hit in the same frame finds the charge already spent.
                    isCanUse = false;
                    if (props.Owner.IsOwner)
                    {
                        props.Owner.propertiesInspector.CurrentHp = 1;
                        props.Owner.IsAlive = true;

                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);

                        props.Owner.SetIsCanBeAttacked(false);
                        props.Owner.CanBeAtackedLockTimer = 5;
                        yield return new WaitForEndOfFrame();
                        // RpcTarget.All includes the sender, so the owner applies HP 1 and the
                        // lock again in OnEventLifeProtectorTrigger and gets the effect and
                        // achievement there.
                        this.photonView.RPC("OnEventLifeProtectorTrigger", RpcTarget.All);
                    }
                }
            }
        }

        [PunRPC]
        protected void OnEventLifeProtectorTrigger()
        {
            props.Owner.propertiesInspector.CurrentHp = 1;
            props.Owner.IsAlive = true;
            // The effect is parented to the owner's noumenon at a fixed local offset so it follows
            // the character.
            var protect_effect_obj = GameObject.Instantiate(protect_effect_prefab);
            Transform noumenon_transform = props.Owner.NoumenonTransform;
            protect_effect_obj.transform.parent = noumenon_transform;
            protect_effect_obj.transform.localPosition = new Vector3(-0.3f, -0.3f, -0.1f);

            props.Owner.SetIsCanBeAttacked(false);
            props.Owner.CanBeAtackedLockTimer = 5;

            //【Roll Achievements】
            if (props.Owner.IsOwner)
                ddSystem.achievementMgr.GainAchievement(AchievementType.Life_or_Death);
        }
    }
}
