using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 攻击信息结构体
    /// </summary>
    public class AttackInfo
    {
        /// <summary>
        /// The origin damage.
        /// 原始伤害
        /// </summary>
        public int origin_damage;

        /// <summary>
        /// The real damage.
        /// 实际伤害
        /// </summary>
        public int real_damage;

        /// <summary>
        /// The hard value.
        /// 击退位移值
        /// </summary>
        public int hard_value;

        /// <summary>
        /// 是否暴击
        /// </summary>
        public bool isCritial;

        /// <summary>
        /// The attacker.
        /// 攻击者
        /// </summary>
        public Transform attacker;

        /// <summary>
        /// The injurer.
        /// 受伤着
        /// </summary>
        public Transform injurer;

        /// <summary>
        /// The attack dir.
        /// 攻击方向
        /// </summary>
        public DIR attack_dir;

        /// <summary>
        /// The name of the action.
        /// 攻击动作名称
        /// </summary>
        public string action_name;

        /// <summary>
        /// The name of the attacker.
        /// 攻击者的名称
        /// </summary>
        public string attackerName;

        /// <summary>
        /// 被攻击者可以被攻击
        /// </summary>
        public bool isCanBeAttacked;

        /// <summary>
        /// 这是一个飞行物（发出该攻击的技能或物品就是飞行物）
        /// </summary>
        public bool isFlyingObj;

        /// <summary>
        /// 使用飞行物，这是飞行物的道具名称（方便数值奖励计算）
        /// </summary>
        public string prop_name;


        /// <summary>
        /// 这个攻击忽略免疫防护
        /// </summary>
        public bool isIgnoreProtect;


        /// <summary>
        /// The copy carries both origin_damage and real_damage over unchanged.
        /// </summary>
        public AttackInfo Clone()
        {
            AttackInfo info = new AttackInfo();
            info.origin_damage = origin_damage;
            info.real_damage = real_damage;
            info.hard_value = hard_value;
            info.isCritial = isCritial;
            info.attacker = attacker;
            info.injurer = injurer;
            info.attack_dir = attack_dir;
            info.action_name = action_name;
            info.attackerName = attackerName;
            info.isCanBeAttacked = isCanBeAttacked;
            info.isFlyingObj = isFlyingObj;
            info.prop_name = prop_name;
            info.isIgnoreProtect = isIgnoreProtect;
            return info;
        }
    }

}
