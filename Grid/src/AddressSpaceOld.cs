/*
 * Holds an in-memory tree of objects under a single Root, keeps an index of created objects by id,
 * and raises events as objects, properties and links are created or removed. Objects enter through
 * AddObject, which asks ITrickyLogic for the final definition, number, name and relation, then
 * builds the object with CreateObject and links it to its owner. The recursive variants then add
 * the required children of each Own relation. Link removal cascades: once an object loses its last
 * incoming link, it is dropped from the index and its own links are removed in turn. Changes run
 * inside WriteSync scopes, and InsertObjectsNotifierOld scopes group inserts so that ChangesBegin
 * fires on the outermost begin and LoadingCompleted on the outermost end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Thread.Utils;

namespace Grid
{
    public class AddressSpaceOld : SlimSync, IAddressSpace2
    {
        public IDictionary Dictionary { get; private set; }
        public IObjectFactoryOld ObjectFactory { get; private set; }
        public IPropertyFactoryOld PropertyFactory { get; private set; }
        public IObject Root { get; private set; }

        /// <summary>
        /// Yields Root alone, or nothing while no root exists.
        /// </summary>
        public IEnumerable<IObject> Roots
        {
            get
            {
                if (Root != null)
                {
                    yield return Root;
                }
            }
        }

        public IObjectDefinition RootDefinition { get; private set; }

        /// <summary>
        /// Decides placement for a new node: it may swap the definition, adjust the number, and
        /// supply the name and relation. See the private AddObject.
        /// </summary>
        private readonly ITrickyLogic _trickyLogic;
        /// <summary>
        /// Index of objects passed through NotifyObjectCreated, keyed by id. OnObjectIdChanged
        /// rekeys entries, RemoveLink drops orphans, and a new root empties it.
        /// </summary>
        private readonly Dictionary<long, IObject> _objects = new Dictionary<long, IObject>();
        
        public AddressSpaceOld(IDictionary dictionary,
            IObjectFactoryOld objectFactory,
            IPropertyFactoryOld propertyFactory,
            IObjectDefinition rootDefinition,
            ITrickyLogic trickyLogic)
        {
            Dictionary = dictionary;
            RootDefinition = rootDefinition;
            ObjectFactory = objectFactory;
            PropertyFactory = propertyFactory;
            _trickyLogic = trickyLogic;
        }

        #region Source

        private void NotifyLinkCreated(ILink link, Source source)
        {
           new LinkCreatedArg(link, source).Raise(this, ref LinkCreated);
        }

        /// <summary>
        /// The object is indexed before ObjectCreated is raised, so handlers can already find it
        /// through ObjectById.
        /// </summary>
        private void NotifyObjectCreated(IObject @object, Source source)
        {
            using (new WriteSync(this))
            {
                _objects[@object.Id] = @object;
            }
            new ObjectCreatedArg(@object, source).Raise(this, ref ObjectCreated);
        }

        private void NotifyPropertyCreated(IProperty property, Source source)
        {
            new PropertyCreatedArg(property, source).Raise(this, ref PropertyCreated);
        }

        #endregion

        #region IAddressSpace2 implementation

        public string ConnectionString
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public event EventHandler<ObjectArg> BeforeObjectDelete;
        public event EventHandler<ObjectCreatedArg> ObjectCreated;
        public event EventHandler<PropertyCreatedArg> PropertyCreated;
        public event EventHandler<PropertyCreatedArg> PropertyRemoved;
        public event EventHandler LoadingCompleted;
        public event EventHandler<LinkCreatedArg> LinkCreated;
        public event EventHandler<LinkRemovedArg> LinkRemoved;
        public event EventHandler<ObjectArg> NotifyAboutDelegate;
        public event EventHandler ChangesBegin;
        public event EventHandler ChangesCompleted;
        public event EventHandler LoadingBegin;
        public event EventHandler SavingCompleted;
        public event EventHandler SavingBegin;
        public event EventHandler<ObjectArg> ObjectRemoved;

        /// <summary>
        /// Rebuilds from scratch. Clear removes the old tree and nulls Root, so
        /// AddObjectWithSubObjects with a null owner creates a fresh root and its required
        /// children. It then names the root after RootDefinition.
        /// </summary>
        public void Prepare()
        {
            using (new WriteSync(this))
            {
                Clear();
                Root = AddObjectWithSubObjects(null, RootDefinition.Name, RootDefinition);
            }
        }

        #region Loading events

        /// <summary>
        /// Nesting depth of InsertObjectsNotifierOld scopes. Events fire only on the 0-to-1 and
        /// 1-to-0 transitions.
        /// </summary>
        private long _beginInsertObjectsCounter;

        /// <summary>
        /// Only the outermost scope raises ChangesBegin. For example, two nested scopes move the
        /// counter to 1 and then 2, which raises one event.
        /// </summary>
        internal void BeginInsertObjects()
        {
            if (Interlocked.Increment(ref _beginInsertObjectsCounter) == 1)
            {
                new EventArgs().Raise(this, ref ChangesBegin);
            }
        }

        /// <summary>
        /// LoadingCompleted is raised only when the outermost scope ends and the counter returns to
        /// 0.
        /// </summary>
        internal void EndInsertObjects()
        {
            if (Interlocked.Decrement(ref _beginInsertObjectsCounter) == 0)
            {
                new EventArgs().Raise(this, ref LoadingCompleted);
            }
        }

        #endregion
        
        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public IObject ObjectById(int ID)
        {
            using (new ReadSync(this))
            {
                IObject result;
                return _objects.TryGetValue(ID, out result) ? result : null;
            }
        }

        /// <summary>
        /// Returns the index's live Values collection, so it reflects later additions and removals.
        /// </summary>
        public IEnumerable<IObject> Objects
        {
            get { return _objects.Values; }
        }

        /// <summary>
        /// Flattens the properties of every indexed object. The query is evaluated lazily, on each
        /// enumeration.
        /// </summary>
        public IEnumerable<IProperty> Properties
        {
            get
            {
                return from o in this.Objects
                       from p in o.Properties
                       select p;
            }
        }

        /// <summary>
        /// Removing the root's links cascades through RemoveLink to every object left without an
        /// incoming link.
        /// </summary>
        public void DeleteAll()
        {
            if (Root != null)
            {
                // Takes a snapshot first because RemoveLink changes Links during the loop. The
                // root itself stays.
                foreach (var link in Root.Links.ToList())
                {
                    RemoveLink(link);
                }
            }
        }

        /// <summary>
        /// The tree is emptied first and Root is then nulled, so the next AddObject with a null
        /// owner builds a new root.
        /// </summary>
        public void Clear()
        {
            using (new WriteSync(this))
            {
                if (Root != null)
                {
                    DeleteAll();
                }
                Root = null;
            }
        }

        public IProperty NewProperty(IPropertyDefinition Definition, object value, IObject Owner, ChangesState State)
        {
            throw new NotImplementedException();
        }

        public IObject NewObject(int Id, int? OPCID, int? ERID, string Name, int IndexNum, IObjectDefinition Definition, ChangesState State)
        {
            throw new NotImplementedException();
        }

        public IObject NewObject(int Id, int? OPCID, int? ERID, string Tag, string Name, int IndexNum, IObjectDefinition Definition, ChangesState State)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// With Recursive set, the call also adds the required children of each Own relation.
        /// Otherwise a single object is added as Source.Own.
        /// </summary>
        public IObject AddObject(IObject Parent, IObjectDefinition Definition, int StartNumber, bool Recursive = false, TLTypeInsert Type = TLTypeInsert.StandartInsert)
        {
            if (Recursive)
            {
                return AddObjectWithSubObjects(Parent, Definition, StartNumber, Type);
            }
            return AddObject(Parent, Definition, Source.Own, StartNumber, Type);
        }

        /// <summary>
        /// Imported links reach LinkCreated handlers as Source.External; all others arrive as
        /// Source.Own.
        /// </summary>
        public ILink AddLink(IObject Parent, IObject Child, Relation Relation, bool Imported = false)
        {
            return AddObjectRelation(Parent, Child, Relation, Imported ? Source.External : Source.Own);
        }

        #endregion

        #region IAddressSpaceReaderWriterPoint implementation

        /// <summary>
        /// Reader path. The object is built as External, its generated id is replaced with the
        /// stored one, and its name is set. The cast requires the object factory to produce
        /// ObjectOld.
        /// </summary>
        IObject IAddressSpaceReaderWriterPoint.AddObject(IObject parent, int id, string name, int definitionId, int number)
        {
            var newObject = AddObject(parent, Dictionary.GetObjectByID(definitionId), Source.External, number, TLTypeInsert.StandartInsert);
            ((ObjectOld) newObject).Id = id;
            newObject.Name = name;
            return newObject;
        }

        /// <summary>
        /// The stored id replaces the generated one, unless AddProperty returned null because the
        /// owner or definition was missing.
        /// </summary>
        IProperty IAddressSpaceReaderWriterPoint.AddProperty(IObject owner, int id, int definitionId, object value, DateTime timestamp)
        {
            var property = AddProperty(owner, Dictionary.GetPropertyByID(definitionId), Source.External, value, timestamp);
            if (property != null)
            {
                property.Id = id;
            }
            return property;
        }

        ILink IAddressSpaceReaderWriterPoint.AddLink(IObject from, IObject to, Relation relation)
        {
            return AddObjectRelation(from, to, relation, Source.External);
        }

        #endregion

        /// <summary>
        /// A number of -1 means the owner-to-child relation's default number is used.
        /// </summary>
        public IObject AddObject(IObject owner, IObjectDefinition objectDefinition)
        {
            return AddObject(owner, objectDefinition, Source.Own, -1, TLTypeInsert.StandartInsert);
        }
        
        /// <summary>
        /// Core insertion. With a null owner, it returns the existing root or creates one; a
        /// non-root definition throws. Otherwise it asks _trickyLogic for the placement, then
        /// builds, names, numbers, indexes and links the new object, all inside one insert scope.
        /// </summary>
        private IObject AddObject(IObject owner, IObjectDefinition objectDefinition, Source source, int number, TLTypeInsert callSource)
        {
            string Comment;
            string strError;
            Relation relation;

            using (new WriteSync(this))
            {
                // 1. считать, корень или нет. если корень, то нужно просто присваизвать root
                #region Создание новой ноды
                if (owner == null)
                {
                    // An existing root is returned unchanged, even when objectDefinition differs
                    // from its definition.
                    if (Root != null)
                    {
                        return Root;
                    }
                    if (objectDefinition.Type != ObjectType.Root)
                    {
                        throw new AddressSpaceException(string.Format("Добавляемый в корень объект, с определением {0} не является корневым", objectDefinition.ID));
                    }
                    Root = ObjectFactory.CreateInstance(this, objectDefinition);
                    Root.IDChanged += OnObjectIdChanged;
                    // The index is emptied before the new root is registered, so afterwards it
                    // holds the root alone.
                    _objects.Clear();
                    NotifyObjectCreated(Root, source);
                    return Root;
                }

                var definition = objectDefinition;
                IObject result = null;
                using (new InsertObjectsNotifierOld(this))
                {
                    var relationO = Dictionary.RelationBetweenObjects(owner.Definition, objectDefinition);
                    // External inserts are downgraded to StandartInsert unless they are clones.
                    // Own inserts pass their insert type through unchanged.
                    if ((source == Source.External) && (callSource != TLTypeInsert.InsertClone))
                    {
                        callSource = TLTypeInsert.StandartInsert;
                    }

                    // For example, with a DefaultNumber of 1, number becomes 1 here before
                    // _trickyLogic may change it.
                    if (number == -1)
                    {
                        number = relationO.DefaultNumber;
                    }
                    // The call may replace definition, possibly with null, and returns the final
                    // number. Comment becomes the new object's name, and relation becomes the link
                    // type.
                    number = _trickyLogic.InsertNewNode(owner, ref definition, number, callSource, out Comment, out strError, out relation);
                    
                    // 4. Если нельзя стаавить, вернуть исключение с ошибкой
                    if (number < -1)
                    {
                        throw new AddressSpaceException(strError);
                    }
                    // A null definition from _trickyLogic means nothing is inserted, and null is
                    // returned without an error.
                    if (definition != null)
                    {
                        result = CreateObject(definition);
                        result.IDChanged += OnObjectIdChanged;
                        result.Name = Comment;
                        result.SetNumber(number);
                        // Object and property events fire before the link to the owner exists, so
                        // handlers see the object without its parent link.
                        NotifyObjectCreated(result, source);
                        foreach (var property in result.Properties)
                        {
                            NotifyPropertyCreated(property, source);
                        }
                        AddObjectRelation(owner, result, relation, source);
                    }
                }
                return result;
                #endregion
            }
        }

        /// <summary>
        /// Keeps the index keyed by the current id. Dictionary.Add throws if another object already
        /// holds the new id.
        /// </summary>
        private void OnObjectIdChanged(object sender, ObjectIDChangedArg e)
        {
            using (new WriteSync(this))
            {
                _objects.Remove(e.OldID);
                _objects.Add(e.Object.Id, e.Object);
            }
        }

        /// <summary>
        /// Creates a new object of child's definition under owner, with start number 1 and
        /// InsertClone as the insert type, then copies each property value by type. Links are not
        /// copied. Returns null when placement inserted nothing.
        /// </summary>
        public IObject AddObjectClone(IObject owner, IObject child)
        {
            using (new WriteSync(this))
            {
                var result = AddObject(owner, child.Definition, 1, false, TLTypeInsert.InsertClone);
                if (result == null)
                {
                    return null;
                }

                foreach (var property in child.Properties)
                {
                    result.SetPropertyValue(property.Type(), property.Value);
                }
                return result;
            }
        }

        /// <summary>
        /// Deep copy: clones the object, then recurses into the target of each Own link, in link
        /// order. Objects reached through other relations are not copied. If a clone is refused,
        /// that branch stops and null is returned for it.
        /// </summary>
        public IObject AddObjectWithSubObjects(IObject owner, IObject @object)
        {
            using (new WriteSync(this))
            {
                var childObject = AddObjectClone(owner, @object);
                if (childObject == null)
                {
                    return null;
                }
                foreach (var link in @object.Links)
                {
                    if (link.Relation == Relation.Own)
                    {
                        AddObjectWithSubObjects(childObject, link.To);
                    }
                }
                return childObject;
            }
        }

        /// <summary>
        /// Adds one object, then for each Own relation adds RequiredCount children at their default
        /// numbers, recursively. For example, a definition requiring 2 of some child type gets two
        /// children, each with its own required children. result.Definition is used because
        /// _trickyLogic may have swapped the definition. The whole tree shares one insert scope.
        /// </summary>
        private IObject AddObjectWithSubObjects(IObject owner, IObjectDefinition objectDefinition, int StartNumber, TLTypeInsert callSource)
        {
            using (new InsertObjectsNotifierOld(this))
            {
                using (new WriteSync(this))
                {
                    var result = AddObject(owner, objectDefinition, Source.Own, StartNumber, callSource);
                    if (result == null)
                    {
                        return null;
                    }
                    foreach (var relation in result.Definition.Relations)
                    {
                        if (relation.Type == Relation.Own)
                        {
                            var relationS = Dictionary.RelationBetweenObjects(result.Definition, relation.Object);
                            if (relationS.RequiredCount > 0)
                            {
                                for (int i = 0; i < relationS.RequiredCount; i++)
                                {
                                    AddObjectWithSubObjects(result, relationS.Object, -1, callSource);
                                }
                            }
                        }
                    }
                    return result;
                }
            }
        }

        public IObject AddObjectWithSubObjects(IObject owner, IObjectDefinition objectDefinition)
        {
            return AddObjectWithSubObjects(owner, objectDefinition, -1, TLTypeInsert.StandartInsert);
        }


        /// <summary>
        /// The name is set after the subtree is built, replacing the name _trickyLogic supplied.
        /// </summary>
        public IObject AddObjectWithSubObjects(IObject owner, string name, IObjectDefinition objectDefinition)
        {
            var result = AddObjectWithSubObjects(owner, objectDefinition);
            if (result != null)
            {
                result.Name = name;
            }
            return result;
        }

        public ILink AddObjectRelation(IObject Left, IObject Right, Relation relation)
        {
            return AddObjectRelation(Left, Right, relation, Source.Own);
        }

        /// <summary>
        /// Null endpoints give null. If a link from Left to Right already exists, it is returned as
        /// is, even when its relation differs, and no event fires. Only a newly created link raises
        /// LinkCreated.
        /// </summary>
        private ILink AddObjectRelation(IObject Left, IObject Right, Relation relation, Source source)
        {
            if ((Left == null) || (Right == null)) return null;
            ILink result;
            using (new WriteSync(this))
            {
                result = Left.Links.FirstOrDefault(l => l.To == Right);

                if (result == null)
                {
                    result = Left.AddChild(Right, relation);
                    NotifyLinkCreated(result, source);
                }
            }
            return result;
        }

        /// <summary>
        /// Outgoing links go first, which cascades to orphaned children; incoming links follow.
        /// Both are copied to arrays because RemoveLink changes the link collections during the
        /// loop.
        /// </summary>
        public void RemoveObject(IObject @object)
        {
            if (@object == null)
            {
                return;
            }
            foreach (var link in @object.Links.ToArray())
            {
                RemoveLink(link);
            }
            var incomingLinks = @object.IncomingLinks.ToArray();
            foreach (var incomingLink in incomingLinks)
            {
                RemoveLink(incomingLink);
            }
            // Raised only after all links are gone. With incoming links, removing the last one
            // has already raised it.
            if (incomingLinks.Length == 0)
            {
                new ObjectArg(@object).Raise(this, ref ObjectRemoved);
            }
        }

        /// <summary>
        /// Detaches the child and raises LinkRemoved. If the child has no incoming link left, it is
        /// unindexed and removed recursively, and that nested RemoveObject raises its
        /// ObjectRemoved. For example, removing root→A with A→B removes A, then B, and raises
        /// ObjectRemoved for B before A.
        /// </summary>
        public void RemoveLink(ILink link)
        {
            using (new WriteSync(this))
            {
                link.From.RemoveChild(link.To);
                new LinkRemovedArg(link).Raise(this, ref LinkRemoved);

                if (!link.To.IncomingLinks.Any())
                {
                    _objects.Remove(link.To.Id);
                    RemoveObject(link.To);
                }
            }
        }

        public IProperty AddProperty(IObject owner, IPropertyDefinition definition, object value = null, DateTime? timestamp = null)
        {
            return AddProperty(owner, definition, Source.Own, value, timestamp);
        }

        /// <summary>
        /// Returns null when owner or definition is missing. Value and timestamp are applied only
        /// when given, so a null value keeps what the factory set. The property returned by
        /// owner.AddProperty is what the caller gets.
        /// </summary>
        private IProperty AddProperty(IObject owner, IPropertyDefinition definition, Source source, object value = null, DateTime? timestamp = null)
        {
            if (owner == null || definition == null)
            {
                return null;
            }
            var result = PropertyFactory.CreateInstance(definition);
            if (value != null)
            {
                result.Value = value;
            }
            if (timestamp.HasValue)
            {
                result.Timestamp = timestamp.Value;
            }
            using (new WriteSync(this))
            {
                result = owner.AddProperty(result);
            }
            return result;
        }

        public IProperty AddProperty(IObject owner, IProperty Property)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IProperty> AddProperties(IObject owner, IEnumerable<IPropertyDefinition> definitions)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IProperty> AddProperties(IObject owner, IEnumerable<IProperty> properties)
        {
            throw new NotImplementedException();
        }

        public IObject ChangeObjectType(IObject originalObject, IObjectDefinition definition)
        {
            throw new NotImplementedException();
        }

        
        /// <summary>
        /// Builds an unlinked object with one property per property definition. Nothing here
        /// indexes it or raises events; the private AddObject does that afterwards.
        /// </summary>
        public IObject CreateObject(IObjectDefinition definition)
        {
            var instance = ObjectFactory.CreateInstance(this, definition);
            foreach (var propertyDefinition in definition.Properties)
            {
                var property = PropertyFactory.CreateInstance(propertyDefinition);
                instance.AddProperty(property);
            }
            return instance;
        }

        /// <summary>
        /// Builds a detached subtree of required Own children, linked directly with AddChild,
        /// without the index, events or _trickyLogic. For example, a RequiredCount of 3 adds three
        /// children, each with its own required subtree.
        /// </summary>
        public IObject CreateObjectInstanceWithSubObjects(IObjectDefinition objectDefinition)
        {
            var result = CreateObject(objectDefinition);
            foreach (var relation in
                        from r in objectDefinition.Relations
                        where r.Type == Relation.Own && r.RequiredCount > 0
                        select r)
            {
                for (var i = 0; i < relation.RequiredCount; i++)
                {
                    var child = CreateObjectInstanceWithSubObjects(relation.Object);
                    result.AddChild(child, relation.Type);
                }
            }
            return result;
        }

        public void Load()
        {
            throw new NotImplementedException();
        }

        public void Unload()
        {
            throw new NotImplementedException();
        }
    }
}
