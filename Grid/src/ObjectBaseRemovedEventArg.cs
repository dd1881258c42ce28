/*
 * Event data for a removed object, carrying only the object.
 */
namespace Grid
{
	public class ObjectBaseRemovedEventArg : ObjectBaseEventArg
	{
		public ObjectBaseRemovedEventArg(IObjectBase @object)
			: base(@object)
		{
		}
	}

}
