/*
 * On pickup, the owning client identifies every potion. Each frame the item then watches which
 * ground item the owner focuses. It shows an indicator on the owner while that item is a potion
 * and hides it otherwise. The indicator is created the first time it is needed, then replayed
 * through its appear and disappear animations.
 */
using UnityEngine;

namespace Solvenex
{
    public class PotionProbe : PropTreasure 
    {
        public GameObject potionProbe_effect_prefab;

        /// <summary>
        /// Focus target from the previous frame; the check below reacts only when the focus
        /// changes.
        /// </summary>
        Item lastFrame_focusItem;
        Animator potionProbe_effect_anim;
        /// <summary>
        /// Whether the indicator is shown; guards against playing appear or disappear twice in a
        /// row.
        /// </summary>
        bool isAppear;

        protected override void PickUp()
        {
            base.PickUp();
            if (props.Owner.IsOwner)
            {
                ddSystem.potionMgr.IdentifyAllPotion();
            }
        }

        void Update()
        {
            if (!props.isPickup)
                return;

            if (props.Owner == null)
                return;

            // Losing focus hides the indicator and clears the remembered target.
            if (props.Owner.FocusItemOnGround == null)
            {
                lastFrame_focusItem = null;
                if (isAppear)
                {
                    isAppear = false;
                    if (potionProbe_effect_anim != null)
                    {
                        potionProbe_effect_anim.Play("disappear");
                    }
                }
                return;
            }

            if (props.Owner.FocusItemOnGround != lastFrame_focusItem)
            {
                if (props.Owner.FocusItemOnGround.GetComponent<Potion>() != null)
                {
                    if (!isAppear)
                    {
                        if (potionProbe_effect_anim != null)
                        {
                            isAppear = true;
                            potionProbe_effect_anim.Play("appear");
                            // Resets the instance to the prefab's scale when it is reused.
                            potionProbe_effect_anim.transform.localScale = potionProbe_effect_prefab.transform.localScale;
                        }
                        else
                        {
                            // First use: creates the indicator under the noumenon so it moves with
                            // the owner, and caches its Animator for later appear and disappear
                            // calls.
                            GameObject tempGO = GameObject.Instantiate(potionProbe_effect_prefab);
                            tempGO.transform.parent = props.Owner.NoumenonTransform;
                            tempGO.transform.localPosition = new Vector3(-0.3f, 1.1f, -0.2f);
                            tempGO.transform.localScale = potionProbe_effect_prefab.transform.localScale;
                            potionProbe_effect_anim = tempGO.GetComponent<Animator>();

                            isAppear = true;
                        }
                    }
                }
                else
                {
                    if (isAppear)
                    {
                        if (potionProbe_effect_anim != null)
                        {
                            potionProbe_effect_anim.Play("disappear");
                            isAppear = false;
                        }
                    }
                }
            }
            // Stored on every path that reaches here, so keeping focus on the same item does
            // nothing on the next frame.
            lastFrame_focusItem = props.Owner.FocusItemOnGround;
        }
    }
}
