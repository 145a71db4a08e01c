/*
 * Plain data record for a skill with an MP cost and a cooldown timer. UsedSkill blocks the skill
 * and zeroes the timer. UpdateCoolingTime then adds elapsed time until it reaches CoolDowmTime,
 * re-enables the skill and zeroes the timer again. IsCanUsed also requires enough MP.
 */
using UnityEngine;

namespace Solvenex
{
    public class SkillInfo
    {
        public int ID;

        public string Name;             //name
        public float Damage;            //damage
        public string SkillAnimation;   //skill_animation

        public float Width;             //width
        public float Length;            //length
        public string EffectPrefab;     //effect_prefab

        public float CoolDowmTime;      //cool_down_time
        public int MPConsumption;       //mp_consumption

        public float HardValue;         //硬直时间
        public float CastRange;         //cast_range
        public bool CanAttackAir;

        float m_CoolingTime;
        public float CoolingTime
        {
            get { return m_CoolingTime; }
        }

        #region 是否可用技能
        bool m_isCanUsed;
        /// <summary>
        /// Both conditions must hold: a ready skill costing 10 is refused at 9 MP, and a cooling
        /// skill is refused at any MP.
        /// </summary>
        public bool IsCanUsed(int currentMP)
        {
            return (currentMP >= MPConsumption && m_isCanUsed == true);
        }            
        #endregion

        public SkillInfo()
        {
            m_isCanUsed = true;
        }
        
        public void UsedSkill()
        {
            m_isCanUsed = false;
            m_CoolingTime = 0;
        }

        /// <summary>
        /// Does nothing while the skill is usable. Example: CoolDowmTime 2 with calls of 0.5 each;
        /// the fourth call reaches 2, the skill becomes usable and CoolingTime reads 0 again.
        /// </summary>
        public void UpdateCoolingTime(float t)
        {
            if (m_isCanUsed == false)
            {
		        m_CoolingTime += t;
                if (m_CoolingTime >= CoolDowmTime)
                {
                    m_isCanUsed = true;
                    m_CoolingTime = 0;
                }
            }
        }

        bool RectContainsRect(Vector2 selfPos, Vector2 otherPos, float otherWidth, float otherLength)
        {
            return false;
        }
        
        bool CycleContainRect(Vector2 selfPos, Vector2 otherPos, float otherWidth, float otherLength)
        {
            return false;
        }

        public bool IsHitPerson(Vector2 selfPos, Vector2 otherPos, float otherWidth, float otherLength)
        {
            return false;
        }

    }
}
