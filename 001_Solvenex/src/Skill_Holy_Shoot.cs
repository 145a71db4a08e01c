/*
 * At init, fixes a damage value from the owner's attack and fires one holy light at each target
 * found within 9 units of this object. Targets are monsters for a player owner and heroes
 * otherwise, topped up with other-team heroes when fewer than light_num are found. With no
 * targets, it fires light_num lights at random spots around the owner instead. Each light is an
 * effect fetched by the prefab's name, with its damage, tag and team copied from this skill. This
 * all happens once, during InitExtraObj.
 */
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_Holy_Shoot : ExtraObjInNet
    {
        public GameObject holy_shoot_light_prefab;

        public float damage_factor;

        public int light_num;

        int atk_damage;

        Creature creature;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj ()
        {
            base.InitExtraObj();

            if (null != owner_net)
            {
                creature = owner_net.GetComponent<Creature>();

                // For example, an attack of 25 with a factor of 2.2 gives (int)55.0 = 55.
                atk_damage = (int)(creature.propertiesInspector.attack * damage_factor);

                SearchEnemy ();
            }
        }

        void SearchEnemy ()
        {
            List<Transform> aim_pos_pool = new List<Transform>();
            if (ownerType == Creature.CreatureType.Player)
            {
                // The search is centred on this object's transform, not the owner's.
                aim_pos_pool = MyAI.getAllInAreaTransform(ddSystem.stageCtrl.cur_stage.monster_layer, transform, 9f);                
            }
            else
            {
                aim_pos_pool = MyAI.getAllInAreaTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 9f);  
            }

            // light_num serves only as this threshold and as the count for random lights. With
            // targets present, the number of lights equals the number of targets; for example,
            // light_num 3 with 5 monsters gives 5 lights.
            if (aim_pos_pool.Count < light_num)
            {
                List<Transform> other_team_transform = MyAI.getAllInAreaTransformWithOtherTeam(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 9f, team_type);
                foreach (Transform each_trans in other_team_transform)
                {
                    // Appended without removing duplicates, so a transform returned by both
                    // queries is hit twice.
                    aim_pos_pool.Add(each_trans);
                }
            }

            if(aim_pos_pool.Count == 0)
            {
                for (int i = 0; i < light_num; i ++)
                {
                    // Held in a Vector2, so it reaches ShootLightDamage with z set to 0.
                    Vector2 temp_pos = creature.transform.position;
                    temp_pos.x += Random.Range(-5f, 5f);
                    temp_pos.y += Random.Range(-1.5f, 1.5f);
                    ShootLightDamage (temp_pos);
                }
            }
            else
            {
                for (int i = 0; i < aim_pos_pool.Count; i ++)
                {
                    ShootLightDamage (aim_pos_pool[i].position);
                }
            }
        }

        void ShootLightDamage(Vector3 atk_pos)
        {
            // Taken from the effects manager by the prefab's name; holy_shoot_light_prefab is not
            // instantiated directly.
            GameObject temp_obj = ddSystem.effectsMgr.getEffectByName(holy_shoot_light_prefab.name);
            temp_obj.transform.position = atk_pos;
            DamageInfo temp_damageInfo = temp_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Uses the tag from this skill's own damageInfo.
            temp_damageInfo.tag = damageInfo.tag;
            temp_damageInfo.damage = atk_damage;
            temp_damageInfo.attacker_team_type = team_type;
        }

        public override void SetSaveState (TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute ("damage_factor", damage_factor);
            saveDict.SetAttribute ("light_num", light_num);
            // creature is not saved, and SearchEnemy runs only from InitExtraObj.
            saveDict.SetAttribute ("atk_damage", atk_damage);
        }

        public override void RestoreState (TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("damage_factor", out damage_factor);
            saveDict.TryGetAttribute("light_num", out light_num);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);
        }
    }
}
