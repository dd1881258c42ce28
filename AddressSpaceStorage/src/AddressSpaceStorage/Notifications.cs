/*
 * EventArgs wrappers for the storage events. Each holds one collection that is set in its
 * constructor and cannot be replaced afterwards. Additions carry the full add arguments, including
 * their Out ids. Removals carry only ids, and changes carry the update parameters.
 */
using System;
using System.Collections.Generic;
using Grid;

namespace AddressSpaceStorage
{
    public class ObjectsAddedEventArgs : EventArgs
    {
        public IEnumerable<AddObjectArgs> Objects { get; private set; }
        
        /// <summary>
        /// Keeps the reference it is given without checking for null. A lazily built sequence is
        /// enumerated again by every handler that reads it.
        /// </summary>
        public ObjectsAddedEventArgs(IEnumerable<AddObjectArgs> objects)
        {
            Objects = objects;
        }
    }

    public class LinksAddedEventArgs : EventArgs
    {
        public IEnumerable<LinkObjectAddArgs> Links { get; private set; }

        public LinksAddedEventArgs(IEnumerable<LinkObjectAddArgs> links)
        {
            Links = links;
        }
    }

    public class ObjectsRemovedEventArgs : EventArgs
    {
        public IEnumerable<int> ObjectsIds { get; private set; }

        /// <summary>
        /// Only the removed ids are passed, so handlers cannot read the objects' former names or
        /// definitions from these arguments.
        /// </summary>
        public ObjectsRemovedEventArgs(IEnumerable<int> objectsIds)
        {
            ObjectsIds = objectsIds;
        }
    }

    public class LinksRemovedEventArgs : EventArgs
    {
        public IEnumerable<int> LinksIds { get; private set; }

        public LinksRemovedEventArgs(IEnumerable<int> linksIds)
        {
            LinksIds = linksIds;
        }
    }

    public class LinksChangedEventArgs : EventArgs
    {
        public IEnumerable<LinkObjectUpdateArgs> Links { get; private set; }

        public LinksChangedEventArgs(IEnumerable<LinkObjectUpdateArgs> links)
        {
            Links = links;
        }
    }

    public class ObjectsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Contains updating parameters instead of objects to reduce number of objects updating
        /// </summary>
        public IEnumerable<UpdateObjectArgs> Objects { get; private set; }

        public ObjectsChangedEventArgs(IEnumerable<UpdateObjectArgs> objects)
        {
            Objects = objects;
        }
    }

    public class PropertiesChangedEventArgs : EventArgs
    {
        public IEnumerable<UpdatePropertyArgs> Properties { get; private set; }

        /// <summary>
        /// Each entry names its property by PropertyTypeId and ObjectId rather than by property id.
        /// </summary>
        public PropertiesChangedEventArgs(IEnumerable<UpdatePropertyArgs> properties)
        {
            Properties = properties;
        }
    }
}
