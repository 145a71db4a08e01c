/*
 * A head variant whose EvtBornEvilExplosion event starts a coroutine that raises a column of seven
 * explosion effects, each dealing the head's full difficulty-scaled damage with the enemy damage
 * tag; otherwise it behaves like the base head.
 */
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using ND;
using UnityEngine;

namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_Head_G : AI_Boss_DeathSpiritFinal_Head_Base
{
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
    }

    public override void BossDie()
    {
        base.BossDie();
    }

    [DoNotRename]
    private void EvtBornEvilExplosion()
    {
        StartCoroutine(BornEvilExplosionProcess());
    }
	
    private IEnumerator BornEvilExplosionProcess()
    {
        // Each step starts from the hit point plus the head's displacement from origin_pos and
        // rises 0.5 per index, so the seventh is 3.0 up. The position is recomputed each step, so
        // the column follows the head as it moves, with 0.03 s between explosions.
        for(int i = 0; i < 7; i++)
        {
            //先计算出攻击判定位置
            Vector3 p = origin_hit_point.position + (this.transform.position - (Vector3)origin_pos);
            p.y += 0.5f * i;
            this.BornExplosion(p);
            yield return new WaitForSeconds(0.03f);
        }
    }

    private void BornExplosion(Vector3 born_p)
    {
        GameObject expl = ddSystem.effectsMgr.getEffectByName("demon_power_explode");
        expl.transform.position = born_p;
        DamageInfo di = expl.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        di.damage = this.atk_damage;
        di.tag = "eDamage_collider";
    }
}
}
