/*
 * Event data for a link whose id changed; the constructor takes the old id before the new one.
 */
namespace Grid
{
	#region Using Directives


	#endregion

	public class LinkBaseIdChangedEventArg : LinkBaseEventArg
	{
		public int OldId { get; private set; }

		public int NewId { get; private set; }

		public LinkBaseIdChangedEventArg(ILinkBase link, int oldId, int newId)
			: base(link)
		{
			OldId = oldId;
			NewId = newId;
		}
	}
}
