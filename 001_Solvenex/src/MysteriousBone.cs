/*
 * Surrounds the holder with bone guards that each block one hit. Start spawns m_maxWithStandTimes
 * guard prefabs as children. PickUp gathers them, hides the item's own sprite and shadow, spreads
 * the guards around the owner and subscribes to stage-change and be-attacked events. For each hit
 * on the owner, the owner's client sends an RPC carrying its guard count. Every client then spends
 * a guard, makes the owner unhittable and breaks that guard's visual. Update keeps the item on the
 * owner and restores the owner's state once after the last guard breaks. Each stage change returns
 * a guard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solvenex
{
    public class MysteriousBone : PropTreasure, Observer
    {
        public int m_maxWithStandTimes = 3;
        public GameObject bone_prefab;

        /// <summary>
        /// Guards left; spending or restoring one also writes the new count to props.curValue.
        /// </summary>
        private int m_withStandTimes;
        /// <summary>
        /// False only between the last guard breaking in the RPC and Update's one-time restore.
        /// </summary>
        private bool m_isSetAttack = true;
        private bool m_isFactorRaised;
        /// <summary>
        /// Created empty in Start and filled from the child BoneArmlet components in PickUp, so
        /// Start must have run before PickUp.
        /// </summary>
        List<BoneArmlet> bone_list;

        protected override void Start()
        {
            base.Start();

            bone_list = new List<BoneArmlet>();
            for (int i = 0; i < m_maxWithStandTimes; ++i)
            {
                GameObject obj = GameObject.Instantiate(bone_prefab);
                obj.transform.parent = transform;
                // Guards wait far from the item until PickUp places them.
                obj.transform.localPosition = new Vector3(50, 50, 0);
            }
        }

        void Update()
        {
            if (!props.isPickup)
            {
                return;
            }

            if (props.Owner == null)
            {
                return;
            }

            // Copies the owner's local position, so the guards, as children of this object, move
            // with the owner.
            transform.localPosition = props.Owner.transform.localPosition;

            // Once every guard is gone, the factor raised at the first block is lowered again a
            // single time, and the holder can be hit once more.
            if (m_withStandTimes < 1)
            {
                if (!m_isSetAttack)
                {
                    m_isSetAttack = true;
                    m_isFactorRaised = false;
                    props.Owner.beAttacked_hardValue_factor = props.Owner.beAttacked_hardValue_factor / 20;
                    props.Owner.ResetHardValueByArmor();
                    props.Owner.SetIsCanBeAttacked(true);
                }

                return;
            }
        }

        protected override void PickUp()
        {
            base.PickUp();

            // Collected once, and later pickups reuse the list; the loop below needs at least
            // m_maxWithStandTimes guards in it.
            if (bone_list.Count == 0)
            {
                BoneArmlet[] tmp = transform.GetComponentsInChildren<BoneArmlet>();
                bone_list = new List<BoneArmlet>(tmp);
            }
            transform.localPosition = props.Owner.transform.localPosition;
            props.NoumenonTransform.gameObject.SetActive(false);
            props.ShadowTransform.gameObject.SetActive(false);

            // Integer division: with 3 guards the step is 120, giving angles 0, 120 and 240; 7
            // guards would give 51, not 51.4.
            float tmp_angle = 360 / m_maxWithStandTimes;
            for (int i = 0; i < m_maxWithStandTimes; ++i)
            {
                BoneArmlet boneArmlet = bone_list[i];
                Vector3 pos = Vector3.zero;
                float angle = tmp_angle * i;
                DIR pos_dir = DIR.LEFT;
                if (angle < 90)
                {
                    pos_dir = DIR.RIGHT;
                }
                else if (angle < 180)
                {
                    pos_dir = DIR.UP;
                }
                else if (angle < 270)
                {
                    pos_dir = DIR.LEFT;
                }
                else
                {
                    pos_dir = DIR.DOWN;
                }

                // Worked for 3 guards: angle 0 gives RIGHT at (x_radius, 0); 120 gives UP at
                // (−0.5·x_radius, 0.87·y_radius); 240 becomes −120 for the cosine and −60 for the
                // sine, giving LEFT at (−0.5·x_radius, −0.87·y_radius).
                angle = angle > 180 ? angle - 360 : angle;
                float v_x = Mathf.Cos(angle / 180 * Mathf.PI);
                angle = tmp_angle * i;
                angle = angle > 180 ? 180 - angle : angle;
                float v_y = Mathf.Sin(angle / 180 * Mathf.PI);
                pos.x += boneArmlet.x_radius * v_x;
                pos.y += boneArmlet.y_radius * v_y;
                boneArmlet.transform.localPosition = pos;
                boneArmlet.Init(props.Owner, pos_dir);
            }

            // Pickup starts with every guard available.
            m_withStandTimes = m_maxWithStandTimes;
            props.curValue = m_withStandTimes;

            EffectiveStageChangeSub.GetInstance().addObserver(this);
            CharacterBeAttackedSub.GetInstance().addObserver(this);
        }

        private void ResetLevel()
        {
            m_withStandTimes = props.curValue;
            for (int i = m_maxWithStandTimes; i > m_withStandTimes; --i)
            {
                bone_list[i-1].Break();
            }
        }

        public void DiscardProps()
        {
            // Shows again the item sprite and shadow that PickUp hid.
            props.NoumenonTransform.gameObject.SetActive(true);
            props.ShadowTransform.gameObject.SetActive(true);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (props.Owner == null)
            {
                Debug.LogWarning("props owner === null");
                return;
            }

            switch (obEvent.type)
            {
                case ObEventType.EffectiveStageChange: //地图改变
                    {
                        if (props.Owner == null)
                        {
                            return;
                        }

                        AddWithStandTimes();
                        break;
                    }
                case ObEventType.CharacterBeAttacked:
                    {
                        AttackInfo attackInfo = (AttackInfo)(obEvent.obj);

                        if (attackInfo.injurer == null || attackInfo.injurer.name.Equals(props.Owner.transform.name) == false)
                        {
                            return;
                        }

                        // Only the owner's client sends the RPC, so each hit is counted once
                        // across clients.
                        if (!props.Owner.IsOwner)
                        {
                            return;
                        }

                        // Sending the sender's count makes every client start from the same value
                        // before decrementing.
                        photonView.RPC("RpcWithStandDamage", Photon.Pun.RpcTarget.All, m_withStandTimes);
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
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        [Photon.Pun.PunRPC]
        private void RpcWithStandDamage(int standTimes)
        {
            m_withStandTimes = standTimes;
            // With no guards left, the RPC changes nothing and does not block the hit.
            if (m_withStandTimes >= 1)
            {
                m_withStandTimes--;
                props.curValue = m_withStandTimes;
                // The first block while the factor is not raised multiplies the hard value factor
                // by 20; the matching divide happens only once, after the last guard breaks.
                if (!m_isFactorRaised)
                {
                    m_isFactorRaised = true;
                    props.Owner.beAttacked_hardValue_factor = props.Owner.beAttacked_hardValue_factor * 20;
                }
                props.Owner.ResetHardValueByArmor();
                props.Owner.SetIsCanBeAttacked(false);

                if (props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }

                // Guards break from the highest index down: with 3, successive hits break
                // bone_list[2], then [1], then [0].
                bone_list[m_withStandTimes].Break();

                // Flags Update to restore the owner on its next frame.
                if (m_withStandTimes == 0)
                    m_isSetAttack = false;
            }
        }

        void AddWithStandTimes()
        {
            // The count is capped at 3, not at m_maxWithStandTimes; one guard comes back per stage
            // change.
            if (m_withStandTimes < 3)
            {
                m_withStandTimes++;
                props.curValue = m_withStandTimes;
            }

            // Reshows indexes 0 to count−1, the guards that the break order spends last.
            for (int i = 0; i < m_withStandTimes; ++i)
            {
                bone_list[i].ReShow();
            }
        }
    }
}
