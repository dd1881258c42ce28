/*
 * Keeps an in-memory graph of objects, their properties and directed links, loaded lazily from an
 * IAddressSpaceStorage and written back through an IAddressSpaceStorageStrategy. Lookups first try
 * the dictionaries keyed by id. On a miss they go to the optional preload cache or to storage, and
 * AddObjectFromBase turns the loaded records into instances. Edits made here are pushed to the
 * strategy and announced through a current and an older set of events, while reader-writer scopes
 * taken on this instance guard the graph. Removing a link also removes its target once that target
 * has no incoming links left, so deletions cascade down the graph. Storage must be supplied by the
 * constructor or Setup before roots or objects are read, and Clear detaches it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Common.Strings;
using NLog;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// Implements both the IObjectBase-based interfaces and the older IObject-based ones. The
    /// explicit members of IAddressSpaceCommon and IAddressSpaceEventsOld convert between the two
    /// views by casts. Objects and links passed through the older view therefore have to implement
    /// both interface families, or the casts fail.
    /// </summary>
    public class AddressSpace : SlimSync, IAddressSpaceCommon, IAddressSpaceEventsOld, IAddressSpace, IAddressSpaceEvents, IAddressSpaceInternals
    {
        /// <summary>
        /// Handlers for the older events. Each field is changed only under _eventsLock and is
        /// raised by the matching Notify...Old method.
        /// </summary>
        private EventHandler<ObjectArg> _objectRemovedOld;
        private EventHandler<ObjectArg> _beforeObjectRemoveOld;
        private EventHandler<LinkCreatedArg> _linkCreatedOld;
        private EventHandler _loadingCompletedOld;
        private EventHandler _loadingBeginOld;
        private EventHandler<PropertyCreatedArg> _propertyCreatedOld;
        /// <summary>
        /// Guards subscription changes on the older event fields so that concurrent subscribers do
        /// not lose each other's delegates. Raising reads the fields without taking this lock.
        /// </summary>
        private object _eventsLock;
        private EventHandler<PropertyCreatedArg> _propertyRemovedOld;

        #region Устаревшие функции и события

        /// <summary>
        /// Called first by NotifyBeforeObjectRemove. The null check skips building the argument
        /// when nobody listens. The explicit cast to IObject throws if the object does not
        /// implement that interface.
        /// </summary>
        void NotifyBeforeObjectRemoveOld(IObjectBase @object)
        {
            if (_beforeObjectRemoveOld == null)
                return;
            new ObjectArg((IObject)@object).Raise(this, ref _beforeObjectRemoveOld);
        }

        /// <summary>
        /// Called first by NotifyLinkCreated, before the newer event. The link must implement ILink
        /// for the cast to succeed.
        /// </summary>
        void NotifyLinkCreatedOld(ILinkBase link, Source source)
        {
            if (_linkCreatedOld == null)
                return;
            new LinkCreatedArg((ILink)link, source).Raise(this, ref _linkCreatedOld);
        }

        /// <summary>
        /// Raises LoadingBegin and then LoadingCompleted back to back, with nothing in between. Its
        /// only caller here is SetLogic, so both events fire when the logic is installed.
        /// </summary>
        void NotifyLoading()
        {
            if (_loadingBeginOld != null)
                EventArgs.Empty.Raise(this, ref _loadingBeginOld);
            if (_loadingCompletedOld != null)
                EventArgs.Empty.Raise(this, ref _loadingCompletedOld);
        }

        /// <summary>
        /// Called from NotifyObjectRemoved before the newer ObjectRemoved event and before the
        /// per-property removal events.
        /// </summary>
        void NotifyObjectRemovedOld(IObjectBase @object)
        {
            if (_objectRemovedOld == null)
                return;
            new ObjectArg((IObject)@object).Raise(this, ref _objectRemovedOld);
        }

        /// <summary>
        /// Called from NotifyPropertyCreated before the newer PropertyCreated event. The property
        /// must implement IProperty.
        /// </summary>
        void NotifyPropertyCreatedOld(IPropertyBase property, Source source)
        {
            if (_propertyCreatedOld == null)
                return;
            new PropertyCreatedArg((IProperty)property, source).Raise(this, ref _propertyCreatedOld);
        }

        /// <summary>
        /// Called from NotifyPropertyRemoved with Source.Native, before the newer PropertyRemoved
        /// event.
        /// </summary>
        void NotifyPropertyRemovedOld(IPropertyBase property, Source source)
        {
            if (_propertyRemovedOld == null)
                return;
            new PropertyCreatedArg((IProperty)property, source).Raise(this, ref _propertyRemovedOld);
        }




        /// <summary>
        /// Adapts the IObjectBase sequences to IObject with as, so an entry that does not implement
        /// IObject shows up as null instead of throwing. Roots goes through the lazy-loading
        /// property and may load the roots on first use.
        /// </summary>
        IEnumerable<IObject> IAddressSpaceCommon.Roots => Roots.Select(r => r as IObject);
        /// <summary>
        /// Enumerates the live dictionary values lazily and without a copy, unlike LoadedObjects.
        /// </summary>
        IEnumerable<IObject> IAddressSpaceCommon.Objects => _objects.Values.Select(o => o as IObject);
        IEnumerable<IProperty> IAddressSpaceCommon.Properties => _properties.Values.Select(p => p as IProperty);
        void IAddressSpaceCommon.RemoveObject(IObject Object) => RemoveObject(Object as IObjectBase);
        IDictionary IAddressSpaceCommon.Dictionary => Dictionary;

        /// <summary>
        /// Builds a detached property from the factory. The value and owner are set directly, but
        /// the property is not added through AddProperty, not entered in _properties and not
        /// announced by any event.
        /// </summary>
        IProperty IAddressSpaceCommon.NewProperty(IPropertyDefinition Definition, object value, IObject Owner, ChangesState State)
        {
            var fresh = _propertyFactory.CreateInstance(Definition, Source.Native);
            ((IPropertyInternals)fresh).SetOnlyValue(value);
            ((IPropertyInternals)fresh).SetOwner((IObjectBase)Owner);

            return (IProperty)fresh;
        }

        /// <summary>
        /// Creates an object through CreateObjectInstance, so it carries all of its definition's
        /// properties. It is not cached, linked, pushed to storage or announced. Id, name, number
        /// and OPC tag are set on the instance directly.
        /// </summary>
        IObject IAddressSpaceCommon.NewObject(int Id, int? OPCID, int? ERID, string Tag, string Name, int IndexNum, IObjectDefinition Definition, ChangesState State)
        {
            var fresh = CreateObjectInstance(Definition);
            ((IObjectInternals)fresh).SetId(Id);
            fresh.Name = Name;
            fresh.SetNumber(IndexNum);
            IObject result = (IObject)fresh;
            result.OPCTag = Tag;
            return result;
        }

        /// <summary>
        /// Forwards to the main private AddObject overload inside an InsertObjectsNotifier scope.
        /// That overload picks the number, name and relation, and the result is cast back to
        /// IObject.
        /// </summary>
        IObject IAddressSpaceCommon.AddObject(IObject parent, IObjectDefinition definition, int startNumber, bool recursive, TLTypeInsert typeInsert)
        {
            using (new InsertObjectsNotifier(this))
            {
                // A PushBack insert counts as an external call, and any other insert type as
                // internal.
                var callSource = typeInsert == TLTypeInsert.PushBack ? CallSource.External : CallSource.Internal;
                return (IObject)AddObject((IObjectBase)parent, definition, startNumber, callSource, typeInsert);
            }
        }

        /// <summary>
        /// Delegates to the public AddLink. A new link is pushed to storage and announced. An
        /// existing link with the same target and relation is returned unchanged.
        /// </summary>
        ILink IAddressSpaceCommon.AddLink(IObject from, IObject to, Relation relation, bool Imported) => (ILink)AddLink((IObjectBase)from, (IObjectBase)to, relation);
        void IAddressSpaceCommon.RemoveLink(ILink link) => RemoveLink((ILinkBase)link);

        event EventHandler<ObjectCreatedArg> IAddressSpaceEventsOld.ObjectCreated
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The older event accessors all follow the same pattern: the field is combined or removed
        /// under _eventsLock.
        /// </summary>
        event EventHandler<ObjectArg> IAddressSpaceEventsOld.ObjectRemoved
        {
            add
            {
                lock (_eventsLock)
                    _objectRemovedOld += value;
            }
            remove
            {
                lock (_eventsLock)
                    _objectRemovedOld -= value;
            }
        }

        event EventHandler<ObjectArg> IAddressSpaceEventsOld.BeforeObjectDelete
        {
            add
            {
                lock (_eventsLock)
                    _beforeObjectRemoveOld += value;
            }
            remove
            {
                lock (_eventsLock)
                    _beforeObjectRemoveOld -= value;
            }
        }

        event EventHandler<PropertyCreatedArg> IAddressSpaceEventsOld.PropertyCreated
        {
            add
            {
                lock (_eventsLock)
                    _propertyCreatedOld += value;
            }
            remove
            {
                lock (_eventsLock)
                    _propertyCreatedOld -= value;
            }
        }

        event EventHandler<PropertyCreatedArg> IAddressSpaceEventsOld.PropertyRemoved
        {
            add
            {
                lock (_eventsLock)
                    _propertyRemovedOld += value;
            }
            remove
            {
                lock (_eventsLock)
                    _propertyRemovedOld -= value;
            }
        }

        event EventHandler<LinkCreatedArg> IAddressSpaceEventsOld.LinkCreated
        {
            add
            {
                lock (_eventsLock)
                    _linkCreatedOld += value;
            }
            remove
            {
                lock (_eventsLock)
                    _linkCreatedOld -= value;
            }
        }

        event EventHandler<LinkRemovedArg> IAddressSpaceEventsOld.LinkRemoved
        {
            add { }
            remove { }
        }

        event EventHandler IAddressSpaceEventsOld.LoadingCompleted
        {
            add
            {
                lock (_eventsLock)
                    _loadingCompletedOld += value;
            }
            remove
            {
                lock (_eventsLock)
                    _loadingCompletedOld -= value;
            }
        }

        event EventHandler IAddressSpaceEventsOld.LoadingBegin
        {
            add
            {
                lock (_eventsLock)
                    _loadingBeginOld += value;
            }
            remove
            {
                lock (_eventsLock)
                    _loadingBeginOld -= value;
            }
        }

        event EventHandler IAddressSpaceEventsOld.SavingCompleted
        {
            add { }
            remove { }
        }

        event EventHandler IAddressSpaceEventsOld.SavingBegin
        {
            add { }
            remove { }
        }

        #endregion

        #region Внутренности

        /// <summary>
        /// Root objects. Most add paths look for a root of the same definition before adding one.
        /// LoadRoots fills the list lazily from storage.
        /// </summary>
        private readonly List<IObjectBase> _roots = new List<IObjectBase>();
        /// <summary>
        /// Cache of every loaded or created object, keyed by its current Id. ObjectIdChanged moves
        /// an entry when the object's id changes.
        /// </summary>
        private readonly Dictionary<int, IObjectBase> _objects = new Dictionary<int, IObjectBase>();
        /// <summary>
        /// Links keyed by id, filled only when FillLinksDictionary is set. A new link carries a
        /// negative id from GenerateLinkId until LinkIdChanged moves it to its new key.
        /// </summary>
        private readonly Dictionary<int, ILinkBase> _links = new Dictionary<int, ILinkBase>();
        /// <summary>
        /// Properties keyed by id. Loaded properties enter through LoadObjectProperties, and native
        /// ones enter once PropertyIdChanged reports their id.
        /// </summary>
        private readonly Dictionary<int, IPropertyBase> _properties = new Dictionary<int, IPropertyBase>();
        private readonly IObjectFactory _objectFactory;
        private readonly IPropertyFactory _propertyFactory;
        /// <summary>
        /// Storage source for all lazy loads. Clear sets it to null and Setup replaces it.
        /// </summary>
        private IAddressSpaceStorage _storage;
        /// <summary>
        /// Receives every push of an add, change or removal made through this class. Clear sets it
        /// to null and Setup replaces it.
        /// </summary>
        private IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase> _storageStrategy;
        /// <summary>
        /// True until LoadRoots has run. Setup and MarkLinksForReload(null) set it again, so the
        /// next Roots read reloads from storage.
        /// </summary>
        private bool _needLoadRoots;
        /// <summary>
        /// The last temporary link id handed out. It starts at -1, so the first GenerateLinkId call
        /// returns -2, then -3, and so on.
        /// </summary>
        private int _newLinkId;
        /// <summary>
        /// When set, every load from storage writes an Info entry through _logger.
        /// </summary>
        public bool DebugInFile;
        /// <summary>
        /// Nesting depth of BeginInsertObjects and EndInsertObjects calls.
        /// </summary>
        private int _beginInsertObjectsCounter;
        /// <summary>
        /// Optional preload cache. When present, ObjectById, ObjectsByIds, AddNewLinks and the
        /// Load... methods read records from it instead of from storage.
        /// </summary>
        private AddressSpaceCache _preloadCache;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Every flag starts as true and the roots are marked for lazy loading. Setup later
        /// restores the same defaults after Clear.
        /// </summary>
        public AddressSpace(IDictionary dictionary,
                            IObjectFactory objectFactory,
                            IPropertyFactory propertyFactory,
                            IAddressSpaceStorage storage,
                            IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase> storageStrategy)

        {
            Dictionary = dictionary;
            _objectFactory = objectFactory;
            _propertyFactory = propertyFactory;
            _storage = storage;
            _storageStrategy = storageStrategy;
            _needLoadRoots = true;
            // Makes the first generated link id -2.
            _newLinkId = -1;

            FillLinksDictionary = true;
            FillPropertiesDictionary = true;

            AddNewPropertiesOnLoad = true;
            AddNewRequiredObjectsOnLoad = true;

            _eventsLock = new object();
        }

        public event EventHandler<ObjectBaseCreatedEventArg> ObjectCreated;
        public event EventHandler<ObjectBaseEventArg> ObjectChanged;
        public event EventHandler<ObjectBaseRemovedEventArg> ObjectRemoved;
        public event EventHandler<ObjectBaseBeforeRemoveEventArg> BeforeObjectDelete;
        public event EventHandler<PropertyBaseChangedEventArg> PropertyChanged;
        public event EventHandler<PropertyBaseCreatedEventArg> PropertyCreated;
        public event EventHandler<PropertyBaseRemovedEventArg> PropertyRemoved;
        public event EventHandler<LinkBaseCreatedEventArg> LinkCreated;
        public event EventHandler<LinkBaseRemovedEventArg> LinkRemoved;
        public event EventHandler ChangesBegin;
        public event EventHandler ChangesCompleted;

        /// <summary>
        /// Definition lookup used to resolve definition ids from storage records and the relations
        /// between an owner's definition and a child's.
        /// </summary>
        public IDictionary Dictionary { get; private set; }

        /// <summary>
        /// Заполнять ли словарь связей
        /// </summary>
        public bool FillLinksDictionary { get; private set; }
        /// <summary>
        /// Whether property ids are tracked in _properties. It is set to true by the constructor
        /// and by Setup and is not changed anywhere else.
        /// </summary>
        public bool FillPropertiesDictionary { get; private set; }

        /// <summary>
        /// Добавлять ли свойства при загрузке объекта из БД
        /// </summary>
        public bool AddNewPropertiesOnLoad { get; set; }

        /// <summary>
        /// Добавлять ли необходимые объекты при загрузке объекта из БД
        /// </summary>
        public bool AddNewRequiredObjectsOnLoad { get; set; }

        /// <summary>
        /// Each read takes an upgradeable read scope and escalates to a write scope only on the
        /// first read after the roots were marked for loading. Later reads return the list itself,
        /// not a copy.
        /// </summary>
        public IEnumerable<IObjectBase> Roots
        {
            get
            {
                using (new UpgradeableReadSync(this))
                {
                    if (!_needLoadRoots)
                        return _roots;

                    using (new WriteSync(this))
                    {
                        LoadRoots();
                        return _roots;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null with added false when either end is null. A link that already exists from
        /// the source to the same target with the same relation is returned with added false, so
        /// the caller knows not to push or announce it. Otherwise a link with a generated id is
        /// created and attached to the source's outgoing links and the target's incoming links.
        /// </summary>
        private ILinkBase AddLink(IObjectBase from, IObjectBase to, Relation relation, Source source, out bool added)
        {
            if (from == null || to == null)
            {
                added = false;
                return null;
            }
            ILinkBase link;
            using (new WriteSync(this))
            {
                link = from.Links.FirstOrDefault(l => l.To == to && l.Relation == relation);
                if (link != null)
                {
                    added = false;
                    return link;  

                }
                // Both ends are assumed to implement IObjectInternals. The as casts give null
                // otherwise, and the calls below then fail.
                var toInternals = to as IObjectInternals;
                var fromInternals = from as IObjectInternals;

                link = CreateLink(null, from, to, relation);
                fromInternals.AddLink(link, source);

                toInternals.AddIncomingLink(link);

                added = true;
            }
            return link;
        }

        /// <summary>
        /// Works like AddLink, except that the coefficient and the install and uninstall times are
        /// passed to CreateLink. For example, coefficient 0.5 and install time T give a new link
        /// with K 0.5 and TimeInstall T. An existing link with the same target and relation is
        /// returned as is, keeping its old coefficient and times.
        /// </summary>
        private ILinkBase AddLink2(IObjectBase from, IObjectBase to, Relation relation, double coef, DateTime? linkInstallTime,
            DateTime? linkUninstall, Source source, out bool added)
        {
            if (from == null || to == null)
            {
                added = false;
                return null;
            }
            ILinkBase link;
            using (new WriteSync(this))
            {
                link = from.Links.FirstOrDefault(l => l.To == to && l.Relation == relation);
                if (link != null)
                {
                    added = false;
                    return link;

                }
                var toInternals = to as IObjectInternals;
                var fromInternals = from as IObjectInternals;

                link = CreateLink(null, from, to, relation, coef, linkInstallTime, linkUninstall);
                fromInternals.AddLink(link, source);

                toInternals.AddIncomingLink(link);

                added = true;
            }
            return link;
        }

        /// <summary>
        /// Given an id already present in _links, the cached link is reused after its ends and
        /// relation are checked against the arguments, and its coefficient and times are refreshed.
        /// Otherwise a new Link is built. When FillLinksDictionary is set, the new link is
        /// registered and subscribed to id changes. A null id draws a fresh temporary id from
        /// GenerateLinkId.
        /// </summary>
        private ILinkBase CreateLink(int? id, IObjectBase @from, IObjectBase to, Relation relation, double k = 1, DateTime? timeInstall = null, DateTime? timeUninstall = null)
        {
            int newId = id ?? GenerateLinkId();

            Link result;

            // Ищем в кэше
            using (new WriteSync(this))
            {
                ILinkBase existLink;
                if (_links.TryGetValue(newId, out existLink))
                {
                    // A null from or to skips the comparison for that end. A mismatch throws
                    // AddressSpaceException with both handles in the message.
                    if (from!=null && existLink.From != from)
                        throw new AddressSpaceException(string.Format("Внутренняя ошибка АП: existLink.From(handle {0}) и from (handle {1}) не совпадают!",
                            existLink.From?.Handle, from?.Handle));

                    // Проверка
                    if (existLink.Relation != relation || (to!=null && existLink.To != to) || (from != null && existLink.From != from))
                        throw new AddressSpaceException("Внутренняя ошибка АП: линк в кеше не соответствует передаваемым параметрам!");
                    // Корректировка содкрежимого
                    if (existLink.K != k)
                        existLink.K = k; // Устанавливаем
                    // TimeInstall is overwritten only when a value is given and it differs from
                    // the cached value. A null timeInstall leaves the cached value untouched.
                    if (timeInstall != null)
                    {
                        DateTime dt = existLink.TimeInstall;
                        if (timeInstall != null && dt != timeInstall.GetValueOrDefault())
                        {
                            existLink.TimeInstall = timeInstall.Value;
                        }
                    }
                    // Example: with a cached TimeUninstall of null and a new value T, the
                    // condition falls to dtc != null and sets T. A cached T with a new T changes
                    // nothing. A null argument never clears an existing uninstall time.
                    if (timeUninstall != null)
                    {
                        var dt = existLink.TimeUninstall;
                        var dtc = timeUninstall;
                        if (dt!=null?dt.GetValueOrDefault() != dtc.GetValueOrDefault(): dtc!=null)
                        {
                            existLink.TimeUninstall = timeUninstall.Value;
                        }
                    }
                    return existLink;
                }
            }

            // The link is built outside the lock. The second write scope below checks the key
            // again, so a link registered under the same id in the meantime raises an error
            // instead of being overwritten.
            result = new Link(newId, from, to, relation, this, k, timeInstall, timeUninstall);

            if (FillLinksDictionary)
            {
                using (new WriteSync(this))
                {
                    if (_links.ContainsKey(result.Id))
                    {
                        throw new AddressSpaceException
                            (string.Format("Ошибка при добавлении линка с ИД {0} в кеш. Он уже добавлен!", result.Id));

                    }
                    _links.Add(result.Id, result);
                }
                // Only links entered in _links are subscribed, so LinkIdChanged always has an
                // entry to move.
                result.IdChanged += LinkIdChanged;
            }

            return result;
        }

        /// <summary>
        /// Moves the cache entry from the old id to the new one. Add throws if the new id is
        /// already mapped.
        /// </summary>
        private void LinkIdChanged(object sender, LinkBaseIdChangedEventArg e)
        {
            using (new WriteSync(this))
            {
                _links.Remove(e.OldId);
                _links.Add(e.NewId, e.Link);
            }
        }

        /// <summary>
        /// Interlocked keeps concurrent callers from receiving the same temporary id.
        /// </summary>
        private int GenerateLinkId() => Interlocked.Decrement(ref _newLinkId);

        /// <summary>
        /// Attaches a stored link between two objects in memory. If the source already has a link
        /// to an object with the same id and relation, that link takes the stored id, coefficient
        /// and times, and null is returned so that callers raise no LinkCreated for it. Otherwise
        /// CreateLink reuses or builds the link under its stored id, and the link is added to both
        /// ends with Source.Dependencies.
        /// </summary>
        private ILinkBase AddLinkFromBase(IObjectBase from, IObjectBase to, AddressSpaceStorage.LinkObjectInfo linkInfo)
        {
            var fromInternals = from as IObjectInternals;

            // Compares target ids, not instances.
            var existLink = fromInternals.GetLinks().FirstOrDefault(l => l.To.Id == to.Id && l.Relation == linkInfo.Relation);
            if (existLink != null)
            {
                (existLink as ILinkInternals).SetId(linkInfo.LinkId);
                (existLink as ILinkInternals).SetK(linkInfo.Coef);
                (existLink as ILinkInternals).SetTimeInstall(linkInfo.TimeInstall);
                (existLink as ILinkInternals).SetTimeUninstall(linkInfo.TimeUninstall);
                return null;
            }

            existLink = CreateLink(linkInfo.LinkId, from, to, linkInfo.Relation, linkInfo.Coef, linkInfo.TimeInstall,
                linkInfo.TimeUninstall);

            fromInternals.AddLink(existLink, Source.Dependencies);
            
            (to as IObjectInternals).AddIncomingLink(existLink);

            return existLink;
        }

        /// <summary>
        /// Resolves the definition from the stored definition id. If the dictionary returns null,
        /// AddObjectFromBase returns null without creating anything.
        /// </summary>
        private IObjectBase AddObject(IObjectBase owner, AddressSpaceStorage.ObjectInfo objectInfo, AddressSpaceStorage.LinkObjectInfo link)
        {
            return AddObjectFromBase(owner, Dictionary.GetObjectByID(objectInfo.DefinitionId), objectInfo, link);
        }

        /// <summary>
        /// Materialises a stored object under an owner, or as a root when the owner is null, and
        /// links it with the stored link data. Its id and name come from the record. Objects and
        /// links are created with Source.Dependencies, and nothing is pushed to storage here.
        /// </summary>
        private IObjectBase AddObjectFromBase(IObjectBase owner, IObjectDefinition objectDefinition, AddressSpaceStorage.ObjectInfo objectInfo, AddressSpaceStorage.LinkObjectInfo linkInfo)
        {
            if (objectDefinition == null)
                return null;

            try
            {
                using (new InsertObjectsNotifier(this))
                {
                    ILinkBase newLink = null;
                    IObjectBase newInstance = null;

                    // The root branch ignores linkInfo. A definition whose type is not Root throws
                    // before anything is created.
                    if (owner == null)
                    {
                        //проверим тип объекта, который хотим добавить в корень
                        if (objectDefinition.Type != ObjectType.Root)
                            throw new AddressSpaceException(string.Format(
                                "Добавляемый в корень объект, с определением {0} не является корневым", objectDefinition.ID));
                        IObjectBase existRoot = null;
                        using (new WriteSync(this))
                        {
                            // A root of this definition that is already present is returned, and
                            // the record's id and name are ignored.
                            existRoot = this.Root(objectDefinition.ID);
                            if (existRoot != null)
                                return existRoot;

                            newInstance = CreateInstance(objectDefinition, Source.Dependencies);

                            newInstance.Name = objectInfo.Name;
                            
                            (newInstance as IObjectInternals).SetId(objectInfo.Id);

                            GiveToObjectOurInternals(newInstance);
                            _roots.Add(newInstance);

                            AddToCache(newInstance);   
                        }
                        // Raised after the write scope has ended.
                        NotifyObjectCreated(newInstance, Source.Dependencies);

                        return newInstance;
                    }

                    try
                    {
                        using (new WriteSync(this))
                        {
                            IObjectBase result = null;
                            // The object is already cached, so only the link from the owner is
                            // attached or refreshed. No ObjectCreated fires because newInstance
                            // stays null.
                            if (_objects.TryGetValue(objectInfo.Id, out result))
                            {
                                newLink = AddLinkFromBase(owner, result, linkInfo);
                                return result;
                            }


                            result = CreateInstance(objectDefinition, Source.Dependencies);
                            result.Name = objectInfo.Name;

                            GiveToObjectOurInternals(result);

                            (result as IObjectInternals).SetId(objectInfo.Id);
                            newInstance = result;

                            AddToCache(result);
                            newLink = AddLinkFromBase(owner, result, linkInfo);

                            return result;
                        }
                    }
                    finally
                    {
                        // The finally block announces whatever was created, even if linking threw,
                        // and runs after the write scope has ended. A refreshed existing link
                        // leaves newLink null, so it is not announced.
                        if (newInstance != null)
                            NotifyObjectCreated(newInstance, Source.Dependencies);
                        if (newLink != null)
                            NotifyLinkCreated(newLink, Source.Dependencies);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with the owner's full name, or a fixed root label when there is no owner,
                // and then rethrows the original exception.
                var ownerName = owner != null ? owner.FullName() : "Корень";
                var msg = $"Сбой при добавлении объекта {objectDefinition.Name} в {ownerName}";
                LogManager.GetCurrentClassLogger().Error(ex, msg);
                throw;
            }

        }

        /// <summary>
        /// Materialises a stored object without any links. A cached id returns the cached instance.
        /// Otherwise a new instance gets the stored id and name and is cached. A Root-type object
        /// joins _roots unless a root of the same definition is already listed; in that case it is
        /// cached but not listed as a root.
        /// </summary>
        private IObjectBase AddObjectFromBase(IObjectDefinition objectDefinition, AddressSpaceStorage.ObjectInfo objectInfo)
        {
            using (new InsertObjectsNotifier(this))
            {
                IObjectBase newInstance = null;
                try
                {
                    using (new WriteSync(this))
                    {
                        IObjectBase result = null;
                        if (_objects.TryGetValue(objectInfo.Id, out result))
                        {
                            return result;
                        }

                        newInstance = CreateInstance(objectDefinition, Source.Dependencies);
                        newInstance.Name = objectInfo.Name;

                        (newInstance as IObjectInternals).SetId(objectInfo.Id);

                        GiveToObjectOurInternals(newInstance);

                        AddToCache(newInstance);

                        if (newInstance.Definition.Type == ObjectType.Root && !_roots.Any(r => r.Definition.ID == newInstance.Definition.ID))
                            _roots.Add(newInstance);
                        return newInstance;
                    }
                }
                finally
                {
                    if (newInstance != null)
                        NotifyObjectCreated(newInstance, Source.Dependencies);
                }
            }
        }

        /// <summary>
        /// With no owner this becomes a plain root add, and the name, coefficient and link times
        /// are dropped. With an owner the call goes to AddSubObjectEx, which always receives number
        /// -1 and an external call source.
        /// </summary>
        private IObjectBase AddObject(IObjectBase owner, IObjectDefinition objectDefinition, string nameObj, double coef, DateTime linkInstallTime, DateTime? linkUninstall, int number, CallSource callSource, TLTypeInsert? tlInsertType = null) 
        {
            if (owner == null)
                return AddObject(owner, objectDefinition, number, callSource, tlInsertType);
            else
                return AddSubObjectEx(owner, objectDefinition, nameObj, coef, linkInstallTime, linkUninstall, -1, CallSource.External);
        }

        /// <summary>
        /// The main add path for new objects. It creates a root when there is no owner, and
        /// otherwise creates a child linked from the owner. Both branches push the new object to
        /// storage and raise ObjectCreated.
        /// </summary>
        private IObjectBase AddObject(IObjectBase owner, IObjectDefinition objectDefinition, int number, CallSource callSource, TLTypeInsert? tlInsertType = null,
            string name = null, params PropertyValue[] values)
        {
            // The root branch ignores the name, number and property values. An existing root of
            // the same definition is returned without error and without any event.
            if (owner == null)
            {
                //проверим тип объекта, который хотим добавить в корень
                if (objectDefinition.Type != ObjectType.Root)
                    throw new AddressSpaceException(string.Format(
                        "Добавляемый в корень объект, с определением {0} не является корневым", objectDefinition.ID));

                IObjectBase newInstance = null;
                try
                {
                    using (new WriteSync(this))
                    {
                        var existingRoot = _roots.FirstOrDefault(r => r.Definition.ID == objectDefinition.ID);
                        if (existingRoot != null)
                            return existingRoot;

                        newInstance = CreateInstance(objectDefinition, Source.Native);

                        _roots.Add(newInstance);

                        GiveToObjectOurInternals(newInstance);

                        AddToCache(newInstance);

                        // Pushed to storage inside the write scope. ObjectCreated follows from the
                        // finally block once the scope has been left.
                        _storageStrategy.PushAddObject(newInstance);
                      
                        return newInstance;
                    }
                }
                finally
                {
                    if (newInstance != null)
                        NotifyObjectCreated(newInstance, Source.Native);
                }
            }

            IObjectDefinition finalDefinition;
            Relation finalRelationType = default(Relation);
            string messageTypeInsert = null;
            
            using (new InsertObjectsNotifier(this))
            {
                finalDefinition = objectDefinition;

                // The dictionary must define a relation from the owner's definition to the new
                // definition. Without one, NoRelationException is thrown before anything is
                // created.
                var relation = Dictionary.RelationBetweenObjects(owner.Definition, objectDefinition);

                if (relation == null)
                    throw new NoRelationException(owner.Definition, objectDefinition);

                // -1 stands for no number given. For example, number -1 with a DefaultNumber of 1
                // gives 1.
                if (number == -1)
                    number = relation.DefaultNumber;

                // When no insert type is given, it follows the call source: external calls count
                // as PushBack and internal calls as Internal.
                if (!tlInsertType.HasValue)
                    tlInsertType = callSource == CallSource.External ? TLTypeInsert.PushBack : TLTypeInsert.Internal;

                // Without logic installed by SetLogic, the relation type is used unchanged, and
                // the name falls back to the definition name only when the caller passed none.
                // With logic installed, InsertNewNode may replace the definition, number and
                // relation type, and its out name replaces any name the caller passed.
                if (_trickyLogic == null)
                {
                    if (string.IsNullOrEmpty(name))
                        name = finalDefinition.Name;
                    finalRelationType = relation.Type;
                    messageTypeInsert = string.Empty;
                }
                else
                    number = _trickyLogic.InsertNewNode((IObject)owner, ref finalDefinition, number, tlInsertType.Value, out name,
                        out messageTypeInsert, out finalRelationType);

                // A number below -1 aborts with messageTypeInsert as the exception text. If the
                // logic instead sets finalDefinition to null, nothing is created and null is
                // returned.
                if (number < -1)
                    throw new AddressSpaceException(messageTypeInsert);
                if (finalDefinition != null) 
                {                    
                    var source = Source.Native;

                    // CreateInstance already adds one property per definition property. The passed
                    // values are then applied by property type through Set.
                    IObjectBase newInstance = CreateInstance(finalDefinition, source);

                    GiveToObjectOurInternals(newInstance);

                    newInstance.Name = name;
                    newInstance.SetNumber(number);

                    // Cached under the id the factory assigned. NotifyObjectCreated below
                    // subscribes ObjectIdChanged, which moves the entry when the id changes.
                    AddToCache(newInstance);

                    foreach (var value in values)
                    {
                        newInstance.Set(value.Type, value.Value);
                    }
                    
                    // ObjectCreated and then one PropertyCreated per property fire before the
                    // owner link exists, so handlers cannot yet reach the new object through the
                    // owner's links.
                    NotifyObjectCreated(newInstance, source);

                    foreach (var property in newInstance.Properties)
                        NotifyPropertyCreated(property, source);

                    bool added;
                    ILinkBase link;
                    // The link is made after the object-created event, and the object is pushed to
                    // storage before the link event fires. Both run under the write lock, as for a
                    // root, so another thread finds the linked object only once it is stored.
                    using (new WriteSync(this))
                    {
                        link = AddLink(owner, newInstance, finalRelationType, source, out added);
                        _storageStrategy.PushAddObject(newInstance);
                    }

                    // Raised after the write scope has ended. The object is already in storage by
                    // this point.
                    NotifyLinkCreated(link, source);
                    return newInstance;
                }
                return null;
            }
        }
 

        /// <summary>
        /// Добавляет подобъект
        /// </summary>
        /// <param name="owner">Объект, для которого создают подобъект</param>
        /// <param name="objectDefinition">Определение нового объекта</param>
        /// <param name="nameObj">Имя создаваемого объекта</param>
        /// <param name="coef">Коэффициент распределения</param>
        /// <param name="linkInstallTime">Время связи между объектами</param>
        /// <param name="linkUninstallTime">Время разрыва связи между объектами</param>
        /// <param name="number">Номер создаваемого объекта</param>
        /// <param name="callSource">Внешний или внутренний вызов</param>
        /// <param name="tlInsertType">Способ добавления объекта</param>
        private IObjectBase AddSubObjectEx(IObjectBase owner, IObjectDefinition objectDefinition, string nameObj, double coef,
            DateTime? linkInstallTime, DateTime? linkUninstallTime, int number, CallSource callSource, 
            TLTypeInsert? tlInsertType = null)
        {
            // Follows the same steps as the owner branch of the main AddObject, with three
            // differences: nameObj, when not null, wins over both the definition name and the
            // logic's name; no property values are applied; and the link is created through
            // AddLink2 with the given coefficient and times.
            IObjectDefinition finalDefinition;
            Relation finalRelationType = default(Relation);
            string messageTypeInsert = null;
            string name = null;
            using (new InsertObjectsNotifier(this))
            {
                finalDefinition = objectDefinition;

                var relation = Dictionary.RelationBetweenObjects(owner.Definition, objectDefinition);

                if (relation == null)
                    throw new NoRelationException(owner.Definition, objectDefinition);

                if (number == -1)
                    number = relation.DefaultNumber;

                // The only caller here passes External, so the default insert type on this path is
                // PushBack.
                if (!tlInsertType.HasValue)
                    tlInsertType = callSource == CallSource.External ? TLTypeInsert.PushBack : TLTypeInsert.Internal;

                if (_trickyLogic == null)
                {
                    name = finalDefinition.Name;
                    finalRelationType = relation.Type;
                    messageTypeInsert = String.Empty;
                }
                else
                    number = _trickyLogic.InsertNewNode((IObject)owner, ref finalDefinition, number, tlInsertType.Value, out name,
                        out messageTypeInsert, out finalRelationType);

                if (number < -1)
                    throw new AddressSpaceException(messageTypeInsert);

                if (finalDefinition != null)
                {
                    var source = Source.Native;
                    IObjectBase newInstance = CreateInstance(finalDefinition, source);

                    GiveToObjectOurInternals(newInstance);

                    // Example: nameObj null with no logic gives the definition name. A non-null
                    // nameObj is used whatever name the logic returned.
                    newInstance.Name = nameObj ?? name;
                    newInstance.SetNumber(number);

                    AddToCache(newInstance);

                    NotifyObjectCreated(newInstance, source);

                    foreach (var property in newInstance.Properties)
                        NotifyPropertyCreated(property, source);

                    bool added;
                    ILinkBase link;

                    using (new WriteSync(this))
                    {
                        link = AddLink2(owner, newInstance, finalRelationType, coef, linkInstallTime, linkUninstallTime, source, out added);
                        _storageStrategy.PushAddObject(newInstance);
                    }

                    NotifyLinkCreated(link, source);
                    return newInstance;
                }
                return null;
            }
        }

        /// <summary>
        /// Creates the object through the factory, names it after its definition and adds one fresh
        /// property per property definition, all tagged with the same source. Nothing is cached,
        /// linked or announced here.
        /// </summary>
        private IObjectBase CreateInstance(IObjectDefinition objectDefinition, Source source)
        {
            var instance = _objectFactory.CreateInstance(this, objectDefinition, source);
            instance.Name = objectDefinition.Name;

            var objectInternals = instance as IObjectInternals;
            foreach (var propDef in objectDefinition.Properties)
            {
                var property = _propertyFactory.CreateInstance(propDef, source);
                objectInternals.AddProperty(property);
            }
            return instance;
        }

        /// <summary>
        /// Reads every root record from storage. A root already held with the same id only has its
        /// name refreshed. Each unknown record is added through the root branch of
        /// AddObjectFromBase, which ignores the Joint link info passed with it. The flag is cleared
        /// right after the storage read, so if that read throws the flag stays set and the next
        /// Roots read tries again.
        /// </summary>
        private void LoadRoots()
        {
            var rootsInfo = _storage.RootObjects();
            _needLoadRoots = false;

            using (new WriteSync(this))
            {
                foreach (var objectInfo in rootsInfo)
                {
                    int infoObjectId = objectInfo.Id;
                    var existInstance = _roots.FirstOrDefault(o => o.Id == infoObjectId);
                    if (existInstance != null)
                    {
                        existInstance.Name = objectInfo.Name;
                        continue;
                    }

                    try
                    {
                        // A record whose definition is not of Root type throws in
                        // AddObjectFromBase and is skipped by the catch. A record whose definition
                        // the dictionary cannot resolve returns null and adds nothing.
                        var newObject = AddObject(null, objectInfo,
                            new AddressSpaceStorage.LinkObjectInfo {Relation = Relation.Joint});
                    }
                    catch (Exception e)
                    {
                        // Эту ошибку игнорируем, т.к. это может произойти при загрузке бэкапа
                        // В ней содержится дубликат корневого типа
                    }
                }
            }
        }

        /// <summary>
        /// Gives the object this instance as its address-space internals. The paths that cache an
        /// object call this before AddToCache.
        /// </summary>
        private void GiveToObjectOurInternals(IObjectBase instance)
        {
            (instance as IObjectInternals).SetAddressSpaceInternals(this);
        }

        /// <summary>
        /// Raised before anything is changed or pushed to storage, so handlers still see the object
        /// with all of its links. The older event fires first.
        /// </summary>
        private void NotifyBeforeObjectRemove(IObjectBase @object)
        {
            NotifyBeforeObjectRemoveOld(@object);
            if (BeforeObjectDelete != null)
                new ObjectBaseBeforeRemoveEventArg(@object).Raise(this, ref BeforeObjectDelete);
        }

        /// <summary>
        /// The older LinkCreated fires first, then the newer event with the same link and source.
        /// </summary>
        private void NotifyLinkCreated(ILinkBase link, Source source)
        {
            NotifyLinkCreatedOld(link, source);
            if (LinkCreated != null)
                new LinkBaseCreatedEventArg(link, source).Raise(this, ref LinkCreated);
        }

        /// <summary>
        /// On removal paths this is raised while the write scopes of the removal are still held.
        /// </summary>
        private void NotifyLinkRemoved(ILinkBase link)
        {
            if (LinkRemoved != null)
                new LinkBaseRemovedEventArg(link).Raise(this, ref LinkRemoved);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id. The exception is logged and swallowed, so the
        /// earlier object keeps the slot and the new one is not cached.
        /// </summary>
        private void AddToCache(IObjectBase @object)
        {
            try
            {
                using (new WriteSync(this))
                {
                    _objects.Add(@object.Id, @object);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при добавлении объекта в кэш");
            }
        }

        /// <summary>
        /// Also subscribes ObjectIdChanged, so only objects announced here have their cache key
        /// follow later id changes.
        /// </summary>
        private void NotifyObjectCreated(IObjectBase @object, Source source)
        {
            (@object as IObjectInternals).IdChanged += ObjectIdChanged;
            if (ObjectCreated != null)
                new ObjectBaseCreatedEventArg(@object, source).Raise(this, ref ObjectCreated);
        }

        private void NotifyObjectChanged(IObjectBase @object)
        {
            if (ObjectChanged != null)
                new ObjectBaseEventArg(@object).Raise(this, ref ObjectChanged);
        }

        /// <summary>
        /// After both removal events, each property gets a PropertyRemoved event. When property
        /// tracking is on, properties with an id of 0 or above are then taken out of _properties.
        /// </summary>
        private void NotifyObjectRemoved(IObjectBase @object)
        {
            NotifyObjectRemovedOld(@object);
            if (ObjectRemoved != null)
                new ObjectBaseRemovedEventArg(@object).Raise(this, ref ObjectRemoved);

            foreach (var property in (@object as IObjectInternals).GetProperties())
                NotifyPropertyRemoved(property);

            if (FillPropertiesDictionary)
            {
                using (new WriteSync(this))
                {
                    foreach (var property in @object.Properties)
                    {
                        if (property.Id >= 0)
                            _properties.Remove(property.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Only Native properties subscribe to PropertyIdChanged. Loaded properties are entered in
        /// _properties by LoadObjectProperties under their stored id.
        /// </summary>
        private void NotifyPropertyCreated(IPropertyBase property, Source source)
        {
            NotifyPropertyCreatedOld(property, source);
            if (PropertyCreated != null)
                new PropertyBaseCreatedEventArg(property, source).Raise(this, ref PropertyCreated);
            if (source == Source.Native && FillPropertiesDictionary)
                (property as IPropertyInternals).IdChanged += PropertyIdChanged;
        }

        private void NotifyPropertyRemoved(IPropertyBase property)
        {
            NotifyPropertyRemovedOld(property, Source.Native);
            if (PropertyRemoved != null)
                new PropertyBaseRemovedEventArg(property).Raise(this, ref PropertyRemoved);
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes itself and then adds the property under its new id.
        /// Add throws if that id is already mapped.
        /// </summary>
        private void PropertyIdChanged(object sender, PropertyBaseIdChangedEventArg e)
        {
            (e.Property as IPropertyInternals).IdChanged -= PropertyIdChanged;
            using (new WriteSync(this))
            {
                _properties.Add(e.NewId, e.Property);
            }
        }

        /// <summary>
        /// Re-keys the cached object. The new key is read from the object itself, not from the
        /// event's new-id field.
        /// </summary>
        private void ObjectIdChanged(object sender, ObjectBaseIdChangedEventArg e)
        {
            using (new WriteSync(this))
            {
                _objects.Remove(e.OldId);
                _objects.Add(e.Object.Id, e.Object);
            }
        }
        #endregion

        #region Публичные функции

        /// <summary>
        /// Pushes to storage and raises LinkCreated only when a new link was made. A repeated call
        /// with the same ends and relation returns the existing link silently, and a null end
        /// returns null.
        /// </summary>
        public ILinkBase AddLink(IObjectBase from, IObjectBase to, Relation relation)
        {
            bool added;
            var source = Source.Native;
            var result = AddLink(from, to, relation, source, out added);
            if (added)
            {
                _storageStrategy.PushLinkObject(result);
                NotifyLinkCreated(result, source);
            }

            return result;
        }

        /// <summary>
        /// Like AddLink, but with coefficient 1, the given install time and no uninstall time.
        /// </summary>
        public ILinkBase AddLink2(IObjectBase from, IObjectBase to, Relation relation, DateTime installTime)
        {
            bool added;
            var source = Source.Native;
            var result = AddLink2(@from, to, relation, 1, installTime, null, source, out added);
            if (added)
            {
                _storageStrategy.PushLinkObject(result);
                NotifyLinkCreated(result, source);
            }

            return result;
        }

        /// <summary>
        /// Uses number -1, so the relation's default number applies. When the owner is null, the
        /// root branch is taken instead.
        /// </summary>
        public IObjectBase AddObject(IObjectBase owner, IObjectDefinition objectDefinition)
        {
            return AddObject(owner, objectDefinition, -1, CallSource.External);
        }

        /// <summary>
        /// Добавляет объект к конкретному владельцу
        /// </summary>
        public IObjectBase AddObject(IObjectBase owner, IObjectDefinition objectDefinition, string name, params PropertyValue[] values)
        {
            // Если передается свойство с № узла то заполним его
            int number = -1;


            // Example: a NumberID value of 7 or "7" gives number 7. A null value gives 0, because
            // Convert.ToInt32 maps null to 0. A value it rejects, such as "abc", leaves -1, so the
            // default number is used. All values are also applied to the new object as properties.
            if (values.Any(p => p.Type == PropertyType.NumberID))
            {
                var val = values.First(p => p.Type == PropertyType.NumberID).Value;
                try
                {
                    number = Convert.ToInt32(val);
                }
                catch (Exception)
                {
                    number = -1;
                }
            }

            return AddObject(owner, objectDefinition, number, CallSource.External, null, name, values);
        }

        public IObjectBase AddObject2(IObjectBase owner, IObjectDefinition objectDefinition, string nameObj, double coef,
            DateTime linkInstallTime, DateTime? linkUninstall)
        {
            // The number is always -1 and the call source External. The coefficient and link times
            // take effect only when there is an owner.
            return AddObject(owner, objectDefinition, nameObj, coef, linkInstallTime, linkUninstall, -1, CallSource.External);
        }

        /// <summary>
        /// Создать новый объект для определения, но не добавляет его нигде
        /// </summary>
        public IObjectBase CreateObjectInstance(IObjectDefinition definition)
        {
            // Returns a Native instance with all of its definition's properties, without caching,
            // linking or announcing it.
            return CreateInstance(definition, Source.Native);
        }


        /// <summary>
        /// Удаляет объект
        /// </summary>
        public void RemoveObject(IObjectBase @object)
        {
            // A public removal counts as external, so it is pushed to storage. Objects removed
            // later by the cascade count as internal and are not pushed.
            RemoveObject(@object, CallSource.External);
        }

        /// <summary>
        /// Removal order: the before-delete event, the storage push for external calls, then, under
        /// the write scope, the cache and root entries, the incoming links, the outgoing links and
        /// finally the removal events. A null object is ignored.
        /// </summary>
        private void RemoveObject(IObjectBase @object, CallSource callSource)
        {
            if (@object == null)
                return;

            NotifyBeforeObjectRemove(@object);

            if (callSource == CallSource.External)
                _storageStrategy.PushRemoveObject(@object);

            using (new WriteSync(this))
            {
                _objects.Remove(@object.Id);
                if(@object.Definition.Type == ObjectType.Root)
                    _roots.Remove(@object);

                using (new WriteSync(@object as ISynchronizable))
                {
                    IObjectInternals objectInternals = @object as IObjectInternals;
                    // Copied with ToList because removing links changes the collections being
                    // enumerated. Each incoming link is taken off both ends and out of _links
                    // directly rather than through RemoveLink, so the sources are never checked
                    // for removal.
                    foreach (var link in objectInternals.GetIncomingLinks().ToList())
                    {
                        objectInternals.RemoveIncomingLink(link);
                        var fromInternal = link.From as IObjectInternals;
                        using (new WriteSync(fromInternal))
                        {
                            fromInternal.RemoveLink(link);
                            if (FillLinksDictionary)
                                _links.Remove(link.Id);
                            NotifyLinkRemoved(link);
                        }
                    }


                    // Outgoing links go through RemoveLink as internal calls, so a target left
                    // with no incoming links is removed in turn. Example: with A→B and B→C,
                    // removing A removes B and then C, provided neither has any other parent.
                    foreach (var link in objectInternals.GetLinks().ToList())
                    {
                        RemoveLink(link, CallSource.Internal);
                    }

                    // Raised while the object's own write scope is still held, after all of its
                    // links are gone.
                    NotifyObjectRemoved(@object);
                }
            }
        }

        /// <summary>
        /// Storage sees only external removals. Internal calls, whether from a cascade or from
        /// RemoveFromCache, change only memory and raise events.
        /// </summary>
        private void RemoveLink(ILinkBase link, CallSource callSource)
        {
            if (callSource == CallSource.External)
                _storageStrategy.PushRemoveLink(link);
            using (new WriteSync(this))
            {
                var fromInternals = link.From as IObjectInternals;
                var toInternals = link.To as IObjectInternals;

                using (new WriteSync(fromInternals))
                {
                    fromInternals.RemoveLink(link);
                }

                IObjectBase objectMustRemove = null;
                using (new WriteSync(toInternals))
                {
                    toInternals.RemoveIncomingLink(link);
                    // The target is queued for removal when this was its last incoming link.
                    if (!toInternals.GetIncomingLinks().Any())
                        objectMustRemove = link.To;
                }

                if (FillLinksDictionary)
                    _links.Remove(link.Id);


                NotifyLinkRemoved(link);

                // The orphaned target is removed as an internal call, still inside this write
                // scope. Its removal repeats the same cascade for its own outgoing links.
                if (objectMustRemove != null)
                {
                    RemoveObject(objectMustRemove, CallSource.Internal);
                }
            }
        }

        /// <summary>
        /// Performs the same removal and cascade as RemoveLink. The only difference is that
        /// external calls push PushRemoveLink2 with deleteTime.
        /// </summary>
        private void RemoveLink2(ILinkBase link, CallSource callSource, DateTime deleteTime)
        {
            if (callSource == CallSource.External)
                _storageStrategy.PushRemoveLink2(link, deleteTime);
            using (new WriteSync(this))
            {
                var fromInternals = link.From as IObjectInternals;
                var toInternals = link.To as IObjectInternals;

                using (new WriteSync(fromInternals))
                {
                    fromInternals.RemoveLink(link);
                }

                IObjectBase objectMustRemove = null;
                using (new WriteSync(toInternals))
                {
                    toInternals.RemoveIncomingLink(link);
                    if (!toInternals.GetIncomingLinks().Any())
                        objectMustRemove = link.To;
                }

                if (FillLinksDictionary)
                    _links.Remove(link.Id);


                NotifyLinkRemoved(link);

                if (objectMustRemove != null)
                {
                    RemoveObject(objectMustRemove, CallSource.Internal);
                }
            }
        }

        public void RemoveLink(ILinkBase link)
        {
            // External, so the removal is pushed to storage before memory is changed.
            RemoveLink(link, CallSource.External);
        }

        public void RemoveLink2(ILinkBase link, DateTime deleteTime)
        {
            RemoveLink2(link, CallSource.External, deleteTime);
        }

        /// <summary>
        /// Returns a copy of the cached objects, so callers can iterate it while the cache changes.
        /// Objects not yet loaded are not included.
        /// </summary>
        public IEnumerable<IObjectBase> LoadedObjects
        {
            get
            {
                return _objects.Values.ToList(); 
            }
        }


        /// <summary>
        /// Получить объект по его ИД
        /// </summary>
        public IObjectBase ObjectById(int id)
        {
            // Checks the cache first under a read scope. On a miss the record comes from the
            // preload cache when one exists, otherwise from storage with deleted records filtered
            // out, and a missing or deleted record gives null. The record becomes an object
            // through AddObjectFromBase, which checks the cache again under the write scope, so
            // two threads missing at the same time end up with one instance. Links and properties
            // are not loaded here.
            AddressSpaceStorage.ObjectInfo objectInfo;

            using (new ReadSync(this))
            {
                IObjectBase existObj;
                if (_objects.TryGetValue(id, out existObj))
                    return existObj;
            }

            objectInfo = null;
            if (_preloadCache == null)
            {

                var notDeleted = _storage.GetObjects(new[] {id}).Where(o => !o.IsDeleted);
                if (notDeleted == null || !notDeleted.Any())
                    return null;
                objectInfo = notDeleted.FirstOrDefault();
                if (DebugInFile)
                    _logger.Info($"Загружены объекты из базы Id={objectInfo.Id} Name={objectInfo.Name}");
            }
            else
                objectInfo = _preloadCache.GetObject(id);

            // The preload cache may return null or a deleted record, and both give null.
            if (objectInfo == null || objectInfo.IsDeleted)
                return null;

            using (new WriteSync(this))
            {
                using (new InsertObjectsNotifier(this))
                {
                    return AddObjectFromBase(Dictionary.GetObjectByID(objectInfo.DefinitionId), objectInfo);
                }
            }
        }

        /// <summary>
        /// Получить список объектов по их ИД
        /// </summary>
        public IEnumerable<IObjectBase> ObjectsByIds(IEnumerable<int> ids)
        {
            // The result lists cached objects in the order of ids, followed by loaded ones in the
            // order returned by storage or the preload cache. A repeated cached id appears twice,
            // while repeated missing ids are loaded once because of the HashSet. Ids with no
            // record, or only a deleted one, are left out.
            List<IObjectBase> result = new List<IObjectBase>();
            HashSet<int> idsToLoad = new HashSet<int>();
            using (new ReadSync(this))
            {
                foreach (var id in ids)
                {
                    IObjectBase existObj;
                    if (_objects.TryGetValue(id, out existObj))
                    {
                        result.Add(existObj);
                        continue;
                    }

                    idsToLoad.Add(id);
                }
            }

            if (idsToLoad.Any())
            {
                IEnumerable<AddressSpaceStorage.ObjectInfo> objectsInfo = null;
                if (_preloadCache == null)
                {
                    objectsInfo = _storage.GetObjects(idsToLoad);
                }
                else
                {
                    Dictionary<int, AddressSpaceStorage.ObjectInfo> dictionaryObjects = null;
                    // The preload cache fills a dictionary keyed by id, and only its values are
                    // used.
                    _preloadCache.GetObjects(idsToLoad, out dictionaryObjects);
                    objectsInfo = dictionaryObjects.Values;
                }

                objectsInfo = objectsInfo.Where(o => !o.IsDeleted);

                using (new WriteSync(this))
                {
                    using (new InsertObjectsNotifier(this))
                    {
                        foreach (var objectInfo in objectsInfo)
                        {
                            var newInstance = AddObjectFromBase(Dictionary.GetObjectByID(objectInfo.DefinitionId), objectInfo);
                            result.Add(newInstance);
                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Получить все объекты по определению
        /// </summary>
        public virtual IEnumerable<IObjectBase> ObjectsByDefinitionId(int id)
        {
            // Queries storage for every object of the definition, then resolves each id through
            // ObjectById, so cached instances are reused and the others are loaded one by one. An
            // id that ObjectById cannot resolve, such as a deleted record, appears as null in the
            // list. Without storage the result is empty.
            IEnumerable<AddressSpaceStorage.ObjectInfo> objectsInfo = null;
            objectsInfo = _storage?.GetObjectsByTypes(new[] {id}).ToList();
            if (objectsInfo == null || !objectsInfo.Any())
                return new List<IObjectBase>(0);

            using (new UpgradeableReadSync(this))
            {
                using (new InsertObjectsNotifier(this))
                {
                    return objectsInfo.Select(dbo => ObjectById(dbo.Id)).ToList();
                }
            }
        }

        /// <summary>
        /// Drops both caches and disconnects storage. The strategy is released, storage is cleared
        /// and released, and temporary link ids restart at -2. Setup installs new storage
        /// afterwards.
        /// </summary>
        public void Clear()
        {
            ClearPreloadCache();
            ClearCache();
            using (new WriteSync(this))
            {
                if (_storageStrategy != null)
                {
                    _storageStrategy = null;
                }

                if (_storage != null)
                {
                    _storage.Clear();
                    _storage = null;
                }

                _newLinkId = -1;
            }
        }

        public void Setup(IAddressSpaceStorage storage,
            IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase> storageStrategy)
        {
            // Clear runs first, so every cached object, link and property is gone before the new
            // storage and strategy are set and the roots are marked for reloading.
            Clear();
            _storage = storage;
            _storageStrategy = storageStrategy;
            _needLoadRoots = true;
            FillLinksDictionary = true;
            FillPropertiesDictionary = true;
            AddNewPropertiesOnLoad = true;
            AddNewRequiredObjectsOnLoad = true;
        }

        #endregion

        /// <summary>
        /// Loads and links the targets of stored links that the object does not yet have. An empty
        /// list, or a list with nothing new, returns before any lookup.
        /// </summary>
        private void AddNewLinks(IObjectBase @object, List<AddressSpaceStorage.LinkObjectInfo> links)
        {
            if (!links.Any())
                return;

            var objectLinks = (@object as IObjectInternals).GetLinks();

            // A stored link counts as new when the object has no link with the same relation to an
            // object of that id. For example, stored links to 5 and 6, with only a link to 5
            // present, leave only 6 to load.
            var newLinks = links.Where(l => objectLinks.FirstOrDefault(ol => ol.Relation == l.Relation && ol.To.Id == l.ObjectId) == null).ToList();
            if (!newLinks.Any())
                return;

            int[] objectIds = newLinks.Select(l => l.ObjectId).ToArray();

            Dictionary<int, AddressSpaceStorage.ObjectInfo> infoDictionary;
            if (_preloadCache == null)
            {
                // Keyed by object id. Every target of a new link must come back from this lookup,
                // or the indexer below throws.
                infoDictionary = _storage.GetObjects(objectIds).ToDictionary(o => o.Id);
                if (DebugInFile)
                    foreach (var objectInfoElement in infoDictionary.Values)
                    {
                        _logger.Info(
                            $"Загружены объекты из базы Id={objectInfoElement.Id} Name={objectInfoElement.Name}");
                    }
            }
            else
                _preloadCache.GetObjects(objectIds, out infoDictionary);

            using (new WriteSync(this))
            {
                using (new InsertObjectsNotifier(this))
                {
                    foreach (var newLink in newLinks)
                    {
                        // Goes through AddObjectFromBase, so an already cached target is only
                        // linked, while an unknown one is created, cached and linked.
                        AddObject(@object, infoDictionary[newLink.ObjectId], newLink);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the object's definition with the stored property rows by definition id.
        /// Example: definition types 1, 2 and 3 with stored rows for 1 and 3 add a row for 2,
        /// seeded from the object's in-memory timestamp, quality and value for that type. The rows
        /// are written to storage in one call and appended to the caller's sequence, with Id taken
        /// from OutId after AddProperties returns. The copy of the ref parameter exists because C#
        /// lambdas cannot capture ref parameters.
        /// </summary>
        private void CheckAndAddNewProperties(IObjectBase @object,
            ref IEnumerable<AddressSpaceStorage.PropertyBase> properties)
        {
            IEnumerable<AddressSpaceStorage.PropertyBase> propertiesCopy = properties;
            var definitionPropertiesIds =
                @object.Definition.Properties.Where(p => propertiesCopy.All(p2 => p2.DefinitionId != (int) p.Type)).ToList();
            if (definitionPropertiesIds.Any())
            {
                var newProperties = definitionPropertiesIds.Select(p => new AddressSpaceStorage.AddPropertyArgs
                {
                    ParentId = @object.Id,
                    PropertyDefinitionId = (int) p.Type,
                    Timestamp = @object[p.Type].Timestamp,
                    Quality = @object[p.Type].Quality,
                    Value = @object[p.Type].Value
                }).ToList();
                _storage.AddProperties(newProperties);
                var propertyList = propertiesCopy.ToList();
                propertyList.AddRange(
                    newProperties.Select(p => new AddressSpaceStorage.PropertyBase()
                    {

                        DefinitionId = p.PropertyDefinitionId,
                        Id = p.OutId,
                        Quality = p.Quality,
                        Timestamp = p.Timestamp,
                        Value = p.Value
                    })
                    );
                properties = propertyList;
            }
        }

        /// <summary>
        /// For each Joint relation with a required count, adds objects until the number of outgoing
        /// links to that definition reaches the count. The adds go through the public AddObject
        /// overload, which passes only owner, definition and number on as an external call, so they
        /// are pushed to storage.
        /// </summary>
        private void CheckAndAddNewRequiredObjects(IObjectBase @object)
        {
            using (new WriteSync(this))
            {
                var links = @object.Links.ToList();
                // Находим связи обьединённых объектов которых недостаёт для данного типа объекта
                foreach (
                    var newLink in
                        (@object.Definition.Relations.Where(r => r.RequiredCount > 0 && r.Type == Relation.Joint &&
                                                                 links.Count(l => l.To.Definition.ID == r.Object.ID) <
                                                                 r.RequiredCount)))
                {
                    int countLinks = links.Count(l => l.To.Definition.ID == newLink.Object.ID);
                    // Example: RequiredCount 3, MinNumber 1 and one existing link make i run over
                    // 1 and 2, adding objects numbered 2 and 3.
                    for (int i = countLinks; i < newLink.RequiredCount; i++)
                        AddObject(@object, newLink.Object, newLink.MinNumber + i, false, Source.Dependencies);
                }
            }
        }

        /// <summary>
        /// Drops every outgoing link whose id is absent from the loaded list, taking it out of
        /// _links and off both ends. No events are raised, nothing is pushed to storage and
        /// orphaned targets are not removed. A link that still carries a temporary id is not in the
        /// loaded list, so it is dropped as well.
        /// </summary>
        private void RemoveDeadLinks(IObjectInternals objectInternals, IEnumerable<AddressSpaceStorage.LinkObjectInfo> links)
        {
            var linksToRemove =
                objectInternals.GetLinks()
                    .Where(ol => links.FirstOrDefault(l => l.LinkId == ol.Id) == null)
                    .ToList(); 
            using (new WriteSync(this))
            {
                foreach (var toRemove in linksToRemove)
                {
                    _links.Remove(toRemove.Id);
                    objectInternals.RemoveLink(toRemove);
                    (toRemove.To as IObjectInternals).RemoveIncomingLink(toRemove);
                }
            }
        }

        /// <summary>
        /// Matches by link id and overwrites the coefficient and times with the loaded data. Loaded
        /// links that the object does not hold yet are left to AddNewLinks.
        /// </summary>
        private void UpdateExistingsLinks(IObjectInternals objectInternals, List<AddressSpaceStorage.LinkObjectInfo> links)
        {
            var allLinks = objectInternals.GetLinks();
            foreach (var link in links)
            {
                var linkInternals = allLinks.FirstOrDefault(l => l.Id == link.LinkId) as ILinkInternals;
                if (linkInternals == null)
                    continue;

                linkInternals.SetK(link.Coef);
                linkInternals.SetTimeInstall(link.TimeInstall);
                linkInternals.SetTimeUninstall(link.TimeUninstall);
            }
        }


        /// <summary>
        /// Creates the preload cache over the current storage on first use and fills it starting
        /// from the given nodes. Later lookups read from it until ClearPreloadCache is called.
        /// </summary>
        public void LoadToCache(IEnumerable<IObjectBase> startNodes)
        {
            _preloadCache = _preloadCache ?? new AddressSpaceCache(_storage);
            _preloadCache.LoadToCache(startNodes);
        }

        public void ClearPreloadCache()
        {
            _preloadCache?.ClearCache();
            _preloadCache = null;
        }

        /// <summary>
        /// Links from a Dependencies source are not pushed to storage. Any new link is announced,
        /// whatever its source.
        /// </summary>
        public ILinkBase AddLink(IObjectBase @from, IObjectBase to, Relation relation, 
            Source source)
        {
            bool added;
            var result = this.AddLink(from, to, relation, source, out added);
            if (added && source != Source.Dependencies)
            {
                _storageStrategy.PushLinkObject(result);
            }

            if (added)
                NotifyLinkCreated(result, source);
            return result;
        }

    

        public IObjectBase AddObject(IObjectBase owner, IObjectDefinition definition,
            int startNumber, bool recursive = false, Source source = Source.Native)
        {
            // Treated as an external add with startNumber as the number, where -1 selects the
            // relation's default.
            return AddObject(owner, definition, startNumber, CallSource.External);
        }

        /// <summary>
        /// Builds record objects from the arguments and goes through AddObjectFromBase. The object
        /// therefore keeps the given id and no push is made here, and an object already cached
        /// under that id is only linked. The link has no uninstall time.
        /// </summary>
        public IObjectBase AddObject(IObjectBase owner, IObjectDefinition definition,
            int id, string name, Relation relation, int relationId, double coef, DateTime timeInstall)
        {
            IObjectBase @from = owner;
            IObjectDefinition objectDefinition = definition;
            AddressSpaceStorage.ObjectInfo objectInfo = new AddressSpaceStorage.ObjectInfo()
            {
                DefinitionId = definition.ID,
                Id = id,
                IsDeleted = false,
                Name = name,
            };
            AddressSpaceStorage.LinkObjectInfo link = new AddressSpaceStorage.LinkObjectInfo()
            {
                Coef = coef,
                LinkId = relationId,
                Relation = relation,
                TimeInstall = timeInstall
            };
            return AddObjectFromBase(@from, objectDefinition, objectInfo, link);
        }

        /// <summary>
        /// Supports nesting. ChangesBegin fires only when the depth goes from 0 to 1, and
        /// ChangesCompleted only when it returns to 0. For example, Begin, Begin, End, End raise
        /// one event of each kind.
        /// </summary>
        public void BeginInsertObjects()
        {
            if (Interlocked.Increment(ref _beginInsertObjectsCounter) == 1)
                EventArgs.Empty.Raise(this, ref ChangesBegin);
        }

        /// <summary>
        /// Empties the objects, links, roots and properties but leaves _needLoadRoots unchanged.
        /// Roots therefore stays empty until the roots are marked for loading again.
        /// </summary>
        public void ClearCache()
        {
            using (new WriteSync(this))
            {
                _objects.Clear();
                _links.Clear();
                _roots.Clear();
                _properties.Clear();
            }
        }

        public ISynchronizable SyncObject() => this;

        public void EndInsertObjects()
        {
            if (Interlocked.Decrement(ref _beginInsertObjectsCounter) == 0)
                EventArgs.Empty.Raise(this, ref ChangesCompleted);
        }

        /// <summary>
        /// Stored links ending at the object come from the preload cache when it has them,
        /// otherwise from storage with uninstalled links filtered out. With no such links, a
        /// Root-type object is registered as a root. Otherwise each parent is resolved through
        /// ObjectById, which loads it if needed, and the link is attached by AddLinkFromBase, which
        /// raises no events.
        /// </summary>
        public void LoadObjectIncomingLinks(IObjectBase @object)
        {

            IEnumerable<AddressSpaceStorage.LinkObjectInfo> linksInfo = null;
            if (_preloadCache == null || !_preloadCache.GetLinksTo(@object.Id, out linksInfo))
            {
                linksInfo = _storage.GetLinksTo(@object.Id).Where(l => !l.TimeUninstall.HasValue);
                if (DebugInFile)
                    _logger.Info($"Загружены ссылки из базы на объект id={@object.Id} Name={@object.Name}");
            }

            if (!linksInfo.Any())
            {
                using (new WriteSync(this))
                {
                    if (@object.Definition.Type == ObjectType.Root && !_roots.Contains(@object))
                        _roots.Add(@object);
                }
                return;
            }

            using (new WriteSync(this))
            {
                using (new InsertObjectsNotifier(this))
                {
                    foreach (var linkInfo in linksInfo)
                    {
                        var parentObject = ObjectById(linkInfo.ObjectId);
                        AddLinkFromBase(parentObject, @object, linkInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the outgoing links in line with the stored ones in a fixed order. Links missing
        /// from storage are dropped first, surviving ones are refreshed, new targets are loaded and
        /// linked, and finally required Joint objects are added when AddNewRequiredObjectsOnLoad is
        /// set. The required check runs last, so it counts the links just loaded and adds nothing
        /// that storage already had.
        /// </summary>
        public void LoadObjectLinks(IObjectBase @object)
        {
            List<AddressSpaceStorage.LinkObjectInfo> linksInfo = null;
            IEnumerable<AddressSpaceStorage.LinkObjectInfo> existingLinksInfo;
            if (_preloadCache != null && _preloadCache.GetLinksFrom(@object.Id, out existingLinksInfo))
                linksInfo = existingLinksInfo.ToList();
            else
            {
                // Storage links with an uninstall time are ignored. Data from the preload cache is
                // used as it is.
                linksInfo = _storage.GetLinks(@object.Id)
                    .Where(l => !l.TimeUninstall.HasValue).ToList();
                if (DebugInFile)
                    _logger.Info($"Загружены входящие ссылки из базы на объект id={@object.Id} Name={@object.Name}");
            }



            using (new WriteSync(this))
            {
                var objectInternals = @object as IObjectInternals;
                RemoveDeadLinks(objectInternals, linksInfo);
                UpdateExistingsLinks(objectInternals, linksInfo);
                AddNewLinks(@object, linksInfo);

                if (AddNewRequiredObjectsOnLoad)
                    CheckAndAddNewRequiredObjects(@object);
            }
        }

        public void LoadObjectProperties(IObjectBase @object)
        {
            // Objects with a negative id are skipped without any lookup.
            if (@object.Id < 0)
                return;

            IEnumerable<AddressSpaceStorage.PropertyBase> propertiesInfo = null;
            IEnumerable<AddressSpaceStorage.ObjectProperty> existingPropertiesInfo;
            if (_preloadCache != null && _preloadCache.GetProperties(@object.Id, out existingPropertiesInfo))
                propertiesInfo = existingPropertiesInfo;
            else
            {
                propertiesInfo = _storage.GetProperties(@object.Id);
                if (DebugInFile)
                    _logger.Info($"Загружены свойства из базы для объекта id={@object.Id} Name={@object.Name}");
            }

            // Missing rows are created in storage first, so the loop below also sets up those
            // properties.
            if (AddNewPropertiesOnLoad)
                CheckAndAddNewProperties(@object, ref propertiesInfo);

            var objectInternals = @object as IObjectInternals;

            foreach (var propertyBase in propertiesInfo)
            {
                // The cast uses the stored definition id as the PropertyType index. A property the
                // object lacks is created only when its definition lists that type and the type is
                // not static.
                var property = @object[(PropertyType) propertyBase.DefinitionId];
                if (property == null)
                {
                    IPropertyDefinition propertyDef = @object.Definition.Properties.FirstOrDefault(p => (int)p.Type == propertyBase.DefinitionId);
                    if (propertyDef == null || propertyDef.IsStaticDefinition())
                        continue;
                    property = _propertyFactory.CreateInstance(propertyDef, Source.Dependencies);
                    (property as IPropertyInternals)
                        .Set(propertyBase.Value, propertyBase.Timestamp, propertyBase.Quality);
                    (property as IPropertyInternals).SetId(propertyBase.Id);
                    (property as IPropertyInternals).SetAddressSpaceInternals(this);
                    objectInternals.AddProperty(property);
                }
                else
                {
                    // Static properties keep their values and ids, and they are not entered in
                    // _properties.
                    if (property.Definition.IsStaticDefinition())
                        continue;
                    var propertyInternals = property as IPropertyInternals;
                    // A value the property rejects is logged and replaced with the definition's
                    // default, keeping the stored timestamp and quality.
                    try
                    {
                        propertyInternals.Set(propertyBase.Value, propertyBase.Timestamp, propertyBase.Quality);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetCurrentClassLogger().Error(ex,
                            $"Сбой при установке значения свойству {propertyBase.Id} = {propertyBase.Value ?? string.Empty}. Устанавливаем значение по умолчанию: {property.Definition.DefaultValue ?? string.Empty}");
                        propertyInternals.Set(property.Definition.DefaultValue, propertyBase.Timestamp, propertyBase.Quality);
                    }
                    
                    propertyInternals.SetId(propertyBase.Id);
                }


                // The indexer assignment overwrites any entry for the same id instead of throwing.
                if (FillPropertiesDictionary)
                {
                    using (new WriteSync(this))
                    {
                        _properties[property.Id] = property;
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards the new coefficient to the strategy. The link itself is not changed here.
        /// </summary>
        public void ProcessLinkChanges(ILinkBase link, double newK)
        {
            _storageStrategy.PushLinkChanges(link, newK);
        }

        /// <summary>
        /// Forwards the new install time to the strategy only.
        /// </summary>
        public void ProcessLinkInstallChanges(ILinkBase link, DateTime newTimeInstall)
        {
            _storageStrategy.PushLinkInstallChanges(link, newTimeInstall);
        }

        /// <summary>
        /// Forwards the new uninstall time, which may be null, to the strategy only.
        /// </summary>
        public void ProcessLinkUninstallChanges(ILinkBase link, DateTime? newTimeUninstall)
        {
            _storageStrategy.PushLinkUninstallChanges(link, newTimeUninstall);
        }

        /// <summary>
        /// Pushes the rename to the strategy and then raises ObjectChanged.
        /// </summary>
        public void ProcessObjectChanges(IObjectBase @object, string newName)
        {
            _storageStrategy.PushObjectChanges(@object, newName);
            NotifyObjectChanged(@object);
        }

        public void ProcessPropertyChanges(IPropertyBase property, object newValue, DateTime newTimestamp, Quality newQuality)
        {
            // Changes to properties with Read access are dropped without a push.
            if (property.Definition.AccessRight == AccessRight.Read)
                return;

            _storageStrategy.PushPropertyChanges(property, newValue, newTimestamp, newQuality);
        }

        /// <summary>
        /// A cache-only lookup, unlike the public ObjectById, which loads from storage on a miss.
        /// </summary>
        IObjectBase IAddressSpaceInternals.ObjectById(int id)
        {
            IObjectBase result = null;
            using (new ReadSync(this))
            {
                _objects.TryGetValue(id, out result);
                return result;
            }
        }

        /// <summary>
        /// A cache-only lookup. Ids not yet entered in _properties return null.
        /// </summary>
        public IPropertyBase PropertyById(int propertyId)
        {
            using (new ReadSync(this))
            {
                IPropertyBase result = null;
                _properties.TryGetValue(propertyId, out result);
                return result;
            }
        }

        /// <summary>
        /// Removes through the internal path. There is no storage push, but LinkRemoved still fires
        /// and an orphaned target is still removed.
        /// </summary>
        public void RemoveFromCache(ILinkBase link)
        {
            RemoveLink(link, CallSource.Internal);
        }

        /// <summary>
        /// Removes through the internal path. There is no storage push, but the removal events fire
        /// and the removal cascades to orphaned targets.
        /// </summary>
        public void RemoveFromCache(IObjectBase @object)
        {
            RemoveObject(@object, CallSource.Internal);
        }

        /// <summary>
        /// A null object marks the roots for reloading on the next Roots read.
        /// </summary>
        public void MarkLinksForReload(IObjectBase obj)
        {
            if (obj == null)
            {
                _needLoadRoots = true;
                return;
            }

            (obj as IObjectInternals).MarkLinksForReload();
        }

        /// <summary>
        /// A cache-only lookup. Links are there only while FillLinksDictionary is set.
        /// </summary>
        public ILinkBase LinkById(int id)
        {
            using (new ReadSync(this))
            {
                ILinkBase result = null;
                _links.TryGetValue(id, out result);
                return result;
            }
        }

        /// <summary>
        /// Raised with the caller's sender rather than this address space.
        /// </summary>
        public void NotifyPropertyChanged(object sender, IPropertyBase property, object oldValue, object newValue,
            DateTime oldTimestamp, DateTime newTimestamp, Quality oldQuality, Quality newQuality, bool needSave)
        {
            if (PropertyChanged == null)
                return;
            new PropertyBaseChangedEventArg(property, oldValue, newValue, oldTimestamp, newTimestamp, oldQuality,
                newQuality, needSave).Raise(sender, ref PropertyChanged);
        }

       
        public ITrickyLogic TrickyLogic => _trickyLogic;

        private ITrickyLogic _trickyLogic;

        /// <summary>
        /// Installs the logic that the add paths consult through InsertNewNode, passes it the
        /// policy, then raises the older loading events. The logic must not be null here, because
        /// InitPolicy is called on it.
        /// </summary>
        public void SetLogic(ITrickyLogic logic, ITLCommonPolicy trickyPolicy = null)
        {
            _trickyLogic = logic;
            _trickyLogic.InitPolicy(trickyPolicy);
            NotifyLoading();
        }
    }
}
