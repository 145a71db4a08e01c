/*
 * Drives a slime that circles its target, rams with attack0, and steers its forward dash toward
 * the target's height. It stops the dash within 0.8 of the target recorded at attack time. On the
 * master client an animation event sends four randomly placed explosions to all clients when
 * m_isSoulErosion is set. Each client places an effect dealing the monster's attack value. Saving
 * records only whether a ram target existed, and restoring points it at the first hero.
 */
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex
{
    public class AI_Slime : MonsterAI
    {
        /// <summary>
        /// Set when attack0 starts, so the stop check keeps using the rammed target even if
        /// attack_target changes later.
        /// </summary>
        private Transform dashAtk_target;

        protected override void Start()
        {
            base.Start();
            // Assigned after base.Start(), so 1.8 is the value left in place for this type.
            attack_rate = 1.8f;
        }

        //重置移动目标,一般用于重置锁定的target,变为另外的target
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                // With no target, take the nearest hero within 7 units. Otherwise try a random
                // discovered hero within 5 units, keeping the current one when none is returned.
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 7.0f);
                return;
            }
            //优先选择cu
            Transform new_t = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 5f);
            if (null != new_t)
            {
                attack_target = new_t;
            }
        }
        //动画结束,重新配置下,重新开始移动logic
        protected override void move()
        {
            base.move();

            if (m_moveType == MonsterMoveType.None)
            {
                // A roll of 0 rests and a target within 1 unit backs away. Otherwise rolls 1 to 4
                // move around, 5 to 7 circle one side, and 8 to 9 circle the other side.
                int move_value = UnityEngine.Random.Range(0, 10);
                if (move_value == 0)
                {
                    //休息下吧
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (dist_2_target < 1f)
                {
                    beginMoveAwayTargetXAwayYNear(UnityEngine.Random.Range(0.5f, 3f));
                }
                else if (move_value < 5)
                {
                    beginMoveToAround(1f,
                        UnityEngine.Random.Range(1f, 2f),
                        UnityEngine.Random.Range(2f, 10f));
                }
                else if (move_value < 8)
                {
                    beginMoveAroundForTargetOneSideAnotherWay(1f,
                        UnityEngine.Random.Range(3f, 10f),
                        UnityEngine.Random.Range(0f, 0.15f));
                }
                else
                {
                    beginMoveAroundForTargetAnotherSide(3f,
                        UnityEngine.Random.Range(3f, 10f),
                        UnityEngine.Random.Range(0f, 0.15f));
                }
            }

            if (monster.moveHandler.isBlock())
            {
                // Unlike most AIs here, the block move length is randomized between 1 and 2.
                beginBlockMove(UnityEngine.Random.Range(1f, 2f));
            }
        }
        //攻击
        protected override void attack()
        {
            base.attack();
            // There is no vertical check, so a ram can start at any height gap inside AttackDis.
            if (doAttack && dist_2_target < monster.AttackDis && monsterAnim.isCanAtk())
            {
                doAttack = false;
                monsterAnim.attack0();
                turnToTarget();

                //记录下冲撞的目标，如果下个循环目标变了，冲撞再也碰不到记录的目标
                dashAtk_target = attack_target;
            }

            // The dash direction follows attack_target's height, while the stop check below uses
            // dashAtk_target; the two can differ after a retarget.
            if (attack_target != null && dashAtk_target != null && monster.isDashFont)
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;

                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, monster.dash_dir);

                //AI寻路目标即将靠近，停下
                if (MyMath.Distance(transform.position, dashAtk_target.transform.position) < 0.8f)
                {
                    monster.dashFront_speed = 0;
                    photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, monster.dashFront_speed);
                }

            }
        }


        //评估是否放置
        [DoNotRenameAttribute]
        public void SoulErosionAtkEvilExplode()
        {
            // Only the master sends the RPCs; RpcTarget.All also runs them on the master, so every
            // client spawns the same four explosions.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (m_isSoulErosion)
            {
                for (int i = 0; i < 4; i++)
                {
                    Vector3 born_p = transform.position;
                    // Each explosion lands up to 1.2 units away from the slime on both x and y.
                    born_p.x += UnityEngine.Random.Range(-1.2f, 1.2f);
                    born_p.y += UnityEngine.Random.Range(-1.2f, 1.2f);

                    photonView.RPC("OnEventBornEvilExplosion", RpcTarget.All, born_p);
                }
            }
        }

        [PunRPC]
        protected void OnEventBornEvilExplosion(Vector3 born_p)
        {
            BornEvilExplosion(born_p);
        }

        /// <summary>
        /// The Vector3 argument converts to Vector2, so z becomes 0 when the position is assigned.
        /// </summary>
        private void BornEvilExplosion(Vector2 born_pos)
        {
            GameObject explo_obj = ddSystem.effectsMgr.getEffectByName("evil_explode_effect");
            explo_obj.transform.position = born_pos;
            DamageInfo obj_dInfo = explo_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            obj_dInfo.damage = monster.propertiesInspector.attack;
            obj_dInfo.tag = "eDamage_collider";
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Unity's object truthiness is false for null or destroyed targets, and only a flag is
            // saved, not which target it was.
            if(dashAtk_target)
            {
                saveDict.SetAttribute("dashAtk_target", true);
            }
        }


        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            TorritroDataType iter = default;
            // The restored ram target is always the first hero, whatever target was recorded
            // before saving.
            if (saveDict.IsAttributeExists("dashAtk_target", out iter))
            {
                dashAtk_target = ddSystem.heros[0].transform;
            }
        }
    }

}
