namespace Solvenex
{
    /// <summary>
    /// Boss AI of this boss; it runs the common BossAI behaviour. BossStageCtrl tells the boss apart
    /// by this type for its achievement.
    /// </summary>
    public class AI_Boss_Death_Dragon : BossAI
    {
    }
}
