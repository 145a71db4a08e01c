/*
 * A head variant that changes head_main's drawing layer around the base behaviour. Born puts it on
 * the Background layer, and a coroutine moves it to Entity 13 seconds later. BossDie sends it back
 * to Background after the base marks the head over and plays die.
 */
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using ND;
using UnityEngine;

namespace Solvenex
{
public class AI_Boss_DeathSpiritFinal_Head_D : AI_Boss_DeathSpiritFinal_Head_Base
{
    public GameObject head_main;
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

    public override void Born()
	{
        base.Born();
        //先置于舞台后方
        GameObjectProcessor.ChangeObjectSortingLayer(head_main, "Background", null, 5);
        StartCoroutine(BornTimer());
	}

    private IEnumerator BornTimer()
    {
        yield return new WaitForSeconds(13f);
        //置于前方
        GameObjectProcessor.ChangeObjectSortingLayer(head_main, "Entity");
    }

    public override void BossDie()
    {
        base.BossDie();
        //置于后方
        GameObjectProcessor.ChangeObjectSortingLayer(head_main, "Background", null, 5);
    }
}
}
