/*
 * Ignores hits during the spider's attack0 state and otherwise reacts normally.
 */
using UnityEngine;

namespace Solvenex{
	public class Anim_Spider_Grume : MonsterAnim {
		public override void beAttackedA( int times ){
			UpdateCurrentStateInfo();
			if(cur_stateInfo.fullPathHash==hash_attack0)
			{
				return;
			}
			base.beAttackedA( times );
		}
	}
}
