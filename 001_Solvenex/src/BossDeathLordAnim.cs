/*
 * Death Lord animator wrapper over MonsterAnim. It ignores hit reactions while any attack, skill
 * or dash state plays, and alternates between two hit animations otherwise. It also offers checks
 * for which state the animator is in and a call that snaps the animator into its run state.
 */
using UnityEngine;

namespace Solvenex
{
    public class BossDeathLordAnim :MonsterAnim
    {
        public override void beAttackedA( int times )
        {
            // The state info is refreshed first so the armour check below sees the animator's
            // current state.
            UpdateCurrentStateInfo();
            if( cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.skill" ) ||
                cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.dashAttack" ) ||
                cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.attack0" ) ||
                cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.attack1" ) ||
                cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.attack2" ) )
            {
                return;
            }

            // Even hit counts play beAttackedA and odd counts play beAttackedB, each with a 0.1 s
            // cross-fade.
            if( ( ( times % 2 ) == 0 ) )
            {
                animator.CrossFade( "beAttackedA" , 0.1f );
            }
            else
            {
                animator.CrossFade( "beAttackedB" , 0.1f );
            }

        }


        public void EventPainting()
        {
            // Restarts run from its first frame, and Update(0) applies the pose at once without
            // advancing time.
            animator.Play( "run" , 0 , 0 );
            animator.Update( 0 );
        }


        /// <summary>
        /// These checks read cur_stateInfo as last refreshed and do not refresh it themselves,
        /// unlike beAttackedA.
        /// </summary>
        public bool IsHadBorn()
        {
            if( cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.born" ) ||
                cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.idle" )
                )
            {
                return true;
            }
            return false;
        }

        public bool IsDoingAttack1()
        {
            if( cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.attack1" ) )
            {
                return true;
            }
            return false;
        }

        public bool IsDoingAttack0()
        {
            if( cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.attack0" ) )
            {
                return true;
            }
            return false;
        }

        public bool IsDoingAttack2()
        {
            if( cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.attack2" ) )
            {
                return true;
            }
            return false;
        }

        public bool IsMoving()
        {
            if( cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.move" ) ||
                cur_stateInfo.fullPathHash == Animator.StringToHash( "Base Layer.run" ) )
            {
                return true;
            }
            return false;
        }


    }
}
