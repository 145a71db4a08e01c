/*
 * A creature whose HP and defence come from its fields. Start puts it in the hero layer as a
 * Player creature, or, with isInOtherLayer, in the other layer as a Neutral one that ignores
 * damage. An animation event replays idle a limited number of times. Save and restore carry
 * max_hp, the loop count and the animator state. Three RPCs keep debuffs in step: non-owners apply
 * them, the owner checks that a debuff exists, and a client told it does not ends its own copy.
 */
using System;
using Photon.Pun;
using Solvenex;
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class ScareCrow : Creature
    {
        public int max_hp = 1;
        public int defend = 20;

        [SerializeField]
        private int loop_time_limits = 5;
        private Animator animator;

        public bool isInOtherLayer;
        private int loop_times;

        protected override void Start()
        {
            base.Start();

            loop_times = 0;
            
            animator = GetComponent<Animator>();

            if (!isInOtherLayer)
            {
                transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
                m_creatureType = CreatureType.Player;
            }
            else
            {
                transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
                m_creatureType = CreatureType.Neutral;
            }

            // max_hp can be set by the spawner before Start runs; ScareCrowDoll, for example,
            // copies the owner's maxHp into it.
            propertiesInspector.maxHp = max_hp;
            propertiesInspector.CurrentHp = max_hp;
            propertiesInspector.defence = defend;

            animator.Play("born", 0, 0.0f);
        }

        public override void DamageCalculate(int damage)
        {
            // A Neutral scarecrow takes no damage.
            if (m_creatureType != CreatureType.Neutral)
            {
                base.DamageCalculate(damage);
            }
        }

        public override void HardValueHandle(int hardValue, float backDis, Vector3 fellDownDir, float flellDownDis, int fellDownDamage = 10, float fellDownHeight = 0.8f)
        {
            if(IsAlive)
            {
                // The base handler and HardValueCalculate both run with the same arguments; when
                // the scarecrow is not alive it goes straight to die.
                base.HardValueHandle(hardValue, backDis, fellDownDir, flellDownDis, fellDownDamage, fellDownHeight);
                HardValueCalculate(hardValue, backDis, fellDownDir, flellDownDis, fellDownDamage, fellDownHeight);
            }
            else{
                die();
            }
        }

        public override void BeAttacked()
        {
            base.BeAttacked();

            animator.CrossFade("beAttackedA", LastFlyEndInertia_time);
        }

        protected override void KnockBack(float backDis)
        {
            //ignore knock back
        }

        [PunRPC]
        protected void RpcOtherGetDebuff(Debuff.DebuffType debuff_type, int damage, float duration, float interval) 
        {
            // The owner returns early; only other clients apply the debuff from this call.
            if (IsOwner)
            {
                return;
            }
            GetDebuff(debuff_type, damage, duration, interval);
        }

        [PunRPC]
        protected void RpcCheckOwnerIsHadDebuff(Debuff.DebuffType debuff_type, PhotonMessageInfo info) 
        {
            if (!IsOwner)
            {
                return;
            }
            var debuff_name = ddSystem.debuffMgr.GetDebuffName(debuff_type);
            // A debuff counts as present when the noumenon has a child with the debuff's name. If
            // the owner has none, only the asking client is told to end its copy.
            if (null == NoumenonTransform.Find(debuff_name))
            {
                photonView.RPC("OnwerWithoutDebuffAndDestroySlef", info.Sender, debuff_type);
            }
        }

        [PunRPC]
        protected void OnwerWithoutDebuffAndDestroySlef(Debuff.DebuffType debuff_type) 
        {
            var debuff_name = ddSystem.debuffMgr.GetDebuffName(debuff_type);
            // Ends the local debuff copy through debuffOver if a child with that name is present.
            if (null != NoumenonTransform.Find(debuff_name))
            {
                NoumenonTransform.Find(debuff_name).GetComponent<Debuff>().debuffOver();
            }
        }

        //animattion event
        [DoNotRename]
        void AnimEvtLoop()
        {
            // With loop_time_limits at 5, idle is replayed six times as loop_times climbs from 0
            // to 6; after that the event does nothing.
            if (loop_times > loop_time_limits)
            {
                return;
            }
            loop_times++;
            animator.Play("Base Layer.idle", 0, 0.0f);
        }


        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            
            saveDict.SetAttribute("max_hp", max_hp);

            // Saves the state hash, normalized time and loop flag of layer 0 so RestoreState can
            // resume the same clip at the same point.
            saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);

            saveDict.SetAttribute("loop_times", loop_times);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("max_hp", out max_hp);

            saveDict.TryGetAttribute("loop_times", out loop_times);
            
            // Without an animator, max_hp and the loop count are still restored, but the animation
            // is not.
            if (animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0.0f;
                bool loop = false;
                
                saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);
                
                // Clamp a finished non-looping state to its last frame
                if (normalizedTime > 1.0f && !loop)
                {
                    // Progress exceeds 100%, mark as completed (clip complete)
                    animator.Play(animFullPathHash, 0, 1.0f);
                    return;
                }
				
                // loop wrap around shoot progress
                if (loop)
                {
                    // A looping clip's time wraps, so 2.35 becomes 0.35 and the clip resumes at
                    // the same phase.
                    normalizedTime %= 1.0f;
                }

                // A non-looping clip at or below 1 resumes at exactly the saved point.
                animator.Play(animFullPathHash, 0, normalizedTime);
            }
        }
    }
}
