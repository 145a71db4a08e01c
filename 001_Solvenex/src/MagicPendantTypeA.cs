/*
 * Fires one ray in the owner's facing direction, sets its damage from the owner, and then destroys
 * the pendant prop.
 */
using System;
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class MagicPendantTypeA : PropActive
    {
        public GameObject magicPendantTypeA_ray_prefab;

        public override void Start()
        {
            base.Start();
        }

        public override void Use()
        {
            base.Use();
            
            var ray_obj = UnityEngine.Object.Instantiate(magicPendantTypeA_ray_prefab);
            
            //飞行物装载在临时物件夹内
            ray_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // Copying the owner's scale and direction makes the ray face the same way; it starts
            // 0.3 ahead of the owner.
            ray_obj.transform.localScale = props.Owner.transform.localScale;
            ray_obj.GetComponent<Entity>().changeDir(props.Owner.getDir());
            var rayPos = props.Owner.transform.localPosition;
            rayPos.x += props.Owner.getDir() * 0.3f;
            ray_obj.transform.localPosition = rayPos;

            var damageInfoObj = ray_obj.transform.Find("noumenon/damageObject");
            //params
            damageInfoObj.tag = "mDamage_collider";
            var damageInfo = damageInfoObj.GetComponent<DamageInfo>();
            // Twice the owner's attack scaled by actPropsDamageFactor, truncated: attack 40 and
            // factor 1.25 give 100.
            damageInfo.damage = (int)(props.Owner.propertiesInspector.attack * 2 * props.Owner.actPropsDamageFactor);
            damageInfo.hard_value = 25;
            damageInfo.attacker_team_type = props.Owner.MyTeamType;
            
            props.DestorySelf();
        }
    }
}
