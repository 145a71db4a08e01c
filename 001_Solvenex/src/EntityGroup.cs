/*
 * Gives six grouping tags, with Default first at 0 and Other last at 5.
 */
namespace Solvenex
{
    public enum EntityGroup
    {
        Default,
        Character,
        Monster,
        Item,
        SceneItem,
        Other
    }
}
