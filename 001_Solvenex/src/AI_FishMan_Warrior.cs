/*
 * A shield-carrying fish-man AI. When the "skill" animation plays, LateUpdate turns the shield on
 * through IsShield, and the setter applies or reverses the speed, damage, hard-value and animator
 * changes together with the shield visuals. Incoming hits reach CreatureBeAttackedBefore. There,
 * the master client either breaks the shield at once for frontal hits or adds up hard values until
 * breakShieldValue is exceeded, then sends RpcBrokenShield to all clients. Breaking the shield
 * starts a randomized cooldown before the skill can run again.
 */
using System;
using Framework.State;
using DrareRix;
using ND;
using NET_Solvenex;
using Photon.Pun;
using Solvenex;
using UnityEngine;

public class AI_FishMan_Warrior : MonsterAI
{
    public int breakShieldValue;          //一次打碎护盾的硬直量
    public float shieldDamageFactor;       //护盾减伤
    public float shieldMoveSpeedUp;        //护盾加速
    public float shieldSkillCD;       //护盾技能cd
    public float shieldDis;             //释放技能的距离

    public RuntimeAnimatorController normalAniCtrl;  //普通状态下的 AniCtrl
    public RuntimeAnimatorController shieldAniCtrl;  //护盾状态下的 AniCtrl

    /// <summary>
    /// Hard value added up during the current shield; it is reset whenever IsShield changes.
    /// </summary>
    int totalHardValue = 0;   //记录一次护盾期受到的硬直量
    BodyCollideDetector detector;  //检测器

    GameObject shieldEffect;
    GameObject shieldGlow;

    bool isShield = false;
    public bool IsShield
    {
        get
        {
            return isShield;
        }
        set
        {
            // Setting the same value does nothing, so the speed change is never applied twice.
            if (isShield == value)
            {
                return;
            }

            isShield = value;
            // The speed boost is added when the shield goes on and subtracted when it goes off;
            // example: shieldMoveSpeedUp 0.3 takes the factor from 1.0 to 1.3 and back to 1.0.
            int sign = isShield ? 1 : -1;
            totalHardValue = 0;
            monster.moveSpeed_factor += sign * shieldMoveSpeedUp;
            monster.damage_factor = isShield ? shieldDamageFactor : 1f;
            // While shielded, the hit and fall-down hard-value bases rise from 5 to 20 and from 20
            // to 1000.
            monster.m_beAttackedHardValueBase = isShield ? 20 : 5;
            monster.m_fellDownHadValueBase = isShield ? 1000 : 20;
            monsterAnim.animator.runtimeAnimatorController = isShield ? shieldAniCtrl : normalAniCtrl;
            shieldEffect.SetActive(isShield);
            shieldGlow.SetActive(isShield);
            monster.born();
        }
    }

    protected override void Start()
    {
        base.Start();

        // With more than one hero, the threshold is raised by 1.5x and truncated; example: 25
        // becomes 37.
        if (ddSystem.heros.Count > 1)   //多人游戏增加护盾抗打击值
        {
            breakShieldValue = (int)(breakShieldValue * 1.5f);
        }

        //技能设置
        skill_timer = 0.0f;
        skill_rate = shieldSkillCD;
        detector = GetComponentInChildren<BodyCollideDetector>();
        shieldEffect = transform.Find("noumenon/fishMan_shaman/body/handR/palmR/sheild/ice_charge").gameObject;
        shieldGlow = transform.Find("noumenon/fishMan_shaman/body/handR/palmR/sheild/fishMan_shield_effect").gameObject;
    }


    protected override void resetTarget()
    {
        //重新定义目标
        base.resetTarget();

        if (null == this.attack_target)
        {
            // With no target, the search radius is 8; once a target is held, it is 18.
            this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, this.transform, 8.0f);
        }
        else
        {
            this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, this.transform, 18.0f);
        }
    }

    protected override void Update()
    {
        base.Update();
        if (!this.monster.IsAlive)
        {
            monsterAnim.animator.speed = 1; //在死亡后恢复动画速率
            monster.AnimatorSpeedFactor = 1;
        }
    }

    private void LateUpdate()
    {
        // This runs after Update each frame: entering the "skill" animation while unshielded
        // raises the shield.
        if (!IsShield && !monsterAnim.isNotInState("skill"))
        {
            StartShield();
        }
        // damage_factor is reassigned every frame: 0.5 while shielded and not attacking, otherwise
        // 1. This replaces the values set by the IsShield setter and by ShieldAttackStart/End.
        if (IsShield && !monsterAnim.isAttacking())
        {
            monster.damage_factor = 0.5f;
        }
        else
        {
            monster.damage_factor = 1;
        }
    }

    protected override void move()
    {
        base.move();
        if (this.m_moveType == MonsterMoveType.None)
        {
            int randomVal = UnityEngine.Random.Range(0, 10);
            if (randomVal == 0)
            {
                this.beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
            }
            else if (dist_2_target > 2)//在怪物距离目标较近时更倾向于向目标y靠近
            {
                if (randomVal < 6)
                {
                    this.beginMoveToTargetYPrefered(4.0f, 5, 1.2f);
                }
                else
                {
                    this.beginMoveToTargetThreeWay(6.0f, 2.5f);
                }
            }
            else
            {
                // When close, values 1..3 back away, 4..7 circle the target and 8..9 rest.
                if (randomVal < 4)
                {
                    this.beginMoveAwayForTarget(UnityEngine.Random.Range(1f, 2f), 4.0f, 0.2f);
                }
                else if (randomVal < 8)
                {
                    this.beginMoveToAround(UnityEngine.Random.Range(0.5f, 2), 4.0f, 3f);
                }
                else
                {
                    this.beginRest(UnityEngine.Random.Range(0.5f, 1));
                }
            }

        }

        if (monster.moveHandler.isBlock())//碰到墙了
        {
            this.beginBlockMove(2.0f);
        }

    }


    protected override void attack()
    {
        base.attack();
        if (this.doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && monsterAnim.isCanAtk())
        {
            doAttack = false;
            this.turnToTarget();
            //播放攻击动作
            monsterAnim.attack0();
            this.beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
        }
        else if (!isShield && doSkill && dist_2_target < shieldDis && diff_y_abs < 2.0f && monsterAnim.isCanSkill())
        {
            this.turnToTarget();
            //播放技能
            monsterAnim.skill();
        }
    }

    public void StartShield()
    {
        IsShield = true;
    }

    public void RpcBrokenShield(bool anim = true)
    {
        // If the shield is already down, the call returns, so repeated RPCs change nothing.
        if (!IsShield)
        {
            return;
        }

        IsShield = false;
        doSkill = false;

        detector.special_beAtkEffect = "";
        // anim true plays skillA; false plays beAttakedB.
        if (anim)
        {
            monsterAnim.animator.CrossFade("skillA", 0.1f);
        }
        else
        {
            monsterAnim.animator.CrossFade("beAttakedB", 0.1f);
        }
        // Range(8, 12) yields 8..11, so the cooldown is 80% to 110% of skill_rate; example:
        // skill_rate 10 gives 8 to 11.
        skill_timer = UnityEngine.Random.Range(8, 12) * skill_rate / 10f;
    }

    void ShieldAttackStart()
    {
        // LateUpdate reassigns damage_factor every frame.
        monster.damage_factor = 1.0f;
    }

    void ShieldAttackEnd()
    {
        monster.damage_factor = shieldDamageFactor;
    }

    private void CreatureBeAttackedBefore(DamageInfo damageInfo)
    {
        if (!IsShield)
        {
            return;
        }

        // Example: back_dis 0.5 gives +1, and with getDir() 1 the product is positive, so the hit
        // counts as frontal; back_dis 0 counts as -1.
        bool isFrontal = (damageInfo.back_dis > 0 ? 1 : -1) * monster.getDir() > 0;//伤害来自怪物正面

        detector.special_beAtkEffect = monsterAnim.isAttacking() || isFrontal ? "" : "breakShield";

        // Only the master client decides when the shield breaks, and the result reaches everyone
        // through the RPC.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        DDSystem.FuncRpcBool rpc = RpcBrokenShield;
        if (isFrontal)
        {
            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, rpc, photonView.ViewID, false);
            return;
        }
        // Each hit adds at least 1; example: with breakShieldValue 10 and zero-hard hits, the
        // eleventh hit reaches 11 > 10 and breaks the shield.
        totalHardValue += damageInfo.hard_value + 1;
        if (totalHardValue > breakShieldValue)
        {
            DDSystem.Instance.CallRpcByViewID(RpcTarget.All, rpc, photonView.ViewID, true);
        }
    }

    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("totalHardValue", totalHardValue);
        // The string passes through ND.Utility on save and on restore.
        saveDict.SetAttribute("detector.special_beAtkEffect", ND.Utility.ParseToLudeoNull(detector.special_beAtkEffect));
        saveDict.SetAttribute("isShield", isShield);
    }

    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("totalHardValue", out totalHardValue);
        string special_beAtkEffect;
        saveDict.TryGetAttribute("detector.special_beAtkEffect", out special_beAtkEffect);
        detector.special_beAtkEffect = ND.Utility.ParseFromLudeoNull(special_beAtkEffect);
        // The field is restored directly, without the setter, so no speed, animator or effect
        // changes are applied on restore.
        saveDict.TryGetAttribute("isShield", out isShield);
    }
}
