/*
 * Turns the prop into a burst of 20 bullets fired from the owner every 0.3 seconds, with a
 * surround effect on the owner while it lasts. Use arms the state and Update spends it. Firing
 * pauses while the owner is dead and resumes if the owner is alive again. Each bullet takes the
 * next value of a seed copied from props.Sync_Seed, so the seeds run Sync_Seed, Sync_Seed + 1 and
 * so on.
 */
using System;
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class MagicPendantTypeB : PropActive
    {
        public GameObject magicPendantTypeB_bullet_prefab;
        public GameObject magic_surround_prefab;
        private GameObject magic_surround_obj;

        private int bullet_number;
        private float born_bullet_timer;

        private bool isUsing;

        public override void Start()
        {
            base.Start();
        }

        public override void Use() 
        {
            if (props.Owner == null)
            {
                // Without an owner nothing is armed and the prop is kept.
                return;
            }
            
            base.Use();
            
            bullet_number = 20;
            // Zero makes the first bullet appear on the next Update, and the rest follow 0.3
            // seconds apart, so 20 bullets span about 5.7 seconds.
            born_bullet_timer = 0;
            isUsing = true;
            sync_seed = props.Sync_Seed;

            magic_surround_obj = ddSystem.effectsMgr.getEffectByName(magic_surround_prefab.name);
            if (null != magic_surround_obj)
            {
                magic_surround_obj.transform.parent = props.Owner.transform.Find("noumenon");
                // The x offset cancels the noumenon's own local x, and y drops by the owner's
                // BodyHeight.
                magic_surround_obj.transform.localPosition = new Vector3(-props.Owner.NoumenonTransform.localPosition.x, 
                    -props.Owner.BodyHeight, 0.1f);
            }
        }

        // Synchronously specify seed used for clip generation
        int sync_seed = -1;

        void Update()
        {
            // isUsing is checked first, so Owner is not read before Use has run.
            if (isUsing && props.Owner.IsAlive)
            {
                born_bullet_timer -= Time.deltaTime;
                if (born_bullet_timer < 0)
                {
                    born_bullet_timer = 0.3f;
                    
                    var bullet_obj = UnityEngine.Object.Instantiate(magicPendantTypeB_bullet_prefab);
                    
                    //飞行物装载在临时物件夹内
                    bullet_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    bullet_obj.transform.localScale = props.Owner.transform.localScale;
                    bullet_obj.transform.localRotation = props.Owner.transform.localRotation;
                    var bulletPos = props.Owner.transform.localPosition;
                    bulletPos.x += props.Owner.getDir() * 0.3f;
                    bullet_obj.transform.localPosition = bulletPos;

                    bullet_obj.GetComponent<FlyingObj>().seed = sync_seed;
                    sync_seed += 1;

                    var damageInfoObj = bullet_obj.transform.Find("noumenon/damageObject");
                    //params
                    damageInfoObj.tag = "mDamage_collider";
                    var damageInfo = damageInfoObj.GetComponent<DamageInfo>();
                    // Each bullet deals the owner's attack scaled by actPropsDamageFactor,
                    // truncated, with a hard value of 1.
                    damageInfo.damage = (int)(props.Owner.propertiesInspector.attack * props.Owner.actPropsDamageFactor);
                    damageInfo.hard_value = 1;
                    damageInfo.attacker_team_type = props.Owner.MyTeamType;

                    bullet_number--;
                    // After the last bullet the prop is destroyed and the surround effect's
                    // particles are stopped rather than removed.
                    if (bullet_number == 0)
                    {
                        isUsing = false;
                        props.DestorySelf();
                        
                        if (null != magic_surround_obj && null != magic_surround_obj.GetComponentInChildren<ParticleSystem>())
                        {
                            magic_surround_obj.GetComponentInChildren<ParticleSystem>().Stop();
                        }
                    }
                }
            }
        }
    }
}
