/*
 * Declares the two event sets that address spaces raise. IAddressSpace extends the
 * IObjectBase-based set. IAddressSpaceCommon extends the older IObject-based set, which adds
 * property, pre-delete, loading and saving notifications.
 */
using System;

namespace Grid
{
    /// <summary>
    /// Events for the IObjectBase model. Every handler gets a typed argument, except ChangesBegin
    /// and ChangesCompleted, which use plain EventHandler.
    /// </summary>
    public interface IAddressSpaceEvents
    {
        event EventHandler<ObjectBaseCreatedEventArg> ObjectCreated;
        event EventHandler<ObjectBaseEventArg> ObjectChanged;
        event EventHandler<ObjectBaseRemovedEventArg> ObjectRemoved;
        
        event EventHandler<PropertyBaseChangedEventArg> PropertyChanged;

        event EventHandler<LinkBaseCreatedEventArg> LinkCreated;
        event EventHandler<LinkBaseRemovedEventArg> LinkRemoved;
        event EventHandler ChangesBegin;
        event EventHandler ChangesCompleted;
    }

    /// <summary>
    /// Events for the IObject model. Loading and saving are each announced as a Begin/Completed
    /// pair.
    /// </summary>
    public interface IAddressSpaceEventsOld
    {
        event EventHandler<ObjectCreatedArg> ObjectCreated;
        event EventHandler<ObjectArg> ObjectRemoved;
        /// <summary>
        /// Raised before an object is deleted, unlike ObjectRemoved.
        /// </summary>
        event EventHandler<ObjectArg> BeforeObjectDelete;
        event EventHandler<PropertyCreatedArg> PropertyCreated;
        event EventHandler<PropertyCreatedArg> PropertyRemoved;

        event EventHandler<LinkCreatedArg> LinkCreated;
        event EventHandler<LinkRemovedArg> LinkRemoved;
        event EventHandler ChangesBegin;
        event EventHandler ChangesCompleted;
        event EventHandler LoadingCompleted;
        event EventHandler LoadingBegin;
        event EventHandler SavingCompleted;
        event EventHandler SavingBegin;
    }
}
