/*
 * Drives a monster that starts dormant: Start sets its animation to the unactivated state, and
 * discovering a hero plays the birth animation once, with isNeedBorn recording that it has
 * happened. Once awake, move makes a weighted choice of rest, retreat or approach whenever no
 * movement is running. attack swings only when the hero is in range and nearly level. Two stone
 * events switch the monster's damage factor between 0.6 and 1.
 */
using UnityEngine;

namespace Solvenex;

public class AI_Gargoyle : MonsterAI
{
    /// <summary>
    /// Cleared on the first birth and saved with the state, so a restored gargoyle is not treated
    /// as unborn.
    /// </summary>
    private bool isNeedBorn = true;


    protected override void Start()
    {
        base.Start();
        monsterAnim.unactivated();
    }

    protected override void resetTarget()
    {
        base.resetTarget();
        if (null == attack_target)
        {
            attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 6f);
        }
        else
        {
            Transform t = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 5f);
            if (null != t)
            {
                attack_target = t;
            }
        }
    }

    protected override void discoverTarget()
    {
        base.discoverTarget();
        // Birth also replays whenever the animator still reports the unactivated state, even after
        // the flag is cleared.
        if (isNeedBorn || !monsterAnim.isNotInState("unactivated"))
        {
            isNeedBorn = false;
            monsterAnim.born();
        }
    }


    protected override void move()
    {
        base.move();

        if (m_moveType == MonsterMoveType.None)
        {
            // One roll of 0–9 decides. 0 rests (10%). Otherwise, a target nearer than 3 with no
            // attack pending makes it back off. Rolls 1–4 use the three-way approach and 5–9 the
            // Y-preferred approach.
            int rand = Random.Range(0, 10);
            if (rand == 0)
            {
                beginRest(Random.Range(0.3f, 1f));
            }
            else if (dist_2_target < 3f && !doAttack)
            {
                beginMoveAwayForTarget(Random.Range(0.5f, 2f), 7f, Random.Range(0f, 0.15f));
            }
            else if (rand < 5)
            {
                beginMoveToTargetThreeWay(Random.Range(1f, 3f), 2f);
            }
            else
            {
                beginMoveToTargetYPrefered(Random.Range(1f, 2f), 5, 0.3f);
            }
        }
        // Checked on every call after the roll, so a blocked gargoyle starts block movement even
        // if it just picked another move.
        if (this.monster.moveHandler.isBlock())
        {
            beginBlockMove(2f);
        }
    }

    protected override void attack()
    {
        base.attack();

        if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.2f)
        {
            if (monsterAnim.isCanAtk())
            {
                doAttack = false;
                monsterAnim.attack0();
                turnToTarget();
            }
        }
    }

    [OPS.Obfuscator.Attribute.DoNotRename]
    private void EvtBecomeStone()
    {
        monster.damage_factor = .6f;
    }

    // 变成 Stone 的效果失效
    [OPS.Obfuscator.Attribute.DoNotRename]
    private void EvtStoneRecover()
    {
        monster.damage_factor = 1f;
    }


    public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("isNeedBorn", this.isNeedBorn);
    }
    public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("isNeedBorn", out this.isNeedBorn);
    }
}
