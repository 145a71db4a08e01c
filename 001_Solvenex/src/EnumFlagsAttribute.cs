/*
 * Unity property attribute recording whether the marked enum-flags field is handled as Int32 or
 * Long, defaulting to Int32.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public enum EnumValueType
    {
        Int32,
        Long
    }

    public EnumValueType mEnumValueType;

    public EnumFlagsAttribute(EnumValueType enumValueType = EnumValueType.Int32)
    {
        mEnumValueType = enumValueType;
    }
}
