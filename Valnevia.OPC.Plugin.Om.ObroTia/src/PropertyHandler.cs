/*
 * Wraps one property descriptor so that ObjectHandler can store it and match it by its TypeId.
 */
using System.Net.Sockets;
using System.ServiceModel;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
	public class PropertyHandler
	{
		public readonly Interfaces.PropertyDescriptor desc;

		public PropertyHandler(Interfaces.PropertyDescriptor _desc)
		{
			desc = _desc;
		}
	}
}
