/*
 * Base event data holding the object an event concerns, set once at construction.
 */
namespace Grid
{
	using System;

	public class ObjectBaseEventArg : EventArgs
	{
		public IObjectBase Object { get; private set; }

		public ObjectBaseEventArg(IObjectBase source)
		{
			Object = source;
		}
	}

}
