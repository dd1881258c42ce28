// ПРИМЕЧАНИЯ
// 1. Записывает только MP - секция MAIN: term_enabled=0, OLD_USO=FALSE, Delay=TM.TimeOut, MULTIPLE_TU=TRUE
// 2. Файлы конфигурации
// -  /TM/can.ini

namespace Melnoro.CfgFiles.CanIni
{
	using System.Collections.Generic;
	using System.Linq;

	using Melnoro.CfgFiles.Common.Wrappers.Ini;

	using Melnoro.Model.KP;
	using Melnoro.Strings;

	/// <summary>
	/// Запись настройки в контроллер.
	/// </summary>
	public class CanIni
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
			// Не в MP не записывается.
			if (!kp.IsMPControllerType(out ControllerMP04 mp))
				return Enumerable.Empty<string>();

			// Only the MAIN section is written, with fixed values except Delay. Delay comes from
			// the MP controller's TM timeout.
			string relativeIniFileName = @"/TM/can.ini";
			IniWrapper iniKp = new IniWrapper(ExtensionsPath.CombineWin(dir, relativeIniFileName), IniWrapper.TypeSort.None);
			{
				iniKp.WriteValue<int>(MainSection, "term_enabled", 0);
				iniKp.WriteValue(MainSection, "OLD_USO", false);
				iniKp.WriteValue<int>(MainSection, "Delay", mp.TM.TimeOut);
				iniKp.WriteValue(MainSection, "MULTIPLE_TU", true);
				iniKp.SaveFile();
				return new string[] { relativeIniFileName };
			}
		}

		/// <summary>
		/// Секция.
		/// </summary>
		private const string MainSection = "MAIN";
	}
}
