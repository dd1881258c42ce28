/*
 * Provides extension predicates that test whether an address lies in a range. The address can be
 * an int or an IoaKpr/IoaUspd value cast to int. The in_range forms are half-open [start, end),
 * and the in_interval forms are closed [start, end]. Every enum overload casts to int and defers
 * to the matching int version, so the range rules live in two places only.
 */
using Melnoro.Model.Iec870.KPR;
using Melnoro.Model.Iec870.USPD;

namespace Melnoro.Model.Iec870
{
	public static class ExtensionIoa
	{
		public static bool in_range(this int x, RangeIecAddresses range)
		{
			return (x >= range.StartAddress && x < range.EndAddress);
		}

		public static bool in_range(this IoaKpr x, RangeIecAddresses range)
		{
			return ((int)x).in_range(range);
		}

		public static bool in_range(this IoaUspd x, RangeIecAddresses range)
		{
			return ((int)x).in_range(range);
		}

		/// <summary>
		/// This is private, so outside code reaches the struct-based closed check only through the
		/// enum overloads; it reads EndAddress as inclusive, unlike in_range with the same struct.
		/// </summary>
		private static bool in_interval(this int x, RangeIecAddresses range)
		{
			return (x >= range.StartAddress && x <= range.EndAddress);
		}

		public static bool in_interval(this IoaKpr x, RangeIecAddresses range)
		{
			return ((int)x).in_interval(range);
		}

		public static bool in_interval(this IoaUspd x, RangeIecAddresses range)
		{
			return ((int)x).in_interval(range);
		}


		/// <summary>
		/// Example: 19999.in_range(10000, 20000) is true and 20000.in_range(10000, 20000) is false,
		/// while 20000.in_interval(10000, 20000) is true.
		/// </summary>
		public static bool in_range(this int x, int begin, int end)
		{
			return (x >= begin && x < end);
		}

		public static bool in_range(this IoaKpr x, IoaKpr begin, IoaKpr end)
		{
			return ((int)x).in_range((int)begin, (int)end);
		}

		public static bool in_range(this IoaUspd x, IoaUspd begin, IoaUspd end)
		{
			return ((int)x).in_range((int)begin, (int)end);
		}

		public static bool in_interval(this int x, int begin, int end)
		{
			return (x >= begin && x <= end);
		}

		public static bool in_interval(this IoaKpr x, IoaKpr begin, IoaKpr end)
		{
			return ((int)x).in_interval((int)begin, (int)end);
		}

		public static bool in_interval(this IoaUspd x, IoaUspd begin, IoaUspd end)
		{
			return ((int)x).in_interval((int)begin, (int)end);
		}
	}
}
