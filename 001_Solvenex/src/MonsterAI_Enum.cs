/*
 * Names nine monster AI kinds, numbered 0 to 8 in declaration order.
 */
namespace Solvenex
{
public enum MonsterAI_Enum
{
    Ghost_AI,
    Giant_AI,
    Giant_Digge_Mon_AI,
    Goblin_AI,
    Goblin_Shooter_AI,
    MissleTortoise_AI,
    Ostricock_AI,
    Slime_AI,
    Wolf_AI
}
}
