/*
 * Lists the events a property raises when it changes, when it can change, and when its ranges
 * change.
 */
using System;

namespace Grid
{
    public interface IPropertyBaseEvents
    {
        event EventHandler<PropertyBaseChangedEventArg> Changed;
        event EventHandler<PropertyBaseCanChangedEventArg> CanChanged;
        event EventHandler RangesChanged;
    }
}
