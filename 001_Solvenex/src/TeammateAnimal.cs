/*
 * Runs a teammate while it is turned into an animal. setup disables the teammate's AI, flags it as
 * an animal and hides its weapon. Start then configures BecomeAnimalCtrl and restarts the idle
 * animation, so setup must run before Start, which reads teammate. UpdateMove, on the master
 * client, alternates random idle and move periods and steers the teammate's moveHandler.
 * AnimalOver reverses setup, re-enabling the AI on the master client and broadcasting
 * MsgAnimalRecover.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using OPS.Obfuscator.Attribute;
using MyBox;
using BuildDataCache;
using Photon;
using Photon.Pun;
using ND;

namespace Solvenex
{
    public class TeammateAnimal : Entity
    {
        Teammate teammate;

        TeammateAI teammate_ai;

        Animator animator;

        BecomeAnimalCtrl animCtrl;

        protected float idle_time = 0;

        protected float move_time = 0;

        protected float move_dir;

        protected override void Start()
        {
            base.Start();

            animCtrl = GetComponent<BecomeAnimalCtrl>();

            animator = GetComponent<Animator>();

            idle_time = UnityEngine.Random.Range(1f, 4f);

            move_time = UnityEngine.Random.Range(1f, 4f);

            // Range(0, 314)/100 gives an angle of 0 to 3.13 radians, so the first walk never heads
            // downward (its sine is at least 0).
            move_dir = UnityEngine.Random.Range(0, (int)(3.14 * 100)) / 100f;

            animCtrl.setup(teammate);

            // The duration varies by ±20%; for example, 10 becomes 8–12.
            animCtrl.duration = UnityEngine.Random.Range(animCtrl.duration * 0.8f, animCtrl.duration * 1.2f);

            teammate.GetComponent<Animator>().Play("idle", 0, 0f);
        }

        public void setup(Teammate t)
        {
            teammate = t;

            teammate_ai = teammate.GetComponent<TeammateAI>();

            teammate_ai.enabled = false;

            teammate.IsAnimal = true;

            teammate.GetComponent<HumanAppearance>().HideWeapon();
        }

        protected override void Update()
        {
            base.Update();
        }

        protected override void UpdateMove()
        {
            if (!PhotonNetwork.IsMasterClient)
                return;

            var animInfo = animator.GetCurrentAnimatorStateInfo(0);

            // The idle period counts down first. Movement starts only once it has run out.
            if (idle_time > 0f)
            {
                idle_time -= Time.deltaTime;
                return;
            }
            if (move_time > 0f)
            {
                move_time -= Time.deltaTime;

                // Offsets are written only while the animator is in idle or move. In any other
                // state, moveHandler keeps its current values.
                if (animInfo.fullPathHash == Animator.StringToHash("Base Layer.idle") || animInfo.fullPathHash == Animator.StringToHash("Base Layer.move"))
                {
                    // Speed is split by angle. For example, at move_dir 1.57 nearly all of it goes
                    // to offset_y.
                    teammate.moveHandler.offset_x = animCtrl.animal_move_speed * Mathf.Cos(move_dir);
                    teammate.moveHandler.offset_y = animCtrl.animal_move_speed * Mathf.Sin(move_dir);
                    // Opposite signs mean the offset points against the facing, so the teammate
                    // must turn.
                    if (teammate.moveHandler.offset_x * teammate.getDir() < 0)
                    {
                        teammate.moveHandler.needTurn = true;
                    }
                }
            }
            else
            {
                // Both periods are used up, so new idle and move lengths of 1–4 seconds and a new
                // heading are rolled.
                idle_time = UnityEngine.Random.Range(1f, 4f);

                move_time = UnityEngine.Random.Range(1f, 4f);

                move_dir = UnityEngine.Random.Range(0, (int)(3.14 * 100)) / 100f;

                // The random sign widens later headings to −3.13…3.13, which allows downward
                // walks.
                if(UnityEngine.Random.Range(0,2) == 0)
                {
                    move_dir *= -1f;
                }
            }
        }

        void AnimalOver()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // The AI is re-enabled only on the master client, matching UpdateMove's
                // master-only control.
                teammate_ai.enabled = true;
            }

            teammate.IsAnimal = false;
            teammate.BroadcastMessage("MsgAnimalRecover", SendMessageOptions.DontRequireReceiver);

            teammate.GetComponent<HumanAppearance>().ShowWeapon();
        }

    }
}
