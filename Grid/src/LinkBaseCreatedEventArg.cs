/*
 * Event data for a created link, adding the Source it came from.
 */
namespace Grid
{
	public class LinkBaseCreatedEventArg : LinkBaseEventArg
	{
		public Source Source { get; private set; }

		public LinkBaseCreatedEventArg(ILinkBase link, Source source)
			: base(link)
		{
			this.Source = source;
		}
	}
}
