using System.Collections.Generic;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.LogpathIni
{
	/// <summary>
	/// Содержимое файла logpath.ini для конфигурации контроллера
	/// </summary>
	public class LogpathIni
	{
		#region Методы

		/// <summary>
		/// Заполнить содержимое файла из модели
		/// </summary>
		public IEnumerable<string> FromModel (Controller kp, string dir)
		{
            string fileName = "/TM/logpath.ini";
			LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);

			var iniFile = new StringWrapper ();
            // Writes the log path as the only line of the file; the name is returned even if the
            // path is empty.
            iniFile.WriteLine(kp.Log.Path, dir.CombineWin(fileName));
            return new[] { fileName };
		}

		/// <summary>
		/// Прочитать содержимое файла в модель
		/// </summary>
		public void ToModel (Controller kp, string dir)
		{
			// создаем обертку для ini-файла
            var logPathIniFile = new StringWrapper();
            // A missing file leaves the model's log path unchanged.
            if (logPathIniFile.LoadFile(dir.CombineWin("/TM/logpath.ini")))
			{
				// вставляем ключи из файла
				kp.Log.Path = logPathIniFile.ReadLine();
			}
		}

		#endregion
	}
}
