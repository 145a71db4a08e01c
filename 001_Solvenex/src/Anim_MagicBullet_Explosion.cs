/*
 * Adds an explosion object to the magic bullet's target hit. The explosion is placed 0.5 units
 * ahead in the bullet's facing direction and faces the same way. It gets 80% of the bullet's
 * damage and the same tag.
 */
using UnityEngine;

namespace Solvenex
{
    public class Anim_MagicBullet_Explosion : Anim_MagicBullet
    {
        public GameObject explosion_prefab;
        protected override void attackCollided()
        {
            base.attackCollided();
            GameObject new_explosion = Instantiate(explosion_prefab);
            new_explosion.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            Vector3 explosion_pos = transform.position;
            explosion_pos.x += 0.5f * m_ent.getDir();
            new_explosion.transform.position = explosion_pos;
            new_explosion.GetComponent<Entity>().changeDir(m_ent.getDir());
            DamageInfo damage_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            DamageInfo new_damageInfo = new_explosion.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // The cast truncates: damage 12 gives 9, and damage 1 gives 0.
            new_damageInfo.damage = (int)(damage_info.damage * 0.8f);
            new_damageInfo.tag = damage_info.tag;
        }
    }
}
