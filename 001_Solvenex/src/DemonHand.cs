/*
 * After pickup, Update recharges demon strength. While the owner lacks it, is alive and is not in
 * a common or jump attack, cd_timer builds up. Once it passes cd_time, the owner gains demon
 * strength: the flag is set, a copy of the prefab is attached to each hand and the hand effects
 * are shown. Update also detects when the owner's flag goes from true to false, then removes the
 * hand objects and hides the effects. PickUp caches the HeroAnim and the hand-effect transforms
 * that Update and the gain step use.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex {
public class DemonHand : PropTreasure
    {
        public GameObject devilPower_prefab;//附着在手上的能力
        GameObject devilPower_obj_rhand;
        GameObject devilPower_obj_lhand;
        private float cd_time = 3f;
        /// <summary>
        /// Starting at cd_time means the first grant comes on the first eligible frame.
        /// </summary>
        private float cd_timer = 3f;
        /// <summary>
        /// Last frame's flag, kept so the loss is handled once per true-to-false change.
        /// </summary>
        private bool lastFrame_hero_isDemonStrength = false;
        HeroAnim heroAnim;

        //双手原有特效
		Transform owner_lHand_effect;
        Transform owner_rHand_effect;

        // Start is called before the first frame update
        protected override  void Start()
        {
            base.Start();
            
        }

        // Update is called once per frame
        void Update()
        {
            // Nothing runs until every client has loaded the scene and the photon view is active.
            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                return;
            if (!photonView.isActived)
                return;
            if (!props.isPickup)
                return;

            if (props.Owner == null)
                return;

            if (!props.Owner.IsGainDemonStrength && lastFrame_hero_isDemonStrength)
            {
                //有 到 没有
                OnEventLoseDemonStrength();
            }
            // Recorded after the change check so the next frame compares against this frame.
            lastFrame_hero_isDemonStrength = props.Owner.IsGainDemonStrength;

            // Frames that fail these checks pause the timer without resetting it; e.g. 1.5 s
            // eligible, an attack, then 1.6 s more gives 3.1, which grants strength.
            if(!props.Owner.IsGainDemonStrength && props.Owner.IsAlive && !heroAnim.isCommonAttack() && !heroAnim.isJumpAttack())
            {
                cd_timer += Time.deltaTime;
                if (cd_timer > cd_time)
                {
                    // Reset to 0, so after a loss the next grant needs a full 3 seconds of
                    // eligible frames.
                    cd_timer = 0;
                    OnEventGainDemonStrength();
                }
                    
            }
        }

        /// <summary>
        /// Update calls this directly, so it runs on the local client.
        /// </summary>
        [PunRPC]
        protected void OnEventLoseDemonStrength()
        {
            if (devilPower_obj_rhand!=null)
            {
                Destroy(devilPower_obj_rhand);
            }

            if (devilPower_obj_lhand != null)
            {
                Destroy(devilPower_obj_lhand);
            }

            if (owner_lHand_effect != null)
            {
                owner_lHand_effect.gameObject.SetActive(false);
            }

            if (owner_rHand_effect != null)
            {
                owner_rHand_effect.gameObject.SetActive(false);
            }
            
        }

        [PunRPC]
        protected void OnEventGainDemonStrength()
        {
            props.Owner.IsGainDemonStrength = true;

            devilPower_obj_rhand = Instantiate<GameObject>(devilPower_prefab);
            // Each copy is parented under the hand bone found by path and placed 0.1 toward the
            // camera on z.
            Transform rhand = props.Owner.transform.Find("noumenon/Rhand");
            devilPower_obj_rhand.transform.parent = rhand.transform;
            Vector3 pos = Vector3.zero;
            pos.z = -0.1f;
            devilPower_obj_rhand.transform.localPosition = pos;

            devilPower_obj_lhand = Instantiate<GameObject>(devilPower_prefab);
            Transform lhand = props.Owner.transform.Find("noumenon/Lhand");
            devilPower_obj_lhand.transform.parent = lhand.transform;
            pos = Vector3.zero;
            pos.z = -0.1f;
            devilPower_obj_lhand.transform.localPosition = pos;

            if(owner_lHand_effect != null)
            {
                owner_lHand_effect.gameObject.SetActive(true);
            }

            if (owner_rHand_effect != null)
            {
                owner_rHand_effect.gameObject.SetActive(true);
            }
            if (props.Owner.IsOwner)
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);

        }

        protected override  void PickUp()
        {
            base.PickUp();
            heroAnim = props.Owner.GetComponent<HeroAnim>();
            // These lookups may find nothing; the gain and loss methods skip any null effect.
            owner_lHand_effect = props.Owner.transform.Find("noumenon/Lhand/spEffectLhand");
            owner_rHand_effect = props.Owner.transform.Find("noumenon/Rhand/spEffectRhand");
        }
        
    }
}
