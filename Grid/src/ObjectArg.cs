/*
 * Event arguments wrapping a single object, which is fixed at construction.
 */
using System;

namespace Grid
{
    public class ObjectArg:EventArgs
    {
        public IObject Object { get; private set; }
        public ObjectArg(IObject source)
        {
            Object = source;
        }
    }
}
