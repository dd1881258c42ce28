/*
 * Base event data holding the link an event concerns, set once at construction.
 */
namespace Grid
{
	using System;

	public class LinkBaseEventArg : EventArgs
	{
		public ILinkBase Link { get; private set; }

		public LinkBaseEventArg(ILinkBase link)
		{
			Link = link;
		}
	}
}
