/*
 * Exposes a DLMS communication channel's settings as typed properties over the object model,
 * through CommunicationChannelDLMSConfigProperties. Each getter falls back to a default: 16 for
 * the address, 0 for the routing policy and an empty string for either password. Each setter
 * writes its value and then raises PropertiesChanged.
 */
using Grid;
using System;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
	public class CommunicationChannelDLMSConfig : BaseConfig
	{
		private readonly Controller _controller;

		public CommunicationChannelDLMSConfig(Controller controller, IObjectBase @object)
			: base(controller, @object)
		{
			_controller = controller;
			// The properties are built from the inherited Object, whereas AccountingKPConfig and
			// ObjectModelConfig build theirs from the controller's object.
			Properties = new CommunicationChannelDLMSConfigProperties(Object);
		}

		public int DeviceAddress
		{
			// An address that reads no value comes back as 16, not 0.
			get { return Properties.DeviceAddress.Get(16); }
			set { Properties.DeviceAddress.Set(value); SetPropertiesChangedEvent(); }
		}

		public int RoutingPolicy
		{
			get { return Properties.RoutingPolicy.Get(0); }
			set { Properties.RoutingPolicy.Set(value); SetPropertiesChangedEvent(); }
		}

		public string UserPassword
		{
			get { return Properties.UserPassword.Get(string.Empty); }
			set { Properties.UserPassword.Set(value); SetPropertiesChangedEvent(); }
		}

		public string AdminPassword
		{
			get { return Properties.AdminPassword.Get(string.Empty); }
			set { Properties.AdminPassword.Set(value); SetPropertiesChangedEvent(); }
		}

		public CommunicationChannelDLMSConfigProperties Properties { get; private set; }
		public event EventHandler PropertiesChanged;

		private void SetPropertiesChangedEvent()
		{
			// Only subscribers are notified, and the handler field goes by reference to the Raise
			// extension.
			if(PropertiesChanged != null) EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}
	}
}
