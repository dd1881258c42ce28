/*
 * Describes an object in the IObjectBase model. An object has an id, handle, definition and name,
 * and an optional OPC object. It also has outgoing links, incoming links and properties, and can
 * be indexed by PropertyType. Its own events report link creation and removal and name changes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using OPCBase;

namespace Grid
{
    public interface IObjectBase
    {
        int Id { get; }
        OPCBase.IObject OpcObject { get; set; }
        int Handle { get; }
        IObjectDefinition Definition { get; }
        string Name { get; set; }
        /// <summary>
        /// Marked DebuggerBrowsable Never, so debugger windows do not enumerate these collections.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<ILinkBase> Links { get; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<ILinkBase> IncomingLinks { get; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<IPropertyBase> Properties { get; }

        /// <summary>
        /// Returns the object's property of the given PropertyType.
        /// </summary>
        IPropertyBase this[PropertyType property] { get; }

        event System.EventHandler<LinkBaseCreatedEventArg> LinkCreated;
        event System.EventHandler<LinkBaseRemovedEventArg> LinkRemoved;
        event System.EventHandler<NameChangedEventArgs> NameChanged;
    }
}
