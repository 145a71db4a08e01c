/*
 * Gives four directions plus NEUTRAL, numbered 0 to 4 in order.
 */
namespace Solvenex
{
public enum DIR
{
    LEFT,
    RIGHT,
    UP,
    DOWN,
    NEUTRAL
}
}
