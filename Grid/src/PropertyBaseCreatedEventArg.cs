/*
 * Event data for a created property, adding the Source it came from.
 */
namespace Grid
{
	public class PropertyBaseCreatedEventArg : PropertyBaseEventArg
	{
		public Source Source { get; private set; }

		public PropertyBaseCreatedEventArg(IPropertyBase property, Source source)
			: base(property)
		{
			Source = source;
		}
	}

}
