/*
 * A shaman fish-man AI. It chases heroes, makes tactical jumps toward or away from its target,
 * lunges with a melee attack and casts an inspire skill that buffs other fish-man monsters. move()
 * decides on jump-backs, tactical jumps and wandering, and attack() starts attacks or the skill.
 * Each frame, attack() then runs the handler for whichever animation state is playing: attack0
 * lunges, skillA moves the jump and skill applies inspire. Being hit sets isRevenge and requests a
 * jump-back. The list of buffed view IDs is sent to all clients by RPC, and the buffs are undone
 * when this object is destroyed.
 */
using System;
using System.Collections.Generic;
using Framework.State;
using DrareRix;
using MiniJSON;
using Newtonsoft.Json;
using ND;
using NET_Solvenex;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Solvenex;
using UnityEngine;

public class AI_FishMan_Sherman : MonsterAI
{
    public float searchingScan = 15.0f;      //搜寻玩家的距离范围
    public float normalAttackForwardDis = 18;    //近身攻击出拳距离
    public float jumpMoveStartRate = 0.38f;    //移动开始时间
    public float jumpDuration = 0.87f;    //完全移动过的时间

    public float tacticalJumpConsiderDis = 2.0f;   //多少距离就考虑使用跳战术
    public float tacticalJumpMaxDis = 6.0f;   //多少距离就用战术
    public float tacticalJumpCDDefault = 5.0f;//战术跳跃CD
    public float inspireCD = 300;  //鼓舞技能cd

    public GameObject inspireObjectPrefab;   //鼓舞动画对象


    /// <summary>
    /// Landing point of the current jump, set by taticalJump or taticalJumpBack.
    /// </summary>
    Vector2 tacticalJumpPoint = Vector2.zero;
    private float tacticalJumpCD = 0.0f; //用来计时
    private bool isForward = false;    //近身攻击标记
    /// <summary>
    /// Seconds since the jump began; it feeds the easing in taticalJumpProcess.
    /// </summary>
    private float jumpingTime = 0.0f;
    /// <summary>
    /// Vector from the start position to tacticalJumpPoint; its length and direction shape the
    /// per-frame offset.
    /// </summary>
    private Vector2 jumpDis = Vector2.zero;
    private float smokerTimer = 0;  //烟雾计时器
    /// <summary>
    /// View IDs of monsters already buffed, so that no monster is buffed twice; the list is
    /// replaced on every client by syncInspiredFishmenList.
    /// </summary>
    private List<int> inspiredFishmanViewIdList = new List<int>();

    private bool isRevenge = false;
    /// <summary>
    /// Set when this monster is hit, and used up by move() on the next frame the animation allows
    /// an attack.
    /// </summary>
    private bool isWantJumpBack = false;
    /// <summary>
    /// Seconds the target has stayed within 2 units; the value is reset as soon as the target moves
    /// further away.
    /// </summary>
    private float dangerWatchTime = 0; //目标在面前多久了
    /// <summary>
    /// Number of jump-backs during one close encounter, capped at 4 and reset when the target
    /// leaves the 2-unit range.
    /// </summary>
    private int jumpBackTimes = 0;

    /// <summary>
    /// Path under each monster where the inspire effect is attached and where it is looked up by
    /// name.
    /// </summary>
    private string iconPosition = "noumenon/fishMan_shaman/body/head";    //绑定位置

    protected override void Start()
    {
        base.Start();
        // The skill cadence comes from inspireCD, and skill_timer starts from 30.
        skill_rate = inspireCD;
        skill_timer = 30;
        inspiredFishmanViewIdList = new List<int>();
        MonsterBeAttackedSub.Instance.addObserver(this);
    }

    protected override void Update()
    {
        base.Update();
        if (!this.monster.IsAlive)
        {
            this.monsterAnim.animator.speed = 1; //在死亡后恢复动画速率
            monster.AnimatorSpeedFactor = 1;

        }
    }

    protected override void resetTarget()
    {
        //重新定义目标
        base.resetTarget();

        // With no target, the nearest hero within searchingScan is taken; with a target, a random
        // discovered hero within 5 may replace it, and the current target is kept when none is
        // found.
        if (null == this.attack_target)
        {
            this.attack_target = MyAI.getNearestTransform(this.hero_layer.transform, this.transform, this.searchingScan);
        }
        else
        {
            Transform randomTrans = MyAI.getRandomTransformDiscovered(this.hero_layer.transform, this.transform, 5.0f);
            if (randomTrans != null)
            {
                this.attack_target = randomTrans;
            }
        }
    }

    protected override void move()
    {
        base.move();

        if (this.isWantJumpBack && monsterAnim.isCanAtk())
        {
            // The request is cleared even when the target is 3 or more units away, so a far target
            // cancels the jump-back.
            isWantJumpBack = false;
            //近了就往后跳一段
            if (this.dist_2_target < 3)
            {
                this.taticalJumpBack(3.0f);
                return;
            }
        }

        // Tactical jumps are considered only once the cooldown has run out; a jump or jump-back
        // sets it back to tacticalJumpCDDefault.
        if (tacticalJumpCD > 0.0f)
        {
            tacticalJumpCD -= Time.deltaTime;
        }
        else
        {
            // Example: AttackDis 1.5 with the defaults 2 and 6 allows a jump only at distances
            // between 3.5 and 6. If AttackDis + tacticalJumpConsiderDis reaches
            // tacticalJumpMaxDis, no tactical jump can happen.
            if (this.dist_2_target > this.monster.AttackDis + tacticalJumpConsiderDis && this.dist_2_target < tacticalJumpMaxDis)
            {
                this.taticalJump(); //往目标方向跳
            }
        }

        if (dist_2_target < 2.0f)
        {
            dangerWatchTime += Time.deltaTime;
        }
        else
        {
            dangerWatchTime = 0f;
            jumpBackTimes = 0;
        }
        // A jump-back needs the target close on both axes for more than 0.7 s and fewer than 4
        // jump-backs so far; example: with 60 fps, about 43 close frames pass before the first
        // jump-back.
        if (this.diff_x_abs < 1.5f && diff_y_abs < 0.2f && monsterAnim.isCanAtk() && dangerWatchTime > 0.7f && jumpBackTimes < 4)
        {
            isWantJumpBack = false;
            dangerWatchTime = 0f;
            jumpBackTimes++;
            this.taticalJumpBack(this.monster.propertiesInspector.CurrentHp <= this.monster.propertiesInspector.CurrentHp * 0.5f ? 3.0f : 2.2f);
        }

        if (this.m_moveType == MonsterMoveType.None)
        {
            // One chance in ten to rest; otherwise a three-way move toward the target.
            int randomVal = UnityEngine.Random.Range(0, 10);
            if (randomVal == 0)
            {
                this.beginRest(UnityEngine.Random.Range(0.2f, 1.5f));
            }
            else
            {
                this.beginMoveToTargetThreeWay(3.0f, 2.5f);
            }
        }

        if (monster.moveHandler.isBlock())
        {
            this.beginBlockMove(2.0f);
        }

    }

    protected override void attack()
    {
        base.attack();

        // The diff_x_abs > AttackDis / 2 test stops attacks when the target is too close
        // horizontally; example: AttackDis 2 needs a horizontal gap above 1 and a total distance
        // below 2.
        if (dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && diff_x_abs > monster.AttackDis / 2.0f && doAttack && monsterAnim.isCanAtk() && !isWantJumpBack)
        {
            doAttack = false;
            this.turnToTarget();
            //播放攻击动作
            this.normalAttack();

            if (UnityEngine.Random.Range(0, 100) < 20)
            {
                this.beginMoveAwayForTarget(UnityEngine.Random.Range(1f, 3f), UnityEngine.Random.Range(2f, 5f), 0.12f);
            }
            else
            {
                this.beginRest(UnityEngine.Random.Range(0.2f, 1.0f));
            }

        }

        // As soon as the skill is ready, revenge mode is switched on, so in the next test only
        // doSkill and isCanAtk still matter.
        if (this.doSkill)
        {
            this.isRevenge = true;
        }

        if (this.isRevenge && this.doSkill && monsterAnim.isCanAtk())
        {
            this.inspireFishMan();
        }


        // isNotInState returns true when the animation is not in that state, so the negation picks
        // the handler for the current state, and that handler runs every frame while the state
        // plays.
        if (!monsterAnim.isNotInState("attack0"))
        {
            this.normalAttackForward();
        }
        else if (!monsterAnim.isNotInState("skillA"))
        {
            this.taticalJumpProcess();
        }
        else if (!monsterAnim.isNotInState("skill"))
        {
            this.inspireFishManProcess();
        }

    }


    protected override void monsterBeAttackedBefore(AttackInfo attackInfo)
    {
        // On the first hit, the shaman asks for a jump-back, sets skill_timer to 1.3, clears
        // doSkill and enters revenge mode.
        if (!isRevenge)
        {
            isWantJumpBack = true;
            skill_timer = 1.3f;
            doSkill = false;
            isRevenge = true;
        }
        else
        {
            // Range(0, 10) > 3 holds for 4..9, so later hits ask for a jump-back six times in ten.
            if (UnityEngine.Random.Range(0, 10) > 3)
            {
                isWantJumpBack = true;
            }
        }
    }


    private void normalAttack()
    {
        monsterAnim.attack0();
        // Clearing isForward lets normalAttackForward apply the lunge once for this attack.
        this.isForward = false;
    }

    private void normalAttackForward()
    {
        // Past 27% of the attack0 clip, a single forward offset of normalAttackForwardDis (18 by
        // default) is applied in the facing direction.
        if (monsterAnim.cur_stateInfo.normalizedTime > 0.27f && !this.isForward)
        {
            monster.moveHandler.offset_x = normalAttackForwardDis * (monster.getDir());
            this.isForward = true;
        }
    }

    private void taticalJump()
    {
        if (null == attack_target)
        {
            return;
        }

        this.turnToTarget();

        tacticalJumpCD = tacticalJumpCDDefault; //CD设置

        monsterAnim.animator.CrossFade("skillA", 0.1f);

        // aggviewNormal points from the target to this monster.
        Vector2 aggviewNormal = (Vector2)(this.monster.transform.position - attack_target.position).normalized;
        // The landing point is AttackDis from the target horizontally, on this monster's side, at
        // the target's y. Example: monster at (10,0), target at (4,0) and AttackDis 1.5 give a
        // normal of (1,0) and a point of (5.5,0).
        tacticalJumpPoint = new Vector2(attack_target.position.x + (aggviewNormal * this.monster.AttackDis).x, attack_target.position.y);

        this.jumpingTime = 0.0f;

        // Continuing the example, jumpDis is (-4.5, 0).
        this.jumpDis = this.tacticalJumpPoint - (Vector2)this.monster.transform.position;
    }

    private void taticalJumpBack(float jumpPow = 3.0f)
    {
        if (null == attack_target)
        {
            return;
        }

        this.turnToTarget();

        tacticalJumpCD = tacticalJumpCDDefault; //CD设置

        monsterAnim.animator.CrossFade("skillA", 0.1f);

        Vector2 aggviewNormal = (Vector2)(this.monster.transform.position - attack_target.position).normalized;
        // The jump-back lands jumpPow further from the target, scaled only along the x part of the
        // normal, and keeps the monster's own y. Example: monster at (5,0), target at (4,0) and
        // jumpPow 3 give (8,0).
        tacticalJumpPoint = new Vector2(this.monster.transform.position.x + (aggviewNormal * jumpPow).x, this.monster.transform.position.y);

        this.jumpingTime = 0.0f;

        this.jumpDis = this.tacticalJumpPoint - (Vector2)this.monster.transform.position;
    }

    private void taticalJumpProcess()
    {
        jumpingTime += Time.deltaTime;
        // Displacement is applied only between 38% and 95% of the skillA clip.
        if (monsterAnim.cur_stateInfo.normalizedTime > 0.38f && monsterAnim.cur_stateInfo.normalizedTime < 0.95f)
        {
            // The eased distance is divided by the elapsed time to give this frame's offset.
            // jumpingTime is already above 0 here because it is increased first. Example:
            // |jumpDis| 4.5, t 0.435 and d 0.87 give 4.5*(0.25+1) = 5.625, and 5.625 / 0.435 ≈
            // 12.9.
            float distance = this.easeOutQuint(this.jumpingTime, 0, this.jumpDis.magnitude, jumpDuration) / this.jumpingTime;

            Vector2 offsetVec = this.jumpDis.normalized * distance;
            monster.moveHandler.offset_x = offsetVec.x;
            monster.moveHandler.offset_y = offsetVec.y;
        }

        //往后跳烟雾特效
        if (monsterAnim.cur_stateInfo.normalizedTime > 0.8f)
        {
            smokerTimer -= Time.deltaTime;
            if (smokerTimer < 0)
            {
                smokerTimer = UnityEngine.Random.Range(0.15f, 0.3f);
                monster.BornSmoke(this.transform.position);
            }
        }
    }


    /// <summary>
    /// Returns c*((t/d - 1)^2 + 1) + b, which gives 2c + b at t = 0 and c + b at t = d.
    /// </summary>
    private float easeOutQuint(float t, float b, float c, float d)
    {
        return c * (Mathf.Pow(t / d - 1f, 2) + 1f) + b;
    }

    //鼓舞个体
    private void inspireFishMan()
    {
        // This only starts the skill animation; the buffs are applied later by
        // inspireFishManProcess.
        isRevenge = true;
        monsterAnim.animator.CrossFade("skill", 0.1f);
    }

    //鼓舞个体进程
    private void inspireFishManProcess()
    {
        // The buff is applied once the skill clip is 80% done, and only while doSkill is still
        // set.
        if (monsterAnim.cur_stateInfo.normalizedTime < 0.8f || !this.doSkill || null == ddSystem)
        {
            return;
        }

        Transform MonsterLayer = ddSystem.stageCtrl.cur_stage.monster_layer;
        // Every child of the monster layer whose name contains "fishMan" and that has no inspire
        // effect attached is a candidate.
        for (int j = 0; j < MonsterLayer.childCount; j++)
        {
            Transform monsters = MonsterLayer.GetChild(j);
            Transform effTrans = monsters.Find(this.iconPosition + "/" + inspireObjectPrefab.transform.name);

            if (monsters.name.Contains("fishMan") && null == effTrans)
            {
                Monster monster = monsters.GetComponent<Monster>();

                if (this.inspiredFishmanViewIdList.Contains(monster.photonView.ViewID))
                {
                    continue;
                }

                // Each buffed monster gets +0.2 move speed, +0.2 damage and a 1.15x animation
                // speed, and it takes over the shaman's target. removeAllInspire subtracts and
                // divides by the same amounts.
                monster.moveSpeed_factor += 0.2f;
                monster.attack_damage_factor += 0.2f;
                this.inspiredFishmanViewIdList.Add(monster.photonView.ViewID);
                //属性翻新
                monster.multiplyAnimSpeedFactor(1.15f);
                monsters.GetComponent<MonsterAI>().setAttackTarget(this.attack_target);
            }
        }

        //同步list
        DDSystem.FuncRpcString syncFunc = syncInspiredFishmenList;
        ddSystem.CallRpcByViewID(RpcTarget.All, syncFunc, monster.photonView.ViewID, MiniJSON.Json.Serialize(this.inspiredFishmanViewIdList));

        DDSystem.FuncRpcVoid effFuncVoid = setAllInspireEffect;
        ddSystem.CallRpcByViewID(RpcTarget.All, effFuncVoid, monster.photonView.ViewID);

        // Clearing doSkill ends this cast, so the loop runs once per skill.
        this.doSkill = false;
    }

    private void syncInspiredFishmenList(string monsterDataJson)
    {
        List<int> viewList = new List<int>();
        // A null payload replaces the list with an empty one.
        if (monsterDataJson != null)
        {
            viewList = LitJson.JsonMapper.ToObject<List<int>>(monsterDataJson);
        }

        this.inspiredFishmanViewIdList = viewList;
    }

    private void setAllInspireEffect()
    {
        if (inspiredFishmanViewIdList.Count < 1)
        {
            return;
        }

        // Every listed view ID is passed to setInspireEffect, walking backward through the list.
        for (int i = inspiredFishmanViewIdList.Count - 1; i > -1; i--)
        {
            setInspireEffect(inspiredFishmanViewIdList[i]);
        }
    }

    private void setInspireEffect(int netId)
    {
        if (inspireObjectPrefab == null)
        {
            return;
        }

        var monsterPhoto = PhotonView.Find(netId);
        if (monsterPhoto != null)
        {
            Transform effTrans = monsterPhoto.transform.Find(this.iconPosition + "/" + inspireObjectPrefab.transform.name);

            // An effect that is already attached is left alone, so repeated RPCs add no
            // duplicates.
            if (null != effTrans)
            {
                return;
            }

            GameObject inspireObject = UnityEngine.Object.Instantiate(inspireObjectPrefab);
            // The copy is given the prefab's name so that later Find calls by iconPosition + "/" +
            // name can locate it.
            inspireObject.transform.name = inspireObjectPrefab.transform.name;
            inspireObject.transform.parent = monsterPhoto.transform.Find(this.iconPosition);
            inspireObject.transform.localPosition = new Vector3(0.2f, 0.85f, -0.25f);
            inspireObject.transform.localScale = inspireObjectPrefab.transform.localScale;
            inspireObject.transform.localRotation = inspireObjectPrefab.transform.localRotation;
        }
    }

    private void removeAllInspire()
    {
        if (ddSystem == null)
        {
            return;
        }

        if (inspiredFishmanViewIdList.Count < 1)
        {
            return;
        }

        for (int i = inspiredFishmanViewIdList.Count - 1; i > -1; i--)
        {
            // Monsters whose view can no longer be found are skipped.
            var monsterPhoto = PhotonView.Find(inspiredFishmanViewIdList[i]);

            if (monsterPhoto != null)
            {
                Transform inspireEff = monsterPhoto.transform.Find(this.iconPosition + "/" + inspireObjectPrefab.transform.name);
                Monster monster = monsterPhoto.GetComponent<Monster>();
                if (inspireEff)
                {
                    Destroy(inspireEff.gameObject);
                }
                if (monster)
                {
                    // These reverse the amounts added in inspireFishManProcess.
                    monster.moveSpeed_factor -= 0.2f;
                    monster.attack_damage_factor -= 0.2f;
                    //属性翻新
                    monster.divideByAnimSpeedFactor(1.15f);
                }
            }
        }
    }


    void OnDestroy()
    {
        if (null == ddSystem)
        {
            return;
        }

        // The buffs are removed first, before other shamans are touched.
        removeAllInspire();


        Transform MonsterLayer = ddSystem.stageCtrl.cur_stage.monster_layer;
        for (int j = 0; j < MonsterLayer.childCount; j++)
        {
            Transform monsters = MonsterLayer.GetChild(j);
            // Every other shaman in the layer enters revenge mode, loses its ready skill and gets
            // skill_timer = 2.0.
            if (monsters.name.Contains("fishMan_Shaman") && monsters != this.transform)
            {
                AI_FishMan_Sherman monsterAI = monsters.GetComponent<AI_FishMan_Sherman>();
                if (null != monsterAI)
                {
                    monsterAI.isRevenge = true;
                    monsterAI.doSkill = false;
                    monsterAI.skill_timer = 2.0f;
                }
            }
        }
    }

    public override void SetSaveState(TorritroStateObject saveDict)
    {
        base.SetSaveState(saveDict);
        saveDict.SetAttribute("tacticalJumpCD", tacticalJumpCD);
        // The Vector2 fields are stored as Vector3 with z = 0.
        saveDict.SetAttribute("tacticalJumpPoint", (Vector3)tacticalJumpPoint);
        saveDict.SetAttribute("isForward", isForward);
        saveDict.SetAttribute("jumpingTime", jumpingTime);
        saveDict.SetAttribute("jumpDis", (Vector3)jumpDis);
        saveDict.SetAttribute("smokerTimer", smokerTimer);
        saveDict.SetAttribute("isRevenge", isRevenge);
        saveDict.SetAttribute("isWantJumpBack", isWantJumpBack);
        saveDict.SetAttribute("dangerWatchTime", dangerWatchTime);
        saveDict.SetAttribute("jumpBackTimes", jumpBackTimes);
    }

    public override void RestoreState(TorritroStateObjectRestore saveDict)
    {
        base.RestoreState(saveDict);
        saveDict.TryGetAttribute("tacticalJumpCD", out tacticalJumpCD);
        // The value is read into a Vector3 and then assigned to the Vector2 field, which drops z.
        Vector3 savedJumpPoint = default(Vector3);
        saveDict.TryGetAttribute("tacticalJumpPoint", ref savedJumpPoint);
        tacticalJumpPoint = savedJumpPoint;
        saveDict.TryGetAttribute("isForward", out isForward);
        saveDict.TryGetAttribute("jumpingTime", out jumpingTime);
        Vector3 savedJumpDis = default(Vector3);
        saveDict.TryGetAttribute("jumpDis", ref savedJumpDis);
        jumpDis = savedJumpDis;
        saveDict.TryGetAttribute("smokerTimer", out smokerTimer);
        saveDict.TryGetAttribute("isRevenge", out isRevenge);
        saveDict.TryGetAttribute("isWantJumpBack", out isWantJumpBack);
        saveDict.TryGetAttribute("dangerWatchTime", out dangerWatchTime);
        saveDict.TryGetAttribute("jumpBackTimes", out jumpBackTimes);
    }
}
