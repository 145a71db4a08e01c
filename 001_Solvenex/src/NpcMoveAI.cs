/*
 * Drives an NPC's wandering while no player is detected. On the master client during play, Update
 * alternates an idle countdown and a move countdown, each rolled at random. While moving, it
 * writes MoveSpeed split by the cosine and sine of a random heading into the entity's move
 * offsets, and flags a turn when the x offset opposes the facing. setDetectPlayer idles the NPC on
 * detection and re-rolls the cycle on loss.
 */
using UnityEngine;
using System;

namespace Solvenex
{
    public class NpcMoveAI : MonoBehaviour
    {
        private Npc npc;
        private NpcFunction npcFunction;
        private NpcAnim npcAnim;
        protected float notFound_idle_time = 5.0f;
        protected float notFound_move_time = 2.0f;
        protected float notFound_move_dir;

        private void Awake()
        {
            npc = GetComponent<Npc>();
            npcAnim = GetComponent<NpcAnim>();
            npcFunction = GetComponent<NpcFunction>();

            // Integer Random.Range excludes its upper bound, so the first idle lasts 3 to 6
            // seconds and the first move 1 to 3, which staggers NPCs spawned together.
            notFound_idle_time = UnityEngine.Random.Range(3, 7);
            notFound_move_time = UnityEngine.Random.Range(1, 4);
            // Values 0 to 313 divided by 100 give 0 to 3.13 radians, and the coin flip below can
            // negate them, so headings cover nearly the whole circle.
            notFound_move_dir = UnityEngine.Random.Range(0, 314) / 100.0f;
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                notFound_move_dir *= -1;
            }
        }

        private void Start()
        {

        }

        private void Update()
        {
            // Only the master client steps the wander cycle.
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }

            if (!GameStateController.getsSingleton().isPlaying())
            {
                return;
            }

            if (!npcFunction.isDetectPlayer)
            {
                notDetectPlayer();
            }
        }

        /// <summary>
        /// NPC侦查到玩家
        /// </summary>
        public void setDetectPlayer(bool isDetect)
        {
            if (isDetect)
            {
                // On detection the NPC stands still and the wander timers are left untouched.
                npcAnim.idle();
            }
            else
            {
                //没有玩家进入侦查范围
                //执行未侦查到玩家时随机行为
                //待机时间
                notFound_idle_time = UnityEngine.Random.Range(1, 5);
                //移动时间
                notFound_move_time = UnityEngine.Random.Range(1, 4);
                // Losing the player restarts with an idle of 1 to 4 seconds, shorter than the
                // regular 3 to 7 second re-roll.
                notFound_move_dir = UnityEngine.Random.Range(0, 314) / 100.0f;
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    notFound_move_dir *= -1;
                }
            }
        }
        /// <summary>
        /// 没有侦测到主角
        /// </summary>
        protected virtual void notDetectPlayer()
        {
            if (notFound_idle_time > 0)
            {
                notFound_idle_time -= Time.deltaTime;
                npcAnim.idle();
            }
            else
            {
                if (notFound_move_time > 0)
                {

                    notFound_move_time -= Time.deltaTime;
                    // Offsets are written only when the move animation reports true, but the move
                    // timer runs down either way.
                    if (npcAnim.move())
                    {

                        // The offsets are assigned, not added; for example, heading 1.57 gives
                        // about (0, MoveSpeed), a straight move along +y.
                        npc.entity.moveHandler.offset_x =
                            (npc.MoveSpeed * Mathf.Cos(notFound_move_dir));
                        npc.entity.moveHandler.offset_y = (npc.MoveSpeed * Mathf.Sin(notFound_move_dir));
                        // Opposite signs of offset_x and the facing from getDir mean the NPC would
                        // walk backwards, so a turn is flagged.
                        if (npc.entity.moveHandler.offset_x * npc.entity.getDir() < 0)
                        {
                            npc.entity.moveHandler.needTurn = true;
                        }
                    }
                }
                else
                {
                    //待机时间
                    notFound_idle_time = UnityEngine.Random.Range(3, 8);
                    //移动时间
                    notFound_move_time = UnityEngine.Random.Range(1, 4);
                    // Once both timers run out, a new cycle is rolled (idle 3 to 7 s, move 1 to 3
                    // s, new heading), and the NPC does not move on this frame.
                    notFound_move_dir = UnityEngine.Random.Range(0, 314) / 100.0f;
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        notFound_move_dir *= -1;
                    }
                }
            }
        }
    }
}
