using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Model;
using Melnoro.Model.KP.Task;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.Function.KP;
using NLog;

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Расширения для КП объединяющие абоснентов
	/// </summary>
	public static class ExtensionsIdentifcation
	{
		#region Работа с pinnum
		//- КОД1 ---------------------------------------------------------------------------------------------
		/// <summary>
		/// Инициализирует все pinnum в канале связи ДТУ у всех абонентов
		/// </summary>
		/// <param name="kp">КП</param>
		/// <param name="onPrepareToSave">Вызов из события "Подготовки к сохранению"</param>
		public static void InitPinnumsIED(this Controller kp, bool onPrepareToSave = false)
		{
			// onPrepareToSave is not passed on; each meter is re-laid out only when it is in the
			// Virgin state.
			foreach (AgentMeter agent in kp.IU.AllMeters())
				InitPinnumsIED(agent, false);
		}
		/// <summary>
		/// Инициализирует все pinnum абонента
		/// </summary>
		/// <param name="meter">Агент измерений</param>
		/// <param name="onPrepareToSave">Вызов из события "Подготовки к сохранению"</param>
		public static void InitPinnumsIED(this AgentMeter meter, bool onPrepareToSave = false)
		{
			// false means a meter that is not Virgin keeps its pins.
			ReallocPinnumsIED(meter, false);
		}
		/// <summary>
		/// Отдает словарь содержащий 'pin-цы' и назначенные им дискретный сигнал или команда, 
		/// а в 'ios' входные-выходные параметры, результат не содержит pin на котроый уже назначен сигнал
		/// </summary>
		/// <param name="capacity">Размерность ячейки для измерений абонента</param>
		/// <param name="ios">Входные-выходные параметры измерений образки</param>
		public static Dictionary<int, object> GetDictionaryWithOptimalPinnumDistributionIED(int capacity, IList<ExtensionsModel.InfoPins> ios)
		{
			Dictionary<int, object> busyPins = new Dictionary<int, object>();

			Func<int, bool> BigMeasure = (pins) => { return pins > 2; };
			Func<int, bool> MediumMeasure = (pins) => { return pins == 2; };
			// Size 2 matches both MediumMeasure and SmallMeasure; by the time the small pass runs,
			// items already placed as medium have been removed from ios.
			Func<int, bool> SmallMeasure = (pins) => { return pins <= 2; };

			// Keeps each item's current pinnum when it is at least 30, fits inside capacity and
			// does not overlap pins already taken.
			Action<IEnumerable<ExtensionsModel.InfoPins>, Func<int, bool>> SkipOutbound = (iosRemainder, select) =>
			{
				foreach (ExtensionsModel.InfoPins io in iosRemainder.ToArray())
					if (select(io.Capacity))
						if (io.Pinnum >= 30 && io.Pinnum + io.Capacity <= capacity)
							if (InsertPinsToMap(busyPins, io.Object, io.Pinnum, io.Capacity))
								ios.Remove(io);
			};
			// Returns false as soon as an item can no longer fit below capacity, which aborts the
			// remaining size classes.
			Func<IEnumerable<ExtensionsModel.InfoPins>, Func<int, bool>, bool> TakeFreePins = (iosRemainder, select) =>
			{
				foreach (ExtensionsModel.InfoPins io in iosRemainder.ToArray())
					if (select(io.Capacity))
					{
						for (int pin = 30; pin < capacity; pin++) // свободные pin начинаются от 30
						{
							// Pins only grow in this loop, so once the item would cross capacity
							// no later pin can fit it.
							if (pin + io.Capacity > capacity)
								return false;
							if (InsertPinsToMap(busyPins, io.Object, pin, io.Capacity))
							{
								ios.Remove(io);
								break;
							}										
						}								
					}
				return true;
			};

			Action<IEnumerable<ExtensionsModel.InfoPins>> RePinnumDictionaryBasic = (iosRemainder) =>
			{
				//1 Сперва размещаем крупные измерения 
				SkipOutbound(ios.OrderByDescending((io) => { return io.Capacity; }), BigMeasure);

				//2 Затем среднии измерения
				SkipOutbound(ios, MediumMeasure);

				//3 Затем мелкие измерения
				SkipOutbound(ios, SmallMeasure);
			};
			Func <IEnumerable<ExtensionsModel.InfoPins>, bool> RePinnumDictionaryFreeTaken = (iosRemainder) =>
			{
				//4 Без учета ранее расставленных pin выделяющихся под крупные измерения от 30 до 'capacity'
				if (TakeFreePins(ios.OrderByDescending((io) => { return io.Capacity; }), BigMeasure) &&
					TakeFreePins(ios, MediumMeasure) &&
					TakeFreePins(ios, SmallMeasure))
					return true;
				return false;
			};
			Action<IList<ExtensionsModel.InfoPins>> RePinnumDictionaryPinByPin = (iosRemainder) =>
			{
				// Rebinds the captured ios to the saved copy, so the removals below act on the
				// copy, not on the caller's list.
				ios = iosRemainder;
				busyPins.Clear();

				//5 Внешние размещения крупных измерений, т.е. после расстановки измерений относительно head старших pin
				int head = capacity;
				foreach (ExtensionsModel.InfoPins item in ios.Where((io) => { return BigMeasure(io.Capacity); }).OrderByDescending((io) => { return io.Capacity; }).ToArray())
				{
					// Large items are packed downward from the top of the cell, largest first.
					// With capacity 64 and sizes 4 and 3 they take pins 60..63 and 57..59, and
					// head ends at 57.
					head -= item.Capacity;
					for (int i = 0; i < item.Capacity; i++)
						busyPins[head + i] = item.Object;
					ios.Remove(item);
				}
				//6 Вбок размещения средних измерений, начинаем с младших pin
				foreach (ExtensionsModel.InfoPins item in ios.Where((io) => { return MediumMeasure(io.Capacity); }).ToArray())
					if (InsertPinsToMap(busyPins, item.Object, item.Pinnum, item.Capacity))
						ios.Remove(item);
				//7 Внешние размещения средних измерений
				foreach (ExtensionsModel.InfoPins ip in ios.Where((io) => { return MediumMeasure(io.Capacity); }).ToArray())
					for (int i = head; i > 30; i--) // свободные pin начинаются от 30
						if (InsertPinsToMap(busyPins, ip.Object, i - ip.Capacity, ip.Capacity))
						{
							// head moves below each middle item placed here, so later placements
							// stay under everything already packed at the top.
							head = i - ip.Capacity;
							ios.Remove(ip);
							break;
						}
				
				//8 Внутренний размещения измерений (крупных и средних)
				foreach (ExtensionsModel.InfoPins item in ios.ToArray())
					if (item.Pinnum >= 30 && item.Pinnum < head)
						if (InsertPinsToMap(busyPins, item.Object, item.Pinnum, item.Capacity))
							ios.Remove(item);
				//9 Остатки мелких раставляем не описанным выше методом, не важно как заполняем дыры
				head = 30; // начало свободных pin
				foreach (ExtensionsModel.InfoPins ip in ios.OrderBy((io) => { return io.Pinnum; }))
					while (!InsertPinsToMap(busyPins, ip.Object, head++, ip.Capacity)) ;
			};

			// The copy is taken before the first two passes remove placed items from ios, so the
			// pin-by-pin pass can restart from the full list with an empty map.
			List<ExtensionsModel.InfoPins> iosSource = ios.ToList(); // сохраняем список не расставленных pinnum, для перезапуска последнего метода после шага 4
			RePinnumDictionaryBasic(ios);
			// Returns the greedy result only when every fitting pass succeeds; a false result
			// means some item hit the capacity bound and the layout is redone from scratch.
			if (RePinnumDictionaryFreeTaken(ios))
				return busyPins;
			RePinnumDictionaryPinByPin(iosSource);
			return busyPins;
			//- КОД1 ---------------------------------------------------------------------------------------------
		}
		/// <summary>
		/// Распределить ids для 'ID_IED' всех агентов измерений задачи ИУ КП
		/// </summary>
		/// <param name="kp">КП</param>
		public static void InitIdentificatorsIed(this Controller kp)
		{
			AgentMeter[] agentsMeter = kp.IU.AllMeters().ToArray();
			List<int> ids = agentsMeter.Select(a => a.ID_IED).ToList();
			foreach (AgentMeter meter in agentsMeter)
			{
				// Any ID_IED outside 1..1000 is replaced; valid ones are kept even when they
				// repeat.
				var idObject = meter.ID_IED;
				// Для всех абонентов проверка на валидность IED (между некоторыми проектами возможен не валидный ID_IED, например 0 у всех)
				if (idObject <= 0 || idObject > 1000)
				{
					idObject = kp.IU.NewID(ids);
					// Each new id is added to the list so that later meters in the same pass
					// cannot receive it again.
					ids.Add(idObject);
					meter.ID_IED = idObject;
				}
			}
		}
		/// <summary>
		/// Распределить ids для 'ID_CEE' всех агентов измерений всех объектов во всех комментариях связанных с одним ОИК
		/// </summary>
		/// <param name="kp">КП</param>
		public static void InitIdentificatorsCee(this Controller kp)
		{
			AgentMeter[] agentsMeter = kp.Accounting.AllMeters().ToArray();
			List<int> ids = agentsMeter.Select(a => a.ID_CEE).ToList();
			foreach (AgentMeter meter in agentsMeter)
			{
				var idObject = meter.ID_CEE;
				// Для всех абонентов проверка на валидность CEE (между некоторыми проектами возможен не валидный ID_CEE, например 0 у всех)
				if (idObject <= 0 || idObject > 1000)
				{
					idObject = kp.Accounting.NewId(ids);
					ids.Add(idObject);
					meter.ID_CEE = idObject;
				}
			}
		}
		/// <summary>
		/// Изменить индификационный идентификатор ОИК
		/// </summary>
		/// <param name="meter">Агент Комаинды или Измерения</param>
		/// <param name="updIDCEE">Новый идентификатор объекта</param>
		/// <returns>true - переопределен</returns>
		public static bool ChangeIdentificatorsCEE(this Meter meter, int updIDCEE)
		{
			// Same 1..1000 range that InitIdentificatorsCee enforces.
			if (updIDCEE <= 0 || updIDCEE > 1000)
				return false;

			AgentMeter[] agentsMeter = meter.Controller.Accounting.AllMeters().ToArray();

			Device device = meter;
			// The meter's own device is excluded, so setting its current value again counts as a
			// change, not a clash.
			var ids = agentsMeter.Where(m => m.Device != device).Select(a => a.ID_CEE).ToList();

			if (ids.Any(id => id == updIDCEE))
				return false;

			meter.CEE.ID_CEE = updIDCEE;
			// The value is written on CEE, but the change notification is raised on the agent.
			meter.Agent.RaisePropertyChanged("ID_CEE");
			return true;
		}
		/// <summary>
		/// Редактор 'pinnum' при нажатии кнопки "Упорядочить pinnum" в свойствах (проходит от 30 до "плавающей границы", 'capacity' <= "плавающей границы")
		/// </summary>
		public static void ReallocPinnumsIED(this AgentMeter agent, bool reallocOverPin)
		{
			// Unless reallocOverPin is set, only meters in the Virgin state are re-laid out.
			if (!reallocOverPin && !agent.IsCurrentState(IU_States.Virgin)) // для задачи не Virgin pin не переназначаем
				return;
			InputOutput[] ios = agent.InputOutputsActivity().ToArray();
			if (!ios.Any()) return;

			var pinnumMin = ios.Min(io => io.Pinnum);
			var pinnumMax = ios.Max(io => io.Pinnum);
			var pinnumCount = ExtensionsIdentifcation.ActualCountPinnums(ios);

			int occupiedCellOfMeterPins = OccupiedCellOfMeterPins(ios);
			int requiredCapacityOfMeterPins = RequiredCapacityOfMeterPins(ios);
			// Besides the forced and Virgin cases, the meter is also repacked when its current
			// layout takes more 32-bit cells than the packed layout needs.
			if (reallocOverPin || agent.IsCurrentState(IU_States.Virgin) || occupiedCellOfMeterPins > requiredCapacityOfMeterPins)
			{
				// Capacity is the packed need: 30 reserved pins plus the pin total, rounded up to
				// a multiple of 32.
				PinsFromMapToIO(GetDictionaryWithOptimalPinnumDistributionIED(requiredCapacityOfMeterPins, 
					ios.Select((io) => { return new ExtensionsModel.InfoPins() { Object = io, Pinnum = io.Pinnum, Capacity = io.CapacityPins() }; }).ToList()));
	
				var newPinnumMin = ios.Min(io => io.Pinnum);
				var newPinnumMax = ios.Max(io => io.Pinnum);
				var newPinnumCount = ExtensionsIdentifcation.ActualCountPinnums(ios);

				string rez = $"Перераспределение Pinnum для измерений в задаче ИУ {agent}:\r\n" +
					$"\tИсходный диапазон           [{pinnumMin}..{pinnumMax}] - {pinnumCount} шт\r\n"+
					$"\tПерераспределенный диапазон [{newPinnumMin}..{newPinnumMax}] - {newPinnumCount} шт";
				LogManager.GetCurrentClassLogger().Info(rez);
			}
		}
		/// <summary>
		/// Расширить границу емкости, если емкость не выравнена относительно границы int, 32 bit
		/// </summary>
		public static int ExtendBoundToRight(int capacity)
		{
			// Rounds up to the next multiple of 32, so 30 + 5 = 35 gives 64 and 64 stays 64. A
			// negative capacity is not rounded up, because % keeps the sign.
			int n = capacity % 32;
			if (n != 0) // расширяем границу
				capacity += (32 - n);
			return capacity;
		}
		/// <summary>
		/// Минимальная емкость ячейки для измерений 'capacity'
		/// </summary>
		internal static int OccupiedCellOfMeterPins(InputOutput[] inputOutputs)
		{
			// This is the last pin used by any item, so a 3-pin item at 40 gives 42.
			int maxPinnumInIos = inputOutputs.Any() ? inputOutputs.Max(i => i.Pinnum + i.CapacityPins() - 1) : 0;
			// 30 is added on top of a pin number that already starts at 30, so the size this
			// reports is at least as large as RequiredCapacityOfMeterPins.
			return ExtendBoundToRight(30 + maxPinnumInIos);
		}
		/// <summary>
		/// Фактическое количество 'pinnum' занимаемых измерениями ИУ
		/// </summary>
		public static int ActualCountPinnums(this IEnumerable<InputOutput> inputOutputs)
		{
			return inputOutputs.Sum(io => io.CapacityPins());
		}
		/// <summary>
		/// Фактическая емкость ячейки для измерений 'capacity'
		/// </summary>
		public static int ActualCapacityCellOfMeterPins(this IEnumerable<InputOutput> inputOutputs)
		{
			return 30 + ExtensionsIdentifcation.ActualCountPinnums(inputOutputs);
		}
		/// <summary>
		/// Последний использованный 'Pinnum' IEnumerable<InputOutput>
		/// </summary>
		public static int LastUsedPinnum(this IEnumerable<InputOutput> inputOutputs)
		{
			// Max throws on an empty sequence.
			int MaxPinnum = inputOutputs.Max((io) => { return io.Pinnum; });
			// Only the first item found at the highest pinnum is widened by its size.
			InputOutput lastIo = inputOutputs.FirstOrDefault((ios) => { return ios.Pinnum == MaxPinnum; });
			// This branch runs only when Max returns a value that no item holds, which the shown
			// code cannot produce.
			if (lastIo == null)
				return MaxPinnum >= 30 ? MaxPinnum : 30;
			int capacity = lastIo.CapacityPins();
			if (capacity > 1) // pin занимают 2-а и более бита в битовом массиве
				MaxPinnum += (capacity - 1);
			return MaxPinnum;
		}
		/// <summary>
		/// Требуемая емкость ячейки для измерений 'capacity'
		/// </summary>
		internal static int RequiredCapacityOfMeterPins(IEnumerable<InputOutput> inputOutputs)
		{
			return ExtendBoundToRight(ActualCapacityCellOfMeterPins(inputOutputs));
		}
		/// <summary>
		/// Словарь занятых pin-ов и назначенных им измерений
		/// </summary>
		private static Dictionary<int, object> GetBusyOfMeterPins(IEnumerable<InputOutput> ios)
		{
			Dictionary<int, object> busyPins = new Dictionary<int,object>();
			foreach (InputOutput io in ios)
			{
				int pinnum = io.Pinnum;
				int capacity = io.CapacityPins();
				for (int i = 0; i < capacity; i++)
					busyPins[pinnum + i] = io;
			}
			return busyPins;
		}
		#region Упорядочить измерения и команды ДТУ (размещать по возможности без пустот)
		/// <summary>
		/// Перераспределяет номера pin для ДТУ
		/// </summary>
		public static void RePinnumIuDTU(this InputOutput ioRePinnum)
		{
			Meter meter = ioRePinnum.Parent as Meter;
			if (meter == null)
				return;
			Dictionary<int, object> busyPin1 = GetBusyOfMeterPins(meter.Controller.OutputsDTUActivity());
			int capacity = ioRePinnum.CapacityPins();
			// The item is first tried at its own pinnum. A clash with itself cannot happen,
			// because busyPin1 is built from the active outputs before the insert.
			if (!InsertPinsToMap(busyPin1, ioRePinnum, ioRePinnum.Pinnum, capacity)) // попытка вставить в прошлый pinnum
			{
				// Command pins for the controller are searched from 0, while meter measurement
				// pins start at 30.
				int pinnum = 0;
				while (!InsertPinsToMap(busyPin1, ioRePinnum, pinnum, capacity)) // первый подходящий
					pinnum++;
				ioRePinnum.Pinnum = pinnum;
			}
		}
		#endregion

		/// <summary>
		/// Перераспределяет номера pin для измерений
		/// </summary>
		public static void RePinnum(this InputOutput ioRePinnum)
		{
			Meter meter = ioRePinnum.Parent as Meter;
			if (meter == null)
				return;
			Dictionary<int, object> busyPin1 = GetBusyOfMeterPins(meter.InputOutputsActivity());
			int capacity = ioRePinnum.CapacityPins();
			if (!InsertPinsToMap(busyPin1, ioRePinnum, ioRePinnum.Pinnum, capacity)) // попытка вставить в прошлый pinnum
			{
				// When the old pinnum is taken, the item moves to the first gap at or above 30
				// that is wide enough.
				int pinnum = 30;
				while (!InsertPinsToMap(busyPin1, ioRePinnum, pinnum, capacity)) // первый подходящий
					pinnum++;
				ioRePinnum.Pinnum = pinnum;
			}
		}
		#region Вспомогательные
		/// <summary>
		/// Вставляет в 'busyPins' pin-цы 'pin...pin+countPins-1', если есть возможность
		/// </summary>
		private static bool InsertPinsToMap(IDictionary<int, object> busyPins, object io, int pin, int countPins)
		{
			// A zero countPins always succeeds and takes no pins.
			if (pin < 0 || countPins < 0)
				return false;
			bool allpins = true;
			// Everything is checked before anything is written, so a failed insert leaves the map
			// unchanged.
			for (int i = 0; i < countPins; i++)
				if (busyPins.ContainsKey(pin + i))
				{
					allpins = false;
					break;
				}
			if (allpins)
				for (int i = 0; i < countPins; i++)
					busyPins[pin + i] = io;
			return allpins;
		}
		/// <summary>
		/// Размещает (pinnum-и) измерений и команд ДТУ 
		/// </summary>
		private static void PinsFromMapToIO(IDictionary<int, object> busyPins)
		{
			List<InputOutput> inputOutputs = new List<InputOutput>();
			foreach (KeyValuePair<int, object> item in busyPins.OrderBy((p) => { return p.Key; }))
			{
				InputOutput io = item.Value is InputOutput ? item.Value as InputOutput : null;
				if (io != null)
				{
					// A multi-pin item fills several keys; because keys are visited in ascending
					// order, it gets its lowest pin.
					if (!inputOutputs.Contains(io)) // ассоциированные с бинарниками не записываем повторно
					{
						io.Pinnum = item.Key;
						inputOutputs.Add(io);
					}
				}
			}
		}
		#endregion
		#endregion
	}
}
