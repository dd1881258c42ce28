using Melnoro.CfgFiles.InfoCsv;

namespace Melnoro.CfgFiles
{
	/// <summary>
	/// Версии конфигурации и дата создания 
	/// </summary>
	public static class VersionCsvExtension
	{
		/// <summary>
		/// Дата в виде строки
		/// </summary>
		/// <param name="info">интерфейс информации о версиях софта</param>
		/// <returns>дата в виде строки или пустая строка, если её нет</returns>
		public static string Date(this IInfoVersion info)
		{
			// If there is no source date, an empty string is returned instead of throwing.
			if (info.DateSource == null)
				return string.Empty;

			return info.DateSource.ToString();
		}

		/// <summary>
		/// Версия в виде строки
		/// </summary>
		/// <param name="info">интерфейс информации о версиях софта</param>
		/// <returns>версия в виде строки или пустая строка, если её нет</returns>
		public static string Version(this IInfoVersion info)
		{
			if (info.VersionSource == null)
				return string.Empty;

			return info.VersionSource.ToString();
		}

		/// <summary>
		/// Версия и дата в виде строки
		/// </summary>
		/// <param name="info">интерфейс информации о версиях софта</param>
		/// <returns>версия и дата в виде строки</returns>
		public static string VersionAndDate(this IInfoVersion info)
		{
			var version = Version(info);
			var date = Date(info);

			// If the version is blank, the date is returned alone with no " - " separator; for
			// example, version "2.1" with a date gives "2.1 - <date>".
			return (string.IsNullOrWhiteSpace(version) ? string.Empty : version + " - ") + date;
		}

	}
}
