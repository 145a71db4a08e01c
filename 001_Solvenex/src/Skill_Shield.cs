/*
 * Adds shield points (WhiteHp) to the owner creature and shows an armlet effect on its body. Only
 * the instance where the creature is the owner changes the value, while the effect spawns on every
 * instance. Removal is then scheduled after one second.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Skill_Shield : ExtraObjInNet
    {
        public int shield_percent;

        public GameObject shield_armlet_effect_prefab;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();


            Creature creature = owner_net.GetComponent<Creature>();
            if ( creature.IsOwner )
            {
                // 增加护盾值
                int white_hp_value = creature.propertiesInspector.maxHp * shield_percent / 100 + creature.propertiesInspector.WhiteHp;
                if ( white_hp_value > creature.propertiesInspector.maxHp )
                {
                    white_hp_value = creature.propertiesInspector.maxHp;
                }

                creature.propertiesInspector.WhiteHp = white_hp_value;
            }

            // 生成特效
            GameObject effect_obj = GameObject.Instantiate( shield_armlet_effect_prefab );
            // The effect is attached under the creature's body transform, so it moves with the
            // creature.
            effect_obj.transform.parent = creature.transform.Find( "noumenon" );
            effect_obj.transform.localPosition = new Vector3( -0.3f, -0.3f, -0.02f );

            destroy_timer = 1.0f;
        }
    }
}
