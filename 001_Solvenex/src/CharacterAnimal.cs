/*
 * Drives a networked animal form that a hero turns into. On Start it reads the owner's view id
 * from the Photon instantiation data, links itself to that hero and applies changes for each form
 * type; on end or destroy it undoes them and hands control back through hero.AnimalOver.
 * HandleInput turns keys into movement offsets on the move handler of BecomeAnimalCtrl's
 * origin_creature, not on this object. The Yoyo form cycles a damage hitbox on and off in Update
 * and can jump, with the jump started locally and repeated on every client by RPC. Stage-change
 * notifications reparent the object, and SetSaveState/RestoreState write and read the timer and
 * jump fields under keys named after them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using DrareRix;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    /// <summary>
    /// Registers as an Observer in Start and must be removed from both subjects again, which
    /// OnDestroy does through ClearSelfFromSub.
    /// </summary>
    public class CharacterAnimal : Entity, Observer
    {
        BecomeAnimalCtrl animalCtrl;
        /// <summary>
        /// Selects the per-form behaviour: CharaShadow hides the hero from monsters and ends on
        /// Attack, CharaYoyo gets the cycling hitbox, jump and damage scaling.
        /// </summary>
        public CharaAnimType animType;
        /// <summary>
        /// Counts up during the hitbox's off phase; once it exceeds yoyo_attack_interval the on
        /// phase begins.
        /// </summary>
        private float Yoyo_attack_timer = 0;
        /// <summary>
        /// Counts down during the on phase; reaching zero resets Yoyo_attack_timer and starts a new
        /// off phase.
        /// </summary>
        private float Yoyo_interval = 1f;
        [SerializeField]
        private float yoyo_attack_interval=1;
        public DictionaryOfGameLanguageAndString pickUpDialog;

        private Animator animator;

        private Hero hero;
        private DamageInfo damageInfo;
        private GameObject damageObj;

        #region Jump
        bool isPressedJump = false;

        private bool m_isJumping = false;      // 跳起
        float jumpTime = 0.5f;
        float jumpTimer = 0;
        float jumpHeight = 1f;
        /// <summary>
        /// Local y of the noumenon transform when the jump started; the arc is built on it and the
        /// body is put back to it when the jump ends.
        /// </summary>
        float origin_delta_y;
        private bool isJumpAnimCross = false;
        public bool IsJumping { get { return m_isJumping; } }
        #endregion

        #region 控制  
        protected override void Awake()
        {
            base.Awake();
            animalCtrl = GetComponent<BecomeAnimalCtrl>();
            animator = GetComponent<Animator>();

            // Without this child the damage fields stay null and Update skips the whole hitbox
            // cycle.
            Transform damage_tran = transform.Find("noumenon/damageObject");
            if (damage_tran != null)
            {
                this.damageObj = damage_tran.gameObject;
                this.damageInfo = this.damageObj.GetComponent<DamageInfo>();
            }
            // Wraps the state created by base.Awake, so base.Awake must run first.
            entity_state = new CreatureStatePun(entity_state);
            
        }

        protected override void Start()
        {
            base.Start();
            BeforeStageChangeSub.getInstance().addObserver(this);
            StageChangedSub.getSingleton().addObserver(this);
            // The instantiation data carries the owning hero's view id; if no view matches, the
            // hero is never linked and the error below is logged.
            EntityToken token = new EntityToken((object[])photonView.InstantiationData);
            PhotonView owner = PhotonView.Find(token.sync_view_id);
            if (owner)
            {
                hero = owner.GetComponent<Hero>();
                hero.SetCharacterAnimal(gameObject);

                GetComponent<BecomeAnimalCtrl>().setup(hero.GetComponent<Creature>());
                hero.GetComponent<HumanAppearance>().HideWeapon();
                if (animType == CharaAnimType.CharaShadow)
                {
                    hero.SetBodyColliderHideTime(99f);
                    hero.CanFindByMonsterAI = false;
                }
                if (animType == CharaAnimType.CharaYoyo)
                {
                    // Example: attack 100 gives 70 damage per hit.
                    damageInfo.damage = (int)(hero.propertiesInspector.attack * 0.7f);

                    // Both factors are divided by the same 20 in AnimalOver, which restores them
                    // exactly.
                    hero.beAttacked_hardValue_factor *= 20f;
                    hero.fellDown_hardValue_factor *= 20f;
                }
            }
            else
            {
                Debug.LogError("can't find owner for " + token.sync_view_id.ToString());
            }
        }

        protected override void Update()
        {
            base.Update();
            if (m_isJumping)
            {
                Jump(Time.smoothDeltaTime);
            }
            if (damageObj != null)
            {
                // Worked cycle with yoyo_attack_interval 1: the hitbox is off while the timer
                // climbs past 1 s, then on while Yoyo_interval drains from 1 to 0, then the timer
                // resets and the off branch reloads Yoyo_interval for the next round.
                if (Yoyo_attack_timer <= yoyo_attack_interval)
                {
                    damageObj.SetActive(false);
                    Yoyo_attack_timer += Time.deltaTime;
                    if (Yoyo_interval <= 0)
                    {
                        Yoyo_interval = yoyo_attack_interval;
                    }
                }
                else
                {
                    // Damage is reset to 70% of the hero's attack every active frame while not
                    // jumping, so the 120% value set on jump lasts until the jump ends.
                    if (!m_isJumping)
                    {
                        damageInfo.damage = (int)(hero.propertiesInspector.attack * 0.7f);
                    }
                    damageObj.SetActive(true);
                    Yoyo_interval -= Time.deltaTime;
                    if (Yoyo_interval <= 0)
                    {
                        Yoyo_attack_timer = 0f;
                    }
                }
            }

        }

        public void HandleInput(InputController.KeyType input)
        {
            // Input is ignored unless layer 0 is in the idle or move state, so keys pressed during
            // other animations have no effect.
            AnimatorStateInfo animatorInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (animatorInfo.fullPathHash != Animator.StringToHash("Base Layer.idle") &&
                animatorInfo.fullPathHash != Animator.StringToHash("Base Layer.move"))
            {
                return;
            }

            switch (input)
            {
                case InputController.KeyType.Up:
                    animalCtrl.origin_creature.moveHandler.offset_y += animalCtrl.animal_move_speed;
                    break;
                case InputController.KeyType.Down:
                    animalCtrl.origin_creature.moveHandler.offset_y -= animalCtrl.animal_move_speed;
                    break;
                case InputController.KeyType.Left:
                    animalCtrl.origin_creature.moveHandler.offset_x -= animalCtrl.animal_move_speed;
                    // Example: facing right (getDir above 0), pressing Left makes offset_x
                    // negative, so needTurn is set and the creature turns to the left.
                    if (animalCtrl.origin_creature.moveHandler.offset_x < 0 && animalCtrl.origin_creature.getDir() > 0)
                    {
                        animalCtrl.origin_creature.moveHandler.needTurn = true;
                    }
                    else
                    {
                        animalCtrl.origin_creature.moveHandler.needTurn = false;
                    }
                    break;
                case InputController.KeyType.Right:
                    animalCtrl.origin_creature.moveHandler.offset_x += animalCtrl.animal_move_speed;
                    if (animalCtrl.origin_creature.moveHandler.offset_x > 0 && animalCtrl.origin_creature.getDir() < 0)
                    {
                        animalCtrl.origin_creature.moveHandler.needTurn = true;
                    }
                    else
                    {
                        animalCtrl.origin_creature.moveHandler.needTurn = false;
                    }
                    break;
                case InputController.KeyType.Jump:
                    // A second Jump key while airborne is ignored, so the jump arc is never
                    // restarted midway.
                    if (animType == CharaAnimType.CharaYoyo && !m_isJumping)
                    {
                        Jump();
                        //优悠变身火球冲刺锤击伤害更强
                        damageInfo.damage = (int)(hero.propertiesInspector.attack * 1.2f);
                    }
                    break;
                case InputController.KeyType.PickUp:
                    // The dialog entry is looked up by the current game language.
                    hero.Talking(pickUpDialog[GameSettingMgr.singleton.language], true);
                    break;
                case InputController.KeyType.Attack:
                    if (animType == CharaAnimType.CharaShadow)
                    {
                        // For the shadow form the Attack key ends the transformation instead of
                        // attacking.
                        animalCtrl.SetAnimalOver();
                    }
                    break;
                case InputController.KeyType.SP_ATK:
                    break;
                case InputController.KeyType.Skill:
                    break;
                case InputController.KeyType.UseItem:
                    break;
                case InputController.KeyType.DiscardItem:
                    break;
                case InputController.KeyType.NextItem:
                    break;
                case InputController.KeyType.PreItem:
                    break;
            }
        }


        // 动物变身结束
        private void AnimalOver()
        {
            // The coroutine calls hero.AnimalOver after a delay, so the weapon and collider
            // changes below happen before control returns to the hero.
            StartCoroutine(recoverHero());
            if (hero != null)
            {
                hero.GetComponent<HumanAppearance>().ShowWeapon();
                if (animType == CharaAnimType.CharaShadow)
                {
                    hero.ReShowBodyCollider();
                    hero.CanFindByMonsterAI = true;
                }
                if (animType == CharaAnimType.CharaYoyo)
                {
                    // Ending the Yoyo form leaves the hero with a Confused debuff.
                    hero.GetDebuff(Debuff.DebuffType.Confused, 0,3f, 5f);
                    hero.beAttacked_hardValue_factor /=20f;
                    hero.fellDown_hardValue_factor /=20f;
                }
            }
        }

        IEnumerator recoverHero()
        {
            // Shadow and Yoyo return control at the end of the current frame; other forms wait 0.3
            // s.
            if (animType == CharaAnimType.CharaShadow || animType == CharaAnimType.CharaYoyo)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSeconds(0.3f);
            }
            hero.AnimalOver();
        }

        public void onNotify(ObEvent obEvent)
        {
            switch (obEvent.type)
            {
                case ObEventType.StageChanged:
                    // After a stage change the object moves under the new stage's other_layer;
                    // before the change it is held under the system's transform.
                    transform.parent = (ddSystem.stageCtrl.cur_stage.other_layer);
                    break;
                case ObEventType.BeforeStageChange:
                    transform.parent = (ddSystem.transform);
                    break;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearSelfFromSub();

            if (hero != null)
            {
                hero.GetComponent<HumanAppearance>().ShowWeapon();
                // Destroying the object also hands control back and shows the weapon, so the hero
                // is restored even if AnimalOver never ran.
                hero.AnimalOver();
                if (animType == CharaAnimType.CharaShadow)
                {
                    hero.ReShowBodyCollider();
                    hero.CanFindByMonsterAI = true;
                }
            }
        }

        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().removeObserver(this);
            BeforeStageChangeSub.getInstance().removeObserver(this);

        }
        #endregion

        #region 跳跃

        /// <summary>
        /// Sets up the jump locally, then only the owner broadcasts it; RpcJump runs on all
        /// clients, the owner included, and passes the owner's starting height so every client uses
        /// the same origin.
        /// </summary>
        public void Jump()
        {
            m_isJumping = true;
            jumpTimer = 0;
            isJumpAnimCross = false;
            origin_delta_y = m_NoumenonTransform.localPosition.y;
            if (IsOwner)
            {
                DDSystem.FuncRpcFloat func = RpcJump;
                DDSystem.Instance.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID, new object[] { origin_delta_y });
            }
        }

        void RpcJump(float noumenon_y)
        {
            m_isJumping = true;
            isJumpAnimCross = false;
            jumpTimer = 0;

            // The jump duration and height go back to their defaults on every received jump.
            jumpTime = 0.5f;
            jumpHeight = 1f;
            origin_delta_y = noumenon_y;
            isPressedJump = false;
        }

        /// <summary>
        /// Called each frame from Update while m_isJumping. With t = jumpTimer / jumpTime, the body
        /// rises along a sine curve to origin + jumpHeight at t = 0.5, then follows -h *
        /// 2^(10(t-1)) + origin + h, which is about 0.97h above origin just after t = 0.5 and
        /// exactly origin at t = 1.
        /// </summary>
        protected void Jump(float deltaTime)
        {
            // At the end the body is snapped back to the starting y and z is cleared, so rounding
            // in the arc never leaves it offset.
            if (jumpTimer >= jumpTime)
            {
                m_isJumping = false;
                Vector3 pos = m_NoumenonTransform.localPosition;
                pos.y = origin_delta_y;
                pos.z = 0;
                m_NoumenonTransform.localPosition = pos;
                jumpHeight = 1f;
                jumpTime = 0.5f;
            }
            else
            {
                if (jumpTimer > jumpTime)
                    jumpTimer = jumpTime;
                float jumpy1 = 0;
                if (jumpTimer / jumpTime <= 0.5f)
                {
                    jumpy1 = Mathf.Sin((jumpTimer / jumpTime) * Mathf.PI) * jumpHeight + origin_delta_y;
                }
                else
                {
                    jumpy1 = -1 * jumpHeight * Mathf.Pow(2, 10 * ((jumpTimer / jumpTime) - 1)) + origin_delta_y + jumpHeight;
                }
                Vector3 pos = m_NoumenonTransform.localPosition;
                pos.y = jumpy1;
                // z is kept proportional to y with a fixed factor, so it returns to zero together
                // with y.
                pos.z = jumpy1 * 0.57735f;
                m_NoumenonTransform.localPosition = pos;
            }
            // The timer advances at 0.7 of frame time, so a 0.5 s jumpTime takes about 0.71 s of
            // real time.
            jumpTimer += deltaTime * 0.7f;
        }

        [DoNotRename]
        private void AnimEvtJump()
        {
            // Called from an animation event and takes the same path as the Jump key, including
            // the owner's RPC.
            Jump();
        }

        private void AnimEvtHideNoumenon()
        {
            NoumenonTransform.gameObject.SetActive(false);
        }

        #endregion

        #region loader
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // The enum is stored as an int and cast back in RestoreState; keys must stay identical
            // in both methods.
            saveDict.SetAttribute("animType", (int)animType);
            saveDict.SetAttribute("Yoyo_attack_timer", Yoyo_attack_timer);
            saveDict.SetAttribute("Yoyo_interval", Yoyo_interval);
            saveDict.SetAttribute("yoyo_attack_interval", yoyo_attack_interval);
            saveDict.SetAttribute("isPressedJump", isPressedJump);
            saveDict.SetAttribute("m_isJumping", m_isJumping);
            saveDict.SetAttribute("jumpTime", jumpTime);
            saveDict.SetAttribute("jumpTimer", jumpTimer);
            saveDict.SetAttribute("jumpHeight", jumpHeight);
            saveDict.SetAttribute("origin_delta_y", origin_delta_y);
            saveDict.SetAttribute("isJumpAnimCross", isJumpAnimCross);

        }
        /// <summary>
        /// Reads the same keys SetSaveState writes; hero and damage object references are not part
        /// of the saved state and are set up in Awake and Start.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            int animType;
            saveDict.TryGetAttribute("animType", out animType);
            this.animType = (CharaAnimType)animType;
            saveDict.TryGetAttribute("Yoyo_attack_timer", out Yoyo_attack_timer);
            saveDict.TryGetAttribute("Yoyo_interval", out Yoyo_interval);
            saveDict.TryGetAttribute("yoyo_attack_interval", out yoyo_attack_interval);
            saveDict.TryGetAttribute("isPressedJump", out isPressedJump);
            saveDict.TryGetAttribute("m_isJumping", out m_isJumping);
            saveDict.TryGetAttribute("jumpTime", out jumpTime);
            saveDict.TryGetAttribute("jumpTimer", out jumpTimer);
            saveDict.TryGetAttribute("jumpHeight", out jumpHeight);
            saveDict.TryGetAttribute("origin_delta_y", out origin_delta_y);
            saveDict.TryGetAttribute("isJumpAnimCross", out isJumpAnimCross);
        }
        #endregion
    }
}
