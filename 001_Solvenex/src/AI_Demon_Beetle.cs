/*
 * Controls a beetle demon that charges across long gaps, springs back when too close, and either
 * settles on the nearest hero or keeps hopping between discovered heroes. changeTargetQuickly
 * switches target picking to a random choice and shortens the reset_target_time set on discovery.
 * A long charge starts in move through beginRunToTargetAndForward together with a "run" attack.
 * attack halts an ongoing forward dash near the target and mirrors the stopped speed to other
 * clients by RPC.
 */
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
    public class AI_Demon_Beetle : MonsterAI
    {
        /// <summary>
        /// Read by resetTarget and discoverTarget. When false, the first target is the nearest hero
        /// within 9 and reset_target_time is 3. When true, the first target is a random discovered
        /// hero within 12 and reset_target_time is 0.5.
        /// </summary>
        public bool changeTargetQuickly = false; // 빠른 타겟 변환... 

        protected override void Start()
        {
            base.Start();
            isNeedAtkAfterHardValue = true;
            monster.MaxEstimatespeed = 10;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (attack_target == null)
            {
                if (false == changeTargetQuickly)
                {
                    attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 9);
                }
                else
                {
                    attack_target = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 12);
                }
            }
            else if (MonsterMoveType.RunToTargetAndForward != m_moveType)
            {
                Transform ret_transform = MyAI.getRandomTransformDiscovered(hero_layer.transform, this.transform, 12);
                if (null != ret_transform)
                {
                    attack_target = ret_transform;
                }
            }

            // With no target left, a running animation drops back to idle.
            if (null == attack_target && monsterAnim.isRun())
            {
                monsterAnim.idle();
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();
            if (false == changeTargetQuickly)
            {
                reset_target_time = 3;
            }
            else
            {
                reset_target_time = 0.5f;
            }
        }

        protected override void move()
        {
            base.move();

            if (MonsterMoveType.None == m_moveType)
            {
                // Block escape is tested only when no movement is running, and it returns before
                // the random roll.
                if (monster.moveHandler.isBlock())
                {
                    beginBlockMove(2);
                    return;
                }

                // Roll 0..9: 0–1 rest, and 2–3 back away when within 3.5. After that, regardless
                // of the roll, within 2 it springs back, more than 5.5 apart horizontally it
                // charges, and otherwise it chases. For example, a roll of 3 at distance 3 backs
                // away, while a roll of 6 at distance 3 with an x gap of 2 chases.
                int ran = Random.Range(0, 10);

                if (ran < 2)
                {
                    // 휴식,
                    beginRest(Random.Range(0.5f, 1.5f));
                }
                else if (ran < 4 && dist_2_target < 3.5f)
                {
                    // 거리가 가까우면 다른 곳으로 이동
                    beginMoveAwayForTarget(3, Random.Range(6f, 8f), Random.Range(0f, 0.15f));
                }
                else if (dist_2_target < 2)
                {
                    // 뒤로 튕겨나가기..
                    beginMoveAwayTargetXAwayYNear(3);
                }
                else if (diff_x_abs > 5.5f)
                {
                    // The charge movement is paired with the "run" attack action. While m_moveType
                    // stays RunToTargetAndForward, resetTarget leaves the target alone.
                    beginRunToTargetAndForward(5, 3.5f, 2, 1, 0.3f, 3);
                    monster.DoAttack("run");
                }
                else
                {
                    // 타겟을 쫒아서 이동.
                    beginMoveToTargetYPrefered(2, 5, 1.8f);
                }
            }
        }

        protected override void attack()
        {
            base.attack();

            // The melee attack needs AttackDis, under 0.3 vertically and no running animation.
            // Afterwards it rests 0.4–1 half the time.
            if (doAttack
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.3f
                && !monsterAnim.isRun()
                )
            {
                doAttack = false;
                turnToTarget();
                monsterAnim.attack0();

                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    beginRest(UnityEngine.Random.Range(0.4f, 1f));
                }
            }

            // Within 1.6 of the target, an active forward dash has its speed zeroed locally. The
            // RPC sends the same value to the other clients so their copies stop too.
            if (monster.isDashFont
                && dist_2_target < 1.6f)
            {
                monster.dashFront_speed = 0;
                photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, new object[] { monster.dashFront_speed });
            }
        }

        //--------------
        // 저장과 불러오기
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
        }
    }
}
