/*
 * Three colors plus None, which is last at 3.
 */
namespace Solvenex
{
public enum SkinColor
{
    Yellow,
    White,
    Brown,
    None
}
}
