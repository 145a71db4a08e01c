/*
 * Makes an NPC flee from monsters, on the master client only. Once every client has finished
 * loading the stage and a short delay has passed, it asks MyAI.getNearestTransform for a monster
 * on the current stage's monster layer. If one is found, it disables NpcMoveAI and runs directly
 * away from that monster for a random 1.5 to 3 seconds. After fleeing it goes idle, waits two
 * seconds in a coroutine, then walks back to where it started and re-enables NpcMoveAI on arrival.
 * Movement is written into the entity's moveHandler offsets each frame, and both fleeing and
 * returning pause while the NPC is talking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    public class NpcFrightenedMove : MonoBehaviour
    {
        DDSystem ddSystem;
        Npc npc;
        Animator m_animator;
        Transform monster_target;
        /// <summary>
        /// Seconds left before monster checks begin. It is reset to 1 on every frame until all
        /// clients have loaded, so checks start 1 second after loading ends; the initial 2 applies
        /// only if loading is already over on the first frame.
        /// </summary>
        float delay_check_frightened = 2;


        bool isFrightened;

        Vector2 frightened_move_dir;
        float frightened_move_timer;

        /// <summary>
        /// Captured once in Start; every walk back heads to this point.
        /// </summary>
        Vector2 origin_pos;
        bool isMove2Origin;

        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            npc = GetComponent<Npc>();
            m_animator = GetComponent<Animator>();

            origin_pos = transform.position;
        }

        // Update is called once per frame
        void Update()
        {
            // Only the master client runs the fleeing logic.
            if (!PhotonNetwork.IsMasterClient) return;

            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            { // 如果开始，现在还不是地图加载前
                delay_check_frightened = 1.0f;
                return;
            }
            if (delay_check_frightened > 0)
            {
                delay_check_frightened -= Time.deltaTime;
                return;
            }

            if (!isFrightened)
            {
                // The search runs every calm frame, including during the walk back. A monster that
                // appears mid-return starts a new flight; isMove2Origin stays set, so once that
                // flight ends the return resumes at once instead of after the two-second wait.
                monster_target = MyAI.getNearestTransform(
                    ddSystem.stageCtrl.cur_stage.monster_layer,
                    transform,
                    5
                );
                if (monster_target != null)
                {
                    isFrightened = true;
                    frightened_move_timer = Random.Range(1.5f, 3f);
                    // Points from the monster to the NPC. For example, with the NPC at (2,0) and
                    // the monster at (5,0), the direction is (-1,0), so the NPC flees left.
                    frightened_move_dir = (transform.position - monster_target.position).normalized;

                    NpcMoveAI moveAI = GetComponent<NpcMoveAI>();
                    if (moveAI != null)
                    {
                        moveAI.enabled = false;
                    }
                }

                if (isMove2Origin)
                {
                    UpdateMoveToOrigin();
                }
            }
            else
            {
                UpdateFrightenedMove();
            }
        }

        void UpdateFrightenedMove()
        {
            if (npc.m_isTalking) return;

            if (!m_animator.IsInTransition(0))
            {
                m_animator.CrossFade("afraid", 0.1f);
            }
            // Fleeing speed is 2.5 times MoveSpeed along the flight direction. For example,
            // MoveSpeed 2 and direction (-1,0) give offset_x -5 and offset_y 0.
            npc.entity.moveHandler.offset_x = npc.MoveSpeed * frightened_move_dir.x * 2.5f;
            npc.entity.moveHandler.offset_y = npc.MoveSpeed * frightened_move_dir.y * 2.5f;

            // A negative product of horizontal offset and facing means the NPC moves against the
            // way it faces, so a turn is requested.
            if (npc.entity.moveHandler.offset_x * npc.entity.getDir() < 0)
            {
                npc.entity.moveHandler.needTurn = true;
            }

            frightened_move_timer -= Time.deltaTime;
            if (frightened_move_timer < 0)
            {
                isFrightened = false;
                m_animator.CrossFade("idle", 0.1f);

                // isFrightened is already false, so Update resumes monster checks during the
                // two-second wait before the return starts.
                StartCoroutine(delayMove2Origin());
            }
        }

        IEnumerator delayMove2Origin()
        {
            yield return new WaitForSeconds(2f);
            isMove2Origin = true;
        }

        void UpdateMoveToOrigin()
        {
            if (npc.m_isTalking) return;

            if (!m_animator.IsInTransition(0))
            {
                m_animator.CrossFade("move", 0.1f);
            }


            // The return runs at plain MoveSpeed toward origin_pos, recomputed every frame so the
            // path follows any drift.
            Vector2 dir = (origin_pos - (Vector2)transform.position).normalized;
            npc.entity.moveHandler.offset_x = npc.MoveSpeed * dir.x * 1f;
            npc.entity.moveHandler.offset_y = npc.MoveSpeed * dir.y * 1f;

            if (npc.entity.moveHandler.offset_x * npc.entity.getDir() < 0)
            {
                npc.entity.moveHandler.needTurn = true;
            }

            // Arrival uses MyMath.DistanceYHalf with a 0.3 threshold. Until then the NPC keeps
            // walking and NpcMoveAI stays disabled.
            if (MyMath.DistanceYHalf(origin_pos, transform.position) < 0.3f)
            {
                isMove2Origin = false;

                m_animator.CrossFade("idle", 0.1f);

                NpcMoveAI moveAI = GetComponent<NpcMoveAI>();
                if (moveAI != null)
                {
                    moveAI.enabled = true;
                }
            }

        }
    }
}
