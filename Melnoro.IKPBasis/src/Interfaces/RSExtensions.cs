/*
 * Parses serial port settings written as data bits, a parity letter and stop bits, as in "8N1".
 */
using System.Text.RegularExpressions;
using Melnoro.IKPBasis.Centers;

namespace Melnoro.IKPBasis.Interfaces
{
	public static class RSExtensions
	{
		#region Константы
		/// <summary>
		/// The pattern has no anchors, so it matches the first such triple anywhere in the text:
		/// "19200 8E1" yields data bits 8, parity letter E and stop bits 1.
		/// </summary>
		private const string RegexpSerialSettingsGrouped = @"([78]{1})([NEO]{1})([12]{1})";

		private static readonly Regex SerialSettingMatch = new Regex(RegexpSerialSettingsGrouped);
		#endregion

		/// <summary>
		/// Выполнить разбор строки текущих настроек последовательного порта
		/// </summary>
		/// <param name="data"></param>
		/// <param name="dataBits"></param>
		/// <param name="parity"></param>
		/// <param name="stopBits"></param>
		/// <returns></returns>
		public static bool TryParseSerialSettings(string data, out int dataBits, out RS_Parity parity, out int stopBits)
		{
			dataBits = 0;
			parity = RS_Parity.None;
			stopBits = 0;
			var match = SerialSettingMatch.Match(data);
			if (!match.Success || match.Groups.Count != 4)
				return false;

			if (!int.TryParse(match.Groups[1].Value, out dataBits))
				return false;

			parity = match.Groups[2].Value.ToRSParity();
			// RS_Parity.None doubles as the failure value here, so any letter that ToRSParity maps
			// to None makes the whole parse return false.
			if (parity == RS_Parity.None)
				return false;

			if (!int.TryParse(match.Groups[3].Value, out stopBits))
				return false;

			return true;
		}
	}
}
