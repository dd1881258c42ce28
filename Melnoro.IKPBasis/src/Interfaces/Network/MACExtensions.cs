using System;
using System.Linq;

namespace Melnoro.IKPBasis.Interfaces.Network
{
	/// <summary>
	/// Для работы компьютерного МАС-адреса
	/// </summary>
	public static class MACExtensions
	{
		/// <summary>
		/// Разделитель для получения полного мак-адреса
		/// </summary>
		public const string MACDelimeter = ":";
		/// <summary>
		/// Минимальный возможный размер мак-адреса
		/// </summary>
		public const int MACMinSize = 12;
		/// <summary>
		/// Размер одного поля мак-адреса
		/// </summary>
		public const int MACItemSize = 2;
		/// <summary>
		/// Индекс, с которого начинаются разделения
		/// </summary>
		private const int MACStartRange = 0;

		/// <summary>
		/// Получить полный Mac-адрес
		/// </summary>
		/// <param name="macCompact"></param>
		/// <returns></returns>
		public static string FullMAC(string macCompact)
		{
			// Null, shorter input, or input already containing ':' is returned unchanged.
			if (macCompact == null || macCompact.Length < MACMinSize || macCompact.Contains(MACDelimeter))
				return macCompact;

			// Takes only the first 12 characters as six 2-character fields, e.g. "001A2B3C4D5E"
			// becomes "00:1A:2B:3C:4D:5E"; any extra characters are dropped.
			var ranges = Enumerable.Range(MACStartRange, MACMinSize / MACItemSize).Select(i => macCompact.Substring((MACItemSize * i), MACItemSize));
			return string.Join(MACDelimeter, ranges);
		}
	}
}
