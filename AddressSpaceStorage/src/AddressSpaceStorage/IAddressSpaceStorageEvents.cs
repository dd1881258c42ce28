/*
 * The events a storage exposes when objects, links or properties are added, removed or changed.
 * Each event carries its matching notification argument class.
 */
using System;

namespace AddressSpaceStorage
{
    public interface IAddressSpaceStorageEvents
    {
        event EventHandler<ObjectsAddedEventArgs>  ObjectsAdded;
        event EventHandler<LinksAddedEventArgs>  LinksAdded;
        event EventHandler<ObjectsRemovedEventArgs> ObjectsRemoved;
        event EventHandler<LinksRemovedEventArgs> LinksRemoved;
        event EventHandler<LinksChangedEventArgs> LinksChanged;
        event EventHandler<ObjectsChangedEventArgs> ObjectsChanged;
        event EventHandler<PropertiesChangedEventArgs> PropertiesChanged;
    }
}
