/*
 * Event data for an object's id change; the constructor takes the new id before the old one, the
 * reverse of the link variant.
 */
namespace Grid
{
	public class ObjectBaseIdChangedEventArg : ObjectBaseEventArg
	{
		public int NewId { get; private set; }

		public int OldId { get; private set; }

		public ObjectBaseIdChangedEventArg(IObjectBase @object, int newId, int oldId)
			: base(@object)
		{
			NewId = newId;
			OldId = oldId;
		}
	}
}
