/*
 * Drives a skull rider enemy. It retargets among heroes and plans a new movement pattern whenever
 * no move is active. It attacks only when close, level with the target and not running. On an
 * animation event it splits off a separate rider monster, once per instance: isBornRider is set on
 * the first event and is saved and restored with the rest of the AI state. Only the master client
 * spawns that rider, places it just above this monster with the same target and facing, and knocks
 * it back two frames later.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using OPS.Obfuscator.Attribute;
using DrareRix;

//骷髅骑士
namespace Solvenex
{
    public class AI_Skull_Rider : AI_Skull_Basic
    {
        /// <summary>
        /// Only its name is passed to InstantiateMasterObject, so it must be assigned before the
        /// split event fires.
        /// </summary>
        public GameObject skull_riderSelf_prefab = null;

        /// <summary>
        /// Set by the first riderFellDown call on whichever client runs the event, so later events
        /// on that client return early.
        /// </summary>
        bool isBornRider = false;//骑士分离


        protected override void Start()
        {
            base.Start();
            monster.MaxEstimatespeed = 10.0f;
        }

        //重置移动目标,一般用于重置锁定的target,变为另外的target
        protected override void resetTarget()
        {
            base.resetTarget();
            // With no target, take the nearest hero within 9 units. Otherwise try a random
            // discovered hero within 15 units, and keep the current target when none is returned.
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 9.0f);
                return;
            }
            Transform new_t = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 15f);
            if (null != new_t)
            {
                attack_target = new_t;
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            reset_target_time = 5f;
        }

        //动画结束,重新配置下,重新开始移动logic
        protected override void move()
        {
            base.move();
            if (m_moveType != MonsterAI.MonsterMoveType.None)
            {
                return;
            }
            // Blocking is checked before the random rest, so a blocked rider always starts a block
            // move instead of resting.
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2f);
                return;
            }
            // Random.Range(0, 10) yields 0 to 9, so this rests one time in ten.
            if (Random.Range(0, 10) == 0)
            {
                beginRest(Random.Range(0.3f, 1f));
                return;
            }

            if (diff_x_abs > 5.0f)
            {//距离远了，开始奔跑！
                monster.DoAttack("run", false);
                beginRunToTargetAndForward(6.0f, 4.0f, 2.0f, 1.2f, 0.4f, 1.0f);
                return;
            }
            //离的近了，如果y也比较近，就走开一下，否则，怎么上去
            if (diff_x_abs < 1.5f && diff_y_abs > 0.3f)
            {
                beginMoveAwayForTarget(Random.Range(1.0f, 3.0f),
                    Random.Range(4.0f, 7.0f),
                    Random.Range(-0.1f, 0.1f));
                return;
            }
            //上去
            beginMoveToTargetYPrefered(2f, 5, 1.3f);
        }

        //攻击
        protected override void attack()
        {
            base.attack();
            if (doAttack == true)
            {
                //攻击距离范围内,并且不奔跑状态下 才可以进行攻击
                if (dist_2_target < monster.AttackDis
                    && diff_y_abs < 0.3f
                    && !monsterAnim.isRun()
                    && monsterAnim.isCanAtk())
                {
                    // Cleared so this opportunity cannot trigger a second attack on a later call.
                    doAttack = false;
                    turnToTarget();
                    monsterAnim.attack0();
                    beginRest(Random.Range(0.3f, 1f));
                }
            }
        }

        [DoNotRenameAttribute]//动画事件--骑士掉落分裂
        void riderFellDown()
        {
            if (isBornRider == true)
            {
                return;
            }
            isBornRider = true;

            // Non-master clients only set the flag; the new rider comes from the master's network
            // instantiation.
            if (PhotonNetwork.IsMasterClient)
            {
                spawnRider();
            }

        }


        void spawnRider()
        {
            // Created at a fixed point, then moved 0.1 above this monster before its target,
            // discovery flag and facing are set.
            GameObject new_m = PunGameLobbyCtrl.InstantiateMasterObject(skull_riderSelf_prefab.name, new Vector3(50, 50, 0), Quaternion.identity, 0, null);

            Vector3 p = transform.position;
            p.y += 0.1f;
            new_m.transform.position = p;
            new_m.GetComponent<MonsterAI>().setAttackTarget(attack_target);
            new_m.GetComponent<MonsterAI>().IsDiscover = true;
            Monster born_m = new_m.GetComponent<Monster>();
            born_m.changeDir(monster.getDir());
            //坐垫还是要飞的
            StartCoroutine(riderFell(born_m));
        }

        IEnumerator riderFell(Monster rider_m)
        {
            // Two end-of-frame waits pass before the knockback, which pushes the rider opposite to
            // the facing copied from this monster.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            rider_m.HardValueHandle(100, -rider_m.getDir(), new Vector3(-rider_m.getDir(), 0, 0),
                1.5f, 20, 0.8f);
        }


        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isBornRider", isBornRider);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isBornRider", out isBornRider);
        }
    }
}
