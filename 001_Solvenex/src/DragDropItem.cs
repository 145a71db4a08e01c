/*
 * Builds randomized inventory items and equips them. EquipItems equips each listed database ID at
 * Start, adding an InvEquipment if the object has none, and then removes itself. EquipRandomItem
 * equips a random entry from the first database's list when clicked. Both roll quality and item
 * level the same way.
 */
using UnityEngine;

/// <summary>
/// Example script that equips the listed items when it starts.
/// </summary>

#pragma warning disable 219

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
	public int[] itemIDs;

	void Start ()
	{
		if (itemIDs != null && itemIDs.Length > 0)
		{
			InvEquipment eq = GetComponent<InvEquipment>();
			if (eq == null) eq = gameObject.AddComponent<InvEquipment>();

			int maxQuality = 12;

			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
			{
				int id = itemIDs[i];
				InvBaseItem bi = InvDatabase.FindByID(id);

				if (bi != null)
				{
					InvGameItem item = new InvGameItem(id, bi);
					// With int arguments Random.Range excludes the upper bound, so the cast
					// quality runs from 0 to 11.
					item.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
					item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
					eq.Equip(item);
				}
				else
				{
					Debug.LogWarning("Can't resolve the item ID of " + id);
				}
			}
		}
		// This runs even when no IDs are listed, so the component never outlives Start.
		Destroy(this);
	}
}

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	void OnClick ()
	{
		if (equipment == null) return;
		System.Collections.Generic.List<InvBaseItem> items = InvDatabase.list[0].items;
		if (items.Count == 0) return;
		int maxQuality = 12;

		int index = Random.Range(0, items.Count);
		InvBaseItem bi = items[index];
		InvGameItem item = new InvGameItem(index, bi);
		item.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
		item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
		equipment.Equip(item);
	}
}
