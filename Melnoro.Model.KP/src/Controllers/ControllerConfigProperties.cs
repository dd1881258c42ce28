namespace Melnoro.Model.KP.Controllers
{
    using System.Linq;
    using Grid;

    /// <summary>
    /// Параметры конфигурации контроллера.
    /// </summary>
    public class ControllerConfigProperties
    {
        #region Fields

        private readonly IObjectBase _object; // Объект кп
        private readonly Controller _controller; // Контроллер

        #endregion

        #region Constructors

        /// <summary>
        /// Инициализирует свойства класса конфигурации контроллера.
        /// </summary>
        /// <param name="controller">Контроллер.</param>
        public ControllerConfigProperties(Controller controller)
        {
            this._controller = controller;
            // The object is captured once here; if the controller's Object is replaced later,
            // these properties still read the old one.
            this._object = controller.Object;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets объект модификации.
        /// </summary>
        public IPropertyBase Modification
        {
            get
            {
                // Taken from the controller's modification on each read rather than from the
                // captured object.
                return this._controller.Modification.SourceProperty;
            }
        }

        /// <summary>
        /// Gets контрольный период переключения.
        /// </summary>
        public IPropertyBase ReservePowerTC
        {
            get
            {
                return this._object[PropertyType.reserve_power_tc];
            }
        }

        /// <summary>
        /// Gets пароль контроллера.
        /// </summary>
        public IPropertyBase Password
        {
            get
            {
                return this._object[PropertyType.password_cp];
            }
        }

        /// <summary>
        /// Gets MAC адрес 1 сетевого интерфейса.
        /// </summary>
        public IPropertyBase MACAddress
        {
            get
            {
                // Null when there is no LAN1 interface.
                return this.LAN1()?.MACAddressProperty;
            }
        }

        /// <summary>
        /// Gets IP адрес маршрутизатора по умолчанию.
        /// </summary>
        public IPropertyBase NetGate
        {
            get
            {
                return this._object[PropertyType.net_gateway];
            }
        }

        /// <summary>
        /// Gets режим резерва.
        /// </summary>
        public IPropertyBase ModeReserve
        {
            get
            {
                // Reads hot_reserve_2460, a different property from hot_reserve_active used by
                // HotReserveActive.
                return this._object[PropertyType.hot_reserve_2460];
            }
        }

        /// <summary>
        /// Gets код производителя КП.
        /// </summary>
        public IPropertyBase FactoryID
        {
            get
            {
                return this._object[PropertyType.factory_id];
            }
        }

        /// <summary>
        /// Gets код КП.
        /// </summary>
        public IPropertyBase CodeID
        {
            get
            {
                return this._object[PropertyType.code_id];
            }
        }

        /// <summary>
        /// Gets контрольная сумма программы.
        /// </summary>
        public IPropertyBase MD5_PO
        {
            get
            {
                return this._object[PropertyType.sumprog];
            }
        }

        /// <summary>
        /// Gets серийный номер.
        /// </summary>
        public IPropertyBase SerialNumber
        {
            get
            {
                return this._object[PropertyType.kp_serialno];
            }
        }

        /// <summary>
        /// Gets программа userinit.
        /// </summary>
        public IPropertyBase UserinitCommands
        {
            get
            {
                return this._object[PropertyType.userinit_file];
            }
        }

        /// <summary>
        /// Gets a value indicating whether нужен ли wdt.
        /// </summary>
        public IPropertyBase NeedWDT
        {
            get
            {
                return this._object[PropertyType.NeedWDT];
            }
        }

        /// <summary>
        /// Gets значение того,что контроллер в режиме резерва.
        /// </summary>
        public IPropertyBase HotReserveActive
        {
            get
            {
                return this._object[PropertyType.HOT_RESERVE_ACTIVE];
            }
        }

        /// <summary>
        /// Gets запись в файл.
        /// </summary>
        public IPropertyBase WriteOffFileInterval
        {
            get
            {
                return this._object[PropertyType.write_offline_in_file];
            }
        }

        /// <summary>
        /// Gets интервал ожидания обновлений.
        /// </summary>
        public IPropertyBase TaskSendTimeout
        {
            get
            {
                return this._object[PropertyType.task_send_timeout];
            }
        }

        /// <summary>
        /// Gets флаг преобразования ТУ в широковещательной рассылке.
        /// </summary>
        public IPropertyBase AllowTUDefaultConv
        {
            get
            {
                return this._object[PropertyType.all_tu_default_conv];
            }
        }

        /// <summary>
        /// Gets разрешает ли переотправлять не подтвержденные сообщения.
        /// </summary>
        public IPropertyBase EnableAckQueue
        {
            get
            {
                return this._object[PropertyType.EnableAckQueue];
            }
        }

        /// <summary>
        /// Gets имя интерфейса LAN1.
        /// </summary>
        public IPropertyBase DhcpName
        {
            get
            {
                // Same property as DhcpNameLAN1; both names read dhcp_name.
                return this._object[PropertyType.dhcp_name];
            }
        }

        /// <summary>
        /// Gets имя интерфейса LAN1.
        /// </summary>
        public IPropertyBase DhcpNameLAN1
        {
            get
            {
                return this._object[PropertyType.dhcp_name];
            }
        }

        /// <summary>
        /// Gets имя интерфейса LAN2.
        /// </summary>
        public IPropertyBase DhcpNameLAN2
        {
            get
            {
                return this._object[PropertyType.dhcp_name2];
            }
        }

        /// <summary>
        /// Gets имя интерфейса LAN3.
        /// </summary>
        public IPropertyBase DhcpNameLAN3
        {
            get
            {
                return this._object[PropertyType.dhcp_name3];
            }
        }

        /// <summary>
        /// Gets режим работы сетевого интерфейса.
        /// </summary>
        public IPropertyBase NetworkInterfaceOperatingMode
        {
            get
            {
                return this._object[PropertyType.NetworkInterfaceOperatingMode];
            }
        }

        /// <summary>
        /// Gets идентификатор кольца.
        /// </summary>
        public IPropertyBase RingId
        {
            get
            {
                return this._object[PropertyType.RingId];
            }
        }

        /// <summary>
        /// Gets период посылки адресов.
        /// </summary>
        public IPropertyBase MulticastPeriod
        {
            get
            {
                return this._object[PropertyType.MulticastPeriod];
            }
        }

        /// <summary>
        /// Gets режим приема данных с порта.
        /// </summary>
        public IPropertyBase PortReadMode
        {
            get
            {
                return this._object[PropertyType.PortReadMode];
            }
        }

        /// <summary>
        /// Gets периодичность передачи КТС и ИТС.
        /// </summary>
        public IPropertyBase CTSTSPeriod
        {
            get
            {
                return this._object[PropertyType.cts_ts_period];
            }
        }

        /// <summary>
        /// Gets значение того, нужно отправлять опрос Телоэнергетик.
        /// </summary>
        public IPropertyBase TeploEnergetic
        {
            get
            {
                return this._object[PropertyType.Teploenergetic];
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Настройки интерфейса LAN1.
        /// </summary>
        /// <returns>Настройки интерфейса</returns>
        protected internal Interfaces.InterfaceLAN LAN1()
        {
            // Each LAN lookup scans the controller's interfaces; LAN1 matches KP_Interface.LAN1
            // and returns null when absent.
            return !this._controller.InterfacesLan().Any()
                ? null
                : this._controller.InterfacesLan().FirstOrDefault(i => i.SelectInterface == IKPBasis.KP.KP_Interface.LAN1);
        }

        /// <summary>
        /// Настройки интерфейса LAN2.
        /// </summary>
        /// <returns>Настройки интерфейса</returns>
        protected internal Interfaces.InterfaceLAN LAN2()
        {
            return !this._controller.InterfacesLan().Any()
                ? null
                : this._controller.InterfacesLan()
                    .FirstOrDefault(i => i.SelectInterface == IKPBasis.KP.KP_Interface.LAN2);
        }

        /// <summary>
        /// Настройки интерфейса LAN3.
        /// </summary>
        /// <returns>Настройки интерфейса</returns>
        protected internal Interfaces.InterfaceLAN LAN3()
        {
            return !this._controller.InterfacesLan().Any()
                ? null
                : this._controller.InterfacesLan()
                    .FirstOrDefault(i => i.SelectInterface == IKPBasis.KP.KP_Interface.LAN3);
        }

        #endregion
    }
}
