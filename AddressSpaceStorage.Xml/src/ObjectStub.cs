/*
 * Represents one stored object with its type id, name and three separate lists: owned properties,
 * outgoing links and incoming links. Each add or remove locks only the list it changes, so work on
 * different lists does not block. Adding a link here does not touch the object at its other end;
 * each side is updated by its own call.
 */
using System.Collections.Generic;
using Grid;

namespace AddressSpaceStorage.Xml
{
    internal class ObjectStub
    {
        public int Id { get; private set; }

        public int TypeId { get; set; }

        public string Name { get; set; }

        private readonly List<LinkStub> _links;

        /// <summary>
        /// Returns the live list rather than a copy, so later additions and removals show through.
        /// </summary>
        public IEnumerable<LinkStub> Links { get { return this._links; } }

        private readonly List<LinkStub> _incomingLinks;
        
        public IEnumerable<LinkStub> IncomingLinks { get { return this._incomingLinks; } }

        private readonly List<PropertyStub> _properties;

        public IEnumerable<PropertyStub> Properties { get { return this._properties; } }

        public ObjectStub(int id, int typeId, string name)
        {
            this.Id = id;
            this.TypeId = typeId;
            this.Name = name;
            this._links = new List<LinkStub>();
            this._incomingLinks = new List<LinkStub>();
            this._properties = new List<PropertyStub>();
        }

        internal void AddProperty(PropertyStub property)
        {
            lock(this._properties)
            {
                this._properties.Add(property);
            }
        }

        internal void AddLink(LinkStub link)
        {
            lock(this._links)
            {
                this._links.Add(link);
            }
        }

        internal void AddIncomingLink(LinkStub link)
        {
            lock(this._incomingLinks)
            {
                this._incomingLinks.Add(link);
            }
        }

        /// <summary>
        /// Removes only the first occurrence, matched by reference, and does nothing if the link is
        /// absent.
        /// </summary>
        internal void RemoveLink(LinkStub link)
        {
            lock(this._links)
            {
                this._links.Remove(link);
            }
        }

        internal void RemoveIncomingLink(LinkStub link)
        {
           lock(this._incomingLinks)
           {
               this._incomingLinks.Remove(link);
           }
        }
    }
}
