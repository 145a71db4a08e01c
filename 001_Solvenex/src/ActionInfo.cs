/*
 * Holds one skill's data (animation, knock-back, hit box, projectile prefabs, damage, icon and
 * localized name) and tracks its charge toward the next use. chargeType picks how the charge
 * rises: Time through cdCutDown or UpdateCoolingTime, Battle through UpdateCoolingTime when the
 * caller allows it, Damage through DamageChargeCalculate, and AttacFactor through
 * AttackValueCalculate. Every one of these caps the charge at MaxChargeValue, and all but
 * cdCutDown also set IsCanUsed when it is full; UsedSkill empties it. Awake seeds charge_value
 * from CD_Base and fills the charge, so a new skill starts ready. While enabled, the component
 * registers with ND.LudeoManager so its readiness and charge are saved and restored.
 */
using DrareRix;
using UnityEngine;

namespace Solvenex
{
    public class ActionInfo : MonoBehaviour, ND.IStateSaveable
    {
        public int hard_value = 1;              //敌人受击硬直

        public AnimationClip anim_clip;
        public string anim_clip_name;
        public string anim_clip_path;

        public float back_dis = 0.2f;  // 击退距离
        public float fell_dwon_dis = 2;// 击飞距离
        public float fell_down_height = 0.8f; //敌人受到击飞的高度

        [SerializeField] private float damage_secret = 0;

        public GameObject fly_prefab;           //飞行物的预制件
        public GameObject fly_prefab_inNet;

        /// <summary>
        /// Replaced by CD_Base in Awake and in Clone.
        /// </summary>
        private float charge_value_secret = 5;
        /// <summary>
        /// Multiplier on charge_value inside MaxChargeValue; 1 leaves it unchanged.
        /// </summary>
        private float charge_factor = 1; //用于计算的
        private float cur_charge_value = 5;

        [SerializeField] private float cd_base_secret = 0;
        [Range(0.01f, 1)]
        [SerializeField] private float damage_factor_secret = 0;  //且能力值的影响

        public Vector2 damage_size;          //攻击范围大小
        public AttackDir attackDir;
        //节约弹丸或特效触发
        public bool isEffectMoreThanOnce;
        //只是显示，数值无变化
        public bool isNotCalculHardValue;

        [HideInInspector]
        public string attack_effect;

        public DictionaryOfGameLanguageAndString skillName;
        public string GetSkillName {
            // Looked up on every read from GameSettingMgr's current language, so the name follows
            // a language change.
            get{ return skillName[GameSettingMgr.singleton.language]; }
        }
        public Sprite icon;

        public ChargeType chargeType;

        public float CD_Base
        {
            get
            {
                return cd_base_secret;
            }

            set
            {
                cd_base_secret = value;
            }
        }

        public float Damage
        {
            get
            {
                return damage_secret;
            }
            set
            {
                damage_secret = value;
            }
        }



        public float Damage_Factor
        {
            get
            {
                return damage_factor_secret;
            }

            set
            {
                damage_factor_secret = value;
            }
        }

        public float charge_value
        {
            get
            {
                return charge_value_secret;
            }

            set
            {
                charge_value_secret = value;
            }
        }

        public float ChargeFactor
        {
            get
            {
                return charge_factor;
            }

            set
            {
                charge_factor = value;
            }
        }

        public float MaxChargeValue
        {
            get
            {
                // Example: charge_value 8 and factor 1.5 give 12. While the MPSurplus task is
                // active that becomes 3, and a base of 2 would give 0.5, which is raised to 1. A
                // missing DailyTaskMgr skips the reduction.
                float charge_Max = charge_value * charge_factor;
                if (DailyTaskMgr.Instance != null && DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.MPSurplus))
                {
                    charge_Max = charge_Max * 0.25f;
                    if(charge_Max <= 1)
                    {
                        charge_Max = 1;
                    }
                }

                return charge_Max;
            }
        }

        private bool m_isCanUsed;
        public bool IsCanUsed
        {
            get
            {
                return m_isCanUsed;
            }
        }

        public float CurChargeValue
        {
            get
            {
                return cur_charge_value;
            }

            set
            {
                // Clamps to the range 0 to MaxChargeValue and keeps m_isCanUsed in step: only a
                // full charge marks the skill usable, and a negative value becomes 0.
                if (value >= MaxChargeValue)
                {
                    cur_charge_value = MaxChargeValue;
                    m_isCanUsed = true;
                }
                else if(value < 0)
                {
                    m_isCanUsed = false;
                    cur_charge_value = 0;
                }
                else
                {
                    m_isCanUsed = false;
                    cur_charge_value = value;
                }
            }
        }

        private string initName = "";

        void Awake()
        {
            // Removes the "(Clone)" suffix that Unity adds to instantiated objects; initName keeps
            // the cleaned name.
            name = name.Replace("(Clone)", "");
            initName = name;
            m_isCanUsed = true;
            // charge_value must be set before MaxChargeValue is read, or the charge would be
            // filled against the default of 5.
            charge_value = CD_Base;
            cur_charge_value = MaxChargeValue;
        }

        void OnEnable()
        {
            // The ?. skips registration when no LudeoManager exists; OnDisable mirrors this, so a
            // disabled skill is not saved.
            ND.LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        void OnDisable()
        {
            ND.LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        public enum AttackDir
        {
            Front,
            Back,
            Both,
            None,
            Explode,    //以自己为中心点
        }

        public enum ChargeType
        {
            Time,
            Battle,
            Damage,
            AttacFactor
        }

        /// <summary>
        /// Blocks use until one of the charge methods refills the charge.
        /// </summary>
        public void UsedSkill()
        {
            m_isCanUsed = false;
            cur_charge_value = 0;
        }

        public void cdCutDown(float seconds)
        {
            // Only Time skills can be shortened. This raises the charge without setting IsCanUsed,
            // which the next UpdateCoolingTime call then sets, because the value is already at the
            // maximum.
            if (chargeType != ChargeType.Time)
            {
                return;
            }

            cur_charge_value += seconds;
            if (cur_charge_value > MaxChargeValue)
            {
                cur_charge_value = MaxChargeValue;
            }
        }

        public void UpdateCoolingTime(float t, bool isCanUpdate = false)
        {
            if (false == m_isCanUsed)
            {
                float temp = cur_charge_value;
                // Time skills charge on every call, and Battle skills only when isCanUpdate is
                // true. Other types pass the unchanged value through the setter, which still marks
                // them usable if they are already full.
                if(chargeType == ChargeType.Time || (chargeType == ChargeType.Battle && isCanUpdate))
                {
                    temp += t;
                }
                
                // The setter clamps the value and sets m_isCanUsed: with a max of 5, current 4.5
                // and t 1, the sum 5.5 is stored as 5 and the skill becomes usable.
                CurChargeValue = temp;

                if (temp >= MaxChargeValue)
                {
                    temp = MaxChargeValue;
                    m_isCanUsed = true;
                }
            }
        }
        /// <summary>
        /// Adds damage dealt toward a Damage skill's charge while it is not ready; any excess over
        /// the maximum is dropped.
        /// </summary>
        public void DamageChargeCalculate(float value)
        {
            if (chargeType != ChargeType.Damage)
            {
                return;
            }
            if (false == m_isCanUsed)
            {
                cur_charge_value += value;

                if (cur_charge_value >= MaxChargeValue)
                {
                    cur_charge_value = MaxChargeValue;
                    m_isCanUsed = true;
                }
            }
        }

        public void AttackValueCalculate(float value)
        {
            if (chargeType != ChargeType.AttacFactor)
            {
                return;
            }
            if (false == m_isCanUsed)
            {
                cur_charge_value += value;

                if (cur_charge_value >= MaxChargeValue)
                {
                    cur_charge_value = MaxChargeValue;
                    m_isCanUsed = true;
                }
            }
        }

        /// <summary>
        /// Copies the configuration but not charge_factor or m_isCanUsed, and charge_value ends as
        /// the copied CD_Base. With isChangeCurCharge the charge is refilled to the new maximum;
        /// pass false to keep the current charge.
        /// </summary>
        public void Clone(ActionInfo other, bool isChangeCurCharge = true)
        {
            anim_clip = other.anim_clip;
            anim_clip_name = other.anim_clip_name;
            anim_clip_path = other.anim_clip_path;

            hard_value = other.hard_value;

            back_dis = other.back_dis;
            fell_dwon_dis = other.fell_dwon_dis;
            fell_down_height = other.fell_down_height;

            charge_value = other.charge_value;

            chargeType = other.chargeType;

            fly_prefab = other.fly_prefab;
            fly_prefab_inNet = other.fly_prefab_inNet;

            damage_size = other.damage_size;

            attackDir = other.attackDir;
            isEffectMoreThanOnce = other.isEffectMoreThanOnce;
            isNotCalculHardValue = other.isNotCalculHardValue;
            attack_effect = other.attack_effect;
            icon = other.icon;
            skillName = other.skillName;
            Damage = other.Damage;
            CD_Base = other.CD_Base;
            Damage_Factor = other.Damage_Factor;

            charge_value = CD_Base;
            if (isChangeCurCharge)
            {
                cur_charge_value = MaxChargeValue;
            }
        }

        public bool IsHitPerson(Vector3 selfPos, Vector3 otherPos, Vector3 otherSize,int dir)
        {
            // Sets the hit box center. Front places it half the box width plus 0.8 ahead of
            // selfPos along dir, Back the same distance behind, Both and Explode at selfPos, and
            // None hits everyone. Example: damage_size.x 2 and dir -1 put the center 1.8 to the
            // left.
            Vector3 attackPos = new Vector3(selfPos.x, selfPos.y, 0);
            switch (attackDir)
            {
                case ActionInfo.AttackDir.Front:
                    attackPos.x = selfPos.x + dir * (damage_size.x / 2 + 0.8f);
                    break;
                case ActionInfo.AttackDir.Back:
                    attackPos.x = selfPos.x - dir * (damage_size.x / 2 + 0.8f);
                    break;
                case ActionInfo.AttackDir.Both:
                    attackPos.x = selfPos.x;
                    break;
                case ActionInfo.AttackDir.None:
                    return true;
                default:
                    break;
            }

            Vector2 selfPos2D = new Vector2(attackPos.x, attackPos.y);
            Vector2 otherPos2D = new Vector2(otherPos.x, otherPos.y);

            Vector2 distance = new Vector2(System.Math.Abs(selfPos2D.x - otherPos2D.x), System.Math.Abs(selfPos2D.y - otherPos2D.y));

            // Box overlap test in which the other's z size serves as its height along y. Example:
            // other 1×1, damage box 2×1, distance (1.4, 0.5): 1.4 < 1.5 and 0.5 < 1, so it hits.
            if (distance.x < (otherSize.x + damage_size.x) / 2 && distance.y < (otherSize.z + damage_size.y) / 2)
            {
                return true;
            }
            return false;
        }


        #region IStateSaveable implementation

        public void SetSaveState(TorritroStateObject saveDict)
        {
            // Besides the identifying path and key, only the readiness flag and the two charge
            // values are stored, and RestoreState reads the same three keys.
            saveDict.SetAttribute("path", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(this.gameObject, true, false)));
            saveDict.SetAttribute("key", ND.Utility.ParseToLudeoNull(GetKey()));
            saveDict.SetAttribute("m_isCanUsed", m_isCanUsed);
            saveDict.SetAttribute("charge_value_secret", charge_value_secret);
            saveDict.SetAttribute("cur_charge_value", cur_charge_value);           
        }

        //在RestoreState前执行，过滤不符合条件的
        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("m_isCanUsed", out m_isCanUsed);
            saveDict.TryGetAttribute("charge_value_secret", out charge_value_secret);
            saveDict.TryGetAttribute("cur_charge_value", out cur_charge_value);
        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return ND.Utility.GetGameObjectPath(this.gameObject, false, true);
        }

        #endregion

    }
}
