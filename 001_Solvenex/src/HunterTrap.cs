/*
 * An active item whose only added data is control_time, defaulting to 4.0.
 */
namespace Solvenex
{
    public class HunterTrap : PropActive
    {
        public float control_time=4.0f;
    }
}
