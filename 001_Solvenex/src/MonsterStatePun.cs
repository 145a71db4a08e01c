/*
 * Creates monster network state in one of three ways: empty, copied field by field from a creature
 * state, or built from an entity state by the base constructor.
 */
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    [DoNotUseClassForFakeCode]
    [DoNotObfuscateClass]
    [DoNotObfuscateMethodBody]
    public class MonsterStatePun : CreatureStatePun
    {
        public MonsterStatePun()
        {

        }
        public MonsterStatePun(CreatureStatePun creature_state)
        {
            currentHp = creature_state.currentHp;
            anim_speed_factor = creature_state.anim_speed_factor;
            isAlive = creature_state.isAlive;
            animator_cur_state = creature_state.animator_cur_state;
            // Builds a new CreatureProperty from the source's, so the two states do not share one
            // instance.
            creatureProperty = new CreatureProperty(creature_state.creatureProperty);
        }

        public MonsterStatePun(EntityStatePun entity_state) : base(entity_state)
        {

        }

    }
}
