/*
 * Holds string lists grouped by level label and has no logic beyond a constructor that creates
 * empty lists. Seven labels (1 to 5, iceCave and ruin) each get one boss list plus a scenes list
 * and a rooms list for each of LEFT, UP and DOWN, giving seven lists per label. The hidden level
 * has only a normal list and a boss list, and pvp_scene stands apart from the grouping. The class
 * has no methods, so any filling or lookup is done by code that holds an instance.
 */
using System.Collections.Generic;

namespace Solvenex
{
public class GameScenesHolder
{
		/// <summary>
		/// Boss lists come first, one per label; the per-direction lists follow in blocks of six
		/// per label.
		/// </summary>
		public List<string> level_1_boss;
		public List<string> level_2_boss;
		public List<string> level_3_boss;
		public List<string> level_4_boss;
		public List<string> level_5_boss;
		public List<string> level_iceCave_boss;
		public List<string> level_ruin_boss;
		/// <summary>
		/// Each label's block pairs a scenes list with a rooms list for LEFT, UP and DOWN, six
		/// lists in all.
		/// </summary>
		public List<string> level_1_scenes_LEFT;
		public List<string> level_1_scenes_UP;
		public List<string> level_1_scenes_DOWN;
		public List<string> level_1_rooms_LEFT;
		public List<string> level_1_rooms_UP;
		public List<string> level_1_rooms_DOWN;
		public List<string> level_2_scenes_LEFT;
		public List<string> level_2_scenes_UP;
		public List<string> level_2_scenes_DOWN;
		public List<string> level_2_rooms_LEFT;
		public List<string> level_2_rooms_UP;
		public List<string> level_2_rooms_DOWN;
		public List<string> level_3_scenes_LEFT;
		public List<string> level_3_scenes_UP;
		public List<string> level_3_scenes_DOWN;
		public List<string> level_3_rooms_LEFT;
		public List<string> level_3_rooms_UP;
		public List<string> level_3_rooms_DOWN;
		/// <summary>
		/// In declaration order the iceCave block sits between level 3 and level 4, and the ruin
		/// block sits between level 4 and level 5.
		/// </summary>
		public List<string> level_iceCave_scenes_LEFT;
		public List<string> level_iceCave_scenes_UP;
		public List<string> level_iceCave_scenes_DOWN;
		public List<string> level_iceCave_rooms_LEFT;
		public List<string> level_iceCave_rooms_UP;
		public List<string> level_iceCave_rooms_DOWN;
		public List<string> level_4_scenes_LEFT;
		public List<string> level_4_scenes_UP;
		public List<string> level_4_scenes_DOWN;
		public List<string> level_4_rooms_LEFT;
		public List<string> level_4_rooms_UP;
		public List<string> level_4_rooms_DOWN;
		public List<string> level_ruin_scenes_LEFT;
		public List<string> level_ruin_scenes_UP;
		public List<string> level_ruin_scenes_DOWN;
		public List<string> level_ruin_rooms_LEFT;
		public List<string> level_ruin_rooms_UP;
		public List<string> level_ruin_rooms_DOWN;
		public List<string> level_5_scenes_LEFT;
		public List<string> level_5_scenes_UP;
		public List<string> level_5_scenes_DOWN;
		public List<string> level_5_rooms_LEFT;
		public List<string> level_5_rooms_UP;
		public List<string> level_5_rooms_DOWN;
		/// <summary>
		/// The hidden level has no direction split, only a normal list and a boss list.
		/// </summary>
		public List<string> level_hidden_normal;
		public List<string> level_hidden_boss;
		/// <summary>
		/// A single list outside the per-level grouping.
		/// </summary>
		public List<string> pvp_scene;
	
		/// <summary>
		/// Gives the level lists fresh empty instances, so Add can be called on them right after
		/// construction.
		/// </summary>
		public GameScenesHolder()
		{
			level_1_boss = new List<string>();
			level_2_boss = new List<string>();
			level_3_boss = new List<string>();
			level_4_boss = new List<string>();
			level_5_boss = new List<string>();
			level_iceCave_boss = new List<string>();
			level_ruin_boss = new List<string>();
			level_1_scenes_LEFT = new List<string>();
			level_1_scenes_UP = new List<string>();
			level_1_scenes_DOWN = new List<string>();
			level_1_rooms_LEFT = new List<string>();
			level_1_rooms_UP = new List<string>();
			level_1_rooms_DOWN = new List<string>();
			level_2_scenes_LEFT = new List<string>();
			level_2_scenes_UP = new List<string>();
			level_2_scenes_DOWN = new List<string>();
			level_2_rooms_LEFT = new List<string>();
			level_2_rooms_UP = new List<string>();
			level_2_rooms_DOWN = new List<string>();
			level_3_scenes_LEFT = new List<string>();
			level_3_scenes_UP = new List<string>();
			level_3_scenes_DOWN = new List<string>();
			level_3_rooms_LEFT = new List<string>();
			level_3_rooms_UP = new List<string>();
			level_3_rooms_DOWN = new List<string>();
			level_4_scenes_LEFT = new List<string>();
			level_4_scenes_UP = new List<string>();
			level_4_scenes_DOWN = new List<string>();
			level_4_rooms_LEFT = new List<string>();
			level_4_rooms_UP = new List<string>();
			level_4_rooms_DOWN = new List<string>();
			level_5_scenes_LEFT = new List<string>();
			level_5_scenes_UP = new List<string>();
			level_5_scenes_DOWN = new List<string>();
			level_5_rooms_LEFT = new List<string>();
			level_5_rooms_UP = new List<string>();
			level_5_rooms_DOWN = new List<string>();
			// Hidden lists are assigned before iceCave and ruin here, unlike the declarations; the
			// order has no effect because no assignment reads another field.
			level_hidden_normal = new List<string>();
			level_hidden_boss = new List<string>();
			level_iceCave_scenes_LEFT = new List<string>();
			level_iceCave_scenes_UP = new List<string>();
			level_iceCave_scenes_DOWN = new List<string>();
			level_iceCave_rooms_LEFT = new List<string>();
			level_iceCave_rooms_UP = new List<string>();
			level_iceCave_rooms_DOWN = new List<string>();
			level_ruin_scenes_LEFT = new List<string>();
			level_ruin_scenes_UP = new List<string>();
			level_ruin_scenes_DOWN = new List<string>();
			level_ruin_rooms_LEFT = new List<string>();
			level_ruin_rooms_UP = new List<string>();
			level_ruin_rooms_DOWN = new List<string>();
		}
	
}
}
