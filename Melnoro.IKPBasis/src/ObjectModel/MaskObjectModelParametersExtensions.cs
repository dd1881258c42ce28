/*
 * Joins two 32-bit mask halves into one 64-bit MaskObjectModelParameters value and splits it back
 * again. Part1 occupies the low 32 bits and Part2 the high 32 bits. Flag tests use HasFlag, so a
 * mask counts as enabled only when all its bits are set.
 */
using System;

namespace Melnoro.IKPBasis.ObjectModel
{
    public static class MaskObjectModelParametersExtensions
    {
        public static MaskObjectModelParameters CommonMask(
            this MaskObjectModelParametersPart1 firstData,
            MaskObjectModelParametersPart2 secondData)
        {
            // Part2 is cast to UInt32 before widening, so it fills exactly bits 32..63.
            return (MaskObjectModelParameters)((UInt32)firstData | ((UInt64)(UInt32)secondData << 32));
        }

        public static MaskObjectModelParametersPart1 GetFirstData(this MaskObjectModelParameters data)
        {
            return (MaskObjectModelParametersPart1)(((UInt64)data) & UInt32.MaxValue);
        }
        public static MaskObjectModelParametersPart2 GetSecondData(this MaskObjectModelParameters data)
        {
            return (MaskObjectModelParametersPart2)(((UInt64)data >> 32) & UInt32.MaxValue);
        }

        public static bool IsEnabled(this MaskObjectModelParameters srcData, MaskObjectModelParameters mask)
        {
            return srcData.HasFlag(mask);
        }

        public static bool IsEnabled(this MaskObjectModelParametersPart1 srcData, MaskObjectModelParametersPart1 mask)
        {
            return srcData.HasFlag(mask);
        }

        public static bool IsEnabled(this MaskObjectModelParametersPart2 srcData, MaskObjectModelParametersPart2 mask)
        {
            return srcData.HasFlag(mask);
        }

        /// <summary>
        /// Clears by subtraction only when every bit of the mask is already set, which equals
        /// clearing those bits; a mask that is only partly set leaves the value unchanged.
        /// </summary>
        public static MaskObjectModelParameters GetUpdateValue(this MaskObjectModelParameters srcData, bool offOn, MaskObjectModelParameters mask)
        {
            if (offOn) srcData |= mask;
            else if (srcData.HasFlag(mask)) srcData = (MaskObjectModelParameters)((UInt64)srcData - (UInt64)mask);
            return srcData;
        }
    }
}
