/*
 * Copies dialog text, by reflection, from the NpcDialogCtrl on the object named UI_Ctrl into
 * fields of the creature component. dialog_attr_list runs in parallel with dialog_category_list:
 * entry i names the field on creature, and the name of category i names a list field on
 * NpcDialogCtrl.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
	public class LoadDialogCtrl : MonoBehaviour
	{
		public MonoBehaviour creature;
		public List<DialogCategory> dialog_category_list;

		[HideInInspector]
		public List<string> dialog_attr_list;

		private void Start()
		{
			NpcDialogCtrl npcDialogCtrl = GameObject.Find("UI_Ctrl").GetComponent<NpcDialogCtrl>();
			for (int index = 0; index < dialog_category_list.Count; ++index)
			{
				DialogCategory category = dialog_category_list[index];
				string attr = dialog_attr_list[index];
				object val = creature.GetType().GetField(attr).GetValue(creature);
				// A list field is refilled with the same entries; a single dictionary gets the num
				// value and every key of the source list's first entry.
				if (val is List<DictionaryOfGameLanguageAndString>)
				{
					List<DictionaryOfGameLanguageAndString> val_temp = (List<DictionaryOfGameLanguageAndString>)val;
					List<DictionaryOfGameLanguageAndString> ctrl_val = (List<DictionaryOfGameLanguageAndString>)npcDialogCtrl.GetType().GetField(category.ToString()).GetValue(npcDialogCtrl);
					// Cleared in place rather than replaced, so the object the creature already
					// holds is the one updated.
					val_temp.Clear();
					foreach (var item in ctrl_val)
					{
						val_temp.Add(item);
					}
				}
				else if (val is DictionaryOfGameLanguageAndString)
				{
					DictionaryOfGameLanguageAndString val_temp = (DictionaryOfGameLanguageAndString)val;
					List<DictionaryOfGameLanguageAndString> ctrl_val = (List<DictionaryOfGameLanguageAndString>)npcDialogCtrl.GetType().GetField(category.ToString()).GetValue(npcDialogCtrl);
					val_temp.Clear();
					val_temp.num = ctrl_val[0].num;
					foreach (var item in ctrl_val[0].Keys)
					{
						val_temp.Add(item, ctrl_val[0][item]);
					}
				}
			}
		}
	}
}
