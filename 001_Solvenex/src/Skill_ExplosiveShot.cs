/*
 * Fires a row of explosions ahead of the skill object, one every 0.2 seconds. InitExtraObj fixes
 * the damage from the owner's attack and starts the coroutine. Each blast takes the object's
 * facing and damage tag. The save methods persist the count, factor, damage and effect name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{

    public class Skill_ExplosiveShot : ExtraObjInNet
    {
        public int explosion_num;
        public float atk_damage_factor;
        private string explosion_effect_name = "fire_explode_effect";
        private int atk_damage;
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            Creature creature = this.owner_net.GetComponent<Creature>();
            // Computed once here and saved, so later changes to the owner's attack do not change
            // blast damage.
            atk_damage = (int)(creature.propertiesInspector.attack * atk_damage_factor);
            // A restored skill has already cast its blasts.
            if (!isRestored)
                StartCoroutine(StartExplosion());
        }

        IEnumerator StartExplosion()
        {
            for (int i = 0; i < explosion_num; i++)
            {
                GameObject explosion = ddSystem.effectsMgr.getEffectByName(explosion_effect_name);
                Vector3 exp_pos = transform.position;
                // Each blast lands 1.3 units farther out than the one before; facing right, blasts
                // 0, 1 and 2 land at +1.2, +2.5 and +3.8 on x.
                exp_pos.x += this.getDir() * 1.2f + this.getDir() * i * 1.3f;
                explosion.transform.position = exp_pos;
                explosion.GetComponent<Entity>().changeDir(this.getDir());
                DamageInfo exp_damageInfo = explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                exp_damageInfo.damage = atk_damage;
                // Copies the tag from this object's own damageObject, so the blasts hit whichever
                // side this skill is set to hit.
                exp_damageInfo.tag = transform.Find("noumenon/damageObject").tag;
                exp_damageInfo.attacker_team_type = team_type;
                yield return new WaitForSeconds(0.2f);
            }
            // Set only after the last blast has been spawned, so removal is never scheduled during
            // the sequence.
            destroy_timer = 1f;
        }

        /********save**********/
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("explosion_num", explosion_num);
            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            // The computed damage is stored along with its factor, so a restore does not need to
            // recompute it.
            saveDict.SetAttribute("atk_damage", atk_damage);

            saveDict.SetAttribute("explosion_effect_name", ND.Utility.ParseToLudeoNull(explosion_effect_name));
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // A skill saved mid-cast never reaches the end of its cast, so its removal is scheduled here.
            if (destroy_timer <= 0)
                destroy_timer = 1f;
            saveDict.TryGetAttribute("explosion_num", out explosion_num);
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);

            saveDict.TryGetAttribute("explosion_effect_name", out string _relativePath);
            explosion_effect_name = ND.Utility.ParseFromLudeoNull(_relativePath);
        }
    }

}
