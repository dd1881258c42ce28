// ПРИМЕЧАНИЯ
// 1. Файлы конфигурации
// -  /TM/rdulog.ini

namespace Melnoro.CfgFiles.Rdulog
{
	using System.Collections.Generic;
	using System.Linq;

	using NLog;

	using Melnoro.CfgFiles.Common.Wrappers.Ini;
	using Melnoro.Model.KP;
	using Melnoro.Model.KP.Controllers.Extensions;
	using Melnoro.Strings;

	/// <summary>
	/// Per-center server logging flags, stored in /TM/rdulog.ini. This is only done for controllers
	/// with the new QNX version 14.
	/// </summary>
	public class RdulogIni
	{
		/// <summary>
		/// Запись настройки в контроллер.
		/// Формирует набор файлов для контроллера.
		/// </summary>
		/// <param name="kp">Контроллер.</param>
		/// <param name="dir">Каталог с конфигурацией контроллера.</param>
		/// <returns>Список полных имён файлов, чтение которых отменить нельзя.</returns>
		public IEnumerable<string> FromModel(Controller kp, string dir)
		{
			if (!kp.IsNewQnxVersion14())
				return Enumerable.Empty<string>();

			string relativeIniFileName = @"/TM/rdulog.ini";

			NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + relativeIniFileName);
			string iniFileName = ExtensionsPath.CombineWin(dir, relativeIniFileName);
			IniWrapper iniKp = new IniWrapper(iniFileName, IniWrapper.TypeSort.None);
			{
				foreach (var pu in kp.Channels.Centers)
				{
					// One section per center, named by its section number, holding a single Log
					// flag.
					iniKp.WriteValue(pu.NumberSection.ToString(), "Log", pu.LogServerData);
				}
				iniKp.SaveFile();
				return new string[] { relativeIniFileName };
			}
		}

		/// <summary>
		/// Чтение настройки контроллера.
		/// Интерпретирует набор конфигурационных файлов контроллера.
		/// </summary>
		/// <param name="kp">Контроллер.</param>
		/// <param name="dir">Каталог с конфигурацией контроллера.</param>
		/// <returns>Индикация имел ли контроллер эти конфигурационные файлы.</returns>
		public bool ToModel(Controller kp, string dir)
		{
			if (!kp.IsNewQnxVersion14())
				return false;

			string iniFileName = ExtensionsPath.CombineWin(dir, @"/TM/rdulog.ini");
			IniWrapper iniFile = new IniWrapper(iniFileName, IniWrapper.TypeSort.None);

			if (iniFile.LoadFile())
			{
				foreach (var pu in kp.Channels.Centers)
				{
					// A center whose section or key is missing gets false.
					pu.LogServerData = iniFile.ReadValue<bool>(pu.NumberSection.ToString()
					                                         , "Log"
					                                         , false);
				}
				return true;
			}
			// Centers are left unchanged when the file cannot be loaded.
			return false;
		}
	}
}
