namespace Melnoro.Model.KP.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Grid;
    using Grid.Logic;
    using IKPBasis.KP;
    using Function.KP;
    using Model.KP.Task.IU;
    using Interfaces;

    /// <summary>
    /// Конфигурация контроллера.
    /// </summary>
    public class ControllerConfig
    {
        #region Fields

        private readonly Controller _controller; // Контроллер

        #endregion

        /// <summary>
        /// Максимальное количество шлюзов по умолчанию.
        /// </summary>
        private int MaxCountDefaultGateway => this._controller.InterfacesLan().Length;

        /// <summary>
        /// Максимальное кол-во шлюзов по интерфейсам.
        /// </summary>
        private int MaxCountGatewayByInterface => this._controller.InterfacesLan().Length;

        #region Constructors

        /// <summary>
        /// Инициализирует конфигурацию контроллера.
        /// </summary>
        /// <param name="controller"> Конфигурируемый контроллер. </param>
        public ControllerConfig(Controller controller)
        {
            // Properties is assigned before the controller field, so nothing may rely on
            // _controller while ControllerConfigProperties is being built; the properties object
            // reads controller.Object once, at construction.
            this.Properties = new ControllerConfigProperties(controller);
            this._controller = controller;
        }

        #endregion

        #region Events

        /// <summary>
        /// Property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets код производителя.
        /// </summary>
        public string FactoryID
        {
            get { return this.Properties.FactoryID.Get(string.Empty); }
            set
            {
                this.Properties.FactoryID.Set(value);
                this.RaisePropertyChanged("FactoryID");
            }
        }

        /// <summary>
        /// Gets or sets код контроллера.
        /// </summary>
        public string CodeID
        {
            get { return this.Properties.CodeID.Get(string.Empty); }
            set
            {
                this.Properties.CodeID.Set(value);
                this.RaisePropertyChanged("CodeID");
            }
        }

        /// <summary>
        /// Gets or sets MD5 prog.os.
        /// </summary>
        public string MD5_PO
        {
            get { return this.Properties.MD5_PO.Get(string.Empty); }
            set
            {
                this.Properties.MD5_PO.Set(value);
                this.RaisePropertyChanged("MD5_PO");
            }
        }

        /// <summary>
        /// Полный путь к файлу sysinit.
        /// </summary>
        public string SysinitFilePath { get; set; }

        /// <summary>
        /// Gets or sets содержимое последовательности команд из sysinit.
        /// </summary>
        public string UserinitCommands
        {
            get { return this.Properties.UserinitCommands.Get(string.Empty); }
            set
            {
                this.Properties.UserinitCommands.Set(value);
                this.RaisePropertyChanged("UserinitCommands");
            }
        }

        /// <summary>
        /// Gets a value indicating whether доступен ли LAN1.
        /// </summary>
        public bool IsLAN1Available
        {
            get
            {
                // Only LAN1 has no platform check; LAN2 and LAN3 also need an MP controller
                // running on Linux.
                return this.Properties?.LAN1() != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether доступен ли LAN2.
        /// </summary>
        public bool IsLAN2Available
        {
            get
            {
                return this._controller.IsMPControllerType() && this._controller.OnLinux() && this.Properties?.LAN2() != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether доступен ли LAN3.
        /// </summary>
        public bool IsLAN3Available
        {
            get
            {
                return this._controller.IsMPControllerType() && this._controller.OnLinux() && this.Properties?.LAN3() != null;
            }
        }

        /// <summary>
        /// Gets or sets mAC адрес LAN1.
        /// </summary>
        public string MACAddress
        {
            get
            {
                // Returns null when LAN1 is absent; spaces are stripped on read, so stored values
                // with spaces still come back compact.
                return this.Properties.LAN1()
                    ?.MACAddress.Replace(" ", string.Empty);
            }

            set
            {
                // Setting is silently ignored without LAN1, and no change notification is raised
                // in that case.
                if (this.Properties.LAN1() == null)
                {
                    return;
                }

                // Unlike the reserve-device setters, a null value is not mapped to empty here and
                // would throw on Replace.
                this.Properties.LAN1().MACAddress = value.Replace(" ", string.Empty).ToUpper();
                this.RaisePropertyChanged("MACAddress");
            }
        }

        /// <summary>
        /// Gets or sets mAC адрес 2 LAN1.
        /// </summary>
        public string MACAddressReserveDevice
        {
            get
            {
                return this.Properties.LAN1()
                    ?.MACAddressMP2.Replace(" ", string.Empty);
            }

            set
            {
                if (this.Properties.LAN1() == null)
                {
                    return;
                }

                // Null is stored as an empty string; any other value loses its spaces and is
                // upper-cased, so "aa bb" becomes "AABB".
                this.Properties.LAN1().MACAddressMP2 = value == null ? string.Empty : value.Replace(" ", string.Empty).ToUpper();
                this.RaisePropertyChanged("MACAddressReserveDevice");
            }
        }

        /// <summary>
        /// Gets or sets mAC адрес LAN2.
        /// </summary>
        public string MACAddress2
        {
            get
            {
                return this.Properties.LAN2()
                    ?.MACAddress.Replace(" ", string.Empty);
            }

            set
            {
                if (this.Properties.LAN2() == null)
                {
                    return;
                }

                this.Properties.LAN2().MACAddress = value.Replace(" ", string.Empty).ToUpper();
                this.RaisePropertyChanged("MACAddress2");
            }
        }

        /// <summary>
        /// Gets or sets mAC адрес 2 резервного устройства LAN2.
        /// </summary>
        public string MACAddress2ReserveDevice
        {
            get
            {
                return this.Properties.LAN2()
                    ?.MACAddressMP2.Replace(" ", string.Empty);
            }

            set
            {
                if (this.Properties.LAN2() == null)
                {
                    return;
                }

                this.Properties.LAN2().MACAddressMP2 = value == null ? string.Empty : value.Replace(" ", string.Empty).ToUpper();
                this.RaisePropertyChanged("MACAddress2ReserveDevice");
            }
        }

        /// <summary>
        /// Gets or sets MAC адрес LAN3.
        /// </summary>
        public string MACAddress3
        {
            get
            {
                return this.Properties.LAN3()
                    ?.MACAddress.Replace(" ", string.Empty);
            }

            set
            {
                if (this.Properties.LAN3() == null)
                {
                    return;
                }

                this.Properties.LAN3().MACAddress = value.Replace(" ", string.Empty).ToUpper();
                this.RaisePropertyChanged("MACAddress3");
            }
        }

        /// <summary>
        /// Gets or sets mAC адрес 2 резервного устройства LAN3.
        /// </summary>
        public string MACAddress3ReserveDevice
        {
            get
            {
                return this.Properties.LAN3()
                    ?.MACAddressMP2.Replace(" ", string.Empty);
            }

            set
            {
                if (this.Properties.LAN3() == null)
                {
                    return;
                }

                this.Properties.LAN3().MACAddressMP2 = value == null ? string.Empty : value.Replace(" ", string.Empty).ToUpper();
                this.RaisePropertyChanged("MACAddress3ReserveDevice");
            }
        }

        /// <summary>
        /// Gets or sets сетевой шлюз.
        /// </summary>
        public string NetGate
        {
            get { return this.Properties.NetGate.Get(string.Empty); }

            set
            {
                this.Properties.NetGate.Set(value);
                this.RaisePropertyChanged("NetGate");
            }
        }

        /// <summary>
        /// Gets or sets значение DHCP LAN1.
        /// </summary>
        public string DhcpName
        {
            get { return this.Properties.DhcpName.Get(string.Empty); }
            set
            {
                this.Properties.DhcpName.Set(value);
                this.RaisePropertyChanged("DhcpName");
            }
        }

        /// <summary>
        /// Gets a value indicating whether видим ли режим резерва.
        /// </summary>
        public bool HotReserveVisible
        {
            get
            {
                // Visibility depends on the property existing on the object, not on its value.
                return this.Properties.HotReserveActive != null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether нужен ли wdt.
        /// </summary>
        public bool NeedWDT
        {
            get { return this.Properties.NeedWDT.Get(false); }
            set
            {
                // The property may be absent for this controller type; writes are then dropped
                // without notification.
                if (this.Properties.NeedWDT == null)
                {
                    return;
                }

                this.Properties.NeedWDT.Set(value);
                this.RaisePropertyChanged("NeedWDT");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether включен ли режим резерва(на подчиненном).
        /// </summary>
        public bool HotReserveActive
        {
            // Get is called on a property that HotReserveVisible shows may be null; the setter
            // guards against that, the getter does not.
            get { return this.Properties.HotReserveActive.Get(false); }

            set
            {
                if (this.Properties.HotReserveActive == null)
                {
                    return;
                }

                this.Properties.HotReserveActive.Set(value);
                this.RaisePropertyChanged("HotReserveActive");
                // The controller is notified as well, so listeners bound to the controller see
                // reserve mode changes.
                this._controller.RaisePropertyChanged("HotReserveActive");
            }
        }

        /// <summary>
        /// Контрольный период переключения контроллера в режиме, ч.
        /// </summary>
        public int ReservePowerTC
        {
            // Default of 24 is used when the property holds no value; the unit is hours per the
            // summary.
            get { return this.Properties.ReservePowerTC.Get(24); }
            set
            {
                this.Properties.ReservePowerTC.Set(value);
                this.RaisePropertyChanged("ReservePowerTC");
            }
        }

        /// <summary>
        /// Интервал записи в файл.
        /// </summary>
        public int WriteOffFileInterval
        {
            get { return this.Properties.WriteOffFileInterval.Get(0); }
            set
            {
                this.Properties.WriteOffFileInterval.Set(value);
                this.RaisePropertyChanged("WriteOffFileInterval");
            }
        }

        /// <summary>
        /// TaskSendTimeout.
        /// </summary>
        public int TaskSendTimeout
        {
            // Defaults apply only on read; nothing is written back until a setter runs.
            get { return this.Properties.TaskSendTimeout.Get(1000); }
            set
            {
                this.Properties.TaskSendTimeout.Set(value);
                this.RaisePropertyChanged("TaskSendTimeout");
            }
        }

        /// <summary>
        /// Разрешает ли преобразование ТУ.
        /// </summary>
        public bool AllowTUDefaultConv
        {
            get { return this.Properties.AllowTUDefaultConv.Get(true); }
            set
            {
                this.Properties.AllowTUDefaultConv.Set(value);
                this.RaisePropertyChanged("AllowTUDefaultConv");
            }
        }

        /// <summary>
        /// Разрешает ли переотправлять не подтвержденные сообщения.
        /// </summary>
        public bool EnableAckQueue
        {
            get { return this.Properties.EnableAckQueue.Get(true); }
            set
            {
                this.Properties.EnableAckQueue.Set(value);
                this.RaisePropertyChanged("EnableAckQueue");
            }
        }

        /// <summary>
        /// Периодичность передачи КТС и ИТС.
        /// </summary>
        public int CTSTSPeriod
        {
            get { return this.Properties.CTSTSPeriod.Get(1000); }
            set
            {
                this.Properties.CTSTSPeriod.Set(value);
                this.RaisePropertyChanged("CTSTSPeriod");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Teplo.Energetic.
        /// </summary>
        public bool TeploEnergetic
        {
            get { return this.Properties.TeploEnergetic.Get(false); }
            set
            {
                this.Properties.TeploEnergetic.Set(value);
                this.RaisePropertyChanged("TeploEnergetic");
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// добавляет устройство считывания времени.
        /// </summary>
        /// <param name="device">Контроллер.</param>
        public IuInputDTS AddIuDTSInput(Device device)
        {
            IObjectBase io_device = device.Object;

            // Finds the definition of the time input task among the relations allowed under the
            // device; FirstRelation returning null would fail on item.Object.
            IObjectRelation item = io_device.FirstRelation(def => IsIuInputDTS(def));

            // CreateObject may return null, in which case the method returns null instead of a
            // wrapper.
            io_device = device.CreateObject(device.Object, item.Object);

            if (io_device != null)
            {
                return new IuInputDTS(device, io_device);
            }

            return null;
        }

        /// <summary>
        /// добавляет устройство распространения времени.
        /// </summary>
        /// <param name="device">Контроллер.</param>
        public IuOutputDTU AddIuOutputDTU(Device device)
        {
            IObjectBase io_device = device.Object;

            IObjectRelation item = io_device.FirstRelation(def => IsIuOutputDTU(def));

            io_device = device.CreateObject(io_device, item.Object);

            if (io_device != null)
            {
                return new IuOutputDTU(device, io_device);
            }

            return null;
        }

        /// <summary>
        /// Удаляет устройство времени.
        /// </summary>
        /// <param name="io_item">Удаляемый объект.</param>
        /// <param name="device">Контроллер.</param>
        /// <returns>Признак удачного завершения.</returns>
        public bool DeleteIuInputDTS(IObjectBase io_item, Device device)
        {
            // Only objects matching the time input definition are removed; anything else is left
            // in place and false is returned.
            if (IsIuInputDTS(io_item.Definition))
            {
                device.RemoveObject(io_item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Удаляет устройство времени.
        /// </summary>
        /// <param name="io_item">Удаляемый объект.</param>
        /// <param name="device">Контроллер.</param>
        /// <returns>Признак удачного завершения.</returns>
        public bool DeleteIuOutputDTU(IObjectBase io_item, Device device)
        {
            if (IsIuOutputDTU(io_item.Definition))
            {
                device.RemoveObject(io_item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Является ли объект считывателем времени.
        /// </summary>
        /// <param name="definition">Объект.</param>
        /// <returns>Признак соответствия.</returns>
        public static bool IsIuInputDTS(IObjectDefinition definition)
        {
            // All three checks must hold: task type, this definition ID and the iu_input_dts
            // subtype.
            return definition.Type == ObjectType.task
                && definition.ID == 200483
                && definition.SubType.ID == ObjectSubtype.iu_input_dts;
        }

        /// <summary>
        /// Является ли объект распространителем времени.
        /// </summary>
        /// <param name="definition">Объект.</param>
        /// <returns>Признак соответствия.</returns>
        public static bool IsIuOutputDTU(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.task
                && definition.ID == 200443
                && definition.SubType.ID == ObjectSubtype.iu_output_dtu;
        }

        /// <summary>
        /// IsMeterTI(definition).
        /// </summary>
        /// <param name="definition">Объект.</param>
        /// <returns>Признак соответствия.</returns>
        public static bool IsMeterTIOutput(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.task
                && definition.ID == 200444
                && definition.SubType.ID == ObjectSubtype.task_meter;
        }

        /// <summary>
        /// IsControlSOEV(Definition definition).
        /// </summary>
        /// <param name="definition">Объект.</param>
        /// <returns>Признак соответствия.</returns>
        public static bool IsControlSOEV(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.task
                && definition.ID == 200446
                && definition.SubType.ID == ObjectSubtype.task_logic;
        }

        /// <summary>
        /// IsActiveKP1(Definition definition).
        /// </summary>
        /// <param name="definition">Объект.</param>
        /// <returns>Признак соответствия.</returns>
        public static bool IsActiveKP1(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.task
                && definition.ID == 200447
                && definition.SubType.ID == ObjectSubtype.task_logic;
        }

        /// <summary>
        /// IsActiveKP2(Definition definition).
        /// </summary>
        /// <param name="definition">Объект.</param>
        /// <returns>Признак соответствия.</returns>
        public static bool IsActiveKP2(IObjectDefinition definition)
        {
            return definition.Type == ObjectType.task
                && definition.ID == 200448
                && definition.SubType.ID == ObjectSubtype.task_logic;
        }

        /// <summary>
        /// Максимальное кол-во всех маршрутов.
        /// </summary>
        /// <returns> Количество маршрутов. </returns>
        public int MaxCountRoutes()
        {
            // The IP settings relation's MaxNumber is the total object limit; the gateway slots
            // are subtracted. Example: MaxNumber 32, two LAN interfaces, gateways by interface
            // supported: 32 - 2*2 = 28 ordinary routes.
            return this._controller.Object.FirstRelation(InterfaceLAN.IsSettingsIp).MaxNumber
                   - (this._controller.SupportGateawaysByInterfaces()
                       ? 2
                       : 1) * this.MaxCountDefaultGateway;
        }

        /// <summary>
        /// Шлюз по умолчанию.
        /// </summary>
        /// <param name="iface">Интерфейс.</param>
        /// <returns>Маршрут.</returns>
        public IpRoute GetNetGateBy(KP_Interface iface)
        {
            IList<IpRoute> defaultGateways = this.GetNetGatesByInterface();

            // Null or empty route lists yield null rather than an empty result.
            if (defaultGateways.IsNullOrEmpty())
            {
                return null;
            }

            return defaultGateways.FirstOrDefault(r => r.Iface == iface);
        }

        /// <summary>
        /// Шлюзы по умолчанию.
        /// </summary>
        /// <returns>Маршруты.</returns>
        public IList<IpRoute> GetNetGatesByInterface()
        {
            IList<IpRoute> routes = this.GetAllRoutesIp();

            // Returns null, not an empty list, when there are no routes; callers must check for
            // null.
            if (routes.IsNullOrEmpty())
            {
                return null;
            }

            // Calling this runs GetAllRoutesIp, which can create and delete route objects on the
            // controller.
            return routes.Where(r => FunctionNetwork.CanIpForGatewayByInterface(r.IPAddress)).ToList();
        }

        /// <summary>
        /// Gets сетевой шлюз.
        /// </summary>
        /// <returns>Маршрут.</returns>
        public IpRoute GetCommonDefaultRoute()
        {
            // Null when there are no routes; otherwise the first default route, which is the LAN1
            // slot because default routes are listed in interface order.
            return this.GetDefaultGatewayRoutes()?.FirstOrDefault();
        }

        /// <summary>
        /// Gets сетевые шлюзы.
        /// </summary>
        /// <returns> Маршруты. </returns>
        public IList<IpRoute> GetDefaultGatewayRoutes()
        {
            IList<IpRoute> routes = this.GetAllRoutesIp();

            if (routes.IsNullOrEmpty())
            {
                return null;
            }

            return routes.Where(r => FunctionNetwork.CanIpForDefaultGateway(r.IPAddress)).ToList();
        }

        /// <summary>
        /// Gets все маршруты.
        /// </summary>
        /// <returns> Маршруты. </returns>
        public IList<IpRoute> GetAllRoutesIp()
        {
            // Fetching routes is not read-only: missing gateway routes are created and surplus
            // routes are deleted from the controller.
            int maxRoutes = this.MaxCountRoutes();

            List<IpRoute> defaultRoutes = new List<IpRoute>();

            // Локальная функция добавления маршрута.
            IpRoute AddRouteIfNeed(
                List<IpRoute> totalRoutes,
                KP_Interface iface,
                RouteType routeType)
            {
                // Prefer a route of the right kind already bound to this interface.
                IpRoute found = totalRoutes.FirstOrDefault(r => FunctionNetwork.CanIpFor(routeType, r.IPAddress) && r.Iface == iface);

                if (found == null)
                {
                    // Otherwise reuse a route of that kind whose interface is not in the control
                    // group, rebinding it to this interface.
                    found = totalRoutes.FirstOrDefault(r => FunctionNetwork.CanIpFor(routeType, r.IPAddress) && r.Iface.Group() != KP_InterfaceGroup.control);

                    if (found != null)
                    {
                        found.Iface = iface;
                    }
                    else
                    {
                        // If none can be reused, a new route object is created with the default
                        // gateway address.
                        found = this.AddRoute(FunctionNetwork.GetRoute(routeType), FunctionNetwork.DefaultGateway, iface);
                    }
                }

                // Removed from the working list so the later filter steps and the deletion pass
                // never touch a reserved route.
                totalRoutes.Remove(found);
                return found;
            }

            // Локальная функция фильтрации маршрутов.
            void FilterRoute(List<IpRoute> outRoutes, List<IpRoute> inRoutes, Func<IpRoute, bool> filter)
            {
                // Iterates over a copy because matching routes are removed from inRoutes inside
                // the loop.
                foreach (IpRoute r in inRoutes.ToArray())
                {
                    // The filter names routes to skip in this step; a route is moved only when the
                    // filter is false.
                    if (!defaultRoutes.Contains(r) && !filter(r))
                    {
                        // Stops once the ordinary route limit is reached; routes left in inRoutes
                        // are deleted afterwards.
                        if (outRoutes.Count >= maxRoutes)
                        {
                            break;
                        }

                        outRoutes.Add(r);
                        inRoutes.Remove(r);
                    }
                }
            }

            // Получение всех маршрутов контроллера.
            List<IpRoute> allroutes = this._controller.Object.Links.Where(
                    o =>
                    InterfaceLAN.IsSettingsIp(o.To.Definition) && o.Relation == Relation.main)
                .Select(
                    alias => new IpRoute(alias.To)).ToList();

            List<IpRoute> result;

            // Gateway-by-interface routes are reserved before default routes, so they take
            // matching existing routes first.
            if (this._controller.SupportGateawaysByInterfaces())
            {
                // Добавление шлюзов по интерфейсам, если их нет.
                for (int i = 0; i < this.MaxCountGatewayByInterface; i++)
                {
                    // KP_Interface.LAN1 + i relies on the LAN interface values being consecutive
                    // in the enum.
                    defaultRoutes.Add(AddRouteIfNeed(allroutes, KP_Interface.LAN1 + i, RouteType.Gateway));
                }
            }

            // Добавление шлюзов по умолчанию, если его нет.
            for (int i = 0; i < this.MaxCountDefaultGateway; i++)
            {
                defaultRoutes.Add(AddRouteIfNeed(allroutes, KP_Interface.LAN1 + i, RouteType.Default));
            }

            // The three passes set priority under the limit: unbound routes first, then those with
            // non-skipped addresses, then those with an address filled in.
            result = new List<IpRoute>();

            // 1-й шаг. Перемещение маршрутов без привязки к интерфейсу.
            FilterRoute(result, allroutes, route => route.Iface != KP_Interface.none);

            // 2-й шаг. Перемещение маршрутов с непропускаемыми адресами.
            FilterRoute(result, allroutes, route => FunctionNetwork.IsSkipIp(route.IPAddress));

            // 3-й шаг. Перемещение маршрутов с заполненным адресом.
            FilterRoute(result, allroutes, route => string.IsNullOrWhiteSpace(route.IPAddress));

            // Удаление всех лишних маршрутов.
            foreach (IpRoute r in allroutes)
            {
                // Whatever is still in allroutes did not fit or was never chosen and is deleted
                // from the controller model.
                this._controller.RemoveObject(r.Object);
            }

            // Результат.
            return defaultRoutes.Concat(result).ToList();
        }

        #endregion

        #region Методы добавления/удаления маршрутов

        /// <summary>
        /// Добавляет маршрут.
        /// </summary>
        /// <param name="net"> net. </param>
        /// <param name="gate"> gate. </param>
        /// <param name="iface"> iface. </param>
        /// <returns> IObjectBase. </returns>
        public IpRoute AddRoute(string net, string gate, KP_Interface iface = KP_Interface.none)
        {
            IObjectBase io_controller = this._controller.Object;

            if (io_controller == null)
            {
                return null;
            }

            // The new object is created from the first IP settings relation of the controller;
            // without one, .Object would fail.
            io_controller = this._controller.CreateObject(io_controller, io_controller.FirstRelation(InterfaceLAN.IsSettingsIp).Object);

            if (io_controller != null)
            {
                return new IpRoute(io_controller)
                {
                    IPAddress = net,
                    Gateway = gate,
                    Iface = iface
                };
            }

            return null;
        }

        /// <summary>
        /// RemoveRoute(IObjectBase setup).
        /// </summary>
        /// <param name="setup"> setup. </param>
        /// <returns> Признак удаления. </returns>
        public bool RemoveRoute(IObjectBase setup)
        {
            // Only IP settings objects are removed; for anything else false is returned.
            if (InterfaceLAN.IsSettingsIp(setup.Definition))
            {
                this._controller.RemoveObject(setup);
                return true;
            }

            IpRoute local = new IpRoute(setup) { Gateway = string.Empty };
            return false;
        }

        /// <summary>
        /// Инициализация маршрутов.
        /// </summary>
        public void InitRoutes()
        {
            IObjectBase object_controller = this._controller.Object;

            if (object_controller != null)
            {
                // The links are copied to an array first because removing objects changes the
                // Links collection being enumerated.
                foreach (ILinkBase link in (from alias in object_controller.Links
                                            where InterfaceLAN.IsSettingsIp(alias.To.Definition) && alias.Relation == Relation.main
                                            select alias).ToArray())
                {
                    this._controller.RemoveObject(link.To);
                }
            }
        }

        private IObjectBase HotReserveObject
        {
            get
            {
                return this._controller.Object.Child(o => o.CheckTag(TagID.kp_atribute_struct_reserve));
            }
        }

        #endregion

        #region Свойства конфигурации контроллера

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        public ControllerConfigProperties Properties { get; private set; }

        #endregion

        #region Implementation

        /// <summary>
        /// RaisePropertyChanged(string name).
        /// </summary>
        /// <param name="name"> Имя свойства. </param>
        protected internal void RaisePropertyChanged(string name)
        {
            // The handler is copied to a local so an unsubscribe between the check and the call
            // cannot cause a null call.
            PropertyChangedEventHandler onPropertyChanged = this.PropertyChanged;
            if (onPropertyChanged != null)
            {
                onPropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
