/*
 * Event arguments reporting a newly created property together with the Source it came from, both
 * fixed at construction.
 */
using System;

namespace Grid
{
    public class PropertyCreatedArg : EventArgs
    {
        public IProperty Property { get; private set; }
        public Source Source { get; private set; }
        public PropertyCreatedArg(IProperty property, Source source)
        {
            Property = property;
            Source = source;
        }
    }
}
