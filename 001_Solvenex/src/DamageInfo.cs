using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// Damage settings carried by a damage collider (the "damageObject" child of an attacker).
    /// BodyCollideDetector reads it when the collider touches a creature and turns it into an AttackInfo.
    /// </summary>
    public class DamageInfo : MonoBehaviour
    {
        public int damage;
        public int critical;                    //暴击率(百分比)
        public int hard_value;                  //敌人受击硬直
        public Creature.TeamType attacker_team_type;
        public Transform creature;              //伤害的来源

        public string action_name;
        public string attack_effect;
        public string attack_effect_addtion;

        public float back_dis;                  //击退距离, 命中时按方向取正负
        public float fell_dowm_dis;             //击飞距离
        public float fell_down_height;          //击飞高度
        public float damage_width;              //纵向(z)命中范围
        public ActionInfo.AttackDir atk_dir;

        public Debuff.DebuffInfo debuff_obj;

        public bool isEffectMoreThanOnce;       //同一动作可多次命中
        public bool isIgnoreProtect;
        [HideInInspector]
        public bool isForceAttack;

        /// <summary>
        /// Copies the owner's damage settings onto a spawned extra damage object.
        /// </summary>
        public void setupExtraDamageObjectInfo(DamageInfo src)
        {
            damage = src.damage;
            critical = src.critical;
            hard_value = src.hard_value;
            attacker_team_type = src.attacker_team_type;
            creature = src.creature;
            action_name = src.action_name;
            attack_effect = src.attack_effect;
            attack_effect_addtion = src.attack_effect_addtion;
            back_dis = src.back_dis;
            fell_dowm_dis = src.fell_dowm_dis;
            fell_down_height = src.fell_down_height;
            atk_dir = src.atk_dir;
            debuff_obj = src.debuff_obj;
            isIgnoreProtect = src.isIgnoreProtect;
        }
    }
}
