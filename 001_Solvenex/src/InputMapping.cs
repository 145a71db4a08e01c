/*
 * Holds the game's control bindings as ordered lists of BindingKey entries, where joystick actions
 * take indexes 0 to 30 and keyboard actions start at index 31. It also maps bound keys and
 * controller buttons to the KeyBoardInfo or Sprite used to display them. Start fills the sprite
 * dictionaries, then the built-in defaults, then the player's bindings read as JSON from
 * GameDataPersistance, then the menu bindings. This order matters because each step reads the list
 * the one before it filled. SaveBinding writes key_mapping back as JSON, and the setters, resets
 * and lookups all index these lists by action position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MiniJSON;
using InControl;
using System;

namespace Solvenex
{
	public class InputMapping : MonoBehaviour
	{
		/// <summary>
		/// Init pairs these serialized lists by position: keyBoard_list[i] goes with
		/// keyBoardInfo_list[i], and joystick_list[i] goes with joystickSprite_list[i]. Each pair
		/// must therefore keep the same order, and the second list must be at least as long as the
		/// first.
		/// </summary>
		[SerializeField]
		private List<InControl.Key> keyBoard_list;
		[SerializeField]
		private List<KeyBoardInfo> keyBoardInfo_list;
		[SerializeField]
		private List<InControl.InputControlType> joystick_list;
		[SerializeField]
		private List<Sprite> joystickSprite_list;

		/// <summary>
		/// Init fills these; the lookups below index them with a binding's first code and throw
		/// KeyNotFoundException when that code has no entry.
		/// </summary>
		public Dictionary<InControl.Key,KeyBoardInfo> keyBoardSprite_mapping;
		public Dictionary<InControl.InputControlType,Sprite> joystickSprite_mapping;

		/// <summary>
		/// The player's current bindings, one entry per action index; LoadBinding fills it, and
		/// SaveKeyMapping and the two reset methods replace it.
		/// </summary>
		[NonSerialized]
		public List<BindingKey> key_mapping;

		/// <summary>
		/// Built-in bindings from LoadDefault, used when nothing valid is stored and as the source
		/// for both resets.
		/// </summary>
		[NonSerialized]
		public List<BindingKey> default_key_mapping;

		/// <summary>
		/// Bindings shown in menus, indexed the same way as key_mapping, so the menu keyboard
		/// lookup also adds 31.
		/// </summary>
		[NonSerialized]
		public List<BindingKey> menu_key_mapping;

		void Start()
		{	
			Init();
			LoadDefault();
			LoadBinding();
			LoadMenuBinding();

		}


		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each key or control type may appear only
		/// once in its serialized list.
		/// </summary>
		void Init()
		{
			keyBoardSprite_mapping = new Dictionary<InControl.Key, KeyBoardInfo>();
			joystickSprite_mapping = new Dictionary<InControl.InputControlType, Sprite>();
			int count = keyBoard_list.Count;
			for(int i = 0; i < count ; i++)
			{
				keyBoardSprite_mapping.Add(keyBoard_list[i], keyBoardInfo_list[i]);
			}
			count = joystick_list.Count;
			for(int i = 0; i < count ; i++)
			{
				joystickSprite_mapping.Add(joystick_list[i], joystickSprite_list[i]);
			}

		}





		/// <summary>
		/// Reads the JSON that SaveBinding writes, shaped as {"count": n, "mapping": [[...], ...]}.
		/// An empty string, or a stored count of 60 or less, fills key_mapping with the defaults
		/// and saves them at once. Otherwise it turns count stored arrays into BindingKey entries.
		/// </summary>
		void LoadBinding()
		{	
			key_mapping = new List<BindingKey>();

			var bindings_str = GameDataPersistance.GetKeyBindins();
			Debug.LogWarning("LoadBinding");
			if (bindings_str != "")
			{
				var d = Json.Deserialize(bindings_str) as Dictionary<string,object>;

				var count = Convert.ToInt32(d["count"]);				
				var bindingsObjetct = d["mapping"];
				Debug.LogWarning("bindings_str " + count);
				// Example: a stored count of 40 copies all 62 defaults into key_mapping and
				// overwrites the stored data, so none of the 40 stored entries is kept.
				if (count <= 60)
				{
					// The BindingKey structs are copied, so each key_mapping entry shares its
					// int[] with the matching default entry.
					count = default_key_mapping.Count;
					for(int i = 0; i < count; ++i)
						key_mapping.Add(default_key_mapping[i]);
					SaveBinding();
					return;
				}


				var bindings = bindingsObjetct as List<object>;
				for(int i = 0; i < count; ++i)
				{
					List<object> bindings_a = bindings[i] as List<object>;

					// Entries 13 and 16 get extra codes merged into whatever the player saved: 31
					// and 33 at 13, and 30 and 28 at 16, matching the defaults at those indexes.
					// MiniJSON reads whole numbers as long, which is why the Contains checks cast
					// to long; the added values are int, and ConvertAll below turns both kinds
					// into int.
					if (i == 13)
					{
						if (!bindings_a.Contains((long)31))
							bindings_a.Add(31);
						if (!bindings_a.Contains((long)33))
							bindings_a.Add(33);
					}
					if (i == 16)
					{
						if (!bindings_a.Contains((long)30))
							bindings_a.Add(30);
						if (!bindings_a.Contains((long)28))
							bindings_a.Add(28);
					}
					// Example: a stored [26, 24] at index 13 becomes [26, 24, 31, 33] before
					// conversion.
					int[] _bindings_array = Array.ConvertAll( bindings_a.ToArray() , o => Convert.ToInt32(o));
					key_mapping.Add(new BindingKey(_bindings_array));
				}



			}
			else
			{
				var count = default_key_mapping.Count;
				for(int i = 0; i < count; ++i)
					key_mapping.Add(default_key_mapping[i]);
				SaveBinding();
				
			}
		}

		/// <summary>
		/// Fills 62 entries in a fixed order, and each entry's position is the action index used
		/// everywhere else. Inserting or moving an entry therefore shifts every later action and
		/// the keyboard offset of 31. Entries 0 to 30 form the joystick part and 31 to 61 the
		/// keyboard part, which is where the two reset methods split. The lookups below show only
		/// the first code of an entry.
		/// </summary>
		void LoadDefault()
		{
			default_key_mapping = new List<BindingKey>();
			default_key_mapping.Add(new BindingKey(1, 11));			//0
			default_key_mapping.Add(new BindingKey(2, 12));
			default_key_mapping.Add(new BindingKey(3, 13));
			default_key_mapping.Add(new BindingKey(4, 14));

			default_key_mapping.Add(new BindingKey(17) );
			default_key_mapping.Add(new BindingKey(18) );			
			default_key_mapping.Add(new BindingKey(15) );
			default_key_mapping.Add(new BindingKey(20) );
			
			default_key_mapping.Add(new BindingKey(19) );
			default_key_mapping.Add(new BindingKey(10) );	
			default_key_mapping.Add(new BindingKey(22) );			
			default_key_mapping.Add(new BindingKey(21) );			

			default_key_mapping.Add(new BindingKey(16) );
			default_key_mapping.Add(new BindingKey(26, 
													24,
													31, 
													33));
			default_key_mapping.Add(new BindingKey(5) );			
			default_key_mapping.Add(new BindingKey(55) );			
			default_key_mapping.Add(new BindingKey(25,
													30,
													28) );			
			default_key_mapping.Add(new BindingKey(6) );			
			default_key_mapping.Add(new BindingKey(7) );			
			default_key_mapping.Add(new BindingKey(8) );							
			default_key_mapping.Add(new BindingKey(9) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							

			// Index 31 is the first keyboard entry; GetKeyInfo reaches it with KeyType 0.
			default_key_mapping.Add(new BindingKey(58,
													85) );							
			default_key_mapping.Add(new BindingKey(54,
													86) );							
			default_key_mapping.Add(new BindingKey(36,
													83) );
			default_key_mapping.Add(new BindingKey(39,
													84) );
			default_key_mapping.Add(new BindingKey(46) );							
			default_key_mapping.Add(new BindingKey(45) );
			default_key_mapping.Add(new BindingKey(76) );							
			default_key_mapping.Add(new BindingKey(47) );							
			default_key_mapping.Add(new BindingKey(44) );							
			default_key_mapping.Add(new BindingKey(53) );							
			default_key_mapping.Add(new BindingKey(50) );							
			default_key_mapping.Add(new BindingKey(56) );							
			default_key_mapping.Add(new BindingKey(40,
													72) );
			default_key_mapping.Add(new BindingKey(66) );							
			default_key_mapping.Add(new BindingKey(6) );							
			default_key_mapping.Add(new BindingKey(55) );							
			default_key_mapping.Add(new BindingKey(13) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							
			default_key_mapping.Add(new BindingKey(0) );							


			default_key_mapping.Add(new BindingKey(27) );							
			default_key_mapping.Add(new BindingKey(28) );							
			default_key_mapping.Add(new BindingKey(29) );
			default_key_mapping.Add(new BindingKey(30) );
			default_key_mapping.Add(new BindingKey(31) );
			default_key_mapping.Add(new BindingKey(32) );
			default_key_mapping.Add(new BindingKey(33) );
			default_key_mapping.Add(new BindingKey(34) );
			default_key_mapping.Add(new BindingKey(35) );
			default_key_mapping.Add(new BindingKey(62) );							
 		}

		/// <summary>
		/// Builds 63 menu entries in the same index layout. It must run after LoadBinding because
		/// slots 15 and 46 are copied from key_mapping. Entries created without arguments hold no
		/// key codes.
		/// </summary>
		void LoadMenuBinding()
		{
			menu_key_mapping = new List<BindingKey>();			
			menu_key_mapping.Add(new BindingKey(1,		11) );
			menu_key_mapping.Add(new BindingKey(2, 	12) );
			menu_key_mapping.Add(new BindingKey(3,	13) );
			menu_key_mapping.Add(new BindingKey(4,	14) );
			
			menu_key_mapping.Add(new BindingKey(17) );
			menu_key_mapping.Add(new BindingKey(18) );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );			
			menu_key_mapping.Add(new BindingKey(22) );
			menu_key_mapping.Add(new BindingKey(21) );			
			menu_key_mapping.Add(new BindingKey(15));
			
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );			
			// menu_key_mapping.Count is 15 at this point, so this copies key_mapping[15]. After
			// LoadBinding, key_mapping always has more than 60 entries, so the else branch applies
			// only if this method runs before it.
			if (key_mapping.Count > 60 ) 
				menu_key_mapping.Add(key_mapping[menu_key_mapping.Count] );
			else
				menu_key_mapping.Add(new BindingKey(55) );						
			   
			menu_key_mapping.Add(new BindingKey(16, 25, 30, 28));	
			menu_key_mapping.Add(new BindingKey());	
			menu_key_mapping.Add(new BindingKey() );			
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );			
			menu_key_mapping.Add(new BindingKey() );						
			
			menu_key_mapping.Add(new BindingKey() );							
			menu_key_mapping.Add(new BindingKey() );							
			menu_key_mapping.Add(new BindingKey() );							
			menu_key_mapping.Add(new BindingKey() );							
			menu_key_mapping.Add(new BindingKey() );							
			menu_key_mapping.Add(new BindingKey() );

			menu_key_mapping.Add(new BindingKey() );							
			menu_key_mapping.Add(new BindingKey() );	
			menu_key_mapping.Add(new BindingKey() );	

			menu_key_mapping.Add(new BindingKey(85));							
			menu_key_mapping.Add(new BindingKey(86));
			menu_key_mapping.Add(new BindingKey(83));
			menu_key_mapping.Add(new BindingKey(84));

			menu_key_mapping.Add(new BindingKey(76));
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey(50));
			menu_key_mapping.Add(new BindingKey(56));
			menu_key_mapping.Add(new BindingKey(72));
			menu_key_mapping.Add(new BindingKey(66));		
			menu_key_mapping.Add(new BindingKey() );
			// The count is 46 at this point, so this copies key_mapping[46], the other slot
			// SaveKeyMapping refreshes.
			if (key_mapping.Count > 60 ) 
				menu_key_mapping.Add(key_mapping[menu_key_mapping.Count] );
			else
				menu_key_mapping.Add(new BindingKey(55) );						
			menu_key_mapping.Add(new BindingKey(13) );						
			
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );			
			menu_key_mapping.Add(new BindingKey() );			
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );			
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );			
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );
			menu_key_mapping.Add(new BindingKey() );															
		}

		/// <summary>
		/// Stores each entry's int array under "mapping", with the entry count under "count", in
		/// the format LoadBinding reads, and then persists the data. A full list of 62 stores count
		/// 62, which passes LoadBinding's above-60 check.
		/// </summary>
		public void SaveBinding()
		{
			var count = key_mapping.Count;
			var toSave = new Dictionary<string,object>();
            var bindingsList = new List<int[]>();
			toSave.Add("count", count);
			for (var i = 0; i < count; i++)
			{
                bindingsList.Add(key_mapping[i].bindings);
            }
			toSave.Add("mapping", bindingsList);

			GameDataPersistance.SetKeyBindings(Json.Serialize(toSave));
			GameDataPersistance.SaveData();
		}


		/// <summary>
		/// Replaces key_mapping with copies of the given entries made by the copy constructor, so
		/// later edits to the caller's arrays do not reach the saved bindings. It then refreshes
		/// menu slots 15 and 46, which requires at least 47 entries, and saves.
		/// </summary>
		public void SaveKeyMapping(List<BindingKey> mapping)
		{
			key_mapping.Clear();
			for(int i = 0; i < mapping.Count ; ++i)
			{
				BindingKey b = new BindingKey(mapping[i]);
				key_mapping.Add(b);
			}

			menu_key_mapping[15] = key_mapping[15];
			menu_key_mapping[46] = key_mapping[46];
			SaveBinding();
		}

		/// <summary>
		/// Restores only the keyboard part, from index 31 to the end of the defaults, and leaves
		/// the joystick bindings as they are.
		/// </summary>
		public void ResetKeyBoardToDefault()
		{
			int start_key_index = 31;
			int max_defoult = default_key_mapping.Count;
			for(int i = start_key_index; i < max_defoult; ++i)
			{		
				key_mapping[i] = default_key_mapping[i] ;
			}
			SaveBinding();
		}

		/// <summary>
		/// Restores only indexes 0 to 30, the joystick part, and leaves the keyboard bindings as
		/// they are.
		/// </summary>
		public void ResetJoystickToDefault()
		{
			int  max_defoult = 31;
			for(int i = 0; i < max_defoult; ++i)
			{		
				key_mapping[i] = default_key_mapping[i] ;
			}
			SaveBinding();
		}

		/// <summary>
		/// Uses the KeyType value directly as the joystick index and reads only the first bound
		/// code; a first code equal to InputControlType.None returns null instead of doing a
		/// dictionary lookup.
		/// </summary>
		public Sprite GetJoystickInfo(InputController.KeyType  keyType )
		{			
			var binding = key_mapping[(int)keyType ];
			if (binding .bindings[0] == (int)InControl.InputControlType.None)
				return null;
			return joystickSprite_mapping[(InControl.InputControlType)binding.bindings[0] ];			
		}
		
		public Sprite GetJoystickInfo(BindingKey binding_key )
		{			
			if (binding_key .bindings[0] == (int)InControl.InputControlType.None)
				return null;
			return joystickSprite_mapping[(InControl.InputControlType)binding_key.bindings[0] ];			
		}
		
		public Sprite GetMenuJoystickInfo(InputController.KeyType  keyType )
		{			
			var binding = menu_key_mapping[(int)keyType ];
			if (binding .bindings[0] == (int)InControl.InputControlType.None)
				return null;
			return joystickSprite_mapping[(InControl.InputControlType)binding.bindings[0] ];			
		}

		/// <summary>
		/// Keyboard entries sit 31 places after joystick ones, so KeyType 2 reads key_mapping[33].
		/// A first code of Key.None returns an empty KeyBoardInfo.
		/// </summary>
		public KeyBoardInfo GetKeyInfo(InputController.KeyType  keyType )
		{	
			int type = 31 + (int) keyType ;		
			var binding = key_mapping[type ];
			if (binding .bindings[0] == (int)InControl.Key.None)
				return new KeyBoardInfo();
			return keyBoardSprite_mapping[(InControl.Key)binding.bindings[0] ];			
		}
		/// <summary>
		/// Applies the same offset to the menu list, so KeyType 0 reads menu slot 31, which is
		/// bound to code 85.
		/// </summary>
		public KeyBoardInfo GetMenuKeyInfo(InputController.KeyType  keyType )
		{	
			int type = 31 + (int) keyType ;		
			var binding = menu_key_mapping[type ];
			if (binding .bindings[0] == (int)InControl.Key.None)
				return new KeyBoardInfo();
			return keyBoardSprite_mapping[(InControl.Key)binding.bindings[0] ];			
		}


		/// <summary>
		/// Looks the key up directly, with no None check, so any key not in the serialized lists
		/// throws.
		/// </summary>
		public KeyBoardInfo GetKeyInfo(InControl.Key key )
		{			
			return keyBoardSprite_mapping[key ];			
		}

		public Sprite GetJoystickInfo(InControl.InputControlType key )
		{			
			return joystickSprite_mapping[key ];			
		}

		public KeyBoardInfo GetKeyInfo(BindingKey binding_key)
		{			
			if (binding_key.bindings[0] == (int)InControl.Key.None)
				return new KeyBoardInfo();
			return keyBoardSprite_mapping[(InControl.Key)binding_key.bindings[0] ];			
		}


	}

	/// <summary>
	/// Holds the codes bound to one action. Because this is a struct, assigning it copies only the
	/// array reference, and the copy constructor below is what gives an independent array.
	/// </summary>
	public struct BindingKey
	{
		public int[] bindings;

		public BindingKey(params int[] keys)
		{
			bindings = keys; 
		}

		public BindingKey(BindingKey other)
		{
			bindings = new List<int>(other.bindings).ToArray();
		}

		/// <summary>
		/// Joins the codes with underscores and drops the trailing one, so {1, 11} gives "1_11_"
		/// and then "1_11". An empty array gives Substring a length of -1, which throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public string GetBingdings
		{
			get
			{
				int count = bindings.Length;
				string result = "";
				for(int i = 0; i < count ; ++i)
				{
					result += bindings[i].ToString() + "_";
				}
				result = result.Substring(0, result.Length -1);
				return result;
			}
		}

	}
}
