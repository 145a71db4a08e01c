namespace Solvenex
{
/// <summary>
/// Each merchant NPC sells a single category of goods.
/// </summary>
public enum NPCType
{
    Weapon,           //专卖武器的NPC
    Treature,         //专卖宝物的NPC
    Potion            //专卖药水的NPC
}
}
