/*
 * Tracks and drives the digging monster's animator. Each frame, Update maps layer 0's state hash
 * to a DiggeState, reporting Transition while blending. The public methods cross-fade into a clip
 * only from the states that allow it. GiantDiggeMonAI reads currentState to move and calls these
 * methods to choose attacks, so a request made from the wrong state is silently ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class GiantDiggeMonAnim : MonsterAnim
    {
        public enum DiggeState
        {
            Idle,
            Move,
            Die,
            BeAttacked,
            Discover,
            Scratch,
            DizzyAfterRolling,
            Tackle,
            ChangeAction,
            Rolling,
            Dig,
            MoveUnderground,
            Transition
        }

        [NonSerialized]
        public DiggeState currentState;
        /// <summary>
        /// Keys are Animator.StringToHash of full state paths. Every state layer 0 can enter must
        /// be listed, since the indexer in Update throws KeyNotFoundException for any other hash.
        /// </summary>
        Dictionary<int, DiggeState> diggeStates;

        protected override void Start()
        {
            base.Start();
            diggeStates = new Dictionary<int, DiggeState>();
            diggeStates.Add(Animator.StringToHash("Base Layer.idle"), DiggeState.Idle);
            diggeStates.Add(Animator.StringToHash("Base Layer.move"), DiggeState.Move);
            diggeStates.Add(Animator.StringToHash("Base Layer.die"), DiggeState.Die);
            diggeStates.Add(Animator.StringToHash("Base Layer.discover"), DiggeState.Discover);
            diggeStates.Add(Animator.StringToHash("Base Layer.beAttacked"), DiggeState.BeAttacked);
            diggeStates.Add(Animator.StringToHash("Base Layer.scratch"), DiggeState.Scratch);
            diggeStates.Add(Animator.StringToHash("Base Layer.dizzyAfterRolling"), DiggeState.DizzyAfterRolling);
            diggeStates.Add(Animator.StringToHash("Base Layer.tackle"), DiggeState.Tackle);
            diggeStates.Add(Animator.StringToHash("Base Layer.changeAction"), DiggeState.ChangeAction);
            diggeStates.Add(Animator.StringToHash("Base Layer.rolling"), DiggeState.Rolling);
            diggeStates.Add(Animator.StringToHash("Base Layer.dig"), DiggeState.Dig);
            diggeStates.Add(Animator.StringToHash("Base Layer.moveUnderground"), DiggeState.MoveUnderground);
        }

        // Update is called once per frame
        void Update()
        {
            var info = animator.GetCurrentAnimatorStateInfo(0);
            currentState = diggeStates[info.fullPathHash];
            // Transition overrides the mapped state, so callers see neither the old nor the new
            // clip during a cross-fade.
            if (animator.IsInTransition(0))
            {
                currentState = DiggeState.Transition;
            }
        }


        /// <summary>
        /// scratch, changeAction and dig start only from Idle or Move and never mid-blend. scratch
        /// also registers the attack through monster.DoAttack and uses a shorter 0.03 s fade.
        /// </summary>
        public void scratch()
        {
            if (animator.IsInTransition(0))
            {
                return;
            }
            if (currentState == DiggeState.Idle || currentState == DiggeState.Move)
            {
                animator.CrossFade("scratch", 0.03f);

                monster.DoAttack("scratch");
            }
        }


        public void changeAction()
        {
            if (animator.IsInTransition(0))
            {
                return;
            }
            if (currentState == DiggeState.Idle || currentState == DiggeState.Move)
            {
                animator.CrossFade("changeAction", 0.1f);
            }
        }


        public void dig()
        {
            if (animator.IsInTransition(0))
            {
                return;
            }
            if (currentState == DiggeState.Idle || currentState == DiggeState.Move)
            {
                animator.CrossFade("dig", 0.1f);
            }
        }


        /// <summary>
        /// dizzyAfterRolling and tackle skip the IsInTransition check. They rely on currentState,
        /// which reads Transition during a blend as of the last Update, and use it to interrupt a
        /// roll or an underground move.
        /// </summary>
        public void dizzyAfterRolling()
        {
            //在滚动途中动画要被打断
            if (currentState == DiggeState.Rolling)
            {
                animator.CrossFade("dizzyAfterRolling", 0.1f);
            }
        }


        public void tackle()
        {
            if (currentState == DiggeState.MoveUnderground)
            {
                animator.CrossFade("tackle", 0.1f);
            }
        }


        /// <summary>
        /// The hit reaction plays only from Idle, Move or Scratch, so rolling, digging, underground
        /// and tackling states are not interrupted by hits.
        /// </summary>
        public override void beAttackedA(int times) {
            if (currentState == DiggeState.Idle || currentState == DiggeState.Move || currentState == DiggeState.Scratch)
            {
                animator.CrossFade("beAttacked", 0.03f);
            }
        }
    }
}
