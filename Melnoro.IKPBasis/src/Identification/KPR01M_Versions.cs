/*
 * Looks up a КПР's modification number and full type string by the first six digits of its serial
 * number. Each table value is a two-digit modification, a '|' and the type string. GetItemBySerial
 * finds the entry and the two public methods split it. They return empty text or -1 when the
 * serial is too short, is not numeric, or is not in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.IKPBasis.Identification
{
	/// <summary>
	/// Класс, содержащий заводские номера и версии КПР
	/// </summary>
	public static class KPR01M_Versions
	{
		#region Константы
		/// <summary>
		/// Number of leading serial characters used as the key; the Substring below uses the
		/// literal 6, so the two values have to change together.
		/// </summary>
		private const int SizeKey = 6;

		private static readonly Dictionary<int, string> Versions = new Dictionary<int, string>()
		{
			{ 433937, "00|АЛЬТА КПР-01М-5(10)-230-2R2EС-8ТС24-2ТУ-ИП230" },
			{ 433945, "01|АЛЬТА КПР-01М-5(10)-230-R2EС-8ТС24-2ТУ-ИП230" },
			{ 433953, "02|АЛЬТА КПР-01М-5(10)-230-R2EС-ИП230" },
			{ 454137, "03|АЛЬТА КПР-01М-5(10)-230-3R2E-8ТС24-2ТУ-ИП230" },
			{ 433959, "05|АЛЬТА КПР-01М-5(150)-230-2R2EС-8ТС24-2ТУ-ИП230" },
			{ 433964, "06|АЛЬТА КПР-01М-5(150)-230-R2EС-8ТС24-2ТУ-ИП230" },
			{ 433970, "07|АЛЬТА КПР-01М-5(150)-230-R2EС-ИП230" },
			{ 454143, "08|АЛЬТА КПР-01М-5(150)-230-3R2E-8ТС24-2ТУ-ИП230" },
			{ 457214, "09|АЛЬТА КПР-01М-5(10)-230-4R2EI-8ТС24-2ТУ-ИП230" },
			{ 457215, "10|АЛЬТА КПР-01М-5(150)-230-4R2EI-8ТС24-2ТУ-ИП230" },
			{ 457216, "11|АЛЬТА КПР-01М-5(10)-230-3R2E-8ТС24-2ТУ-ИП24" },
			{ 457217, "12|АЛЬТА КПР-01М-5(150)-230-3R2E-8ТС24-2ТУ-ИП24" },
			{ 457218, "13|АЛЬТА КПР-01М-4R2EI-8ТС24-2ТУ-ИП230" },
			{ 457219, "14|АЛЬТА КПР-01М-3R2E-8ТС24-2ТУ-ИП24" },
			{ 457220, "15|АЛЬТА КПР-01М-3R2ES-8ТС24-2ТУ-ИП230" },
			{ 457221, "16|АЛЬТА КПР-01М-3R2ES-8ТС24-2ТУ-ИП24" },
			{ 466997, "17|АЛЬТА КПР-01М-5(10)-230-3R2EB-8ТС24-2ТУ-ИП230" },
			{ 466998, "18|АЛЬТА КПР-01М-5(150)-230-3R2EB-8ТС24-2ТУ-ИП230" },
			{ 466999, "19|АЛЬТА КПР-01М-5(10)-230-4R2EBI-8ТС24-2ТУ-ИП230" },
			{ 465685, "20|АЛЬТА КПР-01М-5(150)-230-4R2EBI-8ТС24-2ТУ-ИП230" },
			{ 467000, "21|АЛЬТА КПР-01М-5(10)-230-3R2EB-8ТС24-2ТУ-ИП24" },
			{ 466213, "22|АЛЬТА КПР-01М-5(150)-230-3R2EB-8ТС24-2ТУ-ИП24" },
			{ 467002, "23|АЛЬТА КПР-01М-4R2EBI-8ТС24-2ТУ-ИП230" },
			{ 484435, "24|АЛЬТА КПР-01М-3R2EBG-8ТС24-2ТУ-ИП230" },
		};
		#endregion

		/// <summary>
		/// Получить тип по серийному номеру
		/// </summary>
		/// <param name="serial"></param>
		/// <returns></returns>
		public static string GetTypeBySerial(string serial)
		{
			var found = GetItemBySerial(serial);
			// For a serial starting with 433959, Split('|')[1] gives the text after the bar:
			// "АЛЬТА КПР-01М-5(150)-230-2R2EС-8ТС24-2ТУ-ИП230".
			return string.IsNullOrEmpty(found) ? string.Empty : found.Split('|')[1];
		}

		/// <summary>
		/// Получить модификацию по серийному номеру
		/// </summary>
		/// <param name="serial"></param>
		/// <returns></returns>
		public static int GetModificationBySerial(string serial)
		{
			var found = GetItemBySerial(serial);
			if (string.IsNullOrEmpty(found))
				return -1;

			// The prefix "05" parses to 5, so leading zeros of the modification are dropped.
			return !int.TryParse(found.Split('|')[0], out int result) ? -1 : result;
		}

		/// <summary>
		/// Получить полную информацию об указанном серийному номере
		/// </summary>
		/// <param name="serial"></param>
		/// <returns></returns>
		private static string GetItemBySerial(string serial)
		{
			// Count() here goes through LINQ over the characters; a null serial throws
			// ArgumentNullException at this point, because it is outside the try.
			if (serial.Count() < SizeKey)
				return string.Empty;

			var mSerial = serial.Substring(0, 6);
			try
			{
				// Convert.ToInt32 throws FormatException on text such as "43A937", and the catch
				// turns that into an empty result, so the callers give empty text or -1.
				var nSerial = System.Convert.ToInt32(mSerial);

				return !Versions.TryGetValue(nSerial, out string result) ? string.Empty : result;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}
}
