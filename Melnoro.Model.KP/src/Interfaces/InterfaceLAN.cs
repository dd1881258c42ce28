namespace Melnoro.Model.KP.Interfaces
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Grid;
	using Grid.Logic;

	using Melnoro.IKPBasis;
	using Melnoro.IKPBasis.Interfaces.Network;
	using Melnoro.IKPBasis.KP;
	using Melnoro.Function.KP;

    /// <summary>
    /// Схема LAN соединения определная в контроллере.
    /// </summary>
    public class InterfaceLAN : InterfaceKP
    {
        #region Fields

        /// <summary>
        /// Объект контроллера.
        /// </summary>
        private readonly Controller _controller;

	    #endregion // Fields
		// ----------------------------------------------------------

		#region Ctor

		internal InterfaceLAN(Controller controller, KP_Interface ident)
            : base(controller, ident)
        {
            // The controller reference is kept before NameConst runs, so later members can reach
            // the controller's config.
            _controller = controller;
            Object.Name = NameConst();

			// A DHCP name is copied in from the controller config only when the interface's own
			// name is still empty, so a name already stored on the interface always wins.
			if (IsValidDhcpNameFromController && (DhcpNameProperty.Get(string.Empty).IsNullOrEmpty() && !_controller.Config.DhcpName.IsNullOrEmpty()))
	            DhcpNameProperty.Set(_controller.Config.DhcpName);
		}
        #endregion // Ctor
		// =================================================================

        #region Props

		public override string Name
        {
            get { return NameConst(); }
            // The name is always derived from the controller group, so assignments are ignored on
            // purpose.
            set { }
        }

        /// <summary>
        /// Возвращает порядковый номер в схеме LAN соединения.
        /// </summary>
        /// <returns>Порядковый номер в схеме LAN соединения.</returns>
        public Int32 Number()
        {
            return SelectInterface.Number();
        }

        /// <summary>
        /// Возвращает состояние горячего резерва в контроллере.
        /// </summary>
        /// <returns>True - состояние горячего резерва в контроллере, иначе False.</returns>
        public Boolean HotReserve
        {
            get { return _controller.HotReserveActive; }
        }

        public IPropertyBase ModeReserve
        {
            get { return _controller?.Config?.Properties?.ModeReserve; }
        }

        /// <summary>
        /// Возвращает или задает состояние активности схемы LAN соединения.
        /// </summary>
        public Boolean Activity
        {
            get { return ActivityProperty.Get(defaultValue: true); }
            set { ActivityProperty.Set(value); SetPropertiesChangedEvent(); }
        }

		public Boolean ActivityMP2
		{
			get { return ActivityMP2Property.Get(defaultValue: true); }
			set { ActivityMP2Property.Set(value); SetPropertiesChangedEvent(); }
		}

		/// <summary>
		/// Возвращает свойство "Состояние активности схемы LAN соединения".
		/// </summary>
		public IPropertyBase ActivityProperty
        {
            get { return Object[PropertyType.ActivityInterface]; }
        }

		public IPropertyBase ActivityMP2Property
		{
			// The second set lives in a child tagged MP2, so this and the other MP2 properties are
			// null when that child does not exist.
			get { return HotReserveObject?[PropertyType.ActivityInterface]; }
		}

		/// <summary>
		/// Возвращает или задает MAC адрес LAN соединения.
		/// </summary>
		public String MACAddress
        {
            // Reading an unset MAC falls back to a single space, unlike the MP2 MAC, which falls
            // back to an empty string.
            get { return MACAddressProperty.Get(" ").ToUpper(); }
            set { MACAddressProperty.Set(value); SetPropertiesChangedEvent(); }
        }

		public IPropertyBase MACAddressProperty
        {
            get { return Object[PropertyType.LAN__MAC]; }
        }

		public String MACAddressMP2
		{
			get { return MACAddressMP2Property.Get(String.Empty).ToUpper(); }
			set { MACAddressMP2Property.Set(value); SetPropertiesChangedEvent(); }
		}

		public IPropertyBase MACAddressMP2Property
		{
			get { return HotReserveObject?[PropertyType.LAN__MAC]; }
		}
		#endregion // Props
		// =================================================================

		#region Main IP

		/// <summary>
		/// Получить главный адрес интерфейса
		/// </summary>
		public IpConfig GetMainIpConfig(KitNumber kit)
		{
			var ips = GetAllConfigIp(kit);

			// The first address in id order is the main one, and the rest are treated as
			// additional.
			return ips.IsNullOrEmpty()
					? null
					: ips.First();
		}

		/// <summary>
		/// Получить дополнительные адреса интерфейса
		/// </summary>
		public IList<IpConfig> GetAdditionalConfigIp(KitNumber kit)
		{
			var additionalIps = new List<IpConfig>();

			var ips = GetAllConfigIp(kit);

			// Index 0 is skipped because it is the main address returned by GetMainIpConfig.
			if (!ips.IsNullOrEmpty())
				for (var i = 1; i < ips.Count; i++)
					additionalIps.Add(ips[i]);

			return additionalIps;
		}

		/// <summary>
		/// Получить все для дефолтного адреса макета и IP адреса оборудавания на интерфейсах
		/// </summary>
		public IEnumerable<String> GetAllIPAddresses(KitNumber kit, Boolean withDefaultIPAddress = true)
		{
			var ips = new List<String>();

			if (withDefaultIPAddress)
			{
				// The interface's default address comes first so callers see it ahead of the
				// configured ones.
				var defaultIp = FunctionNetwork.DefaultIPBy(this.SelectInterface);
				if (!String.IsNullOrWhiteSpace(defaultIp))
					ips.Add(defaultIp);
			}

			var configs = GetAllConfigIp(kit);
			if (!configs.IsNullOrEmpty())
			{
				foreach (var config in configs)
				{
					ips.Add(config.IpAddressOnly);
				}
			}

			return ips;
		}

		/// <summary>
		/// Получить все дополнительные адреса
		/// </summary>
		public IList<IpConfig> GetAllConfigIp(KitNumber kit)
		{
			var maxCountIps = MaxCountIp();
			var ips = new List<IIPConfig>();
			// The Second kit reads the hot-standby child, and any other kit reads the interface
			// object itself.
			var target = (kit == KitNumber.SecondDevice) ? HotReserveObject : Object;

			if (target == null)
			{
				return ips.Select(ip => ip as IpConfig).ToList();
			}


			// Only Include links to settings objects of sub-type 500 count as IP entries.
			var alliases = target.Links.Where(
				o => IsSettingsIp(definition: o.To.Definition) && o.Relation == Relation.Include);

			// нет адресов
			if (alliases.IsNullOrEmpty())
			{
				return ips.Select(ip => ip as IpConfig).ToList();
			}

			// Links are ordered by Id so the main address stays stable between calls.
			var find = alliases.OrderBy(l => l.Id).Select(@alias => new IpConfig(@alias.To)).
										ToList<IIPConfig>();


			// FilterHost is called three times with looser predicates each time, so the order of
			// the passes decides which hosts fill the list first, up to maxCountIps.
			FunctionNetwork.FilterHost(ips, find, maxCountIps, (host) => FunctionNetwork.IsSkipIp(host) || FunctionNetwork.IsHotReserveIp(host));

			// без адреса вконце
			FunctionNetwork.FilterHost(ips, find, maxCountIps, FunctionNetwork.IsSkipIp);

			// пропуск адресов
			FunctionNetwork.FilterHost(ips, find, maxCountIps, (host) => false);
			// Missing slots are padded with new empty hosts, so a non-null target always yields
			// exactly maxCountIps entries. Calling this getter can therefore create objects.
			for (Int32 i = ips.Count; i < maxCountIps; i++)
			{
				ips.Add(IntAddHost(kit, ""));
			}

			// Hosts still left in find were not taken by any pass and are deleted from the model,
			// so reading the list also prunes surplus entries.
			foreach (var findHost in find.Select(ip => ip as IpConfig).ToList())
			{
				RemoveObject(findHost.Object);
			}

			return ips.Select(ip => ip as IpConfig).ToList();
		}

		/// <summary>
		/// Максимально допустимое количество ip для LAN-интерфейсов текущего контроллера
		/// </summary>
		public Int32 MaxCountIp()
		{
			// The limit comes from the MaxNumber of the first settings-IP relation, so it is the
			// same for both kits.
			return Object.FirstRelation(IsSettingsIp).MaxNumber;
		}
		#endregion

		#region Add/Remove/GetIP

		/// <summary>
		/// Добавляет дополнительный IP к интерфейсу.
		/// </summary>
		/// <param name="kit"></param>
		/// <param name="ipAddress">IP адрес.</param>
		public IpConfig AddIP(KitNumber kit, String ipAddress)
		{
			var ipAddr = FunctionNetwork.GetOnlyIpAddress(ipAddress: ipAddress);

			// Matching is done on the bare address. A repeated address only updates the stored
			// value, for example its suffix, and does not add a second entry.
			var existingIpConfig = GetAllConfigIp(kit: kit).FirstOrDefault(a => a.IpAddressOnly == ipAddr);
			if (existingIpConfig != null)
			{
				existingIpConfig.IPAddress = ipAddress;
				return existingIpConfig;
			}

			return IntAddHost(kit, ipAddress);
		}

		/// <summary>
		/// Удаляет дополнительный IP с интерфейса.
		/// </summary>
		public void RemoveIpObject(IObjectBase setup)
		{
			// Objects that are not IP settings are ignored quietly.
			if (!IsSettingsIp(setup.Definition)) return;

			RemoveObject(setup);
		}

		/// <summary>
		/// Удалить все IP адреса
		/// </summary>
		public void RemoveAllHosts(KitNumber kit)
		{
			IObjectBase target = (kit == KitNumber.SecondDevice) ? HotReserveObject : Object;

			if (target == null) return;


			// ToArray takes a snapshot first, because RemoveObject changes target.Links during the
			// loop.
			foreach (var @alias in target.Links.Where(
				(o) => IsSettingsIp(o.To.Definition)
					   && o.Relation == Relation.Include).ToArray())
			{
				RemoveObject(@alias.To);
			}
		}

		public string GetFirstFullIPAddressFor(KitNumber kit)
		{
			var loggerIpConfigs = GetAllConfigIp(kit).Where(o=>o.IpAddressOnly != "0.0.0.0");
			var loggerIpConfigsFirst = loggerIpConfigs.FirstOrDefault();
			if (loggerIpConfigsFirst == null) return "";
			return loggerIpConfigsFirst.IPAddress;
		}
		#endregion

		#region Отладочные параметры

		/// <summary>
		/// Получить все ip адреса которые есть
		/// </summary>
		public String[] IPAddress
		{
			get { return GetAllConfigIp(KitNumber.FirstDevice).Where(o => o.IpAddressOnly != "0.0.0.0").Select(sets => sets.IpAddressOnly).ToArray(); }
		}

		/// <summary>
		/// Получить все ip адреса которые есть
		/// </summary>
		public String[] IPAddressMP2
		{
			get { return GetAllConfigIp(KitNumber.SecondDevice).Where(o => o.IpAddressOnly != "0.0.0.0").Select(sets => sets.IpAddressOnly).ToArray(); }
		}

		#endregion

		#region DHCP


		   public IPropertyBase DhcpProperty
		{
			get { return Object[PropertyType.AutomaticTcpSettings]; }
		}

		public IPropertyBase DhcpMP2Property
		{
			get { return HotReserveObject?[PropertyType.AutomaticTcpSettings]; }
		}

		public IPropertyBase DhcpNameProperty
		{
			get { return Object[PropertyType.DhcpProcessingNameNetwork]; }
		}

		public IPropertyBase DhcpNameMP2Property
		{
			get { return HotReserveObject?[PropertyType.DhcpProcessingNameNetwork]; }
		}

		public IObjectBase ObjectBy(KitNumber kit)
		{
			return kit.IsSecond() ? HotReserveObject : Object;
		}

		private IObjectBase HotReserveObject
		{
			get
			{
				return this.Object.Child(o => o.CheckTag(TagID.MP2));
			}
		}

		/// <returns>Состояние для кнопи заведения динамического IP на LAN посреднином реальной схемы КП.</returns>
		public Boolean IsActiveDHCPFor(KitNumber kit)
		{
			return kit.IsSecond() ? DhcpActiveMP2 : DhcpActive;
		}

		/// <returns>Состояние для кнопи заведения динамического IP на LAN посреднином реальной схемы КП.</returns>
		public Boolean DhcpActive
		{
			get
			{
				return DhcpProperty.Get(defaultValue: false);
			}
			set
			{
				DhcpProperty.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		public Boolean DhcpActiveMP2
		{
			get
			{
				return DhcpMP2Property.Get(defaultValue: false);
			}
			set
			{
				DhcpMP2Property.Set(value);
				SetPropertiesChangedEvent();
			}
		}

		private Boolean IsValidDhcpNameFromController
		{
			get
			{
				// The controller-level DHCP name is shared only by the CAN_I41_2 interface and
				// only when the controller config defines that property.
				return SelectInterface == KP_Interface.CAN_I41_2
						&& _controller.Config.Properties.DhcpName != null;
			}
		}

		/// <returns>Состояние для кнопи заведения динамического IP на LAN посреднином реальной схемы КП.</returns>
		public String DhcpName
		{
			get
			{
				if (DhcpNameProperty == null)
				{
					// Without its own property the interface falls back to the controller's name,
					// or to an empty string if it does not share that name.
					return IsValidDhcpNameFromController
							? _controller.Config.DhcpName
							: String.Empty;
				}

				return DhcpNameProperty.Get(String.Empty);
			}
			set
			{
				DhcpNameProperty.Set(value);
				SetPropertiesChangedEvent();

				// Writes are mirrored to the controller config so the shared name stays in sync
				// with it.
				if (IsValidDhcpNameFromController)
					_controller.Config.DhcpName = value;
			}
		}

		/// <returns>Состояние для кнопи заведения динамического IP на LAN посреднином реальной схемы КП.</returns>
		public String DhcpNameMP2
		{
			get
			{
				return DhcpNameMP2Property.Get(String.Empty);
			}
			set
			{
				DhcpNameMP2Property.Set(value);
				SetPropertiesChangedEvent();
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Добавляет хост в систему.
		/// </summary>
		/// <param name="kit"> 1, 2 - резерв</param>
		/// <param name="host">Ip адрес.</param>
		private IpConfig IntAddHost(KitNumber kit, String host)
		{
			var target = (kit == KitNumber.SecondDevice) ? HotReserveObject : Object;
			var relation = target?.FirstRelation(IsSettingsIp);

			// Returns null when the kit's object is missing or no settings-IP relation is defined.
			if (target == null || relation?.Object == null)
				return null;

			target = CreateObject(owner:target, objectDefinition:relation.Object);

			if (target != null)
				return new IpConfig(ip:target) { IPAddress = host };

			return null;
		}

		/// <summary>
		/// Возвращает наименование интерфейса в зависимости от группы контроллера.
		/// </summary>
		private String NameConst()
		{
			var group = ExtensionsKP.GroupOnly(this.Controller.ModificationType);
			var isKpr = ExtensionsModel.IsKPRControllerType(this.Controller);

			// Only MP or KPR controllers that are not KPR keep the definition name. All
			// others show "LAN".
			if ((group != KP_Group.MP && group != KP_Group.KPR) || isKpr)
				return "LAN";

			return Object.Definition.Name;
		}
		#endregion // Private Methods
		// ================================================================

		internal static Boolean IsSettingsIp(IObjectDefinition definition)
		{
			return definition != null
				   && definition.Type == ObjectType.Settings
				   && definition.SubType != null && (Int32)definition.SubType.ID == 500;
		}

		internal static Boolean IsSettingsRoute(IObjectDefinition definition)
		{
			return definition.ID == 200052;
		}
	}
}
