/*
 * Holds four inspector-filled pools of equipment attributes: three rarity tiers and one enchant
 * pool. It draws entries from them with UnityEngine.Random, so a caller that seeds the generator
 * first gets repeatable picks. Equipment clones the rarity picks it receives, but stores an
 * enchant pick only as an index that it resolves later through GetAttrEnchantByIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon;
using UnityEngine.SceneManagement;

namespace Solvenex
{
	public class AttributesMgr : MonoBehaviour {
		public Equipment.EquipAttribute[] attribute_rare1;
		public Equipment.EquipAttribute[] attribute_rare2;
		public Equipment.EquipAttribute[] attribute_rare3;
		public Equipment.EquipAttribute[] attribute_enchant;

		// Use this for initialization
		void Start () {
			
		}

		public Equipment.EquipAttribute getRandomAttrRare1(){
			// Random.Range with int arguments excludes the upper bound, so index runs from 0 to
			// Length-1; the pool must hold at least one entry.
			int index = UnityEngine.Random.Range(0, attribute_rare1.Length);
			Equipment.EquipAttribute attribute = attribute_rare1 [index];
			return attribute;
		}

		public Equipment.EquipAttribute getRandomAttrRare2(){
			int index = UnityEngine.Random.Range(0, attribute_rare2.Length);
			Equipment.EquipAttribute attribute = attribute_rare2 [index];
			return attribute;
		}

		public Equipment.EquipAttribute getRandomAttrRare3(){
			int index = UnityEngine.Random.Range(0, attribute_rare3.Length);
			Equipment.EquipAttribute attribute = attribute_rare3 [index];
			return attribute;
		}

		/// <summary>
		/// Redraws until the picked entry's type matches no type in except_attr_list, so the result
		/// differs in type from every listed attribute; it returns the index, not the attribute.
		/// </summary>
		public int getRandomAttrEnchantIndexExcept(List<Equipment.EquipAttribute> except_attr_list){
			int index = 0;
			bool hasFind = false;
			while(!hasFind){
				index = UnityEngine.Random.Range(0, attribute_enchant.Length);
				Equipment.EquipAttribute attribute = attribute_enchant [index];

				hasFind = true;
				for (int i = 0; i < except_attr_list.Count; i++) {
					if (attribute.type == except_attr_list [i].type) {
						hasFind = false;
						break;
					}
				}
			} 
			return index;
		}

		public int getRandomAttrEnchantIndex(){
			int index = UnityEngine.Random.Range(0, attribute_enchant.Length);
			return index;
		}

		public Equipment.EquipAttribute GetAttrEnchantByIndex(int index){
			return attribute_enchant [index];
		}
	}
}
