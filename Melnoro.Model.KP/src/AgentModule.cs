/*
 * Device agents that compute their display names instead of storing them. A module's name comes
 * from its device when present, else from its type name and Number, and its view name adds the
 * device address. The controller module prefixes a given extended name to its definition name. The
 * panel and radio clock use fixed resource names.
 */
using Grid;
using Grid.Logic;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services;
using Melnoro.Model.KP.Interfaces;

namespace Melnoro.Model.KP
{
	#region AgentModule
	public class AgentModule : AgentDevice
	{
		public override string Name
		{
			get { return (this.Device != null) ? this.Device.Name : FnController.NameDeviceWithNumber(ExtensionsInternal.NameType(Object), Number); }
			// Ignored, since the name is always computed.
			set { }
		}

		public override string NameView
		{
			get { return FnController.NameDevice(Name, DeviceAddress); }
			set { }
		}

		internal AgentModule(InterfaceKP interfaceKP, IObjectBase agent) : base(interfaceKP, agent) { }


	}
	#endregion AgentModule

    #region AgentModuleController
    public class AgentModuleController : AgentModule
    {
        private readonly string _extendedName;

        public override string NameView
        {
            get { return _extendedName+" "+Object.Definition.Name; }
            // Passes to AgentModule's setter, which ignores the value, so the view name stays
            // computed.
            set { base.NameView = value; }
        }

        public AgentModuleController(InterfaceKP interfaceKP, IObjectBase agent, string extendedName)
            : base(interfaceKP, agent)
        { _extendedName = extendedName; }
    }
    #endregion

    #region AgentPanelOperator
	public class AgentPanelOperator : AgentDevice
	{
		public override string NameView
		{
			get { return Name; }
			set { }
		}

		public override string Name
		{
			get { return Melnoro.Strings.Properties.Resources.NameDeviceLCD; }
			// The incoming value is ignored; the channel is renamed to the fixed resource name
			// instead.
			set { if (Channel != null) Channel.Name = Name; }
		}

		public Channels.ChannelLCD ChannelLCD
		{
			get { return Channel as Channels.ChannelLCD; }
		}

		internal AgentPanelOperator(InterfaceKP interfaceKP, IObjectBase agent) : base(interfaceKP, agent) { }
	}
	#endregion AgentPanelOperator

    #region AgentRadioClock
	public class AgentRadioClock : AgentDevice
	{
		public override string NameView
		{
			get { return Name; }
			set { }
		}

		public override string Name
		{
			get { return Melnoro.Strings.Properties.Resources.NameDeviceRCH; }
			set { if (Channel != null) Channel.Name = Name; }
		}

		public Channels.ChannelRCH ChannelRch
		{
			get { return Channel as Channels.ChannelRCH; }
		}

		public bool OnLinux
		{
			get { return this.Controller.OnLinux(); }
		}

		public bool OnQNX
		{
			// Simply the negation of OnLinux.
			get { return !OnLinux; }
		}

		internal AgentRadioClock(InterfaceKP interfaceKP, IObjectBase agent) : base(interfaceKP, agent) { }
	}
	#endregion AgentRadioClock
}
