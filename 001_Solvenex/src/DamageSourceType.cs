/*
 * Gives three damage source kinds: Attack 0, Skill 1 and Item 2.
 */
namespace Solvenex
{
public enum DamageSourceType
{
    Attack,
    Skill,
    Item
}
}
