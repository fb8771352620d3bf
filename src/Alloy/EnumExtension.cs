/*
 * Reports whether all bits of flag are set in keys, comparing both enums as 32-bit integers.
 */
using System;

namespace Alloy
{
    public static class EnumExtension
    {
        public static bool HasFlag(this Enum keys, Enum flag)
        {
            int iKeys = Convert.ToInt32(keys);
            int iFlag = Convert.ToInt32(flag);

            return (iKeys & iFlag) == iFlag;
        }
    }
}
