/*
 * Holds typed key-value game data in one lazily created shared instance. Each value type has its
 * own dictionary, so the same key can hold an int and a string at once without clashing. Setters
 * add or overwrite, getters fall back to a default the caller gives, and cleanGameData empties all
 * four maps together.
 */
using System.Collections.Generic;

namespace Solvenex {
	public class GameDataHolder {
		private static GameDataHolder gameDataHolder;
		private Dictionary<string, int> map_int;
		private Dictionary<string, float> map_float;
		private Dictionary<string, string> map_string;
		private Dictionary<string, bool> map_bool;

		private GameDataHolder(){
			map_int = new Dictionary<string, int> ();
			map_float = new Dictionary<string, float> ();
			map_string = new Dictionary<string, string> ();
			map_bool = new Dictionary<string, bool> ();
		}

		public static GameDataHolder getSingleton(){
			if (gameDataHolder == null) {
				gameDataHolder = new GameDataHolder ();
			}
			return gameDataHolder;
		}

		/// <summary>
		/// Adds the key on first use and overwrites it afterwards, so repeated calls never throw on
		/// a duplicate key; setFloat, setString and setBool follow the same rule.
		/// </summary>
		public void setInt(string key, int value){
			if (map_int.ContainsKey (key)) {
				map_int [key] = value;
				return;
			}
			map_int.Add (key, value);
		}

		public void setFloat(string key, float value){
			if (map_float.ContainsKey (key)) {
				map_float [key] = value;
				return;
			}
			map_float.Add (key, value);
		}

		public void setString(string key, string value){
			if (map_string.ContainsKey (key)) {
				map_string [key] = value;
				return;
			}
			map_string.Add (key, value);
		}

		public void setBool(string key, bool value){
			if (map_bool.ContainsKey (key)) {
				map_bool [key] = value;
				return;
			}
			map_bool.Add (key, value);
		}

		/// <summary>
		/// An absent key returns default_value instead of throwing: getInt("k") returns 0 until
		/// setInt("k", 5) is called, and 5 after that.
		/// </summary>
		public int getInt(string key, int default_value = 0){
			if (map_int.ContainsKey (key)) {
				return map_int [key];
			}
			return default_value;
		}

		public float getFloat(string key, float default_value = 0f){
			if (map_float.ContainsKey (key)) {
				return map_float [key];
			}
			return default_value;
		}

		public string getString(string key, string default_value = null){
			if (map_string.ContainsKey (key)) {
				return map_string [key];
			}
			return default_value;
		}

		public bool getBool(string key, bool default_value = false){
			if (map_bool.ContainsKey (key)) {
				return map_bool [key];
			}
			return default_value;
		}

		public void cleanGameData(){
			map_int.Clear ();
			map_float.Clear ();
			map_string.Clear ();
			map_bool.Clear ();
		}
	}
}
