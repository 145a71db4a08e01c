/*
 * Drives a networked player character in a Unity game that uses Photon PUN. The owning client
 * turns InputController key events into movement, jumps, weapon special attacks, item use, NPC
 * talk and teammate revives, and the [PunRPC] methods replay them on other copies. Authority is
 * split three ways: IsOwner gates local input and most state changes, PhotonNetwork.IsMasterClient
 * gates shared-world decisions such as pickups, NPC talk locks and revive locks, and RpcTarget.All
 * or Others calls replay effects on the copies. Update runs the per-frame pieces in a fixed order:
 * jump arc, move speed ramp, inertia, revive progress, shield and counter states read from the
 * Animator, two-frame death detection and heartbeat audio. Temporary forms (cocoon, animal,
 * werewolf, demon) take over input while their flags are set, and SetSaveState and RestoreState
 * snapshot most of this state under field-name keys.
 */
namespace Solvenex
{

    using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using InControl;
    using Photon.Pun;
    using Photon.Realtime;
    using OPS.Obfuscator.Attribute;
    using ND;
    public class Hero :  HeroBase, Observer
    {
        [NonSerialized]
        public bool isUseJoystick = true;
        /// <summary>
        /// Player slot, -1 until SetHeadTips assigns one. The PlayerIndex setter treats a negative
        /// previous value as the first assignment. The slot also becomes the team in most modes and
        /// picks the local controller in GetInputDevice.
        /// </summary>
        private int player_index = -1;
        [NonSerialized]
        private Item m_focusItemOnGround;
        [NonSerialized]
        public StageWay focusStageWay;
        [NonSerialized]
        private Gate m_focusLockedGate;
        [NonSerialized]
        private Npc m_focusNpc;
        /// <summary>
        /// Previous value of FocusNpc, kept so a talk can still be ended or interrupted after focus
        /// has moved to another NPC or to none.
        /// </summary>
        private Npc oldFocusNpc;
        private SceneItem m_focusSceneItem;
        
        private string m_userUniqueID;
        /// <summary>
        /// Round-trip time in milliseconds. The owner measures it with PhotonNetwork.GetPing; other
        /// copies hold the last value received through RpcGetPingFromOwner.
        /// </summary>
        protected int m_selfPing;

        /// <summary>
        /// Minimum real-time gap, in seconds, between accepted attack presses when combo mode is
        /// on; compared against attackIntervalTimer.
        /// </summary>
        private float attackInterval = 0.25f;
        /// <summary>
        /// Cooldown before PickUp may start another NPC talk. Update counts it down and clamps it
        /// at 0.
        /// </summary>
        private float talkNpcCountDown;
        private bool isPlayHeartbeat;
        [NonSerialized]
        public bool other_input;
        private float attackIntervalTimer;
        /// <summary>
        /// Time.time of the last accepted attack press. OnBowDodgeTransition reads it to buffer an
        /// attack pressed during a bow dodge.
        /// </summary>
        private float last_atk_press_time;
        /// <summary>
        /// Set through IgnoreInput. While true, HandleInput and HandleInputKeyUp drop all gameplay
        /// keys after the panel, dialog and pause checks.
        /// </summary>
        private bool isIgnoreInput;
        private bool isShowProperties;
        /// <summary>
        /// Spear special-attack gate: keydownSP_ATK_Spear clears it and SpearSpAtkDelta sets it
        /// back after spearSpAtkDeltaTime.
        /// </summary>
        private bool isCanUseSpearSpAtk = true;
        private bool isHadSpearDash;
        private float spearSpAtkDeltaTime;
        /// <summary>
        /// Flags for whether the spear, bow and staff dash directions have already been taken for
        /// the current dash.
        /// </summary>
        private bool isCalculSpearDir;
        /// <summary>
        /// Guard so only one THW_SP_ATK_Normal coroutine runs at a time.
        /// </summary>
        private bool isTHW_SP_ATK_Normal;
        private bool isHadBowDash;
        private bool isCalculBowDir;
        /// <summary>
        /// Gun special-attack gate with a 0.35 s cooldown, restored by GunSpAtkDelta.
        /// </summary>
        private bool isCanUseGunSpAtk = true;
        private float gunSpAtkDeltaTime = 0.35f;
        private bool isHadStaffDash;
        /// <summary>
        /// Staff special-attack gate. StaffSpAtkDelta holds it closed for staffSpAtkDeltaTime plus
        /// 1 s, 1.15 s by default.
        /// </summary>
        private bool isCanUseStaffSpAtk = true;
        private float staffSpAtkDeltaTime = 0.15f;
        private bool isCalculStaffDir;

        /// <summary>
        /// True from the start of a single-handed special until the SP key is released. While it
        /// holds, a counter attack past its 40% point rolls into the shield stance.
        /// </summary>
        private bool isCanShiedAfterCounterAttack;
        private float SHWCanCounterAttackStartTime;//出招开始到可以防御
        /// <summary>
        /// Normalized time in specialAction after which a move input in the shield stance restarts
        /// specialAction2.
        /// </summary>
        private float SHWCounterAttackToDenfense = 0.9f;
        /// <summary>
        /// Blocks a new single-handed special for SHW_SP_ATK_cd seconds after one starts.
        /// SHW_SP_ATK_CD clears and restores it.
        /// </summary>
        private bool isCanDoSHWCounterAttack = true;
        private float SHWCanCounterAttackTime = 0.7f;//从动作开始到可以防御的时长
        /// <summary>
        /// Cooldown length, in seconds, counted by SHW_SP_ATK_CD through SHW_SP_ATK_timer.
        /// </summary>
        private float SHW_SP_ATK_cd = 0.45f;
        private float SHW_SP_ATK_timer;//出招CD计数
        /// <summary>
        /// Frames left before the shield walk (specialAction2) returns to the held shield pose.
        /// MoveInDefense sets it to 3 on each move input, and UpdateCheckSHWShieldSpAtk counts it
        /// down.
        /// </summary>
        private int back2defenceIdle_times;

        /// <summary>
        /// Lockout after a turn during a two-handed charge, set to 0.2 s so a held direction cannot
        /// flip the hero every frame.
        /// </summary>
        private float thw_charge_turn_timer;

        [NonSerialized]
        public bool hero_disorientation;

        /// <summary>
        /// Seconds of continuous movement. It ramps walk speed and animation speed, decides when
        /// running starts, and drains 2.5 times faster than it grows once movement stops.
        /// </summary>
        private float hero_move_timer;
        private bool hero_moving;

        /// <summary>
        /// Countdown to the next dust puff while walking or running. It is re-armed with a random
        /// 0.2 to 0.5 s.
        /// </summary>
        private float running_smoke_timer;
        private bool isRun;
        private const float MoveSpeedUpInterval = 0.8f;//动作开始到速度提升是间隔
        private const float MoveToRunInterval = 1f;//移动到可以奔跑需要的时间

        /// <summary>
        /// Set by startInertia and stopInertia. While true, UpdateInertial builds up a sliding
        /// offset from movement input instead of only decaying it.
        /// </summary>
        private bool isInertia;
        /// <summary>
        /// Sliding offset added to moveHandler each frame by UpdateInertial.
        /// </summary>
        private Vector2 inertia_factor;
        /// <summary>
        /// Signed speed of this frame's Move input on each axis. UpdateInertial consumes it and
        /// zeroes it at the end of the frame.
        /// </summary>
        private Vector2 slip_diff;
        private const float clip_accel = 3f;//归零加速度

        /// <summary>
        /// Armed while the jump state plays. The landing dust burst fires once when the state
        /// reaches idle, move or run.
        /// </summary>
        private bool isNeedShowJumpSmoke;

        /// <summary>
        /// When present, focusing a for-sale item also shows its price after the card's discount.
        /// </summary>
        [NonSerialized]
        public ShopVIPCard vip_card;
        public ShopGoldTooth gold_tooth;
        public Refresher refresher;
        /// <summary>
        /// When present, it decides IsVisible and is refreshed on every weapon change.
        /// </summary>
        public InvisibleMantle mantle;
        [NonSerialized]
        public GameObject tipBox;
        public GameObject talkingTips;
        /// <summary>
        /// Localized line spoken by RpcNotEnoughMoneyTalk, taken in Start from the first entry of
        /// the NPC not-enough-money table.
        /// </summary>
        protected DictionaryOfGameLanguageAndString notEnoughMoneyDialog;

        /// <summary>
        /// Jump key currently held. With demon wings active, it slows the arc in Jump(float) and is
        /// cleared by key-up.
        /// </summary>
        private bool isPressedJump;
        /// <summary>
        /// True from a double jump until landing. isWingsTriggerEnd makes demonWings.TriggerEnd
        /// fire only once per jump.
        /// </summary>
        private bool isWingsTrigger;
        private bool isWingsTriggerEnd = true;
        
        private bool m_isJumping;
        /// <summary>
        /// Elapsed time along the jump arc. jumpTime is the full arc length and jumpHeight its
        /// peak; both go back to 0.5 s and 1 on landing.
        /// </summary>
        private float jumpTimer;
        private float jumpTime = 0.5f;
        private float jumpHeight = 1f;
        /// <summary>
        /// Local y of the body transform when the jump started. The arc is drawn on top of it, and
        /// the owner snaps back to it on landing.
        /// </summary>
        private float origin_delta_y;

        /// <summary>
        /// Horizontal air speed for the current frame, computed in MoveInAir.
        /// </summary>
        protected float airMoveSpeed;
        private bool _isTriggerFly;
        /// <summary>
        /// Set by StartFly. Jump(float) holds the arc at its apex while flyTimer runs down, then
        /// clears it.
        /// </summary>
        public bool isTriggerFly
        {
            get { return _isTriggerFly; }
            set { _isTriggerFly = value; }
        }
        private bool _isFlying;
        /// <summary>
        /// True only on frames when the jump is held at its apex. It blocks special attacks and
        /// pickups.
        /// </summary>
        public bool isFlying
        {
            get { return _isFlying; }
            set { _isFlying = value; }
        }
        /// <summary>
        /// Each transformation has a component reference, linked by its Set callback, and a flag.
        /// While the flag is set, HandleInput routes keys to that component.
        /// </summary>
        private CharacterCocoon chara_cocoon;
        private bool isCocoon;

        private CharacterAnimal chara_animal;
        private bool isAnimal;

        private CharacterWereWolf chara_werewolf;
        private bool isWolf;

        private CharacterDemon chara_demon;
        private bool isDemon;
        public bool IsDemon
        {
            get { return isDemon; }
        }

        /// <summary>
        /// Prefab spawned as a child by RpcShowReviveEffect while this hero is being revived.
        /// </summary>
        public GameObject character_saving_effect_prefab;
        private DictionaryOfGameLanguageAndString dyingHeroName;
        private DictionaryOfGameLanguageAndString dyingHeroIntro;
        /// <summary>
        /// Downed teammate this hero can revive, set through AnotherDyingHero and used by
        /// beginSaveMan.
        /// </summary>
        private Hero another_dying_hero;
        /// <summary>
        /// True on the saver's owner client from RpcBeginSaveMan until SaveOver. While it is set,
        /// every key goes to SaveManInput.
        /// </summary>
        private bool isSavingMan;
        [NonSerialized]
        public bool isBeingSaved;

        private GameObject effect_obj;

        /// <summary>
        /// Set once RpcHeroDie has run. It keeps die() and RpcHeroDie from running twice, and the
        /// reborn RPCs clear it.
        /// </summary>
        private bool isDie;
        public bool IsDie
        {
            get { return isDie; }
        }


        [NonSerialized]
        public bool isCanGameOver = true;


        /// <summary>
        /// Analog strength of up, down, left and right input, read by the dash and dodge direction
        /// helpers and by UpdateFootOnlyMove.
        /// </summary>
        private InputDirValue inputDirValue;

        private float showDialogLongPressTimer;
        private DialogMsgUI dialogMsgUI;
        [NonSerialized]
        public bool isShowDialogListUI;

        private InputDirValue dialogInputDirValue;

        [NonSerialized]
        public bool isKeepFootball;
        [NonSerialized]
        public Football football;

        /// <summary>
        /// Handles of the two daily-task drain loops. They make each loop start only once and let
        /// StopDailyTask end them.
        /// </summary>
        private Coroutine incurableDiseaseCoroutine;
        private Coroutine mpSurplusCoroutine;
        /// <summary>
        /// Lazily created marker shown over the hero while a free purchase is possible on the
        /// focused item.
        /// </summary>
        private GameObject freeToBuyTipObj;

        /// <summary>
        /// Setting a different item shows its intro tip when the intro is not empty and, for sale
        /// items, the VIP discount. Setting null hides both. Setting the same item again changes
        /// nothing on screen.
        /// </summary>
        public Item FocusItemOnGround
        {
            get { return m_focusItemOnGround; }
            set
            {
                if (null != value)
                {
                    if (m_focusItemOnGround != value)
                    {
                        if (!value.intro.Equals("") && UIMgr.Instance.tipBoxMgr != null)
                        {
                            UIMgr.Instance.tipBoxMgr.ShowTips(this, value);
                        }
                        if (value.IsForSale && vip_card != null)
                        {
                            vip_card.ShowTips(vip_card.Discount(value.price));
                        }
                    }
                }
                else
                {
                    if (UIMgr.Instance.tipBoxMgr != null)
                    {
                        UIMgr.Instance.tipBoxMgr.HideTips(this);
                    }
                    if (vip_card != null)
                    {
                        vip_card.HideTips();
                    }
                }
                m_focusItemOnGround = value;
            }
        }

        public Gate FocusLockedGate
        {
            get { return m_focusLockedGate; }
            set { m_focusLockedGate = value; }
        }

        /// <summary>
        /// Keeps the previous focus in oldFocusNpc on every assignment, including null.
        /// </summary>
        public Npc FocusNpc
        {
            get { return m_focusNpc; }
            set
            {
                oldFocusNpc = m_focusNpc;
                m_focusNpc = value;
            }
        }

        /// <summary>
        /// Shows the scene item's tip only when focus changes and this hero's intro text for it is
        /// not empty. A tip for a focused ground item is hidden first. Null hides the tip.
        /// </summary>
        public SceneItem FocusSceneItem
        {
            get { return m_focusSceneItem; }
            set
            {
                if (null != value)
                {
                    if (m_focusSceneItem != value && !value.GetItemIntro(transform.name).Equals(""))
                    {
                        if (FocusItemOnGround != null)
                        {
                            UIMgr.Instance.tipBoxMgr.HideTips(this);
                        }
                        UIMgr.Instance.tipBoxMgr.ShowTips(this, value);
                    }
                }
                else if (UIMgr.Instance.tipBoxMgr)
                {
                    UIMgr.Instance.tipBoxMgr.HideTips(this);
                }
                m_focusSceneItem = value;
            }
        }

        public string UserUniqueID
        {
            get { return m_userUniqueID; }
        }

        /// <summary>
        /// Key into the statistics store: the local player index in offline mode, otherwise the
        /// unique user id read from the spawn token in Start.
        /// </summary>
        public string GetStatID()
        {
            if (PhotonNetwork.OfflineMode)
            {
                return PlayerIndex.ToString();
            }
            return UserUniqueID;
        }

        public Player OwnerPlayer
        {
            get { return photonView.Owner; }
        }


        # region 房主独有方法



        /// <summary>
        /// Spawns one dust effect at the hero: the running variant while the run animation plays,
        /// otherwise the walking one.
        /// </summary>
        [PunRPC]
        protected void RpcShowFog()
        {
            if (anim != null && anim.isRuning())
            {
                ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5).transform.localPosition = transform.localPosition;
            }
            else
            {
                ddSystem.effectsMgr.getEffectByName("movingEffect", transform.localPosition, 5).transform.localPosition = transform.localPosition;
            }
        }

        /// <summary>
        /// Delays the landing dust by 40% of the time the arc formula gives for the current height.
        /// At 0.5 above the start, with height 1 and time 0.5 s, the wait is 0.5 / 1 * 0.5 * 0.4 =
        /// 0.1 s.
        /// </summary>
        [PunRPC]
        protected void RpcShowJumpFog()
        {
            float time = ((m_NoumenonTransform.localPosition.y - origin_delta_y) / jumpHeight * jumpTime) * 0.4f;
            StartCoroutine(ShowFog(time));
        }

        /// <summary>
        /// Sent to all clients so each applies the new mode and refreshes the status panel of every
        /// hero in ddSystem.heros.
        /// </summary>
        [PunRPC]
        protected void RpcChangeDifficultyModeInGame(GameDifficultyMode.DifficultyMode difficulty)
        {
            GameDifficultyMode.getSingleton().ChangeModeInGame(difficulty, ddSystem);

            Debug.Log("current difficulty mode" + GameDifficultyMode.getSingleton().Mode.ToString());

            foreach (var hero in ddSystem.heros)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(hero.name).ChangeDifficultMode(difficulty);
            }
        }



        /// <summary>
        /// Adds HP on every client, attaches the supply effect under the body child so it follows
        /// the hero, faces it the same way and shows the healed amount.
        /// </summary>
        [PunRPC]
        protected void RpcRecoverHp(int hp)
        {
            propertiesInspector.CurrentHp += hp;
            GameObject effect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
            if (effect != null)
            {
                Transform tran = transform.Find("noumenon");
                effect.transform.parent = tran;
                // The offset cancels the body child's own x offset and lowers the effect by
                // BodyHeight.
                effect.transform.localPosition = new Vector3(-tran.transform.localPosition.x, -BodyHeight, 0);
                effect.GetComponent<Entity>().changeDir(this.getDir());
            }
            DamageValueShow(hp);
        }

        #endregion 房主独有方法


        #region 拯救队友 反馈

        /// <summary>
        /// Sent on the downed hero's view to all clients. ShowReviveUIOnClient then opens the
        /// revive UI on the downed player's own client and hides the revive tip on the others.
        /// </summary>
        [PunRPC]
        protected void RpcBeSaverShowReviveUI(int saver_id, int seed)//被拯救者
        {
            ShowReviveUIOnClient(saver_id, this.NetId, seed);
        }

        /// <summary>
        /// Closes the revive UI on a client other than the saver's, with the save result.
        /// </summary>
        [PunRPC]
        protected void RpcHideReviveUIOnClient(bool isSucceed)//被拯救者
        {
            HideReviveUIOnClient(this.NetId, isSucceed);
        }

        /// <summary>
        /// Creates or destroys the revive effect on each client. effect_obj holds only the latest
        /// instance.
        /// </summary>
        [PunRPC]
        protected void RpcShowReviveEffect(bool isShow)//被拯救特效显示
        {
            if (isShow)
            {
                effect_obj = Instantiate(character_saving_effect_prefab);
                effect_obj.transform.parent = this.transform;
                effect_obj.transform.localPosition = new Vector3(0, 0, -0.5f);
                effect_obj.GetComponent<Animator>().CrossFade("revive", 0.01f);
            }
            else
            {
                Destroy(effect_obj);
            }
        }

        /// <summary>
        /// Master-side lock. The first request for a downed hero marks it isBeingSaved and tells
        /// all clients to begin; later requests are dropped while the lock is set.
        /// </summary>
        [PunRPC]
        protected void RpcCheckSaveMan(int beSaver_id)//被拯救者
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            PhotonView beSaver_view = PhotonView.Find(beSaver_id);
            Debug.LogWarning("beSaver_view" + beSaver_view);
            if (beSaver_view != null)
            {
                // A local variable with the same name as the field; only the lock on the target is
                // touched here.
                Hero another_dying_hero = beSaver_view.GetComponent<Hero>();
                if (!another_dying_hero.isBeingSaved)
                {
                    another_dying_hero.isBeingSaved = true;
                    photonView.RPC("RpcBeginSaveMan", RpcTarget.All, beSaver_id);
                }
            }
            else
            {
                Debug.LogWarning("RpcCheckSaveMan is none " + beSaver_id);
            }
        }

        /// <summary>
        /// Runs on the saver's view. Only the saver's owner proceeds: it links the target, prays,
        /// starts the revive UI and forwards the returned value so the downed player's UI uses the
        /// same seed.
        /// </summary>
        [PunRPC]
        protected void RpcBeginSaveMan(int beSaver_id)//拯救者
        {
            if (!IsOwner)
            {
                return;
            }
            var beSaver_view = PhotonView.Find(beSaver_id);
            if (beSaver_view != null)
            {
                var beSaver_view_hero = beSaver_view.GetComponent<Hero>();
                another_dying_hero = beSaver_view_hero;
                isSavingMan = true;
                anim.Pray();
                var rand_value = UIMgr.Instance.reviveUIMgr.GetReviveUI(beSaver_view_hero.name).StartRevive(this);
                ShowReviveUI(NetId, another_dying_hero.NetId, rand_value);
            }
        }

        /// <summary>
        /// The master releases the revive lock so another teammate may try.
        /// </summary>
        [PunRPC]
        protected void RpcSaveOver(int beSaver_id)//被拯救者
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            PhotonView beSaver_view = PhotonView.Find(beSaver_id);

            if (beSaver_view != null)
            {
                beSaver_view.GetComponent<Hero>().isBeingSaved = false;
            }
        }

        /// <summary>
        /// Revives the hero on every client. Both branches clear the death flags, restore the
        /// animator speed and the body collider, and undo the doubling RpcHeroDie applied to the
        /// shadow collider. Only the owner sets HP, and it returns early if the hero is already
        /// alive.
        /// </summary>
        [PunRPC]
        protected void RpcReborn(float hp_percent)
        {
            Debug.LogWarning("RpcReborn");


            if (IsOwner)
            {
                if (IsAlive)
                {
                    return;
                }
                IsAlive = true;
                isDie = false;
                AnimatorSpeedFactor = 1;
                isCanGameOver = true;

				m_isCalculHardValue = true;
                SetIsCanBeAttacked(true);
                // HP share of max HP with a floor of 1. For example, 0.3 of 100 gives 30, and
                // 0.004 of 100 truncates to 0 and becomes 1.
                int hp = (int)(hp_percent * this.propertiesInspector.maxHp);
                if (hp == 0)
                {
                    hp = 1;
                }
                this.propertiesInspector.CurrentHp = hp;

                m_NoumenonTransform.GetComponent<Collider2D>().enabled = true;

                BoxCollider2D shadow_collider = m_shadowTransform.GetComponent<BoxCollider2D>();
                // Halving reverses the death-time doubling. The floors keep the collider at least
                // 1.43 by 0.385.
                Vector2 shadow_vec = shadow_collider.size * 0.5f;
                if (shadow_vec.x < 1.43f)
                {
                    shadow_vec.x = 1.43f;
                }
                if (shadow_vec.y < 0.385f)
                {
                    shadow_vec.y = 0.385f;
                }
                shadow_collider.size = shadow_vec;
                anim.Revive();

                // The revive UI exists only when more than one hero is in the game.
                if (ddSystem.heros.Count > 1)
                {
                    UIMgr.Instance.reviveUIMgr.GetReviveUI(transform.name).ReviveSucceed();
                }
            }
            else
            {
                IsAlive = true;
                isDie = false;
                AnimatorSpeedFactor = 1;
                isCanGameOver = true;
				m_isCalculHardValue = true;

                anim.Revive();
                // Remote copies pause animation sync for 0.6 s so the revive animation plays
                // before synced animation state applies again.
                StartCoroutine(DelaySyncAnimWhenReborn());

                SetIsCanBeAttacked(true);

                if (ddSystem.heros.Count > 1)
                {
                    UIMgr.Instance.reviveUIMgr.GetReviveUI(transform.name).ReviveSucceed();
                }

                m_NoumenonTransform.GetComponent<Collider2D>().enabled = true;

                BoxCollider2D shadow_collider = m_shadowTransform.GetComponent<BoxCollider2D>();
                Vector2 shadow_vec = shadow_collider.size * 0.5f;
                if (shadow_vec.x < 1.43f)
                {
                    shadow_vec.x = 1.43f;
                }
                if (shadow_vec.y < 0.385f)
                {
                    shadow_vec.y = 0.385f;
                }
                shadow_collider.size = shadow_vec;


            }
        }

        private IEnumerator DelaySyncAnimWhenReborn()
        {
            anim.IsSyncAnim = false;
            yield return new WaitForSeconds(0.6f);
            anim.IsSyncAnim = true;
        }


        #endregion 拯救队友 反馈

        #region 同步操作

        /// <summary>
        /// Replays an input on non-owner copies; the owner handled it locally already.
        /// </summary>
        [PunRPC]
        protected void RpcHandleInput(InputController.KeyType input)
        {
            if (IsOwner)
            {
                return;
            }
            HandleInput(input);
        }


        /// <summary>
        /// Replays a key release on non-owner copies.
        /// </summary>
        [PunRPC]
        protected void RpcHandleInputKeyUp(InputController.KeyType input)
        {
            if (IsOwner)
            {
                return;
            }
            HandleInputKeyUp(input);
        }

        /// <summary>
        /// Forces idle on non-owner copies.
        /// </summary>
        [PunRPC]
        protected void RpcToIdleState()
        {
            if (IsOwner)
            {
                return;
            }
            ToIdleState();
        }

        #endregion 同步操作

        #region 拾取 互动
        /// <summary>
        /// The master decides pickups. A missing view, a view without an Item, or an item already
        /// picked up is ignored, so a second request for the same item does nothing. cur_money is
        /// the buyer's balance as the buyer's client sent it.
        /// </summary>
        [PunRPC]
        protected void RpcPickupItem(int item_id, int cur_money)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            PhotonView itemView = PhotonView.Find(item_id);

            if (itemView != null)
            {
                Item item = itemView.GetComponent<Item>();
                if (item == null)
                {
                    return;
                }
                if (item.isPickup)
                {
                    return;
                }
                // Clears this hero's focus through the property before the pickup so its tip
                // closes.
                this.FocusItemOnGround = null;
                item.PickUpOnServer(NetId, cur_money);
            }
        }

        /// <summary>
        /// The master runs the scene item's interaction on behalf of this hero.
        /// </summary>
        [PunRPC]
        protected void RpcInteractSceneItem(int scene_item_id)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            PhotonView itemView = PhotonView.Find(scene_item_id);

            if (itemView != null)
            {
                itemView.GetComponent<SceneItem>().Interaction(NetId);
            }
        }

        /// <summary>
        /// The master broadcasts this, but only the owner's client speaks the line, in the current
        /// language.
        /// </summary>
        [PunRPC]
        protected void RpcNotEnoughMoneyTalk()
        {
            if (IsOwner)
            {
                Talking(notEnoughMoneyDialog[GameSettingMgr.singleton.language]);
            }
        }



        /// <summary>
        /// Like RpcPickupItem, but without the type and already-picked checks. OwnerPickUp sends
        /// it.
        /// </summary>
        [PunRPC]
        protected void RpcOwnerPickUp(int item_id, int cur_money)//拾取物品
        {
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonView itemView = PhotonView.Find(item_id);
                if (itemView != null)
                {
                    itemView.GetComponent<Item>().PickUpOnServer(NetId, cur_money);
                }
            }
        }

        #endregion 拾取 互动

        #region 物品使用和丢弃

        /// <summary>
        /// Replays an item use on the other clients with the owner's seed so random effects match
        /// there. The owner has already used the item locally.
        /// </summary>
        [PunRPC]
        protected void RpcEachUseItemExcepOwner(int item_id, int seed)
        {
            if (!IsOwner)
            {
                damageObject.GetComponent<DamageInfo>().action_name = "UseItem";//must in net env
                ddSystem.bagMgr.UseItem(NetId, item_id, seed);
            }
        }

        /// <summary>
        /// Replays a discard on the other clients.
        /// </summary>
        [PunRPC]
        protected void RpcEachDiscardItemExceptOwner(int item_id)
        {
            if (!IsOwner)
            {
                ddSystem.bagMgr.DiscardItem(NetId, item_id);
            }
        }

        /// <summary>
        /// Sent to the master only, which spawns a coin near the hero. DiscardItem takes the coin
        /// out of the bag.
        /// </summary>
        [PunRPC]
        protected void RpcDropCoin()
        {
            ddSystem.itemDropSys.coin_dropSys.GetCoinDropFar(transform.position);
        }

        #endregion 物品使用和丢弃

        #region 对话

        /// <summary>
        /// The master runs the NPC's interaction on behalf of this hero.
        /// </summary>
        [PunRPC]
        protected void RpcInteractionWithNpc(int npc_id)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonView npc_view = PhotonView.Find(npc_id);
                if(npc_view != null)
                {
                    npc_view.GetComponent<NpcFunction>().Interaction(NetId);
                }
            }
        }

        /// <summary>
        /// Runs the bag update only on the owner's client.
        /// </summary>
        [PunRPC]
        protected void RpcAddMoney(int add_money, bool updateUI)
        {
            if (IsOwner)
            {
                ddSystem.bagMgr.GetBagSystem(NetId).AddMoneyOnServer(add_money, updateUI);
            }
        }

        /// <summary>
        /// Death on every client. It runs the base death once, clears all focus targets (which also
        /// cancels an ongoing revive through AnotherDyingHero), doubles the shadow collider,
        /// publishes a death event with the last attacker and, in PVE with teammates, shows the
        /// revive tip.
        /// </summary>
        [PunRPC]
        protected void RpcHeroDie()
        {
            if (isDie)
            {
                return;
            }
            base.die();
            isDie = true;
            this.FocusSceneItem = null;
            this.FocusItemOnGround = null;
            this.FocusNpc = null;
            AnotherDyingHero = null;

            // Doubled while dead; the reborn RPCs halve it again.
            m_shadowTransform.GetComponent<BoxCollider2D>().size *= 2;

            CharacterDeadInfo charaInfo = new CharacterDeadInfo();
            charaInfo.killer = lastAttackHero;
            charaInfo.theDead = this.transform;
            CharacterDeadSub.GetInstance().CharacterDead(charaInfo);

            if (GameSettingMgr.singleton.gameMode == GameMode.PVE && ddSystem.heros.Count > 1)
            {
                UIMgr.Instance.reviveUIMgr.GetReviveUI(name).ShowTips(this);
            }
        }

        /// <summary>
        /// The master grants talk when the NPC is free or already talking to this hero, records
        /// this hero as the talk target and tells all clients.
        /// </summary>
        [PunRPC]
        protected void RpcTalkingNpcOnServer(int npc_id)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            PhotonView npc_view = PhotonView.Find(npc_id);

            if (npc_view != null)
            {
                if (npc_view.GetComponent<NpcFunction>().isCanTalk() || npc_view.GetComponent<NpcFunction>().TalkingTargetId == NetId)
                {
                    npc_view.GetComponent<NpcFunction>().TalkingTargetId = this.NetId;
                    photonView.RPC("RpcTalingNPCOnClient", RpcTarget.All);
                }
            }
        }

        /// <summary>
        /// Every client shows the talk bubble. The owner also locks input into the talk and starts
        /// the NPC's dialog.
        /// </summary>
        [PunRPC]
        protected void RpcTalingNPCOnClient()
        {
            ShowTip();
            if (IsOwner && m_focusNpc != null)
            {
                m_isTalking = true;
                other_input = true;
                NpcFunction npcFunc = m_focusNpc.GetComponent<NpcFunction>();
                npcFunc.SetFocusHero(this.NetId);
                // The flag is true when the NPC stands to the right of the hero.
                npcFunc.Talking(m_focusNpc.transform.localPosition.x > this.transform.localPosition.x);
            }
        }

        /// <summary>
        /// Each client hides the bubble. The master sets the NPC's talk target to -1, which frees
        /// it for any hero.
        /// </summary>
        [PunRPC]
        protected void RpcEndTalk2NPC(int npc_id)
        {
            HideTips();
            m_isTalking = false;
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonView npc_view = PhotonView.Find(npc_id);
                if (npc_view != null)
                {
                    npc_view.GetComponent<NpcFunction>().TalkingTargetId = -1;
                }
            }
        }

        #endregion 对话

        # region 听话筒对话

        /// <summary>
        /// With isUseDefault the text is replaced by preset line dialog_index, 0 to 7, in the local
        /// language, so each client reads it in its own language. A remote hero outside the camera
        /// also shows it on its status panel.
        /// </summary>
        [PunRPC]
        protected void RpcSendDialog(string dialog, bool isUseDefault, int dialog_index)
        {
            if (isUseDefault)
            {
                dialog = defaultDialogList[dialog_index][GameSettingMgr.singleton.language];
            }
            if (!IsOwner && !IsInCamera())
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(name).ShowDialog(dialog);
            }
            Talking(dialog);
        }

        #endregion 听话筒对话
        
        /// <summary>
        /// Order matters: new special attacks are enabled before base.Start, the hero is parented
        /// to the stage's hero layer, and the owner's bag is registered early. The spawn token
        /// gives the user id and the sync seed. Only the owner builds the dialog UI and subscribes
        /// to language changes, and online it also starts the ping loop.
        /// </summary>
        protected override void Start()
        {
            EnableAllWeaponNewSp();

            base.Start();

            transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
            
            inputDirValue = new InputDirValue();
            dialogInputDirValue = new InputDirValue();

            if (IsOwner)
            {
                ddSystem.bagMgr.AddPlayer(photonView.ViewID);
            }

            // The first entry of the shared not-enough-money table.
            notEnoughMoneyDialog = NpcDialogCtrl.Instance.not_enough_money_dialog[0];

            HeroToken token = new HeroToken(photonView.InstantiationData);
            m_userUniqueID = token.unique_id;

            GetDefaultDialog();
            if (IsOwner)
            {
                this.Sync_Seed = token.sync_seed;
                InstantiateDialogList();
                GameLanguageChangeSub.GetInstance()?.addObserver(this);
            }
            // Registered with the game system on every client, so ddSystem.heros holds local and
            // remote heroes.
            ddSystem.addHero(this);
            m_selfPing = 0;
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && IsOwner)
            {
                StartCoroutine(SendPingTimer());
            }
            dyingHeroName = UITextCtrl.Instance.dying_hunter_str;
            dyingHeroIntro = UITextCtrl.Instance.dying_hunter_intro_str;
            // Online statistics registration happens here; offline it waits for the first
            // PlayerIndex assignment.
            if (!PhotonNetwork.OfflineMode)
            {
                StatisticsData.Instance.AddStatisticsPersonalData(this);
            }
        }

        /// <summary>
        /// Runs for the hero's lifetime and sends once per second.
        /// </summary>
        private IEnumerator SendPingTimer()
        {
            while (true)
            {
                OwnerSendPingToOther();
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Measures on the owner and pushes the value to the other clients.
        /// </summary>
        private void OwnerSendPingToOther()
        {
            if (IsOwner)
            {
                m_selfPing = PhotonNetwork.GetPing();
                photonView.RPC("RpcGetPingFromOwner", RpcTarget.Others, m_selfPing);
            }
        }

        public override int SelfPing
        {
            get
            {
                return m_selfPing;
            }
        }

        [PunRPC]
        protected void RpcGetPingFromOwner(int ping)
        {
            m_selfPing = ping;
        }

        #region HeadTip

        /// <summary>
        /// Offline, the first assignment away from the initial -1 registers statistics, because
        /// GetStatID uses the index there.
        /// </summary>
        public int PlayerIndex
        {
            get { return player_index; }
            set
            {
                int last_index = player_index;
                player_index = value;
                if (last_index < 0 && PhotonNetwork.OfflineMode)
                {
                    StatisticsData.Instance.AddStatisticsPersonalData(this);
                }
            }
        }

        /// <summary>
        /// Assigns the player slot and, the first time, adds the status panel. In the listed modes
        /// the slot doubles as the team, and the team is copied into the damage info so attacks
        /// carry it. In networked PVE the head tip over the hero is rebuilt.
        /// </summary>
        public void SetHeadTips(int index)
        {
            /////////解决先生成角色，后生成UI，导致没有头顶UI
            if (PlayerIndex == -1)
            {
                PlayerIndex = index;
                if (UIMgr.Instance != null && UIMgr.Instance.gameUI != null)
                {
                    UIMgr.Instance.gameUI.AddCharacterStatus(this);
                }
            }
            else
            {
                PlayerIndex = index;
            }

            if (GameSettingMgr.singleton.gameMode == GameMode.PVP_ActiveProps ||
                GameSettingMgr.singleton.gameMode == GameMode.PVP_Survival ||
                GameSettingMgr.singleton.gameMode == GameMode.PVP_Wealthy || GameSettingMgr.singleton.gameMode == GameMode.PVE||
                GameSettingMgr.singleton.gameMode == GameMode.PVP_SameWeapon || GameSettingMgr.singleton.gameMode == GameMode.PVP_SpecialStatus
                )
            {
                // The slot number is cast to a team, so slot 0 becomes TeamType value 0, and so
                // on.
                MyTeamType = (TeamType)player_index;
            }
            // Runs in every mode, so the damage info always matches MyTeamType even when the team
            // was not changed here.
            this.damageObject.GetComponent<DamageInfo>().attacker_team_type = MyTeamType;

            if (GameSettingMgr.singleton.gameType != GameType.SingelPlayer && GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                HeadTips.PlayerNum player_num = (HeadTips.PlayerNum)index;
                //creat UI in head
                GameObject head_tips_prefab = Resources.Load("UI/UI_head_tips") as GameObject;
                GameObject game_obj = GameObject.Instantiate(head_tips_prefab);

                // The old tip is removed first. The Clone suffix is stripped below so this lookup
                // finds the new tip next time.
                Transform old_tips_transform = tip.transform.Find("head_tips");
                if (old_tips_transform != null)
                {
                    Destroy(old_tips_transform.gameObject);
                }
                game_obj.transform.parent = tip;
                game_obj.transform.name = game_obj.transform.name.Replace("(Clone)", "");

                game_obj.transform.localScale = head_tips_prefab.transform.localScale;
                game_obj.transform.localPosition = new Vector3(0, 0.43f, 0);

                HeadTips head_tips = game_obj.GetComponent<HeadTips>();
                Vector3 new_vec = game_obj.transform.localScale;
                Vector3 normal_vec = game_obj.transform.localScale;

                // turn_vec gets a fixed x of -1, not the negated prefab scale.
                new_vec.x = -1 * 1;

                head_tips.normal_vec = normal_vec;
                head_tips.turn_vec = new_vec;

                head_tips.SetTips(player_num, this.transform);
            }
        }

        /// <summary>
        /// Adds an HP bar under the tip transform in the listed modes only.
        /// </summary>
        public void AddHpBar(Vector3 offset_pos)
        {
            if(GameSettingMgr.singleton.gameMode == GameMode.PVP_ActiveProps ||
                GameSettingMgr.singleton.gameMode == GameMode.PVP_Survival ||
                GameSettingMgr.singleton.gameMode == GameMode.PVP_Wealthy || GameSettingMgr.singleton.gameMode == GameMode.PVE ||
                GameSettingMgr.singleton.gameMode == GameMode.PVP_SameWeapon || GameSettingMgr.singleton.gameMode == GameMode.PVP_SpecialStatus)
            {

                GameObject hp_bar_prefab = Resources.Load("UI/UI_pvp_hp") as GameObject;
                GameObject game_obj = GameObject.Instantiate(hp_bar_prefab);
                game_obj.transform.parent = tip;
                game_obj.transform.name = game_obj.transform.name.Replace("(Clone)", "");

                game_obj.transform.localScale = hp_bar_prefab.transform.localScale;
                // The height comes from the base-class value FloatDefautTime, z is set to -3, and
                // then the caller's offset is added.
                game_obj.transform.localPosition = new Vector3(0, HeroBase.FloatDefautTime, -3f) + offset_pos;

                UIPVP_HPBar head_tips = game_obj.GetComponent<UIPVP_HPBar>();
                Vector3 new_vec = game_obj.transform.localScale;
                Vector3 normal_vec = game_obj.transform.localScale;

                // turn_vec is the prefab scale with x negated.
                new_vec.x *= -1;

                head_tips.normal_vec = normal_vec;
                head_tips.turn_vec = new_vec;

                head_tips.creature = this;
            }
        }

        #endregion HeadTip

        /// <summary>
        /// The talk cooldown ticks first, then nothing more runs while the view is inactive. The
        /// jump arc runs on every copy. The speed ramp, inertia and revive progress run only for
        /// the owner. Special-attack and smoke checks read the Animator on every copy, followed by
        /// owner death and heartbeat logic, charge turn lockout, the free-buy marker and the
        /// foot-move flag.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (talkNpcCountDown > 0)
            {
                talkNpcCountDown -= Time.deltaTime;
                if (talkNpcCountDown <= 0)
                {
                    talkNpcCountDown = 0;
                }
            }

            if (!photonView.isActived)
            {
                return;
            }

            //jump
            if (m_isJumping)
            {
                Jump(Time.deltaTime);
            }
            if (IsOwner)
            {
                //update move speed
                UpdateMoveSpeed();
                //update inertial
                UpdateInertial();
                //save man
                if (isSavingMan)
                {
                    UpdateSaveMan();
                }
                else if (!isSavingMan && anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.pray") && another_dying_hero != null)
                {
                    // Reached when the hero is still in pray without isSavingMan. The revive is
                    // closed as failed once the revive UI stops saving or the pray clip reaches
                    // its end.
                    var reviveUI = UIMgr.Instance.reviveUIMgr.GetReviveUI(another_dying_hero.name);
                    if (reviveUI != null)
                    {
                        if (!reviveUI.IsSaving || anim.cur_stateInfo.normalizedTime >= 1)
                        {
                            SaveOver(false);
                        }
                    }
                }
            }

            UpdateCheckSpAtkByAnimatorState();
            UpdateMoveOrRunSmoke();

            //death logic
            if (IsOwner && isBorn)
            {
                // Death takes two frames. The first frame at 0 HP or less only clears IsAlive, and
                // the next one calls die(). While not alive, HP above 0 is forced back to 0 until
                // a reborn.
                if (propertiesInspector.CurrentHp <= 0)
                {
                    if (IsAlive == false && isDie == false)
                    {
                        die();
                        if (IsOwner)
                        {
                            // Achievements are recorded on the dying hero's owner.
                            ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.I_ll_Come_Back, 1);
                            ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Fearless_of_Death, 1);
                        }
                    }
                    else
                    {
                        IsAlive = false;
                    }
                }
                else
                {
                    if (!IsAlive)
                    {
                        propertiesInspector.CurrentHp = 0;
                    }
                }
            }

            if (IsOwner)
            {
                checkIsHeartbeat();
            }

            // Counts down the lockout set by THWChargeTurn.
            if (thw_charge_turn_timer > 0)
            {
                thw_charge_turn_timer -= Time.deltaTime;
            }

            UpdateCheckFreeBuy();

            UpdateFootOnlyMove();
        }

        /// <summary>
        /// Owner only, with the new two-handed special enabled. It sets the foot-move Animator flag
        /// while direction input is held during the charge after thwChargeStartMoveTime, and clears
        /// it otherwise or for other weapons.
        /// </summary>
        void UpdateFootOnlyMove()
        {
            if (!IsOwner)
            {
                return;
            }
            if (!isEnableNewTHWSp || Weapon == null)
            {
                return;
            }
            if (Weapon.category == Equipment.EquipCategory.TWO_HANDED_MELEE)
            {
                if (!inputDirValue.IsZero && anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction") && anim.cur_stateInfo.normalizedTime > thwChargeStartMoveTime)
                {
                    anim.animator.SetBool(_spMoveHash, true);
                }
                else
                {
                    anim.animator.SetBool(_spMoveHash, false);
                }
            }
            else
            {
                anim.animator.SetBool(_spMoveHash, false);
            }
        }

        /// <summary>
        /// The heartbeat loops below maxHp / 4.5 and stops above it. With maxHp 90 the line is 20,
        /// and HP exactly 20 changes nothing. Death stops it. The blood-edge overlay follows the
        /// flag every frame.
        /// </summary>
        private void checkIsHeartbeat()
        {
            if (IsAlive)
            {
                if (!isPlayHeartbeat && propertiesInspector.CurrentHp < propertiesInspector.maxHp / 4.5f)
                {
                    isPlayHeartbeat = true;
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.character_heartbeat.ToString(), true, false, true);
                    Debug.LogWarning("character_heartbeat");
                }
                else if (isPlayHeartbeat && propertiesInspector.CurrentHp > propertiesInspector.maxHp / 4.5f)
                {
                    isPlayHeartbeat = false;
                    ddSystem.audioMgr.stopSoundEffect(AudioCategory.character_heartbeat.ToString());
                    Debug.LogWarning("stopSoundEffect character_heartbeat");
                }
            }
            else
            {
                if (isPlayHeartbeat)
                {
                    isPlayHeartbeat = false;
                    ddSystem.audioMgr.stopSoundEffect(AudioCategory.character_heartbeat.ToString());
                }
            }
            if (UIMgr.Instance.bloodEdg != null)
            {
                UIMgr.Instance.bloodEdg.IsPlayHeartBeat(isPlayHeartbeat);
            }
        }

        # region 接受用户操作

        /// <summary>
        /// Handlers are tried in order, and the first one that claims the key ends the dispatch:
        /// properties panel, voice dialog, pause, then blocks for dead, fallen and ignored input,
        /// then the active form (cocoon, animal, saving, demon, werewolf), then normal play. Owner
        /// key presses and inputs replayed by RpcHandleInput both enter here.
        /// </summary>
        public void HandleInput(InputController.KeyType input)
        {
            if (PropertiesHandleInput(input))
            {
                return;
            }

            if (HandleInput_IsDialogShow(input))
            {
                return;
            }

            if (HandleInput_IsExit(input))
            {
                return;
            }

            if (IsAlive == false)//死了
            {
                return;
            }

            if (m_isFellDown)//掉坑里了
            {
                return;
            }

            if (isIgnoreInput)//自身不接受操作
            {
                return;
            }

            if (m_isTalking && m_focusNpc == null)//自己切换为说话状态，而不是房主通知说话状态
            {
                m_isTalking = false;
            }

            if (HandleInput_IsCocoon(input))
            {
                return;
            }

            if (HandleInput_IsAnimal(input))
            {
                return;
            }

            if (HandleInput_IsSavingMan(input))
            {
                return;
            }

            if (HandleInput_IsDemon(input))
            {
                return;
            }

            if (HandleInput_IsWolf(input))
            {
                return;
            }

            HandleInput_Normal(input);
        }

        /// <summary>
        /// The open dialog UI sees every key, but only EXIT and Dialog_show are consumed; other
        /// keys still reach gameplay.
        /// </summary>
        private bool HandleInput_IsDialogShow(InputController.KeyType input)
        {
            if (dialogMsgUI != null && GameSettingMgr.singleton.isShowDialog)
            {
                if (dialogMsgUI.IsInput)
                {
                    dialogMsgUI.HandleInput(input);
                    if (input == InputController.KeyType.EXIT || input == InputController.KeyType.Dialog_show)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// EXIT opens the pause menu and is consumed.
        /// </summary>
        private bool HandleInput_IsExit(InputController.KeyType input)
        {
            if (input == InputController.KeyType.EXIT)
            {
                UIMgr.Instance.pauseMenu.PauseGame();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A cocoon flag without its component is cleared, and the key continues down the chain.
        /// </summary>
        private bool HandleInput_IsCocoon(InputController.KeyType input)
        {
            if (isCocoon)
            {
                if (null != chara_cocoon)
                {
                    chara_cocoon.HandleInput(input);
                    return true;
                }
                else
                {
                    isCocoon = false;
                }
            }
            return false;
        }

        private bool HandleInput_IsAnimal(InputController.KeyType input)
        {
            if (isAnimal && null != chara_animal)
            {
                chara_animal.HandleInput(input);
                return true;
            }
            return false;
        }

        /// <summary>
        /// While saving, every key is consumed. If the target is gone, the saving flag is cleared
        /// and that key is dropped.
        /// </summary>
        private bool HandleInput_IsSavingMan(InputController.KeyType input)
        {
            if (isSavingMan)
            {
                if (another_dying_hero != null)
                {
                    SaveManInput(input);
                }
                else
                {
                    isSavingMan = false;
                }
                return true;
            }
            return false;
        }

        private bool HandleInput_IsDemon(InputController.KeyType input)
        {
            if (isDemon && null != chara_demon)
            {
                chara_demon.HandleInput(input);
                return true;
            }
            return false;
        }

        private bool HandleInput_IsWolf(InputController.KeyType input)
        {
            if (isWolf && null != chara_werewolf)
            {
                chara_werewolf.HandleInput(input);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps each key type to its handler. Keys not listed are ignored.
        /// </summary>
        private void HandleInput_Normal(InputController.KeyType input)
        {
            switch (input)
            {
                case InputController.KeyType.Up:
                case InputController.KeyType.Down:
                case InputController.KeyType.Left:
                case InputController.KeyType.Right:
                    HandleInput_Move(input);
                    break;
                case InputController.KeyType.Attack:
                    HandleInput_Attack();
                    break;
                case InputController.KeyType.SP_ATK:
                    HandleInput_SP_ATK();
                    break;
                case InputController.KeyType.Jump:
                    HandleInput_Jump();
                    break;
                case InputController.KeyType.Skill:
                    HandleInput_Skill();
                    break;
                case InputController.KeyType.UseItem:
                    HandleInput_UseItem();
                    break;
                case InputController.KeyType.DiscardItem:
                    HandleInput_DiscardItem();
                    break;
                case InputController.KeyType.NextItem:
                    HandleInput_NextItem();
                    break;
                case InputController.KeyType.PreItem:
                    HandleInput_PreItem();
                    break;
                case InputController.KeyType.PickUp:
                    HandleInput_PickUp();
                    break;
                case InputController.KeyType.TAB:
                    HandleInput_TAB();
                    break;
                case InputController.KeyType.Dialog_show:
                    HandleInput_Dialog_show();
                    break;
            }
        }

        /// <summary>
        /// During a talk, directions drive the NPC's dialog. Otherwise the branch depends on the
        /// state: air move while jumping, free move when the Animator allows it, and while locked,
        /// the attack, shield, two-handed charge, staff dash, spear dash or skill variant.
        /// </summary>
        private void HandleInput_Move(InputController.KeyType input)
        {
            if (m_isTalking)
            {
                if (m_focusNpc != null)
                {
                    m_focusNpc.GetComponent<NpcFunction>().HandleInput(input);
                }
            }
            else
            {
                // The swap happens before every movement branch, so air, attack and charge moves
                // are reversed too.
                if (hero_disorientation)
                {
                    if (input == InputController.KeyType.Up)
                    {
                        input = InputController.KeyType.Down;
                    }
                    else if (input == InputController.KeyType.Down)
                    {
                        input = InputController.KeyType.Up;
                    }
                    else if (input == InputController.KeyType.Left)
                    {
                        input = InputController.KeyType.Right;
                    }
                    else if (input == InputController.KeyType.Right)
                    {
                        input = InputController.KeyType.Left;
                    }
                }

                if (m_isJumping)
                {
                    MoveInAir(input);
                    return;
                }
                if (anim.IsCanMove())
                {
                    if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
                    {
                        // During a bow dodge, movement is allowed only once the dodge has left its
                        // special action; the early return keeps the normal Move below from also
                        // running.
                        if (isBowDodging)
                        {
                            if (!anim.isSpecialAction() && !anim.isToSpecialAction())
                            {
                                Move(input);
                            }
                            return;
                        }
                    }
                    Move(input);
                }
                else
                {
                    if (anim.isCommonAttack())
                    {
                        MoveInAttack(input);
                    }
                    else if (isDefenseByShield)
                    {
                        MoveInDefense(input);
                    }
                    else if (CheckWeaponCategory(Equipment.EquipCategory.TWO_HANDED_MELEE) && anim.isSpecialAction())
                    {
                        MoveInTHWCharge(input);
                    }
                    else if (CheckWeaponCategory(Equipment.EquipCategory.Bow) && anim.isSpecialAction())
                    {
                    }
                    else if (CheckWeaponCategory(Equipment.EquipCategory.STAFF) && anim.isSpecialAction())
                    {
                        // Starts the staff dash window once per dash. The direction is taken later
                        // in SetDashDirInDashFront.
                        if (!isHadStaffDash)
                        {
                            StartCoroutine(StaffSpAtkDash());
                        }
                    }
                    else if (CheckWeaponCategory(Equipment.EquipCategory.SPEAR) && anim.isSpecialAction())
                    {
                        // Called for each direction input, so the spear dash direction follows the
                        // latest input.
                        CalculSpearDashDir();
                    }
                    else if (anim.IsDoingSkill())
                    {
                        MoveInSkill(input);
                    }
                }
            }
        }
        
        /// <summary>
        /// With combo mode on, presses within attackInterval (0.25 s real time) of the last
        /// accepted attack are ignored. In the air, a jump attack starts only while more than
        /// LastFlyEndInertia_time of the arc remains. On the ground a counter attack continues into
        /// its follow-up; otherwise a normal attack starts if the Animator accepts it.
        /// </summary>
        private void HandleInput_Attack()//攻击
        {
            if (m_isTalking)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }
            if (GameSettingMgr.singleton.isUseCombo && Time.realtimeSinceStartup - attackIntervalTimer < attackInterval)
            {

            }
            else
            {
                ND.LudeoManager.Instance?.ReportPlayerAction(LudeoEvent.PlayerAttack);
                last_atk_press_time = Time.time;
                if (m_isJumping)//跳跃攻击
                {
                    if (jumpTime - jumpTimer > LastFlyEndInertia_time)
                    {
                        anim.Jump_Attack();
                        attackIntervalTimer = Time.realtimeSinceStartup;
                    }
                }
                else
                {
                    if (anim.isCounterAttack())//防反不需判断
                    {
                        CounterAttackAA();
                    }
                    else
                    {
                        if (anim.attackA())
                        {
                            attackIntervalTimer = Time.realtimeSinceStartup;
                            if (isKeepFootball)
                            {
                                // An accepted attack while keeping the football kicks it.
                                KickBall();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocked during talk, flight and the voice list, and non-owner copies ignore it. Other
        /// copies get the result through the special-attack RPCs.
        /// </summary>
        private void HandleInput_SP_ATK()//特攻
        {
            if (m_isTalking)
            {
                return;
            }

            if (isFlying)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }

            keydownSP_ATK();
        }

        /// <summary>
        /// Jump interrupts a talk and is ignored during a counter. In the air with demon wings it
        /// becomes a double jump. On the ground it starts only when the Animator accepts the jump
        /// state.
        /// </summary>
        private void HandleInput_Jump()//跳
        {
            if (m_isTalking)
            {
                InterruptTalking();
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            ND.LudeoManager.Instance?.ReportPlayerAction(LudeoEvent.PlayerJump);

            if (anim.IsOrToCounterAttack())//防反不需判断
            {
                return;
            }
            isPressedJump = true;
            if (m_isJumping && demonWings != null)
            {
                DoubleJump();
            }
            if (!m_isJumping)
            {
                if (anim.jump())
                {
                    Jump();
                }
            }
        }

        /// <summary>
        /// Owner only; UseSkill runs on the owning client.
        /// </summary>
        private void HandleInput_Skill()//技
        {
            if (m_isTalking)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }
            UseSkill();
        }

        /// <summary>
        /// Only starts from a state where moving is possible. UseItemAnim picks the animation, and
        /// supplies are used at once.
        /// </summary>
        private void HandleInput_UseItem()//使用道具
        {
            if (m_isTalking)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            if (!anim.IsCanMove())
            {
                return;
            }
            UseItemAnim();
        }

        /// <summary>
        /// Discards the current bag item, not money. The coin drop uses DiscardItem(true)
        /// elsewhere.
        /// </summary>
        private void HandleInput_DiscardItem()// R键
        {
            if (m_isTalking)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            if (!anim.IsCanMove())
            {
                return;
            }

            DiscardItem(false);
        }

        private void HandleInput_NextItem()// 下一个物品
        {
            if (m_isTalking)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            NextItem();
        }

        private void HandleInput_PreItem()//上一个物品
        {
            if (m_isTalking)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            PreItem();
        }

        /// <summary>
        /// One key with a priority order: ground item, scene item, downed teammate, NPC after its
        /// cooldown, and finally leaving an ongoing talk. It is allowed only from move or idle on
        /// the owner, and not while flying or with the voice list open.
        /// </summary>
        private void HandleInput_PickUp()// Q键
        {
            if (!anim.isMoving() && !anim.IsIdle())
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }

            if (isShowDialogListUI || isFlying)//语音蒙版
            {
                return;
            }

            if (null != m_focusItemOnGround)
            {
                if (!m_focusItemOnGround.isPickup)
                {
                    // Items with a confirm component accept the request only when its timer is
                    // below 0, and the timer is reset so a held key does not send repeats.
                    ItemCollideConfirmPickup p_item_confirm_p = m_focusItemOnGround.GetComponentInChildren<ItemCollideConfirmPickup>();
                    int cur_money = ddSystem.bagMgr.GetBagSystem(NetId).GetMoney();
                    if (p_item_confirm_p != null)
                    {
                        if (p_item_confirm_p.getI_timer() < 0)
                        {
                            p_item_confirm_p.resetTimer();
                            photonView.RPC("RpcPickupItem", RpcTarget.MasterClient, m_focusItemOnGround.NetId, cur_money);
                            m_focusItemOnGround = null;
                        }
                    }
                    else
                    {
                        // A failed RPC send is logged, and the focus is still cleared.
                        try
                        {
                            photonView.RPC("RpcPickupItem", RpcTarget.MasterClient, m_focusItemOnGround.NetId, cur_money);
                        }
                        catch (System.Exception err)
                        {
                            Debug.LogError(err.Message);
                        }

                        // The field is written directly, so the property's tip hiding does not run
                        // here. RpcPickupItem on the master clears it through the property.
                        m_focusItemOnGround = null;
                    }
                }
                else
                {
                    m_focusItemOnGround = null;
                }
            }
            else if (null != FocusSceneItem)
            {
                photonView.RPC("RpcInteractSceneItem", RpcTarget.MasterClient, FocusSceneItem.NetId);
                FocusSceneItem = null;
            }
            else if (null != another_dying_hero)//拯救队友的时候按下pickup,Bug修复
            {
                beginSaveMan();
            }
            else if (null != m_focusNpc && talkNpcCountDown <= 0)
            {
                // A cooldown so one press cannot open a talk again right after it starts.
                talkNpcCountDown = LastFlyEndInertia_time;
                Talking2Npc();
            }
            else if (m_isTalking)
            {
                // Reached only with no NPC in focus: PickUp leaves the talk and returns input to
                // the game layer.
                m_isTalking = false;
                other_input = false;
                if (oldFocusNpc != null)
                {
                    oldFocusNpc.EndTalking();
                }
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;
            }
        }

        /// <summary>
        /// Opens the properties panel only for the owner in PVE while the game UI is visible, and
        /// drops the hero to idle.
        /// </summary>
        private void HandleInput_TAB()
        { 
            if (m_isTalking)
            {
                return;
            }

            if (isShowDialogListUI)//语音蒙版
            {
                return;
            }

            if (!IsOwner)
            {
                return;
            }

            if (!UIMgr.Instance.gameUI.IsShowGameUI())
            {
                return;
            }

            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                return;
            }

            UIMgr.Instance.gameUI.GetCharacterStatus(name).ShowPropertiesUI();
            ToIdleState();
        }

        /// <summary>
        /// Opens the voice-line list when the dialog UI exists and dialogs are enabled in settings.
        /// </summary>
        private void HandleInput_Dialog_show()
        {
            if (m_isTalking)
            {
                return;
            }

            if (dialogMsgUI != null && GameSettingMgr.singleton.isShowDialog)
            {
                dialogMsgUI.ShowDialogUI();
            }
        }

        /// <summary>
        /// Forwards a key to the other copies only in online games and only when no talk or voice
        /// list holds the input.
        /// </summary>
        private void SendHandleInputRpc(InputController.KeyType input)
        {
            if (IsOwner && GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && !m_isTalking && !isShowDialogListUI)
            {
                photonView.RPC("RpcHandleInput", RpcTarget.Others, input);
            }
        }

        /// <summary>
        /// Releases matter only for SP_ATK, where they end holds and charges, and for Jump, where
        /// they end the wing glide. The dialog UI sees every release first.
        /// </summary>
        public void HandleInputKeyUp(InputController.KeyType input)
        {
            if (IsAlive == false)//死了
            {
                return;
            }

            if (m_isTalking)
            {
                return;
            }

            if (isIgnoreInput)//自身不接受操作
            {
                return;
            }

            if (dialogMsgUI != null)
            {
                dialogMsgUI.HandleInputKeyUp(input);
            }
            switch (input)
            {
                case InputController.KeyType.SP_ATK:
                    keyupSP_ATK();
                    break;
                case InputController.KeyType.Jump:
                    isPressedJump = false;
                    if (isWingsTrigger)
                    {
                        demonWings.TriggerEnd();
                    }
                    break;
            }
        }

        public void IgnoreInput(bool ignore)
        {
            isIgnoreInput = ignore;
        }

        /// <summary>
        /// Opening or closing the panel also sets other_input to the same value.
        /// </summary>
        public bool IsShowProperties
        {
            get { return isShowProperties; }
            set
            {
                isShowProperties = value;
                other_input = value;
            }
        }

        /// <summary>
        /// While the panel is open it consumes every key. Attack, Jump, PickUp and TAB close it
        /// through ShowPropertiesUI; other keys are passed to it.
        /// </summary>
        private bool PropertiesHandleInput(InputController.KeyType input)
        {
            if (isShowProperties)
            {
                switch (input)
                {
                    case InputController.KeyType.Attack:
                    case InputController.KeyType.Jump:
                    case InputController.KeyType.PickUp:
                    case InputController.KeyType.TAB:
                        if (!m_isTalking)
                        {
                            UIMgr.Instance.gameUI.GetCharacterStatus(name).ShowPropertiesUI();
                        }
                        break;
                    default:
                        UIMgr.Instance.gameUI.GetCharacterStatus(name).HandleInput(input);
                        break;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Dispatches on the weapon category. Without a weapon the press does nothing.
        /// </summary>
        private void keydownSP_ATK()
        {
            ND.LudeoManager.Instance?.ReportPlayerAction(LudeoEvent.PlayerSpecialAction);

            if (m_Weapon == null)
            {
                return;
            }

            if (m_Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
            {
                keydownSP_ATK_SHW();
            }
            else if (m_Weapon.category == Equipment.EquipCategory.Dual_Sword)
            {
                keydownSP_ATK_DS();
            }
            else if (m_Weapon.category == Equipment.EquipCategory.TWO_HANDED_MELEE)
            {
                keydownSP_ATK_THW();
            }
            else if (m_Weapon.category == Equipment.EquipCategory.SPEAR)
            {
                keydownSP_ATK_Spear();
            }
            else if (m_Weapon.category == Equipment.EquipCategory.STAFF)
            {
                keydownSP_ATK_Staff();
            }
            else if (m_Weapon.category == Equipment.EquipCategory.Bow)
            {
                keydownSP_ATK_Bow();
            }
            else if (m_Weapon.category == Equipment.EquipCategory.GUN)
            {
                keydownSP_ATK_Gun();
            }
            else
            {
                keydownSP_ATK_Else();
            }
        }

        /// <summary>
        /// Single-handed: blocked during the cooldown. It starts the special from a free state, or
        /// cancels any common attack except attackAAA into it. The replay through DDSystem reaches
        /// all clients, which starts the cooldown and counter window everywhere. sp_over stays
        /// false while the key is held.
        /// </summary>
        private void keydownSP_ATK_SHW()
        {
            if (!isCanDoSHWCounterAttack)
            {
                return;
            }

            if (anim.SP_Attack())
            {
                DDSystem.FuncRpcVoid func = new DDSystem.FuncRpcVoid(RpcSHWSpAtk);
                DDSystem.Instance.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID);
            }
            if (anim.isCommonAttack() && anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.attack.attackAAA"))
            {
                anim.animator.CrossFade("specialAction", LastFlyEndInertia_time);
                DDSystem.FuncRpcVoid func = new DDSystem.FuncRpcVoid(RpcSHWSpAtk);
                DDSystem.Instance.CallRpcByViewID(RpcTarget.All, func, photonView.ViewID);
            }
            m_Animator.SetBool("sp_over", false);
        }

        /// <summary>
        /// Dual swords can cancel any common attack except attackAAAA into the special. sp_over is
        /// set true at once because there is no hold phase.
        /// </summary>
        private void keydownSP_ATK_DS()
        {
            if (anim.SP_Attack())
            {
                photonView.RPC("RpcSpAtk", RpcTarget.Others);
            }
            if (anim.isCommonAttack() && anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.attack.attackAAAA"))
            {
                anim.animator.CrossFade("specialAction", LastFlyEndInertia_time);
            }
            m_Animator.SetBool("sp_over", true);
        }

        /// <summary>
        /// Two-handed: starts a charge only when not already charging. sp_over false keeps the
        /// charge going until key-up.
        /// </summary>
        private void keydownSP_ATK_THW()
        {
            if (!anim.isSpecialAction())
            {
                if (anim.SP_Attack())
                {
                    photonView.RPC("RpcSpAtk", RpcTarget.Others);
                }
                m_Animator.SetBool("sp_over", false);
            }
        }

        /// <summary>
        /// Spear: gated by its own cooldown, which starts on every press that passes the gate, even
        /// when the Animator refuses the special.
        /// </summary>
        private void keydownSP_ATK_Spear()
        {
            if (!isCanUseSpearSpAtk)
            {
                return;
            }
            if (anim.SP_Attack())
            {
                photonView.RPC("RpcSpearSpAtk", RpcTarget.Others);
            }
            m_Animator.SetBool("sp_over", true);

            StartCoroutine(SpearSpAtkDelta());
        }

        /// <summary>
        /// Staff: the 1.15 s cooldown starts only when the special actually starts.
        /// </summary>
        private void keydownSP_ATK_Staff()
        {
            if (isCanUseStaffSpAtk)
            {
                if (anim.SP_Attack())
                {
                    photonView.RPC("RpcSpAtk", RpcTarget.Others);

                    StartCoroutine(StaffSpAtkDelta());
                }
                m_Animator.SetBool("sp_over", true);
            }
        }

        private void keydownSP_ATK_Else()
        {
            if (anim.SP_Attack())
            {
                photonView.RPC("RpcSpAtk", RpcTarget.Others);
            }
            m_Animator.SetBool("sp_over", true);
        }

        /// <summary>
        /// With the new bow special enabled, a started special marks a dodge. OnBowDodgeTransition
        /// and ChangeWeapon clear it.
        /// </summary>
        private void keydownSP_ATK_Bow()
        {
            if (anim.SP_Attack())
            {
                if (isEnableNewBowSp)
                {
                    isBowDodging = true;
                }
                photonView.RPC("RpcSpAtk", RpcTarget.Others);
            }
            m_Animator.SetBool("sp_over", true);
        }

        /// <summary>
        /// Gun: the 0.35 s cooldown starts only when the special actually starts.
        /// </summary>
        private void keydownSP_ATK_Gun()
        {
            if (!isCanUseGunSpAtk)
            {
                return;
            }
            if (anim.SP_Attack())
            {
                photonView.RPC("RpcSpAtk", RpcTarget.Others);

                StartCoroutine(GunSpAtkDelta());
            }
            m_Animator.SetBool("sp_over", true);
        }

        /// <summary>
        /// Non-owner copies play the special to match the owner.
        /// </summary>
        [PunRPC]
        private void RpcSpAtk()
        {
            anim.SP_Attack();
        }

        /// <summary>
        /// Reached through DDSystem.CallRpcByViewID for all clients. It restarts the 0.45 s
        /// cooldown from 0 and opens the counter window on each client.
        /// </summary>
        private void RpcSHWSpAtk()
        {

            anim.SP_Attack();

            m_Animator.SetBool("sp_over", false);
            SHW_SP_ATK_timer = 0;
            StartCoroutine(SHW_SP_ATK_CD());
            StartCoroutine(SHW_SP_ATK_CanCounterAttack());
        }

        [PunRPC]
        private void RpcSpearSpAtk()
        {
            anim.SP_Attack();
        }

        /// <summary>
        /// A single-handed release ends the hold and the chance to roll a counter into the shield.
        /// A two-handed release past 85% of the charge fires the strong strike, and with the new
        /// special later releases add damage. An earlier release falls back to a normal attack.
        /// </summary>
        private void keyupSP_ATK()
        {
            if (m_Weapon == null)
            {
                return;
            }

            if (m_Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
            {
                m_Animator.SetBool("sp_over", true);
                isCanShiedAfterCounterAttack = false;
            }
            else if (m_Weapon.category == Equipment.EquipCategory.TWO_HANDED_MELEE)
            {
                if (!anim.animator.GetBool("sp_over"))
                {
                    m_Animator.SetBool("sp_over", true);
                    if (anim.isSpecialAction() && anim.cur_stateInfo.normalizedTime > .85f)
                    {
                        thwChargeDamageFactor = 1;
                        if (isEnableNewTHWSp && anim.cur_stateInfo.normalizedTime > 1f)
                        {
                            // Overcharge bonus: at normalized time 2.5 the factor is 1 + min(3,
                            // 1.5) / 3 * 0.2 = 1.1, and it reaches its cap of 1.2 from 4.0 on.
                            thwChargeDamageFactor += Mathf.Min(3f, anim.cur_stateInfo.normalizedTime - 1f) / 3f * 0.2f;
                            Debug.Log("THW +" + anim.cur_stateInfo.normalizedTime + ", " + thwChargeDamageFactor);
                        }
                        anim.animator.CrossFade("specialAction2", 0.05f);
                        m_Animator.SetBool("sp_over", false);
                    }
                    else
                    {
                        if (!isTHW_SP_ATK_Normal)
                        {
                            StartCoroutine(THW_SP_ATK_Normal());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reopens the spear special after spearSpAtkDeltaTime seconds.
        /// </summary>
        private IEnumerator SpearSpAtkDelta()
        {
            isCanUseSpearSpAtk = false;
            yield return new WaitForSeconds(spearSpAtkDeltaTime);
            isCanUseSpearSpAtk = true;
        }

        /// <summary>
        /// x is the facing from getDir(), and y is the stronger of up or down at half strength, so
        /// facing 1 with up 1 gives (1, 0.5). The owner sends it so other copies dash the same way.
        /// </summary>
        private void CalculSpearDashDir()
        {
            isCalculSpearDir = true;
            Vector3 vec = Vector3.zero;

            vec.x = getDir();
            vec.y = inputDirValue.up > inputDirValue.down ? inputDirValue.up : -inputDirValue.down;
            vec.y *= 0.5f;

            dash_dir = vec;
            if (IsOwner)
            {
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, dash_dir);
            }
        }
        
        /// <summary>
        /// Fallback for an early release. It waits until the charge reaches 20%, taking the
        /// remaining fraction times 3 s (from 0.1 it waits 0.3 s), or 0.5 s when not yet charging.
        /// It then turns a released charge into attackAA.
        /// </summary>
        private IEnumerator THW_SP_ATK_Normal()
        {
            if (!isTHW_SP_ATK_Normal)
            {
                isTHW_SP_ATK_Normal = true;

                if (anim.isSpecialAction())
                {
                    if (anim.cur_stateInfo.normalizedTime < .2f)
                    {
                        yield return new WaitForSeconds((0.2f - anim.cur_stateInfo.normalizedTime) * 3);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(0.5f);
                }

                HeroStatePun info = (HeroStatePun)entity_state;

                if (anim.isSpecialAction() && anim.animator.GetBool("sp_over"))
                {
                    anim.animator.CrossFade("Base Layer.attack.attackAA", .05f);
                    m_Animator.SetBool("aa_aaa", false);
                    m_Animator.SetBool("to_sp", false);
                }
                isTHW_SP_ATK_Normal = false;
            }
        }

        /// <summary>
        /// Marks the bow dash for the rest of the current clip, taking 1 minus the normalized time
        /// as seconds.
        /// </summary>
        private IEnumerator BowSpAtkDash()
        {
            isHadBowDash = true;
            yield return new WaitForSeconds(1 - anim.cur_stateInfo.normalizedTime);
            isHadBowDash = false;
            isCalculBowDir = false;
        }

        /// <summary>
        /// Owner only, and only while the bow special is the current or next state. The new or old
        /// dodge rule picks the direction.
        /// </summary>
        private void CalculBowDashDir()
        {
            if (!IsOwner)
            {
                return;
            }
            if (anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.specialAction") && anim.next_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.specialAction"))
            {
                return;
            }
            isCalculBowDir = true;

            dash_dir = isEnableNewBowSp? GetNewBowDodgeDir() : GetOldBowDodgeDir();
        }

        /// <summary>
        /// The horizontal part points along the facing and the vertical part against the pressed
        /// vertical direction. Facing 1 with up gives -(-1, 0.839) normalized, about (0.77, -0.64).
        /// </summary>
        private Vector3 GetOldBowDodgeDir()
        {
            Vector3 vec = Vector3.zero;

            vec.x = -getDir();
            if (inputDirValue.up > 0 || inputDirValue.down > 0)
            {
                if (inputDirValue.up > inputDirValue.down)
                {
                    vec.y = 0.839f;
                }
                else
                {
                    vec.y = -0.839f;
                }
            }
            return -vec.normalized;
        }

        /// <summary>
        /// Turns toward the held horizontal direction first, then points along the new facing with
        /// the vertical input. Right plus up gives (1, 0.839) normalized, about (0.77, 0.64).
        /// </summary>
        private Vector3 GetNewBowDodgeDir()
        {
            Vector3 vec = Vector3.zero;
            if (inputDirValue.left > 0 || inputDirValue.right > 0)
            {
                changeDir(inputDirValue.left > inputDirValue.right ? -1 : 1);
            }
            if (inputDirValue.up > 0 || inputDirValue.down > 0)
            {
                if (inputDirValue.up > inputDirValue.down)
                {
                    vec.y = 0.839f;
                }
                else
                {
                    vec.y = -0.839f;
                }
            }
            vec.x = getDir();
            return vec.normalized;
        }

        /// <summary>
        /// End of a bow dodge. It adds 0.8 s to the move ramp so movement resumes near full speed.
        /// An attack pressed within 0.25 s, scaled by AnimatorSpeed, turns toward input and plays
        /// the dodge attack. Otherwise held direction resumes run when hero_move_timer is above 1.2
        /// and move when it is not.
        /// </summary>
        private void OnBowDodgeTransition()
        {
            isBowDodging = false;
            hero_move_timer += MoveSpeedUpInterval;
            bowDodgeAtkTimer = bowDodgeAtkInterval;
            if (Time.time - last_atk_press_time < 0.25f / AnimatorSpeed)
            {
                if (inputDirValue.right > 0)
                {
                    changeDir(1);
                }
                else if (inputDirValue.left > 0)
                {
                    changeDir(-1);
                }
                anim.BowDodgeAtk(0.085f);
                bowDodgeAtkTimer = 0;
            }
            else
            {
                if (!inputDirValue.IsZero)
                {
                    anim.animator.CrossFade(hero_move_timer > 1.2f ? "run" : "move", 0.085f);
                }
            }
        }

        /// <summary>
        /// Reopens the gun special after gunSpAtkDeltaTime.
        /// </summary>
        private IEnumerator GunSpAtkDelta()
        {
            isCanUseGunSpAtk = false;
            yield return new WaitForSeconds(gunSpAtkDeltaTime);
            isCanUseGunSpAtk = true;
        }

        /// <summary>
        /// Holds the staff special closed for staffSpAtkDeltaTime plus 1 s.
        /// </summary>
        private IEnumerator StaffSpAtkDelta()
        {
            isCanUseStaffSpAtk = false;
            yield return new WaitForSeconds(staffSpAtkDeltaTime + 1);
            isCanUseStaffSpAtk = true;
        }

        /// <summary>
        /// Marks the staff dash for the rest of the current clip. The direction flag is cleared
        /// with it so the next dash takes a new direction.
        /// </summary>
        private IEnumerator StaffSpAtkDash()
        {
            isHadStaffDash = true;
            yield return new WaitForSeconds(1 - anim.cur_stateInfo.normalizedTime);
            isHadStaffDash = false;
            isCalculStaffDir = false;
        }

        /// <summary>
        /// Uses the raw input vector without normalizing it, so left 1 and up 0.5 gives (-1, 0.5).
        /// </summary>
        private void CalculStaffDashDir()
        {
            isCalculStaffDir = true;
            Vector3 vec = Vector3.zero;

            vec.x = inputDirValue.left > inputDirValue.right ? -inputDirValue.left : inputDirValue.right;
            vec.y = inputDirValue.up > inputDirValue.down ? inputDirValue.up : -inputDirValue.down;

            dash_dir = vec;
        }
        
        /// <summary>
        /// Adds frame time until SHW_SP_ATK_cd (0.45 s) has passed, then resets the timer and
        /// reopens the special.
        /// </summary>
        private IEnumerator SHW_SP_ATK_CD()
        {
            isCanDoSHWCounterAttack = false;
            while (SHW_SP_ATK_timer < SHW_SP_ATK_cd)
            {
                SHW_SP_ATK_timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            SHW_SP_ATK_timer = 0;
            isCanDoSHWCounterAttack = true;
        }

        /// <summary>
        /// Opens the counter window for the special clip's length minus 0.02 s.
        /// </summary>
        private IEnumerator SHW_SP_ATK_CanCounterAttack()
        {
            isCanCounterAttack = true;
            isCanShiedAfterCounterAttack = true;

            float timer = 0;
            float time = anim.GetSpecialActionLength() - 0.02f;
            while (timer < time)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            isCanCounterAttack = false;
        }

        /// <summary>
        /// Closes the counter window as soon as a counter starts, so one window gives one counter.
        /// </summary>
        public override void CounterAttack()
        {
            base.CounterAttack();
            isCanCounterAttack = false;
            anim.CounterAttack();
            StartCoroutine(NotCalculHardValue_Process(anim.GetCounterAttackLength()));
        }

        /// <summary>
        /// The follow-up after a counter re-enables the hard-value flag before playing.
        /// </summary>
        private void CounterAttackAA()
        {
            m_isCalculHardValue = true;
            anim.CounterAttackAA();
        }

        /// <summary>
        /// Shield stance movement. Only specialAction2 moves, at half speed. Any direction resets
        /// back2defenceIdle_times to 3, and it restarts specialAction2 once the hold pose (past
        /// 0.9) or the previous walk cycle (past 0.8) is over. When input stops,
        /// UpdateCheckSHWShieldSpAtk counts 3 frames and returns to the hold pose.
        /// </summary>
        private void MoveInDefense(InputController.KeyType input)
        {
            if (!isDefenseByShield)
            {
                return;
            }

            if (m_Animator.GetBool("sp_over"))//sp_over为true时表示进入返回防御状态
            {

                return;
            }

            bool tag = false;

            switch (input)
            {
                case InputController.KeyType.Up:
                    if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                    {
                        moveHandler.offset_y += ((HeroStatePun)entity_state).hero_move_speed / 2;
                    }
                    tag = true;
                    break;
                case InputController.KeyType.Down:
                    if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                    {
                        moveHandler.offset_y -= ((HeroStatePun)entity_state).hero_move_speed / 2;
                    }
                    tag = true;
                    break;
                case InputController.KeyType.Left:
                    if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                    {
                        moveHandler.offset_x -= ((HeroStatePun)entity_state).hero_move_speed / 2;
                    }
                    tag = true;
                    break;
                case InputController.KeyType.Right:
                    if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                    {
                        moveHandler.offset_x += ((HeroStatePun)entity_state).hero_move_speed / 2;
                    }
                    tag = true;
                    break;
            }

            if (tag)
            {
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction") &&
                    anim.cur_stateInfo.normalizedTime > SHWCounterAttackToDenfense ||
                anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2") && anim.cur_stateInfo.normalizedTime > MoveSpeedUpInterval)//sp_over 的lastFrame时的状态
                {
                    anim.animator.Play("specialAction2", 0, 0f);
                }
                back2defenceIdle_times = 3;
            }
        }

        /// <summary>
        /// Refreshes the cached Animator state first, because both checks read it.
        /// </summary>
        private void UpdateCheckSpAtkByAnimatorState()
        {
            anim.UpdateStateInfo();

            UpdateCheckSHWCounterAttackSpAtk();
            UpdateCheckSHWShieldSpAtk();
        }

        /// <summary>
        /// Runs the single-handed counter sequence from Animator state: counter to shield, shield
        /// to hold pose, hold pose to idle.
        /// </summary>
        private void UpdateCheckSHWCounterAttackSpAtk()
        {
            if (m_Weapon != null && m_Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
            {
                if (anim.isCounterAttack() && !anim.IsOrToCounterAttackAA() && !anim.isOrToCounterAttackToShield() && isCanShiedAfterCounterAttack)
                {
                    // A counter past 40% of its clip, or in transition, with the key still held
                    // rolls into the shield.
                    if (anim.animator.IsInTransition(0) || anim.cur_stateInfo.normalizedTime >= 0.4f)//处于防反途中
                    {
                        if (!isDefenseByShield)
                        {
                            m_NoumenonTransform.GetComponent<BodyCollideDetector>().special_beAtkEffect = "breakShield";
                        }
                        isDefenseByShield = true;
                        anim.CounterAttackToShield();
                    }
                }

                // The end of the counter-to-shield clip jumps to the hold pose of specialAction.
                if (anim.isCounterAttackToShield() && anim.cur_stateInfo.normalizedTime >= 0.9f && !anim.isToSpecialAction())
                {
                    isDefenseByShield = true;
                    anim.animator.Play("specialAction", 0, 0.9f);
                }

                // In the hold pose with the key released, the hero goes to idle.
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction") && anim.cur_stateInfo.normalizedTime >= 0.9f)
                {

                    if (!anim.animator.IsInTransition(0) && m_Animator.GetBool("sp_over"))
                    {

                        anim.animator.CrossFade("idle", 0.05f);
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// isDefenseByShield is true in specialAction from 0.7 on and in all of specialAction2.
        /// Entering sets the hit effect to breakShield, and leaving clears it.
        /// </summary>
        private void UpdateCheckSHWShieldSpAtk()
        {   
            bool last_def_by_shield = isDefenseByShield;

            if (m_Weapon != null && m_Weapon.category == Equipment.EquipCategory.SINGLE_HANDED_MELEE)
            {
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction") && anim.cur_stateInfo.normalizedTime >= SHWCanCounterAttackTime ||
                    anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
                {
                    if (!isDefenseByShield)
                    {
                        m_NoumenonTransform.GetComponent<BodyCollideDetector>().special_beAtkEffect = "breakShield";
                    }
                    isDefenseByShield = true;
                }
                else
                {
                    isDefenseByShield = false;
                }

                HeroStatePun info = (HeroStatePun)entity_state;
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2") && !anim.animator.IsInTransition(0))
                {
                    // One step of the countdown MoveInDefense sets; at 0 the stance returns to the
                    // hold pose.
                    if (back2defenceIdle_times > 0)
                    {
                        back2defenceIdle_times--;
                        if (back2defenceIdle_times <= 0)
                        {
                            anim.animator.Play("specialAction", 0, 0.9f);
                        }
                    }
                    // Releasing the key while walking with the shield goes straight to idle.
                    if (m_Animator.GetBool("sp_over"))
                    {
                        anim.animator.CrossFade("idle", 0.05f);
                    }
                }
            }
            else
            {
                isDefenseByShield = false;
            }

            if (last_def_by_shield && !isDefenseByShield)
            {
                m_NoumenonTransform.GetComponent<BodyCollideDetector>().special_beAtkEffect = "";
            }
        }

        /// <summary>
        /// The new or old charge movement rule is picked by isEnableNewTHWSp.
        /// </summary>
        private void MoveInTHWCharge(InputController.KeyType input)
        {
            if (isEnableNewTHWSp)
            {
                NewTHWChargeMove(input);
                return;
            }
            OldTHWChargeMove(input);
        }

        /// <summary>
        /// Owner only. While charging, the hero moves at thwChargeMoveFactor after
        /// thwChargeStartMoveTime and can turn. During the release strike the hero moves at full
        /// speed.
        /// </summary>
        private void NewTHWChargeMove(InputController.KeyType input)
        {
            if (!IsOwner)
            {
                return;
            }
            HeroStatePun info = (HeroStatePun)entity_state;
            float offsetFactor = 0;
            if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
            {
                offsetFactor = anim.cur_stateInfo.normalizedTime > thwChargeStartMoveTime ? thwChargeMoveFactor : 0f;
                THWChargeTurn(input);
            }
            else if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
            {
                offsetFactor = 1f;
            }
            switch (input)
            {
                case InputController.KeyType.Up:
                    moveHandler.offset_y += info.hero_move_speed * offsetFactor;
                    break;
                case InputController.KeyType.Down:
                    moveHandler.offset_y -= info.hero_move_speed * offsetFactor;
                    break;
                case InputController.KeyType.Left:
                    moveHandler.offset_x -= info.hero_move_speed * offsetFactor;
                    break;
                case InputController.KeyType.Right:
                    moveHandler.offset_x += info.hero_move_speed * offsetFactor;
                    break;
            }
        }

        /// <summary>
        /// The old rule only turns while charging and moves at full speed during the release strike
        /// on the owner.
        /// </summary>
        private void OldTHWChargeMove(InputController.KeyType input)
        {
            HeroStatePun info = (HeroStatePun)entity_state;

            if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction"))
            {
                THWChargeTurn(input);
            }
            else if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.specialAction2"))
            {
                if (!IsOwner)
                {
                    return;
                }

                switch (input)
                {
                    case InputController.KeyType.Up:
                        moveHandler.offset_y += info.hero_move_speed;
                        break;
                    case InputController.KeyType.Down:
                        moveHandler.offset_y -= info.hero_move_speed;
                        break;
                    case InputController.KeyType.Left:
                        moveHandler.offset_x -= info.hero_move_speed;
                        break;
                    case InputController.KeyType.Right:
                        moveHandler.offset_x += info.hero_move_speed;
                        break;
                }
            }
        }

        /// <summary>
        /// A turn toward the pressed side locks further turns for 0.2 s.
        /// </summary>
        private void THWChargeTurn(InputController.KeyType input)
        {
            if (thw_charge_turn_timer > 0)
            {
                return;
            }
            switch (input)
            {
                case InputController.KeyType.Left: if (getDir() > 0)
                    {
                        moveHandler.needTurn = true;
                        thw_charge_turn_timer = 0.2f;
                    }
                    break;
                case InputController.KeyType.Right: if (getDir() < 0)
                    {
                        moveHandler.needTurn = true;
                        thw_charge_turn_timer = 0.2f;
                    }
                    break;
            }
        }

        /// <summary>
        /// Weapon-specific dash directions are set after the base call. The owner then sends the
        /// result so other copies dash the same way.
        /// </summary>
        public override void SetDashDirInDashFront()
        {
            base.SetDashDirInDashFront();

            if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
            {
                CalculBowDashDir();
            }
            if (isHadStaffDash && !isCalculStaffDir)
            {
                CalculStaffDashDir();
            }

            if(IsOwner)
            {
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, dash_dir);
            }
        }

        public bool IsMoving()
        {
            return hero_moving;
        }

        /// <summary>
        /// Ramp while moving. Below MoveToRunInterval (1 s), speed is MoveSpeed * (0.7 +
        /// FloatDefautTime * t) and animation speed is AnimatorSpeed * (0.6 + 0.4 * t); at t = 0.5
        /// the animation runs at 0.8x. After 1 s both are at full value. From 1.5 s, when running
        /// is allowed, isRun turns on and the timer is clamped at 2.0 s. When movement stops, the
        /// run sound stops and the timer drains at 2.5 times real time.
        /// </summary>
        private void UpdateMoveSpeed()//移动在START后才会执行
        {
            if (anim.isMoving())
            {
                if (!hero_moving)
                {
                    hero_moving = true;
                }

                HeroStatePun info = (HeroStatePun)entity_state;
                hero_move_timer += Time.deltaTime;
                if (hero_move_timer > MoveToRunInterval)
                {
                    anim.animator.speed = AnimatorSpeed;
                    if (IsOwner)
                    {
                        info.hero_move_speed = MoveSpeed * 1.0f;
                    }
                }
                else
                {
                    float fInterval = (hero_move_timer / MoveToRunInterval);
                    if (IsOwner)
                    {
                        info.hero_move_speed = MoveSpeed * (0.7f + FloatDefautTime * fInterval);
                    }
                    anim.animator.speed = AnimatorSpeed * (0.6f + 0.4f * fInterval);
                }
                if (hero_move_timer >= MoveToRunInterval * 1.5f && m_isCanRun)
                {
                    if (!isRun)
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.character_run.ToString(), true, false, true);
                    }
                    isRun = true;

                    if (hero_move_timer > MoveSpeedUpInterval * 2.5f)
                    {
                        hero_move_timer = MoveSpeedUpInterval * 2.5f;
                    }
                }
                else
                {
                    isRun = false;
                }
            }
            else
            {
                if (hero_moving)
                {
                    hero_moving = false;
                    if (isRun)
                    {
                        ddSystem.audioMgr.stopSoundEffect(AudioCategory.character_run.ToString());
                    }
                    isRun = false;

                    anim.animator.speed = AnimatorSpeed;
                }
                hero_move_timer -= Time.deltaTime * 2.5f;
                if (hero_move_timer < 0)
                {
                    hero_move_timer = 0;
                }
            }
        }

        /// <summary>
        /// Applies one frame of input at the ramped speed, records it in slip_diff for inertia, and
        /// requests a turn when the horizontal offset points against the facing.
        /// </summary>
        protected void Move(InputController.KeyType input)
        {
            if (!isRun)
            {
                anim.move();
            }
            else
            {
                anim.run();
            }

            HeroStatePun info = (HeroStatePun)entity_state;

            switch (input)
            {
                case InputController.KeyType.Up:
                    moveHandler.offset_y += info.hero_move_speed;
                    slip_diff.y = info.hero_move_speed;
                    break;
                case InputController.KeyType.Down:
                    moveHandler.offset_y -= info.hero_move_speed;
                    slip_diff.y = -info.hero_move_speed;
                    break;
                case InputController.KeyType.Left:
                    moveHandler.offset_x -= info.hero_move_speed;
                    slip_diff.x = -info.hero_move_speed;
                    if (moveHandler.offset_x != 0 && getDir() > 0)
                    {
                        moveHandler.needTurn = true;
                    }
                    else
                    {
                        moveHandler.needTurn = false;
                    }
                    break;
                case InputController.KeyType.Right:
                    moveHandler.offset_x += info.hero_move_speed;
                    slip_diff.x = info.hero_move_speed;
                    if (moveHandler.offset_x != 0 && getDir() < 0)
                    {
                        moveHandler.needTurn = true;
                    }
                    else
                    {
                        moveHandler.needTurn = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Small steps during common attacks: 0.25 vertical and 0.5 horizontal per input, or 0.1
        /// and 0.2 with a bow. A turn is requested only after 70% of the attack clip.
        /// </summary>
        protected void MoveInAttack(InputController.KeyType input)
        {
            float bowDodgeFactor = 1f;
            if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
            {
                bowDodgeFactor = 0.4f;
            }
            switch (input)
            {
                case InputController.KeyType.Up:
                    moveHandler.offset_y += 0.25f * bowDodgeFactor;
                    break;
                case InputController.KeyType.Down:
                    moveHandler.offset_y -= 0.25f * bowDodgeFactor;
                    break;
                case InputController.KeyType.Left:
                    moveHandler.offset_x -= 0.5f * bowDodgeFactor;
                    if (anim.cur_stateInfo.normalizedTime > 0.7f && moveHandler.offset_x < 0 && getDir() > 0)
                    {
                        moveHandler.needTurn = true;
                    }
                    else
                    {
                        moveHandler.needTurn = false;
                    }
                    break;
                case InputController.KeyType.Right:
                    moveHandler.offset_x += 0.5f * bowDodgeFactor;
                    if (anim.cur_stateInfo.normalizedTime > 0.7f && moveHandler.offset_x > 0 && getDir() < 0)
                    {
                        moveHandler.needTurn = true;
                    }
                    else
                    {
                        moveHandler.needTurn = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the listed skills allow moving, at 1.8 per input on each axis.
        /// </summary>
        protected void MoveInSkill(InputController.KeyType input)
        {
            if (m_Weapon.skill != "gun_Flame_Thrower" && m_Weapon.skill != "staff_FlameThrower" && m_Weapon.skill != "staff_FrostThrower" && m_Weapon.skill != "THW_Banana" && m_Weapon.skill != "SHW_Banana" && m_Weapon.skill != "DB_Banana")
            {
                return;
            }
            float skillOffsetFactor = 1.8f;
            switch (input)
            {
                case InputController.KeyType.Up:
                    moveHandler.offset_y += skillOffsetFactor;
                    break;
                case InputController.KeyType.Down:
                    moveHandler.offset_y -= skillOffsetFactor;
                    break;
                case InputController.KeyType.Left:
                    moveHandler.offset_x -= skillOffsetFactor;
                    break;
                case InputController.KeyType.Right:
                    moveHandler.offset_x += skillOffsetFactor;
                    break;
            }
        }
        
        /// <summary>
        /// Skipped when inertia is off and both axes are under LastFlyEndInertia_time. While
        /// inertia is on and the hero is not attacking, an axis with input gains input * dt * 3
        /// while its size is under speed + 3, or whenever input opposes the slide. An axis without
        /// input loses 3 per second and snaps to 0 under the threshold. For example, speed 5 at 60
        /// fps adds 0.25 per frame up to about 8.
        /// </summary>
        private void UpdateInertial()
        {
            if (!isInertia && Mathf.Abs(inertia_factor.x) < LastFlyEndInertia_time && Mathf.Abs(inertia_factor.y) < LastFlyEndInertia_time)
            {
                return;
            }
            if (isInertia)
            {
                if (!anim.isAttacking())
                {
                    if (slip_diff.x != 0)
                    {
                        if (Mathf.Abs(inertia_factor.x) < ((HeroStatePun)entity_state).hero_move_speed + 3 || inertia_factor.x * slip_diff.x < 0)
                        {
                            inertia_factor.x += slip_diff.x * Time.deltaTime * 3;
                        }
                    }
                    else
                    {
                        if (Mathf.Abs(inertia_factor.x) > LastFlyEndInertia_time)
                        {
                            if (inertia_factor.x > 0)
                            {
                                inertia_factor.x -= clip_accel * Time.deltaTime;
                            }
                            else
                            {
                                inertia_factor.x += clip_accel * Time.deltaTime;
                            }
                        }
                        else
                        {
                            inertia_factor.x = 0;
                        }
                    }

                    if (slip_diff.y != 0)
                    {
                        if (Mathf.Abs(inertia_factor.y) < ((HeroStatePun)entity_state).hero_move_speed + 3 || inertia_factor.y * slip_diff.y < 0)
                        {
                            inertia_factor.y += slip_diff.y * Time.deltaTime * 3;
                        }
                    }
                    else
                    {
                        if (Mathf.Abs(inertia_factor.y) > LastFlyEndInertia_time)
                        {
                            if (inertia_factor.y > 0)
                            {
                                inertia_factor.y -= clip_accel * Time.deltaTime;
                            }
                            else
                            {
                                inertia_factor.y += clip_accel * Time.deltaTime;
                            }

                        }
                        else
                        {
                            inertia_factor.y = 0;
                        }
                    }
                }
                else
                {
                    // Attacking, or inertia being off, decays both axes without a snap. The
                    // early-return threshold at the top ends the updates once both are small.
                    if (inertia_factor.x > 0)
                    {
                        inertia_factor.x -= clip_accel * Time.deltaTime;
                    }
                    else
                    {
                        inertia_factor.x += clip_accel * Time.deltaTime;
                    }

                    if (inertia_factor.y > 0)
                    {
                        inertia_factor.y -= clip_accel * Time.deltaTime;
                    }
                    else
                    {
                        inertia_factor.y += clip_accel * Time.deltaTime;
                    }
                }
            }
            else
            {
                if (inertia_factor.x > 0)
                {
                    inertia_factor.x -= clip_accel * Time.deltaTime;
                }
                else
                {
                    inertia_factor.x += clip_accel * Time.deltaTime;
                }

                if (inertia_factor.y > 0)
                {
                    inertia_factor.y -= clip_accel * Time.deltaTime;
                }
                else
                {
                    inertia_factor.y += clip_accel * Time.deltaTime;
                }
            }

            // Added after this frame's Move input, so the slide stacks on top of direct movement.
            moveHandler.offset_x += inertia_factor.x;
            moveHandler.offset_y += inertia_factor.y;
            // Cleared so the next frame's input decides again.
            slip_diff = Vector2.zero;
        }

        public void startInertia()
        {
            isInertia = true;
        }

        public void stopInertia()
        {
            isInertia = false;
        }

        /// <summary>
        /// Dust every 0.2 to 0.5 s while walking, and 2.5 times as often while running. Entering
        /// jump arms one landing burst, fired when the state reaches idle, move or run.
        /// </summary>
        private void UpdateMoveOrRunSmoke()
        {
            if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.move"))
            {
                running_smoke_timer -= Time.deltaTime;
                if (running_smoke_timer < 0)
                {
                    running_smoke_timer = UnityEngine.Random.Range(0.2f, 0.5f);
                    ddSystem.effectsMgr.getEffectByName("movingEffect", transform.localPosition, 5).transform.localPosition = transform.localPosition;
                }
            }
            else if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.run"))
            {
                running_smoke_timer -= Time.deltaTime * 2.5f;
                if (running_smoke_timer < 0)
                {
                    running_smoke_timer = UnityEngine.Random.Range(0.2f, 0.5f);
                    ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5).transform.localPosition = transform.localPosition;
                }
            }

            if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.jump"))
            {
                isNeedShowJumpSmoke = true;
            }
            else if (isNeedShowJumpSmoke)
            {
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle") ||
                    anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.move") ||
                    anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.run"))
                {
                    isNeedShowJumpSmoke = false;
                    StartCoroutine(ShowFog(.01f));
                }
            }
        }

        /// <summary>
        /// Waits 0.2 s and for the bag, then hands the item to the hero without a pickup. When
        /// isUse is set, it waits until the item is in the bag, uses it with a fresh seed and sends
        /// the seed so other clients replay the same use.
        /// </summary>
        private IEnumerator DelayToAddItem(Item p, bool isUse=false)
        {
            if (!IsOwner)
            {
                yield return null;
            }


            if (IsFellDown)
            {
                yield return null;
            }

            yield return new WaitForSeconds(.2f);
            BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(NetId);

            while (bagSystem==null)
            {
                yield return new WaitForSeconds(LastFlyEndInertia_time);
            }
            p.GetWithoutPickOnServer(NetId);

            if (!isUse)
            {
                yield return null;
            }

            while (!bagSystem.IsInItemList(p))
            {
                yield return new WaitForSeconds(LastFlyEndInertia_time);
            }

            // The seed comes from the int range with the two extremes excluded, and it is shared
            // so every client rolls the same.
            int seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            bagSystem.UseItem(p.NetId, seed);


            DamageInfo dic = damageObject.GetComponent<DamageInfo>();
            dic.action_name = "UseItem";//must in net env
            dic.attacker_team_type = MyTeamType;

            if (p.NetId != -1)
            {
                photonView.RPC("RpcEachUseItemExcepOwner", RpcTarget.Others, p.NetId, seed);
            }
        }

        /// <summary>
        /// The master triggers the owner's not-enough-money line.
        /// </summary>
        public void NotEnoughMoneyTalk()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            photonView.RPC("RpcNotEnoughMoneyTalk", RpcTarget.All);
        }

        /// <summary>
        /// The owner sends its current balance along, because the master checks the price against
        /// it.
        /// </summary>
        public void OwnerPickUp(int item_id)
        {
            if (!IsOwner)
            {
                return;
            }
            int cur_money = ddSystem.bagMgr.GetBagSystem(NetId).GetMoney();
            photonView.RPC("RpcOwnerPickUp", RpcTarget.MasterClient, item_id, cur_money);
        }

        private void NextItem()
        {
            if (!IsOwner)
            {
                return;
            }
            ddSystem.bagMgr.NextBagItem(NetId);
        }

        private void PreItem()
        {
            if (!IsOwner)
            {
                return;
            }
            ddSystem.bagMgr.PreBagItem(NetId);
        }

        /// <summary>
        /// Owner only, and not while fallen or about to enter a hit state. The bag returns the used
        /// item id, or -1 when nothing was used, and only real uses are replayed with the same
        /// seed.
        /// </summary>
        [DoNotRenameAttribute]
        private void UseItem()
        {
            if (!IsOwner)
            {
                return;
            }
            if (IsFellDown)
            {
                return;
            }

            if (anim.next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beAttackedA") || anim.next_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.beAttackedB"))
            {
                return;
            }
            int seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            int item_id = ddSystem.bagMgr.UseItem(NetId, seed);
            DamageInfo dic = damageObject.GetComponent<DamageInfo>();
            dic.action_name = "UseItem";//must in net env
            dic.attacker_team_type = MyTeamType;

            if (item_id != -1)
            {
                photonView.RPC("RpcEachUseItemExcepOwner", RpcTarget.Others, item_id, seed);
            }
        }

        /// <summary>
        /// Potions play the drink animation, props play the trap or activate animation depending on
        /// the item, and supplies are used at once. An empty slot does nothing.
        /// </summary>
        public void UseItemAnim()
        {
            Item item = ddSystem.bagMgr.GetBagSystem(NetId).GetCurrentItem();
            if (item != null)
            {
                if (item is Potion)
                {
                    anim.DrinkPotion();
                }
                else if (item is Props)
                {
                    if (item.GetComponent<PropActive>().isNeedTrap)
                    {
                        anim.Trapped();
                    }
                    else
                    {
                        anim.ActiveItem();
                    }
                }
                else if (item is Supply)
                {
                    UseItem();
                }
            }
        }

        /// <summary>
        /// With false, discards the current bag item and replays the discard on the other clients.
        /// With true, drops one coin when money is above 0: the master spawns it and the owner's
        /// bag loses 1.
        /// </summary>
        public void DiscardItem(bool isDropCoin)
        {
            if (!IsOwner)
            {
                return;
            }
            if (!isDropCoin)
            {
                int item_id = ddSystem.bagMgr.DiscardItem(NetId);
                if (item_id != -1)
                {
                    photonView.RPC("RpcEachDiscardItemExceptOwner", RpcTarget.Others, item_id);
                }
            }
            else  //drop  money
            {
                if (ddSystem.bagMgr.GetBagSystem(NetId).GetMoney() > 0)
                {
                    photonView.RPC("RpcDropCoin", RpcTarget.MasterClient);
                    ddSystem.bagMgr.GetBagSystem(NetId).AddMoneyOnServer(-1, true);
                }
            }
        }

        /// <summary>
        /// Without a mantle the hero counts as visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (mantle == null)
                {
                    return true;
                }
                else
                {
                    return mantle.isVisible;
                }
            }
        }

        /// <summary>
        /// Besides the base swap, refreshes the mantle, records the weapon in statistics and
        /// cancels a pending bow dodge.
        /// </summary>
        public override Equipment ChangeWeapon(Equipment newWeapon)
        {
            Equipment newEquip = base.ChangeWeapon(newWeapon);
            if (mantle != null)
            {
                mantle.RefreshWeapon();
            }
            StatisticsData.Instance.GetStatisticsPersonalData(GetStatID()).ChangeWeapon(newWeapon);

            isBowDodging = false;
            return newEquip;
        }

        public override Equipment ChangeArmor(Equipment newArmor)
        {
            Equipment newEquip = base.ChangeArmor(newArmor);
            StatisticsData.Instance.GetStatisticsPersonalData(GetStatID()).ChangeArmor(newArmor);
            return newEquip;
        }

        public override void EmptyHand()
        {
            base.EmptyHand();
            StatisticsData.Instance.GetStatisticsPersonalData(GetStatID()).ChangeWeapon(null);
        }



        #endregion

        #region 任务相关 Begin

        /// <summary>
        /// Ends the talk on both the current and the previous NPC, so a talk started before focus
        /// moved is also closed.
        /// </summary>
        public void InterruptTalking()
        {
            m_isTalking = false;
            other_input = false;
            if (m_focusNpc != null)
            {
                m_focusNpc.GetComponent<NpcFunction>().InterruptTalking();
                EndTalk2NPC();
            }
            if (oldFocusNpc != null)
            {
                oldFocusNpc.GetComponent<NpcFunction>().InterruptTalking();
            }
        }

        /// <summary>
        /// Drops to idle first. A free NPC is requested from the master. If the NPC is already
        /// bound to this hero, the owner resumes the talk locally and backs out when the NPC does
        /// not enter talking.
        /// </summary>
        private void Talking2Npc()
        {
            NpcFunction npcFunc = m_focusNpc.GetComponent<NpcFunction>();
            if (npcFunc == null)
            {
                m_focusNpc = null;
                return;
            }
            ToIdleState();
            if (npcFunc.isCanTalk())
            {
                photonView.RPC("RpcTalkingNpcOnServer", RpcTarget.MasterClient, m_focusNpc.entity.NetId);
            }
            else 
            {
                if (npcFunc.TalkingTargetId.Equals(this.NetId) && IsOwner)
                {
                    m_isTalking = true;
                    other_input = true;
                    npcFunc.Talking(npcFunc.transform.localPosition.x > this.transform.localPosition.x);
                    if(!npcFunc.GetComponent<Npc>().m_isTalking)
                    {
                        m_isTalking = false;
                        other_input = false;
                        EndTalk2NPC();
                    }
                }
                else if (m_isTalking)
                {
                    m_isTalking = false;
                }
            }
        }

        /// <summary>
        /// Ends the talk locally, then tells all clients through RpcEndTalk2NPC so the master can
        /// free the NPC.
        /// </summary>
        public void EndTalk2NPC()
        {
            EndTalking();
            other_input = false;
            HideTips();
            m_isTalking = false;
            if (m_focusNpc != null)
            {
                photonView.RPC("RpcEndTalk2NPC", RpcTarget.All, m_focusNpc.entity.NetId);
            }
        }

        /// <summary>
        /// Plays the appear animation on the shared tip box.
        /// </summary>
        public void ShowTip()
        {
            if (null != talkingTips)
            {
                AddTipObj(talkingTips);
                tipBox.GetComponent<Animator>().Play("dialogBox_appear");
            }
        }

        /// <summary>
        /// Creates the tip box once. Later calls reuse it, whatever prefab they pass.
        /// </summary>
        public void AddTipObj(GameObject tip_prefab)
        {
            if (null == tipBox)
            {
                tipBox = GameObject.Instantiate(tip_prefab);
                tipBox.transform.parent = tip.transform;
                tipBox.transform.localPosition = new Vector3(0, 0, -0.1f);
                tipBox.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            }
        }

        /// <summary>
        /// Plays the disappear animation only when the box is in its appear state, so a hidden box
        /// is not replayed.
        /// </summary>
        public void HideTips()
        {
            if (null != tipBox)
            {
                Animator tip_ani = tipBox.GetComponent<Animator>();
                if (tip_ani != null)
                {
                    if (tip_ani.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.dialogBox_appear"))
                    {
                        tip_ani.Play("dialogBox_disappear", 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// The owner asks the master to run the focused NPC's interaction.
        /// </summary>
        public void OwnerInteractionWithNpc()
        {
            if (IsOwner)
            {
                photonView.RPC("RpcInteractionWithNpc", RpcTarget.MasterClient, m_focusNpc.entity.NetId);
            }
        }
        #endregion   //任务相关 End

        #region 角色技能

        public bool IsJumping
        {
            get { return m_isJumping; }
        }

        /// <summary>
        /// Starts an arc from the current body height. The owner sends that height so other copies
        /// draw the same arc.
        /// </summary>
        public void Jump()
        {

            m_isJumping = true;
            jumpTimer = 0;

            origin_delta_y = m_NoumenonTransform.localPosition.y;

            if (IsOwner)
            {
                photonView.RPC("RpcJump", RpcTarget.Others, origin_delta_y);
            }
        }

        /// <summary>
        /// Remote copies always use the default 0.5 s arc and height 1, and reset the wing and
        /// held-jump state.
        /// </summary>
        [PunRPC]
        private void RpcJump(float noumenon_y)
        {
            anim.animator.CrossFade("jump", LastFlyEndInertia_time, 0, 1);
            m_isJumping = true;
            jumpTimer = 0;
            jumpTime = 0.5f;
            jumpHeight = 1.0f;
            origin_delta_y = noumenon_y;
            IsNeedChangeAnimWhenSyncPos = false;
            isPressedJump = false;
            isWingsTrigger = false;
            isWingsTriggerEnd = true;
            Debug.LogWarning("RpcJump");
        }

        /// <summary>
        /// Overrides the next arc. Landing restores 1 and 0.5 s.
        /// </summary>
        public void SetOnceJumpHeightAndTime(float h, float t)
        {
            jumpHeight = h;
            jumpTime = t;
        }

        /// <summary>
        /// Starts halfway, at the apex, so only the fall plays: from height h + 0.32 down to 0.32
        /// over t / 2 seconds.
        /// </summary>
        public void SetJumpToGround(float h, float t)
        {
            anim.jump();
            m_isJumping = true;
            jumpTimer = t / 2;
            origin_delta_y = 0.32f;
            jumpHeight = h;
            jumpTime = t;
        }

        /// <summary>
        /// The owner sends the double jump once per jump; isWingsTrigger stops repeats.
        /// </summary>
        private void DoubleJump()
        {
            if (!isWingsTrigger)
            {
                if (IsOwner)
                {
                    photonView.RPC("RpcDoubleJump", RpcTarget.All);
                }
            }
        }

        /// <summary>
        /// Stretches the arc by 1.8 and raises the peak by the wings' percent p. The new timer
        /// keeps the current height: with old ratio r = sin(t / T * π), the new height is
        /// sin(asin(r / p)) * H * p = r * H.
        /// </summary>
        [PunRPC]
        private void RpcDoubleJump()
        {
            Debug.LogWarning("RpcDoubleJump");
            isPressedJump = true;
            isWingsTrigger = true;
            isWingsTriggerEnd = false;

            float hight_scale_percent = Mathf.Sin(jumpTimer / jumpTime * Mathf.PI) / demonWings.jumpHeight_percent;
            jumpTime *= 1.8f;
            jumpTimer = Mathf.Asin(hight_scale_percent) * jumpTime / Mathf.PI;
            if (jumpTimer > jumpTime * 0.5f)
            {
                jumpTimer -= (jumpTimer - jumpTime * 0.5f) * 2;
            }

            jumpHeight *= demonWings.jumpHeight_percent;
            demonWings.Trigger();
        }

        /// <summary>
        /// Height is sin(jumpTimer / jumpTime * π) * jumpHeight over the start height, so at 0.25 s
        /// of a 0.5 s arc with height 1 the hero is at the peak, 1 above. z follows y by a fixed
        /// factor. Holding jump with wings slows time to 0.65, and a jump attack to 0.7. Past
        /// jumpTime the hero lands. A triggered flight holds the timer at the apex until flyTimer
        /// runs out.
        /// </summary>
        protected void Jump(float deltaTime)
        {
            if ((isPressedJump && demonWings != null) && isWingsTrigger)
            {
                deltaTime *= 0.65f;
            }
            float space = Mathf.Sin(jumpTimer / jumpTime * Mathf.PI) * jumpHeight + origin_delta_y;
            Vector3 pos = m_NoumenonTransform.localPosition;
            pos.y = space;
            pos.z = space * 0.57735f;
            m_NoumenonTransform.localPosition = pos;
            // The wings end at 70% of the arc, once per jump.
            if (isWingsTrigger && jumpTimer >= jumpTime * 0.7f && !isWingsTriggerEnd)
            {
                isWingsTriggerEnd = true;
                demonWings.TriggerEnd();
            }

            if (jumpTimer > jumpTime)
            {
                m_isJumping = false;
                if (IsOwner)
                {
                    // Only the owner snaps the body back down. Other copies take the final
                    // position from sync.
                    Vector3 launchNoumenonPos = m_NoumenonTransform.localPosition;
                    launchNoumenonPos.y = origin_delta_y;
                    launchNoumenonPos.z = 0;
                    m_NoumenonTransform.localPosition = launchNoumenonPos;
                }
                Vector3 curPos = this.transform.localPosition;
                Vector3 lastPos = moveHandler.lastFrame_pos;
                // Landing plays move when the hero moved since last frame; otherwise the owner
                // plays idle. A running attack state is not overridden.
                if (curPos.x != lastPos.x || curPos.y != lastPos.y)
                {
                    if (!m_Animator.GetBool("a") && !anim.isJumpAttack())
                    {
                        anim.animator.CrossFade("move", FloatDefautTime);
                    }
                    anim.jump_to_move();
                }
                else
                {
                    if (IsOwner)
                    {
                        if (!m_Animator.GetBool("a") && !anim.isJumpAttack())
                        {
                            anim.animator.CrossFade("idle", FloatDefautTime);
                        }
                        anim.jump_to_idle();
                    }
                }
                // Restores the default arc for the next jump and lets position sync drive
                // animation again.
                jumpHeight = 1;
                jumpTime = 0.5f;
                IsNeedChangeAnimWhenSyncPos = true;
                isWingsTrigger = false;
                // A pending titan stomp fires on landing.
                if (IsTitanStompTrigger)
                {
                    IsTitanStompTrigger = false;
                    titanStomp.Trigger();
                }
            }

            if (!anim.isJumpAttack())
            {
                jumpTimer += deltaTime;
            }
            else
            {
                jumpTimer += deltaTime * 0.7f;
            }

            float jump_time_half = jumpTime * 0.5f;
            if (isTriggerFly && jumpTimer > jump_time_half)
            {
                jumpTimer = jump_time_half;
                isFlying = true;
                flyTimer -= deltaTime;
                if (flyTimer < 0)
                {
                    isTriggerFly = false;
                }
            }
            else
            {
                isFlying = false;
            }
        }

        /// <summary>
        /// Ten dust effects at random offsets, x within ±0.8 and y from -0.3 to 0.2.
        /// </summary>
        private IEnumerator ShowFog(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            for (int i = 0; i < 10; i++)
            {
                GameObject effect = ddSystem.effectsMgr.getEffectByName("JumpOnGroundEffect", base.transform.localPosition, 5);
                float scope_x = UnityEngine.Random.Range(-0.8f, 0.8f);
                float scope_y = UnityEngine.Random.Range(-0.3f, 0.2f);
                Vector3 pos = base.transform.localPosition;
                pos.x += scope_x;
                pos.y += scope_y;
                effect.transform.localPosition = pos;
            }
        }

        /// <summary>
        /// Air speed is at least 70% of MoveSpeed, and vertical movement uses 0.7 of it. In a jump
        /// attack, horizontal input can slow the hero but not reverse it: an offset pointing
        /// against the facing is zeroed.
        /// </summary>
        protected void MoveInAir(InputController.KeyType input)
        {
            bool isCanNotControl = anim.isJumpAttack();

            HeroStatePun info = (HeroStatePun)entity_state;
            airMoveSpeed = info.hero_move_speed > MoveSpeed * 0.7f ? info.hero_move_speed : MoveSpeed * 0.7f;
            switch (input)
            {
                case InputController.KeyType.Up:
                    moveHandler.offset_y += airMoveSpeed * 0.7f;
                    break;
                case InputController.KeyType.Down:
                    moveHandler.offset_y -= airMoveSpeed * 0.7f;
                    break;
                case InputController.KeyType.Left:
                    if (!isCanNotControl)
                    {
                        moveHandler.offset_x -= airMoveSpeed;
                        if (moveHandler.offset_x < 0 && getDir() > 0)
                        {
                            moveHandler.needTurn = true;
                        }
                        else
                        {
                            moveHandler.needTurn = false;
                        }
                    }
                    else
                    {
                        moveHandler.offset_x -= airMoveSpeed;
                        if (moveHandler.offset_x * getDir() < 0)
                        {
                            moveHandler.offset_x = 0;
                        }
                    }
                    break;
                case InputController.KeyType.Right:
                    if (!isCanNotControl)
                    {
                        moveHandler.offset_x += airMoveSpeed;
                        if (moveHandler.offset_x > 0 && getDir() < 0)
                        {
                            moveHandler.needTurn = true;
                        }
                        else
                        {
                            moveHandler.needTurn = false;
                        }
                    }
                    else
                    {
                        moveHandler.offset_x += airMoveSpeed;
                        if (moveHandler.offset_x * getDir() < 0)
                        {
                            moveHandler.offset_x = 0;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Locks or unlocks movement to match whether the jump attack state is playing.
        /// </summary>
        protected bool IsJumpAttack()
        {
            if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.jump_attack"))
            {
                CanNotMove();
                return true;
            }
            else
            {
                CanMove();
                return false;
            }
        }

        /// <summary>
        /// Sets the flight time and starts a jump from the ground if needed, so the hero rises to
        /// the apex before hovering.
        /// </summary>
        public void StartFly(float time)
        {
            flyTimer = time;
            isTriggerFly = true;
            if (!m_isJumping)
            {
                Jump();
            }
        }

        /// <summary>
        /// Owner only, once, and only when no other form is active and the hero is alive and not
        /// fallen. The cocoon is a networked object whose token carries this view id.
        /// SetCharacterCocoon links it, and CharacterCocoonBreak ends it.
        /// </summary>
        public void becomeCocoon()
        {
            if (!IsOwner)
            {
                return;
            }
            if (IsFellDown)
            {
                return;
            }
            if (isCocoon)
            {
                return;
            }
            if (isAnimal)
            {
                return;
            }
            if (isWolf)
            {
                return;
            }
            if (isDemon)
            {
                return;
            }
            if (!IsAlive)
            {
                return;
            }

            if (m_isTalking)
            {
                InterruptTalking();
            }

            isCocoon = true;
            EntityToken token_param = new EntityToken();
            token_param.sync_view_id = NetId;
            PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_cocoon_prefab_name, base.transform.position, Quaternion.identity, 0, token_param.data);
        }

        public void SetCharacterCocoon(GameObject cocoon_obj)
        {
            chara_cocoon = cocoon_obj.GetComponent<CharacterCocoon>();
            isCocoon = true;
        }

        public void CharacterCocoonBreak()
        {
            isCocoon = false;
        }

        /// <summary>
        /// Transform that represents the hero on screen: the active form's transform, or the hero's
        /// own.
        /// </summary>
        public Transform ShowTransform
        {
            get
            {
                if (isAnimal)
                {
                    return chara_animal.transform;
                }
                if (isWolf)
                {
                    return chara_werewolf.transform;
                }
                if (isDemon)
                {
                    return chara_demon.transform;
                }
                return transform;
            }
        }

        /// <summary>
        /// Same guards as the cocoon. The type picks one of four networked prefabs, and
        /// SetCharacterAnimal links the spawned form.
        /// </summary>
        public void becomeAnimal(CharaAnimType animalType)
        {
            if (!IsOwner)
            {
                return;
            }
            if (IsFellDown)
            {
                return;
            }
            if (isCocoon)
            {
                return;
            }
            if (isAnimal)
            {
                return;
            }
            if (isWolf)
            {
                return;
            }
            if (isDemon)
            {
                return;
            }
            if (!IsAlive)
            {
                return;
            }

            if (m_isTalking)
            {
                InterruptTalking();
            }

            isAnimal = true;
            anim.idle();
            EntityToken token_param = new EntityToken();
            token_param.sync_view_id = NetId;
            if (animalType == CharaAnimType.CharaDog)
            {
                PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_dog_prefab_name, base.transform.position, Quaternion.identity, 0, token_param.data);
            }
            else if (animalType == CharaAnimType.CharaFrog)
            {
                PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_frog_prefab_name, base.transform.position, Quaternion.identity, 0, token_param.data);
            }
            else if (animalType == CharaAnimType.CharaShadow)
            {
                PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_nightmareShadow_prefab_name, base.transform.position, Quaternion.identity, 0, token_param.data);
            }
            else if (animalType == CharaAnimType.CharaYoyo)
            {
                PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_yoyo_prefab_name, base.transform.position, Quaternion.identity, 0, token_param.data);
            }
        }

        public void SetCharacterAnimal(GameObject animal)
        {
            chara_animal = animal.GetComponent<CharacterAnimal>();
            isAnimal = true;
        }

        public void AnimalOver()
        {
            isAnimal = false;
        }

        /// <summary>
        /// Same guards as the other forms, then spawns the werewolf with this view id in its token.
        /// </summary>
        public void becomeWerewolf()
        {
            if (!IsOwner)
            {
                return;
            }
            if (IsFellDown)
            {
                return;
            }
            if (isCocoon)
            {
                return;
            }
            if (isAnimal)
            {
                return;
            }
            if (isWolf)
            {
                return;
            }
            if (isDemon)
            {
                return;
            }
            if (!IsAlive)
            {
                return;
            }

            if (m_isTalking)
            {
                InterruptTalking();
            }

            isWolf = true;
            anim.idle();
            EntityToken token_param = new EntityToken();
            token_param.sync_view_id = NetId;
            PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_werewolf_prefab_name, base.transform.position, Quaternion.identity, 0, token_param.data);
        }

        public void SetCharacterWerewolf(GameObject werewolf)
        {
            chara_werewolf = werewolf.GetComponent<CharacterWereWolf>();
            isWolf = true;
        }

        /// <summary>
        /// Reports whether a werewolf component is linked, regardless of the isWolf flag.
        /// </summary>
        public bool isBecomeWolf()
        {
            return chara_werewolf != null;
        }

        public void SetWereWolfDuration(float duration)
        {
            if (chara_werewolf != null)
            {
                chara_werewolf.duration = duration;
            }
        }

        public void WerewolfOver()
        {
            isWolf = false;
        }

        /// <summary>
        /// Unlike the other forms, allowed while dead; only an existing demon form blocks it. It
        /// also revives the hero on all clients with revive_hp_percent.
        /// </summary>
        public void becomeDemon(float revive_hp_percent)
        {
            if (!IsOwner)
            {
                return;
            }
            if (isDemon)
            {
                return;
            }

            if (m_isTalking)
            {
                InterruptTalking();
            }

            isDemon = true;
            anim.Revive();
            EntityToken token_param = new EntityToken();
            token_param.sync_view_id = NetId;
            PhotonNetwork.Instantiate(ddSystem.prefabsInNet.character_demon_prefab_name, base.transform.position, Quaternion.identity, 0, token_param.data);
            photonView.RPC("RpcReborn", RpcTarget.All, revive_hp_percent);
        }

        public void SetCharacterDemon(GameObject demon)
        {
            chara_demon = demon.GetComponent<CharacterDemon>();
            isDemon = true;
        }

        public void DemonOver()
        {
            isDemon = false;
        }

        /// <summary>
        /// RpcReborn with 0 gives the 1 HP floor when that reborn proceeds.
        /// </summary>
        public void DemonRecoverHero()
        {
            chara_demon.RecoverHero();
            photonView.RPC("RpcReborn", RpcTarget.All, (float)0);
        }

        #endregion

        #region 拯救伙伴 开始

        public string GetDyingHeroName()
        {
            return dyingHeroName[GameSettingMgr.singleton.language];
        }

        public string GetDyingHeroIntro()
        {
            return dyingHeroIntro[GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// Setting a new hero shows its tip. Clearing it ends an ongoing revive as failed and hides
        /// the tip.
        /// </summary>
        public Hero AnotherDyingHero
        {
            get
            {
                return another_dying_hero;
            }
            set
            {
                if (null != value)
                {
                    if (another_dying_hero != value)
                    {
                        if (UIMgr.Instance.tipBoxMgr != null)
                        {
                            UIMgr.Instance.tipBoxMgr.ShowTips(this, value);
                        }
                    }
                }
                else
                {
                    if (isSavingMan)
                    {
                        SaveOver(false);
                    }
                    if (another_dying_hero != null)
                    {
                        if (UIMgr.Instance.tipBoxMgr != null)
                        {
                            UIMgr.Instance.tipBoxMgr.HideTips(this);
                        }
                    }
                }
                another_dying_hero = value;
            }
        }

        /// <summary>
        /// The owner asks the master for the revive lock, only when the target is down, no revive
        /// is running and this hero is in idle.
        /// </summary>
        public void beginSaveMan()
        {
            if (!IsOwner)
            {
                return;
            }
            if (another_dying_hero == null)
            {
                return;
            }
            if (another_dying_hero.IsAlive)
            {
                return;
            }
            if (isSavingMan)
            {
                return;
            }
            if (anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.idle"))
            {
                return;
            }

            Debug.LogWarning("RpcCheckSaveMan");

            photonView.RPC("RpcCheckSaveMan", RpcTarget.MasterClient, another_dying_hero.NetId);
        }

        /// <summary>
        /// Opens the saver's own revive UI, then in online games asks every client to update on the
        /// downed hero's view.
        /// </summary>
        private void ShowReviveUI(int saver_id, int beSaver_id, int seed)//拯救者
        {
            if (!IsOwner)
            {
                return;
            }
            ShowReviveUIOnClient(NetId, beSaver_id, seed);
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                return;
            }
            PhotonView beSaver_view = PhotonView.Find(beSaver_id);
            beSaver_view.RPC("RpcBeSaverShowReviveUI", RpcTarget.All, saver_id, seed);
        }

        /// <summary>
        /// On the client that owns this view, opens the revive UI for the downed hero with the
        /// saver and seed. Elsewhere it only hides the downed hero's tip.
        /// </summary>
        private void ShowReviveUIOnClient(int saver_id, int beSaver_id, int seed)
        {
            if (IsOwner)
            {
                PhotonView saver_view = PhotonView.Find(saver_id);
                PhotonView beSaver_view = PhotonView.Find(beSaver_id);

                if (beSaver_view != null && saver_view != null)
                {
                    UIMgr.Instance.reviveUIMgr.GetReviveUI(beSaver_view.name).ShowRevive(saver_view.GetComponent<Hero>(), seed);
                }
            }
            else//被拯救者
            {
                PhotonView beSaver_view = PhotonView.Find(beSaver_id);
                if (beSaver_view != null)
                {
                    UIMgr.Instance.reviveUIMgr.GetReviveUI(beSaver_view.name).HideTips();
                }
            }
        }

        /// <summary>
        /// Closes the revive UI for the downed hero locally, then in online games on the other
        /// clients.
        /// </summary>
        private void HideReviveUI(int beSaver_id, bool isSucceed)//拯救者
        {
            if (!IsOwner)
            {
                return;
            }
            PhotonView beSaver_view = PhotonView.Find(beSaver_id);
            beSaver_view.GetComponent<Hero>().HideReviveUIOnClient(beSaver_id, isSucceed);
            if (GameSettingMgr.singleton.gameType != GameType.OnlineMutilPlayer)
            {
                return;
            }
            beSaver_view.RPC("RpcHideReviveUIOnClient", RpcTarget.Others, isSucceed);
        }

        /// <summary>
        /// Clears the lock, asks the owner to remove the revive effect, and shows success or
        /// failure on the downed hero's UI.
        /// </summary>
        private void HideReviveUIOnClient(int beSaver_id, bool isSucceed)
        {
            PhotonView beSaver_view = PhotonView.Find(beSaver_id);
            isBeingSaved = false;
            ShowReviveEffect(false);

            if (isSucceed)
            {
                UIMgr.Instance.reviveUIMgr.GetReviveUI(beSaver_view.name).ReviveSucceed();
            }
            else
            {
                UIMgr.Instance.reviveUIMgr.GetReviveUI(beSaver_view.name).ReviveFailed();
            }
        }

        /// <summary>
        /// The owner shows or hides the revive effect on all clients.
        /// </summary>
        public void ShowReviveEffect(bool isShow)
        {
            if (!IsOwner)
            {
                return;
            }
            photonView.RPC("RpcShowReviveEffect", RpcTarget.All, isShow);
        }

        /// <summary>
        /// Shows the revive effect on all clients for 2 s.
        /// </summary>
        private IEnumerator ShowReviveEffectPVPMode()
        {
            if (!IsOwner)
            {
                yield return null;
            }
            photonView.RPC("RpcShowReviveEffect", RpcTarget.All, true);
            yield return new WaitForSeconds(2);
            photonView.RPC("RpcShowReviveEffect", RpcTarget.All, false);

        }

        /// <summary>
        /// Revives the linked teammate on all clients with the given HP share.
        /// </summary>
        private void SaveOtherReborn(float blood_percent)
        {
            if (!IsOwner)
            {
                return;
            }

            PhotonView.Find(another_dying_hero.NetId).RPC("RpcReborn", RpcTarget.All, blood_percent);
        }

        /// <summary>
        /// The revive fails if the saver leaves pray and idle outside a transition, or when the
        /// pray clip completes. With the emergency kit, pray is advanced by an extra half frame
        /// each frame, so it plays 1.5 times as fast.
        /// </summary>
        private void UpdateSaveMan()
        {
            if (!anim.animator.IsInTransition(0) && anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.pray") && anim.cur_stateInfo.fullPathHash != Animator.StringToHash("Base Layer.idle"))
            {
                isSavingMan = false;
                HideReviveUI(another_dying_hero.NetId, false);
            }
            else
            {
                if (anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.pray") && anim.cur_stateInfo.normalizedTime >= 1.0f)
                {
                    SaveOver(false);
                }

            }
            if (isEmergencyMedicalKit && anim.cur_stateInfo.fullPathHash == Animator.StringToHash("Base Layer.pray"))
            {
                anim.animator.Update(Time.deltaTime * 0.5f);
            }
        }

        /// <summary>
        /// Stops praying, releases the master's lock, closes the revive UI and, after a success,
        /// clears the target.
        /// </summary>
        public void SaveOver(bool isSucceed)
        {
            anim.StopPray();
            isSavingMan = false;
            if (IsOwner && another_dying_hero != null)
            {
                photonView.RPC("RpcSaveOver", RpcTarget.MasterClient, another_dying_hero.NetId);
                HideReviveUI(another_dying_hero.NetId, isSucceed);
                if (isSucceed)
                {
                    AnotherDyingHero = null;
                }
            }
        }

        /// <summary>
        /// Any key ends the attempt. Only PickUp reads the revive UI's result, and a positive value
        /// is the HP share given to the target.
        /// </summary>
        private void SaveManInput(InputController.KeyType key)
        {
            float state = 0;
            if (key == InputController.KeyType.PickUp)
            {
                state = UIMgr.Instance.reviveUIMgr.GetReviveUI(another_dying_hero.name).GetReveiveResult();
            }
            if (state > 0)
            {
                SaveOtherReborn(state);
            }
            SaveOver(state > 0);
            if (state > 0 && IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Pray);
                ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Rescue_Expert, 1);
            }
        }

        #endregion 拯救伙伴结束

        #region 英雄死亡以及重生

        /// <summary>
        /// Only the owner starts death, and RpcHeroDie runs it on every client.
        /// </summary>
        public override void die()
        {
            if (isDie)
            {
                return;
            }
            if (IsOwner)
            {
                photonView.RPC("RpcHeroDie", RpcTarget.All);
            }
        }

        public void Reborn(float hp_percent)
        {
            if (!IsOwner)
            {
                return;
            }
            photonView.RPC("RpcReborn", RpcTarget.All, hp_percent);
        }

        /// <summary>
        /// Returns the body to standing height and makes the hero attackable again, with the body
        /// collider hidden for 2.1 s.
        /// </summary>
        public void RebornWithProps()
        {
            SetBodyColliderHideTime(2.1f);
            m_isCalculHardValue = true;
            SetIsCanBeAttacked(true);

            anim.SetIntParament("iDead", 1);
            Vector3 old_pos = m_NoumenonTransform.localPosition;
            old_pos.y = bodyHeight;
            m_NoumenonTransform.localPosition = old_pos;
            StartCanNotBeAttacked(false);
        }

        /// <summary>
        /// Callable from any client; the RPC runs the heal on every client.
        /// </summary>
        public void RecoverHp(int hp)
        {
            photonView.RPC("RpcRecoverHp", RpcTarget.All, hp);
        }

        public void ChangeDifficultyModeInGame(GameDifficultyMode.DifficultyMode difficulty)
        {
            if (IsOwner)
            {
                Debug.LogWarning(difficulty);
                photonView.RPC("RpcChangeDifficultyModeInGame", RpcTarget.All, difficulty);
            }
        }
        #endregion

        #region 摇杆
        /// <summary>
        /// Online, the first controller setting is used; locally the player slot picks it.
        /// Keyboard, or a slot past the connected devices, gives null.
        /// </summary>
        public InputDevice GetInputDevice()
        {
            if (IsOwner)
            {
                ControllerType controllerType = ControllerType.Controller_1;
                if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer)
                {
                    controllerType = GameSettingMgr.singleton.type_list[0];
                }
                else
                {
                    controllerType = GameSettingMgr.singleton.type_list[player_index];
                }
                InputDevice inputDevice = null;
                if (controllerType != ControllerType.KeyBoard)
                {
                    inputDevice = InputManager.Devices.Count > (int)controllerType ? InputManager.Devices[(int)controllerType] : null;
                }
                return inputDevice;
            }
            return null;
        }

        [DoNotRenameAttribute]
        public void ShakeJoystick(float shakeTime)
        {
            if (IsOwner)
            {
                InputDevice inputDev = GetInputDevice();
                ddSystem.joystickCtrl.ShakeJoystick(inputDev, shakeTime);
            }
        }

        [DoNotRenameAttribute]
        public void ShakeJoystickSoft(float shakeTime)
        {
            if (IsOwner)
            {
                InputDevice inputDev = GetInputDevice();
                ddSystem.joystickCtrl.SoftShakeJoystick(inputDev, shakeTime);
            }
        }

        public InputDirValue InputDirValue
        {
            get { return inputDirValue; }
            set { inputDirValue = value; }
        }

        #endregion 摇杆

        [DoNotRenameAttribute]
        private void ShakeCameraSelf()
        {
            if (IsOwner)
            {
                if (ddSystem.camCtrl == null)
                {
                    ddSystem.camCtrl = Camera.main.GetComponent<CameraCtrl>();
                }
                ddSystem.camCtrl.Shake();
            }
        }

        [DoNotRenameAttribute]
        private void ShakeCameraSoft()
        {
            if (IsOwner)
            {
                if (ddSystem.camCtrl == null)
                {
                    ddSystem.camCtrl = Camera.main.GetComponent<CameraCtrl>();
                }
                ddSystem.camCtrl.SoftShake();
            }
        }

        /// <summary>
        /// The parameter is a time and an amount joined by an underscore, e.g. "0.3_0.5" shakes for
        /// 0.3 with amount 0.5. It is parsed with the invariant culture, so the decimal point works
        /// in any locale.
        /// </summary>
        [DoNotRenameAttribute]
        private void ShakeCameraWithPara(string time_amount)
        {
            if (IsOwner)
            {
                string[] arr = time_amount.Split('_');
                float time = float.Parse(arr[0], System.Globalization.CultureInfo.InvariantCulture);
                float amount = float.Parse(arr[1], System.Globalization.CultureInfo.InvariantCulture);
                if (ddSystem.camCtrl == null)
                {
                    ddSystem.camCtrl = Camera.main.GetComponent<CameraCtrl>();
                }
                ddSystem.camCtrl.Shake(time, amount);
            }
        }

        /// <summary>
        /// A fall cancels jump and flight and interrupts any talk.
        /// </summary>
        protected override void FellDown(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
        {
            base.FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
            m_isJumping = false;
            isTriggerFly = false;
            isFlying = false;
            if (m_isTalking)
            {
                InterruptTalking();
            }
        }

        /// <summary>
        /// No shake is applied while jumping.
        /// </summary>
        protected override void ToShaking()
        {
            if (!m_isJumping)
            {
                base.ToShaking();
            }
        }

        public InputDirValue DialogInputDirValue
        {
            get { return dialogInputDirValue; }
            set { inputDirValue = value; }
        }

        /// <summary>
        /// Closes the voice-line list and clears the flag that blocks gameplay keys.
        /// </summary>
        public void HideDialogMsgUI()
        {
            isShowDialogListUI = false;
            if (dialogMsgUI != null)
            {
                dialogMsgUI.Hide();
            }
        }

        /// <summary>
        /// Skipped when the current list's name already contains the language. Otherwise, in online
        /// PVE, it loads DialogList_&lt;language&gt; and parents it hidden under the other-UI
        /// canvas.
        /// </summary>
        public void InstantiateDialogList()
        {
            if (dialogMsgUI != null)
            {
                if (dialogMsgUI.gameObject.name.Contains(GameSettingMgr.singleton.language.ToString()))
                {
                    return;
                }
            }
            if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                GameObject dialog_msg_prefab = Resources.Load("UI/Game/DialogList_" + GameSettingMgr.singleton.language.ToString()) as GameObject;//通话 UI
                dialogMsgUI = GameObject.Instantiate(dialog_msg_prefab).GetComponent<DialogMsgUI>();
                dialogMsgUI.transform.SetParent(UIMgr.Instance.otherUICanvas);
                dialogMsgUI.transform.localScale = Vector3.one;
                dialogMsgUI.Hide();
                dialogMsgUI.owner = this;
            }
        }

        #region 听话筒对话

        /// <summary>
        /// Eight preset voice lines, indices 0 to 7, filled by GetDefaultDialog and read by
        /// RpcSendDialog.
        /// </summary>
        private List<DictionaryOfGameLanguageAndString> defaultDialogList = new List<DictionaryOfGameLanguageAndString>();
        private void GetDefaultDialog()
        {
            defaultDialogList.Add(UITextCtrl.Instance.dialog_0_str);
            defaultDialogList.Add(UITextCtrl.Instance.dialog_1_str);
            defaultDialogList.Add(UITextCtrl.Instance.dialog_2_str);
            defaultDialogList.Add(UITextCtrl.Instance.dialog_3_str);
            defaultDialogList.Add(UITextCtrl.Instance.dialog_4_str);
            defaultDialogList.Add(UITextCtrl.Instance.dialog_5_str);
            defaultDialogList.Add(UITextCtrl.Instance.dialog_6_str);
            defaultDialogList.Add(UITextCtrl.Instance.dialog_7_str);
        }
        #endregion 听话筒对话

        protected override void InitBornEquip(int equip_id)
        {
            base.InitBornEquip(equip_id);
            StartCoroutine(InitBornEquipWaitBagInitOver(equip_id));
        }

        /// <summary>
        /// Polls every frame until this hero has a bag and the equipment view exists and is
        /// initialized, then gives it without a pickup.
        /// </summary>
        private IEnumerator InitBornEquipWaitBagInitOver(int equip_id)
        {
            while (true)
            {
                if (ddSystem.bagMgr.IsHadBag(NetId))
                {
                    PhotonView equipView = PhotonView.Find(equip_id);
                    if (equipView != null)
                    {
                        Equipment equip = equipView.GetComponent<Equipment>();
                        if (equip.IsInit)
                        {
                            equip.GetWithoutPick(NetId);
                            yield break;
                        }
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }

        #region 足球关卡（足球表演关卡跳转前） 拖拽[commonly常驻皮球] ，常驻皮球生效在Hero的攻击，如果只给怪物则无效
        /// <summary>
        /// Needs the football reference to be set.
        /// </summary>
        public void KickBall()
        {
            football.HeroKickBall();
        }
        #endregion

        public void RebornPVP(int rebornHp = 0)
        {
            photonView.RPC("RpcRebornPVP", RpcTarget.All, rebornHp);
        }

        /// <summary>
        /// Resets base stats on every client: HP is rebornHp, or random in [initial_hp_min,
        /// initial_hp_max) when rebornHp is 0 or less. It then revives like RpcReborn without the
        /// HP share, and ends with SetBodyColliderHideTime(4) unless the owner found the hero
        /// already alive.
        /// </summary>
        [PunRPC]
        protected void RpcRebornPVP(int rebornHp)
        {
            if (rebornHp <= 0)
            {
                basicAttribute.HP = UnityEngine.Random.Range(initial_hp_min, initial_hp_max);
            }
            else
            {
                basicAttribute.HP = rebornHp;
            }
            basicAttribute.Attack = initial_attack;
            basicAttribute.Defence = initial_defence;
            this.initPropertiesInspector();
            this.rectifyPropertiesInspector();
            if (IsOwner)
            {
                if (IsAlive)
                {
                    return;
                }
                IsAlive = true;
                isDie = false;
                AnimatorSpeedFactor = 1;
                isCanGameOver = true;

                m_isCalculHardValue = true;
                SetIsCanBeAttacked(true);

                m_NoumenonTransform.GetComponent<Collider2D>().enabled = true;

                BoxCollider2D shadow_collider = m_shadowTransform.GetComponent<BoxCollider2D>();
                Vector2 shadow_vec = shadow_collider.size * 0.5f;
                if (shadow_vec.x < 1.43f)
                {
                    shadow_vec.x = 1.43f;
                }
                if (shadow_vec.y < 0.385f)
                {
                    shadow_vec.y = 0.385f;
                }
                shadow_collider.size = shadow_vec;
                anim.Revive();
            }
            else
            {
                IsAlive = true;
                isDie = false;
                isCanGameOver = true;

                m_isCalculHardValue = true;
                SetIsCanBeAttacked(true);

                m_NoumenonTransform.GetComponent<Collider2D>().enabled = true;

                BoxCollider2D shadow_collider = m_shadowTransform.GetComponent<BoxCollider2D>();
                Vector2 shadow_vec = shadow_collider.size * 0.5f;
                if (shadow_vec.x < 1.43f)
                {
                    shadow_vec.x = 1.43f;
                }
                if (shadow_vec.y < 0.385f)
                {
                    shadow_vec.y = 0.385f;
                }
                shadow_collider.size = shadow_vec;
            }
            SetBodyColliderHideTime(4);
        }

        /// <summary>
        /// The master creates fresh equipment: no weapon empties the hands on all clients. The
        /// clients then find the weapon and armor, and after the last RPC the ready flag is set.
        /// </summary>
        public void PVPModeRebornChangeEquip()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            Equipment weapon = ddSystem.pvpMgr.pvpMode.CreateCharacterInitEquipment(Equipment.EquipType.WEAPON);
            if (null == weapon)
            {
                photonView.RPC("EmptyHandRPC", RpcTarget.All);
            }
            else
            {
                photonView.RPC("RpcFindInitEquip", RpcTarget.All, weapon.NetId);
            }
            Equipment armor = ddSystem.pvpMgr.pvpMode.CreateCharacterInitEquipment(Equipment.EquipType.ARMOR);
            photonView.RPC("RpcFindInitEquip", RpcTarget.All, armor.NetId);

            photonView.RPC("RpcPVPGetWeaponOver", RpcTarget.All);
        }

        public bool IsPVPGetWeaponOver
        {
            get;
            set;
        }
        [PunRPC]
        protected void RpcPVPGetWeaponOver()
        {
            StartCoroutine(DelayPVPGetWeaponOver());
        }

        /// <summary>
        /// Waits 0.5 s after the equipment RPCs before flagging the equipment as ready.
        /// </summary>
        IEnumerator DelayPVPGetWeaponOver()
        {
            yield return new WaitForSeconds(0.5f);
            IsPVPGetWeaponOver = true;
        }

        [PunRPC]
        protected void EmptyHandRPC()
        {
            EmptyHand();
        }

        private bool isResetHp;
        /// <summary>
        /// Runs once per hero through isResetHp. With curhp 0 or less HP is filled to the new max
        /// before the rectify; otherwise the rectify runs first and curhp is set afterwards.
        /// </summary>
        public void ReSetHp(int newhp, int curhp = 0)
        {
            if (isResetHp)
            {
                return;
            }
            isResetHp = true;
            Debug.LogWarning("ReSetHp " + newhp + " " + curhp);
            basicAttribute.HP = newhp;
            propertiesInspector.maxHp = basicAttribute.HP;
            if (curhp <= 0)
            {
                propertiesInspector.CurrentHp = propertiesInspector.maxHp;
                rectifyPropertiesInspector();
            }
            else
            {
                rectifyPropertiesInspector();
                propertiesInspector.CurrentHp = curhp;
            }
        }

        /// <summary>
        /// No dash while in the cocoon.
        /// </summary>
        protected override void UpdateDashFront()
        {
            if (isCocoon)
            {
                return;
            }

            base.UpdateDashFront();
        }

        /// <summary>
        /// Heroes in the demon, animal or werewolf form always sync position.
        /// </summary>
        public override bool IsCanSyncPos()
        {
            if (isDemon || isAnimal || isWolf)
            {
                return true;
            }

            return base.IsCanSyncPos();
        }

        /// <summary>
        /// Does nothing in the air or when dead.
        /// </summary>
        public void ToIdleState()
        {
            if (!m_isJumping)
            {
                if (IsAlive)
                {
                    anim.idle();
                }
            }
        }
        
        /// <summary>
        /// Plays move for a number of frames based on the gap to the synced position, distance /
        /// MoveSpeed * 2 * 60, capped at 30, then idle. For example, 0.5 away at speed 5 gives 12
        /// frames.
        /// </summary>
        private IEnumerator DelayToIdleState()
        {
            Entity.EstimateSpeedData old_data = GetOldestStoredNetworkPosition();
            if (old_data != null)
            {
                float distance = MyMath.DistanceYHalf(this.transform.position, entity_state.ent_pos);
                int wait_frame = (int)Mathf.Ceil((distance / MoveSpeed) * 2 * 60);
                if (wait_frame > 30)
                {
                    wait_frame = 30;
                }
                while (wait_frame-- > 0)
                {
                    anim.move();
                    yield return new WaitForEndOfFrame();
                }
            }
            if (!m_isJumping)
            {
                if (IsAlive)
                {
                    anim.idle();
                }
            }
        }

        /// <summary>
        /// Up or down above 0.4 tilts the dash. With a facing of 1 it becomes (1, ±1) normalized,
        /// about (0.71, ±0.71).
        /// </summary>
        [DoNotRenameAttribute]
        private void EvtChangeDashDirBaseOnInput()
        {
            if (inputDirValue.up > 0.4f)
            {
                dash_dir = new Vector2(getDir(), 1).normalized;
            }
            else if (inputDirValue.down > 0.4f)
            {
                dash_dir = new Vector2(getDir(), -1).normalized;
            }
        }

        /// <summary>
        /// The stage can change only when the hero is alive, not in cocoon, wolf or animal form,
        /// and moving or idle.
        /// </summary>
        public bool IsCanChangeStage()
        {
            if (isCocoon || isWolf || isAnimal || !IsAlive)
            {
                return false;
            }
            return anim.isMoving() || anim.IsIdle();
        }

        protected override void ToNextStageOver()
        {
            base.ToNextStageOver();
            HideTips();
        }

        /// <summary>
        /// Lowers base HP by maxHp * LastFlyEndInertia_time, rounded down, then rectifies.
        /// </summary>
        public void DecreaseLife()
        {
            Debug.Log("DecreaseLife");
            int value = (int)Mathf.Floor(propertiesInspector.maxHp * LastFlyEndInertia_time);
            this.basicAttribute.HP = this.basicAttribute.HP - value;
            this.rectifyPropertiesInspector();
        }

        /// <summary>
        /// Adds a full maxHp to base HP, then rectifies.
        /// </summary>
        public void IncreaseLife()
        {
            Debug.Log("IncreaseLife");
            int value = (int)Mathf.Floor(propertiesInspector.maxHp * 1f);
            this.basicAttribute.HP = this.basicAttribute.HP + value;
            this.rectifyPropertiesInspector();
        }

        /// <summary>
        /// Bad-potion resistance is set to 0 only around the use so the potion applies in full. Two
        /// frames later the potion is detached and kept across scene loads.
        /// </summary>
        public Potion UsePotionDaily(Potion.PotionType p_type)
        {
            int savedResistPercent = badPotionResistPercent;
            badPotionResistPercent = 0;
            Potion p = ddSystem.potionMgr.GetPotionCloneByType(p_type);
            p.Owner = this;
            int seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            p.UseItem(seed);
            badPotionResistPercent = savedResistPercent;
            StartCoroutine(DelaySetPotionParent_Process(p));
            return p;
        }

        private IEnumerator DelaySetPotionParent_Process(Potion p)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            p.transform.parent = null;
            DontDestroyOnLoad(p.gameObject);
        }

        public void IncurableDisease()
        {
            if (incurableDiseaseCoroutine == null)
            {
                incurableDiseaseCoroutine = StartCoroutine(IncurableDiseaseIEnum());
            }
        }

        /// <summary>
        /// Every 2 s, while the hero is attackable and alive and above half max HP, deals 1 damage
        /// with a small knockback. At max 100, HP 51 is hit and HP 50 is not.
        /// </summary>
        private IEnumerator IncurableDiseaseIEnum()
        {
            while (true)
            {
                if ((bool)m_isCanBeAttacked && IsAlive)
                {
                    int curHp = this.propertiesInspector.CurrentHp;
                    int limitHp = (int)(this.propertiesInspector.maxHp * 0.5f);
                    if (curHp > limitHp)
                    {
                        this.BeAttackedByDebuff(1, Debuff.DebuffType.None);
                        this.HardValueHandle(0, 0, new Vector3(-getDir(), 0, 0), 0.2f, 10, 0.8f);
                    }
                }
                yield return new WaitForSeconds(2);
            }
        }

        public void MPSurplus()
        {
            if (mpSurplusCoroutine == null)
            {
                mpSurplusCoroutine = StartCoroutine(MPSurplusIEnum());
            }
        }

        /// <summary>
        /// Every 5 s takes 3% of max HP rounded up, leaving at least 1 HP. For example, max 100
        /// takes 3, but at HP 2 it takes only 1.
        /// </summary>
        private IEnumerator MPSurplusIEnum()
        {
            while (true)
            {
                if ((bool)m_isCanBeAttacked && IsAlive)
                {
                    int curHp = this.propertiesInspector.CurrentHp;
                    int maxHp = this.propertiesInspector.maxHp;
                    if (curHp > 1)
                    {
                        int subHp = (int)Mathf.Ceil(maxHp * 0.03f);
                        if ((curHp - subHp) < 1)
                        {//至少等于一滴血
                            subHp = curHp - 1;
                        }
                        if (subHp > 0)
                        {
                            this.BeAttackedByDebuff(subHp, Debuff.DebuffType.None);
                            this.HardValueHandle(0, 0, new Vector3(-getDir(), 0, 0), 0.2f, 10, 0.8f);

                        }
                    }
                }
                yield return new WaitForSeconds(5);
            }
        }

        /// <summary>
        /// A chest hit dealing current plus white HP minus one as a critical with hard value 100,
        /// pushing the hero away from the chest.
        /// </summary>
        public void ChestCollideDaily(Collider2D chest_collider)
        {
            AttackInfo attackInfo = new AttackInfo();
            Chest chest = chest_collider.attachedRigidbody.GetComponent<Chest>();
            if (chest == null)
            { return; }
            int dir = 1;
            if (base.transform.position.x < chest.transform.position.x)
            {
                dir = -1;
            }
            Vector3 dir_vec = new Vector3(dir, 0, 0);
            attackInfo.origin_damage = this.propertiesInspector.CurrentHp + this.propertiesInspector.WhiteHp - 1;
            attackInfo.hard_value = 100;
            attackInfo.isCritial = true;
            attackInfo.attacker = chest.transform;
            attackInfo.injurer = this.transform;
            attackInfo.isCanBeAttacked = true;
            attackInfo.real_damage = attackInfo.origin_damage;
            attackInfo.attack_dir = dir > 0 ? DIR.RIGHT : DIR.LEFT;
            attackInfo.isFlyingObj = false;
            this.BeAttacked(attackInfo, dir, true);
            this.HardValueHandle(100, dir, dir_vec, 0.5f, 0, 0.8f);
        }

        /// <summary>
        /// Stopping either drain loop refills HP. With the bloodthirsty curse task active, max HP
        /// doubles, HP fills and attack halves, rounded up.
        /// </summary>
        public void StopDailyTask()
        {
            bool isAnyCownDown = false;
            if (incurableDiseaseCoroutine != null)
            {
                StopCoroutine(incurableDiseaseCoroutine);
                incurableDiseaseCoroutine = null;
                isAnyCownDown = true;
            }
            if (mpSurplusCoroutine != null)
            {
                StopCoroutine(mpSurplusCoroutine);
                mpSurplusCoroutine = null;
                isAnyCownDown = true;
            }
            if (isAnyCownDown)
            {
                ///恢复玩家状态
                this.propertiesInspector.CurrentHp = this.propertiesInspector.maxHp;
                this.rectifyPropertiesInspector();
            }
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.BloodthirstyCurse))
            {
                this.propertiesInspector.maxHp = (int)Mathf.Ceil(this.propertiesInspector.maxHp * 2);
                this.propertiesInspector.CurrentHp = this.propertiesInspector.maxHp;
                this.propertiesInspector.attack = (int)Mathf.Ceil(this.propertiesInspector.attack * 0.5f);
            }
            this.rectifyPropertiesInspector();
        }

        /// <summary>
        /// Shows the free-buy marker only while free buying is on and the focused ground item is
        /// for sale and not picked up. The marker is created once under the tip transform.
        /// </summary>
        public void UpdateCheckFreeBuy()
        {
            if (!IsFreeToBuy)
            {
                if (freeToBuyTipObj != null && freeToBuyTipObj.activeSelf == true)
                {
                    freeToBuyTipObj.SetActive(false);
                }
                return;
            }

            bool isShowTip = false;
            if (m_focusItemOnGround != null)
            {
                if (!m_focusItemOnGround.isPickup)
                {
                    if (m_focusItemOnGround.IsForSale)
                    {
                        isShowTip = true;
                    }
                }
            }

            if (isShowTip)
            {
                if (freeToBuyTipObj == null)
                {
                    freeToBuyTipObj = GameObject.Instantiate(ddSystem.prefabsNotInNet.FreeToBuyTip_prefab);
                    freeToBuyTipObj.transform.parent = tip.transform;
                    freeToBuyTipObj.transform.localScale = Vector3.one;
                    freeToBuyTipObj.transform.localRotation = Quaternion.identity;
                    freeToBuyTipObj.transform.localPosition = new Vector3(0, -1f, -0.1f);
                    FreeToBuyTipObj free = freeToBuyTipObj.GetComponent<FreeToBuyTipObj>();
                    free.character = this.transform;

                    Vector3 new_vec = free.transform.localScale;
                    Vector3 normal_vec = free.transform.localScale;

                    new_vec.x = -1 * 1;

                    free.normal_vec = normal_vec;
                    free.turn_vec = new_vec;
                }

                if (freeToBuyTipObj != null && freeToBuyTipObj.activeSelf == false)
                {
                    freeToBuyTipObj.SetActive(true);
                }
            }
            else
            {
                if (freeToBuyTipObj != null && freeToBuyTipObj.activeSelf == true)
                {
                    freeToBuyTipObj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A language change rebuilds the voice-line list in online PVE and interrupts any talk so
        /// its text can restart.
        /// </summary>
        public override void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.GameLanguageChange)
            {
                if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && GameSettingMgr.singleton.gameMode == GameMode.PVE)
                {
                    InstantiateDialogList();
                }
                InterruptTalking();
            }
        }

        public override void ClearSelfFromSub()
        {
            GameLanguageChangeSub.GetInstance()?.removeObserver(this);
        }

        /// <summary>
        /// Stops the heartbeat loop and removes this hero from the shared list.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ddSystem.audioMgr.stopSoundEffect(AudioCategory.character_heartbeat.ToString());
            //remove from ddSystem
            if (ddSystem != null)
            {
                ddSystem.heros.Remove(this);
            }
        }

        #region LocalSave

        /// <summary>
        /// Object references are saved as scene paths, and unset ones are omitted. Value fields are
        /// saved under their field names, and RestoreState reads the same keys. Vector2 fields are
        /// stored as Vector3.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            if (m_focusItemOnGround)
                saveDict.SetAttribute("m_focusItemOnGround", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(m_focusItemOnGround.gameObject)));
            if (focusStageWay)
                saveDict.SetAttribute("focusStageWay", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(focusStageWay.gameObject)));
            if (m_focusLockedGate)
                saveDict.SetAttribute("m_focusLockedGate", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(m_focusLockedGate.gameObject)));
            if (m_focusNpc)
                saveDict.SetAttribute("m_focusNpc", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(m_focusNpc.gameObject)));
            if (oldFocusNpc)
                saveDict.SetAttribute("oldFocusNpc", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(oldFocusNpc.gameObject)));
            if (m_focusSceneItem)
                saveDict.SetAttribute("m_focusSceneItem", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(m_focusSceneItem.gameObject)));
            saveDict.SetAttribute("talkNpcCountDown", talkNpcCountDown);
            saveDict.SetAttribute("isPlayHeartbeat", isPlayHeartbeat);
            saveDict.SetAttribute("other_input", other_input);
            saveDict.SetAttribute("attackIntervalTimer", attackIntervalTimer);
            saveDict.SetAttribute("isIgnoreInput", isIgnoreInput);
            saveDict.SetAttribute("isShowProperties", isShowProperties);
            saveDict.SetAttribute("isCanUseSpearSpAtk", isCanUseSpearSpAtk);
            saveDict.SetAttribute("isCalculSpearDir", isCalculSpearDir);
            saveDict.SetAttribute("isTHW_SP_ATK_Normal", isTHW_SP_ATK_Normal);
            saveDict.SetAttribute("isHadBowDash", isHadBowDash);
            saveDict.SetAttribute("isCalculBowDir", isCalculBowDir);
            saveDict.SetAttribute("isCanUseGunSpAtk", isCanUseGunSpAtk);
            saveDict.SetAttribute("isHadStaffDash", isHadStaffDash);
            saveDict.SetAttribute("isCanUseStaffSpAtk", isCanUseStaffSpAtk);
            saveDict.SetAttribute("isCalculStaffDir", isCalculStaffDir);
            saveDict.SetAttribute("isCanDoSHWCounterAttack", isCanDoSHWCounterAttack);
            saveDict.SetAttribute("isCanShiedAfterCounterAttack", isCanShiedAfterCounterAttack);
            saveDict.SetAttribute("SHW_SP_ATK_timer", SHW_SP_ATK_timer);
            saveDict.SetAttribute("back2defenceIdle_times", back2defenceIdle_times);
            saveDict.SetAttribute("thw_charge_turn_timer", thw_charge_turn_timer);
            saveDict.SetAttribute("hero_disorientation", hero_disorientation);
            saveDict.SetAttribute("hero_move_timer", hero_move_timer);
            saveDict.SetAttribute("hero_moving", hero_moving);
            saveDict.SetAttribute("running_smoke_timer", running_smoke_timer);
            saveDict.SetAttribute("isRun", isRun);
            saveDict.SetAttribute("isInertia", isInertia);
            saveDict.SetAttribute("inertia_factor", (Vector3)inertia_factor);
            saveDict.SetAttribute("slip_diff", (Vector3)slip_diff);
            saveDict.SetAttribute("isNeedShowJumpSmoke", isNeedShowJumpSmoke);
            if (vip_card)
                saveDict.SetAttribute("vip_card", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(vip_card.gameObject)));
            if (gold_tooth)
                saveDict.SetAttribute("gold_tooth", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(gold_tooth.gameObject)));
            if (refresher)
                saveDict.SetAttribute("refresher", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(refresher.gameObject)));
            if (mantle)
                saveDict.SetAttribute("mantle", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(mantle.gameObject)));
            if (tipBox)
                saveDict.SetAttribute("tipBox", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(tipBox.gameObject)));
            if (talkingTips)
                saveDict.SetAttribute("talkingTips", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(talkingTips.gameObject)));
            saveDict.SetAttribute("isPressedJump", isPressedJump);
            saveDict.SetAttribute("isWingsTrigger", isWingsTrigger);
            saveDict.SetAttribute("isWingsTriggerEnd", isWingsTriggerEnd);
            saveDict.SetAttribute("m_isJumping", m_isJumping);
            saveDict.SetAttribute("jumpTime", jumpTime);
            saveDict.SetAttribute("jumpTimer", jumpTimer);
            saveDict.SetAttribute("jumpHeight", jumpHeight);
            saveDict.SetAttribute("origin_delta_y", origin_delta_y);
            saveDict.SetAttribute("airMoveSpeed", airMoveSpeed);
            saveDict.SetAttribute("_isTriggerFly", _isTriggerFly);
            saveDict.SetAttribute("_isFlying", _isFlying);
            if (chara_cocoon)
                saveDict.SetAttribute("chara_cocoon", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(chara_cocoon.gameObject)));
            saveDict.SetAttribute("isCocoon", isCocoon);
            if (chara_animal)
                saveDict.SetAttribute("chara_animal", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(chara_animal.gameObject)));
            saveDict.SetAttribute("isAnimal", isAnimal);
            if (chara_werewolf)
                saveDict.SetAttribute("chara_werewolf", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(chara_werewolf.gameObject)));
            saveDict.SetAttribute("isWolf", isWolf);
            if (chara_demon)
                saveDict.SetAttribute("chara_demon", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(chara_demon.gameObject)));
            saveDict.SetAttribute("isDemon", isDemon);
            if (effect_obj)
                saveDict.SetAttribute("effect_obj", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(effect_obj.gameObject)));
            saveDict.SetAttribute("isDie", isDie);
            saveDict.SetAttribute("isCanGameOver", isCanGameOver);
            saveDict.SetAttribute("isShowDialogListUI", isShowDialogListUI);
            saveDict.SetAttribute("isResetHp", isResetHp);
            if (freeToBuyTipObj)
                saveDict.SetAttribute("freeToBuyTipObj", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(freeToBuyTipObj.gameObject)));
            // The key is this hero's scene path, from GetKey.
            saveDict.SetAttribute("key", GetKey());
        }

        /// <summary>
        /// Component references are replaced only when the saved path still finds an object. The
        /// plain GameObject fields take whatever Find returns, null included.
        /// </summary>
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            string m_focusItemOnGroundPath;
            saveDict.TryGetAttribute("m_focusItemOnGround", out m_focusItemOnGroundPath);
            GameObject m_focusItemOnGroundObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(m_focusItemOnGroundPath));
            if (m_focusItemOnGroundObj)
                m_focusItemOnGround = m_focusItemOnGroundObj.GetComponent<Item>();
            string focusStageWayPath;
            saveDict.TryGetAttribute("focusStageWay", out focusStageWayPath);
            GameObject focusStageWayObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(focusStageWayPath));
            if (focusStageWayObj)
                focusStageWay = focusStageWayObj.GetComponent<StageWay>();
            string m_focusLockedGatePath;
            saveDict.TryGetAttribute("m_focusLockedGate", out m_focusLockedGatePath);
            GameObject m_focusLockedGateObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(m_focusLockedGatePath));
            if (m_focusLockedGateObj)
                m_focusLockedGate = m_focusLockedGateObj.GetComponent<Gate>();
            string m_focusNpcPath;
            saveDict.TryGetAttribute("m_focusNpc", out m_focusNpcPath);
            GameObject m_focusNpcObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(m_focusNpcPath));
            if (m_focusNpcObj)
                m_focusNpc = m_focusNpcObj.GetComponent<Npc>();
            string oldFocusNpcPath;
            saveDict.TryGetAttribute("oldFocusNpc", out oldFocusNpcPath);
            GameObject oldFocusNpcObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(oldFocusNpcPath));
            if (oldFocusNpcObj)
                oldFocusNpc = oldFocusNpcObj.GetComponent<Npc>();
            string m_focusSceneItemPath;
            saveDict.TryGetAttribute("m_focusSceneItem", out m_focusSceneItemPath);
            GameObject m_focusSceneItemObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(m_focusSceneItemPath));
            if (m_focusSceneItemObj)
                m_focusSceneItem = m_focusSceneItemObj.GetComponent<SceneItem>();
            saveDict.TryGetAttribute("talkNpcCountDown", out talkNpcCountDown);
            saveDict.TryGetAttribute("isPlayHeartbeat", out isPlayHeartbeat);
            saveDict.TryGetAttribute("other_input", out other_input);
            saveDict.TryGetAttribute("attackIntervalTimer", out attackIntervalTimer);
            saveDict.TryGetAttribute("isIgnoreInput", out isIgnoreInput);
            saveDict.TryGetAttribute("isShowProperties", out isShowProperties);
            saveDict.TryGetAttribute("isCanUseSpearSpAtk", out isCanUseSpearSpAtk);
            saveDict.TryGetAttribute("isCalculSpearDir", out isCalculSpearDir);
            saveDict.TryGetAttribute("isTHW_SP_ATK_Normal", out isTHW_SP_ATK_Normal);
            saveDict.TryGetAttribute("isHadBowDash", out isHadBowDash);
            saveDict.TryGetAttribute("isCalculBowDir", out isCalculBowDir);
            saveDict.TryGetAttribute("isCanUseGunSpAtk", out isCanUseGunSpAtk);
            saveDict.TryGetAttribute("isHadStaffDash", out isHadStaffDash);
            saveDict.TryGetAttribute("isCanUseStaffSpAtk", out isCanUseStaffSpAtk);
            saveDict.TryGetAttribute("isCalculStaffDir", out isCalculStaffDir);
            saveDict.TryGetAttribute("isCanDoSHWCounterAttack", out isCanDoSHWCounterAttack);
            saveDict.TryGetAttribute("SHW_SP_ATK_timer", out SHW_SP_ATK_timer);
            saveDict.TryGetAttribute("back2defenceIdle_times", out back2defenceIdle_times);
            saveDict.TryGetAttribute("thw_charge_turn_timer", out thw_charge_turn_timer);
            saveDict.TryGetAttribute("hero_disorientation", out hero_disorientation);
            saveDict.TryGetAttribute("hero_move_timer", out hero_move_timer);
            saveDict.TryGetAttribute("hero_moving", out hero_moving);
            saveDict.TryGetAttribute("running_smoke_timer", out running_smoke_timer);
            saveDict.TryGetAttribute("isRun", out isRun);
            saveDict.TryGetAttribute("isInertia", out isInertia);
            Vector3 vInertia_factor;
            // The Vector3 is narrowed back to Vector2, dropping z.
            saveDict.TryGetAttribute("inertia_factor", out vInertia_factor);
            inertia_factor = vInertia_factor;
            Vector3 vSlip_diff;
            saveDict.TryGetAttribute("slip_diff", out vSlip_diff);
            slip_diff = vSlip_diff;
            saveDict.TryGetAttribute("isNeedShowJumpSmoke", out isNeedShowJumpSmoke);
            string vip_cardPath;
            saveDict.TryGetAttribute("vip_card", out vip_cardPath);
            GameObject vip_cardObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(vip_cardPath));
            if (vip_cardObj)
                vip_card = vip_cardObj.GetComponent<ShopVIPCard>();
            string gold_toothPath;
            saveDict.TryGetAttribute("gold_tooth", out gold_toothPath);
            GameObject gold_toothObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(gold_toothPath));
            if (gold_toothObj)
                gold_tooth = gold_toothObj.GetComponent<ShopGoldTooth>();
            string refresherPath;
            saveDict.TryGetAttribute("refresher", out refresherPath);
            GameObject refresherObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(refresherPath));
            if (refresherObj)
                refresher = refresherObj.GetComponent<Refresher>();
            string mantlePath;
            saveDict.TryGetAttribute("mantle", out mantlePath);
            GameObject mantleObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(mantlePath));
            if (mantleObj)
                mantle = mantleObj.GetComponent<InvisibleMantle>();
            string tipBoxPath;
            saveDict.TryGetAttribute("tipBox", out tipBoxPath);
            tipBox = GameObject.Find(ND.Utility.ParseFromLudeoNull(tipBoxPath));
            string talkingTipsPath;
            saveDict.TryGetAttribute("talkingTips", out talkingTipsPath);
            talkingTips = GameObject.Find(ND.Utility.ParseFromLudeoNull(talkingTipsPath));
            saveDict.TryGetAttribute("isPressedJump", out isPressedJump);
            saveDict.TryGetAttribute("isWingsTrigger", out isWingsTrigger);
            saveDict.TryGetAttribute("isWingsTriggerEnd", out isWingsTriggerEnd);
            saveDict.TryGetAttribute("m_isJumping", out m_isJumping);
            saveDict.TryGetAttribute("jumpTime", out jumpTime);
            saveDict.TryGetAttribute("jumpTimer", out jumpTimer);
            saveDict.TryGetAttribute("jumpHeight", out jumpHeight);
            saveDict.TryGetAttribute("origin_delta_y", out origin_delta_y);
            saveDict.TryGetAttribute("airMoveSpeed", out airMoveSpeed);
            saveDict.TryGetAttribute("_isTriggerFly", out _isTriggerFly);
            saveDict.TryGetAttribute("_isFlying", out _isFlying);
            string chara_cocoonPath;
            saveDict.TryGetAttribute("chara_cocoon", out chara_cocoonPath);
            GameObject chara_cocoonObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(chara_cocoonPath));
            if (chara_cocoonObj)
                chara_cocoon = chara_cocoonObj.GetComponent<CharacterCocoon>();
            saveDict.TryGetAttribute("isCocoon", out isCocoon);
            string chara_animalPath;
            saveDict.TryGetAttribute("chara_animal", out chara_animalPath);
            GameObject chara_animalObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(chara_animalPath));
            if (chara_animalObj)
                chara_animal = chara_animalObj.GetComponent<CharacterAnimal>();
            saveDict.TryGetAttribute("isAnimal", out isAnimal);
            string chara_werewolfPath;
            saveDict.TryGetAttribute("chara_werewolf", out chara_werewolfPath);
            GameObject chara_werewolfObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(chara_werewolfPath));
            if (chara_werewolfObj)
                chara_werewolf = chara_werewolfObj.GetComponent<CharacterWereWolf>();
            saveDict.TryGetAttribute("isWolf", out isWolf);
            string chara_demonPath;
            saveDict.TryGetAttribute("chara_demon", out chara_demonPath);
            GameObject chara_demonObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(chara_demonPath));
            if (chara_demonObj)
                chara_demon = chara_demonObj.GetComponent<CharacterDemon>();
            saveDict.TryGetAttribute("isDemon", out isDemon);
            string effect_objPath;
            saveDict.TryGetAttribute("effect_obj", out effect_objPath);
            effect_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(effect_objPath));
            saveDict.TryGetAttribute("isDie", out isDie);
            saveDict.TryGetAttribute("isCanGameOver", out isCanGameOver);
            saveDict.TryGetAttribute("isShowDialogListUI", out isShowDialogListUI);
            saveDict.TryGetAttribute("isResetHp", out isResetHp);
            string freeToBuyTipObjPath;
            saveDict.TryGetAttribute("freeToBuyTipObj", out freeToBuyTipObjPath);
            freeToBuyTipObj = GameObject.Find(ND.Utility.ParseFromLudeoNull(freeToBuyTipObjPath));
        }

        /// <summary>
        /// The scene path of this object, through ND.Utility with the given flags.
        /// </summary>
        public override string GetKey()
        {
            return ND.Utility.GetGameObjectPath(gameObject, false, true);
        }

        #endregion
    }

}
