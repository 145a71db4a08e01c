/*
 * A summoned dinosaur companion follows its master, fights the nearest monster or opposing-team
 * hero, dashes at distant targets, and walks to nearby meat supplies to eat them. After
 * eatMeat_2_grow meals it spawns its bigger_one_prefab and hands over to it. Update runs the
 * follow, eat and dash states only on the owning client, but checks on every client whether all
 * monsters are dead so a dead dinosaur can revive. Start registers the instance with
 * StageChangedSub and OnDestroy removes it; onNotify then clears all pursuit state and revives it
 * on each stage change. EvtEatMeat, CreateBiggerObj and EvtGrowUp act only on the master client,
 * and SetSaveState/RestoreState persist the state fields under matching keys.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class AI_CharacterSummon_DinosaurA : AI_CharacterSummon_Monster, Observer
    {
        /// <summary>
        /// Each grown form is one level above the one that spawned it, because CreateBiggerObj
        /// increments level on the new object. Higher levels widen the follow band in Update: at
        /// level 1 the dinosaur starts following beyond 3 units and stops within 1.
        /// </summary>
        [System.NonSerialized]
        public int level = 1;
        /// <summary>
        /// Prefab for the next growth stage. A summon without one cannot grow, and in Start it
        /// grants the meat achievement to an owning master.
        /// </summary>
        public GameObject bigger_one_prefab;
        /// <summary>
        /// Number of meals that triggers growth. At 0 or below, Update never searches for meat.
        /// </summary>
        public int eatMeat_2_grow;
        /// <summary>
        /// Normalized dash direction set by attack(); Update moves along it at 2.2 × MoveSpeed
        /// while the run animation plays.
        /// </summary>
        Vector2 run_dir = Vector2.zero;
        /// <summary>
        /// Seconds left in the current dash, drawn from 1 to 2 when the dash starts.
        /// </summary>
        float run_timer;
        bool isMoveToMaster;
        bool isToEatMeat;
        Supply meat_supply;
        int eatMeat_number;
        bool isToGrowUp;
        /// <summary>
        /// Prevents a second delayToRevive coroutine from starting while one is already waiting.
        /// </summary>
        bool isEnemiesDie_2_recover = false;
        bool isBossBattle = false;
        Props _bigEgg;
        public Props bigEgg
        {
            get
            {
                return _bigEgg;
            }
        }

        protected override void Start()
        {          
            base.Start();

            // float.MaxValue gives the summon no practical lifetime limit.
            exist_duration = float.MaxValue;

            eatMeat_number = 0;

            skill_rate = 6.0f;
            // The daily-task buff raises hp and attack by 50%, rounding up: hp 101 becomes 152.
            // maxHp is then set to the buffed hp.
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.DinosaurMaster))
            {
                //释放的几率大
                skill_rate = Random.Range(5.5f, 6.5f);
                //攻击频率大
                attack_rate = Random.Range(1.4f, 2.0f);
                //移动速度略微提升
                monster.MoveSpeed = monster.MoveSpeed * Random.Range(1f, 1.2f);
                MonsterData monsterData = monster.GetComponent<MonsterData>();
                monsterData.hp = Mathf.CeilToInt(monsterData.hp * 1.5f);
                monsterData.attack = Mathf.CeilToInt(monsterData.attack * 1.5f);
                monster.propertiesInspector.maxHp = monsterData.hp;
            }
            // Subscribes to stage changes so onNotify runs; ClearSelfFromSub undoes this from
            // OnDestroy.
            StageChangedSub.getSingleton().addObserver(this);

            // A boss stage is recognised only by a scene object named BossStageCtrl.
            // delayConfirmBossBattle checks again after each stage change.
            if (GameObject.Find("BossStageCtrl") != null)
            {
                isBossBattle = true;
            }
            else
            {
                isBossBattle = false;
            }

            //成就判定                
            if (master && master.IsOwner && bigger_one_prefab == null) ddSystem.achievementMgr.GainAchievement(AchievementType.It_eat_up_all_of_my_meat);
        }

        protected override void Update()
        {
            base.Update();
            // The revive check below runs on every client, before the IsMine return; the behaviour
            // further down runs only on the owner.
            if (!photonView.isActived) return;

            if (master == null) return;

            if (ddSystem.stageCtrl.IsStageChanging)
            {
                return;
            }

            if (monster == null) return;
            //全体复活
            if (!monster.IsAlive && !isEnemiesDie_2_recover)
            {
                bool isRevive = true;
                foreach (Transform monster_transform in ddSystem.stageCtrl.cur_stage.monster_layer)
                {
                    Creature monster = monster_transform.GetComponent<Creature>();
                    if (monster != null && monster.gameObject.activeSelf && monster.IsAlive)
                    {
                        isRevive = false;
                        break;
                    }
                }
                if (isRevive)
                {
                    isEnemiesDie_2_recover = true;
                    StartCoroutine(delayToRevive());
                }
            }

            if (!photonView.IsMine) return;

            if (!monster.IsAlive)
            {
                return;
            }

            // While growing up, the dinosaur does nothing else until EvtGrowUp destroys it.
            if (isToGrowUp) return;
            
            //吃肉
            if (isToEatMeat)
            {
                // The meat is abandoned if it is gone, already picked up, or has been moved above
                // y = 100.
                if (meat_supply == null || meat_supply.isPickup || meat_supply.transform.position.y > 100)
                {
                    meat_supply = null;
                    isToEatMeat = false;
                    return;
                }
                // Steering runs only while anim.move() returns true.
                if (anim.move())
                {
                    Vector2 dir = meat_supply.transform.position - transform.position;
                    if (monster.getDir() * dir.x < 0) monster.moveHandler.needTurn = true;
                    // When the vertical offset dominates, the x component is reversed and y is
                    // doubled before normalizing. For example, an offset of (1, 3) becomes (-1,
                    // 6).
                    if (Mathf.Abs(dir.x) < Mathf.Abs(dir.y)) dir.x *= -1;
                    dir.y *= 2;
                    dir = dir.normalized * monster.MoveSpeed;
                    monster.moveHandler.offset_x = dir.x;
                    monster.moveHandler.offset_y = dir.y;
                    // Within 0.4 units the dinosaur plays attack1 and stops approaching.
                    // meat_supply stays set so that EvtEatMeat can consume it.
                    if (MyMath.DistanceYHalf(transform.position, meat_supply.transform.position) < 0.4f)
                    {
                        anim.attack1();
                        isToEatMeat = false;
                    }
                }
            }
            else if (!anim.isNotInState("run"))
            {
                Vector2 speed = run_dir * monster.MoveSpeed * 2.2f;
                monster.moveHandler.offset_x = speed.x;
                monster.moveHandler.offset_y = speed.y;
                if (monster.getDir() * speed.x < 0) monster.moveHandler.needTurn = true;
                run_timer -= Time.deltaTime;
                if (run_timer < 0)
                {
                    anim.idle();
                    monster.m_isCalculHardValue = true;
                }
            }
            else if (!attack_target)
            {
                if (!anim.isNotInState("idle") || !anim.isNotInState("move"))
                {
                    // This is hysteresis on distance: idle until farther than 2 + level from the
                    // master, then walk until nearer than 0.5 + 0.5 × level. At level 2, following
                    // starts beyond 4 and stops under 1.5.
                    if (!isMoveToMaster)//重置攻击目标后,刷新移动状态为不移动
                    {
                        anim.idle();
                        if (MyMath.DistanceYHalf(transform.position, master.transform.position) > 2 + 1 * level)
                        {
                            isMoveToMaster = true;
                        }
                    }
                    else
                    {
                        if (anim.move())//直接向master移动
                        {
                            Vector2 dir = master.transform.position - transform.position;
                            dir.y *= 2;
                            dir = dir.normalized * monster.MoveSpeed;
                            monster.moveHandler.offset_x = dir.x;
                            monster.moveHandler.offset_y = dir.y;
                            if (monster.getDir() * dir.x < 0) monster.moveHandler.needTurn = true;
                            if (MyMath.DistanceYHalf(transform.position, master.transform.position) < 0.5f + 0.5f * level)
                            {
                                isMoveToMaster = false;
                            }
                        }
                    }
                    // Meat is looked for only while idle or moving with no target and no meat
                    // already chosen. The first active Chicken or Dumpling supply found within 8
                    // units is taken, and Update returns at once.
                    if (eatMeat_2_grow > 0)//更新吃肉状态
                    {
                        if (meat_supply == null)
                        {
                            foreach (Transform item_trans in ddSystem.stageCtrl.cur_stage.item_layer)
                            {
                                if (item_trans != null && item_trans.gameObject.activeSelf)
                                {
                                    Supply supply = item_trans.GetComponent<Supply>();
                                    if (supply != null)
                                    {
                                        if (supply.supplyType == Supply.SupplyType.Chicken || supply.supplyType == Supply.SupplyType.Dumpling)
                                        {
                                            if (MyMath.DistanceYHalf(supply.transform.position, transform.position) < 8.0f)
                                            {
                                                meat_supply = supply;
                                                isToEatMeat = true;
                                                return;
                                            }
                                        }
                                    }
                                }
                            }  
                        }
                    }
                }
            }   
        }

        /// <summary>
        /// Left empty so that the base class does no target-less movement; Update handles following
        /// the master.
        /// </summary>
        protected override void notFoundTargetMove()
        {
        }

        /// <summary>
        /// Overwrites the meal count that EvtEatMeat compares against eatMeat_2_grow.
        /// </summary>
        public void SetEatedMeatNum(int meatCount)
        {
            eatMeat_number = meatCount;
        }

        /// <summary>
        /// The dinosaur revives 2.5 s after the stage is cleared, with full HP and a trigger
        /// collider, but only if it is still in its death animation. Either way the guard is
        /// released and it walks back to its master.
        /// </summary>
        IEnumerator delayToRevive()
        {
            yield return new WaitForSeconds(2.5f);

            if (anim.IsInDeadAnim())
            {
                monster.SetIsAlive(true);
                monster.IsSyncPos = true;
                monster.isHadDead = false;
                monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
                anim.animator.CrossFade("born", 0.1f);
                transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = true;
                transform.Find("noumenon").GetComponent<BoxCollider2D>().isTrigger = true;
            }

            isEnemiesDie_2_recover = false;
            isMoveToMaster = true;
        }

        [DoNotRenameAttribute]
        void EvtEatMeat()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (!monster.IsAlive)
            {
                return;
            }

            if (meat_supply != null && !meat_supply.isPickup)
            {
                meat_supply.isPickup = true;
                meat_supply.DestorySelf();
                meat_supply = null;
                eatMeat_number++;
                ((Props)ddSystem.bagMgr.GetBagSystem(master.NetId).GetTreasureByType(Props.TreasureCategory.BigEgg)).curValue++;
                if (eatMeat_number >= eatMeat_2_grow)
                {
                    isToGrowUp = true;
                    StartCoroutine(growUp());
                }
            }
            meat_supply = null;
        }

        /// <summary>
        /// The bigger object is made first, so it exists before EvtGrowUp needs it. After 0.5 s, a
        /// still-living dinosaur plays "skill", and an owning master fires the BigEgg passive
        /// trigger.
        /// </summary>
        IEnumerator growUp()
        {
            CreateBiggerObj();

            yield return new WaitForSeconds(0.5f);

            if (monster.IsAlive)
            {
                anim.animator.Play("skill");
                if (master.IsOwner)
                {
                    BagSystem bag = ddSystem.bagMgr.GetBagSystem(master.NetId);
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger((Props)bag.GetTreasureByType(Props.TreasureCategory.BigEgg));
                }
            }
        }

        /// <summary>
        /// Runs on the master client. It instantiates the next-stage dinosaur at (600, 600) with
        /// the master's NetId as sync id, under the same parent, facing the same way and one level
        /// higher. It keeps this object's z, stores the new object in biggerObj, and raises the
        /// BigEgg treasure's level.
        /// </summary>
        void CreateBiggerObj()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            //生成一个新的恐龙
            EntityToken bornData = new EntityToken();
            bornData.sync_view_id = master.NetId;

            GameObject obj = PunGameLobbyCtrl.InstantiateMasterObject(bigger_one_prefab.name, new Vector3(600, 600, 0), Quaternion.identity, 0, bornData.data);

            obj.transform.parent = transform.parent;
            obj.GetComponent<Entity>().changeDir(monster.getDir());
            obj.GetComponent<Animator>().Play("born");
            obj.GetComponent<AI_CharacterSummon_DinosaurA>().level++;
            Vector3 pos = new Vector3(600, 600, 0f);
            //z应该和本体相同
            pos.z = transform.position.z;
            obj.transform.position = pos;
            biggerObj = obj;
            ((Props)ddSystem.bagMgr.GetBagSystem(master.NetId).GetTreasureByType(Props.TreasureCategory.BigEgg)).level++;
        }

        /// <summary>
        /// Filled by CreateBiggerObj; EvtGrowUp creates it if it is still null.
        /// </summary>
        GameObject biggerObj;
        [DoNotRenameAttribute]
        void EvtGrowUp()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
           
            if (biggerObj == null)
            {
                CreateBiggerObj();
            }

            //只有是本关内才执行，在其他关规避报错
            if (ddSystem.stageCtrl.IsStageChanging)
            {
                transform.localScale = Vector3.zero;
            }
            else if (null != biggerObj)
            {
                biggerObj.transform.position = transform.position;
            }

            
            monster.DestorySelf();
        }

        /// <summary>
        /// 怪物在MonsterData中保存了自己关卡结束时的pos,故只在传送控制器中弹出Summon即可
        /// </summary>
        private void ResetPosAfterStageChange()
        {
            // The dinosaur is parented to hero_layer without being bound to a way. It is placed at
            // the last activated way, or, if there is none yet, at the entry way pushed 2 units in
            // x or 1.3 in y against that way's inputToMove. For example, LEFT gives +2 x. It then
            // faces the way the first hero faces.
            transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
            //! 由于该恐龙有独立于hero的ai，需要手动定位到hero身处的way，但不需要绑定way
            if (ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay == null)//如果刚进关卡找不到wayOut,就定位到waycenter
            {
                transform.position = ddSystem.stageCtrl.cur_stage.entry_way.transform.position;

            }
            else
            {
                transform.position = ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay.transform.position;

            }
            if (ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay == null)//如果刚进关卡找不到wayOut就偏移一下位置，宠物才能先动起来，得到lasted更新
            {
                StageWay way = ddSystem.stageCtrl.cur_stage.entry_way;
                Vector3 vt = Vector3.zero;
                switch (way.inputToMove)
                {
                    case DIR.LEFT:
                        vt.x += 2;
                        break;
                    case DIR.RIGHT:
                        vt.x -= 2;
                        break;
                    case DIR.DOWN:
                        vt.y += 1.3f;
                        break;
                    case DIR.UP:
                        vt.y -= 1.3f;
                        break;
                }
                transform.position = way.transform.position + vt;
            }
            else
            {
                transform.position = ddSystem.stageCtrl.cur_stage.lasted_activated_stageWay.transform.position;
            }

            Entity ent = transform.GetComponent<Entity>();
            if (ent != null)
            {
                ent.changeDir(ddSystem.heros[0].getDir());
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            // Ignores notifications once the transform or master is gone.
            if (transform == null) return;
            if (master == null) return;

            if (obEvent.type == ObEventType.StageChanged)
            {
                //解决宠物传送到下一关后才出现（离hero最近的先切换出来）
                //!总结：不激活的时候是城市中编辑的坐标，激活后是pos
                if (gameObject.activeInHierarchy == false)
                {
                    ResetPosAfterStageChange();
                }

                // Every pursuit, eating, growth and revive flag is cleared, so the dinosaur starts
                // the new stage idle near its master.
                attack_target = null;
                meat_supply = null;
                isToEatMeat = false;
                isToGrowUp = false;
                isEnemiesDie_2_recover = false;
                isMoveToMaster = false;

                // A dead dinosaur comes back here. An owning master also fires the BigEgg passive
                // and sends RpcReBorn to the other clients.
                if (monster.IsAlive == false)
                {
                    monster.IsAlive = true;
                    monster.IsSyncPos = true;
                    monster.isHadDead = false;
                    
                    anim.animator.CrossFade("born", 0.1f);
                    transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = true;
                    transform.Find("noumenon").GetComponent<BoxCollider2D>().isTrigger = true;
                    
                    if (master.IsOwner)
                    {
                        BagSystem bag = ddSystem.bagMgr.GetBagSystem(master.NetId);
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger((Props)bag.GetTreasureByType(Props.TreasureCategory.BigEgg));
                        photonView.RPC("RpcReBorn", RpcTarget.Others);
                    }
                }
                monster.propertiesInspector.CurrentHp = monster.propertiesInspector.maxHp;
                monster.changeDir(master.getDir());
                monster.moveHandler.needResetDir = true;

                StartCoroutine(delayConfirmBossBattle());
            }
        }
        /// <summary>
        /// Mirrors the stage-change revival on the receiving client, including the BigEgg passive
        /// trigger when that client owns the master.
        /// </summary>
        [PunRPC]
        private void RpcReBorn()
        {
            monster.IsAlive = true;
            monster.IsSyncPos = true;
            monster.isHadDead = false;

            anim.animator.CrossFade("born", 0.1f);
            transform.Find("noumenon").GetComponent<BoxCollider2D>().enabled = true;
            transform.Find("noumenon").GetComponent<BoxCollider2D>().isTrigger = true;
            if (master.IsOwner)
            {
                BagSystem bag = ddSystem.bagMgr.GetBagSystem(master.NetId);
                PassivePropsTriggerSub.GetInstance().PassivePropsTrigger((Props)bag.GetTreasureByType(Props.TreasureCategory.BigEgg));
            }
        }

        /// <summary>
        /// The boss check is repeated 1 s after the stage change instead of immediately.
        /// </summary>
        IEnumerator delayConfirmBossBattle()
        {
            yield return new WaitForSeconds(1.0f);
            if (GameObject.Find("BossStageCtrl") != null)
            {
                isBossBattle = true;
            }
            else
            {
                isBossBattle = false;
            }
            Debug.Log("is boss battle         " + isBossBattle);
        }
        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().removeObserver(this);
        }

        /// <summary>
        /// Unsubscribing keeps StageChangedSub from notifying a destroyed dinosaur.
        /// </summary>
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        /// <summary>
        /// 重新定义优先攻击方法和移动方法
        /// </summary>
        protected override void resetTarget()
        {
            base.resetTarget();

            Transform monster_transform = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.monster_layer, transform, 8);
            Transform hero_transform = MyAI.getNearestTransformWtihOtherTeam(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8, monster.MyTeamType);


            if (monster_transform == null)
            {
                attack_target = hero_transform;
            }
            else if (hero_transform == null)
            {
                attack_target = monster_transform;
            }
            else
            {
                if (MyMath.Distance(transform.localPosition, monster_transform.localPosition) > MyMath.Distance(transform.localPosition, hero_transform.localPosition))
                {
                    attack_target = hero_transform;
                }
                else
                {
                    attack_target = monster_transform;
                }
            }
        }

        /// <summary>
        /// 重写移动行为
        /// </summary>
        protected override void move()
        {
            // No random movement while eating, growing or dashing, so Update's steering is not
            // overwritten.
            if (isToEatMeat) return;
            if (isToGrowUp) return;
            if (!anim.isNotInState("run")) return;
            
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // r is 0–9. r = 0 also starts a short rest. A far target (>0.7), r < 5, or no
                // skill ready leads to approaching with y preferred for 1–2 s; otherwise the
                // dinosaur backs off. For example, r = 7 at distance 0.5 with doSkill set backs
                // off for 0.5–2 s.
                int r = UnityEngine.Random.Range(0, 10);
                if (r == 0) beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                if (dist_2_target > 0.7f || r < 5 || !doSkill)
                    beginMoveToTargetYPrefered(UnityEngine.Random.Range(1.0f, 2.0f));
                else
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 2f));
            }

            if (monster.moveHandler.isBlock()) beginBlockMove();
        }

        /// <summary>
        /// 重新本体攻击行为
        /// </summary>
        protected override void attack()
        {
            if (isToEatMeat) return;
            if (isToGrowUp) return;

            base.attack();
            // base.attack() has already run here; the dash must not be interrupted by a new
            // attack.
            if (!anim.isNotInState("run")) return;

            // A melee hit needs the target within AttackDis and a vertical gap under 0.2.
            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.2f && anim.isCanAtk())
            {
                //攻击
                doAttack = false;
                turnToTarget();
                anim.attack0();
            }
            else if (doSkill && dist_2_target > 2.0f && diff_y_abs < 0.7f && anim.isCanSkill())
            {
                //跑动冲刺
                doSkill = false;
                anim.run();

                monster.DoAttack("run", false);
                monster.m_isCalculHardValue = false;

                // If the vertical offset is larger, x is raised to |y| with x's sign, so the dash
                // never runs more vertically than horizontally before y is doubled. For example,
                // (1, 3) becomes (3, 6), which normalizes to about (0.447, 0.894).
                run_dir = attack_target.position - transform.position;
                if (Mathf.Abs(run_dir.x) < Mathf.Abs(run_dir.y))
                {
                    if (run_dir.x < 0) run_dir.x = -Mathf.Abs(run_dir.y);
                    else run_dir.x = Mathf.Abs(run_dir.y);
                }
                run_dir.y *= 2;
                run_dir = run_dir.normalized;
                run_timer = Random.Range(1f, 2f);
            }
            else if (doAttack && isBossBattle && monster.moveHandler.isBlock())
            {
                //Boss场景中被碰撞前主动发动一次攻击
                doAttack = false;
                turnToTarget();
                anim.attack0();
                Debug.Log("boss battle attack");
            }
        }

        /// <summary>
        /// Keys must match RestoreState. run_dir is stored as a Vector3 because it is restored
        /// through a Vector3 ref.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("eatMeat_2_grow", eatMeat_2_grow);
            saveDict.SetAttribute("isMoveToMaster", isMoveToMaster);
            saveDict.SetAttribute("isToEatMeat", isToEatMeat);
            saveDict.SetAttribute("eatMeat_number", eatMeat_number);
            saveDict.SetAttribute("isToGrowUp", isToGrowUp);
            saveDict.SetAttribute("isEnemiesDie_2_recover", isEnemiesDie_2_recover);
            saveDict.SetAttribute("isBossBattle", isBossBattle);
            saveDict.SetAttribute("level", level);
            saveDict.SetAttribute("run_dir", (Vector3)run_dir);
            saveDict.SetAttribute("run_timer", run_timer);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            // meat_supply and biggerObj are not saved. A restored isToEatMeat therefore hits the
            // null check in Update and is cleared on the next frame.
            saveDict.TryGetAttribute("eatMeat_2_grow", out eatMeat_2_grow);
            saveDict.TryGetAttribute("isMoveToMaster", out isMoveToMaster);
            saveDict.TryGetAttribute("isToEatMeat", out isToEatMeat);
            saveDict.TryGetAttribute("eatMeat_number", out eatMeat_number);
            saveDict.TryGetAttribute("isToGrowUp", out isToGrowUp);
            saveDict.TryGetAttribute("isEnemiesDie_2_recover", out isEnemiesDie_2_recover);
            saveDict.TryGetAttribute("isBossBattle", out isBossBattle);
            saveDict.TryGetAttribute("level", out level);
            Vector3 run_dir_v3 = default;
            saveDict.TryGetAttribute("run_dir", ref run_dir_v3);
            run_dir = run_dir_v3;
            saveDict.TryGetAttribute("run_timer", out run_timer);
        }
    }
}
