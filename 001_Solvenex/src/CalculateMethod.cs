/*
 * Names the curve choices, numbered from zero in declaration order.
 */
namespace Solvenex
{
public enum CalculateMethod
{
    Sin_0_0x5pi,
    Sin_0_pi,
    Cos_0_0x5pi,
    Cos_0_pi,
    Linear,
    One_Minus_Cos_0_0x5pi,
	Late_Climb
}
}
