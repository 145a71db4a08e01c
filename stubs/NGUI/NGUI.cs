// Stand-in for the NGUI pieces the game uses: NGUITools.RandomRange, RealTime.deltaTime and the
// inventory example classes (InvBaseItem, InvGameItem, InvDatabase, InvEquipment).
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    /// <summary>Random integer from min to max, both included.</summary>
    public static int RandomRange(int min, int max)
    {
        if (min == max) return min;
        return UnityEngine.Random.Range(min, max + 1);
    }
}

/// <summary>Frame time that ignores Time.timeScale.</summary>
public class RealTime : MonoBehaviour
{
    public static float deltaTime => Time.unscaledDeltaTime;
}

[System.Serializable]
public class InvBaseItem
{
    public int id16;
    public int minItemLevel = 1;
    public int maxItemLevel = 50;
}

[System.Serializable]
public class InvGameItem
{
    public enum Quality { Broken, Cursed, Damaged, Worn, Sturdy, Polished, Improved, Crafted, Superior, Enchanted, Epic, Legendary }

    public Quality quality = Quality.Sturdy;
    public int itemLevel = 1;
    private readonly int id;
    private readonly InvBaseItem baseItem;

    public InvGameItem(int id, InvBaseItem bi)
    {
        this.id = id;
        baseItem = bi;
    }
}

/// <summary>Item lists; each enabled database is searched by FindByID.</summary>
public class InvDatabase : MonoBehaviour
{
    public static readonly List<InvDatabase> list = new List<InvDatabase>();

    public List<InvBaseItem> items = new List<InvBaseItem>();

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    public static InvBaseItem FindByID(int id)
    {
        foreach (var db in list)
            foreach (var item in db.items)
                if (item.id16 == id) return item;
        return null;
    }
}

/// <summary>Items worn by a character.</summary>
public class InvEquipment : MonoBehaviour
{
    private readonly List<InvGameItem> equipped = new List<InvGameItem>();

    public void Equip(InvGameItem item)
    {
        if (item != null) equipped.Add(item);
    }
}
