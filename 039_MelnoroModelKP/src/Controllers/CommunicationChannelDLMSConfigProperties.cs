using Grid;

namespace Melnoro.Model.KP.Controllers
{
	/// <summary>
	/// Wraps the given object directly; a null object yields null properties.
	/// </summary>
	public class CommunicationChannelDLMSConfigProperties
	{
		private readonly IObjectBase _config;

		public CommunicationChannelDLMSConfigProperties(IObjectBase config)
		{
			_config = config;
		}

		public IPropertyBase DeviceAddress
		{
			get
			{
				return _config?[GC.P.CCDeviceAddress];
			}
		}

		public IPropertyBase UserPassword
		{
			get
			{
				return _config?[GC.P.CCPasswordUser];
			}
		}

		public IPropertyBase AdminPassword
		{
			get
			{
				return _config?[GC.P.CCPasswordAdmin];
			}
		}

		public IPropertyBase RoutingPolicy
		{
			get
			{
				return _config?[GC.P.CCRoutingPolicy];
			}
		}
	}
}
