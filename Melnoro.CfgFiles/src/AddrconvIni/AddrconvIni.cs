// ПРИМЕЧАНИЯ
// 1. Файлы конфигурации
// -  /TM/addrconv.ini

namespace Melnoro.CfgFiles.AddrconvIni
{
	using System.Collections.Generic;
	using System.Linq;

	using NLog;

	using Melnoro.CfgFiles.Common.Wrappers.Ini;
	using Melnoro.IKPBasis.KP;
	using Melnoro.IKPBasis.ObjId;
	using Melnoro.Model.KP;
	using Melnoro.Model.KP.Controllers.Extensions;
	using Melnoro.Model.KP.Task;
	using Melnoro.Strings;
	using ObjId = Melnoro.IKPBasis.ObjId;

	/// <summary>
	/// Запись настройки в контроллер.
	/// </summary>
	public class AddrconvIni
	{
		/// <summary>
		/// Чтение настройки контроллера.
		/// Интерпретирует набор конфигурационных файлов контроллера.
		/// </summary>
		/// <param name="kp">Контроллер.</param>
		/// <param name="dir">Каталог с конфигурацией контроллера.</param>
		/// <returns>Индикация имел ли контроллер эти конфигурационные файлы.</returns>
		public bool ToModel(Controller kp, string dir)
		{
			// Restores the IED base addresses from the Main section of /TM/addrconv.ini. Each key
			// is an object id, and its value is the information object address.
			if (!kp.IsNewQnxVersion14())
				return false;

			IniWrapper iniKp = new IniWrapper(ExtensionsPath.CombineWin(dir, @"/TM/addrconv.ini"), IniWrapper.TypeSort.None);
			if (!iniKp.LoadFile())
				return false;

			var allAgents = kp.IU.AllMeters().ToList();
			var dicRecognizedSection = new Dictionary<AgentMeter, int>();
			var dicRecognizedSectionTS = new Dictionary<AgentMeter, int>();
			var dicRecognizedSectionTU = new Dictionary<AgentMeter, int>();
			foreach (var key in iniKp.GetSection("Main"))
			{
				TOI toi = TObjId.ConvertToToi(key.Key); // "bmrz.0.3.dtall.0.0"
				if (toi == null)
				{
					_logger.Error("Структура '{0}' не преобразуется", key.Key);
					continue;
				}
				// Keys that are not IED ASUTP objects are ignored.
				if (!toi.IsIedAsutp())
					continue;
				// The agent is found by matching its ID_IED to the device number in the key.
				var agent = allAgents.FirstOrDefault(a => a.ID_IED == toi.Devnum);
				if (agent == null)
				{
					_logger.Error("Не найден агент для: " + key.Key);
					continue;
				}
				if (!int.TryParse(key.Value.Item1, out int address))
				{
					_logger.Error("Адрес объекта информации для '{0}' не преобразуется из {1}", key.Key, key.Value);
					continue;
				}
				// The kind is the key's data type field (dtall, dtbool, dtcmdbool as FromModel writes it): an IED's TOI keeps none.
				var fields = key.Key.Split('.');
				switch (fields.Length > 3 ? fields[3] : string.Empty)
				{
					case "dtbool":
						// If a device has several keys of the same kind, the last one read wins.
						dicRecognizedSectionTS[agent] = address;
						break;
					case "dtcmdbool":
						dicRecognizedSectionTU[agent] = address;
						break;
					case "dtall":
						dicRecognizedSection[agent] = address;
						break;
				}
			}
			// Only agents that have a TIT entry are updated. TS or TU entries for agents without a
			// TIT entry are ignored.
			foreach (var pair in dicRecognizedSection)
			{
				AgentMeter agent = pair.Key;
				allAgents.Remove(agent);

				Meter meter = agent.Device as Meter;
				if (meter == null)
				{
					_logger.Error("Агент без устройства: " + agent.NameView);
					continue;
				}
				if (meter.SupportIU)
				{
					meter.IED.BaseAddressTIT = pair.Value;
					// A TS or TU address equal to the TIT base, or a missing one, is stored as 0.
					if (dicRecognizedSectionTS.TryGetValue(agent, out int ts) && ts != pair.Value)
						meter.IED.BaseAddressTS = ts;
					else
						meter.IED.BaseAddressTS = 0;
					if (dicRecognizedSectionTU.TryGetValue(agent, out int tu) && tu != pair.Value)
						meter.IED.BaseAddressTU = tu;
					else
						meter.IED.BaseAddressTU = 0;
				}
			}

			return true;
		}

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

			string relativeIniFileName = @"/TM/addrconv.ini";

			NLog.LogManager.GetCurrentClassLogger().Info("Формируем файл " + relativeIniFileName);
			string iniFileName = ExtensionsPath.CombineWin(dir, relativeIniFileName);
			IniWrapper iniKp = new IniWrapper(iniFileName, IniWrapper.TypeSort.None);
			{
				// Writes one Main key per allocated address range, with the agent name as the
				// comment. Ranges of other kinds are not written.
				foreach (Controller.BusyAddress item in kp.BusyAddressMeters(null, true, false))
				{
					// Дополнительные проверки ключа
					if ((long)item.Address == 0)
					{
						_logger.Error("[" + item.Agent.NameView + "] Адрес объекта информации не установлен");
						continue;
					}
					// Регистрация в ini объекта управления
					AgentMeter agent = item.Agent as AgentMeter;
					if (agent == null)
					{
						_logger.Error("[" + item.Agent.NameView + "] Не найден агент");
						continue;
					}
					// The key's last field is the number of allocated addresses. For example,
					// device 5 with 32 addresses gives "bmrz.0.5.dtall.0.32".
					if (item.Range == KP_BusyAddress.TypeRange.AI)
						iniKp.WriteValueAndComment<int>("Main", BmrzTObjId(agent.ID_IED, "dtall", item.AllocatedAddresses), item.Address, agent.NameView);
					else if (item.Range == KP_BusyAddress.TypeRange.TS)
						iniKp.WriteValueAndComment<int>("Main", BmrzTObjId(agent.ID_IED, "dtbool", item.AllocatedAddresses), item.Address, agent.NameView);
					else if (item.Range == KP_BusyAddress.TypeRange.TU)
						iniKp.WriteValueAndComment<int>("Main", BmrzTObjId(agent.ID_IED, "dtcmdbool", item.AllocatedAddresses), item.Address, agent.NameView);
				}

				// запись ИУ №0. В файлах, где присутствуют только агенты измерения, по идее так ИУ не будет отображаться на сервере.
				// по этому дописываем ИУ №0 - теоретически можно писать только, если ключи не пустые.
				if (iniKp.Sections().Any())
				{
					// Entry for IU task number 0, written only when at least one agent key exists.
					// Its address 45056 is fixed.
					iniKp.WriteValueAndComment<int>("Main", BmrzTObjId(0, "dtall", 32), 45056, "Задача ИУ");
					iniKp.SaveFile();
					return new string[] { relativeIniFileName };
				}
				// No file is reported for the controller when there is nothing to write.
				return Enumerable.Empty<string>();
			}
		}

		/// <summary>
		/// Формирует строку ключа объекта для БМРЗ.
		/// </summary>
		/// <param name="devnum">Номер устройства ASUTP.</param>
		/// <param name="dtype">Вид ключа.</param>
		/// <param name="pins">Количество пинов в ключе.</param>
		/// <returns>Строка ключа объекта для БМРЗ.</returns>
		private string BmrzTObjId(int devnum, string dtype, int pins)
		{
			// Format: bmrz.0.<device>.<type>.0.<count>.
			return string.Format("bmrz.0.{0}.{1}.0.{2}", devnum, dtype, pins);
		}

		/// <summary>
		/// Логгер.
		/// </summary>
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
	}
}
