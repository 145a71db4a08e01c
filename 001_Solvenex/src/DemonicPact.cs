/*
 * Gives the owner one demon revival and then one return to hero form. After pickup it listens for
 * character-death events. On the owner's first death, unless an unused ArmletOfLife is in the
 * owner's bag, the pact is marked used, game over is blocked, and after three seconds the owner
 * becomes a demon. On the second death it blocks game over again, restores the hero after three
 * seconds and unsubscribes, so later deaths are not handled. Only the owner's client calls the
 * transformation methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
namespace Solvenex
{
    public class DemonicPact : PropTreasure, Observer
    {
        /// <summary>
        /// Passed to becomeDemon when the owner turns into a demon; the default is 1.0.
        /// </summary>
        public float revive_hp_percent = 1.0f;
        /// <summary>
        /// Set on the owner's first handled death; it switches later deaths to the hero-recovery
        /// branch.
        /// </summary>
        private bool isUsed = false;
        /// <summary>
        /// Set on the second handled death so that recovery happens at most once.
        /// </summary>
        private bool isHadReBorn = false;
        public bool IsUsed => isUsed;
        protected override void PickUp()
        {
            base.PickUp();
            // Subscribes to death events. The subscription is removed in OnDestroy or right after
            // the second revival.
            CharacterDeadSub.GetInstance().addObserver(this);
        }
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            CharacterDeadSub.GetInstance().removeObserver(this);
        }
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterDead)
            {
                if ((null == props.Owner))
                {
                    return;
                }
                CharacterDeadInfo dead_info = (CharacterDeadInfo)obEvent.obj;
                BeAttacked(dead_info.theDead);
            }
        }
        private void BeAttacked(Transform character)
        {
            // Deaths of other characters are ignored; the dead character is matched to the owner
            // by transform name.
            if (!character.name.Equals(props.Owner.transform.name))
            {
                return;
            }
            if (!isUsed)
            {
                Debug.LogWarning("DemonicPact BeAttacked");
                Item arm_of_life_item = ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).GetTreasureByType(Props.TreasureCategory.ArmletOfLife);
                // An unused ArmletOfLife takes priority: the pact stays unused and does nothing
                // for this death. If the armlet is missing or already used, the pact activates.
                if(arm_of_life_item != null && !arm_of_life_item.GetComponent<ArmletOfLife>().IsUsed)
                {
                    return;
                }

                isUsed = true;
                // Set at once, before the three-second wait, so that game over cannot happen
                // during the delay.
                props.Owner.isCanGameOver = false;
                StartCoroutine(BecomeDemon());
            }
            else
            {
                if (!isHadReBorn)
                {
                    isHadReBorn = true;
                    props.Owner.isCanGameOver = false;
                    StartCoroutine(RecoverHero());
                    // After the second revival the pact removes itself, so no further deaths reach
                    // it.
                    CharacterDeadSub.GetInstance().removeObserver(this);
                }
            }
        }
        IEnumerator RecoverHero()
        {
            yield return new WaitForSeconds(3f);
            Debug.Log("RecoverHero");
            // Only the owner's client reports the trigger and restores the hero; other clients
            // just wait and log.
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                props.Owner.DemonRecoverHero();
            }
        }
        IEnumerator BecomeDemon()
        {
            yield return new WaitForSeconds(3f);
            Debug.Log("become demon");
            if (props.Owner.IsOwner)
            {
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                props.Owner.becomeDemon(revive_hp_percent);
            }
            // Unlike becomeDemon, this runs on every client, so each one re-enables input handling
            // for the owner.
            props.Owner.IgnoreInput(false);
            // After the demon transformation, a CloakOfShadows in the owner's bag, if there is
            // one, is told to stop producing phantoms.
            Item item = ddSystem.bagMgr.GetBagSystem(props.Owner.NetId).GetTreasureByType(Props.TreasureCategory.CloakOfShadows);
            if (item != null)
            {
                CloakOfShadows cos = item.GetComponent<CloakOfShadows>();
                if(cos != null)
                {
                    cos.StopProducePhantom();
                }
            }
        }
    }
}
