/*
 * Implements IAddressSpaceStorage with no backing store. The three lists are created empty, and no
 * method here adds to them. So the reads that return them always return empty sequences and ignore
 * their id arguments. The write and lifecycle methods do nothing. The batch overloads, property
 * history and value reads throw NotImplementedException.
 */
using System;
using System.Collections.Generic;

namespace Grid
{
    public class AddressSpaceStorageStub :IAddressSpaceStorage 
    {
        private readonly List<AddressSpaceStorage.ObjectInfo> _objects;
        private readonly List<AddressSpaceStorage.LinkObjectInfo> _links;
        private List<AddressSpaceStorage.PropertyBase> _properties;

        public AddressSpaceStorageStub()
        {
            _objects = new List<AddressSpaceStorage.ObjectInfo>();
            _links = new List<AddressSpaceStorage.LinkObjectInfo>();
            _properties = new List<AddressSpaceStorage.PropertyBase>();
        }
      
        /// <summary>
        /// Returns the empty object list.
        /// </summary>
        public IEnumerable<AddressSpaceStorage.ObjectInfo> RootObjects()
        {
            return _objects;
        }

        /// <summary>
        /// The id argument is ignored; the same shared empty link list is returned by both link
        /// lookups.
        /// </summary>
        public IEnumerable<AddressSpaceStorage.LinkObjectInfo> GetLinks(int fromObjectId)
        {
            return _links;
        }

        public IEnumerable<AddressSpaceStorage.LinkObjectInfo> GetLinksTo(int toObjectId)
        {
            return _links;
        }

        /// <summary>
        /// The id list is ignored; the same empty object list is returned for any request.
        /// </summary>
        public IEnumerable<AddressSpaceStorage.ObjectInfo> GetObjects(IEnumerable<int> ids)
        {
            return _objects;
        }

        public IEnumerable<AddressSpaceStorage.ObjectInfo> GetObjectsByTypes(IEnumerable<int> ids)
        {
            return _objects;
        }

        public IEnumerable<AddressSpaceStorage.PropertyBase> GetProperties(int objectId)
        {
            return _properties;
        }

        /// <summary>
        /// Throws NotImplementedException. GetObjectPropertiesHistory below does the same.
        /// </summary>
        public IEnumerable<AddressSpaceStorage.PropertyBase> GetPropertiesValues(IEnumerable<int> propsIds, bool getHistory)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The write methods from here on accept the arguments and store nothing.
        /// </summary>
        public void AddObjects(IEnumerable<AddressSpaceStorage.AddObjectArgs> objects)
        {
        }

        public void LinkObjects(IEnumerable<AddressSpaceStorage.LinkObjectAddArgs> links)
        {
        }

        public void UninstallLinks(IEnumerable<AddressSpaceStorage.LinkObjectRemoveArgs> links)
        {
        }

        public void RemoveLinksForever(IEnumerable<int> links)
        {
        }

        public void UpdateLinksHistory(IEnumerable<AddressSpaceStorage.LinkObjectUpdateArgs> links)
        {
        }

        public void RemoveObjects(IEnumerable<AddressSpaceStorage.RemoveObjectArgs> ids)
        {
        }

        public void UpdateObjects(IEnumerable<AddressSpaceStorage.UpdateObjectArgs> objects)
        {
        }

        public void UpdateProperties(IEnumerable<AddressSpaceStorage.UpdatePropertyArgs> properties)
        {
        }

        public void RemoveProperties(IEnumerable<int> ids)
        {
        }

        public void RemoveObjectsForever(IEnumerable<int> ids)
        {
        }

        public void AddProperties(IEnumerable<AddressSpaceStorage.AddPropertyArgs> properties)
        {
        }

        public IEnumerable<AddressSpaceStorage.PropertyHistory> GetObjectPropertiesHistory(int objectId)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// These batch overloads (links from, properties, links to) are the ones AddressSpaceCache
        /// calls. Here they throw NotImplementedException.
        /// </summary>
        public IEnumerable<AddressSpaceStorage.LinkObjectFullInfo> GetLinks(IEnumerable<int> fromObjectIds, IEnumerable<Relation> relations)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<AddressSpaceStorage.ObjectProperty> GetProperties(IEnumerable<int> objectsIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<AddressSpaceStorage.LinkObjectFullInfo> GetLinksTo(IEnumerable<int> toObjectIds, IEnumerable<Relation> relations)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Open, Close, CreateAddressSpace and Clear have no state to act on.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        public void CreateAddressSpace(bool fast = false)
        {
        }

        public void Clear()
        {
        }
    }
}
