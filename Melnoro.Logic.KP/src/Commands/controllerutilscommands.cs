using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.Logic.KP.Commands
{
	public static class ControllerUtilsCommands
	{
		/// <summary>
		/// The device id and reset type are inserted as integers, so these commands need no
		/// quoting.
		/// </summary>
		private const string ResetProfileTemplate = "(cd /TM;/TM/spvis -i{0} -p{1})";
		private const string SyncTimeTemplate = "(cd /TM;/TM/spvis -s{0})";
		private const string ResetEventLogTemplate = "(cd /TM;/TM/spvis -i{0} -j1)";

		private const string MelnoroUtilCommandTUExecuteWithNamesTemplate = "{0} -uname{1} -pc:{2} -cmd_tu{3}={4}";
		private const string MelnoroUtilCommandCollectCurrentDataFilteredTemplate = "{0} -{1} -channel{2} -group{3}";
		private const string MelnoroUtilCommandCollectCurrentDataTemplate = "{0} -{1}";

		private const string CollectDataFullName = "all_data";
		private const string CollectChangedDataName = "changed_data";

		public static string SPVISResetEventLog(int deviceID)
		{
			return string.Format(ResetEventLogTemplate, deviceID);
		}

		public static string SPVISSyncTime(int deviceID)
		{
			return string.Format(SyncTimeTemplate, deviceID);
		}

		///<summary>
		///Формирование строки запуска утилиты сброса профилей
		///</summary>
		public static string SPVISResetProfile(int deviceID, int typeReset)
		{
			return string.Format(ResetProfileTemplate, deviceID, typeReset);
		}

		/// <summary>
		/// Формирование строки запуска утилиты выполнения команды ТУ
		/// </summary>
		public static string MelnoroTUExecute(string userName, string deviceName, string objID, bool onOff)
		{
			// The on/off flag is sent as an integer, 1 for on and 0 for off.
			int onOffInt = onOff.ToInt(false);
			// The user, device and object id are single-quoted because they are free text inside a
			// shell command.
			return string.Format(MelnoroUtilCommandTUExecuteWithNamesTemplate, "/TM/melnoro", QuoteArgument(userName),
			                     QuoteArgument(deviceName), QuoteArgument(objID), onOffInt);
		}

		/// <summary>
		/// Сформировать строку обращения к утилите сбора данных (с указанием фильтрации параметров)
		/// </summary>
		public static string MelnoroCollectCurrentData(bool onlyChangedData, int numberChannel, int numberGroup)
		{
			string nameParameter = onlyChangedData ? CollectChangedDataName : CollectDataFullName;
			return string.Format(MelnoroUtilCommandCollectCurrentDataFilteredTemplate, "/TM/melnoro", nameParameter,
			                     numberChannel, numberGroup);
		}

		/// <summary>
		/// Сформировать строку обращения к утилите сбора данных (без фильтрации параметров)
		/// </summary>
		public static string MelnoroCollectCurrentData(bool onlyChangedData)
		{
			string nameParameter = onlyChangedData ? CollectChangedDataName : CollectDataFullName;
			return string.Format(MelnoroUtilCommandCollectCurrentDataTemplate, "/TM/melnoro", nameParameter);
		}

		/// <summary>
		/// Экранирование значения для подстановки в командную строку оболочки
		/// </summary>
		private static string QuoteArgument(string value)
		{
			// Each embedded quote closes the string, adds an escaped quote and reopens it, so it's
			// → 'it'\''s'. A null value becomes ''.
			return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
		}
	}
}
