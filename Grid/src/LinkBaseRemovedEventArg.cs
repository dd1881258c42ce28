/*
 * Event data for a removed link, adding nothing beyond the link itself.
 */
namespace Grid
{
	public class LinkBaseRemovedEventArg : LinkBaseEventArg
	{
		public LinkBaseRemovedEventArg(ILinkBase link)
			: base(link)
		{
		}
	}
}
