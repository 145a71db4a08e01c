namespace Solvenex
{
    /// <summary>
    /// Boss AI of this boss; it runs the common BossAI behaviour. BossAI tells this boss apart by type
    /// when its death is handled.
    /// </summary>
    public class AI_Boss_EvilEarl : BossAI
    {
    }
}
