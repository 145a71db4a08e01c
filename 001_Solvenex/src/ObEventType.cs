/*
 * Names event kinds as an enum numbered from zero in declaration order, from MonsterKilled at 0
 * through EffectiveStageLoaded at 23.
 */
namespace Solvenex
{
    public enum ObEventType
    {
        MonsterKilled,
        StageCreated,
        StageDestroy,
        MoveToNextStage,
        StageChanged,
        NewStageChanged,
        EntityBreak,
        EffectiveStageChange,
        CharacterBeAttacked,
        CharacterBeAttackedAfter,
        CharacterAttack,
        PassivePropsTrigger,
        CharacterDead,
        PickUpMoney,
        /// <summary>
        /// The three Buttom members take 14, 15 and 16, for pressed, released and still-pressed
        /// states.
        /// </summary>
        ButtomWasPressed,
        ButtomReleased,
        ButtomIsPressed,
        CharacterDoActionEnd,
        GameLanguageChange,
        BeforeStageChange,
        GameRoundUp,
        BossKilled,
        MonsterBeAttackedBefore,
        EffectiveStageLoaded
    }
}
