/*
 * Event arguments reporting a newly created object and its Source, both read-only after
 * construction.
 */
using System;

namespace Grid
{
    public class ObjectCreatedArg : EventArgs
    {
        public IObject Object { get; private set; }
        public Source Source { get; private set; }
        public ObjectCreatedArg(IObject @object, Source source)
        {
            Object = @object;
            Source = source;
        }
    }
}
