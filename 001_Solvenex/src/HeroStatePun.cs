/*
 * Hero snapshot of network state that adds a move speed to the creature state. It can be built
 * empty, copied from a creature state, or built from an entity state through the base.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
	[DoNotObfuscateMethodBody]
	[DoNotObfuscateClass]
	[DoNotUseClassForFakeCode]
	public class HeroStatePun : CreatureStatePun {
		
		// moving speed of hero
		public float hero_move_speed;

		public HeroStatePun(){
			
		}

		/// <summary>
		/// Copies the shared fields and gives creatureProperty its own new CreatureProperty built
		/// from the source. hero_move_speed stays 0.
		/// </summary>
		public HeroStatePun(CreatureStatePun creature_state){
			currentHp 				= creature_state.currentHp;
			anim_speed_factor 		= creature_state.anim_speed_factor;
			isAlive 				= creature_state.isAlive;
			animator_cur_state 		= creature_state.animator_cur_state;
			creatureProperty 		= new CreatureProperty( creature_state.creatureProperty );
		}

		public HeroStatePun(EntityStatePun entity_state ): base(entity_state)
		{
			
		}

	}//end of HeroStatePun
}
