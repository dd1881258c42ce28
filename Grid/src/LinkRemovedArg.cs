/*
 * Event arguments carrying the removed link, which is fixed at construction.
 */
using System;

namespace Grid
{
    public class LinkRemovedArg : EventArgs
    {
        public ILink Link { get; private set; }

        public LinkRemovedArg(ILink link)
        {
            this.Link = link;
        }
    }
}
