/*
 * Runs a shielded soldier whose master client replaces it with a separate shield-broken monster,
 * either on death or once accumulated hard value reaches a threshold. Two hit callbacks feed this.
 * CreatureBeAttackedHardValue adds to the running total, and CreatureBeAttackedBefore decides per
 * hit whether the body detector shows the shield-break effect. Update checks death before
 * base.Update and the total after it. ShieldBroken does its work only once. Movement and melee
 * follow the shared soldier pattern with wider chase ranges.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex;

/*
Game Design

    巡逻：在不同的点移动， 极为散漫状态或警觉状态
    攻击：靠近，外加打断玩家的技能

状态：
    散漫状态 -> 巡逻， 没东西
    警觉状态 -> 巡逻， 跟随

    攻击距离 1.5
    敏锐度：
        1. 跟踪锁定的敌人


*/


public class AI_ForgottenSoldier_Sheild : AI_ForgottenSoldier_Basic
{

    public GameObject shield_broken_prefab; // 盾牌碎裂的prefab

    // lv3 的变化：
    private BodyCollideDetector detector;

    /// <summary>
    /// Guards ShieldBroken, so only one replacement is spawned even if both Update checks pass in
    /// the same frame.
    /// </summary>
    private bool isShieldBroken = false; // 是否碎盾

    public int hardValue_forShield; // 碎盾至少要的 harvalue
    private int hardValue_total = 0; // 当前受累计的 hardValue


    protected override void Start()
    {
        base.Start();
        this.detector = GetComponentInChildren<BodyCollideDetector>();
        // With more than one hero the threshold rises by half and is truncated: 10 becomes 15, and
        // 7 becomes 10.
        if (ddSystem.heros.Count > 1)
        {
            hardValue_forShield = (int)(hardValue_forShield * (1.5f));
        }

    }
    protected override void resetTarget()
    {
        base.resetTarget();
        if (null == attack_target)
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 8f);
        }
        else
        {
            attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 18f);
        }
    }


    protected override void Update()
    {
        if (PhotonNetwork.IsMasterClient == true)
        {
            // 碎盾
            if (monster.IsAlive == false && monster.propertiesInspector.CurrentHp <= 0)
            {
                // Death is checked before base.Update and the hard-value total after it. Both lead
                // to the same one-shot replacement, and only the master client runs either check.
                ShieldBroken();
            }
        }

        base.Update();

        if (PhotonNetwork.IsMasterClient == true)
        {
            // A threshold of 0 passes on the first master Update, so the soldier is replaced at
            // once.
            if (hardValue_total >= hardValue_forShield)
            {
                ShieldBroken();
            }
        }
    }

    /// <summary>
    /// 碎盾
    /// </summary>
    void ShieldBroken()
    {
        if (this.isShieldBroken)
            return;

        this.isShieldBroken = true;
        this.hardValue_total = 0;

        // The replacement is created at (50, 50, 0) and then moved under the same parent onto this
        // soldier's position, facing the same way. Only after that does this monster destroy
        // itself.
        GameObject newGO = PunGameLobbyCtrl.InstantiateMasterObject(shield_broken_prefab.name, new Vector3(50, 50, 0), Quaternion.identity);
        newGO.transform.parent = this.transform.parent;
        newGO.transform.position = this.transform.position;
        newGO.GetComponent<Animator>().CrossFade("beAttackedA", 0.1f);
        newGO.GetComponent<Monster>().changeDir(monster.getDir());

        monster.DestorySelf();
    }


    protected override void move()
    {
        base.move();

        if (m_moveType == MonsterMoveType.None)
        {
            // Roll 0 rests. Beyond 2 units, rolls 1–5 approach Y-preferred and 6–9 approach
            // three-way. Within 2 units, rolls 1–3 back off, 4–7 move around the target, and 8–9
            // rest.
            int rand = Random.Range(0, 10);
            if (rand == 0)
            {
                beginRest(Random.Range(0.5f, 1.5f));
            }
            else if (dist_2_target > 2)
            {
                if (rand < 6)
                {
                    beginMoveToTargetYPrefered(4, 5, 1.2f);
                }
                else
                {
                    beginMoveToTargetThreeWay(6, 2.5f);
                }
            }
            else
            {
                if (rand < 4)
                {
                    beginMoveAwayForTarget(Random.Range(1f, 2f), 4f, 0.2f);
                }
                else if (rand < 8)
                {
                    beginMoveToAround(Random.Range(0.5f, 2f), 4f, 3f);
                }
                else
                {
                    beginRest(Random.Range(0.5f, 1.0f));
                }
            }
        }
        if (this.monster.moveHandler.isBlock())
        {
            beginBlockMove(2f);
        }
    }

    protected override void attack()
    {
        base.attack();

        if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.3f)
        {
            if (monsterAnim.isCanAtk())
            {
                doAttack = false;
                turnToTarget();

                if (Random.Range(0, 10) < 5)
                {
                    // 对单个目标
                    monsterAnim.attack0();
                }
                else
                {
                    // 对单个目标
                    monsterAnim.attack1();
                }


                beginRest(Random.Range(0.2f, 1.0f));
            }
        }
    }



    private void CreatureBeAttackedHardValue(int hard_value) // event function
    {
        this.hardValue_total += hard_value;
    }

    private void CreatureBeAttackedBefore(DamageInfo damageInfo) // event function
    {
        // back_dis above -0.1 counts as +1, otherwise -1, and multiplying by the facing gives the
        // hit side. For example, back_dis 0.5 with facing 1 gives 1, a back-side hit, while facing
        // -1 gives -1. The break effect is set only for front-side hits that land while the
        // soldier is not attacking.
        bool isBackDirAttack = ((damageInfo.back_dis > -0.1f ? 1 : -1) * monster.getDir()) > 0.0f;
        this.detector.special_beAtkEffect = monsterAnim.isAttacking() || isBackDirAttack ? "" : "breakShield";
    }

    public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        // The effect string passes through the ND.Utility conversion pair in both directions, and
        // each key here must match the one read in RestoreState.
        saveDict.SetAttribute("detector.special_beAtkEffect", ND.Utility.ParseToLudeoNull(this.detector.special_beAtkEffect));
        saveDict.SetAttribute("isShieldBroken", this.isShieldBroken);
        saveDict.SetAttribute("hardValue_total", this.hardValue_total);
    }
    public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        string att;
        saveDict.TryGetAttribute("detector.special_beAtkEffect", out att);
        this.detector.special_beAtkEffect = ND.Utility.ParseFromLudeoNull(att);
        saveDict.TryGetAttribute("isShieldBroken", out this.isShieldBroken);
        saveDict.TryGetAttribute("hardValue_total", out this.hardValue_total);
    }
}
