namespace Solvenex
{
    /// <summary>
    /// Boss AI of this boss; it runs the common BossAI behaviour. isOnStageLevel2 is set when the
    /// boss is met on a level 2 stage.
    /// </summary>
    public class AI_Boss_Bloody_Yaksha : BossAI
    {
        [System.NonSerialized]
        public bool isOnStageLevel2;
    }
}
