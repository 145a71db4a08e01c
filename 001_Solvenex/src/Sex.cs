/*
 * Two values, with MALE as 0 and FEMALE as 1.
 */
namespace Solvenex
{
public enum Sex
{
    MALE,
    FEMALE
}
}
