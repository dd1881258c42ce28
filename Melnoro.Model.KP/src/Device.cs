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
                       : tma.FirstOrDefault(p => (int)p.PinnumUchet == number);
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
