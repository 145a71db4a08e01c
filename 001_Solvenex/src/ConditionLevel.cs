namespace Solvenex
{
    /// <summary>
    /// Each member picks which game progress value a condition is checked against.
    /// </summary>
    public enum ConditionLevel
    {
        //游戏轮数(Round 1, Round 2...)
        GameRound,
        //当前跟下一个stage level
        StageLevel,
        //当前跟下一个StageLevel
        NextStageLevel,
        //某个stage第几关
        StageIndex,
        //上一关的StageLevel
        LastStageLevel,
        //当前stage的stage Level
        CurStageLevel,
        //当前PVP Level
        PVPLevel
    }
}
