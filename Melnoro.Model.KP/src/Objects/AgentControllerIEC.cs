namespace Melnoro.Model.KP.Objects
{
    using Grid;
    using Interfaces;
    using Model.Iec870.KP;
    using Melnoro.Dictionary;
    using Melnoro.IKPBasis.KP;
    using Melnoro.Model.KP.Channels;
    using Melnoro.Model.KP.Objects.Properties;
    using System.Linq;
    using Thread.Utils;

    /// <summary>
    /// Объект агента IEC-101
    /// </summary>
    public class AgentControllerIEC : AgentController
    {
        #region Поля

        /// <summary>
        /// Размер адреса iec101
        /// </summary>
        private int _iec101AddrSize;
        ///<summary>
        /// Статус модема основного канала 
        /// состояние может быть одно из перечисления ModemStatus, 
        /// если значение соответствует элементу перечисления NoValue = 0, то такого состояния у модема нет и параметр не внедрен
        ///</summary>
        private readonly uint? _commonStatusMain;
        ///<summary>
        /// Статус модема резервного канала 
        /// состояние может быть одно из перечисления ModemStatus,
        /// если значение соответствует элементу перечисления NoValue = 0, то такого состояния у модема нет и параметр не внедрен
        ///</summary>
        private readonly uint? _commonStatusReserve;

        /// <summary>
        /// Адрес ОИК по умочанию.
        /// </summary>
        private const int DefaultAddressIEC = 1;

        #endregion

        /// <summary>
        /// Создать экземпляр класса <see cref="AgentControllerIEC"/>.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="agent"></param>
        internal AgentControllerIEC(ChannelServer channel, IObjectBase agent)
            : base(channel, agent)
        {
            // Subscribing here means every instance listens to connection parameters from
            // creation; a second call to Subscribe would attach the handler twice.
            Subscribe();
        }

        /// <summary>
        /// Подписаться на события.
        /// </summary>
        internal void Subscribe()
        {
            // Each parameter can be absent for this agent, so only the ones that exist get a
            // handler.
            if (TCPIPPortParam != null)
                TCPIPPortParam.Changed += ConnectionParameter_Changed;
            if (SerialPortNumber != null)
                SerialPortNumber.Changed += ConnectionParameter_Changed;
            if (BaudRate != null)
                BaudRate.Changed += ConnectionParameter_Changed;
            if (Parity != null)
                Parity.Changed += ConnectionParameter_Changed;
        }

        /// <summary>
        /// Режим работы протокола МЭК 101.
        /// </summary>
        public bool AdvancedMode
        {
            // An unset or missing parameter reads as false, which is the basic mode.
            get => AdvancedModeParam.Get(false);
            set => AdvancedModeParam.Set(value);
        }

        /// <summary>
        ///  Адрес комуникационного устройства.
        /// </summary>
        public int AddressIEC
        {
            // Falls back to address 1 when the parameter is missing or unset.
            get => AddressIECParam.Get(DefaultAddressIEC);
        }

        /// <summary>
        /// Получить IP-адрес адрес подключения МЭК 104 (первый).
        /// </summary>
        public string Host
        {
            get { return HostParam.Get(string.Empty); }
        }

        /// <summary>
        /// Получить IP-адрес адрес подключения МЭК 104 (второй).
        /// </summary>
        public string SecondHost
        {
            get
            {
                return SecondHostParam.Get(string.Empty);
            }
        }

        /// <summary>
        /// TCP/IP-порт для подключения по МЭК 104.
        /// </summary>
        public ushort TCPIPPort
        {
            // The port comes from the extension, which picks a default when none is selected.
            get => this.DefaultOrSelectedTCPIPPort();
        }

        #region IEC parameters

        /// <summary>
        /// Параметр режима работы протокола МЭК 101.
        /// </summary>
        public Parameter AdvancedModeParam => GetParameter(ParameterIEC101.AdvancedMode);

        /// <summary>
        /// Параметр адреса подключения МЭК 104 (первый).
        /// </summary>
        public Parameter HostParam => GetParameter(ParameterIEC104.Host);

        /// <summary>
        /// Параметр адреса подключения МЭК 104 (второй).
        /// </summary>
        public Parameter SecondHostParam => GetParameter(ParameterIEC104.SecondHost);

        /// <summary>
        /// Параметр TCP/IP-порта для подключения по МЭК 104.
        /// </summary>
        public Parameter TCPIPPortParam => GetParameter(ParameterIEC104.TCPIPPort);

        /// <summary>
        /// Параметр адреса контроллера в протоколах МЭК 101 и МЭК 104 (ASDU).
        /// </summary>
        public Parameter AddressIECParam => GetParameter(ParameterIEC104.AddressIEC);

        /// <summary>
        /// Параметр номера последовательного порта.
        /// </summary>
        public Parameter SerialPortNumber => GetParameter(ParameterIEC101.SerialPortNumber);

        /// <summary>
        /// Параметр скорости  последовательного порта.
        /// </summary>
        public Parameter BaudRate => GetParameter(ParameterIEC101.BaudRate);

        /// <summary>
        /// Параметр четности, последовательного порта.
        /// </summary>
        public Parameter Parity => GetParameter(ParameterIEC101.Parity);

        #endregion

        /// <summary>
        /// Название протокола КП-агента.
        /// </summary>
        public string TypeProtocolName => TypeProtocolParam.SourceProperty.GetValueDescription();

        /// <summary>
        /// Размер адреса IEC101.
        /// </summary>
        public IEC_AddressSize IEC101AddrSize
        {
            // The stored integer is normalised on read, so an out-of-range value never leaves as a
            // raw number.
            get => _iec101AddrSize.GetValidAddressSize();
            set
            {
                // No change event is raised when the value is unchanged.
                if ((int?)value == _iec101AddrSize) return;

                _iec101AddrSize = (int)value;
                RaisePropertyChanged(nameof(IEC101AddrSize));
            }
        }

        /// <summary>
        /// Обработать применение изменений.
        /// </summary>
        public void OnApplyCommonChanges()
        {
            // A 101 control-point channel takes priority: when one exists, its ASDU wins and a 104
            // channel is never consulted.
            ChannelKP pu_101 = Physical.ChannelsAll.FirstOrDefault(ch => ch is ChannelPU_101);
            if (pu_101 != null && pu_101 is ChannelPU_101 PU_101)
            {
                AddressIECParam.Set(PU_101.ASDU);
                return;
            }

            // Reached only when there is no 101 channel; when neither exists, the address stays as
            // it was.
            ChannelKP pu_104 = Physical.ChannelsAll.FirstOrDefault(ch => ch is ChannelPU_104);
            if (pu_104 != null && pu_104 is ChannelPU_104 PU_104)
            {
                AddressIECParam.Set(PU_104.ASDU);
            }
        }
    }
}
