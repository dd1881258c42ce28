/*
 * Event arguments reporting a newly created link and the Source it came from.
 */
using System;

namespace Grid
{
    public class LinkCreatedArg: EventArgs
    {
        public ILink Link { get; private set; }
        public Source Source { get; private set; }
        public LinkCreatedArg(ILink link, Source source)
        {
            Link = link;
            Source = source;
        }
    }
}
