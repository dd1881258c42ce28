#region Using directives

using System;
using System.Collections;

#endregion

namespace Melnoro.Model.KP
{
	/// <summary>
	/// расширение класса int для свойства ToBinary
	/// </summary>
	public static class BinaryConverter
	{
		/// <summary>
		/// перевод значения числа в тип BinaryArray
		/// </summary>
		/// <param name="numeral"></param>
		/// <returns>значение числа в тип BinaryArray</returns>
		public static BitArray ToBinary(this Int32 numeral)
		{
			// Bit 0 is the least significant bit; a negative number sets bit 31, so -1 gives 32
			// set bits.
			return new BitArray(new[] { numeral });
		}

		/// <summary>
		/// перевод значения BitArray в тип int
		/// </summary>
		/// <param name="binary"></param>
		/// <returns>значение типа BitArray в числа</returns>
		public static int ToNumeral(this BitArray binary)
		{
			{
				if (binary == null)
					throw new ArgumentNullException("binary");
				// Arrays longer than 32 bits cannot fit in one int; shorter arrays fill only the
				// low bits. For example, bits {1,0,1} give 5.
				if (binary.Length > 32)
					throw new ArgumentException("must be at most 32 bits long");

				var result = new int[1];
				binary.CopyTo(result, 0);
				return result[0];
			}
		}
	}
}
