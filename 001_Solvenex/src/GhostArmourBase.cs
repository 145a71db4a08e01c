/*
 * Drives a companion creature spawned for a Hero over Photon. Start finds the owning Hero from the
 * instantiation data, copies its team and subscribes to stage-change events. On the master client
 * only, Update checks life, activity and the born animation, then re-picks a target through
 * ResetTarget once per reset_target_time seconds and calls Move every frame; subclasses fill in
 * those two hooks. A stage change or Reborn runs NewStage, which snaps the armour to its owner
 * and, if it was dead, replays the born animation. SetSaveState and RestoreState carry targeting,
 * timers and animator state through save data.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using DrareRix;
using Photon.Pun;
using ND;

namespace Solvenex
{
    public class GhostArmourBase : Creature, Observer
    {
        /// <summary>
        /// Found from the PhotonView id in the instantiation data; while it is null, Update and
        /// NewStage do nothing.
        /// </summary>
        [NonSerialized]
        public Hero owner = null;

        public DictionaryOfGameLanguageAndString bornDialog;

        protected Transform monster_layer;
        /// <summary>
        /// Counts down in Update. At or below zero it reloads with reset_target_time and
        /// ResetTarget runs, so with the default of 1 a target is re-picked about once a second.
        /// </summary>
        protected float reset_target_timer = 0;
        protected float min_dist_to_target = 1.2f;
        public float speed = 3f;
        protected float reset_target_time = 1;

        /// <summary>
        /// Local position that Hide parks the dead armour at; NewStage later moves it back to the
        /// owner.
        /// </summary>
        protected Vector3 farPos = new Vector3(100, 100, 0);
        protected Vector3 to_pos = Vector3.zero;

        protected Transform target = null;
        protected Transform hero_layer;


        protected Animator animator;

        float born_anim_timer = 0.5f;

        /// <summary>
        /// The owner must be found before m_teamType and the PvP outline read its team. The
        /// subscription made here is removed in OnDestroy.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            StageChangedSub.getSingleton().
                addObserver(this);

            animator = GetComponent<Animator>();
            EntityToken entity_token = new EntityToken(photonView.InstantiationData);
            owner = PhotonView.Find(entity_token.sync_view_id).GetComponent<Hero>();
            m_teamType = owner.MyTeamType;

            SyncNoumenonPosLerpFactor = 9f;

            if (ddSystem.pvpMgr.getIsPVPMode)
            {
                if (null != NoumenonTransform)
                {
                    Outline outline = NoumenonTransform.gameObject.AddComponent<Outline>();
                    // The team value is cast straight to the colour enum, so the mapping is by
                    // numeric value.
                    outline.color = (Outline.OutlineColorType)owner.MyTeamType;
                    outline.owner_photonview = owner.photonView;
                }
                else
                {
                    Debug.LogError(this.gameObject.name + " noumenon is empty");
                }
            }
        }

        public override void born()
        {
            base.born();

            if (bornDialog.Count > 0)
            {
                Talking(bornDialog[GameSettingMgr.singleton.language], true, false, false);
            }
        }


        /// <summary>
        /// Only the master client simulates, and only while the view is active, the owner exists,
        /// the armour lives and a stage is loaded.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (isWatingDestroySelf)
            {
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
            { return; }

            if (!photonView.isActived)
            {
                return;
            }

            if (null == owner)
            {
                return;
            }

            if (!IsAlive)
            {
                return;
            }

            if (null == ddSystem.stageCtrl.cur_stage)
            {
                return;
            }

            monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer;
            hero_layer = ddSystem.stageCtrl.cur_stage.hero_layer;

            //诞生动画过程中不动不移动数据
            if (born_anim_timer > 0)
            {
                born_anim_timer -= Time.deltaTime;
                return;
            }
            
            // Once the timer has run out, it still waits while layer 0 is in the born state, which
            // NewStage also replays on revival.
            if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.born"))
            {
                return;
            }
            //已经打死了
            if (target != null && !target.GetComponent<Creature>().IsAlive)
            {
                // Zeroing the timer makes the next frame's countdown go negative, so ResetTarget
                // picks a new target at once. The target must carry a Creature component.
                target = null;
                reset_target_timer = 0;
                return;
            }

            reset_target_timer -= Time.deltaTime;
            if (reset_target_timer <= 0)
            {
                reset_target_timer = reset_target_time;
                ResetTarget();
            }

            Move();

        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.StageChanged)
            {
                ResetSyncPosTimer = LastFlyEndInertia_time;
                NewStage();
            }
        }



        public override void BeAttacked()
        {
            base.BeAttacked();
            animator.CrossFade("beAttackedA", LastFlyEndInertia_time);
        }

        /// <summary>
        /// A hit after death calls die again, which restarts the die cross-fade and the Hide
        /// coroutine.
        /// </summary>
        public override void HardValueHandle(int hardValue, float backDis, Vector3 fellDownDir, float fellDownDis, int fellDownDamage, float fellDownHeight = 0.8f)
        {
            if (IsAlive)
                base.HardValueHandle(hardValue, backDis, fellDownDir, fellDownDis, fellDownDamage, fellDownHeight);
            else
                die();
        }

        /// <summary>
        /// Knockdown becomes the plain hit reaction; the direction, distance and height arguments
        /// are ignored.
        /// </summary>
        protected override void FellDown(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
        {
            BeAttacked();
        }

        public override void die()
        {
            base.die();
            animator.CrossFade("die", LastFlyEndInertia_time);
            StartCoroutine(Hide());
        }

        IEnumerator Hide()
        {
            yield return new WaitForSeconds(2);
            transform.localPosition = farPos;
        }

        protected virtual void Move()
        {

        }

        /// <summary>
        /// Empty here, so a subclass that keeps it never picks a target during Update.
        /// </summary>
        protected virtual void ResetTarget()
        {
        }

        /// <summary>
        /// Runs on the master client only. It snaps to the owner's world position and facing and,
        /// when dead, replays born from frame zero and re-enables the body collider. IsAlive is not
        /// set here; subclasses that revive do it after calling base.
        /// </summary>
        protected virtual void NewStage()
        {
            if (!PhotonNetwork.IsMasterClient)
            { return; }

            if (null == owner)
            {
                return;
            }

            transform.position = owner.transform.position;
            changeDir(owner.getDir());
            if (!IsAlive)
            {
                GetComponent<Animator>().Play("born", 0, 0);
                m_NoumenonTransform.GetComponent<Collider2D>().enabled =
                    true;
                    //复活被动触发
                if (owner.IsOwner)
                {
                    // Only the machine that owns the hero fires the passive trigger, for the
                    // GhostArmour treasure in that hero's bag.
                    BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(owner.NetId);
                    PassivePropsTriggerSub.GetInstance()
                        .PassivePropsTrigger((Props)bagSystem.GetTreasureByType(Props.TreasureCategory.GhostArmour));
                }
            }
        }


        public void Reborn()
        {
            ResetSyncPosTimer = LastFlyEndInertia_time;
            NewStage();
        }

        protected override void
            OnDestroy()
        {
            base.OnDestroy();

            ClearSelfFromSub();
        }

        //角色释放后，英雄设置期owner为空以释放之
        protected void ChangeOwnerToNull()
        {
            owner = null;
        }

        /// <summary>
        /// Keeps the current owner when the view can no longer be found.
        /// </summary>
        protected void ResetOwner()
        {
            EntityToken entity_token = new EntityToken(photonView.InstantiationData);
            if (PhotonView.Find(entity_token.sync_view_id) != null)
            {
                owner = PhotonView.Find(entity_token.sync_view_id).GetComponent<Hero>();
            }
        }

        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().
                removeObserver(this);
        }

        /// <summary>
        /// The target is saved as a scene path plus sibling index, and the animator as its layer-0
        /// hash, normalized time and loop flag.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("min_dist_to_target", min_dist_to_target);
            saveDict.SetAttribute("to_pos", to_pos);
            saveDict.SetAttribute("reset_target_timer", reset_target_timer);
            if (target)
            {
                saveDict.SetAttribute("target",
            Utility.ParseToLudeoNull(Utility.GetGameObjectPath(target.gameObject, true, false)));
                saveDict.SetAttribute("target.siblingIndex", target.GetSiblingIndex());
            }
            saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);
            saveDict.SetAttribute("born_anim_timer", born_anim_timer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            owner = ddSystem.heros[0];
            saveDict.TryGetAttribute("min_dist_to_target", out min_dist_to_target);
            saveDict.TryGetAttribute("to_pos", ref to_pos);
            saveDict.TryGetAttribute("reset_target_timer", out reset_target_timer);
            string target_path;
            if (saveDict.TryGetAttribute("target", out target_path))
            {
                target_path = Utility.ParseFromLudeoNull(target_path);
                // Any path containing "hero" resolves to the first hero. Other targets are the
                // monster-layer child at the saved sibling index, so that layer's child order must
                // match the saved one.
                if (target_path.Contains("hero"))
                {
                    target = ddSystem.heros[0].transform;
                }
                else
                {
                    int siblingIndex = 0;
                    saveDict.TryGetAttribute("target.siblingIndex", out siblingIndex);
                    target = DDSystem.Instance.
                    stageCtrl.cur_stage.monster_layer.GetChild(siblingIndex);
                }
            }
            if (animator)
            {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);
                // A saved time of 2.3 plays the state at its end, and 0.4 plays at 0.4. Because
                // this branch only sees values up to 1, the loop modulo only turns exactly 1 into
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
            saveDict.TryGetAttribute("born_anim_timer", out born_anim_timer);
        }
    }
}
