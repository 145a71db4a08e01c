/*
 * Drives the goblin bomber's animator through its bomb actions: carrying while moving, pushing the
 * bomb forward, throwing it and picking up a new one. When the goblin is hit while the bomb is
 * still held, it asks the AI_Goblin_Bomber on the same object to make the bomb go off.
 */
using UnityEngine;

namespace Solvenex{
	public class Anim_Goblin_Bomber : MonsterAnim {
		
		//=======================
		// Move
		//=======================
		public bool move_sp(){

			// During a cross-fade it returns false without starting another fade, so a caller that
			// polls each frame waits until the transition ends.
			if(animator.IsInTransition(0)) return false;

			// From idle_sp this only starts the fade. True comes on a later call, once
			// cur_stateInfo reports move_sp.
			if(cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.idle_sp"))
			{
				animator.CrossFade("move_sp", 0.1f );
			}
			
			if(cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.move_sp"))
			{
				return true;
			}
			
			return false;
		}
		
		//=========================
		// push bomb to center
		//=========================
		public void mortar(){
			animator.CrossFade("mortar", 0.1f );
		}
		
		//=========================
		// throw bomb to target
		//=========================
		public void throw_(){
			animator.CrossFade("throw", 0.1f );
		}
		
		//=========================
		// pickup bomb from side
		//=========================
		public void pick(){
			animator.CrossFade("pick", 0.1f );
		}
		
		public bool isHoldBomb(){
			// The bomb counts as held in exactly these four states; every other state returns
			// false.
			if(cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.idle_sp") ||
			   cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.move_sp") ||
			   cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.mortar") ||
			   cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.throw")){
				return true;
			}
			return false;
		}
		
		public override void beAttackedA( int times ){
			base.beAttackedA( times );
			// The base hit reaction runs first. In idle_sp or move_sp, any hit sets off the held
			// bomb.
			if(cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.move_sp") ||
			   cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.idle_sp"))
			{
				GetComponent<AI_Goblin_Bomber>().holdBombAndExplode();
			}
			//throwing, normalizedTime < 0.35f is bomb still on tht weapon; during this period if got hitted, then bomb explode on hand.
			else if(cur_stateInfo.fullPathHash==Animator.StringToHash("Base Layer.throw") &&
			        cur_stateInfo.normalizedTime < 0.35f){
				GetComponent<AI_Goblin_Bomber>().holdBombAndExplode();
			}
		}
	}
}
