/*
 * Wraps a stored controller object as a model node. Typed properties read and write its stored
 * values, falling back to defaults. The physical Controller child supplies the name and per-kit
 * connection data, and hot-reserve settings come from a config found through
 * ExtensionsModel.HotReserveAvailable. The constructor hooks change events on the protocol
 * parameter and on the Host, HostMP2 and OpcTag properties, so edits to them pass through
 * RaiseConnectionPropertyChanged. Attaching a controller through Physical's setter registers it,
 * then syncs the object name, loads default interfaces and clamps the protocol type.
 */
using Melnoro.Function.KP;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.Common;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Model.KP
{
	#region AgentController
	public class AgentController : Base
	{
		/// <summary>
		/// Yields the hot-reserve config object, or null when no hot reserve is available.
		/// </summary>
		public IObjectBase Object2 => ExtensionsModel.HotReserveAvailable(this, out HotReserveConfig hotReserveConfig) ?
			hotReserveConfig.ConfigObject : null;

		public ChannelServer Channel => Parent as ChannelServer;
		public Controller Physical
		{
			// Resolved from the children on each read, so it is null until a Controller child
			// exists.
			get { return ExtensionsModel.ChildOfType<Controller>(this); }
			internal set { SetPhysicalDevice(value); }
		}
		/// <summary>
		/// Reads through Physical without a null check, so a physical controller must be attached.
		/// </summary>
		public string NameTypeConnectInfo { get { return Physical.NameTypeConnectInfo; } }
		public IEnumerable<T> InputOutputs<T>()
		{
		    // With no physical controller an empty array is returned, so callers can enumerate
		    // without checking.
		    return Physical?.InputOutputs<T>() ?? new T[0];
		}

		public override string Name
		{
			// Prefers the physical controller's name; without one the name comes from the stored
			// object's type.
			get { return (this.Physical != null) ? this.Physical.Name : ExtensionsInternal.NameType(Object); }
			set
			{
				// A blank or whitespace value keeps the current name. For example, setting "  "
				// rewrites the existing name to Physical and Object and still raises the change
				// notification.
				string name = string.IsNullOrWhiteSpace(value) ? Name : value;
				if (Physical != null) Physical.Name = name;
				Object.Name = name;
				RaiseChangeName();
			}
		}
		public KP_Connect TypeProtocol
		{
			get
			{
			    // Defaults to TcpConnect when the parameter holds no value.
			    return TypeProtocolParam.Get(KP_Connect.TcpConnect);
            }
			set
			{
				TypeProtocolParam.Set(value);
				RaisePropertyChanged("TypeProtocol");
			}
		}
		public KP_EthernetConnectionType ConnectionType
		{
			get
			{
			    // The stored parameter wins when it exists, falling back to None if it holds no
			    // value.
			    if (ConnectionTypeParam != null)
			        return ConnectionTypeParam.Get(KP_EthernetConnectionType.None);
			    // Without the parameter the type is derived: Server for KPR controller types,
			    // Client otherwise.
			    return ExtensionsModel.IsKPRControllerType(this)
			        ? KP_EthernetConnectionType.Server
			        : KP_EthernetConnectionType.Client;
			}
			set
			{
				// The setter does nothing when the parameter does not exist, so the getter keeps
				// returning the derived value.
				if(null==ConnectionTypeParam) return;
				ConnectionTypeParam.Set(value);
				RaisePropertyChanged("ConnectionType");
			}
		}
		public bool UseFileCRC { get { return UseFileCRCProp.Get(false); }}
		public bool UseFileZip { get { return UseFileZipProp.Get(false); } }

		/// <summary>
		/// Any nonzero stored mode counts as true: 2 gives true, while 0 or nothing stored gives
		/// false.
		/// </summary>
		public bool ModeChangeIP { get { return ModeConnectProp.Get(0) != 0; } }
		/// <summary>
		/// Both passwords fall back to "1" when nothing is stored.
		/// </summary>
		public string Password { get { return PasswordProp.Get("1"); } }
		public string PasswordReserve { get { return PasswordReserveProp.Get("1"); } }
		public string Host
		{
			get { return HostProp.Get(string.Empty); }
			set
			{
				HostProp.Set(value);
				RaisePropertyChanged("Host");
			}
		}
		public string HostMP2
		{
			get { return HostMP2Prop.Get(string.Empty); }
			set
			{
				HostMP2Prop.Set(value);
				RaisePropertyChanged("HostMP2");
			}
		}
		public string OpcTag { get { return OpcTagProp.Get(string.Empty);  } }
		public UInt32 AnswerTimeOut
		{
			// Falls back to 15000 when nothing is stored.
			get { return AnswerTimeOutProp.Get(15000u); }
			set
			{
				AnswerTimeOutProp.Set(value);
				RaisePropertyChanged("AnswerTimeOut");
			}
		}

		public string MaskSubnet
		{
			get { return MaskSubnetProp.Get("255.255.255.0"); }
			set
			{
				MaskSubnetProp.Set(value);
				RaisePropertyChanged("MaskSubnet");
			}
		}
		public string MACAddress
		{
			// Getter and setter both strip spaces and upper-case, so "00 1a 2b" is stored and read
			// as "001A2B". Unlike Host, the setter raises no property change.
			get { return MACAddressProp.Get(string.Empty).Replace(" ", string.Empty).ToUpper(); }
			set { MACAddressProp.Set(value.Replace(" ", string.Empty).ToUpper()); }
		}

		/// <summary>
		/// Parameters come from GetParameter and carry Changed events hooked in the constructor,
		/// while the IPropertyBase members below index the stored object directly.
		/// </summary>
		public Parameter TypeProtocolParam
		{
			get { return GetParameter(PropertyType.TYPE_PROTOCOL_KP_EXCH); }
		}
		public Parameter ConnectionTypeParam
		{
			get { return GetParameter(PropertyType.ETHERNET_CONNECTION_TYPE); }
		}
		public IPropertyBase ModeConnectProp
		{
			get { return Object[PropertyType.MODE_CONNECT]; }
		}
		public IPropertyBase UseFileCRCProp
		{
			get { return Object[PropertyType.USE_FILE_CRC]; }
		}
		public IPropertyBase UseFileZipProp
		{
			get { return Object[PropertyType.USE_FILE_ZIP]; }
		}
		public IPropertyBase HostProp
		{
			get { return Object[PropertyType.Host]; }
		}
		public IPropertyBase HostMP2Prop
		{
			get { return Object[PropertyType.HOST_MP2]; }
		}
		public IPropertyBase HotReserveActiveProp
		{
			get { return Object[PropertyType.HOT_RESERVE_ACTIVE]; }
		}
		public IPropertyBase MaskSubnetProp
		{
			get { return Object[PropertyType.MASK_SUBNETS]; }
		}
		public IPropertyBase MACAddressProp
		{
			get { return Object[PropertyType.MACAddress]; }
		}
        public IPropertyBase OpcTagProp
        {
            get { return Object[PropertyType.OPC_TAG_ADDRESS]; }
        }
		#region Параметры реализованы через IPropertyBase
		public IPropertyBase UserNameProp
		{
			get { return Object[PropertyType.UserName]; }
		}
		public IPropertyBase PasswordProp
		{
			get { return Object[PropertyType.PASSWORD]; }
		}
		public IPropertyBase AnswerTimeOutProp
		{
			get { return Object[PropertyType.ANSWER_FREE_TIME]; }
		}
		public IPropertyBase UserNameReserveProp
		{
			get
			{
				// Null when no hot reserve is available; otherwise the username held by the
				// reserve config.
				return ExtensionsModel.HotReserveAvailable(this, out HotReserveConfig hotReserveConfig) ?
					hotReserveConfig.Properties.UserName : null;
			}
		}
		public IPropertyBase PasswordReserveProp
		{
			get
			{
				return ExtensionsModel.HotReserveAvailable(this, out HotReserveConfig hotReserveConfig) ?
					hotReserveConfig.Properties.Password : null;
			}
		}

		#endregion
		public ControllerCommonStatus CommonStatusFrom(KP_HotReserveType reserveType)
		{
			// Picks the reserve or main status object by reserve type. All four are created once
			// in the constructor, so these methods only select among them.
			return reserveType.IsReserveController() ? CommonStatusReserve : CommonStatusMain;
		}
		public HotStandbyCommonStatus HotStandbyStatusFrom(KP_HotReserveType reserveType)
		{
			return reserveType.IsReserveController() ? HotStandbyStatusReserve : HotStandbyStatusMain;
		}
		
		public ControllerCommonStatus CommonStatusMain { get; }
		public ControllerCommonStatus CommonStatusReserve { get; }
		public HotStandbyCommonStatus HotStandbyStatusMain { get; }
		public HotStandbyCommonStatus HotStandbyStatusReserve { get; }

		public bool ThereIsConnectionFor(KitNumber kit)
		{
			// False when there is no physical controller or it has no TMPData, so absence reads as
			// no connection.
			return Physical?.TMPData != null && Physical.TMPData.ThereIsConnectionFor(kit);
		}

		public void SetConnectionAvailabilityFor(KitNumber kit, bool available, DateTime dateTimeAvailability)
		{
			// Does nothing without a physical controller or TMPData.
			Physical?.TMPData?.SaveConnectionAvailabilityFor(kit, available ? ConnectionAvailability.Available : ConnectionAvailability.Unavailable, dateTimeAvailability);
		}

        #region Работа с путями
        public string GetHostFor(KitNumber kit)
        {
            // Only the second kit maps to HostMP2; every other kit value reads Host.
            return kit.IsSecond() ? HostMP2 : Host;
        }
        public void SetHostFor(KitNumber kit, string host)
        {
            // Kit values other than FirstDevice and SecondDevice are ignored, unlike GetHostFor,
            // which falls back to Host.
            switch (kit)
            {
                case KitNumber.FirstDevice:
                    Host = host;
                    break;
                case KitNumber.SecondDevice:
                    HostMP2 = host;
                    break;
            }
        }

        public void ChangeIfNeedContentsHotStandbyPairFor(KitNumber number, string connectionFirstHostName, string connectionSecondHostName)
        {
			try
			{
				if(!ExtensionsModel.HotReserveAvailable(this, out HotReserveConfig hotReserveConfig)) return;
				// For the second kit the swap is skipped when HotReserveSecondNumber is already
				// second or HotReserveNumber is unknown. For any other kit it is skipped when
				// HotReserveNumber is first or unknown.
				var skip = number.IsSecond()
					? hotReserveConfig.HotReserveSecondNumber.IsSecond() || hotReserveConfig.HotReserveNumber.IsUnknown()
					: hotReserveConfig.HotReserveNumber.IsFirst() || hotReserveConfig.HotReserveNumber.IsUnknown();
				if (skip) return;
				// Swaps Host and HostMP2 through a temporary; each setter raises its own property
				// change.
				var host = HostMP2.ToString();
				HostMP2 = Host.ToString();
				Host = host;
			    if(hotReserveConfig!=null)
				  hotReserveConfig.Properties.HotReserveNumber.Set(KitNumber.FirstDevice);  
			    // Exchanges serial numbers: the config takes the controller's serial, and the
			    // controller takes the one the config held for the second device.
			    var serial = hotReserveConfig.SerialNumberSecondDevice;
			    hotReserveConfig.SerialNumberSecondDevice = Physical.SerialNumber.ToString();
			    Physical.SerialNumberParam.Set(serial);
            }
			finally
			{
				// Runs even after an early return or an exception. A stored host that IsSkipIp
				// accepts is replaced by the connection's host name, but only when that name is
				// not one IsSkipIp accepts.
				if (FunctionNetwork.IsSkipIp(Host) && !FunctionNetwork.IsSkipIp(connectionFirstHostName)) Host = connectionFirstHostName;
				if (FunctionNetwork.IsSkipIp(HostMP2) && !FunctionNetwork.IsSkipIp(connectionSecondHostName)) HostMP2 = connectionSecondHostName;
			}
		}
		#endregion

		public override string ToString()
		{
			// Name followed by the runtime type's full name.
			return Name + " " + GetType();
		}
		public override bool CanDelete()
		{
			return true;
		}
		
		protected internal override void RemoveChild(Base model)
		{
			// ChannelKP and Device children are removed through the parent; only those that are
			// controllers are also removed from this node's own children.
			if ((model is ChannelKP) || (model is Device))
			{
				Parent.RemoveChild(model);
				if (ExtensionsModel.IsController(model))
					base.RemoveChild(model);
			}
			else { base.RemoveChild(model); }
		}

		/// <summary>
		/// Adds the controller to Children directly, without RegistrateSimple, the name sync or
		/// default-interface loading; only the protocol clamp runs.
		/// </summary>
		internal void InitPhysicalDevice(Controller controller)
		{
			if (controller == null) return;
			Children.Add(controller);
			UpdateProtocolType();
		}

		private void AfterSetPhysicalDevice()
		{
           // Physical is set by now, so Name returns the controller's name and the stored object
           // takes it.
           if (Object != null) Object.Name = Name;
            Physical?.LoadDefaultInterfaces();
            
            UpdateProtocolType();
		}
		
		private void SetPhysicalDevice(Controller controller)
		{
			if (controller == null) return;
			this.RegistrateSimple<Controller>(controller);
			AfterSetPhysicalDevice();
		}

        private void UpdateProtocolType()
        {
            if (ExtensionsModel.IsMPControllerType(this))
            {
                // For MP controller types, any protocol above TcpConnect in enum order is reset to
                // TcpConnect. The setter then raises the TypeProtocol change and, through the
                // parameter hook, a connection change.
                if (TypeProtocol > KP_Connect.TcpConnect)
                    TypeProtocol = KP_Connect.TcpConnect;
            }
        }
		
		#region Propertyes and Events
		protected void ConnectionProperty_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			RaiseConnectionPropertyChanged(e.Property.Definition.Name, e.Property.Definition.Type);
		}
		/// <summary>
		/// Unlike the property handler, this takes the name from the parameter itself rather than
		/// from its definition.
		/// </summary>
		protected void ConnectionParameter_Changed(object sender, ParameterChangedEventArgs e)
		{
			RaiseConnectionPropertyChanged(e.Property.Name, e.Property.Definition.Type);
		}
		public event System.ComponentModel.PropertyChangedEventHandler ConnectionPropertyChanged;
		/// <summary>
		/// Any connection change except HOST_MP2 clears the first kit's cached availability.
		/// HOST_MP2 and the types 40 and 32 clear the second kit's. Nothing is cleared while
		/// Physical is null.
		/// </summary>
		protected internal void RaiseConnectionPropertyChanged(string name, PropertyType type)
		{
			if (Physical?.TMPData != null)
			{
				if (PropertyType.HOST_MP2 != type) Physical.TMPData.ClearConnectionAvailabilityFor(KitNumber.FirstDevice);
				if (PropertyType.HOST_MP2 == type || PropertyType.DeviceAddress == type || PropertyType.TCPIPPort == type)
					Physical.TMPData.ClearConnectionAvailabilityFor(KitNumber.SecondDevice);
			}
			// Fires after the availability clear and carries only the name, not the property type.
			if (ConnectionPropertyChanged != null) ConnectionPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}
		#endregion

        internal AgentController(ChannelServer channel, IObjectBase agent)
            : base(channel, agent)
        {
            // The four status objects live as long as this node; callers reach them directly or
            // through the From methods.
            CommonStatusMain = new ControllerCommonStatus();
            CommonStatusReserve = new ControllerCommonStatus();
            HotStandbyStatusMain = new HotStandbyCommonStatus();
            HotStandbyStatusReserve = new HotStandbyCommonStatus();
            // Each hook is attached only when the property exists. MaskSubnet, MACAddress,
            // AnswerTimeOut and the passwords are not hooked, so their changes never reach
            // RaiseConnectionPropertyChanged this way.
            if (TypeProtocolParam != null)
                TypeProtocolParam.Changed += ConnectionParameter_Changed;
            if (HostProp != null)
                ((IPropertyBaseEvents)HostProp).Changed += ConnectionProperty_Changed;
            if (HostMP2Prop != null)
                ((IPropertyBaseEvents)HostMP2Prop).Changed += ConnectionProperty_Changed;
            if (OpcTagProp != null)
                ((IPropertyBaseEvents)OpcTagProp).Changed += ConnectionProperty_Changed;
        }
	}
	#endregion AgentController
}
