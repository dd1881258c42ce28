/*
 * Event data for a removed property, adding nothing beyond the property.
 */
namespace Grid
{
	public class PropertyBaseRemovedEventArg : PropertyBaseEventArg
	{
		public PropertyBaseRemovedEventArg(IPropertyBase property)
			: base(property)
		{
		}
	}
}
