/*
 * A head variant that fires a magic-crystal bullet when EvtBornBullet is invoked; otherwise it
 * behaves like the base head. The bullet is parented to the current stage's temporary layer and
 * starts 0.1 above the sort object. It aims at the nearest target picked in Attack, or at the hit
 * point when none was found, and deals the head's difficulty-scaled damage.
 */
using OPS.Obfuscator.Attribute;
using ND;
using UnityEngine;

namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_Head_B : AI_Boss_DeathSpiritFinal_Head_Base
{
    public GameObject bullet_prefab;
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        if(isOver)
        {
            return;
        }
        if(!main_body.isStartAI)
        {
            return;
        }
        if(main_body.isBossDied)
        {
            return;
        }
    }

    public override void BossDie()
    {
        base.BossDie();
    }

	[DoNotRename]
    private void EvtBornBullet()
    {
        GameObject bullet = GameObject.Instantiate<GameObject>(bullet_prefab);
        bullet.transform.parent = this.ddSystem.stageCtrl.cur_stage.temp_objs_layer;
        Vector3 p = sort_obj.position;
        p.y += 0.1f;
        bullet.transform.position = p;
        Anim_MagicCrystal_Bullet m = bullet.GetComponent<Anim_MagicCrystal_Bullet>();
        // nearest_atk_target is set only by Attack, so a bullet fired with no living target aims
        // at the hit point instead.
        if(nearest_atk_target != null)
        {
            // BroadcastMessage reaches the bullet and every child component that has a
            // MsgSetupAttackPos method.
            m.BroadcastMessage("MsgSetupAttackPos", nearest_atk_target.position);
        }
        else
        {
            m.BroadcastMessage("MsgSetupAttackPos", origin_hit_point.position);
        }
        m.born_height = 5f;
        DamageInfo di = bullet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        di.damage = this.atk_damage;
        di.tag = "eDamage_collider";
        di.hard_value = 7;
    }
}
}
