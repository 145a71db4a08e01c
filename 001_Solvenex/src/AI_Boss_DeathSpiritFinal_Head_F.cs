/*
 * A head variant whose EvtBornImpact event spawns the impact prefab where the head's own damage
 * object is. The impact is parented to the current stage's temporary layer and turned with
 * changeDir(-1). It copies the head's difficulty-scaled damage and the tag of its own damage info.
 */
using OPS.Obfuscator.Attribute;
using ND;
using UnityEngine;

namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_Head_F : AI_Boss_DeathSpiritFinal_Head_Base
{
    public GameObject impact_prefab;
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
    private void EvtBornImpact()
    {
        GameObject impact = GameObject.Instantiate<GameObject>(impact_prefab);
        // m_damageInfo is set only when Start found a noumenon/damageObject child, and this method
        // needs it.
        impact.transform.position = this.m_damageInfo.transform.position;
        impact.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
        impact.GetComponent<Entity>().changeDir(-1);
        var dmgInfo = impact.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
        dmgInfo.damage = this.atk_damage;
        dmgInfo.tag = this.m_damageInfo.tag;
    }
}
}
