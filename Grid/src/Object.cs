/*
 * Holds one address-space object: its id, handle, definition, name, outgoing and incoming links,
 * and a dictionary of properties keyed by property type. Links, incoming links and properties are
 * loaded lazily from the attached IAddressSpaceInternals on first read. Flags set by the
 * constructor, MarkLinksForReload and ReloadProperties control those loads, and nothing loads
 * until SetAddressSpaceInternals has attached a space. Name and id share one lock, each collection
 * has its own lock, and change events are raised after the relevant lock is released. The IObject
 * members present the same state through that interface, while the IObjectInternals members let
 * the address space fill the object and rewire it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Thread.Utils;

namespace Grid
{
    public class Object : IObject, IObjectBase, IObjectInternals, ISynchronizable, IObjectNotifyChanged, INotifyPropertyChanged
    {
        #region Synchronization

        /// <summary>
        /// Guards name and id and backs this object's own ISynchronizable members; each of the
        /// three below guards one collection together with its load flag.
        /// </summary>
        private readonly ISynchronizable _sync;
        private readonly ISynchronizable _syncLinks;
        private readonly ISynchronizable _syncIncomingLinks;
        private readonly ISynchronizable _syncProperties;

        #endregion

        #region Private fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _handle;
        private readonly IObjectDefinition _definition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        /// <summary>
        /// These lists are returned as they are by Links and IncomingLinks, not as copies.
        /// </summary>
        private readonly IList<ILinkBase> _links;
        private readonly IList<ILinkBase> _incomingLinks;
        /// <summary>
        /// Null until AddProperty first stores a property; readers fall back to the shared empty
        /// dictionary.
        /// </summary>
        private Dictionary<PropertyType, IPropertyBase> _properties;
        /// <summary>
        /// Load flags: true means the next read must ask the address space to fill that collection.
        /// </summary>
        private bool _needLoadIncomingLinks;
        private bool _needLoadLinks;
        private bool _needLoadProperties;
        private IAddressSpaceInternals _addressSpaceInternals;

        #endregion

        #region IObject Members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int IObject.Id
        {
            get { return Id; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int IObject.Handle
        {
            get { return Handle; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string IObject.Name
        {
            get { return Name; }
            set { Name = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<ILink> IObject.Links
        {
            get { return Links.Select(l => l as ILink); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<ILink> IObject.IncomingLinks
        {
            get { return IncomingLinks.Select(l => l as ILink); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string IObject.Description
        {
            // A missing description reads as an empty string.
            get { return this.Get(PropertyType.CommonDescription, string.Empty); }
            set { this.Set(PropertyType.CommonDescription, value); }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IObject IObject.Parent
        {
            get
            {
                // Rule exemplars take as parent the source of the first incoming link that carries
                // the IsScriptedType tag; other objects take the source of the first incoming link
                // whose Relation is 0, or null if there is none.
                if (Definition.Type == ObjectType.ExemplarTypeRule)
                {
                    return IncomingLinks.Select(l => l.From).FirstOrDefault(o => o.CheckTag(TagID.IsScriptedType)) as IObject;
                }
                else
                {
                    var link = ((IObject)this).IncomingLinks.FirstOrDefault(l => l.Relation == 0);
                    if (link == null) return null;
                    return link.From;
                }
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<IObject> IObject.Owners
        {
            get { return ((IObject)this).IncomingLinks.Select(l => l.From); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<IObject> IObject.Children
        {
            get { return Links.Select(l => (IObject)l.To); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IObjectDefinition IObject.Definition
        {
            get { return Definition; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<IProperty> IObject.Properties
        {
            get { return Properties.Select(p => p as IProperty); }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string IObject.OPCTag { get { return string.Empty; } set { } }

        IProperty IObject.PropertyByType(PropertyType propType)
        {
            // Returns null when no property has that type; reading Properties may first run the
            // lazy load.
            return Properties.FirstOrDefault(p => p.Definition.Type == propType)
                as IProperty;
        }
        object IObject.GetPropertyValue(PropertyType property, object defValue)
        {
            return this.Get(property, defValue);
        }
        T IObject.GetPropertyValue<T>(PropertyType property, T defValue)
        {
            return this.Get(property, defValue);
        }
        SetValueResult IObject.SetPropertyValue(PropertyType property, object newValue)
        {
            // Reports Success once Set returns, whatever value it stored.
            this.Set(property, newValue);
            return SetValueResult.Success;
        }
        ILink IObject.AddChild(IObject child, Relation relation)
        {
            throw new NotImplementedException();
        }
        void IObject.AddChildren(IEnumerable<IObject> children)
        {
            throw new NotImplementedException();
        }
        void IObject.AddOwner(IObject owner)
        {
            throw new NotImplementedException();
        }
        IProperty IObject.AddProperty(IProperty Property)
        {
            throw new NotImplementedException();
        }
        void IObject.RemoveChild(IObject child)
        {
            throw new NotImplementedException();
        }
        void IObject.RemoveOwner(IObject owner)
        {
            throw new NotImplementedException();
        }
        ISynchronizable IObject.Sync
        {
            get { return _sync; }
        }

        event EventHandler<BeforeDeleteArg> IObject.BeforeDelete
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }
        event EventHandler<ObjectNameChangedArg> IObject.NameChanged
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }
        event EventHandler<ObjectDescriptionChangedArg> IObject.DescriptionChanged
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }
        event EventHandler<ObjectChangedArg> IObject.Changed
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }
        event EventHandler<ObjectIDChangedArg> IObject.IDChanged
        {
            add { throw new NotImplementedException(); }
            remove { throw new NotImplementedException(); }
        }

        #endregion

        /// <summary>
        /// Takes four separate locks from the factory. Links are always marked for loading, but
        /// incoming links and properties are marked only for Source.Dependencies; for other
        /// sources, incoming links are never loaded and properties load only after
        /// ReloadProperties.
        /// </summary>
        public Object(ISyncFactory syncFactory, int id, int handle, IObjectDefinition definition, Source source)
        {
            _sync = syncFactory.GetSync();
            _syncLinks = syncFactory.GetSync();
            _syncIncomingLinks = syncFactory.GetSync();
            _syncProperties = syncFactory.GetSync();

            _id = id;
            _handle = handle;
            _definition = definition;
            _needLoadLinks = true;
            _needLoadIncomingLinks = source == Source.Dependencies;
            _needLoadProperties = source == Source.Dependencies;
            _links = new List<ILinkBase>();
            _incomingLinks = new List<ILinkBase>();
        }

        /// <summary>
        /// Skips building event arguments when nobody is listening.
        /// </summary>
        public void ChangeNotify(string propertyName)
        {
            if (PropertyChanged == null) return;
            new PropertyChangedEventArgs(propertyName).Raise(this, ref PropertyChanged);
        }

        public int Id
        {
            get { return _id; }
        }

        public OPCBase.IObject OpcObject { get; set; }

        public int Handle
        {
            get { return _handle; }
        }

        public IObjectDefinition Definition
        {
            get { return _definition; }
        }

        public virtual string Name
        {
            get { return _name; }

            set
            {
                SetName(value, true);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<ILinkBase> Links
        {
            get { return GetLinks(); }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<ILinkBase> IncomingLinks
        {
            get { return GetIncomingLinks(); }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<IPropertyBase> Properties
        {
            get { return LoadProperties().Values; }
        }

        /// <summary>
        /// A property type with a static definition yields that definition's Instance() and never
        /// touches the loaded dictionary; any other type goes through GetProperty, which may run
        /// the lazy load and returns null for a missing type.
        /// </summary>
        public IPropertyBase this[PropertyType propertyType]
        {
            get
            {
                IPropertyBase ret;
                var s_propDef = Definition.PropertyStaticByType(propertyType);
                if (s_propDef != null)
                {
                    IPropertyBase val = s_propDef.Instance();
                    ret = val;
                }
                else
                {
                    ret = GetProperty(propertyType);
                }
                return ret;
            } 
        }

        /// <summary>
        /// Both forward to _sync and do nothing when it is null.
        /// </summary>
        public void BeginUpgradeableRead() { if (_sync != null) _sync.BeginUpgradeableRead(); }

        public void EndUpgradeableRead() { if (_sync != null) _sync.EndUpgradeableRead(); }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<LinkBaseCreatedEventArg> LinkCreated;
        public event EventHandler<LinkBaseRemovedEventArg> LinkRemoved;
        public event EventHandler<NameChangedEventArgs> NameChanged;

        /// <summary>
        /// Uses a double-checked load: a quick check under the read lock returns the list once it
        /// is loaded, and otherwise the flag is checked again under the write lock, because another
        /// thread may have loaded it in between. With no space attached the flag stays set, so a
        /// read after SetAddressSpaceInternals still loads.
        /// </summary>
        private IEnumerable<ILinkBase> GetIncomingLinks()
        {
            try
            {
                _syncIncomingLinks.SafeBeginRead();
                if (!_needLoadIncomingLinks) return _incomingLinks;
            }
            finally
            {
                _syncIncomingLinks.SafeEndRead();
            }
            // The space's lock is taken before this object's, in the order of the space's own work: a load under the space's
            // lock adds links to other objects, and MelnoroObject.IncProblemsCount walks up incoming links under it.
            using (new WriteSync(_addressSpaceInternals as ISynchronizable))
            try
            {
                _syncIncomingLinks.SafeBeginWrite();
                if (!_needLoadIncomingLinks) return _incomingLinks;
                if (_addressSpaceInternals == null) return _incomingLinks;
                // The flag is cleared before the load, so calls back into this object during
                // LoadObjectIncomingLinks see no pending load and don't start a second one.
                _needLoadIncomingLinks = false;
                _addressSpaceInternals.LoadObjectIncomingLinks(this);
                return _incomingLinks;
            }
            finally
            {
                _syncIncomingLinks.SafeEndWrite();
            }
        }
        /// <summary>
        /// Follows the same double-checked pattern as GetIncomingLinks, applied to outgoing links.
        /// </summary>
        private IEnumerable<ILinkBase> GetLinks()
        {
            try
            {
                _syncLinks.SafeBeginRead();
                if (!_needLoadLinks) return _links;
            }
            finally
            {
                _syncLinks.SafeEndRead();
            }
            // The space's lock before this object's, as in GetIncomingLinks.
            using (new WriteSync(_addressSpaceInternals as ISynchronizable))
            try
            {
                _syncLinks.SafeBeginWrite();
                if (!_needLoadLinks) return _links;
                if (_addressSpaceInternals == null) return _links;
                // Cleared before LoadObjectLinks for the same reason as in GetIncomingLinks.
                _needLoadLinks = false;
                _addressSpaceInternals.LoadObjectLinks(this);
                return _links;
            }
            finally
            {
                _syncLinks.SafeEndWrite();
            }
        }
        /// <summary>
        /// Loads first if needed, then looks the type up under a read lock; returns null both for
        /// an empty dictionary and for a missing type.
        /// </summary>
        private IPropertyBase GetProperty(PropertyType propertyType)
        {
            var properties = LoadProperties();
            try
            {
                _syncProperties.SafeBeginRead();
                if (properties == null || properties.Count == 0) return null;
                IPropertyBase value;
                properties.TryGetValue(propertyType, out value);
                return value;
            }
            finally
            {
                _syncProperties.SafeEndRead();
            }
        }
        /// <summary>
        /// An upgradeable read keeps the check and the load from racing with another loader, and it
        /// upgrades to write only when a load is due. The load is skipped for negative ids, such as
        /// -1 from ObjectIdGenerator before SetId, and while no space is attached; in both cases
        /// the flag stays set. Returns the shared empty dictionary rather than null when nothing is
        /// stored.
        /// </summary>
        private Dictionary<PropertyType, IPropertyBase> LoadProperties()
        {
            try
            {
                _syncProperties.SafeBeginUpgradeableRead();
                if (!_needLoadProperties || Id < 0 || _addressSpaceInternals == null) return _properties ?? _emptyProperties;
                try
                {
                    _syncProperties.SafeBeginWrite();
                    _needLoadProperties = false;
                    _addressSpaceInternals.LoadObjectProperties(this);
                    return _properties ?? _emptyProperties;
                }
                finally
                {
                    _syncProperties.SafeEndWrite();
                }
            }
            finally
            {
                _syncProperties.SafeEndUpgradeableRead();
            }
        }
        /// <summary>
        /// Compares and swaps the name under _sync and returns early when it is unchanged, so no
        /// events fire. NameChanged, the save through ProcessObjectChanges (only when save is true
        /// and a space is attached) and the PropertyChanged notice all run after the lock is
        /// released.
        /// </summary>
        private void SetName(string value, bool save)
        {
            string oldName;
            try
            {
                _sync.SafeBeginWrite();
                if (_name == value) return;
                oldName = _name;
                _name = value;
            }
            finally
            {
                _sync.SafeEndWrite();
            }
            if (NameChanged != null) new NameChangedEventArgs(this, _name, oldName).Raise(this, ref NameChanged);
            if (save && _addressSpaceInternals != null) _addressSpaceInternals.ProcessObjectChanges(this, value);
            ChangeNotify("Name");
        }

        /// <summary>
        /// Appends without checking for duplicates and raises LinkCreated outside the lock with the
        /// given source; AddIncomingLink below works the same way but raises no event.
        /// </summary>
        public virtual ILinkBase AddLink(ILinkBase link, Source source)
        {
            try
            {
                _syncLinks.SafeBeginWrite();
                _links.Add(link);
            }
            finally
            {
                _syncLinks.SafeEndWrite();
            }
            if (LinkCreated != null)
            {
                new LinkBaseCreatedEventArg(link, source).Raise(this, ref LinkCreated);
            }
            return link;
        }
        public virtual ILinkBase AddIncomingLink(ILinkBase link)
        {
            try
            {
                _syncIncomingLinks.SafeBeginWrite();
                _incomingLinks.Add(link);
            }
            finally
            {
                _syncIncomingLinks.SafeEndWrite();
            }
            return link;
        }
        /// <summary>
        /// If a property of the same type already exists, that instance is kept: it takes the
        /// incoming property's id, value, timestamp and quality, plus this object as owner, the
        /// properties lock and the space. References already held to it therefore stay valid, and
        /// it is the one returned. Otherwise the given property is stored, bound to this owner and
        /// the properties lock, and returned. The GetProperty call may itself run the lazy load.
        /// </summary>
        public virtual IPropertyBase AddProperty(IPropertyBase property)
        {
            IPropertyBase newprop = GetProperty(property.Definition.Type);
            if (newprop != null)
            {
                var i = newprop as IPropertyInternals;
                if (i != null)
                {
                    i.SetId(property.Id);
                    i.SetOwner(this);
                    i.SetSync(_syncProperties);
                    i.SetAddressSpaceInternals(_addressSpaceInternals);
                }
                newprop.Set(property.Value, property.Timestamp, property.Quality);
                return newprop;
            }

            try
            {
                _syncProperties.SafeBeginWrite();
                if (_properties == null) _properties = new Dictionary<PropertyType, IPropertyBase>();
                _properties[property.Definition.Type] = property;
                var i = property as IPropertyInternals;
                if (i != null)
                {
                    i.SetOwner(this);
                    i.SetSync(_syncProperties);
                }
            }
            finally
            {
                _syncProperties.SafeEndWrite();
            }
            return property;
        }
        /// <summary>
        /// Raises IdChanged even when the ids are equal. For example, SetId(12) on an object with
        /// id -3 reports new 12 and old -3, and from then on LoadProperties can load.
        /// </summary>
        public void SetId(int newId)
        {
            int oldId = -1;
            try
            {
                _sync.SafeBeginWrite();
                oldId = _id;
                _id = newId;
            }
            finally
            {
                _sync.SafeEndWrite();
            }
            if (IdChanged != null)
            {
                new ObjectBaseIdChangedEventArg(this, newId, oldId).Raise(this, ref IdChanged);
            }
        }
        /// <summary>
        /// Renames without passing the change on to the address space, unlike the Name setter.
        /// </summary>
        public void SetName(string newName)
        {
            SetName(newName, false);
        }
        /// <summary>
        /// Produces for example "Grid.Object: Pump -12- (Valve, defId = 7)", where base.ToString()
        /// supplies the full type name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1} -{2}- ({3}, defId = {4})", base.ToString(), Name, Id, Definition.Name,
                                 Definition.ID);
        }
        #region IObjectInternals Members

        /// <summary>
        /// Stores the space before taking the lock, then hands it to every property already stored
        /// through IPropertyInternals.
        /// </summary>
        public virtual void SetAddressSpaceInternals(IAddressSpaceInternals addressSpaceInternals)
        {
            _addressSpaceInternals = addressSpaceInternals;
            try
            {
                _sync.SafeBeginWrite();
                if (_properties != null)
                    foreach (IPropertyBase p in _properties.Values)
                        (p as IPropertyInternals).SetAddressSpaceInternals(addressSpaceInternals);
            }
            finally
            {
                _sync.SafeEndWrite();
            }
        }

        /// <summary>
        /// Raises LinkRemoved even when the link was not in the list.
        /// </summary>
        public virtual void RemoveLink(ILinkBase link)
        {
            try
            {
                _syncLinks.SafeBeginWrite();
                _links.Remove(link);
            }
            finally
            {
                _syncLinks.SafeEndWrite();
            }
            if (LinkRemoved != null) new LinkBaseRemovedEventArg(link).Raise(this, ref LinkRemoved);
        }

        public virtual void RemoveIncomingLink(ILinkBase link)
        {
            try
            {
                _syncIncomingLinks.SafeBeginWrite();
                _incomingLinks.Remove(link);
            }
            finally
            {
                _syncIncomingLinks.SafeEndWrite();
            }
        }

        /// <summary>
        /// These return the stored collections directly, without the lazy load that Links and
        /// IncomingLinks run.
        /// </summary>
        IEnumerable<ILinkBase> IObjectInternals.GetLinks()
        {
            return _links;
        }

        IEnumerable<ILinkBase> IObjectInternals.GetIncomingLinks()
        {
            return _incomingLinks;
        }

        /// <summary>
        /// Reads under _sync through this object's own ISynchronizable members and falls back to
        /// the shared empty dictionary's values.
        /// </summary>
        IEnumerable<IPropertyBase> IObjectInternals.GetProperties()
        {
            try
            {
                this.SafeBeginRead();
                return _properties == null ? _emptyProperties.Values : _properties.Values;
            }
            finally
            {
                this.SafeEndRead();
            }
        }

        #endregion
        #region ISynchronizable Members

        /// <summary>
        /// Each of these forwards to _sync and does nothing when it is null.
        /// </summary>
        public void BeginRead()
        {
            if (_sync != null)
                _sync.BeginRead();
        }

        public void EndRead()
        {
            if (_sync != null)
                _sync.EndRead();
        }

        public void BeginWrite()
        {
            if (_sync != null)
                _sync.BeginWrite();
        }

        public void EndWrite()
        {
            if (_sync != null)
                _sync.EndWrite();
        }

        #endregion

        /// <summary>
        /// Sets the flag so the next read of Links calls LoadObjectLinks again; PropertyChanged for
        /// "Links" is raised while the links lock is still held.
        /// </summary>
        public void MarkLinksForReload()
        {
            try
            {
                _syncLinks.SafeBeginWrite();
                _needLoadLinks = true;
                ChangeNotify("Links");
            }
            finally
            {
                _syncLinks.SafeEndWrite();
            }
        }

        /// <summary>
        /// Forces an immediate load, still subject to the id and space checks in LoadProperties.
        /// </summary>
        public void ReloadProperties()
        {
            _needLoadProperties = true;
            LoadProperties();
        }

        public event EventHandler<ObjectBaseIdChangedEventArg> IdChanged;
        /// <summary>
        /// Shared by all instances as the result when no properties are stored; nothing in this
        /// class adds to it.
        /// </summary>
        private static readonly Dictionary<PropertyType, IPropertyBase> _emptyProperties = new Dictionary<PropertyType, IPropertyBase>();
    }
}
