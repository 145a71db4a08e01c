/*
 * On initialization it spawns the effect half a unit ahead of the owner along this object's
 * facing. The effect faces the opposite way to the owning hero. Both the effect and its damage
 * child are tagged "mDamage_collider", and destroy_timer is set to 1.
 */
using UnityEngine;

namespace Solvenex
{
    public class Skill_PigKing_Fart : ExtraObjInNet
    {
        public GameObject pigking_effect_prefab;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            GameObject fartEffect = Object.Instantiate(pigking_effect_prefab);
            fartEffect.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // getDir() of 1 puts the effect 0.5 to the right of the owner; -1 puts it 0.5 to the
            // left.
            fartEffect.transform.position = getOwner().position + new Vector3(0.5f * (float)getDir(), 0f, 0f);
            fartEffect.GetComponent<Entity>().changeDir(-OwnerHero.getDir());

            fartEffect.transform.tag = "mDamage_collider";
            fartEffect.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            destroy_timer = 1f;
        }
    }
}
