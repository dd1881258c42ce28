/*
 * Builds IEC 870 address (IOA) maps for a controller and its devices. Each map is keyed by
 * address, and each value is a list, so objects sharing an address pile up instead of replacing
 * each other. GetMapIoaCommandIec870 yields one map of command outputs. GetMapIoaIec870 yields one
 * map per channel, filled in a fixed order: device inputs/outputs, then meter accounting entries,
 * then extra ranges for Om centers, then controller diagnostics. The accounting and diagnostic
 * stages skip addresses already taken, so earlier stages keep the address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using CEE = Melnoro.IKPBasis.CEE;

namespace Melnoro.Model.KP
{
	public static class IoaStorage
	{
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// FullMap uses every center and expands each item over its pin capacity. ForRducfgIni uses
		/// only centers whose FilteredIoaIntoChannel is true and registers only each item's RDU
		/// begin address. AnyData uses every center and lets each center's FilteredIoaIntoChannel
		/// (default false) pick between the two addressing styles.
		/// </summary>
		public enum ModeMap
		{
			/// <summary>
			/// Полная карта IOA
			/// </summary>
			FullMap,
			/// <summary>
			/// Только то, что разрешено в rducfg
			/// </summary>
			ForRducfgIni,
			/// <summary>
			/// Все, что есть
			/// </summary>
			AnyData
		}


		/// <summary>
		/// Stands in a map where no input/output object backs the address; Pinnum holds the address
		/// itself.
		/// </summary>
		public struct IoaMapRecord
		{
			public object Parameter;
			public string Name;
			public string Device;
			public ETask Task;
			public int Pinnum;
		}

		/// <summary>
		/// Equals the number of per-channel maps that GetMapIoaIec870 creates.
		/// </summary>
		public const int MaxChannels = 8;
		/// <summary>
		/// Accounting items and their display names. AccountWriteIni turns each key into an address
		/// per meter through IoaAllocatorUchet.IoaCeeById, and filters keys by their numeric value.
		/// </summary>
		private static readonly Dictionary<CEE.PinnumUchet, string> Collection = new Dictionary<CEE.PinnumUchet, string>()
		{
			{CEE.PinnumUchet.EventsAndInfo,   Melnoro.Strings.Properties.Resources.Events},
			{CEE.PinnumUchet.Profile1_Ap_Aux, "A+ профиль"},
			{CEE.PinnumUchet.Profile1_Am, "A- профиль"},
			{CEE.PinnumUchet.Profile1_Rp, "R+ профиль"},
			{CEE.PinnumUchet.Profile1_Rm, "R- профиль"},
			{CEE.PinnumUchet.TimeDevice,      "Время СЭЭ"},
			{CEE.PinnumUchet.PercentLink,      "Связь"},
			{CEE.PinnumUchet.UniversalData,      "Данные"},
			{CEE.PinnumUchet.TypeCEE,   "Тип СЭЭ"},
			{CEE.PinnumUchet.SubtypeCEE,"Подтип СЭЭ"},
			{CEE.PinnumUchet.KU,        "Ku"},
			{CEE.PinnumUchet.KI,        "Ki"},
			{CEE.PinnumUchet.Multip,   "Доп. множитель"},
			{CEE.PinnumUchet.DelimProfile,  "Делитель профиля"},
			{CEE.PinnumUchet.SerialNumber, "Серийный номер"},
			{CEE.PinnumUchet.ImpKWh,  "Постоянная счетчика"},
			{CEE.PinnumUchet.Firmware,"Версия ПО"},
			{CEE.PinnumUchet.PeriodProfile1,"Период профиля 1"},
			{CEE.PinnumUchet.PeriodProfile2,"Период профиля 2"},
			{CEE.PinnumUchet.MaskChannels,"Маска активных энергий"},
			{CEE.PinnumUchet.SummerTime, "Переход на лето"},
			{CEE.PinnumUchet.WinterTime, "Переход на зиму"},
			{CEE.PinnumUchet.Profile2_Ap, "A+ профиль 2"},
			{CEE.PinnumUchet.Profile2_Am, "A- профиль 2"},
			{CEE.PinnumUchet.Profile2_Rp, "R+ профиль 2"},
			{CEE.PinnumUchet.Profile2_Rm, "R- профиль 2"},
			{CEE.PinnumUchet.Month_Ap,    "A+ месяц"},
			{CEE.PinnumUchet.Month_Am,    "A- месяц"},
			{CEE.PinnumUchet.Month_Rp,    "R+ месяц"},
			{CEE.PinnumUchet.Month_Rm,   "R- месяц"},
			{CEE.PinnumUchet.Day_Ap,   "A+ сутки"},
			{CEE.PinnumUchet.Day_Am,   "A- сутки"},
			{CEE.PinnumUchet.Day_Rp,   "R+ сутки"},
			{CEE.PinnumUchet.Day_Rm,  "R- сутки"},
		};

		/// <summary>
		/// Fixed diagnostic addresses for Om centers; ControllerWriteIni copies this and then fills
		/// the Diag ranges around these keys.
		/// </summary>
		private static readonly Dictionary<ushort, string> CollectionServerOm = new Dictionary<ushort, string>
		{
			{9984, "Тип КП"},
			{9985, "Индекс канала ИВК"},
			{9986, "Адресация канала 1 ИВК"},
			{9987, "Адресация канала 2 ИВК"},
			{9988, "Адресация канала 3 ИВК"},
			{9989, "Адресация канала 4 ИВК"},
			{9990, "Адресация канала 5 ИВК"},
			{9991, "Адресация канала 6 ИВК"},
			{9992, "Адресация канала 7 ИВК"},
			{9993, "Адресация канала 8 ИВК"},

			{0x0004, "Основное питание"},
			{0x0006, "Обогрев"},
			{0x0007, "Полная версия ПО"},
			{0x0008, "Версия ПО"},
			{0x0009, "Литера версии"},
			{0x000A, "Событие ИВКЭ"},
			{0x000C, "Память всего"},
			{0x000D, "Памяти свободно"},
			{0x000E, "Диск всего"},
			{0x000F, "Диска свободно"},
			{0x0018, "Событие корректировки времени"},
			{0x0019, "Величина корректировки времени"},
			{0x001F, "МАС-адрес"},
			{0x0020, "Имя машины"},
			{0x0024, "Время предыдущей корректировки"},
			{0x0027, "Температура из встроенных часов"},
			{0x0086, "Переход на резервный канал"},
			{0x0087, "Канал ИВК"},
			{0x0089, "Конец выдачи за интервал"},
			{0x008A, "Текущее время контроллера"},
			{0x008B, "Выполненние СОЕВ"},
			{0x0120, "CRC конфигурации ККМ"},
			{0x0121, "Каналов связи ИВК"}
		};

		/// <summary>
		/// Fixed diagnostic addresses for centers that are neither Om nor Cees.
		/// </summary>
		private static readonly Dictionary<ushort, string> CollectionOther = new Dictionary<ushort, string>
		{
			{0x0007, "Полная версия ПО"},
			{0x0008, "Версия ПО"},
			{0x0009, "Литера версии"},
			{0x000A, "Событие ИВКЭ"},
			{0x0019, "Величина корректировки времени"},
			{0x001F, "МАС-адрес"},
			{0x0024, "Время предыдущей корректировки"},
			{0x0086, "Переход на резервный канал"},
			{0x0089, "Конец выдачи за интервал"},
			{0x008A, "Текущее время контроллера"},
		};

		/// <summary>
		/// Covers all devices plus the controller in one map, not per channel. Only active outputs
		/// with a nonzero IoaCommand are added. The trace count includes inactive outputs.
		/// </summary>
		public static Dictionary<int, List<object>> GetMapIoaCommandIec870(this Controller controller)
		{
			Dictionary<int, List<object>> mapIoa = new Dictionary<int, List<object>>();
			// Appending the controller includes its own outputs alongside its devices.
			var devicesCcu = controller.Devices().Concat<Device>(new[] { controller });
			foreach (Device device in devicesCcu.ToArray())
			{
				if (device == null) continue;
				var inOutItems = device.InputOutputs<IOutputTu>().ToArray();
				var outputItems = inOutItems.Where(o => o.Activity).ToArray();
				Logger.Trace(" " + device.NameView + $": Выходов={inOutItems.Count()}");

				foreach (var inOut in outputItems)
				{
					int ioa = inOut.IoaCommand;
					if (ioa == 0) continue;
					RegistrationIoa(mapIoa, ioa, inOut);
				}
			}
			return mapIoa;
		}

		public static Dictionary<int, List<object>>[] GetMapIoaIec870(this Controller kp, IoaStorage.ModeMap mode)
		{
			// The array index is a center's NumberSection. Each stage drops centers whose number
			// is negative, at or above kp.MaxChannels(), or beyond these eight maps.
			var mapIoa = new[]
			{
				new Dictionary<int, List<Object>>(),
				new Dictionary<int, List<Object>>(),
				new Dictionary<int, List<Object>>(),
				new Dictionary<int, List<Object>>(),
				new Dictionary<int, List<Object>>(),
				new Dictionary<int, List<Object>>(),
				new Dictionary<int, List<Object>>(),
				new Dictionary<int, List<Object>>()
			};

			var centers = kp.Channels.Centers.ToArray();
			ChannelPU[] centersExport = 
				mode == ModeMap.ForRducfgIni 
				? centers.Where(ch => ch.FilteredIoaIntoChannel.Get(true)).ToArray() 
				: centers;
			// With no centers to export, the caller still gets eight empty maps.
			if (!centersExport.Any())
			{
				Logger.Trace("Завершение обработки. Empty Channels");
				return mapIoa;
			}

			var devicesIos = kp.Devices().Concat<Device>(new[] { kp }).ToArray();
			// Counted over all centers, while the Om block below walks only the exported ones.
			var countOmCenters = centers.Count(ch => ch.TypeServer == TypeServer.Om);
			Logger.Trace(" Центров={0}, Центров Омь={1}, Устройств={2}", centersExport.Count(), countOmCenters, devicesIos.Length);

			// The returned flags come only from meters and decide which extra Om ranges are added
			// below.
			Tasks usedTasks = DevicesWriteIni(kp, centersExport, mapIoa, devicesIos, mode);
			AccountWriteIni(kp, centersExport, mapIoa, devicesIos);

			if (countOmCenters > 0)
			{
				var collectionOther = new Dictionary<ushort, string>();
				if (usedTasks.Account)
				{
					// Inclusive bounds: 16 addresses when any meter uses accounting, and 32 for
					// the IU range below.
					AddCollectionRange(collectionOther, 0x8E00, 0x8E0F, "Учет ЭЭ");
				}
				if (usedTasks.Asutp)
				{
					AddCollectionRange(collectionOther, 0xB000, 0xB01F, "Задача ИУ");
				}

				if (collectionOther.Any())
				{
					var parameter = kp.GetParameter( Grid.PropertyType.TimeOfDay ).SourceProperty;
					var kpShow = kp.NameView;

					foreach (ChannelPU ch in centersExport.Where(ch => ch.TypeServer == TypeServer.Om))
					{
						int numberChanel = ch.NumberSection;
						if (numberChanel < 0 || numberChanel >= kp.MaxChannels() || numberChanel >= mapIoa.Length)
							continue;

						Dictionary<int, List<Object>> mapIoaByCenter = mapIoa[numberChanel];
						foreach (var keyValue in collectionOther)
						{
							// There is no occupancy check here, so these records are appended next
							// to any device entries already at the address. The task is TaskIU for
							// keys from 0xB000 up and TaskAccount otherwise.
							RegistrationIoa(
								mapIoaByCenter, 
								keyValue.Key, 
								new IoaMapRecord
								{
									Device = kpShow,
									Name = keyValue.Value,
									Pinnum = keyValue.Key,
									Task = keyValue.Key >= 0xB000 ? ETask.TaskIU : ETask.TaskAccount,
									Parameter = parameter
								});
						}
					}
				}
			}

			// Runs last, so its fixed entries give way to any address already registered.
			ControllerWriteIni(kp, centersExport, mapIoa);
			Logger.Trace("Завершение обработки. OK");

			return mapIoa;
		}

		private struct Tasks
		{
			internal bool Account;
			internal bool Asutp;
		}

		/// <summary>
		/// Registers the active inputs/outputs of each device in every valid channel map. It
		/// returns whether any meter uses the accounting task or the IU task.
		/// </summary>
		private static Tasks DevicesWriteIni(
			Controller kp, 
			ChannelPU[] centers, 
			Dictionary<int, List<object>>[] mapIOAByCenters, 
			IEnumerable<Device> devices, 
			IoaStorage.ModeMap mode)
		{
			Tasks res = new Tasks { Account = false, Asutp = false };
			var uchetSpace = kp.Accounting.UchetSpace;
			foreach (Device device in devices)
			{
				if (device == null)
					continue;
				var useTask = false;
				// The accounting task alone makes a meter count as in use even with telemechanics
				// off. The IU task only sets the flag.
				if (device is Meter meter)
				{
					if (meter.UseTaskAccounting())
						res.Account = useTask = true;
					if (meter.UseTaskIU())
						res.Asutp = true;
				}
				// The controller itself is never skipped here.
				if (!useTask && !(device is Controller) && !device.UseTelemechanics)
				{
					Logger.Trace(" " + device.NameView + " ОТКЛЮЧЕН");
					continue;
				}

				var inOutItems = device.InputOutputs().ToArray();
				var centerItems = inOutItems.Where(o => o.Activity).ToArray();
				Logger.Trace(" " + device.NameView + $": Входов={inOutItems.Count()}");

				foreach (ChannelPU center in centers)
				{
					var numberChanel = center.NumberSection;
					if (numberChanel < 0 || numberChanel >= kp.MaxChannels() || numberChanel >= mapIOAByCenters.Count())
						continue;

					// FullMap gives false, ForRducfgIni gives true, and AnyData takes the center's
					// own setting.
					var filterIoaWriteByRducfg = mode == ModeMap.AnyData 
						? center.FilteredIoaIntoChannel .Get(false) 
						: mode == ModeMap.ForRducfgIni;

					var mapIoaByCenter = mapIOAByCenters[numberChanel];

					foreach (var inOut in centerItems)
					{
						// Command outputs (IU TU and DTU) are left out of the data map.
						if (inOut is Task.IU.IuOutputTU ) continue;
						if (inOut is IOutputDtu)          continue;
						if (!IsSupportTypeServer(inOut, center.TypeServer)) continue;
						if (!inOut.GetActive(numberChanel)) continue;

						// A zero result from either addressing function means the item has no
						// address on this channel.
						int ioa = filterIoaWriteByRducfg
							? inOut.GetIoaIec870ForRDU(ExtensionsIoa.TOIType.Begin, numberChanel)
							: inOut.GetIoaCommonDefault(numberChanel);
						if (ioa == 0) continue;

						if (filterIoaWriteByRducfg)
						{
							// Only the begin address is registered.
							RegistrationIoa(mapIoaByCenter, ioa, inOut);
						}
						else
						{
							// Claims a contiguous block: start 100 with capacity 3 registers 100,
							// 101 and 102. Capacity 0 or less registers nothing.
							var capacityPins = inOut.CapacityPins();
							while (capacityPins-- > 0)
							{
								RegistrationIoa(mapIoaByCenter, ioa++, inOut);
							}
						}
					}
				}
			}
			return res;
		}


		/// <summary>
		/// Adds, for each meter using the accounting task, one record per Collection entry in every
		/// valid channel. Each record is stamped with the controller's TimeOfDay parameter.
		/// </summary>
		private static void AccountWriteIni(Controller kp, ChannelPU[] centers, Dictionary<int, List<object>>[] mapIOAByCenters, IEnumerable<Device> devices)
		{
			var parameter = kp.GetParameter(Grid.PropertyType.TimeOfDay).SourceProperty;
			var isModeSummer = kp.Accounting.UchetSpace == UchetSpace.DOS;
			var isGost = kp.Accounting.GOST();
			foreach (Meter device in devices.OfType<Meter>())
			{
				if (device == null || !device.UseTaskAccounting())
					continue;
				var deviceName = device.NameView;

				foreach (ChannelPU center in centers)
				{
					int numberChanel = center.NumberSection;
					if (numberChanel < 0 || numberChanel >= kp.MaxChannels() || numberChanel >= mapIOAByCenters.Count())
						continue;

					Dictionary<int, List<Object>> mapIoaByCenter = mapIOAByCenters[numberChanel];
					ushort cee = (ushort)device.CEE.ID_CEE;

					foreach (KeyValuePair<CEE.PinnumUchet, string> keyValue in Collection)
					{
						// Without GOST, only keys below 0xA are written.
						if (!isGost && (int)keyValue.Key >= 0xA) continue;
						if(!device.UseAccounting)
						{
							// For meters without UseAccounting, keys 1 to 4 and keys from 0x34 up
							// are dropped. Key 2 is skipped, and key 5 is kept.
							if ((int)keyValue.Key >= 0x34 || (int)keyValue.Key >= 0x01 && (int)keyValue.Key <= 0x04)
								continue;
						}

						int ioa = IoaAllocatorUchet.IoaCeeById(cee, isModeSummer, keyValue.Key);

						// An address already claimed, by a device item or an earlier meter, stays
						// with its first owner, and only a warning is logged.
						if (mapIoaByCenter.ContainsKey(ioa))
						{
							Logger.Warn("  [{0}] Адрес={1} занят чем то: {2}", numberChanel, ioa, deviceName + "." + keyValue.Value);
							continue;
						}

						RegistrationIoa(
							mapIoaByCenter, 
							ioa, 
							new IoaMapRecord
							{
								Device = deviceName,
								Name = keyValue.Value,
								Pinnum = ioa,
								Task = ETask.TaskAccount,
								Parameter = parameter
							});
					}
				}
			}
		}

		/// <summary>
		/// Adds the fixed diagnostic addresses to every valid channel except Cees centers,
		/// attributed to the controller with task TaskDiagServer.
		/// </summary>
		private static void ControllerWriteIni(Controller kp, ChannelPU[] centers, Dictionary<int, List<object>>[] mapIOAByCenters)
		{
			var parameter = kp.GetParameter(Grid.PropertyType.TimeOfDay).SourceProperty;
			var kpShow = kp.NameView;

			var inOutItems = kp.InputOutputs().ToArray();

			foreach (ChannelPU center in centers)
			{
				int numberChanel = center.NumberSection;
				if (numberChanel < 0 || numberChanel >= kp.MaxChannels() || numberChanel >= mapIOAByCenters.Count() || center.TypeServer == TypeServer.Cees)
					continue;

				Dictionary<int, List<Object>> mapIoaByCenter = mapIOAByCenters[numberChanel];

				// Copies the static table so the range fills below do not change it for later
				// calls.
				var collectionServer = center.TypeServer == TypeServer.Om
					? CollectionServerOm.ToDictionary(el => el.Key, el => el.Value)
					: CollectionOther.ToDictionary(el => el.Key, el => el.Value);
				if (center.TypeServer == TypeServer.Om)
				{
					var name = "Diag";
					// Ranges are inclusive and only add missing keys, so an address such as 0x0004
					// inside 2–72 keeps its fixed name. Addresses 139, 240–288 and 400–511 are not
					// filled.
					AddCollectionRange(collectionServer, 2,   72,  name);
					AddCollectionRange(collectionServer, 73,  98,  "ИВКЭ");
					AddCollectionRange(collectionServer, 99,  138, name);
					AddCollectionRange(collectionServer, 140, 239, name);
					AddCollectionRange(collectionServer, 289, 319, name);
					AddCollectionRange(collectionServer, 320, 399, name);
					AddCollectionRange(collectionServer, 512, 524, "Горячий резерв");
				}

				foreach (var keyValue in collectionServer)
				{
					var ioa = keyValue.Key;

					// Skipped when any of the controller's own inputs/outputs, active or not,
					// resolves to this address through default addressing on this channel.
					if (inOutItems.FirstOrDefault(io => io.GetIoaCommonDefault(numberChanel) == ioa) != null)
						continue;

					if (mapIoaByCenter.ContainsKey(ioa))
					{
						Logger.Warn("  [{0}] Адрес={1} занят чем то: {2}", numberChanel, ioa, kp.NameView + "." + keyValue.Value);
						continue;
					}

					RegistrationIoa(
						mapIoaByCenter, 
						ioa, 
						new IoaMapRecord
						{ 
							Device = kpShow, 
							Name = keyValue.Value, 
							Pinnum = ioa,
							Task = ETask.TaskDiagServer,
							Parameter = parameter
						});
				}
			}
		}

		/// <summary>
		/// Adds every address from ioaBegin to ioaEnd inclusive under nameRange. Existing keys keep
		/// their name.
		/// </summary>
		private static void AddCollectionRange(Dictionary<ushort, string> collection, ushort ioaBegin, ushort ioaEnd, string nameRange)
		{
			for (ushort ioa = ioaBegin; ioa <= ioaEnd; ioa++)
			{
				if (collection.ContainsKey(ioa))
					continue;
				collection.Add(ioa, nameRange);
			}
		}

		/// <summary>
		/// Creates the list the first time an address is used. Later calls append, so duplicates
		/// stay visible to the caller.
		/// </summary>
		private static void RegistrationIoa(Dictionary<int, List<Object>> map, int address, Object inOut)
		{
			if (!map.TryGetValue(address, out var items))
			{
				map[address] = items = new List<Object>();
			}
			items.Add(inOut);
		}
		/// <summary>
		/// A null list of supported types means the item accepts every server type.
		/// </summary>
		private static bool IsSupportTypeServer(InputOutput inOut, TypeServer type)
		{
			var support = inOut.SupportedCenterTypes() ;
			return support == null || support.Contains(type);
		}

	}
}
