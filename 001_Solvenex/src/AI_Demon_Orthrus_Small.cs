/*
 * Controls the small orthrus that can follow a tamer and grows into the big orthrus when the tamer
 * dies. Each attack call checks the tamer's animation for the die state and then asks for the
 * skill animation. turnBigOrthrus, which acts only on the master, spawns Big_Orthrus_prefab at
 * this position and hands it the current target and facing. isShapeChange stays true once the
 * request is taken and is saved, so the change is asked for once.
 */
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
    public class AI_Demon_Orthrus_Small : MonsterAI
    {
        /// <summary>
        /// Only its name is passed to the network instantiation.
        /// </summary>
        public GameObject Big_Orthrus_prefab;
        /// <summary>
        /// Optional. With no tamer assigned, tamter_anim stays null and the shape change never
        /// starts.
        /// </summary>
        public AI_Demon_Tamer tamer;

        private MonsterAnim tamter_anim;
        private bool isShapeChange;

        protected override void Start()
        {
            base.Start();

            if (null != tamer)
            {
                tamter_anim = tamer.GetComponent<MonsterAnim>();
            }
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 9);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform);
            }
        }

        protected override void move()
        {
            base.move();

            if (MonsterMoveType.None == m_moveType)
            {
                int ran = UnityEngine.Random.Range(0, 10);

                // Roll 0..9: 0–1 rest. Otherwise it steps back within 0.6 and chases beyond that.
                if (ran < 2)
                {
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (dist_2_target < 0.6f)
                {
                    beginMoveAwayTargetXAwayYNear(1);
                }
                else
                {
                    beginMoveToTargetYPrefered(2, 5, 1.2f);
                }
            }
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();

            // Bites within AttackDis and under 0.2 vertically. Half of the bites end in a 0.3–1
            // rest.
            if (doAttack
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.2f
                && monsterAnim.isCanAtk())
            {
                doAttack = false;

                turnToTarget();
                monsterAnim.attack0();
                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    beginRest(UnityEngine.Random.Range(0.3f, 1f));
                }
            }

            // Once the flag is true this whole check is skipped, including when true comes from a
            // restored save.
            if(false == isShapeChange)
            {
                // Set when the tamer is dead and kept once the skill animation takes the request; a
                // refused request is made again on the next tick.
                if (null != tamter_anim && !tamter_anim.isNotInState("die"))
                {
                    isShapeChange = true;
                }

                if (isShapeChange)
                {
                   isShapeChange = monsterAnim.skill();
                }
            }
            
            // Forward dashes are steered by the height difference and stopped within 1.2 when
            // level within 0.2. Both changes are mirrored to the other clients.
            if(monster.isDashFont)
            {
                Vector2 dir = Vector2.zero;
                dir.x = monster.getDir();
                dir.y = attack_target.position.y - transform.position.y;
                monster.dash_dir = dir;
                photonView.RPC("RpcSetDashDirInDashFront", RpcTarget.Others, new object[] { monster.dash_dir });

                if(dist_2_target < 1.2f && diff_y_abs < 0.2f)
                {
                    monster.dashFront_speed = 0;
                    photonView.RPC("RpcSetDashFrontSpeed", RpcTarget.Others, new object[] { monster.dashFront_speed });
                }
            }
        }

        [DoNotRenameAttribute]
        void turnBigOrthrus()
        {
            if (false == PhotonNetwork.IsMasterClient)
            {
                return; // 마스터만 불러보자...
            }

            // prefabName, position, Quaternion, 
            Vector3 summon_pos = this.transform.position;
            // The spawn point is 0.05 above the small orthrus.
            summon_pos.y += 0.05f;
            GameObject ins_obj = PunGameLobbyCtrl.InstantiateMasterObject(Big_Orthrus_prefab.name, summon_pos, Quaternion.identity, 0);

            // 이렇게 하면 서버와 클라이언트가 다 해줘야 한다.
            ins_obj.transform.position = summon_pos;
            // The big orthrus carries on with the same target and facing.
            ins_obj.GetComponent<MonsterAI>().setAttackTarget(this.attack_target);
            ins_obj.GetComponent<Monster>().changeDir(this.monster.getDir());
        }

        //--------------
        // 저장과 불러오기
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isShapeChange", this.isShapeChange);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isShapeChange", out this.isShapeChange);
        }
    }
}
