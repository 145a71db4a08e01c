/*
 * StageLevelDropDown interleaves dlc members, so its level_4 is 4 while StageLevel.level_4 is 3.
 */
namespace Solvenex
{
    public enum StageLevel
    {
        level_1,
        level_2,
        level_3,
        level_4,
        level_5,
        level_hidden
    }

    public enum StageLevelDropDown
    {
        level_1,
        level_2,
        level_3,
        level_3_dlc,
        level_4,
        level_4_dlc,
        level_5,
        level_hidden
    }
}
