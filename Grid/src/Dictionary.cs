/*
 * Reads a configuration dictionary from a database connection and answers queries over it. The
 * dictionary holds object definitions, per-object property definitions, tags, measure units,
 * property categories and object relations, all kept in in-memory maps. Load opens one connection,
 * loads the OPC plugin dictionary first, then reads each table in a fixed order, because later
 * steps look up entries that earlier steps put in the maps. Relations that touch a MultiRef-tagged
 * object are expanded into copies for every object that matches that object's other tags. After
 * that, objects inherit properties from their OpcRelation templates. The query members only read
 * the maps, while the New, Select and Delete members throw NotSupportedException.
 */
namespace Grid {
    using System;
    using Grid;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Linq;
    using System.Collections;
    using System.Data;
    using OPCBase;

    /// <summary>
    /// Maps are built only by Load, so every query member needs Load to have run first; until then
    /// the maps are null.
    /// </summary>
    public class Dictionary : IDictionary {
        /// <summary>
        /// Relation rows whose RelType column, read as Int16, is at or above this value are skipped
        /// during loading and never become relations.
        /// </summary>
        private const int DisabledRelations = 30000;
        /// <summary>
        /// Casting -1 to Relation gives a value that serves as the "no filter" default of
        /// ObjectRelations.
        /// </summary>
        private const Relation AnyRelation = (Relation)(-1);

        /// <summary>
        /// Keyed by the CfgRelPropertyObject row ID, not by the base property ID. The same base
        /// property attached to three objects therefore gives three entries.
        /// </summary>
        protected Dictionary<int, IPropertyDefinition> _propDefMap;
        /// <summary>
        /// Keyed by the CfgDicObject ID; filled by LoadObjectDefinition before any tag, property or
        /// relation row is read.
        /// </summary>
        protected Dictionary<int, ObjectDefinition> _objectDefMap;
        /// <summary>
        /// Assigned from the OPC dictionary's EnumsDefinition by LoadEnums rather than read from a
        /// table of its own.
        /// </summary>
        protected IDictionary<int, IEnumDefinition> _enumsDefinition;
        protected Dictionary<int, IMeasureUnit> _units;
        private Dictionary<int, PropertyDefinition.PropertyCategory> _propertyCategories;
        protected Dictionary<int, IObjectSubtypeDefinition> _objectSubType;
        protected Dictionary<int, ITag> _tags;
        /// <summary>
        /// Tag ID mapped to (object ID mapped to object). The inner dictionary keeps each object
        /// once per tag even if the tag row repeats.
        /// </summary>
        protected Dictionary<int, Dictionary<int, IObjectDefinition>> _objectsTagsMap;
        private Dictionary<ObjectType, ObjectTypeDefinition> _objectTypes;

        /// <summary>
        /// Accepts "min..max[;[default][;skipMin..skipMax]]". For example, "1..8;2;3..4" gives min
        /// 1, max 8, default 2 and skip 3..4, and "1..8;;3..4" leaves default empty. Every part is
        /// optional, so the pattern can also match an empty string.
        /// </summary>
        private const string RangeRegexPattern = @"(?:(\d+)\.\.(\d+)(?:;(?:(\d+))?(?:;(\d+)\.\.(\d+))?)?)?";
        /// <summary>
        /// The group indices that follow match the capture groups of RangeRegexPattern, counted
        /// left to right.
        /// </summary>
        private const int RangeMinNumIndex = 1;
        private const int RangeMaxNumIndex = 2;
        private const int RangeDefNumIndex = 3;
        private const int RangeMinSkipNumIndex = 4;
        private const int RangeMaxSkipNumIndex = 5;

        /// <summary>
        /// Matches either a bracketed range "[min..max;step;name]" closed by ']' or ')', or a bare
        /// integer optionally followed by ';'. Matches scans left to right, so "5;[0..10;2]" yields
        /// the single value 5 and then the range. Step is digits only, so it is never negative or
        /// fractional.
        /// </summary>
        private const string ValueRangeRegexPattern = @"(\[(\-?\d+)\.\.(\-?\d+)(?:;(?:(\d+)(?:;([^\]\)]+))?))?([\]\)]))|(\-?\d+)\;?";
        /// <summary>
        /// The group indices that follow match the capture groups of ValueRangeRegexPattern. Group
        /// 1, the whole bracket, is not read.
        /// </summary>
        private const int ValueRangeMinIndex = 2;
        private const int ValueRangeMaxIndex = 3;
        private const int ValueRangeStepIndex = 4;
        private const int ValueRangeNameIndex = 5;
        private const int ValueRangeParentsesIndex = 6;
        private const int ValueRangeSingleValueIndex = 7;
        protected readonly Regex ValueRangeRegex = new Regex(ValueRangeRegexPattern);
        private readonly Regex RangeRegex = new Regex(RangeRegexPattern);

        /// <summary>
        /// The lazy ".*?" stops at the first ')'. For example, "A(1)B(2,3)" yields ("A","1") and
        /// ("B","2,3"), while parentheses nested inside the arguments cut them short.
        /// </summary>
        private const string ProtoSpecsRegexPattern = @"(\w+)\((.*?)\)";
        private readonly Regex ProtoSpecsRegex = new Regex(ProtoSpecsRegexPattern);
        private const int ProtoSpecsNameIndex = 1;
        private const int ProtoSpecsIndex = 2;

        /// <summary>
        /// A single shared instance that GetProtoSpecs returns for every blank specification
        /// string.
        /// </summary>
        public static readonly IEnumerable<IProtocolSpecification> EmptyProtoSpecs = new List<IProtocolSpecification>();

        /// <summary>
        /// Null until Load has created and loaded the OPC dictionary.
        /// </summary>
        public OPCBase.IDictionary PluginsDictionary { get { return _opcDictionary; } }

        private OpcDictionary _opcDictionary;
        private Dictionary<int, List<IObjectRelation>> _templatesCache;

        public string ConnectionString { get; set; }

        /// <summary>
        /// Takes the connection string from the application settings. Nothing is read until Load is
        /// called.
        /// </summary>
        public Dictionary()
            : this(Grid.Properties.Settings.Default.GridDictionaryConnectionString) {
        }

        public Dictionary(string connectionString) {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Each call rebuilds the maps from scratch, because every loader assigns a new dictionary.
        /// The base property definitions that LoadInternal returns are dropped here.
        /// </summary>
        public void Load() {
             this.LoadInternal();
        }

        /// <summary>
        /// Only the property, enum and unit maps are cleared and set to null; objects, tags and
        /// relations stay. After this, Properties, GetPropertyByID and the other property queries
        /// hit a null map until Load runs again.
        /// </summary>
        public void Unload() {
            this._propDefMap.Clear();
            this._propDefMap = null;

            this._enumsDefinition.Clear();
            this._enumsDefinition = null;

            this._units.Clear();
            this._units = null;
        }

        /// <summary>
        /// Returns the live value collection of the object map, not a copy, so a later Load
        /// replaces what new callers see.
        /// </summary>
        public IEnumerable<IObjectDefinition> Objects {
            get {
                return this._objectDefMap.Values;
            }
        }

        /// <summary>
        /// A deferred query that is re-filtered on each enumeration. It holds one entry per
        /// object-property row, so a base property used by several objects appears several times.
        /// </summary>
        public IEnumerable<IPropertyDefinition> Properties {
            get {
                return from p in this._propDefMap.Values
                       where !p.IsStaticDefinition()
                       select p;
            }
        }

        /// <summary>
        /// The complement of Properties. Every entry in the map lands in exactly one of the two,
        /// decided by IsStaticDefinition.
        /// </summary>
        public IEnumerable<IPropertyDefinition> PropertiesStatic {
            get {
                return from p in this._propDefMap.Values
                       where p.IsStaticDefinition()
                       select p;
            }
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public IObjectDefinition GetObjectByID(int id) {
            ObjectDefinition result = null;
            this._objectDefMap.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Returns null for an unknown ID. The ID is the object-property row ID, not the base
        /// property ID.
        /// </summary>
        public IPropertyDefinition GetPropertyByID(int id) {
            IPropertyDefinition result = null;
            this._propDefMap.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Scans every object-property row and collects those whose BaseID, the CfgDicProperty ID,
        /// equals id. The result has one entry per object that uses that base property, and is
        /// empty when none do.
        /// </summary>
        public IEnumerable<IPropertyDefinition> GetPropertiesByBaseID(int id) {
            List<IPropertyDefinition> result = new List<IPropertyDefinition>();
            foreach (var property in this._propDefMap) {
                if (property.Value.BaseID == id) {
                    result.Add(property.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// A lazy iterator over all objects of the given type. ObjectSubtype.Any accepts every
        /// subtype; any other value must equal the object's subtype ID exactly.
        /// </summary>
        public IEnumerable<IObjectDefinition> SupportedObjects(ObjectType type, ObjectSubtype subType) {
            foreach (ObjectDefinition o in this._objectDefMap.Values) {
                if ((o.Type == type) && ((subType == ObjectSubtype.Any) || (o.SubType.ID == subType))) {
                    yield return o;
                }
            }
        }

        /// <summary>
        /// Follows only Contains relations leaving obj. These include any copies produced by
        /// MultiRef expansion, since those are added to the owner's Relations.
        /// </summary>
        public IEnumerable<IObjectDefinition> SupportedSubObjects(IObjectDefinition obj) {
            return obj.Relations.Where(r => r.Type == Relation.Contains).Select(rel => rel.Object);
        }

        /// <summary>
        /// Filters only on the target object's type, so relations of every Relation kind count
        /// here, not just Contains.
        /// </summary>
        public IEnumerable<IObjectDefinition> SupportedSubObjects(IObjectDefinition obj, ObjectType subObjectType) {
            return obj.Relations.Where(r => r.Object.Type == subObjectType).Select(rel => rel.Object);
        }

        /// <summary>
        /// Uses the first relation from parentObject to obj. It returns true whenever such a
        /// relation exists, even if the target's OPCObject is null, so the out value must still be
        /// checked.
        /// </summary>
        public bool GetOPCTemplates(IObjectDefinition parentObject, IObjectDefinition obj, out OPCBase.IObjectDefinition objectTemplate) {
            var relation = parentObject.Relations.FirstOrDefault(r => r.Object.ID == obj.ID);
            if (relation == null) {
                objectTemplate = null;
                return false;
            } else {
                objectTemplate = relation.Object.OPCObject;
                return true;
            }
        }

        /// <summary>
        /// Tests the template for null instead of using the returned bool, so a relation whose
        /// target has no OPC object counts as no template.
        /// </summary>
        public bool HasOPCTemplates(IObjectDefinition parentObject, IObjectDefinition obj) {
            OPCBase.IObjectDefinition objectTemplate;
            this.GetOPCTemplates(parentObject, obj, out objectTemplate);
            return objectTemplate != null;
        }

        /// <summary>
        /// Функция возвращает список всех свойств данного объекта и всех его
        /// составляющих
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <param name="childrenType">Тип составляющих для обработки</param>
        /// <returns>Список свойств</returns>
        public IEnumerable<IPropertyDefinition> FlatPropertyList(IObjectDefinition obj,ObjectType childrenType = ObjectType.Module|ObjectType.Detail) {
            // ObjectType is no flags enum: the default's two types are walked one by one, as a list.
            if (childrenType == (ObjectType.Module|ObjectType.Detail))
                return this.FlatPropertyList(obj, new[] { ObjectType.Module, ObjectType.Detail });
            // The result starts with obj's own properties and then appends each child's flattened
            // list, depth first, following only children of childrenType.
            List<IPropertyDefinition> result = new List<IPropertyDefinition>(obj.Properties);
            foreach (var o in this.SupportedSubObjects(obj, childrenType)) {
                result.AddRange(this.FlatPropertyList(o, childrenType));
            }
            return result;
        }

        /// <summary>
        /// For each type in the array order, every child of that type is flattened with the whole
        /// array. Grandchildren of either type are therefore included. The order is own properties,
        /// then Module subtrees, then Detail subtrees, and a property reached by two paths is
        /// listed twice.
        /// </summary>
        public IEnumerable<IPropertyDefinition> FlatPropertyList(IObjectDefinition obj, ObjectType[] childrenTypes) {
            List<IPropertyDefinition> result = new List<IPropertyDefinition>(obj.Properties);
            foreach (var t in childrenTypes)
                foreach (var o in this.SupportedSubObjects(obj, t)) {
                    result.AddRange(this.FlatPropertyList(o, childrenTypes));
                }
            return result;
        }


        /// <summary>
        /// Returns relation between specified objects
        /// </summary>
        /// <param name="firstObjectID">Id of first object</param>
        /// <param name="secondObjectID">Id of second object</param>
        /// <returns></returns>
        public IObjectRelation RelationBetweenObjects(int firstObjectID, int secondObjectID) {
            // Either ID missing from the object map makes the result null.
            IObjectDefinition firstObject = this.GetObjectByID(firstObjectID);
            IObjectDefinition secondObject = this.GetObjectByID(secondObjectID);
            return this.RelationBetweenObjects(firstObject, secondObject);
        }

        public IObjectRelation RelationBetweenObjects(IObjectDefinition firstObject, IObjectDefinition secondObject) {
            if (firstObject == null || secondObject == null) {
                return null;
            }
            // Searches only the outgoing relations of firstObject, so swapping the arguments can
            // give a different answer. When several relations link the pair, the first in list
            // order wins.
            return firstObject.Relations.FirstOrDefault(r => r.Object.ID == secondObject.ID);
        }

        /// <summary>
        /// With the default AnyRelation every relation is yielded; otherwise only relations whose
        /// Type equals relationType.
        /// </summary>
        public IEnumerable<IObjectRelation> ObjectRelations(IObjectDefinition Object, Relation relationType = AnyRelation) {
            foreach (var r in Object.Relations) {
                if (relationType == AnyRelation) {
                    yield return r;
                } else if (r.Type == relationType) {
                    yield return r;
                }
            }
        }

        /// <summary>
        /// Deferred: condition runs only as the result is enumerated, once per relation each time.
        /// </summary>
        public IEnumerable<IObjectRelation> ObjectRelations(IObjectDefinition Object, Predicate<IObjectRelation> condition) {
            return Object.Relations.Where(r => condition(r));
        }

        /// <summary>
        /// Yields the FirstObject of each incoming Contains relation. A parent linked by several
        /// such relations is yielded once for each.
        /// </summary>
        public IEnumerable<IObjectDefinition> Parents(IObjectDefinition Object) {
            foreach (IObjectRelation r in Object.IncomingRelations.Where(r => r.Type == Relation.Contains)) {
                yield return r.FirstObject;
            }
        }

        /// <summary>
        /// Selects by the ForOPC flag alone, whatever the relation's Type.
        /// </summary>
        public IEnumerable<IObjectDefinition> OPCParents(IObjectDefinition Object) {
            foreach (IObjectRelation r in Object.IncomingRelations.Where(r => r.ForOPC)) {
                yield return r.FirstObject;
            }
        }

        /// <summary>
        /// Returns property with specified OPC corresponding ID
        /// </summary>
        /// <param name="id">id OPC corresponding ID</param>
        /// <returns></returns>
        public IEnumerable<IPropertyDefinition> GetPropertiesByOPCID(int id) {
            // Deferred and possibly with several results, since different object-property rows can
            // share one OPC property ID.
            return this._propDefMap.Values.Where(p => p.OPCPropertyID == id);
        }

        /// <summary>
        /// Returns ALL objects where requested property is presentin inherited/owned property
        /// </summary>
        /// <param name="pDef"></param>
        /// <returns></returns>
        public IEnumerable<IObjectDefinition> GetObjectsWithProperty(IPropertyDefinition pDef) {
            // Matches by property ID. Properties inherited from templates are the template's own
            // instances with the template's IDs, so objects that inherited pDef are returned too.
            foreach (ObjectDefinition o in this._objectDefMap.Values) {
                if (o.Properties.Any(p => p.ID == pDef.ID)) {
                    yield return o;
                }
            }
        }

        /// <summary>
        /// An unknown tag, or one that no object row references, yields an empty sequence.
        /// </summary>
        public IEnumerable<IObjectDefinition> ObjectsWithTag(TagID tag) {
            Dictionary<int, IObjectDefinition> objects;
            if (this._objectsTagsMap.TryGetValue((int)tag, out objects)) {
                foreach (IObjectDefinition o in objects.Values) {
                    yield return o;
                }
            }
        }

        /// <summary>
        /// Returns objects that assigned to all specified tags (excludes objects that have less then specified tags)
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        public IEnumerable<IObjectDefinition> ObjectsWithTags(IEnumerable<TagID> tags) {
            // Candidates come from the first tag only, and each candidate is then checked against
            // every tag. An empty tags sequence makes First throw InvalidOperationException. A
            // deferred query passed in is re-run for each candidate.
            TagID tag = tags.First();
            foreach (IObjectDefinition o in this.ObjectsWithTag(tag)) {
                bool supportsAllTags = true;
                foreach (TagID t in tags) {
                    if (!o.CheckTag(t)) {
                        supportsAllTags = false;
                        break;
                    }
                }
                if (supportsAllTags) {
                    yield return o;
                }
            }
        }

        /// <summary>
        /// Parses every match in the string into a ValueRange. For example, "[0..10;2)" becomes min
        /// 0, max 8, step 2, and "5" becomes 5..5 with step 1. A null string makes Regex.Matches
        /// throw ArgumentNullException, so callers pass only non-null column values.
        /// </summary>
        public IEnumerable<ValueRange> GetRangesFrom(string valueRangeString) {
            List<ValueRange> propertyValueRanges = new List<ValueRange>();
            MatchCollection matches = this.ValueRangeRegex.Matches(valueRangeString);
            foreach (Match valueRangeMatch in matches) {
                if (valueRangeMatch.Success) {
                    // An empty group 7 means the bracketed alternative matched, so groups 2 to 6
                    // hold the range parts.
                    if (string.IsNullOrWhiteSpace(valueRangeMatch.Groups[ValueRangeSingleValueIndex].Value)) {
                        string maxNumString = valueRangeMatch.Groups[ValueRangeMaxIndex].Value;
                        double min = Convert.ToDouble(valueRangeMatch.Groups[ValueRangeMinIndex].Value);
                        double max = Convert.ToDouble(maxNumString);
                        // Without an explicit step the range steps by 1.
                        double step = string.IsNullOrWhiteSpace(valueRangeMatch.Groups[ValueRangeStepIndex].Value) ? 1 : Convert.ToDouble(valueRangeMatch.Groups[ValueRangeStepIndex].Value);
                        // Only ']' makes max reachable; ')' excludes it, which AddjustMax uses to
                        // drop the last step.
                        bool inclusive = valueRangeMatch.Groups[ValueRangeParentsesIndex].Value == "]";
                        max = this.AddjustMax(min, max, step, inclusive);
                        propertyValueRanges.Add(new ValueRange(valueRangeMatch.Groups[ValueRangeNameIndex].Value, min, max, step));
                    } else { // single value constraint
                        double value = Convert.ToDouble(valueRangeMatch.Groups[ValueRangeSingleValueIndex].Value);
                        // A bare value becomes a degenerate range with an empty name and step 1,
                        // so it bypasses AddjustMax and its max-greater-than-min check.
                        propertyValueRanges.Add(new ValueRange(string.Empty, value, value, 1));
                    }
                }
            }
            return propertyValueRanges;
        }

        /// <summary>
        /// Ranges are added to the property in the order they appear in the string.
        /// </summary>
        protected void FillPropertyValueRanges(PropertyDefinition property, string valueRangeString) {
            foreach (ValueRange valueRange in this.GetRangesFrom(valueRangeString)) {
                property.AddRange(valueRange);
            }
        }

        /// <summary>
        /// The order of the calls matters because each loader indexes maps built by earlier ones.
        /// Objects need the OPC dictionary and subtypes. Object tags need objects and tags.
        /// Property rows need units, enums, categories and objects. Relations need tags for
        /// MultiRef expansion. Property tags need the property map. An exception leaves the maps
        /// partly filled.
        /// </summary>
        protected Dictionary<int, PropertyDefinition.BasePropertyDefinition> LoadInternal() {
            Dictionary<int, PropertyDefinition.BasePropertyDefinition> result = null;
            using (var connection = Utils.CreateConnection(this.ConnectionString)) {
                // The OPC dictionary reads through the same connection before it is disposed at
                // the end of the using block.
                this._opcDictionary = new OpcDictionary(connection, null);
                this._opcDictionary.Load();

                // Enums come from the OPC dictionary, so this step must follow its Load.
                LoadEnums();
                LoadMeasureUnits(connection);
                LoadPropertyCategories(connection);
                LoadObjectTypes(connection);
                LoadObjectsDefinition(connection);
                LoadTags(connection);
                // Object tags must be in place before relations are read, since LoadObjectRelation
                // checks MultiRef tags and expands through ObjectsWithTags.
                LoadObjectsTags(connection);
                result = LoadPropertiesDefinition(connection);
                // Relations and template inheritance run only after every object has its own
                // property rows attached, so inherited properties never displace an object's own.
                LoadObjectsProperties(connection);
                LoadPropertiesTags(connection);
            }
            return result;
        }

        /// <summary>
        /// The MinNum and MaxNum columns become RequiredCount and LimitCount. RangeNum fills the
        /// numbering fields. With a blank RangeNum and MaxNum 4, numbering is 1..4, default 1, with
        /// no skip interval. With "0..7;1", numbering is 0..7 with default 1. A null record gives
        /// null.
        /// </summary>
        private IObjectRelation BuildObjectRelationDescriptor(IObjectDefinition FirstObject, IObjectDefinition SecondObject, IDataRecord record) {
            if (record == null) {
                return null;
            }
            string rangeNumString = record.SafeGetString((int)ObjectRelationsColumn.RangeNum).Trim();
            int maxNumber = record.GetInt32((int)ObjectRelationsColumn.MaxNum);
            int minNum = 1;
            int maxNum = 1;
            // A value of -1 in both skip bounds means there is no skipped interval.
            int minSkipNumber = -1;
            int maxSkipNumber = -1;
            int defaultNumber = minNum;
            if (string.IsNullOrWhiteSpace(rangeNumString)) {
                maxNum = maxNumber;
            } else {
                Match rangeMatch = this.RangeRegex.Match(rangeNumString);
                if (!rangeMatch.Success) {
                    throw new FormatException("Неверный формат строки определения диапозона: " + rangeNumString);
                }
                minNum = Convert.ToInt32(rangeMatch.Groups[RangeMinNumIndex].Value);
                maxNum = Convert.ToInt32(rangeMatch.Groups[RangeMaxNumIndex].Value);

                // An omitted default, as in "2..9" or "2..9;;3..4", falls back to the range
                // minimum, here 2.
                if (string.IsNullOrEmpty(rangeMatch.Groups[RangeDefNumIndex].Value)) {
                    defaultNumber = minNum;
                } else {
                    defaultNumber = Convert.ToInt32(rangeMatch.Groups[RangeDefNumIndex].Value);
                }

                if (!string.IsNullOrEmpty(rangeMatch.Groups[RangeMinSkipNumIndex].Value)) {
                    minSkipNumber = Convert.ToInt32(rangeMatch.Groups[RangeMinSkipNumIndex].Value);
                }

                if (!string.IsNullOrEmpty(rangeMatch.Groups[RangeMaxSkipNumIndex].Value)) {
                    maxSkipNumber = Convert.ToInt32(rangeMatch.Groups[RangeMaxSkipNumIndex].Value);
                }
            }

            // FirstObject is the OwnerID row's object and SecondObject is the ParentID row's
            // object; the caller adds the relation to the owner.
            IObjectRelation relation = new ObjectRelation(
                record.GetInt32((int)ObjectRelationsColumn.ID),
                FirstObject,
                SecondObject,
                (Relation)record.GetInt16((int)ObjectRelationsColumn.RelType),
                record.GetInt32((int)ObjectRelationsColumn.MinNum),
                maxNumber,
                minNum,
                maxNum,
                minSkipNumber,
                maxSkipNumber,
                defaultNumber,
                record.GetInt16((int)ObjectRelationsColumn.GroupID),
                record.GetBoolean((int)ObjectRelationsColumn.ForOPC)
            );
            return relation;
        }

        /// <summary>
        /// Text between matches that does not fit name(args) yields no specification. A blank or
        /// null-looking string returns the shared EmptyProtoSpecs instead of a new list.
        /// </summary>
        private IEnumerable<IProtocolSpecification> GetProtoSpecs(string protocolSpecifications) {
            if (string.IsNullOrWhiteSpace(protocolSpecifications)) {
                return EmptyProtoSpecs;
            }
            List<ProtocolSpecification> specs = new List<ProtocolSpecification>();
            MatchCollection matches = this.ProtoSpecsRegex.Matches(protocolSpecifications);
            foreach (Match match in matches) {
                if (!match.Success) {
                    throw new FormatException(string.Format("Неверный формат спецификаций протокола в отношении объекта и свойства {0}", protocolSpecifications));
                }

                specs.Add(new ProtocolSpecification(match.Groups[ProtoSpecsNameIndex].Value, match.Groups[ProtoSpecsIndex].Value));
            }
            return specs;
        }

        /// <summary>
        /// Tags are keyed by their Int16 ID; a repeated ID overwrites the earlier tag.
        /// </summary>
        private void LoadTags(IDbConnection connection) {
            this._tags = new Dictionary<int, ITag>();
            using (var command = connection.CreateCommand()) {
                // 0: Id, 1: Name, 2: Description
                command.CommandText = "SELECT [ID], [Name], [Description] FROM [CfgDicTags]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadTag(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Name is read with GetString, so a DBNull name throws here.
        /// </summary>
        private void LoadTag(IDataRecord record) {
            short id = record.GetInt16(0);
            string name = record.GetString(1).Trim();
            string description = record.SafeGetString(2).Trim();
            this._tags[id] = new Tag((TagID)id, name, description);
        }

        /// <summary>
        /// IDFunction holds the tag ID; each row tags one object.
        /// </summary>
        private void LoadObjectsTags(IDbConnection connection) {
            this._objectsTagsMap = new Dictionary<int, Dictionary<int, IObjectDefinition>>();
            using (var command = connection.CreateCommand()) {
                // 0: TagID, 1: ObjectId
                command.CommandText = "SELECT [IDFunction], [IDObject] FROM [CfgRelTagsObject]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadObjectTag(reader);
                    }
                }
            }
        }

        /// <summary>
        /// An object ID missing from the object map gives a null objDef, which then fails on
        /// AddTag. A tag ID missing from _tags throws KeyNotFoundException. A duplicate row
        /// overwrites the same map entry but calls AddTag again.
        /// </summary>
        private void LoadObjectTag(IDataRecord record) {
            short tagId = record.GetInt16(0);
            int objectId = record.GetInt32(1);
            ObjectDefinition objDef = (ObjectDefinition)this.GetObjectByID(objectId);
            ITag tag = this._tags[tagId];
            Dictionary<int, IObjectDefinition> taggedObjects;
            if (!this._objectsTagsMap.TryGetValue(tagId, out taggedObjects)) {
                taggedObjects = new Dictionary<int, IObjectDefinition>();
                this._objectsTagsMap[tagId] = taggedObjects;
            }
            taggedObjects[objectId] = objDef;
            objDef.AddTag(tag);
        }

        /// <summary>
        /// PropertyID is looked up in _propDefMap, so it must be a CfgRelPropertyObject row ID
        /// already loaded; an unknown one throws KeyNotFoundException.
        /// </summary>
        private void LoadPropertiesTags(IDbConnection connection) {
            using (var command = connection.CreateCommand()) {
                // 0: TagID, 1: PropertyId
                command.CommandText = "SELECT [FunctionID], [PropertyID] FROM [CfgRelTagsProperty]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        int propertyId = reader.GetInt32(1);
                        short tagId = reader.GetInt16(0);
                        PropertyDefinition propDef = (PropertyDefinition)this._propDefMap[propertyId];
                        propDef.AddTag(this._tags[tagId]);
                    }
                }
            }
        }

        /// <summary>
        /// The category ID doubles as the PropertyValueCategory value, and ValueType later gives
        /// every base property using the category its value type.
        /// </summary>
        private void LoadPropertyCategories(IDbConnection connection) {
            this._propertyCategories = new Dictionary<int, PropertyDefinition.PropertyCategory>();

            using (var command = connection.CreateCommand()) {
                // 0: Id, 1: Name, 2: ValueType
                command.CommandText = "SELECT [ID], [Name], [ValueType] FROM [CfgDicPropCategory]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadPropertyCategory(reader);
                    }
                }
            }
        }

        private void LoadPropertyCategory(IDataRecord record) {
            short id = record.GetInt16(0);
            string name = record.GetString(1).Trim();
            PropertyValueType valueType = (PropertyValueType)record.GetInt16(2);
            this._propertyCategories[id] = new PropertyDefinition.PropertyCategory((PropertyValueCategory)id, name, valueType);
        }

        /// <summary>
        /// Base definitions are built first because each object-property row copies its name, type
        /// and value type from one. The property map is then replaced with a new one.
        /// </summary>
        private Dictionary<int, PropertyDefinition.BasePropertyDefinition> LoadPropertiesDefinition(IDbConnection connection) {
            var definitions = LoadBasePropertiesDefinitions(connection);
            this._propDefMap = new Dictionary<int, IPropertyDefinition>();
            using (var command = connection.CreateCommand()) {
                // 0: Id, 1: IDObject, 2: IDProperty, 3: DefaultValue, 4: RangeValue, 5: Description, 6: IDInterpretation / EnumID, 7: AccessRight, 8: MeasureUnits, 9: ConstraintValue, 10: IDSortGroup / SortGroup, 11: DicProperty, 12: ProtocolSpecific
                command.CommandText = "SELECT [ID], [IDObject], [IDProperty], [DefaultValue], [RangeValue], [Description], [EnumID], [AccessRight], [MeasureUnits], [ConstraintValue], [SortGroup], [DicProperty], [ProtocolSpecific] FROM [CfgRelPropertyObject]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadPropertyDefinition(reader, definitions);
                    }
                }
            }
            return definitions;
        }

        /// <summary>
        /// Builds one PropertyDefinition per object-property row, attaches it to its object, and
        /// registers it under the row ID. Any failure is rethrown as an Exception that names the
        /// row ID, the base ID, the property name and the raw default string, with the original as
        /// inner exception.
        /// </summary>
        private void LoadPropertyDefinition(IDataRecord record, Dictionary<int, PropertyDefinition.BasePropertyDefinition> baseDefinitions) {
            int id = record.GetInt32(0);
            int objectId = record.GetInt32(1);
            int basePropertyId = record.GetInt32(2);
            // A fresh empty array per row, so Array properties without a default never share one
            // array instance.
            byte[] emptyBinaryArray = new byte[0];
            string propertyName = string.Empty;
            string propertyDefValueString = string.Empty;

            try {
                propertyName = string.Empty;
                propertyDefValueString = string.Empty;
                // An unknown IDProperty throws KeyNotFoundException here, which the catch below
                // wraps with the row details.
                PropertyDefinition.BasePropertyDefinition baseDefinition = baseDefinitions[basePropertyId];
                if (baseDefinition != null) {
                    propertyName = baseDefinition.Name;
                }
                object defaultValue = null;
                // A non-null default is decoded by value type. Arrays go through
                // PropertyExtensions.DecodeValue and everything else through Utils.GetTypedValue
                // with the matching OPC value type.
                if (!record.IsDBNull((int)PropertyRelationsColumn.DefaultValue)) {
                    string stringValue = record.SafeGetString((int)PropertyRelationsColumn.DefaultValue).Trim();
                    propertyDefValueString = stringValue;
                    if (baseDefinition.ValueType == PropertyValueType.Array) {
                        defaultValue = PropertyExtensions.DecodeValue(stringValue, baseDefinition.ValueType);
                    } else {
                        defaultValue = Utils.GetTypedValue(stringValue, baseDefinition.ValueType.OPCValueType());
                    }
                } else {
                    if (baseDefinition.ValueType == PropertyValueType.String) {
                        defaultValue = string.Empty;
                    } else if (baseDefinition.ValueType == PropertyValueType.Array) {
                        defaultValue = emptyBinaryArray;
                    }
                }

                // Both the object and the EnumID lookups index maps directly, so rows that point
                // at a missing object or enum fail and are wrapped by the catch.
                ObjectDefinition objDef = this._objectDefMap[objectId];
                // Null MeasureUnits gives no unit, null AccessRight gives AccessRight.None, null
                // DicProperty gives -1, and null SortGroup gives 0.
                PropertyDefinition propDef = new PropertyDefinition(id,
                                                         basePropertyId,
                                                         baseDefinition.Name,
                                                         record.SafeGetString((int)PropertyRelationsColumn.Description).Trim(),
                                                         baseDefinition.Type,
                                                         Utils.GetValueType(baseDefinition.ValueType.OPCValueType()),
                                                         baseDefinition.ValueType,
                                                         defaultValue,
                                                         baseDefinition.ValueCategory,
                                                         record.IsDBNull((int)PropertyRelationsColumn.MeasureUnitsID) ? null : this._units[record.GetInt16((int)PropertyRelationsColumn.MeasureUnitsID)],
                                                         this._enumsDefinition[record.GetInt32((int)PropertyRelationsColumn.InterpretationID)],
                                                         record.SafeGetString((int)PropertyRelationsColumn.ConstraintValue).Trim(),
                                                         (AccessRight)record.SafeGetInt((int)PropertyRelationsColumn.AccessRight, (int)AccessRight.None),
                                                         record.IsDBNull((int)PropertyRelationsColumn.DictPropertyID) ? -1 : record.GetInt32((int)PropertyRelationsColumn.DictPropertyID),
                                                         this.GetProtoSpecs(record.SafeGetString((int)PropertyRelationsColumn.ProtocolSpecifications)),
                                                         record.IsDBNull((int)PropertyRelationsColumn.SortGroupID) ? 0 : record.GetInt32((int)PropertyRelationsColumn.SortGroupID)
                                                        );
                // Ranges are parsed after construction; a malformed range makes AddjustMax throw
                // FormatException, which is wrapped below.
                if (!record.IsDBNull((int)PropertyRelationsColumn.RangeValue)) {
                    this.FillPropertyValueRanges(propDef, record.GetString((int)PropertyRelationsColumn.RangeValue).Trim());
                }
                this._propDefMap[propDef.ID] = propDef;
                objDef.AddProperty(propDef, false);
            } catch (Exception ex) {
                throw new Exception(string.Format("Ошибка при загрузке определения свойства {0} / {1}: {2} (\"{3}\"=\"{4}\")", id, basePropertyId, ex.Message, propertyName, propertyDefValueString), ex);
            }
        }

        /// <summary>
        /// Rejects max not above min, a zero step, and a step wider than the range. It then moves
        /// max down to the last value reachable from min. For example, [0..10;3] gives 0 + 3*3 = 9.
        /// For an exclusive bound that lands exactly on max, one step is removed: [0..10;5) gives
        /// 5.
        /// </summary>
        private double AddjustMax(double min, double max, double step, bool inclusive) {
            if (max <= min) {
                throw new FormatException(string.Format("Верхняя граница диапазона не больше нижней границы: {0} <= {1}", max, min));
            }

            if (step == 0) {
                throw new FormatException("Шаг в диапазоне не может быть равен 0");
            }

            if ((max - min) < step) {
                throw new FormatException(string.Format("Шаг больше чем диапазон: [{0}..{1};{2}]", min, max, step));
            }

            double tmpMax = min + Math.Truncate((max - min) / step) * step;
            // The equality test is exact on doubles, so the extra step is removed only when min
            // plus whole steps reproduces max bit for bit.
            if (!inclusive && (tmpMax == max)) {
                tmpMax -= step;
            }
            return tmpMax;
        }

        /// <summary>
        /// Property type names and categories must be loaded first, since each base row resolves
        /// its TypePropertyID to a name and its Type column to a category.
        /// </summary>
        private Dictionary<int, PropertyDefinition.BasePropertyDefinition> LoadBasePropertiesDefinitions(IDbConnection connection) {
            var propertyTypes = LoadPropertyTypeDictionary(connection);
            Dictionary<int, PropertyDefinition.BasePropertyDefinition> definitions = new Dictionary<int, PropertyDefinition.BasePropertyDefinition>();
            using (var command = connection.CreateCommand()) {
                // 0: Id, 1: TypePropertyId, 2: Type
                command.CommandText = "SELECT [ID], [TypePropertyID], [Type] FROM [CfgDicProperty]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadBasePropertyDefinition(reader, propertyTypes, definitions);
                    }
                }
            }
            return definitions;
        }

        /// <summary>
        /// TypePropertyID selects both the PropertyType value and its name from CfgDicTypeProperty.
        /// The Type column selects the category that supplies ValueCategory and ValueType. Missing
        /// keys throw KeyNotFoundException.
        /// </summary>
        private void LoadBasePropertyDefinition(IDataRecord record, Dictionary<int, string> propertyTypes, Dictionary<int, PropertyDefinition.BasePropertyDefinition> definitions) {
            int id = record.GetInt32(0);
            int type = record.GetInt32(1);
            short category = record.GetInt16(2);
            PropertyDefinition.PropertyCategory categoryDefinition = this._propertyCategories[category];

            PropertyDefinition.BasePropertyDefinition baseProperty = new PropertyDefinition.BasePropertyDefinition() {
                ID = id,
                Type = (PropertyType)type,
                Name = propertyTypes[type],
                ValueCategory = categoryDefinition.ID,
                ValueType = categoryDefinition.ValueType
            };
            definitions[id] = baseProperty;
        }

        /// <summary>
        /// Maps each property type ID to its trimmed name; a repeated ID keeps the last row.
        /// </summary>
        private Dictionary<int, string> LoadPropertyTypeDictionary(IDbConnection connection) {
            Dictionary<int, string> php = new Dictionary<int, string>();
            using (var command = connection.CreateCommand()) {
                command.CommandText = "SELECT [ID], [Name] FROM [CfgDicTypeProperty]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        int type = reader.GetInt32(0);
                        string propertyType = reader.GetString(1).Trim();
                        php[type] = propertyType;
                    }
                }
            }
            return php;
        }

        /// <summary>
        /// Object types get an empty description, since only ID and Name are selected.
        /// </summary>
        private void LoadObjectTypes(IDbConnection connection) {
            this._objectTypes = new Dictionary<ObjectType, ObjectTypeDefinition>();
            using (var command = connection.CreateCommand()) {
                // 0: Id, 1: Name
                command.CommandText = "SELECT [ID], [Name] FROM [CfgDicType]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadObjectType(reader);
                    }
                }
            }
        }

        private void LoadObjectType(IDataRecord record) {
            ObjectType id = (ObjectType)record.GetInt16(0);
            string name = record.GetString(1).Trim();
            this._objectTypes[id] = new ObjectTypeDefinition(id, name, string.Empty);
        }

        /// <summary>
        /// Subtypes are loaded here rather than by LoadInternal, because every object row
        /// immediately looks up its subtype.
        /// </summary>
        private void LoadObjectsDefinition(IDbConnection connection) {
            this.LoadObjectSubTypes(connection);
            this._objectDefMap = new Dictionary<int, ObjectDefinition>();
            _templatesCache = new Dictionary<int, List<IObjectRelation>>();
            using (var command = connection.CreateCommand()) {
                // 0: Id, 1: Name, 2: ParentID (types), 3: Subtype, 4: PrintName, 5: ImageFile, 6: Description, 7: DicObject, 8: ParentDicObject, 9: ObjectNumberOPC, 10: SortGroup
                command.CommandText = "SELECT [ID], [Name], [ParentID], [SubType], [PrintName], [ImageFile], [Description], [DicObject], [ParentDicObject], [ObjectNumberOPC], [SortGroup] FROM [CfgDicObject]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadObjectDefinition(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Columns are read by position in the SELECT order. A DicObject or ParentDicObject of 0 or
        /// null gives no OPC object, while any other ID must exist in the OPC dictionary. A null
        /// ObjectNumberOPC stays null, and a null SortGroup becomes Int32.MaxValue. Properties
        /// start empty and are attached later by LoadPropertyDefinition.
        /// </summary>
        private void LoadObjectDefinition(IDataRecord record) {
            int id = record.GetInt32(0);
            string name = record.GetString(1).Trim();
            ObjectType type = (ObjectType)record.GetInt16(2);
            IObjectSubtypeDefinition subType = this._objectSubType[record.GetInt16(3)];
            string description = record.SafeGetString(6).Trim();
            int dictObjID = record.SafeGetInt(7, 0);
            OPCBase.IObjectDefinition objectInterpretation = dictObjID == 0 ? null : this._opcDictionary.ObjectsDefinition[dictObjID];
            int parentDictObjID = record.SafeGetInt(8, 0);
            OPCBase.IObjectDefinition objectInterpretationParent = parentDictObjID == 0 ? null : this._opcDictionary.ObjectsDefinition[parentDictObjID];
            string printName = record.SafeGetString(4).Trim();
            record.SafeGetString(5).Trim();
            ObjectDefinition objDef = new ObjectDefinition(id,
                                                            name,
                                                            type,
                                                            subType,
                                                            new List<IPropertyDefinition>(),
                                                            printName,
                                                            objectInterpretationParent,
                                                            objectInterpretation,
                                                            record.IsDBNull(9) ? null : new int?(record.GetInt32(9)),
                                                            record.IsDBNull(10) ? Int32.MaxValue : record.GetInt32(10),
                                                            description
                                                            );
            this._objectDefMap[id] = objDef;
        }

        /// <summary>
        /// All relations must exist before inheritance, because LoadObjectProperties walks
        /// OpcRelation relations.
        /// </summary>
        private void LoadObjectsProperties(IDbConnection connection) {
            this.LoadObjectsRelations(connection);
            foreach (ObjectDefinition o in this._objectDefMap.Values) {
                this.LoadObjectProperties(o);
            }
        }

        /// <summary>
        /// Gets collection of object that should substitute specified substitution rule
        /// note, if specified object doesn't have -MultiRef tag then collection with source definition returned
        /// </summary>
        /// <param name="substitutionRule"></param>
        /// <returns></returns>
        private IEnumerable<IObjectDefinition> SubstitutedObjects(IObjectDefinition substitutionRule) {
            if (!substitutionRule.CheckTag(TagID.MultiRef)) {
                return new List<IObjectDefinition>(1) { substitutionRule };
            }

            return from objectSubstitute in this.ObjectsWithTags(from tag in substitutionRule.Tags where tag.ID != TagID.MultiRef select tag.ID)
                   where (substitutionRule.Type == objectSubstitute.Type) && ((substitutionRule.SubType.ID == ObjectSubtype.Any) || (substitutionRule.SubType.ID == objectSubstitute.SubType.ID)) && (!objectSubstitute.CheckTag(TagID.MultiRef))
                   select objectSubstitute;
        }

        /// <summary>
        /// The SELECT column order matches the indices used by LoadObjectRelation and the
        /// ObjectRelationsColumn positions used by BuildObjectRelationDescriptor.
        /// </summary>
        private void LoadObjectsRelations(IDbConnection connection) {
            using (var command = connection.CreateCommand()) {
                // 0: ID, 1: OwnerID, 2: ParentID, 3: MinNum, 4: MaxNum, 5: RangeNum, 6: RelType, 7: ForOPC, 8: GroupID
                command.CommandText = "SELECT [ID], [OwnerID], [ParentID], [MinNum], [MaxNum], [RangeNum], [RelType], [ForOPC], [GroupID] FROM [CfgRelObjects]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadObjectRelation(reader);
                    }
                }
            }
        }

        /// <summary>
        /// When either end is MultiRef, the parsed relation is kept only among the owner's original
        /// relations. A copy with the same ID, counts and flags is added to every substitute owner
        /// for every substitute parent. For example, a MultiRef owner matching A and B, linked to a
        /// plain parent P, gives relations A to P and B to P, but none on the MultiRef owner
        /// itself.
        /// </summary>
        private void LoadObjectRelation(IDataRecord record) {
            int relationID = record.GetInt32(0);
            int ownerChildId = record.GetInt32(1);
            int parentId = record.GetInt32(2);
            if (record.GetInt16(6) >= DisabledRelations) {
                return;
            }
            // Both IDs must be in the object map; an unknown one throws KeyNotFoundException and
            // aborts the load.
            ObjectDefinition ownerChildObjDef = this._objectDefMap[ownerChildId];
            ObjectDefinition parentObjDef = this._objectDefMap[parentId];
            if (ownerChildObjDef.CheckTag(TagID.MultiRef) || parentObjDef.CheckTag(TagID.MultiRef)) {
                IObjectRelation originalRelation = this.BuildObjectRelationDescriptor(ownerChildObjDef, parentObjDef, record);
                ownerChildObjDef.AddOriginalRelations(originalRelation);
                foreach (IObjectDefinition ownerChildSubstitution in this.SubstitutedObjects(ownerChildObjDef)) {
                    foreach (IObjectDefinition parentSubstitution in this.SubstitutedObjects(parentObjDef)) {
                        ObjectRelation relation = new ObjectRelation(
                            originalRelation.ID,
                            ownerChildSubstitution,
                            parentSubstitution,
                            originalRelation.Type,
                            originalRelation.RequiredCount,
                            originalRelation.LimitCount,
                            originalRelation.MinNumber,
                            originalRelation.MaxNumber,
                            originalRelation.MinSkipNumber,
                            originalRelation.MaxSkipNumber,
                            originalRelation.DefaultNumber,
                            originalRelation.GroupID,
                            originalRelation.ForOPC
                        );
                        (ownerChildSubstitution as ObjectDefinition).AddRelation(relation);
                    }
                }
            } else {
                // Without MultiRef, the same relation instance is both a live relation and an
                // original relation of the owner.
                IObjectRelation relation = this.BuildObjectRelationDescriptor(ownerChildObjDef, parentObjDef, record);
                ownerChildObjDef.AddRelation(relation);
                ownerChildObjDef.AddOriginalRelations(relation);
            }
        }

        /// <summary>
        /// Copies into ObjDef each property of its OpcRelation targets whose Type ObjDef does not
        /// have yet, sharing the same instance. Own properties always win, and among templates the
        /// first in relation order wins. Each template is completed first, so inheritance passes
        /// through chains of templates. PropertiesLoaded makes later calls return at once.
        /// </summary>
        private void LoadObjectProperties(ObjectDefinition ObjDef) {
            if (ObjDef.PropertiesLoaded) {
                return;
            }
            IEnumerable<IObjectRelation> templates = ObjDef.Relations.Where(o => o.Type == Relation.OpcRelation);
            foreach (IObjectRelation rel in templates) {
                this.LoadObjectProperties(rel.Object as ObjectDefinition);

                foreach (IPropertyDefinition Property in rel.Object.Properties) {
                    // Non-static and static properties are checked against separate lists, so a
                    // matching Type in one list does not block a property of the other kind.
                    if (ObjDef.Properties.FirstOrDefault(p => p.Type == Property.Type) == null) {
                        ObjDef.AddProperty(Property, false);
                    }
                }
                foreach (IPropertyDefinition Property in rel.Object.PropertiesStatic) {
                    if (ObjDef.PropertiesStatic.FirstOrDefault(p => p.Type == Property.Type) == null) {
                        ObjDef.AddProperty(Property, false);
                    }
                }
            }
            // The flag is set only after all templates are processed.
            ObjDef.PropertiesLoaded = true;
        }

        /// <summary>
        /// Subtypes are keyed by the integer value of their ObjectSubtype ID, which is how
        /// LoadObjectDefinition looks them up.
        /// </summary>
        private void LoadObjectSubTypes(IDbConnection connection) {
            this._objectSubType = new Dictionary<int, IObjectSubtypeDefinition>();
            using (var command = connection.CreateCommand()) {
                command.CommandText = "SELECT [ID], [Name], [MaskOutput], [DigitsCountOPC] FROM [CfgDicObjectSubType]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadObjectSubtype(reader);
                    }
                }
            }
        }

        /// <summary>
        /// DigitsCountOPC is read with GetInt16, so a null value throws, while MaskOutput may be
        /// null.
        /// </summary>
        private void LoadObjectSubtype(IDataRecord record) {
            ObjectSubtype id = (ObjectSubtype)record.GetInt16(0);
            string name = record.GetString(1).Trim();
            string maskOutput = record.SafeGetString(2).Trim();
            short digitsCountOpc = record.GetInt16(3);
            this._objectSubType[(int)id] = new ObjectSubtypeDefinition(id, name, maskOutput, digitsCountOpc);
        }

        /// <summary>
        /// Units are keyed by Int16 ID, matching the MeasureUnits column read in
        /// LoadPropertyDefinition.
        /// </summary>
        private void LoadMeasureUnits(IDbConnection connection) {
            this._units = new Dictionary<int, IMeasureUnit>();
            using (var command = connection.CreateCommand()) {
                command.CommandText = "SELECT [ID], [Name], [FullName] FROM [CfgMeasureUnits]";
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        this.LoadMeasureUnit(reader);
                    }
                }
            }
        }

        private void LoadMeasureUnit(IDataRecord record) {
            short id = record.GetInt16(0);
            string name = record.SafeGetString(1).Trim();
            string fullName = record.SafeGetString(2).Trim();
            this._units[id] = new MeasureUnit(id, name, fullName);
        }

        /// <summary>
        /// Holds whatever collection the OPC dictionary's EnumsDefinition returns, so the OPC
        /// dictionary must be loaded first.
        /// </summary>
        private void LoadEnums() {
            this._enumsDefinition = this._opcDictionary.EnumsDefinition;
        }

        /// <summary>
        /// Always throws NotSupportedException: object rows cannot be created through this class.
        /// </summary>
        public void NewCfgDicObject(
            string Name,
            int? ID,
            short ParentID,
            short SubType,
            string PrintName,
            string Info,
            string ImageFile,
            string Description,
            int? TableER,
            int? TypeER,
            int DicObject,
            int? ParentDicObject,
            int? ObjectNumberOPC,
            int? SortGroup,
            int TypeObject) {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException, like every New, Select and Delete member below.
        /// </summary>
        public void NewCfgRelObjects(
            int OwnerID,
            int ParentID,
            short GroupID,
            string VirtualPath,
            string RangeNum,
            bool ForOPC,
            int MaxNum,
            int MinNum,
            bool ForER,
            int UserLevel,
            short RelType) {
            throw new System.NotSupportedException();
        }


        public void NewCfgRelPropertyObject(
            int IDObject,
            int IDProperty,
            int EnumID,
            byte AccessRight,
            short MeasureUnits,
            string ConstraintValue,
            int? DicProperty,
            string RangeValue,
            string ProtocolSpecific,
            string MemoConvert,
            string MemoConvertOS,
            int? Type,
            int UserLevel,
            string DefaultValue,
            string Description,
            int? SortGroup
           ) {
            throw new System.NotSupportedException();
        }

        public void NewCfgRelTag(int IDObject, short IDFunction) {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The Select members throw NotSupportedException too; queries go through the loaded maps
        /// instead.
        /// </summary>
        public IEnumerable<int> SelectCfgRelPropertyObject(int IDObject) {
            throw new System.NotSupportedException();
        }

        public IEnumerable<int> SelectCfgRelTagsObject(int IDObject) {
            throw new System.NotSupportedException();
        }

        public IEnumerable<int> SelectCfgRelObjectsChildrenByRelation(int IDObject, params Relation[] relations) {
            throw new System.NotSupportedException();
        }


        public IEnumerable<int> SelectCfgRelObjectsOwnersByChildren(int idDev) {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The Delete members throw NotSupportedException; nothing in the database is changed
        /// through this class.
        /// </summary>
        public void DeleteCfgDicObject(IEnumerable<int> IDs) {
            throw new NotSupportedException();
        }

        public void DeleteCfgRelPropertyObject(int IDObject, IEnumerable<int> IDProperts) {
            throw new NotSupportedException();
        }

        public void DeleteCfgRelObjects(int idDev, IEnumerable<int> children) {
            throw new NotSupportedException();
        }

        public void DeleteCfgRelTagsObject(int idDev, IEnumerable<int> tags) {
            throw new NotSupportedException();
        }
    }
}
