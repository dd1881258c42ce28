/*
 * Reads the OPC dictionary tables through an IDbConnection into in-memory enum, property and
 * object definitions, all from the constructor. Loading runs in dependency order: enum headers,
 * then enum values, then property definitions that look up their enum, then object definitions
 * that look up their properties, and finally parent-child links between objects. One processed-row
 * counter is advanced across every query and divided by a precomputed total to report progress.
 * Objects are indexed both by ID and by type then UserID; GetObjectByType and the template lookup
 * rely on the second index.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace OPCBase
{
    public class OpcDictionary : IDictionary
    {
        #region Queries
        #region DicEnums
        private const string GetDicEnumsQuery = @"SELECT [ID], [NAME] FROM [DicEnums]";

        private const int DicEnumsIdIndex = 0;
        private const int DicEnumsNameIndex = 1;
        #endregion

        #region Enums
        /// <summary>
        /// Ordering by ParentID then Value appends each enum's values in ascending numeric order.
        /// </summary>
        private const string GetEnumsQuery = @"SELECT [ID], [ParentID], [Name], [Value], [ValueEnum], [ValueKP] FROM [Enums] ORDER BY [ParentID], [Value]";

        private const int EnumsIdIndex = 0;
        private const int EnumsParentIdIndex = 1;
        private const int EnumsNameIndex = 2;
        private const int EnumsValueIndex = 3;
        private const int EnumsValueEnumIndex = 4;
        private const int EnumsValueKpIndex = 5;
        #endregion

        #region DicProperty
        private const string GetDicPropertyQuery = @"SELECT [ID], [Name], [Description], [DataType], [DefaultValue], [Required], [AccessRight], [EnumID], [UseMax], [MaxValue], [UseMin], [MinValue], [Editable], [Protect], [Invisible] FROM [DicProperty]";

        private const int DicPropertyIdIndex = 0;
        private const int DicPropertyNameIndex = 1;
        private const int DicPropertyDescriptionIndex = 2;
        private const int DicPropertyDataTypeIndex = 3;
        private const int DicPropertyDefaultValueIndex = 4;
        private const int DicPropertyRequiredIndex = 5;
        private const int DicPropertyAccessRightIndex = 6;
        private const int DicPropertyEnumIdIndex = 7;
        private const int DicPropertyUseMaxIndex = 8;
        private const int DicPropertyMaxValueIndex = 9;
        private const int DicPropertyUseMinIndex = 10;
        private const int DicPropertyMinValueIndex = 11;
        private const int DicPropertyEditableIndex = 12;
        private const int DicPropertyProtectIndex = 13;
        private const int DicPropertyInvisibleIndex = 14;

        #endregion

        #region RelPropertyObject
        /// <summary>
        /// Ordering by object then property makes each grouped property-ID array ascending.
        /// </summary>
        private const string GetRelPropertyObjectQuery = @"SELECT [IDObject], [IDProperty] FROM [RelPropertyObject] ORDER BY [IDObject], [IDProperty]";

        private const int RelPropertyObjectOwnerIdIndex = 0;
        private const int RelPropertyObjectPropertyIdIndex = 1;
        #endregion

        #region RelObjects
        private const string GetRelObjectsQuery = @"SELECT [OwnerID], [ParentID] FROM [RelObjects]";

        private const int RelObjectsOwnerIdIndex = 0;
        private const int RelObjectsChildIdPropertyIdIndex = 1;
        #endregion

        #region Objects
        /// <summary>
        /// Ordering by ParentID then UserID puts lower UserIDs first within a type, so a -1
        /// template row is stored before rows with higher UserIDs that look it up.
        /// </summary>
        private const string GetDicObjectQuery = @"SELECT [ID], [Name], [ParentID], [UserID], [MinNum], [MaxNum], [PrintName], [UseNumber] FROM [DicObject] ORDER BY [ParentID], [UserID]";

        private const int DicObjectIdIndex = 0;
        private const int DicObjectNameIndex = 1;
        /// <summary>
        /// ParentID is read as the object's type and UserID as its subtype.
        /// </summary>
        private const int DicObjectTypeIndex = 2;
        private const int DicObjectSubtypeIndex = 3;
        private const int DicObjectMinNumIndex = 4;
        private const int DicObjectMaxNumIndex = 5;
        private const int DicObjectPrintNameIndex = 6;
        private const int DicObjectUseNumberIndex = 7;
        #endregion
        #endregion

        /// <summary>
        /// Enum definitions by ID; these are filled before properties because each property row
        /// resolves its enum here.
        /// </summary>
        private readonly Dictionary<int, IEnumDefinition> _enum;
        private readonly Dictionary<int, IPropertyDefinition> _properties;
        private readonly Dictionary<int, IObjectDefinition> _objects;
        /// <summary>
        /// Second index of object definitions, keyed by type and then UserID; AddObject keeps it in
        /// step with _objects.
        /// </summary>
        private readonly Dictionary<ObjectType, Dictionary<int, IObjectDefinition>> _objectsByTypes;
        private readonly Action<double> _progressReport;
        /// <summary>
        /// _totalRows is the progress denominator; _processedRows counts rows across all loader
        /// queries, so progress rises over the whole load rather than per table.
        /// </summary>
        private int _totalRows, _processedRows;

        /// <summary>
        /// Loading happens synchronously here, and progressReport, when given, receives
        /// processed/total fractions as rows are read. A null connection leaves every dictionary
        /// empty.
        /// </summary>
        public OpcDictionary(IDbConnection connection, Action<double> progressReport = null)
        {
            _enum = new Dictionary<int, IEnumDefinition>();
            _properties = new Dictionary<int, IPropertyDefinition>();
            _objects = new Dictionary<int, IObjectDefinition>();
            _objectsByTypes = new Dictionary<ObjectType, Dictionary<int, IObjectDefinition>>();
            _progressReport = progressReport;
            Load(connection);
        }

        public IDictionary<int, IEnumDefinition> EnumsDefinition { get { return _enum; } }
        public IDictionary<int, IObjectDefinition> ObjectsDefinition { get { return _objects; } }
        public IDictionary<int, IPropertyDefinition> PropertiesDefinition { get { return _properties; } }

        /// <summary>
        /// Goes through AddObject so the type index stays consistent; a repeated ID or type/UserID
        /// pair replaces the earlier entry.
        /// </summary>
        public void AddObjectDefinition(IObjectDefinition def)
        {
            AddObject(def);
        }

        /// <summary>
        /// Unlike the loader, which overwrites, Dictionary.Add throws ArgumentException if the ID
        /// already exists.
        /// </summary>
        public void AddPropertyDefinition(IPropertyDefinition def)
        {
            _properties.Add(def.ID, def);
        }

        /// <summary>
        /// Links both directions, the same way the loader applies relations read from RelObjects.
        /// </summary>
        public void AddRelation(ObjectDefinition parent, ObjectDefinition child)
        {
            parent.AddChild(child);
            child.AddParent(parent);
        }

        /// <summary>
        /// Returns null when the type has no entries or the UserID is absent under it; the loader
        /// passes UserID -1 to find a type's template.
        /// </summary>
        public IObjectDefinition GetObjectByType(ObjectType Type, int UserID)
        {
            Dictionary<int, IObjectDefinition> objectsByType;
            IObjectDefinition result;

            if (_objectsByTypes.TryGetValue(Type, out objectsByType) && objectsByType.TryGetValue(UserID, out result)) {
                return result;
            } else {
                return null;
            }
        }

        public IPropertyDefinition GetPropertyByID(int ID)
        {
            IPropertyDefinition result;

            if (_properties.TryGetValue(ID, out result)) {
                return result;
            } else {
                return null;
            }
        }

        /// <summary>
        /// This public overload is a no-op; all reading is done once by the private overload that
        /// the constructor calls.
        /// </summary>
        public void Load()
        {
            // do nothing
        }

        public void Unload()
        {
            // do nothing
        }

        /// <summary>
        /// Opens the connection only if it is closed, and leaves it open afterwards. The call order
        /// matters: properties need _enum filled, and objects need _properties filled.
        /// </summary>
        private void Load(IDbConnection connection)
        {
            if (connection == null) return;

            if (connection.State == ConnectionState.Closed)
                connection.Open();

            int dictVersion;
            // The row total is fetched before any loader runs, so every loader can report a
            // fraction from its first row.
            _totalRows = Utils.GetTotalRowCount(connection, out dictVersion);

            LoadEnums(connection);
            LoadProperties(connection);
            LoadObjectsAndRelations(connection);
        }

        private void LoadObjectsAndRelations(IDbConnection connection)
        {
            // Relation between properties and objects.
            Dictionary<int, int[]> relObjectProperties = LoadRelPropertyObject(connection)
                                                            .GroupBy(pair => pair.Key)
                                                            .ToDictionary(g => g.Key, g => g.Select(i => i.Value).ToArray());

            // Both relation queries are lazy iterators, and ToDictionary enumerates each one
            // fully, disposing its reader before the next command runs. Rows are grouped by the
            // first column into arrays, e.g. rows (5,2),(5,7),(6,2) give {5:[2,7], 6:[2]}.
            Dictionary<int, int[]> relObjects = LoadRelObjects(connection)
                                                    .GroupBy(pair => pair.Key)
                                                    .ToDictionary(g => g.Key, g => g.Select(i => i.Value).ToArray());

            // Load objects
            LoadObjects(connection, relObjectProperties);

            // Relations are applied only after every object exists, because each ID goes through
            // the _objects indexer, which throws KeyNotFoundException for an unknown ID. The cast
            // also requires each definition to be an ObjectDefinition. The first column acts as
            // parent and the second as child.
            foreach (var poPair in relObjects) {
                ObjectDefinition parent = (ObjectDefinition)_objects[poPair.Key];
                foreach (var child in poPair.Value.Select(id => _objects[id]).Cast<ObjectDefinition>()) {
                    parent.AddChild(child);
                    child.AddParent(parent);
                }
            }
        }

        private void LoadObjects(IDbConnection connection, Dictionary<int, int[]> relObjectProperties)
        {
            using (var command = connection.CreateCommand()) {
                command.CommandText = GetDicObjectQuery;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        ReadDicObjectRow(reader, relObjectProperties);

                        // Progress is reported after the row's definition has been stored.
                        _processedRows++;
                        var progressReport = _progressReport;
                        progressReport?.Invoke(((double)_processedRows) / _totalRows);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one object definition. A row whose subtype is not -1 starts from the properties
        /// of its type's template (UserID -1), then adds the properties linked to its own ID.
        /// </summary>
        private void ReadDicObjectRow(IDataRecord record, Dictionary<int, int[]> relObjectProperties)
        {
            int id = record.GetInt32(DicObjectIdIndex);
            string name = record.GetString(DicObjectNameIndex);
            ObjectType type = (ObjectType)record.SafeGetInt(DicObjectTypeIndex);
            int s = record.SafeGetInt(DicObjectSubtypeIndex);
            int minNum = record.SafeGetInt(DicObjectMinNumIndex);
            int maxNum = record.SafeGetInt(DicObjectMaxNumIndex);
            string printName = record.SafeGetString(DicObjectPrintNameIndex);
            var _ = record.GetBoolean(DicObjectUseNumberIndex);
            #region Назначим дефинишн

            List<IPropertyDefinition> properties = null;
            if (s != -1) {
                IObjectDefinition template = GetObjectByType(type, -1);
                if (template != null) {
                    // A template with no properties leaves the list null rather than empty.
                    if (template.Properties.Any()) {
                        properties = template.Properties.ToList();
                    }
                }
            }
            // The list stays null when there are neither template properties nor linked rows, and
            // the definition then receives null.
            if (relObjectProperties.ContainsKey(id)) {
                if (properties == null)
                    properties = new List<IPropertyDefinition>();
                // Union keeps first-seen order and drops repeats, e.g. template {A, B} plus linked
                // {B, C} gives {A, B, C}. _properties[propId] throws KeyNotFoundException if a
                // link names a property that was not loaded.
                properties = properties.Union(relObjectProperties[id].Select(propId => _properties[propId])).ToList();
            }

            var def = new ObjectDefinition(id, type, s, name, printName, minNum, maxNum, properties);
            #endregion

            AddObject(def);
        }

        /// <summary>
        /// A later entry with the same ID, or the same type and UserID, silently overwrites the
        /// earlier one in that index.
        /// </summary>
        private void AddObject(IObjectDefinition obj)
        {
            _objects[obj.ID] = obj;

            Dictionary<int, IObjectDefinition> objectsByType;
            if (!_objectsByTypes.TryGetValue(obj.Type, out objectsByType)) {
                objectsByType = new Dictionary<int, IObjectDefinition>();
                _objectsByTypes[obj.Type] = objectsByType;
            }
            objectsByType[obj.UserID] = obj;
        }

        /// <summary>
        /// Progress is reported before each pair is yielded. Because this is an iterator, the
        /// command and reader are created only when enumeration starts and are disposed when it
        /// finishes.
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> LoadRelObjects(IDbConnection connection)
        {
            using (var command = connection.CreateCommand()) {
                command.CommandText = GetRelObjectsQuery;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        _processedRows++;
                        var progressReport5 = _progressReport;
                        progressReport5?.Invoke(((double)_processedRows) / _totalRows);

                        yield return ReadRelObjectsRow(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Returns OwnerID as key and ParentID as value; the caller groups by the key and treats it
        /// as the parent.
        /// </summary>
        private KeyValuePair<int, int> ReadRelObjectsRow(IDataRecord record)
        {
            int ownerId = record.GetInt32(RelObjectsOwnerIdIndex);
            int childId = record.GetInt32(RelObjectsChildIdPropertyIdIndex);

            return new KeyValuePair<int, int>(ownerId, childId);
        }

        /// <summary>
        /// A lazy iterator like LoadRelObjects, so nothing is read until the caller enumerates it.
        /// </summary>
        private IEnumerable<KeyValuePair<int, int>> LoadRelPropertyObject(IDbConnection connection)
        {

            using (var command = connection.CreateCommand()) {
                command.CommandText = GetRelPropertyObjectQuery;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        _processedRows++;
                        var progressReport4 = _progressReport;
                        progressReport4?.Invoke(((double)_processedRows) / _totalRows);

                        yield return ReadRelPropertyObjectRow(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Key is the object ID and value is the property ID, matching the grouping by object.
        /// </summary>
        private KeyValuePair<int, int> ReadRelPropertyObjectRow(IDataRecord record)
        {
            int ownerId = record.GetInt32(RelPropertyObjectOwnerIdIndex);
            int propId = record.GetInt32(RelPropertyObjectPropertyIdIndex);

            return new KeyValuePair<int, int>(ownerId, propId);
        }

        /// <summary>
        /// Must run after LoadEnums, since each row resolves its enum from _enum.
        /// </summary>
        private void LoadProperties(IDbConnection connection)
        {
            using (var command = connection.CreateCommand()) {
                command.CommandText = GetDicPropertyQuery;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        ReadDicPropertyRow(reader);
                        _processedRows++;
                        var progressReport3 = _progressReport;
                        progressReport3?.Invoke(((double)_processedRows) / _totalRows);
                    }
                }
            }
        }

        private void ReadDicPropertyRow(IDataRecord record)
        {
            int id = record.GetInt32(DicPropertyIdIndex);
            string name = record.GetString(DicPropertyNameIndex).Trim();
            string description = record.SafeGetString(DicPropertyDescriptionIndex).Trim();
            PropertyValueType dataType = (PropertyValueType)record.SafeGetInt(DicPropertyDataTypeIndex);
            // The default value text is trimmed and converted to the row's data type by
            // Utils.GetTypedValue.
            object defaultValue = Utils.GetTypedValue(record.SafeGetString(DicPropertyDefaultValueIndex).Trim(), dataType);
            bool required = record.GetBoolean(DicPropertyRequiredIndex);
            PropertyAccessRight requiredAccessRight = (PropertyAccessRight)record.SafeGetInt(DicPropertyAccessRightIndex);
            int enumID = record.SafeGetInt(DicPropertyEnumIdIndex);
            bool useMax = record.GetBoolean(DicPropertyUseMaxIndex);
            // Max and min are read only when their flag is set; otherwise 0 is stored, so the
            // stored number alone does not show whether a bound applies.
            double maxValue = useMax ? record.GetDouble(DicPropertyMaxValueIndex) : 0;
            bool useMin = record.GetBoolean(DicPropertyUseMinIndex);
            double minValue = useMin ? record.GetDouble(DicPropertyMinValueIndex) : 0;
            bool editable = record.GetBoolean(DicPropertyEditableIndex);
            bool protect = record.GetBoolean(DicPropertyProtectIndex);
            PropertyVisibility invisible = (PropertyVisibility)record.SafeGetInt(DicPropertyInvisibleIndex);

            // _enum[enumID] throws KeyNotFoundException unless an enum with that ID was loaded, so
            // every property row needs a matching DicEnums row for its EnumID value.
            var def = new PropertyDefinition(id, name, description, defaultValue, _enum[enumID],
                requiredAccessRight, dataType, editable, required, maxValue, useMax, minValue, useMin, invisible,
                protect);

            // Indexer assignment keeps the last row for a repeated ID.
            _properties[id] = def;
        }

        /// <summary>
        /// Headers are read first so each value row can find its parent in _enum.
        /// </summary>
        private void LoadEnums(IDbConnection connection)
        {
            using (var command = connection.CreateCommand()) {
                command.CommandText = GetDicEnumsQuery;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        ReadDicEnumsRow(reader);
                        _processedRows++;
                        var progressReport1 = _progressReport;
                        progressReport1?.Invoke(((double)_processedRows) / _totalRows);
                    }
                }
            }

            using (var command = connection.CreateCommand()) {
                command.CommandText = GetEnumsQuery;

                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        ReadEnumRow(reader);

                        _processedRows++;
                        var progressReport = _progressReport;
                        progressReport?.Invoke(((double)_processedRows) / _totalRows);
                    }
                }
            }

            // Post-pass over enums with more than one value. If every controller string is "0",
            // each one is replaced by the value's OPCValue as text, and the same check runs
            // independently for Value. For example, OPCValues 1 and 2 with Value "0","0" end up
            // with Value "1" and "2".
            foreach (var enumPair in _enum) {
                // The ToArray snapshot is needed because Values is cleared and refilled below.
                var values = enumPair.Value.Values.ToArray();

                // An enum with a single value is left unchanged even if its strings are "0".
                if (values.Count() > 1) {
                    bool controllersUsed = values.All(v => v.ValueController.Equals("0"));
                    bool valuesUsed = values.All(v => v.Value.Equals("0"));

                    if (controllersUsed || valuesUsed) {
                        enumPair.Value.Values.Clear();
                        foreach (var item in values) {
                            enumPair.Value.Values.Add(new EnumValue(item.ID, item.OPCValue, item.ValueDescription,
                                valuesUsed ? item.OPCValue.ToString() : item.Value,
                                controllersUsed ? item.OPCValue.ToString() : item.ValueController));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ParentID must name an enum header already loaded by ReadDicEnumsRow, or the _enum
        /// indexer throws KeyNotFoundException. The integer Value column becomes the OPC value, and
        /// the ValueEnum string becomes the Value text.
        /// </summary>
        private void ReadEnumRow(IDataRecord record)
        {
            int id = record.GetInt32(EnumsIdIndex);
            int parentId = record.GetInt32(EnumsParentIdIndex);
            string name = record.GetString(EnumsNameIndex).Trim();
            int valueEnum = record.GetInt32(EnumsValueIndex);
            string value = record.GetString(EnumsValueEnumIndex).Trim();
            string controllerValue = record.SafeGetString(EnumsValueKpIndex).Trim();

            _enum[parentId].Values.Add(new EnumValue(id, valueEnum, name, value, controllerValue));
        }

        /// <summary>
        /// Each enum starts with an empty value list that ReadEnumRow fills.
        /// </summary>
        private void ReadDicEnumsRow(IDataRecord record)
        {
            int id = record.GetInt32(DicEnumsIdIndex);
            string name = record.GetString(DicEnumsNameIndex).Trim();
            _enum[id] = new EnumDefinition(id, name, new List<IEnumValue>());
        }
    }
}
