/*
 * Numbers the IL2CPP runtime checks: null is 1, array bounds is 2 and divide by zero is 3.
 */
namespace Unity.IL2CPP.CompilerServices
{
    public enum Option
    {
        NullChecks = 1,
        ArrayBoundsChecks = 2,
        DivideByZeroChecks = 3,
    }
}
