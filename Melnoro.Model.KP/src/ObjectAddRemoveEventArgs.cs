/*
 * Event data that carries the model object being added or removed.
 */
using System;

namespace Melnoro.Model.KP
{
    public class ObjectAddRemoveEventArgs: EventArgs
    {
        public readonly Base Object;

        public ObjectAddRemoveEventArgs(Base @object)
        {
            Object = @object;
        }
    }
}
