/*
 * Names the DLC choices, with None as 0 and All as 3.
 */
namespace Solvenex
{
    public enum DLCType
    {
        None,
        IceCave,
        Ruin,
        All
    }
}
