/*
 * A head variant with no behaviour of its own: each override only calls the base. After
 * base.Update, the repeated checks end the frame with nothing left to do.
 */
using OPS.Obfuscator.Attribute;
using ND;
using UnityEngine;

namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_Head_A : AI_Boss_DeathSpiritFinal_Head_Base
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

    protected override void UpdateCheckForAttack()
    {
        base.UpdateCheckForAttack();
    }

    public override void BossDie()
    {
        base.BossDie();
    }
}
}
