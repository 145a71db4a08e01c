/*
 * Runs a networked player character on top of Creature. It rolls starting stats and equipment from
 * a shared seed. It swaps weapons and armour and rebuilds the animations, attack table and derived
 * stats from them. It turns named actions into a filled-in DamageInfo. Photon RPCs keep
 * knock-downs, skill use, debuffs and weapon transforms consistent between the owner, the master
 * client and remote copies, while Update runs cooldowns, the attackability lock, white-HP decay
 * and the walk into the next stage. Observer callbacks registered in Start and removed in
 * OnDestroy feed skill charging, and SetSaveState and RestoreState write and read the same set of
 * keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using System;
using OPS.Obfuscator.Attribute;
using CodeStage.AntiCheat.ObscuredTypes;
using RandomRange = UnityEngine.Random;
using System.Globalization;

namespace Solvenex
{
    /// <summary>
    /// Besides the Creature behaviour, this class implements Observer through onNotify. Several
    /// branches test `this is Hero` so that only the Hero subclass touches the per-character UI
    /// status panel, which is looked up by the object name set in Awake.
    /// </summary>
    public class HeroBase : Creature, Observer
    {
        /// <summary>
        /// These flags switch in replacement special-action clips. EnableAllWeaponNewSp sets all
        /// three, and replaceWeaponSpClip reads the bow and gun flags whenever a weapon is equipped
        /// or transformed. All three are saved and restored.
        /// </summary>
        public bool isEnableNewTHWSp;
        public bool isEnableNewBowSp;
        public bool isEnableNewGunSp;

        /// <summary>
        /// Static, so each dodge clip is loaded from Resources once and then shared by every hero
        /// instance.
        /// </summary>
        private static AnimationClip _newBowDodgeClip;
        private static AnimationClip _newGunDodgeClip;

        protected float thwChargeStartMoveTime = 0.28f;
        protected float thwChargeMoveFactor = 0.4f;
        /// <summary>
        /// Multiplier that DoAction_spAction2_THW applies to two-handed melee actions ending in
        /// spAction3. A value of 1 leaves the computed damage unchanged.
        /// </summary>
        protected float thwChargeDamageFactor = 1f;

        protected float bowDodgeAtkInterval = 2.5f;
        protected float bowDodgeAtkTimer = 0.0f;
        protected bool isBowDodging = false;

        /// <summary>
        /// FIFO of placed gunpowder skill objects kept by RecordGunPowder. The oldest ones are told
        /// to disappear once the count reaches maxGunPowderCount.
        /// </summary>
        protected Queue<Skill_GunPowder> gunPowders = new Queue<Skill_GunPowder>();
        protected int maxGunPowderCount = 5;

        // 角色着色相关


        protected BeAttackedColorSystem.BeAttackedColorBean colorBean;

        /// <summary>
        /// Exposes the per-hero tint state created in Start. CanNotBeAttacked drives its alpha for
        /// blinking, and equipment changes re-initialise it against the new sprites.
        /// </summary>
        public BeAttackedColorSystem.BeAttackedColorBean ColorBean
        {
            get
            {
                return colorBean;
            }
        }


        // anim
        protected int _spMoveHash = Animator.StringToHash("sp_move");

        public HeroAnim anim{get;protected set;}

        // appearance
        protected HumanAppearance appearance;

        /// <summary>
        /// Launcher for projectile-style attacks. The DoAction helpers write its prefab and
        /// distance for actions that fire something, and DoAction resets fly_angle to 0 on every
        /// call.
        /// </summary>
        protected Extra_DamageObject extraDamageObject;

        //initial properties
        public int initial_hp_min;
        /// <summary>
        /// born rolls HP from initial_hp_min inclusive up to this value exclusive, using integer
        /// Random.Range.
        /// </summary>
        public int initial_hp_max;
        /// <summary>
        /// Copied into the basic attribute in born. In PVP, born adds 10 to this field first.
        /// </summary>
        public int initial_attack;
        public int initial_defence;
        /// <summary>
        /// Base cooldown reduction in percent. rectifyPropertiesInspector starts CD_Reduction from
        /// this value before adding the equipment bonuses.
        /// </summary>
        [NonSerialized]
        public int base_cd_reduction = 0;    //技能CD减少
        /// <summary>
        /// Backing store of CD_Reduction, held as an ObscuredInt. It is written through the
        /// setter's clamp of 40, except when RestoreState assigns the saved value directly.
        /// </summary>
        private ObscuredInt cd_reduction_secret;

        protected float whiteHpReduceValue = 1f;
        /// <summary>
        /// Countdown for white-HP decay in Update. Each time it passes below zero, the owner
        /// removes 1 white HP and re-arms the countdown at 3 seconds.
        /// </summary>
        protected float whiteHpReduceTimer;

        /// <summary>
        /// Multiplier on the frame time fed to skill cooldown. Update caps it at 3, so a value of 5
        /// cools at the same rate as 3.
        /// </summary>
        [NonSerialized]
        public float CDTimeFactor = 1f;

        [NonSerialized]
        public bool isHadSoulPotion = false;

        /// <summary>
        /// When set, heavy armour gives a move speed of 4.2 instead of 3.8, both in GetArmorSpeed
        /// and in ResetHardValueByArmor.
        /// </summary>
        [NonSerialized]
        public bool isProHeavyArmour = false;    //帝国重装甲士角色享有便宜+慢

        [NonSerialized]
        public int supply_heal_add_value = 0;    //补给药水

        [NonSerialized]
        public float actPropsDamageFactor = 1.0f;    //主动道具消耗伤害buff

        /// <summary>
        /// Percentage compared with a 0..99 roll when the master client picks a starting weapon in
        /// born.
        /// </summary>
        [NonSerialized]
        public int getImperialWeaponProb = 0;    //获得帝国武器概率,

        [NonSerialized]
        public int badPotionResistPercent = 0;

        /// <summary>
        /// Set through IsFreeToBuy, whose setter broadcasts by RPC when run on the master client.
        /// RpcSetIsFreeToBuy writes this field directly, so receiving the broadcast does not
        /// broadcast again.
        /// </summary>
        bool isFreeToBuy = false;

        /// <summary>
        /// DebuffTrigger looks up these resistance components for burned, freezing and poisoned
        /// debuffs. A null entry means that debuff type triggers nothing here.
        /// </summary>
        [NonSerialized]
        public SourceOfResistance burnedResistance;

        [NonSerialized]
        public SourceOfResistance freezingResistance;

        [NonSerialized]
        public SourceOfResistance poisonedResistance;
		
        [NonSerialized]
        public bool isHadWeathltyPotion = false;		//怪猎食物

        [NonSerialized]
        public bool isCarnivores = false;		//食肉

        /// <summary>
        /// SetSaveState saves item references like this one as scene paths, and RestoreState looks
        /// them up again with GameObject.Find.
        /// </summary>
        [NonSerialized]
        public Scabbard scabbard;

        [NonSerialized]
        public DemonWings demonWings;

        bool m_isTitanStompTrigger;
        [NonSerialized]
        public TitanStomp titanStomp;

        bool isCanBornOtherChest;
        [NonSerialized]
        public FourLeafClover fourLeafClover;

        /// <summary>
        /// Set by an item and consumed by the next ordinary attack in DoAction_Props. That attack
        /// then deals 1.2 times damage with a critical of 100.
        /// </summary>
        bool isGainDemonStrength;    //是否获得魔力，攻击高伤害与特效
        /// <summary>
        /// Queue of pending imbue elements. imbueWeapon appends to it, and each ordinary attack
        /// consumes the first entry.
        /// </summary>
        [NonSerialized]
        public List<WeaponImbue.WeaponImbueType> imbueTypes;    // 需要附魔的类型
        /// <summary>
        /// True while imbueTypes may hold entries to spend. DoAction_ImbueElement clears it when
        /// the list empties, and ChangeWeapon clears both the flag and the list.
        /// </summary>
        bool isImbueElement; // 是否附魔元素

        /// <summary>
        /// When set, Lie skips its short wait before the hero can be hit again. CanNotBeAttacked
        /// also fast-forwards the animator during its first half second.
        /// </summary>
        [NonSerialized]
        public bool isTumbler = false;		//是否开启不koudie

        [NonSerialized]
        public MagicScabbardOfDagger.MagicScabbardType magicScabbardType;

        [NonSerialized]
        public bool isEmergencyMedicalKit = false;		//急救包

        [NonSerialized]
        public bool isChainOfSpirit = false;		//灵魂链

        [NonSerialized]
        public bool isSoulsGem = false;		//灵魂宝石

        [NonSerialized]
        public bool isSoulsGem_damage = false;		//灵魂宝石伤害

        /// <summary>
        /// Proof items whose TriggerEffect runs at the end of every rectifyPropertiesInspector,
        /// after the base stats have been rebuilt.
        /// </summary>
        [NonSerialized]
        public ProofOfTheHero isHeroProof = null;

        [NonSerialized]
        public ProofOfTheHero isZealotProof = null;

        float _lastUsedSkillTime = 0.0f;
        /// <summary>
        /// Positive while the hero is in combat. Dealing or taking hits resets it to
        /// skillConbatInterval and Update counts it down. Update passes `skillCombatTimer &gt; 0`
        /// to the skill's cooldown update.
        /// </summary>
        float skillCombatTimer = 0.0f;    //战斗状态计时器(skill的充能)
        const float skillConbatInterval = 2.0f;  //战斗状态时间间隔

        /// <summary>
        /// Armed when an action's info is fetched and disarmed by the first matching
        /// CharacterAttack notification. An action therefore adds attack-based skill charge once,
        /// however many targets it hits.
        /// </summary>
        bool isCanChargeAttackValue = false;

        /// <summary>
        /// Seconds during which SetIsCanBeAttacked(true) is refused. Update counts it down and
        /// re-enables attackability when it reaches zero.
        /// </summary>
        float m_isCanBeAttackedLockTimer = 0f;

        /// <summary>
        /// When set, Lie extends the invincibility window by the measured network delay.
        /// </summary>
        bool isNeedLieMoreTime = false;

        /// <summary>
        /// BeAttacked records and clears this hero attacker using a 5-second window between hero
        /// hits.
        /// </summary>
        protected Transform lastAttackHero;
        protected float lastBeAttackedByHeroTime;

        /// <summary>
        /// Adaptive cadence for clearing the move-blocking flags in Update. Each check that finds
        /// movement blocked adds one second to the interval, each free check removes one, and the
        /// interval never drops below 1.
        /// </summary>
        float reset_moveCollide_timer = 1f;
        float reset_moveCollide_interval = 1f;
        /// <summary>
        /// Base invincibility time after getting up, used in PVE. Other game modes use 1.3 in Lie
        /// and 1.2 in CanNotBeAttacked instead.
        /// </summary>
        float invincible_interval = 1.7f;

        /// <summary>
        /// Set once by ReSetWithoutEquipment. Afterwards rectifyPropertiesInspector stops adding
        /// equipment HP, attack and defence, though critical and cooldown bonuses from equipment
        /// still apply.
        /// </summary>
        bool noEquipmentReset;

        [NonSerialized]
        public bool isDefenseByShield;

        [NonSerialized]
        public bool isCanCounterAttack;

        /// <summary>
        /// Extends the base Photon stream with the hero's move speed. The write and read order must
        /// match exactly, so any new field has to go at the same position in both branches.
        /// </summary>
        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonSerializeView(stream, info);
            try
            {
                // Awake wrapped entity_state as a HeroStatePun, so this cast relies on Awake
                // having run. An exception is logged, and whatever the base call already sent or
                // read stays.
                HeroStatePun CurStatePun = (HeroStatePun)entity_state;
                if (stream.IsWriting)
                {
                    // 权限段发送状态到其他客户端

                    stream.SendNext(CurStatePun.hero_move_speed);
                }
                else
                {
                    // 非权限端接受来自权限端的状态update

                    CurStatePun.hero_move_speed = (float)stream.ReceiveNext();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Replicates a debuff to remote copies. The owner returns early because it applies its own
        /// debuffs locally.
        /// </summary>
        [PunRPC]
        protected void RpcOtherGetDebuff(Debuff.DebuffType debuff_type, int damage, float duration, float interval)
        {
            if (IsOwner)
            {
                return;
            }
            GetDebuff(debuff_type, damage, duration, interval, null);
        }

        /// <summary>
        /// Owner-side check. If no child carrying the debuff's name exists under the body
        /// transform, only the client that asked is told to end its copy.
        /// </summary>
        [PunRPC]
        protected void RpcCheckOwnerIsHadDebuff(Debuff.DebuffType debuff_type, PhotonMessageInfo info)
        {
            if (!IsOwner)
            {
                return;
            }

            string debuffName = ddSystem.debuffMgr.GetDebuffName(debuff_type);
            if (NoumenonTransform.Find(debuffName) == null)
            {
                base.photonView.RPC("OnwerWithoutDebuffAndDestroySlef", info.Sender, debuff_type);
            }
        }

        /// <summary>
        /// Runs on the client that asked, and ends its local debuff object of that type if one is
        /// still attached.
        /// </summary>
        [PunRPC]
        protected void OnwerWithoutDebuffAndDestroySlef(Debuff.DebuffType debuff_type)
        {
            string debuffName = ddSystem.debuffMgr.GetDebuffName(debuff_type);
            if (NoumenonTransform.Find(debuffName) != null)
            {
                NoumenonTransform.Find(debuffName).GetComponent<Debuff>().debuffOver();
            }
        }

        /// <summary>
        /// Starts DelayReborn. The actual check runs on the master client only.
        /// </summary>
        public void RebornWhenSomePlayerLeave()
        {
            StartCoroutine(DelayReborn());
        }

        /// <summary>
        /// Waits a frame, then lets only the master client continue. After 4 more seconds, a hero
        /// with neither weapon nor armour has isBorn cleared, so born runs its full equipment and
        /// stat setup again.
        /// </summary>
        IEnumerator DelayReborn()
        {
            yield return new WaitForEndOfFrame();

            if (!PhotonNetwork.IsMasterClient)
            {
                yield break;
            }

            yield return new WaitForSeconds(4f);

            if (Weapon == null && Armor == null)
            {
                isBorn = false;
                born();
            }
        }

        /// <summary>
        /// Returns at once if already born, and also until every client has finished loading the
        /// scene, so callers may call it again later.
        /// </summary>
        public override void born()
        {
            if (isBorn)
            {
                return;
            }
			
			if(!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }

            base.born();

            // 装备相关
            UnityEngine.Random.State tempSeed = UnityEngine.Random.state;
            // Spawn data attached to the network instantiation. A Hero seeds from its sync_seed
            // and other subclasses from Sync_Seed, so every client can reproduce the same rolls.
            HeroToken token = new HeroToken((object[])base.photonView.InstantiationData);
            if (GameSettingMgr.singleton.gameMode == GameMode.PVE)
            {
                // Only the master client picks starting equipment. It announces each piece to all
                // clients by NetId through RpcFindInitEquip.
                if (PhotonNetwork.IsMasterClient)
                {
                    if (this is Hero)
                    {
                        RandomRange.InitState(token.sync_seed);
                    }
                    else
                    {
                        RandomRange.InitState(Sync_Seed);
                    }

                    // Inside PVE, sessions in PVP mode get no starting equipment.
                    if (!ddSystem.pvpMgr.getIsPVPMode)
                    {

                        // Roll in 0..99 compared with getImperialWeaponProb. For example, a
                        // probability of 30 takes the first branch for rolls 0 to 29.
                        int rand = RandomRange.Range(0, 100);

                        if (Weapon == null)
                        {
                            if (rand < getImperialWeaponProb)
                            {
							
                                rand = RandomRange.Range(0, initialWeaponList.Count);
                                Equipment weapon = ddSystem.equipMgr.getEquipmentCloneAndInit(initialWeaponList[rand]);
                                base.photonView.RPC("RpcFindInitEquip",  RpcTarget.All, weapon.NetId);
                            }
                            else
                            {
                                rand = RandomRange.Range(0, initialWeaponList.Count);
                                Equipment weapon = ddSystem.equipMgr.getEquipmentCloneAndInit(initialWeaponList[rand]);
                                base.photonView.RPC("RpcFindInitEquip", RpcTarget.All, weapon.NetId);
                            }
                        }

                        // The armour index is drawn even when armour is already set, so the number
                        // of random draws is the same either way.
                        rand = RandomRange.Range(0, initialArmorList.Count);

                        if (Armor == null)
                        {
                            Equipment armor = ddSystem.equipMgr.getEquipmentCloneAndInit(initialArmorList[rand]);
                            base.photonView.RPC("RpcFindInitEquip", RpcTarget.All, armor.NetId);
                        }
                    }
                }
            }

            // pvp
            if (ddSystem.pvpMgr.getIsPVPMode)
            {
                // Each completed born in PVP raises the stored attack by 10 before it is copied
                // into the stats.
                initial_attack += 10;
            }

            // 属性值
            if (this is Hero)
            {
                // Reseeding with the same seed before the HP roll lets every client, not just the
                // master, compute the same HP, whatever equipment draws happened above.
                RandomRange.InitState(token.sync_seed);
            }
            else
            {
                RandomRange.InitState(Sync_Seed);
            }

            // Integer Range excludes the maximum. With min 100 and max 120 the HP is 100 to 119,
            // and equal min and max give exactly min.
            basicAttribute.HP = RandomRange.Range(initial_hp_min, initial_hp_max);
            basicAttribute.Attack = initial_attack;
            basicAttribute.Defence = initial_defence;

            // Copies the base attributes into the properties inspector and fills current HP to the
            // maximum.
            initPropertiesInspector();
            // Restores the generator state saved before seeding, so the fixed seed does not alter
            // random sequences used elsewhere.
            UnityEngine.Random.state = tempSeed;
        }

        /// <summary>
        /// Runs the base death handling and death animation, then pauses the ND manager's session.
        /// When that manager has a profile string, the session is also ended. The animator speed
        /// factor is reset to 1.
        /// </summary>
        public override void die()
        {
            base.die();
            anim.die();

            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PauseLudeoEvent);

            if(ND.LudeoManager.Instance?.ProfileString != null)
            {
                ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.EndLudeoEvent);
            }

            AnimatorSpeedFactor = 1f;
        }

        protected override void Awake()
        {
            base.Awake();

            // Object names act as identity keys. The UI status lookups and the observer handlers
            // compare against this name, so in multiplayer it includes the Photon view ID.
            if (GameSettingMgr.singleton.gameType == GameType.SingelPlayer)
            {
                transform.name = "character";
            }
            else
            {
                transform.name = "character_" + base.photonView.ViewID;
            }

            // Wraps the base state so that OnPhotonSerializeView can also carry hero_move_speed.
            entity_state = new HeroStatePun((CreatureStatePun)entity_state);

            Debug.LogWarning("Hero Awake " + name);
        }

        /// <summary>
        /// Collects sibling components, creates the colour bean and attack table if absent, and
        /// subscribes to the kill, attack and be-attacked subjects. ClearSelfFromSub undoes these
        /// subscriptions on destroy.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            m_creatureType = CreatureType.Player;

            appearance = GetComponent<HumanAppearance>();
            anim = GetComponent<HeroAnim>();
            extraDamageObject = GetComponent<Extra_DamageObject>();

            if(colorBean == null)
            {
                colorBean = new BeAttackedColorSystem.BeAttackedColorBean();
            }

            if(m_attacks == null)
            {
                m_attacks = new Dictionary<string, ActionInfo>();
            }

            m_isFellDown = false;

            EnemyKilledSub.getSingleton().addObserver(this);
            CharacterAttackSub.GetInstance().addObserver(this);
            CharacterBeAttackedSub.GetInstance().addObserver(this);
        }

        // unity life cycle
        protected override void Update()
        {
            if (reset_moveCollide_timer > 0)
            {
                reset_moveCollide_timer -= Time.deltaTime;
            }
            else
            {
                // Trace with an interval of 1: a blocked check sets the timer to 1 and the
                // interval to 2; the next, free check sets the timer to 2 and the interval back to
                // 1.
                reset_moveCollide_timer = reset_moveCollide_interval;
                if (moveHandler.isBlock())
                {
                    reset_moveCollide_interval++;
                }
                else
                {
                    reset_moveCollide_interval--;
                }
                if (reset_moveCollide_interval < 1)
                {
                    reset_moveCollide_interval = 1;
                }
                // When all four directions are blocked, the next check comes after 0.5 seconds
                // instead of the full interval.
                if (!moveHandler.canDown && !moveHandler.canUp && !moveHandler.canLeft && !moveHandler.canRight)
                {
                    reset_moveCollide_timer = 0.5f;
                }
                // Clears the blocked flags so the next check sees only fresh collisions.
                moveHandler.resetBlock();
            }

            base.Update();

            // Counts down every frame with no floor. Only its sign matters to the cooldown update.
            skillCombatTimer -= Time.deltaTime;

            // Cooldown advances only while the skill is not ready.
            if (null != m_skill && !m_skill.IsCanUsed)
            {
                float factor = CDTimeFactor;

                if (factor >= 3)
                {
                        factor = 3;
                }

                // Passes scaled frame time and whether the hero is in combat. For example,
                // CDTimeFactor 1.5 at 60 fps feeds 0.025 seconds per frame.
                m_skill.UpdateCoolingTime(Time.deltaTime * factor, skillCombatTimer > 0);

                if (this is Hero && UIMgr.Instance.gameUI != null)
                {
                    UIMgr.Instance.gameUI.GetCharacterStatus(this.name).UpdateSkillCD(m_skill.CurChargeValue / m_skill.MaxChargeValue);
                }
            }

            if (update_to_next_stage)
            {
                UpdateToNextStage();
            }

            // CanBeAttacked相关变量和函数
            if (m_isCanBeAttackedLockTimer > 0)
            {
                m_isCanBeAttackedLockTimer -= Time.deltaTime;

                // Reaching zero releases the lock and restores attackability through
                // SetIsCanBeAttacked, which now accepts it.
                if (m_isCanBeAttackedLockTimer <= 0)
                {
                    m_isCanBeAttackedLockTimer = 0f;
                    SetIsCanBeAttacked(true);
                }
            }

            // Only the owner decays white HP. The first decrement comes as soon as the timer goes
            // negative, so 5 white HP are gone after about 12 seconds.
            if (IsOwner)
            {
                whiteHpReduceTimer -= Time.deltaTime;
                if (whiteHpReduceTimer < 0 && this.propertiesInspector.WhiteHp > 0)
                {
                    whiteHpReduceTimer = 3f;//每3s
                    this.propertiesInspector.WhiteHp -= 1;//反弹伤害消耗
                }
		    }
        }

        // 攻击事件处理
        public event Action onAtkCollided;
        /// <summary>
        /// Raises onAtkCollided for any subscribers, and does nothing when none are attached.
        /// </summary>
        protected virtual void attackCollided()
        {
            if (null != onAtkCollided)
            {
                onAtkCollided();
            }
        }

        // 碰撞逻辑
		public override bool IsCanSyncPos()
        {
            // No position sync while the animator shows a knock-down that the hero's own state has
            // not registered, or while idle or reviving.
            if (!IsFellDown && anim.IsFellDown())
                return false;
            return !anim.IsIdle() && !anim.IsRevive();
        }

        // 驱动动作的接口
        public override void ToMoveAnim()
        {
            anim.move();
        }

        public override void ToIdleAnim()
        {
            anim.SyncToIdle();
        }

        public override bool IsInIdle()
        {
            return anim.IsIdle();
        }

        public int CD_Reduction
        {
            get
            {
                return this.cd_reduction_secret;
            }

            // Clamps to at most 40. If a skill is equipped, it also sets the charge factor to (100
            // - value) / 100: 25 gives 0.75, and 55 is stored as 40, giving 0.6. Values under 40,
            // negatives included, pass unchanged.
            set
            {
                int tmpValue = value;
                if (value >= 40)
                {
                    tmpValue = 40;
                }
                if (m_skill != null)
                {
                    m_skill.ChargeFactor = (100 - tmpValue) / 100.0f;
                }

                cd_reduction_secret = tmpValue;
            }
        }

        /// <summary>
        /// On the master client, setting this also broadcasts to every client, and each client
        /// writes the field through RpcSetIsFreeToBuy. On other clients the setter changes only the
        /// local copy.
        /// </summary>
        public bool IsFreeToBuy
        {
            get
            {
                return isFreeToBuy;
            }
            set
            {
                isFreeToBuy = value;
                if (PhotonNetwork.IsMasterClient)
			    {   
				    photonView.RPC("RpcSetIsFreeToBuy", RpcTarget.All, value);
			    }
            }
        }

        [PunRPC]
        protected void RpcSetIsFreeToBuy(bool isFreeToBuy)
        {
            this.isFreeToBuy = isFreeToBuy;
        }

        public bool IsTitanStompTrigger
        {
            get
            {
                return m_isTitanStompTrigger;
            }
            set
            {
                m_isTitanStompTrigger = value;
            }
        }

        public bool IsCanBornOtherChest
        {
            get
            {
                return isCanBornOtherChest;
            }
            set
            {
                isCanBornOtherChest = value;
            }
        }

        public bool IsGainDemonStrength
        {
            get
            {
                return isGainDemonStrength;
            }
            set
            {
                isGainDemonStrength = value;
            }
        }

        public bool IsImbueElement
        {
            get
            {
                return isImbueElement;
            }
            set
            {
                isImbueElement = value;
            }
        }

        /// <summary>
        /// Passes damage to the first other hero in ddSystem.heros within 8 units by DistanceYHalf,
        /// so list order decides when several qualify. The amount is real_damage / 0.7 times
        /// FloatDefautTime, truncated to int. It is applied as a Confused debuff hit only when the
        /// target's current HP exceeds that amount.
        /// </summary>
        public void OtherTriggerChainOfSpirit(int real_damage)
        {
            HeroBase hero = this;
            HeroBase attackTarget = null;
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                var temp_hero = ddSystem.heros[i];
                if (temp_hero != null && temp_hero != hero && MyMath.DistanceYHalf(temp_hero.transform.position, transform.position) < 8)
                {
                    attackTarget = temp_hero;

                    break;
                }
            }

            if (attackTarget != null)
            {
                int healHp = (int)(real_damage / 0.7f * FloatDefautTime);
                if (attackTarget.propertiesInspector.CurrentHp > healHp)
                {
                    attackTarget.BeAttackedByDebuff(healHp, Debuff.DebuffType.Confused);
                }
            }
        }

        /// <summary>
        /// Master-only consistency check. If the skill animation is playing while the skill still
        /// reports ready, every client is told the skill was spent.
        /// </summary>
        public void CheckIsHadUseSkill()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (anim.IsDoingSkill() && m_skill.IsCanUsed)
            {
                base.photonView.RPC("RpcHadUseSkill", RpcTarget.All);
            }
        }
		
		/// <summary>
		/// Local attempt to use the skill: the skill must exist and be charged, and the animator
		/// must accept the skill state. On success other clients only crossfade their animation;
		/// the charge itself is spent separately through RpcHadUseSkill.
		/// </summary>
		public bool UseSkill()
        {
            // The action is reported before the checks, so it is reported even when the skill
            // cannot be used.
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerSkill);

            if(null != m_skill && m_skill.IsCanUsed && anim.skill())
            {
                base.photonView.RPC("RpcUseSkill", RpcTarget.Others);

                _lastUsedSkillTime = Time.realtimeSinceStartup;
                return true;
            }
            return false;
        }

        [PunRPC]
        protected void RpcUseSkill()
        {
            // Crossfades remote copies into the skill state, using LastFlyEndInertia_time as the
            // transition duration.
            anim.animator.CrossFade("skill", LastFlyEndInertia_time);
        }

        /// <summary>
        /// Spends the charge on every client and resets the Hero's UI bar to empty.
        /// </summary>
        [PunRPC]
        protected void RpcHadUseSkill()
        {
            if (m_skill != null)
            {
                m_skill.UsedSkill();
            }

            if (this is Hero && UIMgr.Instance.gameUI != null)
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(this.name).UpdateSkillCD(0);
            }
        }

        /// <summary>
        /// Owner-only entry point that broadcasts RpcHadUseSkill to all clients, the sender
        /// included.
        /// </summary>
        [DoNotRename]
        public void hadUsedSkill()
        {
            if (!IsOwner)
            {
                return;
            }
            base.photonView.RPC("RpcHadUseSkill", RpcTarget.All);
        }

        // CanBeAttacked相关
        public float CanBeAtackedLockTimer
        {
            get
            {
                return m_isCanBeAttackedLockTimer;
            }
            set
            {
                // The lock can only be extended. A value below the remaining time is ignored, so
                // overlapping locks of 2 and 1 seconds end after 2.
                if (value > m_isCanBeAttackedLockTimer)
                {
                    m_isCanBeAttackedLockTimer = value;
                }
            }
        }

        /// <summary>
        /// Disabling always takes effect. Enabling waits until the lock timer has expired, after
        /// which Update re-enables it.
        /// </summary>
        public override void SetIsCanBeAttacked(bool isCan)
        {
            if (isCan)
            {
                if (m_isCanBeAttackedLockTimer <= 0)
                {
                    this.m_isCanBeAttacked = true;
                }
            }
            else
            {
                this.m_isCanBeAttacked = false;
            }
        }

        /// <summary>
        /// Bypasses the lock: clears the timer and makes the hero attackable at once.
        /// </summary>
        public void SetCanBeAttacked_Force()
        {
            m_isCanBeAttackedLockTimer = 0f;
            this.m_isCanBeAttacked = true;
        }
        // CanBeAttacked相关

        public override void HardValueHandle(int hardValue, float backDis, Vector3 fellDownDir,
            float fellDownDis, int fellDownDamage = 10, float fellDownHeight = 0.8f)
        {
            // Hits that arrive while hard-value processing is off, such as during a knock-down or
            // an action flagged isNotCalculHardValue, change nothing here.
            if (this.m_isCalculHardValue == false)
            {
                return;
            }

            m_isBeAttacked = false;
            if (IsAlive)
            {
                // Alive with a positive hard value: the base and the hero's calculation decide
                // whether the hit causes a knock-down. If it does, the fly parameters are sent to
                // other clients so their copies fly the same arc.
                if (hardValue > 0 && this.m_isCalculHardValue)
                {
                    base.HardValueHandle(hardValue, backDis, fellDownDir, fellDownDis, fellDownDamage, fellDownHeight);

                    HardValueCalculate(hardValue, backDis,
                        fellDownDir, fellDownDis, fellDownDamage, fellDownHeight);

                    if (m_isFellDown)
                    {
                        this.photonView.RPC("RpcFellDown", RpcTarget.Others,
                             this.flyDir, this.m_flyDis, hardValue,
                            this.flyHeight, this.flyTime);
                    }
                }
                else
                {
                    // A zero hard value does not stagger; an upright hero plays the jumping
                    // reaction instead.
                    if (!m_isFellDown)
                    {
                        ToJumping();
                    }
                }
            }
            else
            {
                // A dead hero gets a knock-down unless already down. Weak hits of hard value 1 or
                // less fly only 0.4 units.
                if (hardValue <= 1)
                {
                    fellDownDis = 0.4f;
                }

                FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
                if (m_isFellDown)
                {
                    this.photonView.RPC("RpcFellDown", RpcTarget.Others,
                         this.flyDir, this.m_flyDis, hardValue,
                        this.flyHeight, this.flyTime);
                }
            }
        }

        /// <summary>
        /// Ignored when already down. Otherwise starts the knock-down and disables hard-value
        /// processing and attackability until Lie restores them. isDead 0 marks the lying state
        /// that RestoreState checks later.
        /// </summary>
        protected override void FellDown(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
        {
            if (m_isFellDown)
            {
                Debug.LogWarning("can't felldown");
                return;
            }

            base.FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);

            m_isCalculHardValue = false;
            SetIsCanBeAttacked(false);
            m_isFellDown = true;
            this.isFlyEndInertia = false;
            flyTimer = 0f;
            touchWall = false;
            anim.SetIntParament("isDead", 0);
            anim.fellDown();
        }

        /// <summary>
        /// PVP knock-down received over the network. If already airborne, a new direction and
        /// height are applied only while flyDir.x &gt; 0, and the arc continues from the current
        /// height. On the ground, any slide is stopped and a normal knock-down starts.
        /// </summary>
        [PunRPC]
        public void RpcFellDownPVP(Vector3 fellDownDir, float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
        {
            m_hardValueAddUp_fellDown = 0;
            m_hardValueAddUp_beAttacked = 0;

            // owner在击飞状态受击
            if (m_isFellDown)
            {
                if (flyDir.x > 0)//1.9.5修改
                {
                    this.flyDir = fellDownDir;
                    this.m_flyDis = fellDownDis;

                    if (getDir() * flyDir.x > 0)
                    {
                        moveHandler.needTurn = true;
                    }

                    this.flyHeight = fellDownHeight;

                    // The distance is divided by mass. In PVP, a scaled distance of 10 or more
                    // multiplies the base speed by (d - 1) / 4 + 1, so d = 13 flies at 4 times
                    // base speed. It also lengthens the flight time with height and doubles the
                    // horizontal direction.
                    fellDownDis /= mass_base;
                    if (fellDownDis >= 10 && ddSystem.pvpMgr.getIsPVPMode)
                    {
                        flySpeed = flySpeedBase * ((fellDownDis - 1) / 4 + 1);
                        flyTime = flyTimeBase * (((flyHeight + startFellDownDeltaY - bodyHeight) - flyHeightBase) / 5 + 1) * 1.2f;
                        flyDir.x *= 2;
                    }

                    temp_flySpeed = flySpeed;
                    // Maps the current height back onto the sine arc so the flight continues
                    // smoothly. At the start height asin(0) gives 0; at the full flyHeight asin(1)
                    // gives flyTime / 2, the peak.
                    this.flyTimer = Mathf.Asin((m_NoumenonTransform.localPosition.y - startFellDownDeltaY) / this.flyHeight) * this.flyTime / Mathf.PI;
                }
            }
            else
            {
                StopFlyEndInertia(); //击飞中被击飞停止滑行
                FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
            }
        }

        /// <summary>
        /// Asked of the owner by a client that shows a knock-down. If the owner is standing, it
        /// replies with its current animator state.
        /// </summary>
        [PunRPC]
        protected void RpcCheckOwnerIsFellDown()
        {
            if (IsOwner && !m_isFellDown)
            {
                photonView.RPC("RpcOwnerIsNotFellDown", RpcTarget.Others, ((HeroStatePun)entity_state).animator_cur_state);
            }
        }

        /// <summary>
        /// Corrects a remote copy that believes the hero is down. It resets sync lerping, restores
        /// hit processing and the alive-or-dead isDead value, lowers the body to at most bodyHeight
        /// + LastFlyEndInertia_time, and jumps to the owner's animator state.
        /// </summary>
        [PunRPC]
        protected void RpcOwnerIsNotFellDown(int cur_anim_hash)
        {
            this.ResetSyncPosTimer = 0f;
            this.SyncPosLerpFactor_Increasing_Duration = 1f;

            m_isFellDown = false;
            this.isFlyEndInertia = false;
            m_isCalculHardValue = true;
            anim.SetIntParament("isDead", IsAlive ? 1 : 2);

            // 是属于被击飞还是滚翻，通过位置和滚翻高度的判断
            Vector3 pos = m_NoumenonTransform.localPosition;
            if (pos.y > bodyHeight + LastFlyEndInertia_time)
            {
                pos.y = bodyHeight + LastFlyEndInertia_time;
            }
            m_NoumenonTransform.localPosition = pos;

            SetIsCanBeAttacked(true);

            m_Animator.Play(cur_anim_hash, 0);
        }

        /// <summary>
        /// Applies the owner's knock-down, then overwrites the local fly parameters with the
        /// owner's values, flight time included, so both copies follow the same arc. Hit counters
        /// are cleared so earlier hits do not carry into the next stagger.
        /// </summary>
        [PunRPC]
        protected void RpcFellDown(Vector3 fellDownDir, float fellDownDis, int hardValue,
            float fellDownHeight, float felldownTime)
        {
            this.FellDown(fellDownDir, fellDownDis, hardValue, fellDownHeight);
            this.flyHeight = fellDownHeight;
            this.m_flyDis = fellDownDis;
            this.flyDir = fellDownDir;
            this.flyTime = felldownTime;

            beAttackedTimes = 0;
            frame_hardValuePair.Clear();
        }

        /// <summary>
        /// After landing, Lie runs the get-up sequence as a coroutine.
        /// </summary>
        protected override void LieOnGround()
        {
            base.LieOnGround();

            StartCoroutine(Lie());
        }

        protected override void DieOnGround()
        {
            base.DieOnGround();
            StartCoroutine(DieDelay());
        }

        /// <summary>
        /// Get-up sequence. It grants an invincibility window by hiding the body collider, unless
        /// the PVP mode allows hits on the ground. It waits briefly unless tumbling, then restores
        /// hit processing, attackability and isDead. Finally it snaps the body to standing height
        /// and starts the blinking.
        /// </summary>
        IEnumerator Lie()
        {
            bool isCanBeAttackedOnGround = false;
            //改包括帝王龙吼的无敌时间
            if (ddSystem.pvpMgr.getIsPVPMode && ddSystem.pvpMgr.pvpMode.isCanBeAttackedOnGround)
            {
                isCanBeAttackedOnGround = true;
             }

            float temp_invincible_interval = this.invincible_interval;
            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                temp_invincible_interval = 1.3f;
            }

            // Delay in seconds from two millisecond pings: 80 ms and 120 ms give 0.2 s. It is
            // added to the window when isNeedLieMoreTime is set, and to the pre-get-up wait unless
            // tumbling.
            float internet_delay = (SelfPing + PhotonNetwork.GetPing()) / 1000.0f;
            if (isNeedLieMoreTime)
            {
                temp_invincible_interval += internet_delay;
            }

            if (!isCanBeAttackedOnGround)
            {
                // 常态的无敌时间
                this.SetBodyColliderHideTime(temp_invincible_interval);
            }

            // 滚翻无等待时间
            if (!isTumbler)
            {
                // With 0.2 s of delay, this waits 0.4 s before the hero can be hit again.
                yield return new WaitForSeconds(0.2f + internet_delay);
            }

            m_isCalculHardValue = true;
            SetIsCanBeAttacked(true);
            this.anim.SetIntParament("isDead", IsAlive ? 1 : 2);

            Vector3 try_pos = m_NoumenonTransform.localPosition;
            try_pos.y = bodyHeight;
            m_NoumenonTransform.localPosition = try_pos;

            if (!isCanBeAttackedOnGround)
            {
                StartCanNotBeAttacked(false);
            }
        }

        public void StartCanNotBeAttacked(bool isShowWhenDead = false)
        {
            StartCoroutine(CanNotBeAttacked(isShowWhenDead));
        }

        /// <summary>
        /// Blinks the sprites: alpha 0.18 for 0.06 s, then full alpha for 0.25 s, repeating. The
        /// loop lasts 1.7 s in PVE or 1.2 s elsewhere, then restores the colours. Dying ends it
        /// early unless isShowWhenDead is set.
        /// </summary>
        protected IEnumerator CanNotBeAttacked(bool isShowWhenDead)
        {
            float invincible_timer = 0f;

            float showAlpha = 0.18f;
            float change_timer = 0;
            bool isHide = true;

            colorBean.SetSpriteRendererAlpha_Hero(showAlpha);

            float temp_invincible_interval = this.invincible_interval;
            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                temp_invincible_interval = 1.2f;
            }

            while (invincible_timer <= temp_invincible_interval)
            {
                invincible_timer += Time.deltaTime;

                change_timer += Time.deltaTime;

                if (!isHide && change_timer >= 0.25f)
                {
                    showAlpha = 0.18f;
                    isHide = true;
                    change_timer = 0;
                    colorBean.SetSpriteRendererAlpha_Hero(showAlpha);
                }
                else if (isHide && change_timer >= 0.06f)
                {
                    showAlpha = 1f;
                    isHide = false;
                    change_timer = 0;
                    colorBean.SetSpriteRendererAlpha_Hero(showAlpha);
                }

                if (!IsAlive && !isShowWhenDead)
                {
                    break;
                }

                // Tumbling heroes get an extra animator step per frame during the first 0.5 s, so
                // the get-up plays at roughly double speed.
                if (isTumbler && invincible_timer <= 0.5f)
                {
                    anim.animator.Update(Time.deltaTime);
                }
                yield return new WaitForEndOfFrame();
            }

            colorBean.RecoverSpriteRendererColor_Hero();
        }

        /// <summary>
        /// Restores colours, logging the exception instead of propagating it if the colour bean
        /// fails.
        /// </summary>
        void RecoverAllSpriteRendererColor()
        {
            try
            {
                colorBean.RecoverSpriteRendererColor_Hero();
            }
            catch (Exception ex)
            {
                Debug.LogError("hero base : " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Waits floatTime after the body reaches the ground, sets isDead to 1 or 2 from IsAlive,
        /// then runs the death sequence.
        /// </summary>
        IEnumerator DieDelay()
        {
            yield return new WaitForSeconds(floatTime);
            anim.SetIntParament("isDead", IsAlive ? 1 : 2);
            die();
        }

        protected override void RpcBeAttackDie(Vector3 fellDownDir,
            float fellDownDis, int hardValue, float fellDownHeight = 0.8f)
        {
            base.RpcBeAttackDie(fellDownDir, fellDownDis, hardValue, fellDownHeight);
        }

        public override void BeAttacked()
        {
            base.BeAttacked();
            anim.beAttacked(beAttackedTimes);
        }

        public override bool IsInBeAttackedAnim()
        {
            return anim.IsBeAttacked();
        }

        /// <summary>
        /// Besides the base damage handling, tracks the recent hero attacker. A hero hit sets
        /// lastAttackHero only if it is the very first or lands within 5 seconds of the previous
        /// hero hit, and a 5-second gap clears it first. Trace: hero hits at 10 s and 12 s keep the
        /// attacker; a hit at 18 s clears it, and is recorded only by a further hit before 23 s.
        /// </summary>
        public override int BeAttacked(AttackInfo atk_info, float back_dis, bool isCalculDamage)
        {
            var realHp = base.BeAttacked(atk_info, back_dis, isCalculDamage);

            // Real time is used, so time-scale changes do not stretch the 5-second window.
            float cur_time = Time.realtimeSinceStartup;

            if (lastBeAttackedByHeroTime > 0 && cur_time - lastBeAttackedByHeroTime >= 5)
                lastAttackHero = null;

            if (lastAttacker != null && ((bool)lastAttacker.GetComponent<Hero>()))
            {
                Hero otherHero = lastAttacker.GetComponent<Hero>();
                if (lastBeAttackedByHeroTime <= 0)
                {
                    lastBeAttackedByHeroTime = cur_time;
                }
                if (cur_time - lastBeAttackedByHeroTime < 5)
                {
                    lastAttackHero = lastAttacker;
                }
                lastBeAttackedByHeroTime = cur_time;
            }
            return realHp;
        }

        /// <summary>
        /// Routes a triggered debuff to the matching resistance component. Other debuff types and
        /// missing resistances are ignored.
        /// </summary>
        public override void DebuffTrigger(Debuff debuff)
        {
            switch (debuff.getInfo().debuffType)
            {
                case Debuff.DebuffType.Burned:
                    if (null != burnedResistance)
                    {
                        burnedResistance.Trigger(debuff);
                    }
                    break;
                case Debuff.DebuffType.Freezing:
                    if (null != freezingResistance)
                    {
                        freezingResistance.Trigger(debuff);
                    }
                    break;
                case Debuff.DebuffType.Poisoned:
                    if (null != poisonedResistance)
                    {
                        poisonedResistance.Trigger(debuff);
                    }
                    break;
            }
        }

        // weapon changer
        [NonSerialized]
        public WeaponImbue weaponImbue_lHand;
        [NonSerialized]
        public WeaponImbue weaponImbue_rHand;

        /// <summary>
        /// Needs at least one imbue hand, otherwise nothing is queued. Each call lights the type on
        /// every present hand and appends it, so two calls queue two charges that the next two
        /// ordinary attacks spend in order.
        /// </summary>
        public void imbueWeapon(WeaponImbue.WeaponImbueType type)
        {
            if (weaponImbue_lHand == null && weaponImbue_rHand == null)
            {
                return;
            }
            isImbueElement = true;

            if (weaponImbue_lHand != null)
            {
                weaponImbue_lHand.WeaponImbueOn(type);
            }
            if (weaponImbue_rHand != null)
            {
                weaponImbue_rHand.WeaponImbueOn(type);
            }

            if (imbueTypes == null)
            {
                imbueTypes = new List<WeaponImbue.WeaponImbueType>();
            }

            imbueTypes.Add(type);
        }

        protected Equipment m_Weapon;	// 需要RPC同步给其他用户
        public Equipment Weapon
        {
            get { return m_Weapon; }

            // Work happens only when the reference changes: the new weapon's Photon view is handed
            // to this hero's owner. Assigning null stores null without any transfer.
            protected set
            {
                if (m_Weapon != value)
                {
                    m_Weapon = value;
                    if (this.photonView ? .Owner != null)
                    {
                        Weapon ? .photonView ? .TransferOwnership(this.photonView ? .Owner);
                    }
                }
            }
        }

        /// <summary>
        /// Action table keyed by the names of the ActionInfo children under the weapon category.
        /// getActionInfoForWeapon and EmptyHand rebuild it.
        /// </summary>
        protected Dictionary<string, ActionInfo> m_attacks;
        public Dictionary<string, ActionInfo> AttackInfoList
        {
            get
            {
                return m_attacks;
            }
        }

        /// <summary>
        /// Skill action taken from the equipped weapon. It is null when the weapon has none or the
        /// hero is empty-handed.
        /// </summary>
        protected ActionInfo m_skill;
        public ActionInfo Skill
        {
            get
            {
                return m_skill;
            }
        }

        /// <summary>
        /// Names the master client picks from in born. It must not be empty when a starting weapon
        /// is picked, or the index lookup throws.
        /// </summary>
        public List<string> initialWeaponList;

        public virtual void EnableAllWeaponNewSp()
        {
            isEnableNewBowSp = true;
            isEnableNewGunSp = true;
            isEnableNewTHWSp = true;

            replaceWeaponSpClip();
        }

        /// <summary>
        /// Equips newWeapon and returns the previous one, or null. newWeapon must not be null;
        /// EmptyHand covers unequipping. getActionInfoForWeapon must run before the stat rebuild,
        /// so that CD_Reduction reaches the new skill's charge factor.
        /// </summary>
        public virtual Equipment ChangeWeapon(Equipment newWeapon)
        {
            Equipment oldWeapon = null;
            if (Weapon != null)
            {
                oldWeapon = Weapon;
            }
            Weapon = newWeapon;

            //MECANIM: control idle
            Animator m = GetComponent<Animator>();
            // Play followed by Update(0) applies the idle state within this frame.
            m.Play("idle", 0, 0.0f);
            m.Update(0.0f);
            // Pending imbue charges belong to the old weapon and are dropped.
            isImbueElement = false;
            if (imbueTypes != null)
            {
                imbueTypes.Clear();
            }
            // equipment effect
            replaceWeaponSprite();

            // property
            getActionInfoForWeapon();

            replaceWeaponSpClip();

            rectifyPropertiesInspector();

            if (m_skill != null)
            {
                // Back-dates the last-use time by the current charge value.
                _lastUsedSkillTime = Time.realtimeSinceStartup - m_skill.CurChargeValue; // 维持状态
            }

            return oldWeapon;
        }

        // 变更武器ActionInfo
        void getActionInfoForWeapon()
        {
            // Without a weapon nothing is rebuilt; EmptyHand handles the empty case.
            if (null == m_Weapon)
            {
                return;
            }

            Equipment.EquipCategory cat_index = m_Weapon.category;

            // The category enum name must match a child of the action manager, whose own children
            // are the ActionInfo objects for that weapon type.
            Transform cat_transform = ddSystem.actionMgr.transform.Find(cat_index.ToString());

            // Each hero gets its own instance of the override controller, so the ChangeStateClip
            // calls here and in replaceWeaponSpClip alter only this hero's copy.
            AnimatorOverrideController animater = Instantiate<AnimatorOverrideController>(cat_transform.GetComponent<CategoryInfo>().ovrdCtrl);
            GetComponent<Animator>().runtimeAnimatorController = animater;

            m_attacks.Clear();//这个赋值必须放在实例化新的actionInfo前面，才不会被覆盖掉
            for (var i = 0; i < cat_transform.childCount; ++i)
            {
                var child = cat_transform.GetChild(i);
                // Child names become keys, so two children with the same name make Dictionary.Add
                // throw.
                m_attacks.Add(child.name, child.GetComponent<ActionInfo>());
            }

            m_skill = null;
            // A skill name that is empty or a single space means no skill. Otherwise the weapon
            // itself must carry the ActionInfo, and its clip replaces the animator's skill state.
            if (" " != m_Weapon.skill
                && "" != m_Weapon.skill)
            {
                ActionInfo tmp_actionInfo = m_Weapon.GetComponent<ActionInfo>();
                if (null != tmp_actionInfo)
                {
                    m_skill = tmp_actionInfo;
                    anim.ChangeStateClip("skill", tmp_actionInfo.anim_clip);

                    if (this is Hero)
                    {
                        UIMgr.Instance.gameUI.GetCharacterStatus(this.name).ShowSkill(tmp_actionInfo.CurChargeValue / tmp_actionInfo.MaxChargeValue);
                    }
                }
                else
                {
                    Debug.LogError(transform.name + " with error action info");
                }
            }
            else
            {
                // With no skill, the owner's Hero UI shows an empty skill bar.
                if (IsOwner && this is Hero)
                {
                    UIMgr.Instance.gameUI.GetCharacterStatus(this.name).ShowSkill(0);
                }
            }
        }

        /// <summary>
        /// Bow is checked before gun. Unless the weapon is a flagged bow or a flagged gun, the
        /// special-action clip stays as the category controller set it.
        /// </summary>
        void replaceWeaponSpClip()
        {
            if (isEnableNewBowSp && CheckWeaponCategory(Equipment.EquipCategory.Bow))
            {
                if(_newBowDodgeClip == null)
                {
                    _newBowDodgeClip = Resources.Load<AnimationClip>("bow_spAction_dodge");
                }

                anim.ChangeStateClip("specialAction", _newBowDodgeClip);
            }
            else if (isEnableNewGunSp && CheckWeaponCategory(Equipment.EquipCategory.GUN))
            {
                if(_newGunDodgeClip == null)
                {
                    _newGunDodgeClip = Resources.Load<AnimationClip>("gun_spAction_dodge");
                }

                anim.ChangeStateClip("specialAction", _newGunDodgeClip);
            }
        }

        /// <summary>
        /// Requires m_Weapon to be set. Swaps the hand sprites, then resets and re-initialises the
        /// colour bean so tinting and outline data cover the new renderers.
        /// </summary>
        void replaceWeaponSprite()
        {
            appearance.changeWeapon(m_Weapon.main_hand_prefab, m_Weapon.off_hand_prefab);

            ddSystem.beAttackedColorSys.RecoverTargetBeans(transform);
            colorBean.RecoverSpriteRendererColor_Hero();
            colorBean.Init(transform);
            {
                //由于武器更换，所以描边shader修正失效，修正一次
                Outline outline = this.GetComponentInChildren<Outline>();
                if (outline != null)
                {
                    outline.UpdateOutLineData();
                }
            }
        }

        protected virtual void InitBornEquip(int equip_id) { }

        [PunRPC]
        protected void RpcFindInitEquip(int equip_id)
        {
            StartCoroutine(FindInitWeaponEquip(equip_id));
        }

        /// <summary>
        /// Waits two physics steps, then polls every physics step, with no time limit, until the
        /// Photon view with equip_id exists on this client. It then hands the id to InitBornEquip.
        /// </summary>
        IEnumerator FindInitWeaponEquip(int equip_id)
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            while (true)
            {
                if (null != PhotonView.Find(equip_id))
                {
                    InitBornEquip(equip_id);
                    break;
                }
                else
                {
                    yield return new WaitForFixedUpdate();
                }
            }
        }

        /// <summary>
        /// Discards the current weapon, clears the skill and loads the EMPTY_HAND category
        /// controller and action table. Stats are then rebuilt without weapon bonuses.
        /// </summary>
        public virtual void EmptyHand()
        {
            if (null != m_Weapon)
            {
                m_Weapon.Discard();
            }

            Weapon = null;
            m_skill = null;

            appearance.changeWeapon(null, null);

            // This category name must exist under the action manager, just like the weapon
            // categories.
            Transform empty_hand_cat_transform = ddSystem.actionMgr.transform.Find("EMPTY_HAND");

            AnimatorOverrideController animater = Instantiate<AnimatorOverrideController>(empty_hand_cat_transform.GetComponent<CategoryInfo>().ovrdCtrl);
            GetComponent<Animator>().runtimeAnimatorController = animater;
            m_attacks.Clear();
            for (var i = 0; i < empty_hand_cat_transform.childCount; ++i)
            {
                var child = empty_hand_cat_transform.GetChild(i);
                m_attacks.Add(child.name, child.GetComponent<ActionInfo>());
            }

            rectifyPropertiesInspector();
        }

        protected Equipment m_Armor;
        public Equipment Armor
        {
            get
            {
                return m_Armor;
            }
        }

        public List<string> initialArmorList;

        /// <summary>
        /// Equips newArmor and returns the previous armour. Null is allowed; the sprites are then
        /// left as they were. Hard values and move speed are recomputed, the stats are rebuilt,
        /// colours are restored and the portrait is refreshed.
        /// </summary>
        public virtual Equipment ChangeArmor(Equipment newArmor)
        {
            Equipment oldArmor = m_Armor;
            m_Armor = newArmor;

            //MECANIM: control idle
            Animator m = GetComponent<Animator>();
            m.Play("idle", 0, 0.0f);
            m.Update(0.0f);

            ResetHardValueByArmor();
            replaceArmorSprite();

            rectifyPropertiesInspector();

            colorBean.RecoverSpriteRendererColor_Hero();
            ChangeheadPortrait();

            return oldArmor;
        }

        /// <summary>
        /// Speed table: no armour or LIGHT gives 5, NORMAL 4.5, HEAVY 4.2 with isProHeavyArmour or
        /// 3.8 without, and any other category 4.5. It reads only the armour passed in, not
        /// m_Armor.
        /// </summary>
        public float GetArmorSpeed(Equipment armor)
        {
            float moveSpeed = 5;
            if (null != armor)
            {
                switch (armor.category)
                {
                    case Equipment.EquipCategory.LIGHT:
                        moveSpeed = 5f;
                        break;

                    case Equipment.EquipCategory.NORMAL:
                        moveSpeed = 4.5f;
                        break;

                    case Equipment.EquipCategory.HEAVY:
                        if (isProHeavyArmour)
                        {
                            moveSpeed = 4.2f;
                        }
                        else
                        {
                            moveSpeed = 3.8f;
                        }
                        break;

                    default:
                        moveSpeed = 4.5f;
                        break;
                }
            }
            return moveSpeed;
        }

        /// <summary>
        /// Rebuilds hard values from their bases plus armour bonuses: LIGHT +1/+10, NORMAL +4/+12,
        /// HEAVY +6/+15, any other +1/+10. It also sets MoveSpeed to the same table as
        /// GetArmorSpeed.
        /// </summary>
        public void ResetHardValueByArmor()
        {
            m_beAttackedHardValue = m_beAttackedHardValueBase;
            m_FellDownHardValue = m_fellDownHadValueBase;

            if (null != m_Armor)
            {
                switch (m_Armor.category)
                {
                    case Equipment.EquipCategory.LIGHT:
                        m_beAttackedHardValue++;
                        m_FellDownHardValue += 10;
                        this.MoveSpeed = 5f;
                        break;

                    case Equipment.EquipCategory.NORMAL:
                        m_beAttackedHardValue += 4;
                        m_FellDownHardValue += 12;
                        this.MoveSpeed = 4.5f;
                        break;

                    case Equipment.EquipCategory.HEAVY:
                        m_beAttackedHardValue += 6;
                        m_FellDownHardValue += 15;
                        if (isProHeavyArmour)
                        {
                            this.MoveSpeed = 4.2f;
                        }
                        else
                        {
                            this.MoveSpeed = 3.8f;
                        }
                        break;

                    default:
                        m_beAttackedHardValue++;
                        m_FellDownHardValue += 10;
                        this.MoveSpeed = 4.5f;
                        break;
                }
            }
            else
            {
                this.MoveSpeed = 5f;
            }

            // Each value is scaled and rounded half up. A base of 3 with NORMAL armour gives 7,
            // and a factor of 1.2 then gives floor(8.4 + 0.5) = 8.
            m_beAttackedHardValue = Mathf.FloorToInt(m_beAttackedHardValue * beAttacked_hardValue_factor + 0.5f);
            m_FellDownHardValue = Mathf.FloorToInt(m_FellDownHardValue * fellDown_hardValue_factor + 0.5f);

            // Outside PVE, the PVP mode then applies its own speed rule on top of the armour speed
            // set above.
            if (GameSettingMgr.singleton.gameMode != GameMode.PVE)
            {
                ddSystem.pvpMgr.pvpMode.SetSpeedWithWeaponType(this);
            }
        }

        /// <summary>
        /// With no armour nothing changes. Otherwise the six armour sprites are applied, and colour
        /// and outline data are rebuilt as for weapons.
        /// </summary>
        void replaceArmorSprite()
        {
            if (null != m_Armor)
            {
                appearance.changeArmor(m_Armor.helmet_sprite,
                        m_Armor.clothes_sprite,
                        m_Armor.shoulder_sprite,
                        m_Armor.haircut_sprite,
                        m_Armor.glove_sprite,
                        m_Armor.shoes_sprite
                );

                ddSystem.beAttackedColorSys.RecoverTargetBeans(transform);
                colorBean.RecoverSpriteRendererColor_Hero();
                colorBean.Init(transform);
                {
                    //描边shader修正
                    Outline outline = this.GetComponentInChildren<Outline>();
                    if (outline != null)
                    {
                        outline.UpdateOutLineData();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the UI portrait only if a status panel exists under this name.
        /// </summary>
        protected virtual void ChangeheadPortrait()
        {
            if (UIMgr.Instance.gameUI.IsHadCharacterStatus(this.name))
            {
                UIMgr.Instance.gameUI.GetCharacterStatus(this.name).ChangeheadPortrait();
            }
        }

        public void PickUpRectfyProper()
        {
            rectifyPropertiesInspector();
        }

        public void ResetMoveSpeedFromEquipment()
        {
        }

        protected virtual void ResetMoveSpeedFromEquipment(Equipment old_weapon, Equipment old_armor)
        {
            int move_speed = 0;
            if (null != old_weapon)
            {
                move_speed += old_weapon.getValueForAttrType(Equipment.EquipAttributeType.Speed);
            }

            if (null != old_armor)
            {
                move_speed += old_armor.getValueForAttrType(Equipment.EquipAttributeType.Speed);
            }
        }

        /// <summary>
        /// Starts at full HP: current HP is set to the new maximum.
        /// </summary>
        protected override void initPropertiesInspector()
        {
            base.initPropertiesInspector();
            propertiesInspector.maxHp = basicAttribute.HP;
            propertiesInspector.attack = basicAttribute.Attack;
            propertiesInspector.defence = basicAttribute.Defence;

            propertiesInspector.CurrentHp = propertiesInspector.maxHp;
        }

        /// <summary>
        /// Recomputes the derived stats from base attributes, equipment, bag items and daily-task
        /// modifiers, keeping the hero at the same fraction of max HP. It returns early when there
        /// is no basic attribute or inspector.
        /// </summary>
        protected override void rectifyPropertiesInspector()
        {
            base.rectifyPropertiesInspector();
            if (null == basicAttribute)
            {
                return;
            }
            if (null == propertiesInspector)
            {
                return;
            }

            // Taken before max HP changes: 50 of 100 HP with a new maximum of 150 becomes 75.
            float HpPercent = (float)propertiesInspector.CurrentHp / (float)propertiesInspector.maxHp;

            propertiesInspector.maxHp = basicAttribute.HP;
            propertiesInspector.attack = basicAttribute.Attack;
            propertiesInspector.defence = basicAttribute.Defence;
            propertiesInspector.critical = basicAttribute.Critical;

            ResetHardValueByArmor();
            // Each assignment here goes through the clamping setter. Base 10, weapon 20 and armour
            // 15 give 30, then 45 clamped to 40, and a charge factor of 0.6.
            CD_Reduction = base_cd_reduction;

            int temp_speed = 0;

            if (null != m_Weapon)
            {
                // After ReSetWithoutEquipment, equipment no longer adds HP, attack or defence; bag
                // items still do.
                if (!noEquipmentReset)
                {
                    propertiesInspector.maxHp += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.HP);
                    propertiesInspector.attack += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.ATTACK);
                    propertiesInspector.defence += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE);
                }
                propertiesInspector.critical += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL);
                CD_Reduction += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD);

                temp_speed += m_Weapon.getValueForAttrType(Equipment.EquipAttributeType.Speed);
            }

            if (null != m_Armor)
            {
                if (!noEquipmentReset)
                {
                    propertiesInspector.maxHp += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.HP);
                    propertiesInspector.attack += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.ATTACK);
                    propertiesInspector.defence += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.DEFENCE);
                }
                propertiesInspector.critical += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.CRITICAL);
                CD_Reduction += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.ReductionOfCD);

                temp_speed += m_Armor.getValueForAttrType(Equipment.EquipAttributeType.Speed);
            }

            if(!(ddSystem == null || ddSystem.bagMgr == null))
            {
                propertiesInspector.maxHp += ddSystem.bagMgr.GetValueForAttrType(NetId, Equipment.EquipAttributeType.HP);
                propertiesInspector.attack += ddSystem.bagMgr.GetValueForAttrType(NetId, Equipment.EquipAttributeType.ATTACK);
                propertiesInspector.defence += ddSystem.bagMgr.GetValueForAttrType(NetId, Equipment.EquipAttributeType.DEFENCE);
                propertiesInspector.critical += ddSystem.bagMgr.GetValueForAttrType(NetId, Equipment.EquipAttributeType.CRITICAL);
            }

            // These floors keep each stat at least 1 before the daily-task multipliers, so the
            // later divisions by attack and max HP do not divide by zero.
            if (propertiesInspector.maxHp <= 0)
            {
                propertiesInspector.maxHp = 1;
            }
            if (propertiesInspector.attack <= 0)
            {
                propertiesInspector.attack = 1;
            }
            if (propertiesInspector.defence <= 0)
            {
                propertiesInspector.defence = 1;
            }
           
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.BloodthirstyCurse))
            {
                // Halves max HP rounding up and doubles attack; for example, 151 HP becomes 76.
                propertiesInspector.maxHp = (int)Mathf.Ceil(propertiesInspector.maxHp * 0.5f);
                propertiesInspector.attack = (int)Mathf.Ceil(propertiesInspector.attack * 2);
            }

            propertiesInspector.CurrentHp = Mathf.RoundToInt(propertiesInspector.maxHp * HpPercent);

            // Equipment Speed bonuses are summed and added in tenths: 3 on the weapon and 2 on the
            // armour add 0.5.
            m_baseMoveSpeed += temp_speed / 10f;

            // Item effects and active potions are re-applied after the rebuild, because the
            // rebuild replaced the stats they had modified.
            if(isHeroProof != null)
            {
                isHeroProof.TriggerEffect();
            }

            if(isZealotProof != null)
            {
                isZealotProof.TriggerEffect();
            }
            if (ddSystem != null && ddSystem.bagMgr != null && ddSystem.bagMgr.GetBagSystem(this.NetId) != null)
            ddSystem.bagMgr.GetBagSystem(this.NetId).ReTriggerUsingPotion();
           
            if (this is Hero)
            {
                DailyTaskSacrifice();
            }
        }

        /// <summary>
        /// Sacrifice task: attack rises by twice the missing-HP fraction. Attack 50 at 40 of 100 HP
        /// gains round(50 * 0.6 * 2) = 60, giving 110.
        /// </summary>
        private void DailyTaskSacrifice()
        {
            if (!(this is Hero))
            {
                return;
            }
            //每日任务献祭
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Sacrifice))
            {
                float debuffFactor = (this.propertiesInspector.maxHp - this.propertiesInspector.CurrentHp) * 1.0f / this.propertiesInspector.maxHp;
                this.propertiesInspector.attack += Mathf.RoundToInt(this.propertiesInspector.attack * debuffFactor * 2.0f);
            }
        }

        /// <summary>
        /// One-shot. The first call sets base HP, attack and defence, refills HP and switches off
        /// equipment stat bonuses; later calls do nothing.
        /// </summary>
        public void ReSetWithoutEquipment(int newHp, int newAttack, int newDefence)
        {
            if (noEquipmentReset)
            {
                return;
            }
            noEquipmentReset = true;

            basicAttribute.HP = newHp;
            propertiesInspector.maxHp = basicAttribute.HP;
            propertiesInspector.CurrentHp = propertiesInspector.maxHp;

            basicAttribute.Attack = newAttack;
            propertiesInspector.attack = basicAttribute.Attack;

            basicAttribute.Defence = newDefence;
            propertiesInspector.defence = basicAttribute.Defence;
        }

        public void HeroDoAction(string action_name)
        {
            DoAction(action_name);
        }

        public bool CheckWeaponCategory(Equipment.EquipCategory category)
        {
            if (Weapon != null && Weapon.category == category)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns an action name into a configured attack. It looks up the ActionInfo, fills the
        /// shared DamageInfo, applies item and imbue modifiers and the two-handed charge factor,
        /// starts timed side effects, then notifies listeners that the action ended. An unknown
        /// name stops right after fly_angle is reset.
        /// </summary>
        public void DoAction(string str_temp)
        {
            string action_name = str_temp;

            // 获取acitonInfo
            ActionInfo currActionInfo = null;
            currActionInfo = DoAction_GetActionInfo(action_name);

            // Reset on every call, even when the action is not found.
            extraDamageObject.fly_angle = 0;
            if (null == currActionInfo)
            {
                return;
            }

            // 获取damageInfo
            DamageInfo damageInfo = DoAction_GetDamageInfo(currActionInfo, action_name);

            // 武器属性等
            DoAction_Props(damageInfo, action_name, currActionInfo);

            DoAction_spAction2_THW(damageInfo, action_name);

            // 一些后处理
            DoAction_Process(currActionInfo);

            CharacterDoActionEndSub.GetInstance().DoActionEnd(transform, action_name);
        }

        /// <summary>
        /// Timed side effects last for the action clip's length: immunity to hard value and a
        /// temporary damage factor.
        /// </summary>
        void DoAction_Process(ActionInfo info)
        {
            // 主动道具等影响
            if (info != null && info.anim_clip != null)
            {
                if (info.isNotCalculHardValue)
                {
                    StartCoroutine(NotCalculHardValue_Process(info.anim_clip.length));
                }
                if (info.Damage_Factor != 1.0f)
                {
                    StartCoroutine(ModifyDamageFactor_Process(info.Damage_Factor, info.anim_clip.length));
                }
            }
        }

        /// <summary>
        /// Turns off hard-value processing for the given seconds, so hits in that window do not
        /// stagger, then turns it back on.
        /// </summary>
        protected IEnumerator NotCalculHardValue_Process(float time)
        {
            m_isCalculHardValue = false;

            yield return new WaitForSeconds(time);

            m_isCalculHardValue = true;
        }

        /// <summary>
        /// Multiplies damage_factor for the duration and divides it back afterwards. Zero is
        /// replaced by 0.01 so the division is defined, which leaves 1% damage for the clip.
        /// Overlapping calls multiply together and unwind one by one.
        /// </summary>
        protected IEnumerator ModifyDamageFactor_Process(float value, float time)
        {
            if (value == 0f)
            {
                value = 0.01f;
            }

            damage_factor *= value;

            yield return new WaitForSeconds(time);

            damage_factor /= value;
        }

        /// <summary>
        /// Dispatches by suffix, in this order: spAction, dogeShoot, dodge, spAction3, then an
        /// exact key in m_attacks, then the skill as a fallback. Names ending in spAction2 fall
        /// through to the exact-key lookup.
        /// </summary>
        private ActionInfo DoAction_GetActionInfo(string action_name)
        {
            ActionInfo currActionInfo = null;

            // The category helpers index m_attacks directly, so a name missing from the table
            // throws KeyNotFoundException there.
            if (action_name.EndsWith("spAction"))
            {   //蓄力
                if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
                {
                    currActionInfo = DoAction_spAction_Bow_GetInfo(action_name);
                }
                else if (CheckWeaponCategory(Equipment.EquipCategory.SPEAR))
                {
                    currActionInfo = DoAction_spAction_SPEAR_GetInfo(action_name);
                }
            }
           
            else if (action_name.EndsWith("dogeShoot"))
            {//闪避射击
                if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
                {
                    currActionInfo = DoAction_spAction_Bow_GetInfo(action_name);
                }
            }
            else if (action_name.EndsWith("dodge"))
            {
                // Only a gun gets a dodge action, and the dodge also sets the networked projectile
                // prefab.
                if(!CheckWeaponCategory(Equipment.EquipCategory.Bow) && CheckWeaponCategory(Equipment.EquipCategory.GUN))
                {
                    currActionInfo = m_attacks[action_name];
                    extraDamageObject.Extra_damageObject_inNet = currActionInfo.fly_prefab_inNet;
                }
            }
            else if (action_name.EndsWith("spAction3"))
            {
                // 大剑蓄力斩
                if (CheckWeaponCategory(Equipment.EquipCategory.TWO_HANDED_MELEE))
                {
                    currActionInfo = DoAction_spAction2_THW_GetInfo(action_name);
                }
            }
            else if (m_attacks.ContainsKey(action_name))//熟悉的攻击
            {
                currActionInfo = DoAction_Attack_GetInfo(action_name);
            }
            else if (null != m_skill)
            {
                // When a skill is equipped, any name not in the action table is treated as the
                // skill.
                currActionInfo = DoAction_Skill_GetInfo();
            }

            return currActionInfo;
        }

        private ActionInfo DoAction_spAction_Bow_GetInfo(string action_name)
        {
            isCanChargeAttackValue = true;
            ActionInfo currActionInfo = m_attacks[action_name];
            extraDamageObject.extra_damageObject = currActionInfo.fly_prefab;
            extraDamageObject.fly_Dist = currActionInfo.damage_size.x;

            return currActionInfo;
        }

        private ActionInfo DoAction_spAction_SPEAR_GetInfo(string action_name)
        {
            isCanChargeAttackValue = true;
            return m_attacks[action_name];
        }

        private ActionInfo DoAction_spAction2_THW_GetInfo(string action_name)
        {
            isCanChargeAttackValue = true;
            ActionInfo currActionInfo = m_attacks[action_name];
            extraDamageObject.extra_damageObject = currActionInfo.fly_prefab;
            extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            return currActionInfo;
        }

        /// <summary>
        /// Chooses the projectile: action-specific prefabs for a few named attacks, the weapon's
        /// special prefab for the two staff attacks, otherwise the weapon's default fly prefab.
        /// </summary>
        private ActionInfo DoAction_Attack_GetInfo(string action_name)
        {
            isCanChargeAttackValue = true;
            ActionInfo currActionInfo = m_attacks[action_name];

            // especial damage object
            if (action_name == "bow_dashAttack" && null != currActionInfo.fly_prefab)
            {
                extraDamageObject.extra_damageObject = currActionInfo.fly_prefab;
                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }
            else if (action_name == "bow_jumpAtk" && null != currActionInfo.fly_prefab)
            {
                extraDamageObject.extra_damageObject = currActionInfo.fly_prefab;

                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }
            else if (action_name == "staff_attackAAA" && null != m_Weapon.special_fly_prefab)
            {
                extraDamageObject.extra_damageObject = m_Weapon.special_fly_prefab;
                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }
            else if (action_name == "staff_dashAttack" && null != m_Weapon.special_fly_prefab)
            {
                extraDamageObject.extra_damageObject = m_Weapon.special_fly_prefab;
                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }
            else if (action_name == "SHW_attack_counterAtkAA" && null != currActionInfo.fly_prefab)
            {
                extraDamageObject.extra_damageObject = currActionInfo.fly_prefab;
                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }
            // general damage object default
            else if (null != m_Weapon && null != m_Weapon.fly_prefab && null != extraDamageObject)
            {
                extraDamageObject.extra_damageObject = m_Weapon.fly_prefab;
                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }

            return currActionInfo;
        }

        /// <summary>
        /// Skill projectiles can be a local prefab, a networked prefab, or both. The fly distance
        /// comes from the x of the damage size in every case.
        /// </summary>
        private ActionInfo DoAction_Skill_GetInfo()
        {
            isCanChargeAttackValue = true;
            ActionInfo currActionInfo = m_skill;
            if (null != currActionInfo.fly_prefab && null != extraDamageObject)
            {
                extraDamageObject.extra_damageObject = currActionInfo.fly_prefab;
                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }

            if (null != currActionInfo.fly_prefab_inNet && null != extraDamageObject)
            {
                extraDamageObject.Extra_damageObject_inNet = currActionInfo.fly_prefab_inNet;
                extraDamageObject.fly_Dist = currActionInfo.damage_size.x;
            }

            return currActionInfo;
        }

        /// <summary>
        /// Writes into the single DamageInfo component on damageObject, so each action overwrites
        /// the previous values, including debuff_obj, which is cleared here.
        /// </summary>
        private DamageInfo DoAction_GetDamageInfo(ActionInfo info, string action_name)
        {
            DamageInfo damageInfo = damageObject.GetComponent<DamageInfo>();
            damageInfo.action_name = action_name;
            // Truncated toward zero: attack 30, action Damage 1.5 and factor 1 give 45.
            damageInfo.damage = (int)(this.propertiesInspector.attack * info.Damage * attack_damage_factor);
            // Rounded half up: 3 * 1.5 = 4.5 becomes 5.
            damageInfo.hard_value = Mathf.FloorToInt(info.hard_value * attack_hardValue_factor + 0.5f);
            damageInfo.critical = propertiesInspector.critical;
            damageInfo.attack_effect = info.attack_effect;
            damageInfo.attacker_team_type = m_teamType;
            damageInfo.creature = this.transform;

            // A zero damage width falls back to the body depth.
            if (info.damage_size.y != 0)
            {
                damageInfo.damage_width = info.damage_size.y;
            }
            else
            {
                damageInfo.damage_width = BodySize.z;
            }

            // PVP boosts non-skill actions. Width is multiplied by 1.15, and bow damage by 1.2
            // rounded up, so 26 becomes 32 (31.2 rounded up).
            if (ddSystem.pvpMgr.getIsPVPMode && info != m_skill)
            {
                damageInfo.damage_width *= 1.15f;
                if (null != Weapon && Weapon.category == Equipment.EquipCategory.Bow)
                {
                    damageInfo.damage = Mathf.CeilToInt(damageInfo.damage * 1.2f);
                }
            }

            damageInfo.back_dis = info.back_dis;
            damageInfo.fell_dowm_dis = info.fell_dwon_dis;
            damageInfo.fell_down_height = info.fell_down_height;
            damageInfo.isEffectMoreThanOnce = info.isEffectMoreThanOnce;
            damageInfo.atk_dir = info.attackDir;
            damageInfo.debuff_obj = null;

            return damageInfo;
        }

        private void DoAction_Props(DamageInfo damageInfo, string action_name, ActionInfo info)
        {
            // Modifiers apply only to ordinary attacks, never to the skill or to any spAction,
            // spAction2 or spAction3.
            if(info != m_skill && !action_name.EndsWith("spAction") && !action_name.EndsWith("spAction2") && !action_name.EndsWith("spAction3"))
            {
                // 魔力宝石
                if (isGainDemonStrength)
                {
                    // Consumed by this one attack.
                    isGainDemonStrength = false;
                    damageInfo.damage = (int)(damageInfo.damage * 1.2f);
                    damageInfo.critical = 100;
                    damageInfo.attack_effect = "beSlashed_DemonStrength";
                }

                // 武器附魔
                DoAction_ImbueElement(damageInfo);

                //// 武器刃鞘
                if (scabbard != null)
                {
                    // The scabbard forces a critical only on names ending in attackA or
                    // dashAttack, and triggers each time it does.
                    if (action_name.EndsWith("attackA") || action_name.EndsWith("dashAttack"))
                    {
                        damageInfo.critical = 100;

                        scabbard.Trigger();
                    }
                }
            }

            DoAction_SetFlyFollow(info);
        }

        /// <summary>
        /// Spends one queued element per ordinary attack. The first entry decides the debuff, the
        /// effect and, for bows and staves, the projectile. It is then switched off on both hands
        /// and removed, and the flag drops when the queue empties.
        /// </summary>
        private void DoAction_ImbueElement(DamageInfo damageInfo)
        {
            if (isImbueElement)
            {
                if (weaponImbue_lHand != null || weaponImbue_rHand != null)
                {
                    if (imbueTypes == null)
                    {
                        imbueTypes = new List<WeaponImbue.WeaponImbueType>();
                        isImbueElement = false;
                    }

                    if (imbueTypes.Count > 0)
                    {
                        WeaponImbue.WeaponImbueType currType = imbueTypes[0];
                        switch (currType)
                        {
                            case WeaponImbue.WeaponImbueType.fire:
                                DoAction_ImbueElement_Fire(damageInfo);
                                break;
                            case WeaponImbue.WeaponImbueType.ice:
                                DoAction_ImbueElement_Ice(damageInfo);
                                break;
                            case WeaponImbue.WeaponImbueType.poison:
                                DoAction_ImbueElement_Poison(damageInfo);
                                break;
                            case WeaponImbue.WeaponImbueType.electricity:
                                DoAction_ImbueElement_Eelectricity(damageInfo);
                                break;
                        }

                        if (weaponImbue_lHand != null)
                        {
                            weaponImbue_lHand.WeaponImbueOff(currType);
                        }
                        if (weaponImbue_rHand != null)
                        {
                            weaponImbue_rHand.WeaponImbueOff(currType);
                        }

						// List.Remove deletes only the first match, so a type queued twice stays
						// for the next attack.
						imbueTypes.Remove(currType);
						if(imbueTypes.Count == 0)
						{
							isImbueElement = false;
						}
                    }
                }
            }
        }

        /// <summary>
        /// Debuff strength is damage / 6 + 2 in integer division, so 40 damage gives 8. The ice,
        /// poison and electric variants below use the same formula.
        /// </summary>
        private Debuff.DebuffInfo DoAction_ImbueElement_Fire(DamageInfo damageInfo)
        {
            Debuff.DebuffInfo debuff = Debuff.DebuffInfo.GetDebuffInfoByType(
                Debuff.DebuffType.Burned, damageInfo.damage / 6 + 2, -1, -1);

            damageInfo.attack_effect = "atkWith_fireElementForce";
            damageInfo.debuff_obj = debuff;

            if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbueFireArrow_prefab;
            }
            else if (CheckWeaponCategory(Equipment.EquipCategory.STAFF))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbueFireBall_prefab;
            }

            return debuff;
        }

        private Debuff.DebuffInfo DoAction_ImbueElement_Ice(DamageInfo damageInfo)
        {
            Debuff.DebuffInfo debuff = Debuff.DebuffInfo.GetDebuffInfoByType(
                Debuff.DebuffType.Freezing, damageInfo.damage / 6 + 2, -1, -1);


            damageInfo.attack_effect = "atkWith_IceElementForce";
            damageInfo.debuff_obj = debuff;

            if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbueIceArrow_prefab; 
            }
            else if (CheckWeaponCategory(Equipment.EquipCategory.STAFF))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbueIceBall_prefab;
            }

            return debuff;
        }

        private Debuff.DebuffInfo DoAction_ImbueElement_Poison(DamageInfo damageInfo)
        {
            Debuff.DebuffInfo debuff = Debuff.DebuffInfo.GetDebuffInfoByType(
                Debuff.DebuffType.Poisoned, damageInfo.damage / 6 + 2, -1, -1);


            damageInfo.attack_effect = "atkWith_PoisonElementForce";
            damageInfo.debuff_obj = debuff;

            if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbuePoisonArrow_prefab;
            }
            else if (CheckWeaponCategory(Equipment.EquipCategory.STAFF))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbuePoisonBall_prefab;
            }

            return debuff;
        }

        private Debuff.DebuffInfo DoAction_ImbueElement_Eelectricity(DamageInfo damageInfo)
        {
            Debuff.DebuffInfo debuff = Debuff.DebuffInfo.GetDebuffInfoByType(
                Debuff.DebuffType.Electrical, damageInfo.damage / 6 + 2, -1, -1);


            damageInfo.attack_effect = "atkWith_electricElementForce";
            damageInfo.debuff_obj = debuff;

            if (CheckWeaponCategory(Equipment.EquipCategory.Bow))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbueElectricArrow_prefab;
            }
            else if (CheckWeaponCategory(Equipment.EquipCategory.STAFF))
            {
                extraDamageObject.extra_damageObject = ddSystem.prefabsNotInNet.ImbueElectricBall_prefab;
            }

            return debuff;
        }

        /// <summary>
        /// For actions with a projectile, targets the monster nearest in Y within 6.5 units, or
        /// none. Actions without a projectile clear the target.
        /// </summary>
        private void DoAction_SetFlyFollow(ActionInfo info)
        {
            if (info.fly_prefab != null || info.fly_prefab_inNet != null)
            {
                Transform do_you_know = MyAI.getLeastYDiffTransform(ddSystem.stageCtrl.cur_stage.monster_layer,
                    transform, 6.5f);

                if (do_you_know != null)
                {
                    this.extraDamageObject.MsgSetupAttackTarget(do_you_know);
                }
                else
                {
                    this.extraDamageObject.MsgSetupAttackTarget(null);
                }
            }
            else
            {
                this.extraDamageObject.MsgSetupAttackTarget(null);
            }
        }

        /// <summary>
        /// Runs after DoAction_Props. Since spAction3 skips those modifiers, this scales the base
        /// computed damage.
        /// </summary>
        private void DoAction_spAction2_THW(DamageInfo damageInfo, string action_name)
        {
            if (action_name.EndsWith("spAction3") && CheckWeaponCategory(Equipment.EquipCategory.TWO_HANDED_MELEE))
            {
                damageInfo.damage = (int)(damageInfo.damage * thwChargeDamageFactor);
            }
        }

        // 观察者消息处理
        public virtual void onNotify(ObEvent obEvent)
        {
            // Attack and be-attacked events are matched to this hero by object name. Dealing
            // damage charges the skill by real damage, tripled against a boss, and once per action
            // by the share of attack the hit represented. Taking damage charges by twice the real
            // damage, and every one of these events refreshes the combat timer.
            switch (obEvent.type)
            {
                case ObEventType.MonsterKilled:
                    //PA 人物转向
                    needResetDir();
                    break;
                case ObEventType.CharacterAttack:
                    {
                        AttackInfo info = (AttackInfo)obEvent.obj;
                        if (null != info.attacker && info.attacker.name.Equals(transform.name))
                        {
                            // Skill充能数值计算
                            if (!anim.IsDoingSkill() && null != m_skill && !m_skill.IsCanUsed)
                            {
                                // Damage charging is paused while the skill animation plays and
                                // stops once the skill is ready.
                                int damage = info.real_damage;
                                if (null != info.injurer)
                                {
                                    Monster monster = info.injurer.GetComponent<Monster>();
                                    if (null != monster && monster.m_isBoss)
                                    {
                                        damage = damage * 3;
                                    }
                                }

                                // Boss hits count triple: 20 real damage on a boss adds 60.
                                Skill.DamageChargeCalculate(damage);

                                if (IsOwner && this is Hero)
                                {
                                    UIMgr.Instance.gameUI.GetCharacterStatus(name).UpdateSkillCD(m_skill.CurChargeValue / m_skill.MaxChargeValue);
                                }
                            }

                            skillCombatTimer = skillConbatInterval;	//当角色处于战斗状态时，对该时间进行初始化

                            // 攻击充能处理
                            if (isCanChargeAttackValue && info.action_name != null && (info.action_name.Contains("attack") ||
                                info.action_name.Contains("jumpAtk") ||
                                info.action_name.Contains("spAction") ||
                                info.action_name.Contains("Attack")) && null != m_skill && !m_skill.IsCanUsed)
                            {
                                isCanChargeAttackValue = false;
                                // Percent of attack, rounded up: origin damage 45 with attack 30
                                // gives 150.
                                int attack_damage_percent = Mathf.CeilToInt(((float)info.origin_damage / propertiesInspector.attack) * 100);
                                Skill.AttackValueCalculate(attack_damage_percent);

                                if (IsOwner && this is Hero)
                                {
                                    UIMgr.Instance.gameUI.GetCharacterStatus(name).UpdateSkillCD(m_skill.CurChargeValue / m_skill.MaxChargeValue);
                                }
                            }

                        }
                    }
                    break;
                case ObEventType.CharacterBeAttacked:
                    {
                        AttackInfo info = (AttackInfo)obEvent.obj;
                        if (null != info.injurer && info.injurer.name.Equals(transform.name))
                        {
                            if (null != m_skill && !m_skill.IsCanUsed)
                            {//应该在未充能满时才允许充能
                                // Damage taken counts double: 12 real damage adds 24.
                                Skill.DamageChargeCalculate(info.real_damage * 2);

                                if (IsOwner && this is Hero)
                                {
                                    UIMgr.Instance.gameUI.GetCharacterStatus(name).UpdateSkillCD(m_skill.CurChargeValue / m_skill.MaxChargeValue);
                                }
                            }

                            skillCombatTimer = skillConbatInterval;    //当角色处于战斗状态时，对该时间进行初始化
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Unsubscribes from the three subjects so they no longer call this destroyed observer.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearSelfFromSub();
        }

        public virtual void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
            CharacterAttackSub.GetInstance().removeObserver(this);
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }

        bool to_next_stage_isNeedRecoverInput;

        // 传送门技能传送
        // 第二版，直接进入传送门（协调问题）
        Vector3 to_next_stage_speed = Vector3.zero;//走血新增
        private DIR hero_come_from_dir;
        private Vector3 to_pos;
        /// <summary>
        /// Starts the walk into a new stage. It clears Hero focus and dialogue and places the hero
        /// near the last activated stage way, or the entry way if there is none. It then sets a
        /// walking velocity away from the side the hero came from, and Update moves it for 0.8 s.
        /// The shadow collider stays off until ToNextStageOver.
        /// </summary>
        public void toNextStage(bool recoverInput = true)
        {

            EndTalking();

            if (GetComponent<Hero>() != null)
            {
                Hero hero = (Hero)this;
                hero.FocusSceneItem = null;
                hero.FocusItemOnGround = null;
                hero.FocusNpc = null;
                this.anim.animator.Play("idle",0);
                hero.HideDialogMsgUI();
            }

            to_next_stage_isNeedRecoverInput = recoverInput;

            // 关闭阴影碰撞 屏蔽碰撞
            transform.Find("shadow").GetComponent<BoxCollider2D>().enabled = false;

            transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;

            // 1.7.3版神迹可能无法召唤下一张场景，这样挂空会死循环生成
            if (null == ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay)
            {
                to_pos = ddSystem.stageCtrl.cur_stage.entry_way.transform.position;
                hero_come_from_dir = ddSystem.stageCtrl.cur_stage.entry_way.inputToMove;
            }
            else
            {
                to_pos = ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay.transform.position;
                hero_come_from_dir = ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay.inputToMove;
            }

            // Coming from the left walks right at 3 units per second facing right; from above or
            // below walks vertically at 2; from the right walks left at 3. The random offsets keep
            // heroes from stacking on the doorway.
            if (hero_come_from_dir == DIR.LEFT)
            {
                to_next_stage_speed = new Vector3(3, 0, 0);
                changeDir(1);

                // Float Range includes both bounds.
                to_pos.x += RandomRange.Range(-0.1f, FloatDefautTime);	// 角色不需要正好在门上
                to_pos.y += RandomRange.Range(-0.3f, FloatDefautTime);
            }
            else if (hero_come_from_dir == DIR.UP)
            {
                to_next_stage_speed = new Vector3(0, -2f, 0);

                to_pos.x += RandomRange.Range(-0.5f, 0.5f);
                to_pos.y += RandomRange.Range(-0.1f, LastFlyEndInertia_time);
            }
            else if (hero_come_from_dir == DIR.DOWN)
            {
                to_next_stage_speed = new Vector3(0, 2f, 0);

                to_pos.x += RandomRange.Range(-0.5f, 0.5f);
                to_pos.y += RandomRange.Range(-0.1f, LastFlyEndInertia_time);
            }
            else if (hero_come_from_dir == DIR.RIGHT)
            {
                to_next_stage_speed = new Vector3(-3, 0, 0);
                changeDir(-1);

                to_pos.x += RandomRange.Range(-0.3f, LastFlyEndInertia_time);
                to_pos.y += RandomRange.Range(-0.3f, FloatDefautTime);
            }
            transform.position = to_pos;
            // From here Update calls UpdateToNextStage every frame until the timer runs out.
            update_to_next_stage = true;
            to_next_stage_timer = 0.8f;
        }

        /// <summary>
        /// Overrides the walk duration, the velocity and whether input is restored, for example
        /// after toNextStage has set its defaults.
        /// </summary>
        public void setToNextStageParam(float to_next_stage_time, Vector3 to_next_stage_speed, bool isNeedRecoverInput)
        {
            to_next_stage_timer = to_next_stage_time;
            this.to_next_stage_speed = to_next_stage_speed;
            to_next_stage_isNeedRecoverInput = isNeedRecoverInput;
        }

        bool update_to_next_stage = false;
        public bool Update_To_Next_Stage
        {
            get
            {
                return update_to_next_stage;
            }
        }
        float to_next_stage_timer = 0;
        /// <summary>
        /// Each frame moves the hero by velocity times frame time while playing the move animation.
        /// At 3 units per second over 0.8 s that covers about 2.4 units.
        /// </summary>
        void UpdateToNextStage()
        {
            to_next_stage_timer -= Time.deltaTime;
            if (to_next_stage_timer < 0)
            {
                ToNextStageOver();
            }
            else
            {
                anim.move();
                Vector3 tempPosition = transform.localPosition;
                tempPosition += to_next_stage_speed * Time.deltaTime;
                transform.localPosition = tempPosition;
            }
        }

        /// <summary>
        /// Ends the walk. The hero takes an idle or dead pose by current HP, movement is reset and
        /// Hero focus is cleared. The owner gets game input back when requested, and the shadow
        /// collider is turned on again.
        /// </summary>
        protected virtual void ToNextStageOver()
        {
            update_to_next_stage = false;
            if (this.propertiesInspector.CurrentHp > 0)
            {
                anim.idle();
            }
            else
            {
                anim.die();
            }

            moveHandler.needResetDir = true;
            moveHandler.reset();

            if (GetComponent<Hero>() != null)
            {
                Hero hero = (Hero)this;
                hero.focusStageWay = null;
                if (hero.FocusSceneItem != null)
                {
                    hero.FocusSceneItem = null;
                }
                if (hero.FocusItemOnGround != null)
                {
                    hero.FocusItemOnGround = null;
                }
                if (hero.FocusNpc != null)
                {
                    hero.FocusNpc = null;
                }
            }

            if (this.IsOwner && to_next_stage_isNeedRecoverInput)
            {
                // A session is reported only outside the start and test stages, and only when the
                // ND manager has no profile string. Arriving from one of those stages begins
                // gameplay; any other arrival resumes the session.
                ddSystem.inputCtrl.inputLayer = InputController.InputLayer.GAME;

	            // 传送恢复游戏模式
	            if (ND.LudeoManager.Instance && ND.LudeoManager.Instance.ProfileString == null && !this.ddSystem.profileMgr.StageName.Contains("StartStage") && !this.ddSystem.profileMgr.StageName.Contains("test_all"))
	            {
		            if(ddSystem.profileMgr.profileHolder.lastStage.Contains("StartStage") || ddSystem.profileMgr.profileHolder.lastStage.Contains("test_all"))
		            {
			            ND.LudeoManager.Instance?.BeginGameplay(true);
		            }
		            else
		            {
			            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.ResumeLudeoEvent);
		            }
	            }
            }
            // 恢复阴影碰撞
            m_shadowTransform.GetComponent<BoxCollider2D>().enabled = true;
        }

        /// <summary>
        /// Expects "count_interval" with invariant-culture numbers: "3_0.1" spawns effects at 0,
        /// 0.1 and 0.2 s. A malformed number makes float.Parse throw. A fractional count rounds up
        /// through the float loop test, so 2.5 gives 3.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        void EventCreateFog(string fog_info)
        {
            string[] fog_info_list = fog_info.Split('_');
            float fog_num = float.Parse(fog_info_list[0], CultureInfo.InvariantCulture);
            float fog_interval = float.Parse(fog_info_list[1], CultureInfo.InvariantCulture);
            for (int i = 0; i < fog_num; i++)
            {
                StartCoroutine(DelayCreateFog(fog_interval * i));
            }
        }

        /// <summary>
        /// After the delay, spawns a running effect and a small-stone effect at the hero's local
        /// position. The stones are parented to the current stage.
        /// </summary>
        IEnumerator DelayCreateFog(float delay_time)
        {
            yield return new WaitForSeconds(delay_time);
            ddSystem.effectsMgr.getEffectByName("runningEffect", transform.localPosition, 5).transform.localPosition = transform.localPosition;

            GameObject go = ddSystem.effectsMgr.getEffectByName("smallStoneEffect");
            go.transform.localPosition = transform.localPosition;
            go.transform.parent = ddSystem.stageCtrl.cur_stage.transform;
            SmallStoneEffect sse = go.GetComponent<SmallStoneEffect>();
            sse.SetupStone(2f);
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        void ResetPos(string isReset)
        {
            // Accepts "True" or "False" in any letter case; any other text makes bool.Parse throw.
            bool fixPos = bool.Parse(isReset);
            m_shadowTransform.GetComponent<MoveCollideDetector>().ResetPos(fixPos);
        }

        /// <summary>
        /// Only the local owner, while alive, broadcasts the transform to all clients, so every
        /// copy changes in step.
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        void EvtWeaponTransformerTrigger()
        {
            if (base.photonView.IsMine && IsAlive)
            {
                base.photonView.RPC("OnEventWeaponTransformerTrigger", RpcTarget.All);
            }
        }

        /// <summary>
        /// Assumes a weapon is equipped. If it has a WeaponTransformer and the hero is alive, the
        /// weapon transforms and sprites, actions, clips and stats are rebuilt from its new state.
        /// </summary>
        [PunRPC]
        protected void OnEventWeaponTransformerTrigger()
        {
            WeaponTransformer wt = Weapon.GetComponent<WeaponTransformer>();
            if (wt != null && IsAlive)
            {
                wt.TransformerTrigger();

                WeaponTransformerTrigger();

                rectifyPropertiesInspector();
            }
        }

        /// <summary>
        /// Same rebuild order as ChangeWeapon, without swapping the weapon or clearing imbues.
        /// </summary>
        private void WeaponTransformerTrigger()
        {
            anim.animator.Play("idle", 0, 0.0f);
            anim.animator.Update(Time.deltaTime);
            replaceWeaponSprite();

            getActionInfoForWeapon();

            replaceWeaponSpClip();
        }

        /// <summary>
        /// Ignores duplicates. When full, it dequeues until the count is below max - 1, then
        /// enqueues: with max 5 and 5 queued, two are removed and the new powder makes 4. Null
        /// entries are dropped without calling Disappear.
        /// </summary>
        public void RecordGunPowder(Skill_GunPowder powder)
        {
            if (gunPowders.Contains(powder))
            {
                return;
            }
            if (gunPowders.Count >= maxGunPowderCount)
            {
                while (gunPowders.Count >= maxGunPowderCount - 1)
                {
                    Skill_GunPowder other_powder = gunPowders.Dequeue();
                    if (other_powder != null)
                    {
                        other_powder.Disappear();
                    }
                }
            }
            gunPowders.Enqueue(powder);
        }

        /// <summary>
        /// Writes the hero's fields under fixed keys that RestoreState reads back. Item components
        /// are stored as scene paths, and only when present. The animator state, the key and the
        /// skill state follow.
        /// </summary>
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("isEnableNewTHWSp", isEnableNewTHWSp);
            saveDict.SetAttribute("isEnableNewBowSp", isEnableNewBowSp);
            saveDict.SetAttribute("isEnableNewGunSp", isEnableNewGunSp);

            saveDict.SetAttribute("thwChargeDamageFactor", thwChargeDamageFactor);

            saveDict.SetAttribute("bowDodgeAtkTimer", bowDodgeAtkTimer);
            saveDict.SetAttribute("isBowDodging", isBowDodging);

            saveDict.SetAttribute("initial_attack", initial_attack);
            saveDict.SetAttribute("base_cd_reduction", base_cd_reduction);
            saveDict.SetAttribute("cd_reduction_secret", (int)cd_reduction_secret);
            saveDict.SetAttribute("whiteHpReduceTimer", whiteHpReduceTimer);
            saveDict.SetAttribute("CDTimeFactor", CDTimeFactor);
            saveDict.SetAttribute("isHadSoulPotion", isHadSoulPotion);
            saveDict.SetAttribute("isProHeavyArmour", isProHeavyArmour);
            saveDict.SetAttribute("supply_heal_add_value", supply_heal_add_value);
            saveDict.SetAttribute("actPropsDamageFactor", actPropsDamageFactor);
            saveDict.SetAttribute("getImperialWeaponProb", getImperialWeaponProb);
            saveDict.SetAttribute("badPotionResistPercent", badPotionResistPercent);
            saveDict.SetAttribute("isFreeToBuy", isFreeToBuy);
            if (burnedResistance)
            {
                saveDict.SetAttribute("burnedResistance", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(burnedResistance.gameObject)));
            }
            if (freezingResistance)
            {
                saveDict.SetAttribute("freezingResistance", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(freezingResistance.gameObject)));
            }
            if (poisonedResistance)
            {
                saveDict.SetAttribute("poisonedResistance", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(poisonedResistance.gameObject)));
            }
            saveDict.SetAttribute("isHadWeathltyPotion", isHadWeathltyPotion);
            saveDict.SetAttribute("isCarnivores", isCarnivores);
            if (scabbard)
            {
                saveDict.SetAttribute("scabbard", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(scabbard.gameObject)));
            }
            if (demonWings)
            {
                saveDict.SetAttribute("demonWings", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(demonWings.gameObject)));
            }
            saveDict.SetAttribute("m_isTitanStompTrigger", m_isTitanStompTrigger);
            if (titanStomp)
            {
                saveDict.SetAttribute("titanStomp", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(titanStomp.gameObject)));
            }
            saveDict.SetAttribute("isCanBornOtherChest", isCanBornOtherChest);
            if (fourLeafClover)
            {
                saveDict.SetAttribute("fourLeafClover", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(fourLeafClover.gameObject)));
            }
            saveDict.SetAttribute("isGainDemonStrength", isGainDemonStrength);
            saveDict.SetAttribute("isImbueElement", isImbueElement);
            saveDict.SetAttribute("isTumbler", isTumbler);
            saveDict.SetAttribute("magicScabbardType", (int)magicScabbardType);
            saveDict.SetAttribute("isEmergencyMedicalKit", isEmergencyMedicalKit);
            saveDict.SetAttribute("isChainOfSpirit", isChainOfSpirit);
            saveDict.SetAttribute("isSoulsGem", isSoulsGem);
            saveDict.SetAttribute("isSoulsGem_damage", isSoulsGem_damage);
            if (isHeroProof)
            {
                saveDict.SetAttribute("isHeroProof", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(isHeroProof.gameObject)));
            }
            if (isZealotProof)
            {
                saveDict.SetAttribute("isZealotProof", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(isZealotProof.gameObject)));
            }
            saveDict.SetAttribute("reset_moveCollide_timer", reset_moveCollide_timer);
            saveDict.SetAttribute("reset_moveCollide_interval", reset_moveCollide_interval);
            saveDict.SetAttribute("_lastUsedSkillTime", _lastUsedSkillTime);
            saveDict.SetAttribute("skillCombatTimer", skillCombatTimer);
            saveDict.SetAttribute("isCanChargeAttackValue", isCanChargeAttackValue);
            saveDict.SetAttribute("m_isCanBeAttackedLockTimer", m_isCanBeAttackedLockTimer);
            saveDict.SetAttribute("noEquipmentReset", noEquipmentReset);
            saveDict.SetAttribute("hero_come_from_dir", (int)hero_come_from_dir);
            saveDict.SetAttribute("to_pos", to_pos);
            saveDict.SetAttribute("to_next_stage_isNeedRecoverInput", to_next_stage_isNeedRecoverInput);
            saveDict.SetAttribute("update_to_next_stage", update_to_next_stage);
            saveDict.SetAttribute("to_next_stage_timer", to_next_stage_timer);
            saveDict.SetAttribute("to_next_stage_speed", to_next_stage_speed);

            saveDict.SetAttribute("isDefenseByShield", isDefenseByShield);
            saveDict.SetAttribute("isCanCounterAttack", isCanCounterAttack);

            // The animator state hash and progress let RestoreState resume the same state at the
            // same point.
            saveDict.SetAttribute("animFullPathHash", this.anim.cur_stateInfo.fullPathHash);
            saveDict.SetAttribute("normalizedTime", this.anim.cur_stateInfo.normalizedTime);
            saveDict.SetAttribute("loop", this.anim.cur_stateInfo.loop);
            saveDict.SetAttribute("sp_over", this.anim.animator.GetBool("sp_over"));
            
            saveDict.SetAttribute("key", GetKey());
            // Tells RestoreState whether skill data follows.
            saveDict.SetAttribute("hasSkill", m_skill != null);
            if(m_skill != null)
            {
                m_skill.SetSaveState(saveDict);
            }
        }

        /// <summary>
        /// Reads back the keys written by SetSaveState. For the item references, a saved path that
        /// finds no object leaves the current reference as it is.
        /// </summary>
        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("isEnableNewTHWSp", out isEnableNewTHWSp);
            saveDict.TryGetAttribute("isEnableNewBowSp", out isEnableNewBowSp);
            saveDict.TryGetAttribute("isEnableNewGunSp", out isEnableNewGunSp);

            saveDict.TryGetAttribute("thwChargeDamageFactor", out thwChargeDamageFactor);

            saveDict.TryGetAttribute("bowDodgeAtkTimer", out bowDodgeAtkTimer);
            saveDict.TryGetAttribute("isBowDodging", out isBowDodging);

            saveDict.TryGetAttribute("initial_attack", out initial_attack);

            saveDict.TryGetAttribute("base_cd_reduction", out base_cd_reduction);
            int temp_cd;
            saveDict.TryGetAttribute("cd_reduction_secret", out temp_cd);
            cd_reduction_secret = temp_cd;

            saveDict.TryGetAttribute("whiteHpReduceTimer", out whiteHpReduceTimer);
            saveDict.TryGetAttribute("CDTimeFactor", out CDTimeFactor);
            saveDict.TryGetAttribute("isHadSoulPotion", out isHadSoulPotion);
            saveDict.TryGetAttribute("isProHeavyArmour", out isProHeavyArmour);
            saveDict.TryGetAttribute("supply_heal_add_value", out supply_heal_add_value);
            saveDict.TryGetAttribute("actPropsDamageFactor", out actPropsDamageFactor);
            saveDict.TryGetAttribute("actPropsDamageFactor", out actPropsDamageFactor);
            saveDict.TryGetAttribute("getImperialWeaponProb", out getImperialWeaponProb);
            saveDict.TryGetAttribute("badPotionResistPercent", out badPotionResistPercent);
            saveDict.TryGetAttribute("isFreeToBuy", out isFreeToBuy);
            string burnedResistance_path;
            saveDict.TryGetAttribute("burnedResistance", out burnedResistance_path);
            // GameObject.Find resolves the saved path in the loaded scene. A path that finds
            // nothing leaves the field unchanged.
            GameObject burnedResistance_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(burnedResistance_path));
            if(burnedResistance_obj)
            {
                burnedResistance = burnedResistance_obj.GetComponent<SourceOfResistance>();
            }
            string freezingResistance_path;
            saveDict.TryGetAttribute("freezingResistance", out freezingResistance_path);
            GameObject freezingResistance_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(freezingResistance_path));
            if (freezingResistance_obj)
            {
                freezingResistance = freezingResistance_obj.GetComponent<SourceOfResistance>();
            }
            string poisonedResistance_path;
            saveDict.TryGetAttribute("poisonedResistance", out poisonedResistance_path);
            GameObject poisonedResistance_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(poisonedResistance_path));
            if (poisonedResistance_obj)
            {
                poisonedResistance = poisonedResistance_obj.GetComponent<SourceOfResistance>();
            }
            saveDict.TryGetAttribute("isHadWeathltyPotion", out isHadWeathltyPotion);
            saveDict.TryGetAttribute("isCarnivores", out isCarnivores);
            string scabbard_path;
            saveDict.TryGetAttribute("scabbard", out scabbard_path);
            GameObject scabbard_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(scabbard_path));
            if (scabbard_obj)
            {
                scabbard = scabbard_obj.GetComponent<Scabbard>();
            }
            string demonWings_path;
            saveDict.TryGetAttribute("demonWings", out demonWings_path);
            GameObject demonWings_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(demonWings_path));
            if (demonWings_obj)
            {
                demonWings = demonWings_obj.GetComponent<DemonWings>();
            }
            saveDict.TryGetAttribute("m_isTitanStompTrigger", out m_isTitanStompTrigger);
            string titanStomp_path;
            saveDict.TryGetAttribute("titanStomp", out titanStomp_path);
            GameObject titanStomp_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(titanStomp_path));
            if (titanStomp_obj)
            {
                titanStomp = titanStomp_obj.GetComponent<TitanStomp>();
            }
            string fourLeafClover_path;
            saveDict.TryGetAttribute("fourLeafClover", out fourLeafClover_path);
            GameObject fourLeafClover_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(fourLeafClover_path));
            if (fourLeafClover_obj)
            {
                fourLeafClover = fourLeafClover_obj.GetComponent<FourLeafClover>();
            }
            saveDict.TryGetAttribute("isCanBornOtherChest", out isCanBornOtherChest);
            saveDict.TryGetAttribute("isGainDemonStrength", out isGainDemonStrength);
            saveDict.TryGetAttribute("isImbueElement", out isImbueElement);
            saveDict.TryGetAttribute("isTumbler", out isTumbler);
            saveDict.TryGetAttribute("isGainDemonStrength", out isGainDemonStrength);
            int temp_magicScabbardType;
            saveDict.TryGetAttribute("magicScabbardType", out temp_magicScabbardType);
            magicScabbardType = (MagicScabbardOfDagger.MagicScabbardType)temp_magicScabbardType;
            saveDict.TryGetAttribute("isEmergencyMedicalKit", out isEmergencyMedicalKit);
            saveDict.TryGetAttribute("isChainOfSpirit", out isChainOfSpirit);
            saveDict.TryGetAttribute("isSoulsGem", out isSoulsGem);
            saveDict.TryGetAttribute("isSoulsGem_damage", out isSoulsGem_damage);
            string isHeroProof_path;
            saveDict.TryGetAttribute("isHeroProof", out isHeroProof_path);
            GameObject isHeroProof_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(isHeroProof_path));
            if (isHeroProof_obj)
            {
                isHeroProof = isHeroProof_obj.GetComponent<ProofOfTheHero>();
            }
            string isZealotProof_path;
            saveDict.TryGetAttribute("isZealotProof", out isZealotProof_path);
            GameObject isZealotProof_obj = GameObject.Find(ND.Utility.ParseFromLudeoNull(isZealotProof_path));
            if (isZealotProof_obj)
            {
                isZealotProof = isZealotProof_obj.GetComponent<ProofOfTheHero>();
            }
            saveDict.TryGetAttribute("reset_moveCollide_timer", out reset_moveCollide_timer);
            saveDict.TryGetAttribute("reset_moveCollide_interval", out reset_moveCollide_interval);
            saveDict.TryGetAttribute("_lastUsedSkillTime", out _lastUsedSkillTime);
            saveDict.TryGetAttribute("skillCombatTimer", out skillCombatTimer);
            saveDict.TryGetAttribute("isCanChargeAttackValue", out isCanChargeAttackValue);
            saveDict.TryGetAttribute("m_isCanBeAttackedLockTimer", out m_isCanBeAttackedLockTimer);
            saveDict.TryGetAttribute("noEquipmentReset", out noEquipmentReset);
            int temp_dir;
            saveDict.TryGetAttribute("hero_come_from_dir", out temp_dir);
            hero_come_from_dir = (DIR)temp_dir;
            saveDict.TryGetAttribute("to_pos", ref to_pos);
            saveDict.TryGetAttribute("to_next_stage_isNeedRecoverInput", out to_next_stage_isNeedRecoverInput);
            saveDict.TryGetAttribute("update_to_next_stage", out update_to_next_stage);
            saveDict.TryGetAttribute("to_next_stage_timer", out to_next_stage_timer);
            saveDict.TryGetAttribute("to_next_stage_speed", ref to_next_stage_speed);

            saveDict.TryGetAttribute("isDefenseByShield", out isDefenseByShield);
            saveDict.TryGetAttribute("isCanCounterAttack", out isCanCounterAttack);

            bool hasSkill;
            if (anim)
            {
                int fullPathHash = 0;
                float normalizedTime = 0.0f;
                bool loop = false;
                bool sp_over = false;
                saveDict.TryGetAttribute("animFullPathHash", out fullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);
                saveDict.TryGetAttribute("sp_over", out sp_over);
                anim.animator.SetBool("sp_over", sp_over);
                // Progress past 1 resumes at the end of the state. Otherwise the saved point is
                // used, wrapped into 0..1 for looping states.
                if (normalizedTime > 1.0f)
                {
                    anim.animator.Play(fullPathHash, 0, 1.0f);
                }
                else
                {
                    if (loop)
                    {
                        normalizedTime %= 1.0f;
                    }
                    anim.animator.Play(fullPathHash, 0, normalizedTime);
                }
            }
            saveDict.TryGetAttribute("hasSkill", out hasSkill);
            // Skill state is restored only when a skill is equipped now and one was saved.
            if (m_skill && hasSkill)
            {
                m_skill.RestoreState(saveDict);
            }

            // isDead 0 marks a knocked-down hero. Calling LieOnGround again runs the get-up
            // sequence, whose coroutine is not part of the saved data.
            if (m_Animator && m_Animator.GetInteger("isDead") == 0)
            {
                LieOnGround();
            }
        }

        /// <summary>
        /// The scene path of this object serves as its save key and is written with the saved
        /// state.
        /// </summary>
        public override string GetKey()
        {
            return ND.Utility.GetGameObjectPath(this.gameObject, false);
        }
    }
}
