/*
 * Gives the owner a repeating invisibility. After coolDown seconds visible, the owner turns
 * invisible for up to duration seconds, then reappears and the cycle starts again. Picking the
 * item up subscribes it to four event subjects and turns the owner invisible at once. Being hit,
 * dying, or attacking after the protectDuration grace reveals the owner early, and a stage change
 * forces invisibility again. Every switch goes through ChangeState, which resets both timers,
 * swaps sprite materials between normal and phantom, and plays the particle effects. OnDestroy
 * unsubscribes from the same four subjects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class InvisibleMantle : PropTreasure, Observer
    {
        /// <summary>
        /// Seconds spent visible since the last state change; it only advances while visible, and
        /// passing coolDown turns the owner invisible.
        /// </summary>
        private float coolDownTimer;
        /// <summary>
        /// Seconds spent invisible since the last state change; compared with duration for the
        /// timeout and with protectDuration for the attack grace.
        /// </summary>
        private float durationTimer;
        /// <summary>
        /// Current state, read by RefreshHero and RefreshWeapon to choose the material.
        /// </summary>
        public bool isVisible = true;
        public float coolDown = 20f;
        public float duration = 5f;
        /// <summary>
        /// Grace period in seconds: an attack made within this many seconds of turning invisible
        /// does not reveal the owner.
        /// </summary>
        public float protectDuration = 2f;
        public Material hero_phantom_material;
        public Material hero_normal_material;
        [SerializeField]
        private GameObject bornEffect;
        [SerializeField]
        private GameObject loopEffect;
        private GameObject curBornEffect;
        private GameObject curLoopEffect;
        private List<ParticleSorting> _particles;

        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();
            CharacterBeAttackedSub.GetInstance().addObserver(this);
            CharacterAttackSub.GetInstance().addObserver(this);
            EffectiveStageChangeSub.GetInstance().addObserver(this);
            CharacterDeadSub.GetInstance().addObserver(this);

            // Registers the mantle on the owner so code working from the owner can reach it.
            props.Owner.mantle = this;
            
            // Goes invisible right away; isAttack is false, so the grace check is skipped.
            ChangeState(false, false);
        }

        void Update()
        {
            if (props.Owner == null)
                return;

            RefreshTimer();
        }

        /// <summary>
        /// Example with the defaults: just over 20 s visible turns the owner invisible, and just
        /// over 5 s invisible turns them visible. ChangeState zeroes both timers, so each phase
        /// starts from zero.
        /// </summary>
        void RefreshTimer()
        {
            if(isVisible)
                coolDownTimer += Time.deltaTime;

            if (!isVisible)
            {
                durationTimer += Time.deltaTime;

                if (durationTimer > duration)
                {
                    ChangeState(true);
                }
            }

            // coolDownTimer only grows while visible, so this branch can only fire from the
            // visible state.
            if (coolDownTimer > coolDown)
            {
                ChangeState(false);
            }
        }

        private  void OnDestroy()
        {
            ClearSelfFromSub();
        }
        
        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                case ObEventType.CharacterBeAttacked:

                    // Being hit always ends invisibility, with no grace period.
                    if (isVisible == false)
                        ChangeState(true);
                    
                    break;
                
                case ObEventType.CharacterAttack:

                    // Attacking passes isAttack, so within protectDuration of vanishing the owner
                    // stays hidden.
                    if (isVisible == false)
                        ChangeState(true, true);
                    
                    break;
                
                case ObEventType.EffectiveStageChange:
                    
                    // A stage change forces invisibility even if the owner is already invisible,
                    // which restarts the duration timer.
                    ChangeState(false);

                    break;
                
                case ObEventType.CharacterDead:
                
                    // Reveals the owner on death; ChangeState also refuses to turn a dead owner
                    // invisible.
                    if (!isVisible)
                        ChangeState(true);

                    break;
            }
        }

        void ChangeState(bool isVisible, bool isAttack = false)
        {
            // A dead owner can be made visible but never invisible.
            if (!isVisible && !props.Owner.IsAlive)
                return;

            if (isAttack)
            {
                // Example: with protectDuration 2 and 1.5 s spent invisible, the attack returns
                // with no change; at 2.5 s the same attack reveals the owner.
                if (isVisible && !this.isVisible && durationTimer < protectDuration)
                {
                    return;
                }
            }
            
            durationTimer = 0;
            coolDownTimer = 0;
            // The parameter shadows the field. The field must be set before RefreshHero, which
            // reads it to pick the material.
            this.isVisible = isVisible;

            ShowEffect(isVisible);

            RefreshHero();
            SetAppearancePartical(isVisible);
        }

        /// <summary>
        /// Sets the invisible material on each cached particle sorter; returns early when the list
        /// is null or empty.
        /// </summary>
        void SetAppearancePartical(bool isShow)
        {
            if (_particles == null)
            {
                var hero = props.Owner.GetComponent<HumanAppearance>();
            }

            if (_particles == null || _particles.Count ==0)
                return;
            
            foreach (var c in _particles)
            {
                if (c != null)
                    c.SetInvisibleMaterial(isShow);
            }
        }

        /// <summary>
        /// Turning invisible plays a burst and starts the looping effect. Turning visible stops and
        /// clears the loop's particle systems and plays only the burst.
        /// </summary>
        void ShowEffect(bool isShow)
        {
            if (isShow == false)
            {
                ShowBurstEffect();
                ShowLoopEffect();
            }
            else
            {
                if (curLoopEffect != null)
                {
                    var anims = curLoopEffect.GetComponentsInChildren<ParticleSystem>();
                    foreach (var anim in anims)
                    {
                        anim.Stop();
                        anim.Clear();
                        anim.Stop();
                    }
                }
                
                ShowBurstEffect();
            }
        }

        /// <summary>
        /// Stops and clears any previous loop before fetching a new one, so curLoopEffect always
        /// tracks the newest loop.
        /// </summary>
        void ShowLoopEffect()
        {
            if (curLoopEffect != null)
            {
                foreach (var anim in curLoopEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    anim.Stop();
                    anim.Clear();
                }
            }

            curLoopEffect = ddSystem.effectsMgr.getEffectByName("effect_invisibleCloak_activeLoop");
            curLoopEffect.transform.SetParent(props.Owner.NoumenonTransform);
            // Scales x by the owner's direction so the effect faces the same way as the owner.
            curLoopEffect.transform.SetLocalScaleX(props.Owner.getDir());
            curLoopEffect.transform.position = props.Owner.transform.position;
        }

        void ShowBurstEffect()
        {
            curBornEffect = ddSystem.effectsMgr.getEffectByName("effect_invisibleCloak_activateBurst");
            curBornEffect.transform.SetParent(props.Owner.NoumenonTransform);
            curBornEffect.transform.SetLocalScaleX(props.Owner.getDir());
            curBornEffect.transform.position = props.Owner.transform.position;
        }

        void RefreshHero()
        {
            Material curMat;
             if (isVisible)
                 curMat = hero_normal_material;
             else
                 curMat = hero_phantom_material;

             // Includes inactive children, so sprites hidden at the moment still carry the right
             // material when shown.
             var render = props.Owner.NoumenonTransform.GetComponentsInChildren<SpriteRenderer>(true);

             foreach (var c in render)
             {
                 c.material = curMat;
             }
        }

        /// <summary>
        /// Applies the same normal or phantom choice to sprites under both weapon roots. The paths
        /// Lhand/Lweapon and Rhand/Rweapon must exist under the noumenon transform, because the
        /// results of Find are used without a null check.
        /// </summary>
        public void RefreshWeapon()
        {
            if (props.Owner == null)
                return;
            
            Material curMat;
            if (isVisible)
                curMat = hero_normal_material;
            else
                curMat = hero_phantom_material;

            Transform leftWeaponRoot = props.Owner.NoumenonTransform.Find("Lhand/Lweapon");
            Transform rightWeaponRoot = props.Owner.NoumenonTransform.Find("Rhand/Rweapon");
            
            var LeftWeaponRender = leftWeaponRoot.GetComponentsInChildren<SpriteRenderer>(true);
            var RightWeaponRender = rightWeaponRoot.GetComponentsInChildren<SpriteRenderer>(true);

            foreach (var c in LeftWeaponRender)
            {
                c.material = curMat;
            }

            foreach (var c in RightWeaponRender)
            {
                c.material = curMat;
            }
        }
        
        /// <summary>
        /// Removes this item from the same four subjects that PickUp joined; called from OnDestroy.
        /// </summary>
        public void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
            CharacterAttackSub.GetInstance().removeObserver(this);
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
            CharacterDeadSub.GetInstance().removeObserver(this);
        }
    }
}
