/*
 * Models a controller whose connection is described by an IEC agent. Its serial number decides how
 * many RS485 and LAN interface children it has. Most members are thin wrappers over properties of
 * the underlying object, each read with a fallback value. A separate address-keyed cache holds
 * parameter values supplied from outside. When the SN property changes, the handler recounts the
 * channels for the new serial number, removes interfaces above that count and inserts missing ones
 * after a fixed anchor interface, so the child list follows the serial number.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Grid;
using lib60870;
using OPCBase;
using PropertyType = Grid.PropertyType;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP
{
    [Obsolete]
    public class ControllerIEC : Controller
    {
        /// <summary>
        /// Parameter cache keyed by address, filled only through AddParameters and AddParamVariant.
        /// </summary>
        Dictionary<int, ParamVariant> _parameters;
        const int DefaultMaxCntRS = 4;
        const int DefaultMaxCntLAN = 2;
        const int DefaultAddressTS = 256;

        public ControllerIEC(AgentController agent, IObjectBase controllerAgent)
            : base(agent, controllerAgent)
        {
            // InitInterfaces is virtual and runs before _parameters is assigned and before the SN
            // handler is attached, so overrides must not depend on either.
            InitInterfaces();
            _parameters = new Dictionary<int, ParamVariant>();
            ((IPropertyBaseEvents)SerialNumberProperty).Changed += SerialNumberProperty_Changed;
        }


        public virtual void InitInterfaces()
        {
        }

        public IPropertyBase SerialNumberProperty
        {
            get
            {
                return Object[PropertyType.SN];
            }
        }

        public string SerialNumber
        {
            get
            {
                return SerialNumberProperty.Get(string.Empty);
            }
            set
            {
                SerialNumberProperty.Set(value);
            }
        }

        public IPropertyBase AddressTSProperty
        {
            get
            {
                return Object[PropertyType.KPAddress];
            }
        }

        public int AddressTS
        {
            get
            {
                return AddressTSProperty.Get(DefaultAddressTS);
            }
            set
            {
                AddressTSProperty.Set(value);
            }
        }

        /// <summary>
        /// Offset of the TS address from 256. For example, AddressTS 260 reads as 4, and setting 3
        /// stores 259; negative values are ignored.
        /// </summary>
        public int TcOffset
        {
            get
            {
                return AddressTS - DefaultAddressTS;
            }
            set
            {
                if (value >= 0)
                    AddressTS = DefaultAddressTS + value;
            }
        }

        public IPropertyBase TcFixedMinProperty
        {
            get
            {
                return Object[PropertyType.TcFixedMin];
            }
        }

        public int TcFixedMin
        {
            get
            {
                return TcFixedMinProperty.Get(0);
            }
            set
            {
                TcFixedMinProperty.Set(value);
            }
        }

        public IEnumerable<InputTSTII_USPD> ReserveInputsTS
        {
            get
            {
                return InputsTSTII().OrderBy(ts => ts.Name);
            }
        }

        public InputTSTII_USPD SelectReserveInputsTS
        {
            get
            {
                // Selects the input whose Number equals Config.ReservePowerTC. Clearing the
                // selection stores 0, which then matches only an input numbered 0.
                return ReserveInputsTS.FirstOrDefault(i => i.Number == Config.ReservePowerTC);
            }
            set
            {
                if (value != null)
                    Config.ReservePowerTC = value.Number;
                else
                    Config.ReservePowerTC = 0;
            }
        }

        /// <summary>
        /// Кол-во каналов RS485
        /// </summary>
        public int CountRS485Channel
        {
            get
            {
                return ExtensionVersionController.GetCountRS485Channel(SerialNumber, this);
            }
        }


        /// <summary>
        /// Описание параметров подключения
        /// </summary>
        protected override string ConnectInfo
        {
            // Produces "<protocol> COM<port> <baud> (<IEC address>)" for serial links or
            // "<protocol> <host>:<port> (<IEC address>)" otherwise. It returns an empty string
            // unless OnLinux succeeds with a non-null agent.
            get
            {
                string info = string.Empty;

                AgentControllerIEC agent;
                if (!ExtensionsModel.OnLinux(Agent, out agent) || agent == null)
                    return info;

                info += agent.TypeProtocolName;
                if (IsComSettings)
                {
                    // 1 and 9600 are the values passed to Get as fallbacks for the port and baud
                    // rate.
                    int port = agent.SerialPortNumber.Get(1);
                    info += " COM" + port;
                    int baudRate = agent.BaudRate.Get(9600);
                    info += " " + baudRate;
                }
                else
                    info += string.Format(" {0}:{1}", agent.Host.GetTypedValue((string)null), agent.TCPIPPort);

                info += string.Format(" ({0})", agent.AddressIEC);
                return info;
            }
        }

        /// <summary>
        /// Проверка: используется связь по COM порту?
        /// </summary>
        public bool IsComSettings
        {
            get
            {
                if (!(Agent is AgentControllerIEC))
                    return false;

                AgentControllerIEC agent = (AgentControllerIEC)Agent;

                // The COM case is identified by the first value of the protocol parameter's
                // enumeration. With no enumeration values, or with an agent of another type, the
                // link counts as non-serial.
                IList<IEnumValue> values = agent.TypeProtocolParam.SourceProperty.Definition.ValueEnum.Values;
                if (values.Count < 1)
                    return false;

                IEnumValue value = values[0];
                return agent.TypeProtocol.ToString() == value.Value;
            }
        }

        public override void InitAddress(IPropertyBase property)
        {
            // Only the TS address property is reset to its definition default; any other property
            // is left unchanged.
            if (property == AddressTSProperty)
                property.Set(property.Definition.DefaultValue);
        }

        public IEnumerable<InputTSTII_USPD> InputsTSTII()
        {
            return Children.OfType<InputTSTII_USPD>();
        }

        #region Parameters
        /// <summary>
        /// Кэш параметров контроллера. Обновление после перезапуска связи с контроллером.
        /// </summary>
        public void AddParameters(IDictionary<int, ParamVariant> parameters)
        {
            // Incoming entries overwrite cached values with the same address. A null or empty
            // input changes nothing.
            if (parameters == null || parameters.Count == 0)
                return;

            if (_parameters == null)
                _parameters = new Dictionary<int, ParamVariant>();

            foreach (KeyValuePair<int, ParamVariant> value in parameters)
            {
                _parameters[value.Key] = value.Value;
            }
        }

        public ParamVariant GetParamVariant(int addr)
        {
            if (_parameters == null || _parameters.Count == 0)
                return null;

            ParamVariant param;
            if (!_parameters.TryGetValue(addr, out param))
                return null;

            return param;
        }

        public IDictionary<int, ParamVariant> GetParamVariants(IList<int> addrs)
        {
            // Returns null, not an empty dictionary, while the cache is empty. Otherwise it
            // returns only the requested addresses that are cached, silently skipping the rest.
            if (_parameters == null || _parameters.Count == 0)
                return null;

            Dictionary<int, ParamVariant> parameters = new Dictionary<int, ParamVariant>();
            foreach (var addr in addrs)
            {
                ParamVariant param;
                if (_parameters.TryGetValue(addr, out param))
                    parameters[addr] = param;
            }

            return parameters;
        }

        public void AddParamVariant(int addr, ParamVariant param)
        {
            if (_parameters == null)
                _parameters = new Dictionary<int, ParamVariant>();

            _parameters[addr] = param;
        }
        #endregion


        #region

        /// <summary>
        /// Удаление интерфейса с номером interfaceKP
        /// </summary>
        /// <param name="interfaceKP"></param>
        void RemoveInterface(KP_Interface interfaceKP)
        {
            // Only the first interface matching interfaceKP is removed.
            InterfaceKP @interface = Interfaces().FirstOrDefault(i => i.SelectInterface == interfaceKP);
            if (@interface != null)
                @interface.Remove();
        }

        /// <summary>
        /// Добавление после элемента first интерфейса с номером interfaceKP
        /// </summary>
        /// <param name="interfaceKP"></param>
        /// <param name="first"></param>
        void AddInterface(KP_Interface interfaceKP, KP_Interface first)
        {
            InterfaceKP[] interfaces = Interfaces();

            // If the interface already exists, nothing is added, so repeated calls do not create
            // duplicates.
            InterfaceKP @interface = interfaces.FirstOrDefault(i => i.SelectInterface == interfaceKP);
            if (@interface == null)
            {
                InterfaceKP fistInterface = interfaces.FirstOrDefault(i => i.SelectInterface == first);
                // The new child is inserted relative to the position of the anchor interface
                // first.
                int index = Children.IndexOf(fistInterface);

                switch (interfaceKP.Group())
                {
                    case KP_InterfaceGroup.CAN:
                        @interface = new InterfaceCAN(this, interfaceKP);
                        // A CAN interface anchored on an RS485-group item goes into the anchor's
                        // own slot, ahead of it, instead of after it.
                        if (first.Group() == KP_InterfaceGroup.RS485)
                            --index;
                        break;
                    case KP_InterfaceGroup.LAN:
                        @interface = new InterfaceLAN(this, interfaceKP);
                        break;
                    // Any group other than CAN or LAN produces an RS485 interface.
                    default:
                        @interface = new InterfaceRS485(this, interfaceKP);
                        break;
                }

                Children.Insert(index + 1, @interface);
            }
        }

        /// <summary>
        /// Установить ключ контроллера
        /// </summary>
        void SerialNumberProperty_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // A negative count skips the RS485 update. The enum arithmetic requires RS485_1 onward
            // to be consecutive values.
            int rs485 = ExtensionVersionController.GetCountRS485Channel(SerialNumber, this);
            if (rs485 >= 0)
            {
                // Example with rs485 = 2: the first loop removes RS485_1+3 and RS485_1+2. The
                // second loop adds RS485_1+1 and then RS485_1, each straight after LinkRS485, so
                // the descending order leaves them ascending behind the anchor.
                for (int i = DefaultMaxCntRS - 1; i >= rs485; --i)
                    RemoveInterface(KP_Interface.RS485_1 + i);

                for (int i = rs485 - 1; i >= 0; --i)
                    AddInterface(KP_Interface.RS485_1 + i, KP_Interface.LinkRS485);
            }

            int lan = ExtensionVersionController.GetCountLANChannel(SerialNumber, this);
            if (lan >= 0)
            {
                for (int i = DefaultMaxCntLAN - 1; i >= lan; --i)
                    RemoveInterface(KP_Interface.LAN1 + i);

                // LAN interfaces follow the same remove-then-insert pattern, anchored after Server
                // and capped at DefaultMaxCntLAN.
                for (int i = lan - 1; i >= 0; --i)
                    AddInterface(KP_Interface.LAN1 + i, KP_Interface.Server);
            }

            // The channel count is derived from SerialNumber, so bindings are notified explicitly
            // here.
            RaisePropertyChanged("CountRS485Channel");
        }

        #endregion
    }
}
