/*
 * Holds the per-instance configuration of a pickup item and adds item-specific behaviour on top of
 * Item by forwarding its events as Unity messages. Start picks the tip wording and pickup order
 * from the flags. UseItem, PickUpOnLocal, GetWithoutPick, Discard and SetLevel run the base or
 * local step first, then send Use, PickUp, DiscardProps or ResetLevel to the other components on
 * the same GameObject, which carry the concrete effect. The category enums name the concrete item,
 * and each CategoryIndex property turns a category into a plain number in which HotFix defers to
 * hotfix_type. A level or stack count lives in level or curValue, selected by isHasLevel and
 * isHadCurValue.
 */
using OPS.Obfuscator.Attribute;
using UnityEngine;

namespace Solvenex
{
    public class Props : Item
    {
        /// <summary>
        /// 道具类型：分为主动道具-被动道具
        /// </summary>
        public enum PropsType
        {
            Active,     //主动道具，这种类型道具从物体脚本直接进入hero，不存在列表中
            Passive,    //被动道具，这种类型道具从stageItemsBg中获取，然后加到Hero身上
        }
        /// <summary>
        /// 道具类型
        /// </summary>
        public PropsType props_type;
        /// <summary>
        /// 主动道具-主动技能类名
        /// </summary>
        public enum ActiveCategory
        {
            /// <summary>
            /// HunterTrap and MagicPendantTypeB take 0 and 1 implicitly, so the explicit numbering
            /// from MagicOrb = 2 continues without a gap. Unity serializes enum fields by their
            /// number, so renumbering any member changes which category existing saved data points
            /// to.
            /// </summary>
            HunterTrap,             //小偷手套
            MagicPendantTypeB,      //魔法坠饰乙型,
            MagicOrb = 2,
            Bomb = 3,
            ScareCrowDoll = 4,
            Mandara = 5,
            LostPendent = 6,
            SpellBook = 7,
            Boomerang = 8,
            MagicPendantTypeA = 9,
            Dagger = 10,
            MagicOrbOfFire = 11,
            MagicOrbOfIce = 12,
            MagicOrbOfPoision = 13,
            WeirdBlood = 14,
            SummonSkull = 15,
            SlimeBomb = 16,
            FireCracker = 17,
            BrambleSeed = 18,
            SoulsCrystal = 19,

            /// <summary>
            /// HotFix = 20 works as a redirect rather than an item: ActiveCategoryIndex then
            /// returns hotfix_type, e.g. 25, instead of 20.
            /// </summary>
            HotFix = 20,
        }
        [HideInInspector]
        public Props.ActiveCategory active_category;     //主动技能类名

        /// <summary>
        /// 主动道具-等级
        /// </summary>
        public enum ActiveType
        {
            /// <summary>
            /// Level_1 is 0, so the stored number is one below the level name: Level_3 casts to 2.
            /// </summary>
            Level_1,
            Level_2,
            Level_3,
            Level_4,
            Level_5,
        }
        [HideInInspector]
        public ActiveType m_activeType;     //主动技能等级

        /// <summary>
        /// 被动道具-被动技能类型
        /// </summary>
        public enum PassiveType
        {
            Common,     //普通被动
            Elf,        //精灵被动
            Treasure,   //宝物被动
            /// <summary>
            /// Null is an ordinary member with value 3, not a C# null reference.
            /// </summary>
            Null,
        }
        /// <summary>
        /// 被动道具-被动技能类型
        /// </summary>
        [HideInInspector]
        public PassiveType passive_type;


        /// <summary>
        /// 精灵道具类型
        /// </summary>
        public enum ElfCategory
        {
            Flame_Elf,      //火精灵-firecrackers
            Ghost_Fire,     //鬼火精灵-mitudhara
            MysteriousBone, //波西米亚亡灵-bohemianDead
            Snow_Elf,       //冰精灵-freeze
            Cure_Elf,       //治疗精灵-heal
            Thunder_Elf,    //雷电精灵-thunder
            Evil_Elf,       //暗黑精灵-judgment
            Toxic_Elf,      //毒精灵-toxicFog

            /// <summary>
            /// HotFix has value 8 here, and ElfCategoryIndex replaces it with hotfix_type.
            /// </summary>
            HotFix,
        }
        /// <summary>
        /// 精灵道具类型
        /// </summary>
        [HideInInspector]
        public ElfCategory elf_category;

        /// <summary>
        /// 普通道具类型
        /// </summary>
        public enum CommonCategory
        {
            Sapphire,   //蓝宝石
            Amethyst,   //紫宝石
            Ruby,       //红宝石
            Topaz,      //黄宝石

            /// <summary>
            /// No index property exists for CommonCategory, so this HotFix (value 4) is never
            /// redirected to hotfix_type within this class.
            /// </summary>
            HotFix,
        }
        /// <summary>
        /// 普通道具类型
        /// </summary>
        [HideInInspector]
        public CommonCategory common_category;

        /// <summary>
        /// 宝箱道具类型
        /// </summary>
        public enum TreasureCategory
        {
            /// <summary>
            /// Members before HotFix are numbered by position from 0, so ShieldArmlet is 0 and
            /// Proof_of_the_Zealot is 53.
            /// </summary>
            ShieldArmlet,       //御盾臂铠
            PotionProbe,        //药水探针
            VampireTooth,       //吸血鬼之牙
            DemonHand,          //蝙蝠之手
            Flintstone,         //燧石
            WeirdCarapax,       //能量装甲
            ThiefRing,          //盗贼指环
            BramblesFlower,     //荆棘花
            DexterityShoes,     //灵巧鞋
            Eyepatch,           //战痕眼罩
            LifeProtector,      //生命护身符
            ArmletOfLife,       //生命护臂
            GhostArmour,        //鬼魅甲
            SourceOfFlame,      //火焰源
            SourceOfFreezing,   //寒霜源
            SourceOfPoisoned,   //腐毒源
            HeartOfRevenge,     //复仇之心
            IronCaliga,         //铁甲靴
            FightingHorn,       //战角
            ForceOfFireElemntScroll,    //火元素之卷
            ForceOfIceElementScroll,    //冰元素之卷
            ForceOfPoisonScroll,        //毒素之卷
            DiscountCard,       //折扣卡
            DemonFoot,          //恶魔的脚步
            TimePocketWatch,    //时怀表
            LuxuryBackpack,     //高档背包
            ThrallHammer,       //奴隶锤
            HunterSight,        //猎杀视野
            ForceOfElectricityScroll,   //闪电之卷
            BigEgg,             //大蛋
            BloodCollectionBottle,      //血液收集瓶
            RingOfBerserker,    //狂战士指环
            NecklaceOfBerserker,//狂战士项链
            PiggyBank,          //存钱罐
            Sunstone,           //阳光石
            Moonstone,          //月长石
            ShieldOfRevenge,    //复仇盾
            DemonWings,         //恶魔翅膀
            ArmletOfAssassin,   //刺客手镯
            FourLeafClover,     //四叶草
            DragonClaw,         //龙爪
            Scabbard,           //魔法剑鞘
            CloakOfShadows,     //暗影斗篷
            HeartOfStone,       //石头之心
            DemonicPact,        //魔鬼的契约
            EmblemOfCarnivores, //食肉者的徽章
            SoulsCollectionBottle,           //灵魂收集瓶
            RingOfEarth,        //大地法环
            PerpetualIceCrystal,//永冻冰晶
            DragonSkin,         //龙的外表皮
            WeirdTentacle,      //诡异的触手
            Tumbler,             //冒牌货 
            Proof_of_the_Hero,//勇者的证明
            Proof_of_the_Zealot,//狂信者的证明

            //重复功能的被动物品
            Small_Magic_Scabbard_Fire,  //小型魔法剑鞘-火元素之卷
            Small_Magic_Scabbard_Ice,   //小型魔法剑鞘-冰元素之卷
            Small_Magic_Scabbard_Poison,//小型魔法剑鞘-毒素之卷
            Small_Magic_Scabbard_Electric,//小型魔法剑鞘-闪电之卷
            Emergency_Medical_Kit,//应急的医疗包
            ChainOfSpirit,//灵魂链
            SoulsGem,//灵魂源石
            ToxicGrume,//毒性油脂
            /// <summary>
            /// HotFix sits mid-list with value 62, and the members after it continue from 63
            /// (TheMadKingsRing) to 74 (InvisibleMantle). TreasureCategoryIndex therefore returns
            /// their own numbers and replaces only HotFix itself. Inserting a member anywhere above
            /// shifts every later value.
            /// </summary>
            HotFix,

            TheMadKingsRing,//疯王的戒指
            PotionOfPacification,//安抚浓缩药剂
            WoodScripture,//木之经书

            AncientTrollsTalisman,//远古巨魔的护符
            ClawOfAncientTrolls,//远古巨魔的利爪
            PigKingsFood,//猪王的食物
            PigKingsNail,//猪王的指甲
            RuinKingsPerals,//王之遗落的珍珠
            Liliths_Hair,   //莉莉丝的秀发
            GoldTooth,      //金牙
            Refresher,      //迅疾补充剂
            InvisibleMantle,//轻罩
        }
        /// <summary>
        /// 宝箱道具类型
        /// </summary>
        [HideInInspector]
        public TreasureCategory treasure_category;

        /// <summary>
        /// One number serves all three index properties, so whichever category field holds HotFix
        /// reads this same value.
        /// </summary>
        [HideInInspector]
        public int hotfix_type;//热更新

        //道具功能
        public bool isCanDrop = true;
        /// <summary>
        /// drop_num matters only to GetLevel, where a leveled item reports its level only when
        /// drop_num is above 1.
        /// </summary>
        [HideInInspector]
        public int drop_num = 1;
        /// <summary>
        /// isHasLevel outranks isHadCurValue in both getters and in SetLevel, and it also makes
        /// Start choose the level wording for the tip.
        /// </summary>
        [HideInInspector]
        public bool isHasLevel;    //道具独立等级
        public bool isHadCurValue;  //道具是否有当前数值 (一般被动道具是可叠加的)
        /// <summary>
        /// Being NonSerialized, curValue and level ignore inspector and prefab data and start from
        /// these initializers on every instance. SetLevel is the method here that changes them.
        /// </summary>
        [System.NonSerialized]
        public int curValue = 0;
        [System.NonSerialized]
        public int level = 1;   //道具等级
        /// <summary>
        /// Filled in Start from UITextCtrl and indexed by the current game language in GetIntro, so
        /// GetIntro relies on Start having run.
        /// </summary>
        [System.NonSerialized]
        public DictionaryOfGameLanguageAndString curValueTips;

        public int drop_allow_player_num = 1;//允许掉落的玩家人数

        /// <summary>
        /// Example: Bomb gives 3, and HotFix with hotfix_type 25 gives 25.
        /// </summary>
        public int ActiveCategoryIndex
        {
            get
            {
                if (active_category == ActiveCategory.HotFix)
                {
                    return hotfix_type;
                }
                else
                {
                    return (int)active_category;
                }
            }
        }

        public int ElfCategoryIndex
        {
            get
            {
                if (elf_category == ElfCategory.HotFix)
                {
                    return hotfix_type;
                }
                else
                {
                    return (int)elf_category;
                }
            }
        }

        public int TreasureCategoryIndex
        {
            get
            {
                if (treasure_category == TreasureCategory.HotFix)
                {
                    return hotfix_type;
                }
                else
                {
                    return (int)treasure_category;
                }
            }
        }


        // Use this for initialization
        protected override void Start()
        {
            // base.Start runs first, so Item's own setup happens before the tip and pickup order
            // are chosen.
            base.Start();
            if (isHasLevel)
            {
                curValueTips = UITextCtrl.Instance.current_level_str;
            }
            else
            {
                curValueTips = UITextCtrl.Instance.current_value_str;
            }

            // Only Passive gets the passive pickup order; every other value falls to the active
            // order.
            if (props_type == PropsType.Passive)
            {
                PickUpOrder = ItemPickUpOrder.PassiveProps;
            } else
            {
                PickUpOrder = ItemPickUpOrder.ActiveProps;
            }
        }

        public override void UseItem(int seed)
        {
            // Without an owner the call ends before base.UseItem, so neither the base effect nor
            // the Use message happens.
            if (Owner == null)
            {
                return;
            }
            base.UseItem(seed);
            // DontRequireReceiver lets the message go out without raising an error even when no
            // component on this GameObject defines Use.
            SendMessage("Use", SendMessageOptions.DontRequireReceiver);
        }

        public override string GetIntro(Hero hero = null)
        {
            string msg = base.GetIntro();
            if (isPickup)
            {
                // The tip is added only after pickup and only for items that track a level or
                // value. The combined text then serves as a format string with
                // GetLevelIgnoreDropNum as argument 0, so a level of 3 fills that placeholder with
                // 3.
                if (isHadCurValue || isHasLevel)
                {
                    msg += curValueTips[GameSettingMgr.singleton.language];
                    msg = string.Format(msg, GetLevelIgnoreDropNum());
                }
            }
            return msg;
        }

        public override bool PickUpOnLocal(int player_id)
        {
            // A refusal from the base stops here, before the shadow is touched or any PickUp
            // message goes out.
            if (base.PickUpOnLocal(player_id) == false)
                return false;

            // isPickup is read after the base call, so the outcome follows whatever state the base
            // left.
            if (isPickup)
            {
                //被动不需要根据距离检测拾取
                {
                    if (props_type == PropsType.Passive)
                    {
                        // Only passive items hide their shadow, and a missing ShadowTransform is
                        // skipped.
                        if (ShadowTransform != null)
                        {
                            ShadowTransform.gameObject.SetActive(false);
                        }
                    }
                    SendMessage("PickUp", SendMessageOptions.DontRequireReceiver);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 使用拾取，在拾取指令的fire之后执行
        /// </summary>
        /// <param name="player_id"></param>
        public override void GetWithoutPick(int player_id)
        {
            // Runs the same post-pickup steps as PickUpOnLocal but returns nothing, so a caller
            // cannot tell whether they ran.
            base.GetWithoutPick(player_id);
            if (isPickup)
            {
                //被动不需要根据距离检测拾取
                {
                    if (props_type == PropsType.Passive)
                    {
                        if (ShadowTransform != null)
                        {
                            ShadowTransform.gameObject.SetActive(false);
                        }
                    }
                    SendMessage("PickUp", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public override void Discard()
        {
            base.Discard();
            // The base discard runs first, then components on this GameObject get DiscardProps.
            SendMessage("DiscardProps", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Used for the tip text. Unlike GetLevel, it returns level whenever isHasLevel is set.
        /// </summary>
        public int GetLevelIgnoreDropNum()
        {
            if (isHasLevel)
            {
                return level;
            }
            else if (isHadCurValue)
            {
                return curValue;
            }
            else
            {
                return 1;
            }
        }

        public int GetLevel()
        {
            // Example: isHasLevel true, drop_num 1, level 3 and isHadCurValue false give 1 here
            // but 3 from GetLevelIgnoreDropNum. With isHadCurValue true, the fallback is curValue
            // instead.
            if (isHasLevel && drop_num > 1)
            {
                return level;
            }
            else if (isHadCurValue)
            {
                return curValue;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// The argument goes to whichever field the flags pick, and an item with neither flag is
        /// reset to level 1 whatever was passed. ResetLevel is sent in every case so listeners can
        /// reread the value.
        /// </summary>
        public void SetLevel(int level)
        {
            if (isHasLevel)
            {
                this.level = level;
            }
            else if (isHadCurValue)
            {
                this.curValue = level;
            }
            else
            {
                this.level = 1;
            }
            SendMessage("ResetLevel", SendMessageOptions.DontRequireReceiver);
        }
    }
}
