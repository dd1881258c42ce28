/*
 * Event data for a property whose id changed; the constructor takes the old id before the new one.
 */
namespace Grid
{
	public class PropertyBaseIdChangedEventArg : PropertyBaseEventArg
	{
		public int OldId { get; private set; }

		public int NewId { get; private set; }

		public PropertyBaseIdChangedEventArg(IPropertyBase property, int oldId, int newId)
			: base(property)
		{
			OldId = oldId;
			NewId = newId;
		}
	}
}
