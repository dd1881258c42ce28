/*
 * Event data for a created object, adding the Source it came from.
 */
namespace Grid
{
	public class ObjectBaseCreatedEventArg : ObjectBaseEventArg
	{
		public Source Source { get; private set; }

		public ObjectBaseCreatedEventArg(IObjectBase @object, Source source)
			: base(@object)
		{
			Source = source;
		}
	}

}
