/*
 * Exposes a DLMS channel configuration object's device address, two passwords and routing policy
 * as raw properties, looked up on every access without caching.
 */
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
				return _config?[PropertyType.DeviceAddress];
			}
		}

		public IPropertyBase UserPassword
		{
			get
			{
				// The user password maps to the first-level password property, and the admin
				// password to the second-level one.
				return _config?[PropertyType.PasswordFirstLevel];
			}
		}

		public IPropertyBase AdminPassword
		{
			get
			{
				return _config?[PropertyType.PasswordSecondLevel];
			}
		}

		public IPropertyBase RoutingPolicy
		{
			get
			{
				return _config?[PropertyType.RoutingPolicy];
			}
		}
	}
}
