using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Grid;
using Melnoro.Common.Maths;
using Melnoro.Dictionary;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Представляет маски для центров и групп
	/// </summary>
	public static class MasksCenters
	{
		/// <summary>
		/// Получает маску уставок по булевому массиву
		/// </summary>
		/// <param name="centers">Массив уставок</param>
		/// <returns>Байт, содержащий маску уставок</returns>
		public static byte MaskCentersFromArray(bool[] centers)
		{
			// 8 bits, so the result always fits a byte and the cast loses nothing.
			return (byte)MaskFromArray(centers, 8);
		}


		/// <summary>
		/// Разбивает маску уставок в массив по битовой маске байта
		/// </summary>
		/// <param name="maskCenters">Маска уставок</param>
		/// <returns>Массив уставок</returns>
		public static bool[] ArrayToMaskCenters(byte maskCenters)
		{
			return ArrayToMask(maskCenters, 8);
		}


		/// <summary>
		/// Получает маску групп уставок по булевому массиву
		/// </summary>
		/// <param name="groups">Массив групп уставок</param>
		/// <returns>Unsigned int, содержащий маску групп уставок</returns>
		public static uint MaskGroupsFromArray(bool[] groups)
		{
			// Group masks use 17 bits, so bits 17..31 of the result are always 0.
			return MaskFromArray(groups, 17);
		}


		/// <summary>
		/// Разбивает маску групп уставок в массив по битовой маске байта
		/// </summary>
		/// <param name="maskGroups">Маска групп уставок</param>
		/// <returns>Массив групп уставок</returns>
		public static bool[] ArrayToMaskGroups(uint maskGroups)
		{
			return ArrayToMask(maskGroups, 17);
		}


        /// <summary>
        /// Always returns exactly the given number of entries, taken from the low bits of the mask.
        /// Any higher bits are ignored.
        /// </summary>
        private static bool[] ArrayToMask(uint maskCenters, int bits)
	    {
            var result = new bool[bits];
	        for (int i = 0; i < bits; i++)
	            result[i] = maskCenters.GetBitValueByIndex(i, 32);
	        return result;
	    }

        /// <summary>
        /// Bits beyond the array length stay 0, and array entries beyond the bit count are ignored.
        /// Example: [true, false, true] gives 5.
        /// </summary>
        private static uint MaskFromArray(bool[] groups, int bits)
		{
			uint mask = 0;
			for (int i = 0; i < bits; i++)
			{
				if (i >= groups.Length)
					break;
				if (groups[i])
					mask |= (uint)1 << i;
			}
			return mask;
		}
	}
}
