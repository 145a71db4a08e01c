/*
 * Lists the names of the assigned prefabs and instantiates one by exact name match, stripping
 * "(Clone)" from the copy's name.
 */
using UnityEngine;

namespace Solvenex
{
public class NatureObjMgr : MonoBehaviour
{
	public GameObject[] NatureObjPrefabs;

	public string[] getNatureObjPrefabNames()
	{
		string[] names = new string[this.NatureObjPrefabs.Length];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = this.NatureObjPrefabs[i].name;
		}
		return names;
	}

	public GameObject instantiateNatureObj(string prefab_name)
	{
		for (int i = 0; i < this.NatureObjPrefabs.Length; i++)
		{
			// The first matching name wins, so duplicate names resolve to the earlier array entry;
			// no match returns null.
			if (this.NatureObjPrefabs[i].name.Equals(prefab_name))
			{
				GameObject natureObj = UnityEngine.Object.Instantiate<GameObject>(this.NatureObjPrefabs[i]);
				natureObj.name = natureObj.name.Replace("(Clone)", "");
				return natureObj;
			}
		}
		return null;
	}
}
}
