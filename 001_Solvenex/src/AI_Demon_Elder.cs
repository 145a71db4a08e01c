/*
 * Runs a demon elder that keeps its distance, uses a close-range skill, and spends its attacks
 * summoning up to one imp and one small orthrus. attack records the target's position and plays
 * attack0. summonDemon then does its work only on the master client: it looks for a free spot near
 * the elder, instantiates the missing minion over the network and keeps it in summon_imp_obj or
 * summon_dog_obj. While both references are alive no further summon attack starts. A destroyed
 * minion compares equal to null under Unity's object equality, which reopens its slot. summon_pos
 * is saved and restored with the state.
 */
using OPS.Obfuscator.Attribute;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex
{
    public class AI_Demon_Elder : MonsterAI
    {
        /// <summary>
        /// Only prefab.name is passed to the network instantiation. The prefab reference also
        /// decides which slot the new spawn fills.
        /// </summary>
        public GameObject demon_imp_prefab;             // local
        public GameObject demon_orthrus_S_prefab;       // local

        /// <summary>
        /// Holds the live minion of each kind. A null or destroyed object marks the slot as free.
        /// </summary>
        private GameObject summon_imp_obj;
        private GameObject summon_dog_obj;
        /// <summary>
        /// The spawn point. It is set to the target's position when the summon attack starts, and
        /// replaced in summonDemon by a free random point when one is found.
        /// </summary>
        private Vector3 summon_pos;

        protected override void Start()
        {
            base.Start();
            attack_timer = 0;
            skill_rate = 4;
            skill_timer = 2;
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform, 8);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, this.transform);
            }
        }

        protected override void move()
        {
            base.move();

            // Roll 0..9: 0–1 rest. Otherwise, closer than 5 always retreats 6–9, rolls 2–3 circle
            // the target, and rolls 4–9 rest again. At distance 6 that gives resting 80% of the
            // time and circling 20%.
            if (MonsterMoveType.None == m_moveType)
            {
                int ran = UnityEngine.Random.Range(0, 10);

                if (ran < 2)
                {
                    // 휴식,
                    beginRest(UnityEngine.Random.Range(0.5f, 1.5f));
                }
                else if (dist_2_target < 5)
                {
                    beginMoveAwayForTarget(2, Random.Range(6f, 9f), 0.12f);
                }
                else if (ran < 4)
                {
                    // 타겟을 쫒아서 이동.
                    beginMoveAroundTargetThreeWay(4f, 7, 9);
                }
                else
                {
                    beginRest(Random.Range(0.5f, 1));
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

            // The skill is the close-range answer: it needs to be within 3 and within 0.8
            // vertically, and it is followed by a 0.5–1 rest.
            if (doSkill
                && dist_2_target < 3f
                && diff_y_abs < 0.8f
                && monsterAnim.isCanSkill())
            {
                doSkill = false;
                turnToTarget();
                monsterAnim.skill();
                beginRest(UnityEngine.Random.Range(0.5f, 1f));
            }

            if (doAttack 
                && monsterAnim.isCanAtk())
            {
                // A summon attack starts only while at least one minion slot is empty. Otherwise
                // the granted attack stays pending in doAttack.
                if (null == summon_dog_obj
                    || null == summon_imp_obj)
                {
                    doAttack = false;
                    turnToTarget();
                    monsterAnim.attack0();
                    // This is the fallback spawn point, used when summonDemon finds no free spot.
                    this.summon_pos = this.attack_target.position;
                    beginRest(UnityEngine.Random.Range(0.5f, 1f));
                }
            }
        }

        #region 마스터 소환하기
        [DoNotRenameAttribute]
        void summonDemon()
        {
            // Only the master spawns, so each summon happens once and reaches the other clients
            // through network instantiation.
            if (false == PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // Colliders tagged move_collider or wall in the current stage mark the places a minion
            // must not appear inside.
            BoxCollider2D[] bxs = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<BoxCollider2D>();
            List<BoxCollider2D> move_bxs = new List<BoxCollider2D>();
            for (int i = 0; i < bxs.Length; i++)
            {
                if (null != bxs[i])
                {
                    if (bxs[i].gameObject.CompareTag("move_collider")
                        || bxs[i].gameObject.CompareTag("wall"))
                    {
                        move_bxs.Add(bxs[i]);
                    }
                }
            }

            // 십 번 계산
            for (int i = 0; i < 10; i++)
            {
                // Makes up to ten tries. Each try takes a point 1–4 ahead, scaled by
                // monster.getDir(), and up to 1 above or below, and the first point outside every
                // blocking collider wins. If all ten overlap, summon_pos keeps its previous value.
                Vector2 ran_pos = Vector2.zero;
                ran_pos = this.transform.position;
                ran_pos.x += UnityEngine.Random.Range(1f, 4f) * monster.getDir();
                ran_pos.y += UnityEngine.Random.Range(-1f, 1f);

                bool isTruePos = true;

                for (int j = 0; j < move_bxs.Count; j++)
                {
                    if (move_bxs[j].OverlapPoint(ran_pos))
                    {
                        isTruePos = false;
                        break;
                    }
                }
                if (true == isTruePos)
                {
                    this.summon_pos = ran_pos;
                    break;
                }
            }

            GameObject prefab = null;

            // With both slots empty, a coin flip chooses between the imp and the orthrus. With
            // only the orthrus slot empty, the orthrus is chosen. Otherwise the imp is chosen,
            // which also covers the case where only the imp slot is free.
            if (null == this.summon_dog_obj
                && null == this.summon_imp_obj)
            {
                if (UnityEngine.Random.Range(0, 10) < 5)
                {
                    prefab = demon_imp_prefab;
                }
                else
                {
                    prefab = demon_orthrus_S_prefab;
                }
            }
            else if (null == this.summon_dog_obj)
            {
                prefab = demon_orthrus_S_prefab;
            }
            else
            {
                prefab = demon_imp_prefab;
            }

            // The minion is spawned at (50, 50, 0), then moved to summon_pos, turned to face the
            // same way as the elder, and set not to drop items.
            GameObject ins_obj = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, new Vector3(50, 50, 0), Quaternion.identity, 0);
            Monster ins_monster_ai = ins_obj.GetComponent<Monster>();
            ins_monster_ai.m_isDropThings = false; // 아이템 떨구지 않기...

            ins_obj.transform.position = this.summon_pos;
            ins_obj.GetComponent<Entity>().changeDir(this.monster.getDir());

            Vector3 summon_effect_pos = this.summon_pos;
            // The summon effect sits 0.1 below the spawn point.
            summon_effect_pos.y -= 0.1f;
            monster.BornSummonEffect(summon_effect_pos);

            // The slot that gets the new object follows the prefab chosen above.
            if (prefab == demon_imp_prefab)
            {
                summon_imp_obj = ins_obj.gameObject;
            }
            else
            {
                summon_dog_obj = ins_obj.gameObject;
            }
        }
        #endregion

        //--------------
        // 저장과 불러오기
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("summon_pos", this.summon_pos);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("summon_pos", ref this.summon_pos);
        }
    }
}
