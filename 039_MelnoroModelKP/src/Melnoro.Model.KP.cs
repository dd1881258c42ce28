using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Grid;
using Melnoro.Common.Maths;
using Melnoro.Dictionary;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Базовый класс для устройств-агентов
    /// </summary>
    public class Device : Base
    {
        /// <summary>
        /// -1 stands for an unknown state. Its low byte is 0xff, which BaseStateText maps to the
        /// unknown text.
        /// </summary>
        private const int DefaultConnectState = -1;

        /// <summary>
        /// Состояние связи с устройством
        /// </summary>
        protected int _connectState;

        /// <summary>
        /// Хранит связанный с данным устройством прибор.
        /// </summary>
        protected readonly HashSet<AgentDevice> LinkedAgents = new HashSet<AgentDevice>();

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Device"/>
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="device">The device.</param>
        internal Device(Controller controller, IObjectBase device)
            : base(controller, device)
        {
            _connectState = DefaultConnectState;
        }

        /// <summary>
        /// Имя устройства
        /// </summary>
        public override string Name
        {
            get
            {
                return Object.Name;
            }
            set
            {
                Object.Name = value;
                RaiseChangeName();
            }
        }

        /// <summary>
        /// Контроллер, которому принадлежит <see cref="Device"/>
        /// </summary>
        /// <value>The controller.</value>
        public Controller Controller
        {
            get
            {
                // A device whose parent is an AgentController is treated as its own controller.
                // The cast gives null if it is not a Controller.
                if (Parent is AgentController)
                    return this as Controller; //2015.11.17 - проверка на самого себя для ПХ.
                return Parent as Controller;
            }
        }

        /// <summary>
        /// Состояние связи с устройством
        /// </summary>
        public int ConnectState
        {
            get
            {
                // Devices that do not support link state always report -1, whatever SetQualityLink
                // last stored.
                return ExtensionsModel.SupportConnectionState(this)
                           ? _connectState
                           : DefaultConnectState;
            }
        }

        /// <summary>
        /// Получить прибор-агент связанный с данным устройством
        /// </summary>
        public AgentDevice Agent
        {
            get
            {
                // LinkedAgents is a HashSet, so when several agents are linked, which one is
                // returned is not defined.
                return LinkedAgents.Count < 1 ? null : LinkedAgents.FirstOrDefault();
            }
        }

        /// <summary>
        /// Полное состояние из текста для интегрированного прибора и общего по каналу связи 
        /// </summary>
        public string ConnectStateText
        {
            // ConnectState packs two states. The low byte is the device's own state, and bits
            // 8..15 are the state over the communication channel. Bit 15 (0x80 of the shifted
            // value) marks that the channel part is present. Without that bit the channel state is
            // taken to equal the own state, and a single text is shown.
            get
            {
                const int CommState = 8;
                const int SubBase = 128;

                int stateBase = ConnectState;
                // Worked numbers: 0xFF00 gives own state 0x00 (offline) and channel state 0xFF
                // with the flag set (unknown), so the combined template is used. -1 shifts to -1,
                // which equals stateBase, so only "unknown" is shown.
                int subState = ConnectState >> CommState;
                if ((subState & SubBase) == 0)
                    subState = stateBase;

                // stateBase still carries the high bits when the flag is set, so this comparison
                // is true only when the flag is clear.
                return stateBase == subState
                    ? BaseStateText(stateBase)
                    : string.Format(Strings.Properties.Resources.FullCommunicationStateTemplate, BaseStateText(stateBase), BaseStateText(subState));
            }
        }

        /// <summary>
        /// Состояние из текста для интегрированного прибора и общего по каналу связи
        /// </summary>
        private static string BaseStateText(int iuOrCommonState)
        {
            // Only the low byte selects the text. Codes 0, 1, 3 and 0xff have texts, and every
            // other code gives an empty string. -1 masks to 0xff, so the default state reads as
            // unknown.
            switch (iuOrCommonState & 0xff)
            {
                case 0:
                    return Strings.Properties.Resources.CommunicationStateOffline;
                case 1:
                    return Strings.Properties.Resources.CommunicationStateOnlineNotActive;
                case 3:
                    return Strings.Properties.Resources.CommunicationStateOnline;
                case 0xff:
                    return Strings.Properties.Resources.CommunicationStateUnknown;
            }
            return string.Empty;
        }

        /// <summary>
        /// Устанавливает состояние связи для устройства
        /// </summary>
        /// <param name="haveConnected">флаг наличия связи</param>
        public void SetQualityLink(bool haveConnected)
        {
            // 3 and 0 are the online and offline codes that BaseStateText understands. The channel
            // byte is never set here.
            _connectState = haveConnected
                                ? 3
                                : 0;

            RaiseConnectStateChanged("ConnectState");
        }

        /// <summary>
        /// Имя устройства без указания типа устройства
        /// </summary>
        /// <example>
        /// <code>
        /// // при вычислении имени устройства используя данный метод,
        /// // для устройства "Счетчик" с именем "Счетчик 1" видим имя "1 - Счетчик 1"
        /// // для устройства "Освещение" с именем "Освещение" видим имя "Освещение"
        /// // для устройства "Группа выключателей" с именем "1 Группа выключателей" видим имя "1 - Группа выключателей"
        /// </code>
        /// </example>
        public override string NameView
        {
            get
            {
                return Grid.Logic.FnController.NameDevice(Name, DeviceAddressProperty);
            }

            set
            {
                // The setter stores the name through NameType(), bypassing this class's Name
                // setter, so RaiseChangeName is not raised from here.
                base.Name = value.NameType();
            }
        }

        /// <summary>
        /// Возвращает параметр адреса устройства
        /// </summary>
        public Parameter DeviceAddressParameter
        {
            get
            {
                return GetParameter(MelnoroDefinitionsProperties.Addr, TypeTransformOfValue.Default);
            }
        }

        [Obsolete]
        public IPropertyBase DeviceAddressProperty { get { return DeviceAddressParameter.SourceProperty; } }

        /// <summary>
        /// Использовать телемеханику
        /// </summary>
        public bool UseTelemechanics
        {
            get
            {
                // A device without this property always reads false, and setting it has no effect.
                return UseTelemechanicsParameter != null && UseTelemechanicsParameter.Get(false);
            }
            set
            {
                var parameter = UseTelemechanicsParameter;
                if (parameter == null)
                    return;
                parameter.Set(value);
            }
        }

        /// <summary>
        /// Получить параметр - Использование телемеханики
        /// </summary>
        public Parameter UseTelemechanicsParameter
        {
            get
            {
                return GetParameter(MelnoroDefinitionsProperties.UseTelemechanics, TypeTransformOfValue.Default);
            }
        }

        [Obsolete]
        public IPropertyBase UseTelemechanicsProperty { get { return UseTelemechanicsParameter.SourceProperty; } }

        /// <summary>
        /// Возвращает наименование типа устройства
        /// </summary>
        /// <returns>наименование типа устройства</returns>
        public virtual string NameType()
        {
            return Object.Definition.Name;
        }

        /// <summary>
        /// Возвращает описание типа устройства
        /// </summary>
        /// <returns>описание типа устройства</returns>
        public virtual string DescriptionType()
        {
            return NameType();
        }

        public virtual void InitAddress(IPropertyBase property)
        {
        }

        public virtual void InitAddress(Parameter parameter)
        {
        }

        public virtual short Devnum
        {
            get { return -1; }
        }

        /// <summary>
        /// Переопределенный метод, для вывода в дамп данных
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Used in dumps. It reads NameView, which depends on the address property.
            return NameView + " " + (GetType()).ToString();
        }

        /// <summary>
        /// Может ли устройство быть удаленным
        /// </summary>
        /// <returns>истина - может, ложь - нет</returns>
        public override bool CanDelete()
        {
            return true;
        }

        /// <summary>
        /// Удаляет объект и его дочерние объекты
        /// </summary>
        public override void Remove()
        {
            // A device that still has registered agents is not removed, and the call returns
            // silently. Agents must be unregistered first.
            if (LinkedAgents.Any())
                return;

            base.Remove();
        }

        public void RemoveAgentForChannel(Channels.ChannelKP channel)
        {
            // Only the first agent found on the given channel is removed.
            foreach (var agentFromDevice in Controller.Agents())
            {
                if (ReferenceEquals(agentFromDevice.Channel, channel))
                {
                    agentFromDevice.Remove();
                    break;
                }
            }
        }

        public void RemoveAgents()
        {
            foreach (var agentFromDevice in Controller.Agents())
            {
                // Agents are matched by reference to this device, not by equality.
                if (ReferenceEquals(agentFromDevice.Device, this))
                    agentFromDevice.Remove();
            }
        }

        /// <summary>
        /// True while at least one agent is registered. Remove refuses to delete the device in that
        /// state.
        /// </summary>
        public bool IsRegistered { get { return !LinkedAgents.IsNullOrEmpty(); } }

        /// <summary>
        /// Регистрирует прибор с данным устройством
        /// </summary>
        /// <param name="agent">прибор</param>
        internal void RegistrateAgent(AgentDevice agent)
        {
            if (agent == null)
                return;

            // The HashSet ignores an agent that is already registered. Every meter agent is still
            // told to refresh its reserve state, because the number of agents sharing the device
            // has changed.
            LinkedAgents.Add(agent);
            foreach (AgentMeter item in LinkedAgents.OfType<AgentMeter>())
                item.OnChangeReserveAgent();
        }

        /// <summary>
        /// Удаляет регистрацию прибора с данным устройством
        /// </summary>
        /// <param name="agent">прибор</param>
        internal void UnregistrateAgent(AgentDevice agent)
        {
            if (agent == null)
                return;

            LinkedAgents.Remove(agent);

            var device = agent as AgentMeter;
            if (device != null)
            {
                var channel = device.Channel as Channels.ChannelIU;
                // With one agent or none left, the device is no longer reserved, so the channel's
                // reserve type is reset to 0. This applies only when the removed agent is a meter
                // on an IU channel.
                if (LinkedAgents.Count <= 1 && channel != null)
                {
                    channel.TypeReserve = 0;
                }
            }

            foreach (AgentMeter item in LinkedAgents.OfType<AgentMeter>())
                item.OnChangeReserveAgent();
        }

        /// <summary>
        /// Возвращает список вторых приборов, имеющих связь с данным устройством
        /// </summary>
        /// <param name="agentMeter">прибор</param>
        /// <returns>вторые приборы, имеющие связь с данным устройством</returns>
        public IEnumerable<AgentDevice> SecondsAgents(AgentDevice agentMeter)
        {
            // Returns a lazy view over the live set, so it reflects later registrations and will
            // fail if enumerated while the set changes.
            return LinkedAgents.Where(a => !ReferenceEquals(a, agentMeter));
        }

        /// <summary>
        /// Входы и выходы
        /// </summary>
        /// <returns>входы и выходы, итератор</returns>
        public IEnumerable<InputOutput> InputOutputs()
        {
            return InputOutputs<InputOutput>();
        }

        /// <summary>
        /// Входы и выходы
        /// </summary>
        /// <returns>входы и выходы, итератор</returns>
        public virtual IEnumerable<T> InputOutputs<T>()
        {
            return Children.OfType<T>();
        }

        protected internal InputOutput InputOutputByObject(IObjectBase param)
        {
            return this.ChildByObject<InputOutput>(param);
        }

        /// <summary>
        /// Находит вход по номеру в схеме
        /// </summary>
        /// <param name="number">номер в нумерации схемы(ЦЭЕ) для входа</param>
        /// <returns>фиксированный вход по номеру в ЦЭЕ</returns>
        public Melnoro.Model.KP.Task.IU.IuAnalogInput IuAnalogInputByFixedPinnumCEE(int number)
        {
            var tma = Children.Where(i => i is Task.IU.IuAnalogInput)
                            .Select(i => i as Task.IU.IuAnalogInput);
            
            return tma == null
                       ? null
                       : tma.FirstOrDefault(p => p.PinnumUchet == number);
        }

        /// <summary>
        /// Находит вход по номеру
        /// </summary>
        public T InputByNumber<T>(int number) where T : InputOutput
        {
            // Number comes from the object's stored number, which defaults to 1.
            return Children.FirstOrDefault(p => p is T && p.Number == number) as T;
        }

        /// <summary>
        /// Находит любой вход по номеру в схеме
        /// </summary>
        public InputOutput InputByPinnum(int pinnum)
        {
            // Matches on Pinnum, the number in the scheme, not on Number. The first match wins.
            return Children.FirstOrDefault(p =>
            {
                var input = p as InputOutput;
                return input != null && input.Pinnum == pinnum;
            }) as InputOutput;
        }

        /// <summary>
        /// Состояние оправки данных устройства
        /// </summary>
        public event PropertyChangedEventHandler ConnectStateChanged;

        /// <summary>
        /// Событие изменения номера в схеме аналогового входа (пина)
        /// </summary>
        public event EventHandler<Grid.PropertyBaseChangedEventArg> ChangedPinnumOfMeasurement;

        protected void RaiseConnectStateChanged(string name)
        {
            if (ConnectStateChanged != null)
                ConnectStateChanged(this, new PropertyChangedEventArgs(name));
        }

        public void RaisePinnumOfMeasurementChanged(Grid.PropertyBaseChangedEventArg e)
        {
            if (ChangedPinnumOfMeasurement != null)
                ChangedPinnumOfMeasurement(this, e);
        }
    }
}

namespace Melnoro.Model.KP
{
	/// <summary>
	/// Представляет маски для центров и групп
	/// </summary>
	public static class MasksCenters
	{
		/// <summary>
		/// Получает маску уставок по булевому массиву
		/// </summary>
		/// <param name="centers">Массив уставок</param>
		/// <returns>Байт, содержащий маску уставок</returns>
		public static byte MaskCentersFromArray(bool[] centers)
		{
			// 8 bits, so the result always fits a byte and the cast loses nothing.
			return (byte)MaskFromArray(centers, 8);
		}


		/// <summary>
		/// Разбивает маску уставок в массив по битовой маске байта
		/// </summary>
		/// <param name="maskCenters">Маска уставок</param>
		/// <returns>Массив уставок</returns>
		public static bool[] ArrayToMaskCenters(byte maskCenters)
		{
			return ArrayToMask(maskCenters, 8);
		}


		/// <summary>
		/// Получает маску групп уставок по булевому массиву
		/// </summary>
		/// <param name="groups">Массив групп уставок</param>
		/// <returns>Unsigned int, содержащий маску групп уставок</returns>
		public static uint MaskGroupsFromArray(bool[] groups)
		{
			// Group masks use 17 bits, so bits 17..31 of the result are always 0.
			return MaskFromArray(groups, 17);
		}


		/// <summary>
		/// Разбивает маску групп уставок в массив по битовой маске байта
		/// </summary>
		/// <param name="maskGroups">Маска групп уставок</param>
		/// <returns>Массив групп уставок</returns>
		public static bool[] ArrayToMaskGroups(uint maskGroups)
		{
			return ArrayToMask(maskGroups, 17);
		}


        /// <summary>
        /// Always returns exactly the given number of entries, taken from the low bits of the mask.
        /// Any higher bits are ignored.
        /// </summary>
        private static bool[] ArrayToMask(uint maskCenters, int bits)
	    {
            var result = new bool[bits];
	        for (int i = 0; i < bits; i++)
	            result[i] = maskCenters.GetBitValueByIndex(i, 32);
	        return result;
	    }

        /// <summary>
        /// Bits beyond the array length stay 0, and array entries beyond the bit count are ignored.
        /// Example: [true, false, true] gives 5.
        /// </summary>
        private static uint MaskFromArray(bool[] groups, int bits)
		{
			uint mask = 0;
			for (int i = 0; i < bits; i++)
			{
				if (i >= groups.Length)
					break;
				if (groups[i])
					mask |= (uint)1 << i;
			}
			return mask;
		}
	}
}

namespace Melnoro.Model.KP
{
    public class IO_CenterBase : Base
    {
        /// <summary>
        /// Инициализация pu
        /// </summary>
        /// <param name="param">Параметр для поиска</param>
        /// <param name="inputOutput">Устройство</param>
        internal IO_CenterBase(InputOutput param, IObjectBase inputOutput)
            : base(param, inputOutput)
        {
            Properties = new IO_Properties(inputOutput);
        }

        /// <summary>
        /// Needed for the new() constraint of InputOutputPU8. Properties and Object stay null until
        /// SetProperties is called.
        /// </summary>
        public IO_CenterBase()
            : base(null, null)
        {
        }

        /// <summary>
        /// Свойства
        /// </summary>
        public IO_Properties Properties { get; private set; }

        /// <summary>
        /// Родитель
        /// </summary>
        public InputOutput IOP
        {
            get { return Parent as InputOutput; }
        }

        public bool Active
        {
            // Requires a parent InputOutput. The centre index is derived from this wrapper, so
            // Parent must be set before use.
            get { return IOP.GetActive(this.IndexCenter()); }
            set { IOP.SetActive(this.IndexCenter(), value); }
        }

        /// <summary>
        /// Адрес МЭК
        /// </summary>
        public IPropertyBase AddressIECProperty
        {
            get { return IOP.AddressByNumber(this.IndexCenter()); }
        }

        /// <summary>
        /// Адрес МЭК
        /// </summary>
        public int AddressIEC
        {
            get
            {
                return AddressIECProperty.Get(0);
            }
            set
            {
                AddressIECProperty.Set(value);
                RaisePropertyChanged("AddressIEC");
            }
        }

        /// <summary>
        /// Создает и заменяет свойства и устанавливает объект
        /// </summary>
        /// <param name="inputOutput">Объект, устанавливаемый</param>
        internal void SetProperties(IObjectBase inputOutput)
        {
            // Properties are replaced before the object is swapped, so both point at the same
            // address-space object afterwards.
            Properties = new IO_Properties(inputOutput);
            SetObject(inputOutput);
        }

    }
}

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Класс от которого наследуемый вход или выход
    /// </summary>
    /// <typeparam name="T">
    /// Представляет IO_CenterBase
    /// </typeparam>
    public abstract class InputOutputPU8<T> : InputOutput where T : IO_CenterBase, new()
    {
        /// <summary>
        /// Максимальное количество центров
        /// </summary>
        private const int MaxCenters = 8;

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="device">Устройство, к которому относиться</param>
        /// <param name="inputOutput">MelnoroObject устройства</param>
        internal InputOutputPU8(Device device, IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            // The slots must exist before UpdatePUData, because CreatePU fills them. There is one
            // slot per centre, indexed 0..7.
            CIO = new object[MaxCenters];
            UpdatePUData(base.UniqueSets);
        }
        /// <summary>
        /// Стандартные уставки
        /// </summary>
        public T[] PUMain
        {
            get
            {
                // Only centre numbers in 0..7 are used. A slot that is still empty yields a null
                // entry in the array.
                return UniqueSets
                    ? (ExtensionsModel.GetNumbersCenters(Centers.OfType<Channels.ChannelPU>(), false)
                        .Where(n => n >= 0 && n < MaxCenters)
                        .Select<int, T>(number => CIO[number] as T).ToArray())
                    : new T[0];
            }
        }

        /// <summary>
        /// Стандартные уставки
        /// </summary>
        public T this[short indexCenter]
        {
            get
            {
                // Index -1 is used by callers to mean "no centre", and DefaultForSelectedPUUpdated
                // handles that before calling here.
                return indexCenter < MaxCenters
                           ? CIO[indexCenter] as T
                           : default(T);
            }
        }

        /// <summary>
        /// Устанавливает обновление на всех центрах уставок или нет
        /// </summary>
        /// <value>
        /// Устанавливаемое значение
        /// </value>
        /// <returns>
        /// Значение
        /// </returns>
        public override bool UniqueSets
        {
            get
            {
                return base.UniqueSets;
            }

            set
            {
                // Turning unique sets on rebuilds all eight per-centre objects. Turning them off
                // drops the wrappers and deletes their child objects from the address space.
                UpdatePUData(value);
                RaisePropertyChanged("UniqueSets");
                RaisePropertyChanged("PUMain");
            }
        }

        public override bool DefaultForSelectedPUUpdated(string property, short indexCenter = -1)
        {
            // Both the plain and the "Pu" suffixed property names map to the same per-centre
            // property.
            var nameProp = property.NameProperty();
            var baseReturn = base.DefaultForSelectedPUUpdated(nameProp, indexCenter); 
            bool result = false;
            // Per-centre defaults are applied only when a centre index is given and that centre's
            // wrapper exists.
            var pu = indexCenter < 0 ? default(T) : this[indexCenter];
            if (pu != null)
            {
                switch (nameProp)
                {
                    case "MeasurementID":
                        pu.Properties.MeasurementID.SetDefault();
                        break;
                    case "Threshold1":
                    case "Threshold1Pu":
                        pu.Properties.Threshold1.Set(null);
                        break;
                    case "Threshold2":
                    case "Threshold2Pu":
                        pu.Properties.Threshold2.Set(null);
                        break;
                    case "Threshold3":
                    case "Threshold3Pu":
                        pu.Properties.Threshold3.Set(null);
                        break;
                    case "Threshold4":
                    case "Threshold4Pu":
                        pu.Properties.Threshold4.Set(null);
                        break;
                    case "Active":
                        pu.Active = false;
                        break;
                    case "AddressIEC":
                    case "AddressPu":
                        // The address default is computed per centre, not taken from a fixed
                        // property default.
                        pu.AddressIEC = this.GetIoaCommonDefault(indexCenter);
                        break;
                    case "Deviation":
                    case "DeviationPu":
                        pu.Properties.Deviation.SetDefault();
                        break;
                    case "CoefficientPu":
                    case "Coefficient":
                        pu.Properties.Coefficient.SetDefault();
                        break;
                    case "Inversion":
                        pu.Properties.Inversion.SetDefault();
                        break;
                    case "PeriodMeasure":
                    case "PeriodMeasurePu":
                        pu.Properties.PeriodMeasure.SetDefault();
                        break;
                    case "ApertValPu":
                    case "ApertVal":
                        pu.Properties.ApertVal.SetDefault();
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            return baseReturn || result;
        }

        /// <summary>
        /// Инициализация пороговых значений для Pu
        /// </summary>
        private void InitPU()
        {
            for (short i = 0; i < MaxCenters; i++)
            {
                var pu = this[i];
                // A wrapper can exist with Properties still null (see the parameterless
                // constructor), hence the null checks before clearing thresholds.
                if (pu as IO_CenterBase != null &&
                    (pu as IO_CenterBase).Properties?.Threshold1 != null)
                {
                    pu.Properties.Threshold1.Set(null);
                }
                if (pu as IO_CenterBase != null && 
                    (pu as IO_CenterBase).Properties?.Threshold2 != null)
                {
                    pu.Properties.Threshold2.Set(null);
                }
                if (pu as IO_CenterBase != null && 
                    (pu as IO_CenterBase).Properties?.Threshold3 != null)
                {
                    pu.Properties.Threshold3.Set(null);
                }
                if (pu as IO_CenterBase != null && 
                    (pu as IO_CenterBase).Properties?.Threshold4 != null)
                {
                    pu.Properties.Threshold4.Set(null);
                }
                if (pu as IO_CenterBase != null && (pu as IO_CenterBase).Properties?.ApertVal != null)
                {
                    pu.Properties.ApertVal.Set(null);
                }
            }
        }

        private void UpdatePUData(bool needToCreateCentersTMData)
        {
            if (needToCreateCentersTMData == true)
            {
                CreatePU();
            }
            else
            {
                DeletePU();
            }
        }
        
        private void DeletePU()
        {
            for (int i = 0; i < MaxCenters; i++)
            {
                CIO[i] = null;
            }
            // ToArray takes a snapshot, because removing objects changes the children being
            // enumerated.
            var res = Object.ChildrenWithTag(MelnoroLogicTag.InputOutputTag).ToArray();
            foreach (var pu in res)
            {
                RemoveObject(pu);
            }
        }
        
        private void CreatePU()
        {
            for(int i = 0; i < MaxCenters; i++)
            {
                // Parent is set before SetProperties, so the wrapper can reach its input or output
                // as soon as its object is attached.
                var pu = new T { Parent = this };
                pu.SetProperties(ObjectSetsPU(i));
                CIO[i] = pu;
            }
            InitPU();
        }

        private IObjectBase ObjectSetsPU(int indexCenter)
        {
            IObjectDefinition child = null;
            var obj = CenterObject(indexCenter, out child);
            if(obj == null)
            {
                // Centre objects are positioned 1-based, so centre 0 is added at position 1. The
                // existing one is reused if found.
                obj = RightLogicObject.AddObject(Object, child, indexCenter + 1);
            }
            return obj;
        }
    }
}

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Базовый класс для классов в пространстве имен <see cref="Melnoro.Model.KP"/>
    /// </summary>
    public abstract class Base : INotifyPropertyChanged
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Base"/>.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="object">The object.</param>
        protected Base(Base parent, IObjectBase @object)
        {
            // Parameters is created after SetObject. Nothing in SetObject uses it, but code run
            // from there must not either.
            Children = new ObservableCollection<Base>();
            Parent = parent;
            SetObject(@object);
            Parameters = new Dictionary<PropertyType, Parameter>();
        }

        /// <summary>
        /// Создает свойства и устанавливает объект
        /// </summary>
        /// <param name="object">Объект, устанавливаемый</param>
        protected void SetObject(IObjectBase @object)
        {
            // Skipping the same object avoids subscribing the handler twice. Both the old and new
            // object may be null or not a MelnoroObject, in which case nothing is subscribed.
            if (ReferenceEquals(Object, @object))
                return;
            Unsubscribe(Object);
            Object = @object;
            Subscribe(Object);
        }

        /// <summary>
        /// Создает данные для casket'а, для доступа к адресному пространству
        /// </summary>
        /// <param name="space">Адресное пространство</param>
        /// <param name="logic">Логика</param>
        /// <param name="folderDocs">Документы</param>
        protected void SetAddressSpace(IAddressSpace space, IRightLogic logic, string folderDocs)
        {
            // The casket is one shared instance, so this replaces the address space, logic and
            // documents folder for every model object at once.
            var sets = InstanceCasket.GetInstance();
            sets.AddressSpace = space;
            sets.Logic = logic;
            sets.FolderDocs = folderDocs;
        }

        /// <summary>
        /// Добавляет параметр
        /// </summary>
        /// <param name="objectBase">IObjectBase</param>
        /// <param name="propertyType">Тип свойства</param>
        public Parameter AddParameter(IObjectBase objectBase, PropertyType propertyType)
        {
            // A missing property returns null and nothing is cached, so a later GetParameter call
            // tries again.
            var propertyBase = objectBase == null ? null : objectBase[propertyType];
            if (propertyBase == null)
                return null;
            var parameter = new Parameter(this, propertyBase);
            // Dictionary.Add throws on a duplicate type, so parameters are meant to be created
            // through GetParameter, which looks up first.
            Parameters.Add(propertyType, parameter);
            return parameter;
        }

        /// <summary>
        /// Возвращает параметр
        /// </summary>
        /// <param name="propertyType">Тип свойства</param>
        /// <param name="type">Тип преобразования</param>
        public Parameter GetParameter(PropertyType propertyType, TypeTransformOfValue type = TypeTransformOfValue.Default)
        {
            Parameter res;
            // Cached per property type. The transform type is reapplied on every call, so the last
            // caller's choice stays on the shared parameter.
            var par = Parameters.TryGetValue(propertyType, out res) ? res : AddParameter(Object, propertyType);
            if (par != null)
                par.SetValueTransformType(type);
            return par;
        }

        /// <summary>
        /// Определяет наличие проблем в объекте
        /// </summary>
        public virtual bool HaveProblems
        {
            get
            {
                var melnoroObject = Object as MelnoroObject;
                return melnoroObject != null && melnoroObject.HaveProblems;
            }
        }

        /// <summary>
        /// Перемещает устройство
        /// </summary>
        /// <param name="source">перемещаемый объект</param>
        /// <returns>истина - перемещен, ложь - нет</returns>
        public virtual bool CanMove(Base source)
        {
            return false;
        }

        /// <summary>
        /// Может ли быть удален данный объект
        /// </summary>
        /// <returns>истина - может, ложь - нет</returns>
        public virtual bool CanDelete()
        {
            return false;
        }

        /// <summary>
        /// Удаляет объект
        /// </summary>
        public virtual void Remove()
        {
            // Children are removed first, working over a copy, since removing a child may change
            // this collection. The model link is dropped before the address-space object is
            // deleted.
            foreach (var child in Children.ToArray())
                child.Remove();
            this.RemoveFromParent();
            RemoveObject(Object);
        }

        /// <summary>
        /// Получить свойство по имени
        /// </summary>
        /// <param name="name">имя</param>
        /// <returns>свойство</returns>
        public IPropertyBase PropertyByName(string name)
        {
            return FindPropByName(Object, name);
        }

        /// <summary>
        /// Получить свойство по типу
        /// </summary>
        /// <param name="type">тип</param>
        /// <returns>свойство</returns>
        public IPropertyBase PropertyByType(PropertyType type)
        {
            return FindPropByType(Object, type);
        }

        /// <summary>
        /// Получить имена протокола по имени
        /// </summary>
        /// <param name="name">имя</param>
        /// <returns>свойства</returns>
        public IEnumerable<IPropertyBase> PropertiesByNameProtocol(string name)
        {
            return Object.FindPropertiesByNameProtocol(name, true);
        }

        /// <summary>
        /// Родитель объекта
        /// </summary>
        /// <value>The parent.</value>
        public Base Parent { get; internal set; }

        /// <summary>
        /// Объект адресного пространства
        /// </summary>
        /// <value>The object.</value>
        public IObjectBase Object { get; private set; }

        /// <summary>
        /// Список потомков
        /// </summary>
        /// <value>The children.</value>
        public ObservableCollection<Base> Children { get; private set; }

        /// <summary>
        /// Описание объекта адресного пространства
        /// </summary>
        public virtual string Description
        {
            get
            {
                return DescriptionProp.Get(string.Empty);
            }

            set
            {
                DescriptionProp.Set(value);
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Свойство описания устройства
        /// </summary>
        protected IPropertyBase DescriptionProp
        {
            get { return Object[MelnoroDefinitionsProperties.Comment]; }
        }

        /// <summary>
        /// Свойство наименования
        /// </summary>
        protected IPropertyBase NameProp
        {
            get { return Object[WellKnownDefinitionConstantsClassic.Name]; }
        }

        /// <summary>
        /// Имя устройства
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name
        {
            get
            {
                return Object.Name;
            }
            set
            {
                // Renaming also overwrites the description with the same text. Device overrides
                // Name and does not do this.
                Object.Name = value;
                Description = value;
                RaiseChangeName();
            }
        }

        /// <summary>
        /// Показываемое имя устройства
        /// </summary>
        /// <value>Показываемое имя устройства</value>
        public virtual string NameView
        {
            get
            {
                return Name;
            }

            set
            {
                Name = value;
            }
        }

        /// <summary>
        /// Number устройства
        /// </summary>
        /// <value>The Number устройства.</value>
        public int Number
        {
            get
            {
                return Object.GetNumber(1);
            }

            set
            {
                Object.SetNumber(value);
            }
        }

        /// <summary>
        /// GUID объекта
        /// </summary>
        public Guid GUID
        {
            get
            {
                return Object.GetGuidProperty();
            }
            set
            {
                Object.Set(MelnoroDefinitionsProperties.GUID, value.ToString());
            }
        }

        private IPropertyBase this[PropertyType type]
        {
            get { return PropertyByType(type); }
        }

        /// <summary>
        /// Параметры
        /// </summary>
        public Dictionary<PropertyType, Parameter> Parameters { get; private set; }

        protected void RegistrateSimple<T>(T item) where T : Base
        {
            if (item == null)
                return;
            // Keeps at most one child of type T. Other children of that type are removed, and the
            // item is added only when no child of type T existed before.
            var olds = Children.OfType<T>().ToArray();
            foreach (var child in olds.Where(child => !ReferenceEquals(child, item)))
                Children.Remove(child);
            if (!olds.Any())
                Children.Add(item);
        }

        protected internal virtual void RemoveChild(Base model)
        {
            Children.Remove(model);
        }

        /// <summary>
        /// Поиск свойства по имени протокола NAME
        /// </summary>
        /// <param name="node">Где ищем</param>
        /// <param name="name">Имя свойства из NAME</param>
        /// <returns>Найденое свойство</returns>
        protected IPropertyBase FindPropByName(IObjectBase node, string name)
        {
            // Searches properties tagged with protocol "NAME", first on this node and then
            // depth-first through composition links. The first match wins.
            var res = node.Properties.FirstOrDefault(
                p =>
                p.Definition.ProtocolSpecifications.Any(
                    spec => spec.Protocol == "NAME" && spec.Specification == name));
            if (res != null)
                return res;
            
            foreach (var link in node.Links.Where(link => link.Relation == Relation.Composition))
            {
                res = FindPropByName(link.To, name);
                if (res != null)
                    break;
            }
            return res;
        }

        /// <summary>
        /// Поиск свойства по типу
        /// </summary>
        /// <param name="node">Где ищем</param>
        /// <param name="type">Тип PropertyType</param>
        /// <returns>Найденое свойство</returns>
        protected IPropertyBase FindPropByType(IObjectBase node, PropertyType type)
        {
            return node[type];
        }

        public IAddressSpace AddressSpace
        {
            // Every model object reads the shared casket, so nothing here works until
            // SetAddressSpace has run.
            get { return InstanceCasket.GetInstance().AddressSpace; }
        }

        public IRightLogic RightLogicObject
        {
            get { return InstanceCasket.GetInstance().Logic; }
        }

        protected IObjectBase Templates()
        {
            return AddressSpace.MelnoroTemplates();
        }

        protected void RestoreName(IObjectBase @object)
        {
            @object.Name = RightLogicObject.NameObject(@object);
        }

        protected internal void RemoveObject(IObjectBase node)
        {
            AddressSpace.RemoveObject(node);
        }

        protected void RemoveLink(ILinkBase link)
        {
            AddressSpace.RemoveLink(link);
        }

        protected internal IObjectBase CreateObject(IObjectBase owner, int definitionId)
        {
            var desc = AddressSpace.Dictionary.GetObjectByID(definitionId);
            if (desc == null)
                return null;
            // -1 is passed as the position, in contrast to the explicit 1-based position used for
            // centre objects. Returns null when the definition id is unknown.
            return RightLogicObject.AddObject(owner, desc, -1);
        }

        protected internal IObjectBase CreateObject(IObjectBase owner, IObjectDefinition objectDefinition)
        {
            return RightLogicObject.AddObject(owner, objectDefinition, -1);
        }

        protected void AddLink(IObjectBase parent, IObjectBase child, Relation relation)
        {
            RightLogicObject.AddLink(parent, child, relation);
        }

        /// <summary>
        /// Событие об измение свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает событие об измением свойства
        /// </summary>
        /// <param name="name">имя объекта</param>
        protected internal void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        private void OnObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the object's HaveProblems change is forwarded, so bindings to HaveProblems on
            // the model update.
            if (e.PropertyName == "HaveProblems")
                RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Подпись на изменение параметров
        /// </summary>
        protected void Subscribe(IObjectBase @object)
        {
            var obj = @object as MelnoroObject;
            if (obj == null)
                return;
            obj.PropertyChanged += OnObjectPropertyChanged;
        }

        protected void Unsubscribe(IObjectBase @object)
        {
            var obj = @object as MelnoroObject;
            if (obj == null)
                return;
            obj.PropertyChanged -= OnObjectPropertyChanged;
        }

        protected void RaiseChangeName()
        {
            // All name-derived properties are raised, because each is computed from Name.
            RaisePropertyChanged("Name");
            RaisePropertyChanged("NameType");
            RaisePropertyChanged("NameView");
            RaisePropertyChanged("NameWithType");
        }
    }
}




namespace Melnoro.Model.KP
{
	/// <summary>
	/// Содержит настройки для адресного пространства
	/// </summary>
	internal class Casket
	{
		/// <summary>
		/// The fields are set together by Base.SetAddressSpace and read by all model objects.
		/// </summary>
		internal IAddressSpace AddressSpace;
		internal IRightLogic Logic;
		internal string FolderDocs;
	}
}

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Получает синглтон <see cref="Casket"/>
    /// </summary>
    internal static class InstanceCasket
    {
        /// <summary>
        /// Инициализация синглтона <see cref="Casket"/>
        /// </summary>
        private static readonly Casket FCasket = new Casket();

        /// <summary>
        /// Получает синглтон <see cref="Casket"/>
        /// </summary>
        /// <returns>Синглтон <see cref="Casket"/></returns>
        internal static Casket GetInstance()
        {
            // The same instance is returned for the life of the process.
            return FCasket;
        }
    }
}
