/*
 * A head variant whose EvtBornExplosion event spawns six explosion effects around its sort object;
 * otherwise it behaves like the base head. Each explosion is an effect from the effects manager.
 * Its damage object gets 90% of the head's difficulty-scaled damage, truncated to int, and the
 * enemy damage tag.
 */
using OPS.Obfuscator.Attribute;
using ND;
using UnityEngine;

namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_Head_E : AI_Boss_DeathSpiritFinal_Head_Base
{// Start is called before the first frame update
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
    private void EvtBornExplosion()
    {
        Vector3 p = sort_obj.position;
        p.y -= 0.1f;
        // The six points form a ring centred 0.1 below the sort object: two at ±1.4 on x, and four
        // at ±0.7 on x and ±0.35 on y.
        Vector3[] born_pos_array = new Vector3[]{
            new Vector3(1.4f, 0, 0) + p,
            new Vector3(0.7f, 0.35f, 0) + p,
            new Vector3(0.7f, -0.35f, 0) + p,
            new Vector3(-0.7f, 0.35f, 0) + p,
            new Vector3(-0.7f, -0.35f, 0) + p,
            new Vector3(-1.4f, 0, 0) + p,
        };
		for (int i = 0; i < 6; i++)
		{
            this.BornExplosion(born_pos_array[i]);
        }
        
        
    }

    private void BornExplosion(Vector3 born_p)
	{
        GameObject expl = ddSystem.effectsMgr.getEffectByName("evil_explode_effect");
        expl.transform.position = born_p;
        // Each effect must have a noumenon/damageObject child with a DamageInfo, or this line
        // throws.
        DamageInfo di = expl.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        di.damage = (int)(atk_damage * 0.9f);
        di.tag = "eDamage_collider";
    }
}
}
