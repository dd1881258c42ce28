/*
 * Keeps an in-memory tree of objects and their properties mirrored in a database. The constructor
 * picks the dialect (Jet, SQL Server Compact or SQL Server) from the connection string. Load reads
 * every Object row, wires the parent/child tree and link references, then reads every Property row
 * into the caches. Adding, deleting, moving and linking run as transactions on the foreground
 * connection under _transactionGuard, then update the caches under _guard. Later edits reach the
 * database through SaveChanges queues that one background task drains in batches on a second
 * connection. With an empty connection string the caches alone are used and ids come from a
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using OPCBase.Interfaces;
using OPCBase.Extentions;
using Thread.Utils;
using NLog;

namespace OPCBase
{
    public class OpcAddressSpaceBase<TObject, TRefObject, TProperty> : IAddressSpace, IAddressSpaceInternals
        where TObject : IObject
        where TRefObject: TObject, IRefObject
        where TProperty: IProperty
    {
        #region Fields
        /// <summary>
        /// Key handed to CryptoAPI.Encrypt and CryptoAPI.Decrypt for values of properties whose
        /// definition is Protected. The same key serves both directions, so changing it affects how
        /// already stored protected values load.
        /// </summary>
        private const string CryptPropertyPwd = "<property-encryption-password>";

        #region Queries
        private const string GetLinksForObjectQuery = "SELECT ID FROM [Object] WHERE RealID=";

        /// <summary>
        /// Columns are read by ordinal, so their order here must match the Object*Index constants
        /// below. LoadObjects also uses the Name and Description positions to find those columns'
        /// widths in the schema table.
        /// </summary>
        private const string GetObjectsQuery = "SELECT [ID], [ParentID], [Name], [Type], [Number], [Description], [RealID], [Updated] FROM [Object]";
        private const int ObjectIdIndex = 0;
        private const int ObjectParentIdIndex = 1;
        private const int ObjectNameIndex = 2;
        private const int ObjectTypeIndex = 3;
        private const int ObjectNumberIndex = 4;
        private const int ObjectDescriptionIndex = 5;
        private const int ObjectRealIDIndex = 6;
        private const int ObjectUpdatedIndex = 7;
        private const int ObjectUserDataIndex = 8;

        /// <summary>
        /// Read by ordinal through the Property*Index constants. PropertyValueIndex also selects
        /// the schema row that gives the Value column width.
        /// </summary>
        private const string GetPropertiesQuery = "SELECT [ID], [ParentID], [PropertyID], [Value], [TimeStamp], [Quality], [Season], [Updated] FROM [Property]";
        private const int PropertyIdIndex = 0;
        private const int PropertyOwnerIdIndex = 1;
        private const int PropertyTypeIdIndex = 2;
        private const int PropertyValueIndex = 3;
        private const int PropertyTimestampIndex = 4;
        private const int PropertyQualityIndex = 5;
        private const int PropertySeasonIndex = 6;
        private const int PropertyUpdatedIndex = 7;

        private const string GetObjectPropertiesQuery = "SELECT [ID], [ParentID], [PropertyID], [Value], [TimeStamp], [Quality], [Season], [Updated] FROM [Property] WHERE [ParentID] = @parentId";
        private const string GetObjectPropertyQuery = "SELECT [ID], [ParentID], [PropertyID], [Value], [TimeStamp], [Quality], [Season], [Updated] FROM [Property] WHERE [ID] = @pId";
        private const string GetObjectPropertyArrayQuery = "SELECT [ID], [ParentID], [PropertyID], [Value], [TimeStamp], [Quality], [Season], [Updated] FROM [Property] WHERE [ID] IN (@pId)";

        private const string DeletePropertyQuery = "DELETE FROM [Property] WHERE [ID] = @id";
        private const int DeletePropertyIdIndex = 0;


        private const string DeleteObjectQuery = "DELETE FROM [Object] WHERE [ID] = @id";
        private const int DeleteObjectIdIndex = 0;

        /// <summary>
        /// Parameters are filled by position, so the InsertObject*Index constants must follow the
        /// order in which SetupInsertObjectCommand adds them: name, parentId, typeId, description,
        /// number.
        /// </summary>
        private const string InsertObjectQuery = @"INSERT INTO [Object] ([Name], [ParentID], [Type], [Description], [Number])
                                                          VALUES(@name, @parentId, @typeId, @description, @number)";
        private const int InsertObjectNameIndex = 0;
        private const int InsertObjectParentIdIndex = 1;
        private const int InsertObjectTypeIdIndex = 2;
        private const int InsertObjectDescriptionIndex = 3;
        private const int InsertObjectNumberIndex = 4;


        /// <summary>
        /// Run right after each insert on the same connection and transaction to learn the identity
        /// value the database gave the new row.
        /// </summary>
        private const string IdentityQuery = "SELECT @@IDENTITY";

        /// <summary>
        /// Positions 0 to 4 match the order in which SetupInsertPropertyCommand adds parentId,
        /// propertyId, value, timestamp and quality.
        /// </summary>
        private const string InsertPropertyQuery = @"INSERT INTO [Property] ([ParentID], [PropertyID], [Value], [TimeStamp], [Quality])
                                                     VALUES (@parentId, @propertyId, @value, @timestamp, @quality)";
        private const int InsertPropertyParentIdIndex = 0;
        private const int InsertPropertyPropertyIdIndex = 1;
        private const int InsertPropertyValueIndex = 2;
        private const int InsertPropertyTimestampIndex = 3;
        private const int InsertPropertyQualityIndex = 4;

        private const string SetLinkQuery = "UPDATE [Object] SET [RealID]=@readId WHERE ID=@id";
        private const int SetLinkIdIndex = 1;
        private const int SetLinkReadIdIndex = 0;
        #endregion

        #region Parameters
        private const string IdParameter = "@id";
        private const string NameParameter = "@name";
        private const string ParentIdParameter = "@parentId";
        private const string PropIdParameter = "@pId";
        private const string TypeIdParameter = "@typeId";
        private const string DescriptionParameter = "@description";
        private const string NumberParameter = "@number";

        private const string PropertyIdParameter = "@propertyId";
        private const string ValueParameter = "@value";
        private const string TimestampParameter = "@timestamp";
        private const string QualityParameter = "@quality";

        private const string RealIdParameter = "@readId";

        #endregion
        /// <summary>
        /// Schema table column that holds each result column's maximum length.
        /// </summary>
        private const string ColumnSizeField = "ColumnSize";
        /// <summary>
        /// Column widths taken from the reader schema the first time Load runs. While
        /// _valueFieldSize is 0, GetValue and the encryption loop in SaveProperty skip value
        /// truncation.
        /// </summary>
        private int _valueFieldSize = 0;
        private int _objectNameFieldSize = 0;
        private int _objectDescriptionFieldSize = 0;

        /// <summary>
        /// Factories that build the concrete object, link and property instances. Each is called
        /// with the database id, or the counter id in memory mode, and already decoded values.
        /// </summary>
        private readonly ObjectCreator _objectCreator;
        private readonly PropertyCreator _propertyCreator;
        private readonly RefObjectCreator _refObjectCreator;
        /// <summary>
        /// Stays dbJet when the connection string is empty; otherwise the constructor fixes it. It
        /// picks timestamp storage, user-data encoding and the delete strategy.
        /// </summary>
        private readonly DataBaseType _dbType = DataBaseType.dbJet;
        /// <summary>
        /// Definition dictionary given to Load; LoadObject and LoadProperty resolve type ids
        /// through it.
        /// </summary>
        IDictionary _dictionary;
        /// <summary>
        /// Caches keyed by database id. They are read and written under _guard and replaced with
        /// fresh dictionaries on every Load.
        /// </summary>
        Dictionary<int, TProperty> _properties;
        Dictionary<int, TObject> _objects;
        /// <summary>
        /// Maps a target object's id to the link objects registered against it. AddReference and
        /// RemoveReference keep it, and a target's entry is dropped when that target is deleted.
        /// </summary>
        private readonly Dictionary<int, List<TObject>> _refObjects;

        private readonly Logger _logger;

        /// <summary>
        /// Taken around every transaction and around ReadObjectData, so these units never overlap,
        /// whether they run on the foreground or the background connection.
        /// </summary>
        private readonly object _transactionGuard;

        /// <summary>
        /// Pending writes, each queue built with a key selector (property id, object ID,
        /// ObjectData.Id). SaveChanges starts the worker only when Add returns true and no worker
        /// is running.
        /// </summary>
        private UniqueQueue<int, int> _propertyUpdates;
        private UniqueQueue<TObject, int> _objectUpdates;
        private UniqueQueue<ObjectData, int> _objectDataUpdates;
        /// <summary>
        /// Protects both caches, the three queues and _processingTask.
        /// </summary>
        object _guard;
        /// <summary>
        /// Lets only one ReadObjectData call in at a time; it is taken before _transactionGuard.
        /// </summary>
        private object _readObjectDataGuard;

        /// <summary>
        /// _connection serves the synchronous operations and _backgroundConnection only the queue
        /// worker; both stay null in memory mode. _processingTask is non-null while the worker
        /// runs.
        /// </summary>
        DbConnection _connection;
        DbConnection _backgroundConnection;
        Task _processingTask;
        #endregion
        #region Fileds

        /// <summary>
        /// Progress bookkeeping for Load. Each object and property row read raises _processedRows
        /// and reports _processedRows / _totalRows, e.g. 50 of 200 rows gives 0.25.
        /// </summary>
        private Action<double> _progressReport;
        private int _totalRows;
        private int _processedRows;
        /// <summary>
        /// Counter behind the in-memory root id and, without a connection, every object and
        /// property id, so objects and properties share one id sequence.
        /// </summary>
        private int _objectIdent;
        /// <summary>
        /// Time of the last ConnectionFailed event, used to raise it at most once a minute.
        /// </summary>
        private DateTimeOffset _notifyFailedTime;

        #endregion
        /// <summary>
        /// Checks the three factories, derives the dialect, and creates the caches, guards and
        /// queues before anything else, so memory mode (empty string) returns fully usable with
        /// both connections null. Otherwise it opens the foreground and background connections, and
        /// an error while opening throws out of the constructor.
        /// </summary>
        public OpcAddressSpaceBase(string connectionString, ObjectCreator objectCreator, RefObjectCreator refObjectCreator, PropertyCreator propertyCreator)
        {
            _objectCreator = objectCreator ?? throw new ArgumentNullException(nameof(objectCreator));
            _refObjectCreator = refObjectCreator ?? throw new ArgumentNullException(nameof(refObjectCreator));
            _propertyCreator = propertyCreator ?? throw new ArgumentNullException(nameof(propertyCreator));

            this.ConnectionString = connectionString;

            if(!string.IsNullOrEmpty(ConnectionString))
            {
                // The Jet provider name is checked first. Otherwise a .sdf file in the string
                // selects SQL Server Compact and anything else SQL Server.
                if(ConnectionString.Contains("Microsoft.Jet.OLEDB"))
                {
                    _dbType = DataBaseType.dbJet;
                }
                else
                {
                    _dbType = ConnectionString.Contains(".sdf") ? DataBaseType.dbSqlCe : DataBaseType.dbSql;
                }
            }
            _logger = LogManager.GetCurrentClassLogger();
            this._properties = new Dictionary<int, TProperty>();
            this._objects = new Dictionary<int, TObject>();
            _refObjects = new Dictionary<int, List<TObject>>();

            this._guard = new object();
            _readObjectDataGuard = new object();
            this._propertyUpdates = new UniqueQueue<int, int>(id => id);
            this._objectUpdates = new UniqueQueue<TObject, int>(o => o.ID);
            this._objectDataUpdates = new UniqueQueue<ObjectData, int>(d=> d.Id);
            

            _transactionGuard = new object();

            if(string.IsNullOrEmpty(connectionString))
                return;
            
            // Both connections are opened here; later CheckConnection reopens them on demand
            // before each use.
            _connection = Utils.CreateConnection(ConnectionString);
            _connection.Open();

            _backgroundConnection = Utils.CreateConnection(ConnectionString);
            _backgroundConnection.Open();
        }
        
        /// <summary>
        /// Inserts the object and its default property rows in one transaction, then builds the
        /// instance, attaches it to the parent and loads the new property rows back into the cache.
        /// allProperties chooses every definition property or only the Required ones. Any failure
        /// is logged and default(TObject) is returned.
        /// </summary>
        public TObject AddObject(TObject parent, IObjectDefinition definition, string name, string description, bool allProperties, int number)
        {
            try
            {
                // A null parent with a Root definition and no root yet creates the root; a null
                // parent otherwise means the existing Root.
                if(parent == null)
                {
                    if(Root == null && definition.Type == ObjectType.Root)
                    {
                        // The root exists only in memory: it takes an id from _objectIdent and
                        // number 0, and is never written to the database.
                        Root = _objectCreator(System.Threading.Interlocked.Increment(ref _objectIdent), 0, "Адресное пространство", String.Empty, definition);
                        return Root;
                    }
                    else
                        parent = Root;
                }
                int childId;
                if(_connection != null)
                {
                    // A failed database insert stops here, so no instance is created for rows that
                    // were rolled back.
                    if(!AddToBase(_connection, parent, definition, name, description, number, allProperties, out childId))
                        return default(TObject);
                }
                else
                    childId = System.Threading.Interlocked.Increment(ref _objectIdent);
                // Held across instance creation and property loading. LoadProperty takes _guard
                // again, which works because C# locks are re-entrant on the same thread.
                lock(_guard)
                {
                    return CreateObjectInstanceAndLoadProperties(parent, definition, name, description, number, childId);
                }
            }
            catch(Exception ex)
            {
                _logger.Error(ex, $"Сбой при добавлении объекта {name} типа {definition.Name} с номером {number} в объект {parent.Name}");
                return default(TObject);
            }
        }

        /// <summary>
        /// Same flow with explicit property values. A null parent always means Root, so this
        /// overload never creates the root.
        /// </summary>
        public TObject AddObject(TObject parent, IObjectDefinition definition, string name, string description, int number, params ObjectPropertyArg[] properties)
        {
            try
            {
                // TObject is generic, so the null test goes through EqualityComparer rather than
                // ==.
                if(EqualityComparer<TObject>.Default.Equals(parent, default(TObject)))
                    parent = Root;
                
                int childId;
                if(_connection != null)
                {
                    if(!AddToBase(_connection, parent, definition, name, description, number, properties, out childId))
                        return default(TObject);
                }
                else
                    childId = System.Threading.Interlocked.Increment(ref _objectIdent);
                lock(_guard)
                {
                    return CreateObjectInstanceAndLoadProperties(parent, definition, name, description, number, childId);
                }
            }
            catch(Exception ex)
            {
                _logger.Error(ex, $"Сбой при добавлении объекта {name} типа {definition.Name} с номером {number} в объект {parent.Name}");
                return default(TObject);
            }
        }

        IObject IAddressSpace.AddObject(IObject parent, IObjectDefinition definition, string name, string description, bool allProperties, int number)
        {
            // The cast throws InvalidCastException when parent is an IObject that is not a
            // TObject.
            return AddObject((TObject)parent, definition, name, description, allProperties, number);
        }

        IObject IAddressSpace.AddObject(IObject parent, IObjectDefinition definition, string name, int number, IEnumerable<ObjectPropertyArg> properties)
        {
            // A null property list becomes an empty array, so only the object row is inserted.
            return AddObject((TObject)parent, definition, name, String.Empty, number, properties?.ToArray() ?? new ObjectPropertyArg[0]);
        }

        /// <summary>
        /// Wraps one definition and value into an ObjectPropertyArg stamped Good with the current
        /// UTC time, and returns the single property that AddProperties creates.
        /// </summary>
        IProperty IAddressSpace.AddProperty(IObject parent, IPropertyDefinition definition, object value)
        {
            // A null value becomes the definition's default, as in PluginsAddressSpaceStub.
            return AddProperties((TObject)parent, new ObjectPropertyArg { PropertyDefinition = definition, Value = value ?? definition.DefaultValue, Quality = QualityType.Good, Timestamp = DateTime.UtcNow }).FirstOrDefault();
        }

        /// <summary>
        /// In database mode the rows are inserted in one transaction and then read back by id
        /// through LoadProperty, so the cache holds what the database stored; for example, an
        /// oversized array comes back empty. In memory mode instances are built directly with
        /// counter ids, winter season and updated=false. The result follows the argument order.
        /// </summary>
        public TProperty[] AddProperties(TObject parent, params ObjectPropertyArg[] properties)
        {
            try
            {
                if(parent == null)
                    parent = Root;
                // In database mode pids is null when the connection could not be opened or the
                // commit failed. LoadProperties then throws on the null array, and the catch below
                // returns null.
                int[] pids = (_connection != null) ? AddPropertiesToBase(_connection, parent, properties) : properties.Select(p => System.Threading.Interlocked.Increment(ref _objectIdent)).ToArray();
                if(_connection != null)
                    LoadProperties(_connection, pids);
                else
                {
                    int i = 0;
                    foreach(var p in properties)
                    {
                        int pid = pids[i++];
                        TProperty property = _propertyCreator(pid, parent, p.PropertyDefinition, p.Value, p.Timestamp, p.Quality, false, SeasonType.Winter);
                        _properties[pid] = property;
                    }
                }
                // A slot whose insert failed holds -1, which PropertyByID does not find. For
                // example, ids [41, -1, 42] give [p41, default(TProperty), p42].
                return pids.Select(pid => PropertyByID(pid)).ToArray();
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Сбой при добавлении свойств  в объект " + parent.Name);
                return null;
            }
        }

        /// <summary>
        /// Needs a connection and returns false in memory mode. Rows are deleted first in one
        /// transaction. Only after that commits is each object detached from its parent and
        /// removed, with its subtree, from the caches, so a database failure leaves the tree as it
        /// was.
        /// </summary>
        public bool DeleteObjects(IEnumerable<IObject> objects)
        {
            if(_connection == null)
                return false;
            try
            {
                if(!DeleteObjectsFromBase(_connection, objects))
                    return false;
                foreach(IObject o in objects)
                {
                    lock(_guard)
                    {
                        // The parent is cast to the concrete Object type, which supplies
                        // DeleteChild.
                        var parent = o.Parent as Object;
                        parent.DeleteChild(o);
                        DeleteFromCacheRecursive(o);
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Сбой при удалении объектов");
                return false;
            }
        }

        /// <summary>
        /// Deletes the rows in one transaction, then drops each id from the cache and from its
        /// owner. Ids that are not cached are still deleted from the database. Returns false
        /// without a connection or on failure.
        /// </summary>
        public bool DeleteProperties(IEnumerable<int> propertyIds)
        {
            if(_connection == null)
                return false;
            try
            {
                if(!DeletePropertiesFromBase(_connection, propertyIds))
                    return false;
                foreach(int id in propertyIds)
                {
                    TProperty p = PropertyByID(id);
                    if(p != null)
                    {
                        lock(_guard)
                        {
                            _properties.Remove(id);
                            var owner = p.Owner as Object;
                            owner.DeleteProperty(p);
                        }
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Сбой при удалении свойств");
                return false;
            }
        }

        public int GetFreeObjectNumber(IObject Owner, IObjectDefinition ObjDef)
        {
            return AddressSpaceHelpers.GetFreeObjectNumber(this, Owner, ObjDef);
        }

        /// <summary>
        /// Keeps the progress callback in a field so the row loops in LoadObjects and
        /// LoadProperties can report through it. A null dictionary skips loading.
        /// </summary>
        public void Load(IDictionary dictionary, Action<double> progressReport)
        {
            _progressReport = progressReport;
            if(dictionary != null)
                Load(dictionary);
        }

        /// <summary>
        /// Full reload from the database: the counters are reset and the caches replaced. Objects
        /// are read before properties because LoadProperty looks up each owner in _objects. Needs
        /// _connection to be set.
        /// </summary>
        public void Load(IDictionary dictionary)
        {
            if(dictionary == null)
                return;
            
            _processedRows = 0;
            // Gives the row count for progress; it also assigns _processedRows through its out
            // parameter.
            _totalRows = Utils.GetTotalRowCount(_connection, out _processedRows);
            _dictionary = dictionary;
            _objects = new Dictionary<int, TObject>();
            _properties = new Dictionary<int, TProperty>();

            LoadObjects(_connection);
            LoadProperties(_connection);
        }

        /// <summary>
        /// Returns default(TObject) for unknown ids.
        /// </summary>
        public TObject ObjectByID(int ID)
        {
            lock(_guard)
            {
                TObject o;
                if(_objects.TryGetValue(ID, out o))
                    return o;
            }
            return default(TObject);
        }

        IObject IAddressSpace.ObjectByID(int ID)
        {
            return ObjectByID(ID);
        }

        public TProperty PropertyByID(int ID)
        {
            lock(_guard)
            {
                TProperty p;
                if(_properties.TryGetValue(ID, out p))
                    return p;
                return default(TProperty);
            }
        }

        IProperty IAddressSpace.PropertyByID(int ID)
        {
            return PropertyByID(ID);
        }

        /// <summary>
        /// Queues the object for the background writer; SaveObject later writes the values the
        /// object holds at that time. Does nothing in memory mode.
        /// </summary>
        public void SaveChanges(IObject @object)
        {
            if(_connection == null)
                return;
            lock(_guard)
            {
                // Checking and setting _processingTask under _guard pairs with ProcessQueue, which
                // clears it under the same lock only after seeing all queues empty. An item added
                // before that check keeps the worker looping; one added after it starts a new
                // worker.
                if(_objectUpdates.Add((TObject)@object) && (_processingTask == null))
                    _processingTask = Task.Factory.StartNew(ProcessQueue);
            }
        }

        public void SaveChanges(IProperty Property)
        {
            if(_connection == null)
                return;
            lock(_guard)
            {
                // Only the id is queued; ProcessPropertiesQueue reads the property's current value
                // from the cache when it writes.
                if(_propertyUpdates.Add(Property.ID) && (_processingTask == null))
                    _processingTask = Task.Factory.StartNew(ProcessQueue);
            }
        }

        /// <summary>
        /// Queues the data bytes for the object id; WriteObjectData calls this.
        /// </summary>
        public void SaveChanges(int id, byte[] data)
        {
            lock(_guard)
            {
                if(_objectDataUpdates.Add(new ObjectData { Id = id, Data = data }) && (_processingTask == null))
                    _processingTask = Task.Factory.StartNew(ProcessQueue);
            }
        }

        /// <summary>
        /// A pending user-data write; its queue is keyed by Id.
        /// </summary>
        private class ObjectData
        {
            public int Id;
            public Byte[] Data;
        }

        /// <summary>
        /// Reads the object's UserData column synchronously on the foreground connection. Returns 0
        /// on success, with data left null when the row is missing or the column is NULL. Returns 1
        /// when the connection cannot be opened or the query throws.
        /// </summary>
        public int ReadObjectData(int id, out byte[] data)
        {
            data = null;
            lock(_readObjectDataGuard)
            lock(_transactionGuard)
            {
                if(!CheckConnection(_connection))
                    return 1;

                try
                {
                    using(var readCommand = _connection.CreateCommand())
                    {
                        readCommand.CommandText = $"SELECT UserData FROM [Object] WHERE ID={id}";
                        using(var r = readCommand.ExecuteReader())
                        {
                            // For SQL Server Compact the HasRows check is skipped, and Read alone
                            // decides whether a row exists.
                            if(_dbType == DataBaseType.dbSqlCe || r.HasRows)
                            {
                                if(!r.Read())
                                    return 0;
                                if(!r.IsDBNull(0))
                                {
                                    // Jet keeps the bytes as text produced by
                                    // Utils.EncodeArrayData, which is decoded here; the other
                                    // dialects keep them as binary.
                                    if(_dbType == DataBaseType.dbJet)
                                    {
                                        string hexValue = r.SafeGetString(0);
                                        if(!String.IsNullOrEmpty(hexValue))
                                            data = Utils.DecodeArrayData(hexValue);
                                    }
                                    else
                                    {
                                        var val = r.GetValue(0);
                                        if((val != null) && (val is byte[]))
                                            data = val as byte[];
                                    }
                                }
                            }
                        }
                        return 0;
                    }
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, "Ошибка при чтении данных объекта: ");
                    return 1;
                }
            }
        }

        /// <summary>
        /// Only queues the write and returns 0 at once. The background worker stores the data
        /// later, and write errors are only logged.
        /// </summary>
        public int WriteObjectData(int id, byte[] data)
        {
            SaveChanges(id, data);
            return 0;
        }

        /// <summary>
        /// Checks the new target, unregisters the link from its current target, and writes RealID
        /// in a transaction. After the commit it sets the in-memory reference and registers the
        /// link under the new target. A null target unlinks.
        /// </summary>
        public LinkResult SetLink(TRefObject source, TObject target)
        {
            LinkResult result = CheckReference(source, target);
            if(result != LinkResult.Success)
                return result;
            RemoveReference(source);
            if(!CheckConnection(_connection))
                return LinkResult.Fail;

            lock(_transactionGuard)
            {
                using(var transaction = _connection.BeginTransaction())
                {
                    using(var command = _connection.CreateCommand())
                    {
                        SetupSetLinkCommand(command, transaction);
                        // A null target is stored as 0, which LoadObject reads back as no link.
                        command.Parameters[SetLinkReadIdIndex].Value = (target != null) ? target.ID : 0;
                        command.Parameters[SetLinkIdIndex].Value = source.ID;
                        command.ExecuteScalar();
                        try
                        {
                            transaction.Commit();
                        }
                        catch(Exception ex)
                        {
                            if(_connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }
                            
                            NotifyConnectionFailed(ex.Message);
                            
                            return LinkResult.Fail;
                        }
                    }
                }
            }
            source.SetReference(target);
            AddReference(source);
            return LinkResult.Success;
        }

        /// <summary>
        /// Parameter positions 0 to 5 (value, timestamp, quality, season, updated, PID) are the
        /// ones SaveProperty fills by index.
        /// </summary>
        private void SetupUpdatePropertyCommand(DbCommand command, DbTransaction transaction)
        {
            command.CommandText = "UPDATE [Property] SET [Value] = @value, [TimeStamp] = @timestamp, [Quality] = @quality, [Season] = @season, [Updated] = @updated WHERE [ID] = @PID;";
            AddParameter(command, ValueParameter, DbType.String);
            AddTimestampParameter(command);
            AddParameter(command, QualityParameter, DbType.Int32);
            AddParameter(command, "@season", DbType.Int16);
            AddParameter(command, "@updated", DbType.Boolean);
            AddParameter(command, "@PID", DbType.Int32);
            command.Transaction = transaction;
        }

        /// <summary>
        /// Jet and SQL Server Compact take the timestamp as a double, SQL Server as DateTime2. This
        /// must agree with GetTimestamp, which produces the value.
        /// </summary>
        private void AddTimestampParameter(DbCommand command)
        {
            switch(_dbType)
            {
                case DataBaseType.dbJet:
                case DataBaseType.dbSqlCe:
                    AddParameter(command, TimestampParameter, DbType.Double);
                    return;
                case DataBaseType.dbSql:
                    AddParameter(command, TimestampParameter, DbType.DateTime2);
                    return;
            }
        }

        /// <summary>
        /// Inserts the object row and one default-valued row per chosen definition property in a
        /// single transaction, and returns the new object id through childId. Any exception rolls
        /// back (only while the connection is still open, ignoring rollback errors), raises
        /// ConnectionFailed and returns false with childId 0.
        /// </summary>
        private bool AddToBase(DbConnection connection, TObject parent, IObjectDefinition definition, string name, string description, int number, bool allProperties, out int childId)
        {
            childId = 0;
            if(!CheckConnection(connection))
                return false;

            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    using(var command = connection.CreateCommand())
                    {
                        try
                        {
                            SetupInsertObjectCommand(command, transaction);
                            childId = InsertObject(connection, command, parent, definition, name, description, number);

                            // allProperties true takes every definition property, false only the
                            // Required ones; e.g. five properties with two required insert two
                            // rows.
                            var properties = definition.Properties.Where(p => allProperties || p.Required);
                            using(var propCommand = connection.CreateCommand())
                            {
                                SetupInsertPropertyCommand(propCommand, transaction);

                                foreach(var p in properties)
                                {
                                    // Each row gets the definition's default value, the current
                                    // UTC time, and Good or Uncertain quality.
                                    InsertProperty(connection, propCommand, childId, p);
                                }
                            }
                            transaction.Commit();
                            return true;
                        }
                        catch(Exception ex)
                        {
                            if(connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }
                            NotifyConnectionFailed(ex.Message);
                            childId = 0;
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Variant for explicit values: each non-null argument supplies its own value, timestamp
        /// and quality. The object row and all property rows commit or fail together.
        /// </summary>
        private bool AddToBase(DbConnection connection, TObject parent, IObjectDefinition definition, string name, string description, int number, ObjectPropertyArg[] properties, out int childId)
        {
            childId = 0;
            if(!CheckConnection(connection))
                return false;

            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    using(var command = connection.CreateCommand())
                    {
                        try
                        {
                            SetupInsertObjectCommand(command, transaction);
                            
                            childId = InsertObject(connection, command, parent, definition, name, description, number);

                            using(var propCommand = connection.CreateCommand())
                            {
                                SetupInsertPropertyCommand(propCommand, transaction);

                                foreach(var p in properties.Where(p => p != default(ObjectPropertyArg)))
                                {
                                    InsertProperty(connection, propCommand, childId, p.PropertyDefinition, p.Value, p.Timestamp, p.Quality);
                                }
                            }
                            transaction.Commit();
                            return true;
                        }
                        catch(Exception ex)
                        {
                            if(connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }

                            NotifyConnectionFailed(ex.Message);
                            
                            childId = 0;
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A failing insert does not abort here: its slot gets -1 and the remaining inserts still
        /// run in the same transaction. Null arguments also give -1. Returns null when the
        /// connection cannot be opened or the commit fails.
        /// </summary>
        private int[] AddPropertiesToBase(DbConnection connection, TObject parent, params ObjectPropertyArg[] properties)
        {
            if(!CheckConnection(connection))
                return null;
            
            int[] res = new int[properties.Length];
            
            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    using(var command = connection.CreateCommand())
                    {
                        SetupInsertPropertyCommand(command, transaction);
                        for(int i = 0; i < res.Length; i++)
                        {
                            try
                            {
                                if(properties[i] != null)
                                {
                                    res[i] = InsertProperty(connection, command, parent.ID, properties[i].PropertyDefinition, properties[i].Value, properties[i].Timestamp, properties[i].Quality);
                                }
                                else
                                    res[i] = -1;
                            }
                            catch(Exception)
                            {
                                res[i] = -1;
                            }
                        }
                        try
                        {
                            transaction.Commit();
                        }
                        catch(Exception ex)
                        {
                            if(connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }
                            NotifyConnectionFailed(ex.Message);
                            return null;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Appends the parameter, so call order sets the position that the index-based assignments
        /// elsewhere rely on.
        /// </summary>
        private DbCommand AddParameter(DbCommand command, string name, DbType type, int size = 0)
        {
            command.Parameters.Add(CreateParameter(command, name, type));
            return command;
        }

        private void SetupInsertPropertyCommand(DbCommand command, DbTransaction transaction)
        {
            command.CommandText = InsertPropertyQuery;
            AddParameter(command, ParentIdParameter, DbType.Int32);
            AddParameter(command, PropertyIdParameter, DbType.Int32);
            AddParameter(command, ValueParameter, DbType.String, _valueFieldSize);
            AddTimestampParameter(command);
            AddParameter(command, QualityParameter, DbType.Int16);
            command.Transaction = transaction;
        }

        /// <summary>
        /// Inserts a default-valued row: the definition's DefaultValue, encoded, with the current
        /// UTC time. Quality is Good when IsConfig() holds for the definition and Uncertain
        /// otherwise. Returns the new row id.
        /// </summary>
        private int InsertProperty(DbConnection connection, DbCommand command, int objectId, IPropertyDefinition propertyType)
        {
            QualityType quality = propertyType.IsConfig() ? QualityType.Good : QualityType.Uncertain;
            command.Parameters[InsertPropertyParentIdIndex].Value = objectId;
            command.Parameters[InsertPropertyPropertyIdIndex].Value = propertyType.ID;
            command.Parameters[InsertPropertyValueIndex].Value = Utils.EncodedValue(propertyType.DefaultValue, propertyType.ValueType);
            command.Parameters[InsertPropertyTimestampIndex].Value = GetTimestamp(DateTime.UtcNow);
            command.Parameters[InsertPropertyQualityIndex].Value = (short)quality;
            command.ExecuteNonQuery();
            return GetIdentity(connection, command.Transaction);
        }

        /// <summary>
        /// The value goes through CheckAndFixValue, then Utils.EncodedValue, then encryption when
        /// the definition is Protected; the timestamp is converted for the dialect. Returns the new
        /// row id.
        /// </summary>
        private int InsertProperty(DbConnection connection, DbCommand command, int objectId, IPropertyDefinition propertyType, object value, DateTime timestamp, QualityType quality)
        {
            command.Parameters[InsertPropertyParentIdIndex].Value = objectId;
            command.Parameters[InsertPropertyPropertyIdIndex].Value = propertyType.ID;

            value = CheckAndFixValue(propertyType, value);
            string encodedValue = Utils.EncodedValue(value, propertyType.ValueType);
            if(propertyType.Protected)
                encodedValue = EncryptPropertyValue(encodedValue);
            command.Parameters[InsertPropertyValueIndex].Value = encodedValue;

            command.Parameters[InsertPropertyTimestampIndex].Value = GetTimestamp(timestamp);
            command.Parameters[InsertPropertyQualityIndex].Value = (short)quality;
            command.ExecuteNonQuery();
            
            return GetIdentity(connection, command.Transaction);
        }

        /// <summary>
        /// Array values over 70 bytes are replaced by an empty array; e.g. 100 bytes become 0 while
        /// 70 bytes stay. Other value types pass unchanged.
        /// </summary>
        private object CheckAndFixValue(IPropertyDefinition propertyType, object value)
        {
            if((propertyType.ValueType == PropertyValueType.Array) && (value as byte[]).Length > 70)
            {
                return new byte[0];
            }
            return value;
        }

        /// <summary>
        /// A null name or description becomes empty, and both are cut to the column widths read at
        /// Load; e.g. a 60-character name with width 50 keeps its first 50. Errors are logged and
        /// rethrown so the caller's transaction rolls back.
        /// </summary>
        private int InsertObject(DbConnection connection, DbCommand command, TObject parent, IObjectDefinition definition, string name, string description, int number)
        {
            try
            {
                name = name ?? string.Empty;
                if(name.Length > _objectNameFieldSize)
                    name = name.Substring(0, _objectNameFieldSize);
                description = description ?? string.Empty;
                if(description.Length > _objectDescriptionFieldSize)
                    description = description.Substring(0, _objectDescriptionFieldSize);
                command.Parameters[InsertObjectNameIndex].Value = name;
                command.Parameters[InsertObjectNumberIndex].Value = number;
                command.Parameters[InsertObjectParentIdIndex].Value = parent.ID;
                command.Parameters[InsertObjectTypeIdIndex].Value = definition.ID;
                command.Parameters[InsertObjectDescriptionIndex].Value = description;
                command.ExecuteNonQuery();
                return GetIdentity(connection, command.Transaction);
            }
            catch(Exception ex)
            {
                _logger.Error(ex, $"Сбой при добавлении объекта '{definition.Name}' в объект '{parent.Name}', id ={parent.ID}");
                throw;
            }
}
        
        private int GetIdentity(DbConnection connection, DbTransaction transaction)
        {
            using(var command = connection.CreateCommand())
            {
                command.CommandText = IdentityQuery;
                command.Transaction = transaction;
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        private void SetupInsertObjectCommand(DbCommand command, DbTransaction transaction)
        {
            command.CommandText = InsertObjectQuery;
            AddParameter(command, NameParameter, DbType.String);
            AddParameter(command, ParentIdParameter, DbType.Int32);
            AddParameter(command, TypeIdParameter, DbType.Int32);
            AddParameter(command, DescriptionParameter, DbType.String);
            AddParameter(command, NumberParameter, DbType.Int16);
            command.Transaction = transaction;
        }

        /// <summary>
        /// Reads every property row of one object into the cache. It is used right after an object
        /// is created, so the rows AddToBase inserted become instances. It runs outside any
        /// transaction.
        /// </summary>
        private void LoadProperties(DbConnection connection, int objectId)
        {
            using(var command = connection.CreateCommand())
            {
                command.CommandText = GetObjectPropertiesQuery;
                AddParameter(command, ParentIdParameter, DbType.Int32);
                command.Parameters[ParentIdParameter].Value = objectId;
                using(var r = command.ExecuteReader())
                {
                    while(r.Read())
                        LoadProperty(r);
                }
            }
        }

        /// <summary>
        /// Loads the whole Property table during Load. On the first load it also records the Value
        /// column width from the schema table, where row N describes result column N.
        /// </summary>
        private void LoadProperties(IDbConnection connection)
        {
            using(var command = connection.CreateCommand())        
            {
                command.CommandText = GetPropertiesQuery;
                using(var reader = command.ExecuteReader())
                {
                    if(_valueFieldSize == 0)
                    {
                        var schema = reader.GetSchemaTable();
                        var size = schema.Rows[PropertyValueIndex];
                        _valueFieldSize = size.Field<int>(ColumnSizeField);
                    }
                    while(reader.Read())
                    {
                        LoadProperty(reader);
                        _processedRows++;
                        _progressReport?.Invoke((double)_processedRows / _totalRows);
                    }
                }
            }
        }

        /// <summary>
        /// Empty text passes through. If decryption throws, the stored text is returned unchanged
        /// and becomes the value.
        /// </summary>
        string DecryptPropertyValue(string value)
        {
            if(string.IsNullOrEmpty(value))
                return value;
            try
            {
                return CryptoAPI.Decrypt(value, CryptPropertyPwd);
            }
            catch(Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Empty text passes through. If encryption throws, the plain text is what gets stored.
        /// </summary>
        string EncryptPropertyValue(string value)
        {
            if(string.IsNullOrEmpty(value))
                return value;
            try
            {
                return CryptoAPI.Encrypt(value, CryptPropertyPwd);
            }
            catch(Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Turns one Property row into an instance and stores it in the cache, replacing any entry
        /// with the same id. The owner must already be in _objects, otherwise the indexer throws.
        /// </summary>
        private void LoadProperty(IDataRecord record)
        {
            int id = record.GetInt32(PropertyIdIndex);
            int ownerId = record.GetInt32(PropertyOwnerIdIndex);
            int typeId = record.GetInt32(PropertyTypeIdIndex);
            string data = record.SafeGetString(PropertyValueIndex).Trim();
            DateTime timestamp = DateTime.UtcNow;
            
            // SQL Server Compact timestamps are read as OLE Automation doubles, the others as
            // DateTime. A read failure is logged and the current UTC time is kept.
            try
            {
                if(_dbType == DataBaseType.dbSqlCe)
                    timestamp = DateTime.FromOADate(record.GetDouble(PropertyTimestampIndex));
                else
                    timestamp = record.GetDateTime(PropertyTimestampIndex);
            }
            catch(Exception ex)
            {
                _logger.Error(ex, $"Сбой при считывания метки времени свойства {id} {record.GetValue(PropertyTimestampIndex)}");
            }

            // A NULL quality reads as 0.
            QualityType quality = (QualityType)record.SafeGetInt(PropertyQualityIndex, 0);

            short season = record.GetInt16(PropertySeasonIndex);
            bool updated = record.GetBoolean(PropertyUpdatedIndex);

            lock(_guard)
            {
                var obj = _objects[ownerId];
                var propDef = _dictionary.GetPropertyByID(typeId);
                if(propDef.Protected)
                {
                    data = DecryptPropertyValue(data);
                }
                object value;
                
                // When the text cannot be converted to the definition's type, the raw string is
                // kept as the value and the failure is logged.
                try
                {
                    value = Utils.GetTypedValue(data, propDef.ValueType);
                }
                catch (Exception ex)
                {
                    var o = obj;
                    var path = obj.Name;
                    // Builds a dotted path for the log, up to but not including the root; e.g.
                    // Pump under Station under the root gives Station.Pump. Protected values are
                    // logged as ***.
                    while (o.Parent != null && o.Parent.ID != Root.ID)
                    {
                        o = (TObject)o.Parent;
                        path = path.Insert(0, o.Name + ".");
                    }
                    _logger.Error(ex, "Исключение при преобразовании значения свойства {0} объекта {1}: {2} в тип {3}, timestamp = {4}", propDef.Name, path, propDef.Protected ? "***" : data, propDef.ValueType.ToString(), timestamp );
                    value = data;
                }
                TProperty p = _propertyCreator(id, obj, propDef, value, timestamp, quality, updated, (SeasonType)season);
                _properties[id] = p;
            }
        }

        /// <summary>
        /// Reads all Object rows in one pass, creating every instance first and only collecting
        /// parent ids and link targets. The tree and references are wired after the reader ends,
        /// because a row may name a parent or target that appears later. The object whose
        /// definition type is Root becomes Root.
        /// </summary>
        private void LoadObjects(IDbConnection connection)
        {
            Dictionary<int, List<int>> relDic = new Dictionary<int, List<int>>();
            Dictionary<TRefObject, int> dicRef = new Dictionary<TRefObject, int>();
            using(var command = connection.CreateCommand())
            {
                command.CommandText = GetObjectsQuery;
                using(var reader = command.ExecuteReader())
                {
                    // The Name and Description widths are read once from the schema and then used
                    // to cut names and descriptions on insert and update.
                    if (_objectNameFieldSize == 0)
                    {
                        var schema = reader.GetSchemaTable();
                        var size = schema.Rows[ObjectNameIndex];
                        _objectNameFieldSize = size.Field<int>(ColumnSizeField);
                        size = schema.Rows[ObjectDescriptionIndex];
                        _objectDescriptionFieldSize = size.Field<int>(ColumnSizeField);
                    }
                    while(reader.Read())
                    {
                        TObject o;
                        int parentId = LoadObject(reader, out o, dicRef);
                        _objects[o.ID] = o;
                        AddToRelDic(relDic, parentId, o.ID);

                        if (o.Definition.Type == ObjectType.Root)
                        {
                            Root = o;
                        }
                        _processedRows++;
                        _progressReport?.Invoke((double)_processedRows / _totalRows);
                    }
                }
            }
            BuildObjectTree(relDic);
            BuildReference(dicRef);
        }

        /// <summary>
        /// Adds each child to its parent in the order the rows were read; a parent id missing from
        /// _objects makes the indexer throw.
        /// </summary>
        private void BuildObjectTree(Dictionary<int, List<int>> relDic)
        {
            foreach(var rel in relDic)
            {
                TObject parent = _objects[rel.Key];
                foreach(int id in rel.Value)
                {
                    TObject child = _objects[id];
                    parent.AddChild(child);
                }
            }
        }

        /// <summary>
        /// Skips links that point at themselves and targets that were not loaded, then keeps only
        /// references that CheckReference accepts. The database row is left as it is either way.
        /// </summary>
        private void BuildReference(Dictionary<TRefObject, int> dicRef)
        {
            foreach(var rel in dicRef)
            {
                if(rel.Key.ID == rel.Value) continue;
                TObject realObj;
                if(_objects.TryGetValue(rel.Value, out realObj))
                {
                    var res = this.CheckReference(rel.Key, realObj);
                    if(res == LinkResult.Success)
                    {
                        rel.Key.SetReference(realObj);
                        AddReference(rel.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Validates a link target. Null is allowed (unlink). A target that is itself a link is
        /// refused, and so is any target for which obj.IsChildFor(realObj) holds or from whose
        /// subtree the links lead back to obj.
        /// </summary>
        private LinkResult CheckReference(TRefObject obj, IObject realObj)
        {
            if (realObj == null)
            {
                return LinkResult.Success;
            }
            if (realObj.Definition.Type == ObjectType.Link)
            {
                return LinkResult.ReferenceOnReference;
            }
            if (obj.IsChildFor(realObj))
            {
                return LinkResult.CyclycReference;
            }
            if (IsRecursiveReference(realObj, obj))
            {
                return LinkResult.CyclycReference;
            }

            return LinkResult.Success;
        }

        private bool IsRecursiveReference(IObject realObj, IObject refObj)
        {
            return IsRecursiveReferenceInternal(realObj, refObj);
        }

        /// <summary>
        /// Walks obj's subtree depth-first. At every link with a target it reports a cycle when the
        /// target is refObj, refObj.IsChildFor(target) holds, or the walk from the target finds
        /// one; children of links are walked too. Example: link L targets A, and A contains link M
        /// targeting P. If L.IsChildFor(P) holds, checking L against A returns a cycle.
        /// </summary>
        private bool IsRecursiveReferenceInternal(IObject obj, IObject refObj)
        {
            if (obj.Definition.Type == ObjectType.Link)
            {
                var real = ((IRefObject)obj).RealObject;
                if ( real != null)
                {
                    if (refObj.ID == real.ID || refObj.IsChildFor(real) || IsRecursiveReferenceInternal(real, refObj))
                    {
                        return true;
                    }
                }
            }
            foreach (IObject child in obj.Children)
            {
                if (IsRecursiveReferenceInternal(child, refObj))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rows without a parent (parentId -1) get no entry here, so they are never attached as
        /// anyone's child.
        /// </summary>
        private void AddToRelDic(Dictionary<int, List<int>> relDic, int parentId, int id)
        {
            if(parentId < 0)
                return;
            List<int> childList;
            if(!relDic.TryGetValue(parentId, out childList))
            {
                childList = new List<int>();
                relDic[parentId] = childList;
            }
            childList.Add(id);
        }
        
        /// <summary>
        /// Decodes one Object row. A NULL ParentID becomes -1, and a NULL or 0 RealID becomes -1,
        /// the marker for no link target. Link-type definitions are built with the link factory and
        /// recorded in refDic with their target id for BuildReference. Each instance gets this
        /// address space through SetInternals. Returns the parent id.
        /// </summary>
        private int LoadObject(IDataRecord record, out TObject obj, Dictionary<TRefObject, int> refDic)
        {
            int id = record.GetInt32(ObjectIdIndex);
            int parentId = record.SafeGetInt(ObjectParentIdIndex, -1);
            string name = record.GetString(ObjectNameIndex).Trim();
            int typeId = record.GetInt32(ObjectTypeIndex);
            short number = record.GetInt16(ObjectNumberIndex);
            string description = record.SafeGetString(ObjectDescriptionIndex);
            int realId = record.SafeGetInt(ObjectRealIDIndex, 0);
            if(realId == 0)
                realId = -1;
            bool updated = record.GetBoolean(ObjectUpdatedIndex);
            IObjectDefinition odef = _dictionary.ObjectsDefinition[typeId];
            if(odef.Type == ObjectType.Link)
            {
                TRefObject refObj = _refObjectCreator(id, number, name, description, odef);
                obj = refObj;
                refObj.SetInternals(this);
                refDic[refObj] = realId;
                return parentId;
            }
            obj = _objectCreator(id, number, name, description, odef);
            obj.SetInternals(this);
            return parentId;
        }

        private object GetTimestamp(TProperty property)
        {
            return GetTimestamp(property.Timestamp);
        }

        /// <summary>
        /// Jet and SQL Server Compact store timestamps as OLE Automation dates: days as a double
        /// with the time of day as the fraction, so noon ends in .5. SQL Server takes the DateTime
        /// itself.
        /// </summary>
        private object GetTimestamp(DateTime timestamp)
        {
            switch(_dbType)
            {
                case DataBaseType.dbJet:
                case DataBaseType.dbSqlCe:
                    return timestamp.ToOADate();
                case DataBaseType.dbSql:
                    return timestamp;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Encodes the current value after CheckAndFixValue and, once the Value column width is
        /// known, cuts it to that width; e.g. 300 characters with width 255 keep the first 255.
        /// </summary>
        private string GetValue(TProperty property)
        {
            object value = CheckAndFixValue(property.Definition, property.Value);
            string res = String.Empty;
            res = Utils.EncodedValue(value, property.Definition.ValueType);
            if(_valueFieldSize!=0 && res.Length > _valueFieldSize)
                res = res.Substring(0, _valueFieldSize);
            return res;
        }

        /// <summary>
        /// Writes one property through the prepared update command. Errors are logged and rethrown
        /// so ProcessPropertiesQueue can queue the property again.
        /// </summary>
        private void SaveProperty(TProperty property, DbCommand command)
        {
            string value = "";
            try
            {
                value = GetValue(property);
                // Protected values are encrypted after truncation, and the plain text is shortened
                // until the encrypted text fits the column width.
                if(property.Definition.Protected)
                {
                    string plain = value;
                    value = EncryptPropertyValue(plain);
                    // Example: a 10-character value whose cipher text is too wide is encrypted
                    // again as 9, 8 and fewer characters until it fits or the plain text is empty.
                    while(_valueFieldSize != 0 && value.Length > _valueFieldSize && plain.Length > 0)
                    {
                        plain = plain.Substring(0, plain.Length - 1);
                        value = EncryptPropertyValue(plain);
                    }
                }
                command.Parameters[0].Value = value;
                command.Parameters[1].Value = GetTimestamp(property);
                command.Parameters[2].Value = property.Quality.Value;
                command.Parameters[3].Value = (int)property.Season;
                command.Parameters[4].Value = property.Updated;
                command.Parameters[5].Value = property.ID;
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Ошибка при записи в базу свойства {property.Definition.Name} id={property.ID}, value = {value}");
                throw;
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, or a new empty list when no link is
        /// registered for id.
        /// </summary>
        public IEnumerable<TObject> GetIncomingLinks(int id)
        {
            List<TObject> res;
            if(_refObjects.TryGetValue(id, out res))
                return res;
            return new List<TObject>();
        }

        /// <summary>
        /// Moves the object under a new parent in the database and then in the tree. Number -1
        /// keeps the stored number, and a null or empty name keeps the stored name. The name goes
        /// in as a parameter, while ids and number are written into the SQL text. Example: parent
        /// 7, object 12, number 3 and no name give UPDATE [Object] SET ParentID=7,
        /// [Object].[Number]=3 WHERE ID=12.
        /// </summary>
        public bool MoveObject(TObject obj, TObject parent, short number, string name)
        {
            if(!CheckConnection(_connection))
                return false;
            lock(_transactionGuard)
            {
                using(var transaction = _connection.BeginTransaction())
                {
                    using(var command = _connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        command.CommandText = $"UPDATE [Object] SET ParentID={parent.ID}";
                        if(number != -1)
                            command.CommandText += $", [Object].[Number]={number}";
                        if(!String.IsNullOrEmpty(name))
                        {
                            command.CommandText += ", [Object].[Name]=" + NameParameter;
                            AddParameter(command, NameParameter, DbType.String);
                            command.Parameters[NameParameter].Value = name;
                        }
                        command.CommandText += $" WHERE ID={obj.ID}";
                        command.ExecuteScalar();
                        try
                        {
                            transaction.Commit();
                        }
                        catch(Exception ex)
                        {
                            _logger.Error(ex, "Ошибка при перемещении объекта: ");
                            
                            if(_connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }

                            NotifyConnectionFailed(ex.Message);

                            return false;
                        }
                    }
                }
            }
            var o = obj as Object;
            // The in-memory move happens only after the commit succeeds.
            o.MoveTo(parent, number, name);
            return true;
        }

        /// <summary>
        /// Registers a link under its target id; links with RealID -1 have no target and are not
        /// registered.
        /// </summary>
        private void AddReference(TRefObject refObj)
        {
            if(refObj.RealID == -1)
                return;
            List<TObject> refObjects;
            if(!this._refObjects.TryGetValue(refObj.RealID, out refObjects))
            {
                this._refObjects.Add(refObj.RealID, new List<TObject> { refObj });
            }
            else
                refObjects.Add(refObj);
        }

        /// <summary>
        /// Removes the link from its target's list and drops the list once it is empty, so
        /// _refObjects holds no empty entries.
        /// </summary>
        private void RemoveReference(TRefObject refObj)
        {
            if(refObj.RealID != -1)
            {
                List<TObject> refObjects;
                if(this._refObjects.TryGetValue(refObj.RealID, out refObjects))
                {
                    refObjects.Remove(refObj);
                    if(!refObjects.Any())
                        this._refObjects.Remove(refObj.RealID);
                }
            }
        }

        /// <summary>
        /// Reopens a connection that is not Open. On failure it logs, raises ConnectionFailed
        /// (throttled) and returns false.
        /// </summary>
        private bool CheckConnection(DbConnection connection)
        {
            if(connection.State != ConnectionState.Open)
            {
                try
                {
                    connection.Open();
                }
                catch(Exception cex)
                {
                    _logger.Error(cex, "Ошибка при открытии соединения с базой: ");
                    NotifyConnectionFailed(cex.Message);
                    return false;
                }
            }
            return true;
        }

        private void SetupSetLinkCommand(DbCommand command, DbTransaction transaction)
        {
            command.CommandText = SetLinkQuery;
            command.Transaction = transaction;
            AddParameter(command, RealIdParameter, DbType.Int32);
            AddParameter(command, IdParameter, DbType.Int32);
        }

        private void SetupDeletePropertiesCommand(DbCommand command, DbTransaction transaction)
        {
            command.CommandText = DeletePropertyQuery;
            AddParameter(command,IdParameter, DbType.Int32);
            command.Transaction = transaction;
        }

        private void SetupDeleteObjectsCommand(DbCommand command, DbTransaction transaction)
        {
            command.CommandText = DeleteObjectQuery;
            AddParameter(command, IdParameter, DbType.Int32);
            command.Transaction = transaction;
        }

        /// <summary>
        /// Runs the deletes in one transaction. An exception from the delete loop leaves this
        /// method before Commit; DeleteProperties then logs it and returns false.
        /// </summary>
        private bool DeletePropertiesFromBase(DbConnection connection, IEnumerable<int> propertyIds)
        {
            if(!CheckConnection(connection))
                return false;
            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    DeletePropertiesFromBase(connection, propertyIds, transaction);
                    try
                    {
                        transaction.Commit();
                    }
                    catch(Exception ex)
                    {
                        _logger.Error(ex, "Сбой при удалении свойств");
                        if(connection.State == ConnectionState.Open)
                        {
                            try
                            {
                                transaction.Rollback();
                            }
                            catch(Exception)
                            {
                            }
                        }
                        NotifyConnectionFailed(ex.Message);
                        return false;
                    }
                    return true;
                }
            }
        }

        private bool DeletePropertiesFromBase(DbConnection connection, IEnumerable<int> propertyIds, DbTransaction transaction)
        {
            using(var command = connection.CreateCommand())
            {
                SetupDeletePropertiesCommand(command, transaction);
                foreach(var id in propertyIds)
                {
                    command.Parameters[DeletePropertyIdIndex].Value = id;
                    command.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the given rows into the cache, skipping -1 slots from failed inserts; e.g. [5, -1,
        /// 9] queries ID IN (5, 9).
        /// </summary>
        private void LoadProperties(DbConnection connection, int[] pIds)
        {
            using(var getCommand = connection.CreateCommand())
            {
                getCommand.CommandText = "SELECT [ID], [ParentID], [PropertyID], [Value], [TimeStamp], [Quality], [Season], [Updated] FROM [Property] WHERE [ID] IN (" + String.Join(", ", pIds.Where(p => p != -1).ToArray()) + ")";
                using(var reader = getCommand.ExecuteReader())
                {
                    while(reader.Read())
                        LoadProperty(reader);
                }
            }
        }

        /// <summary>
        /// On Jet and SQL Server only the listed rows are deleted. On SQL Server Compact each
        /// object's whole subtree is deleted row by row, children first. Everything commits
        /// together.
        /// </summary>
        private bool DeleteObjectsFromBase(DbConnection connection, IEnumerable<IObject> objects)
        {
            if(!CheckConnection(connection))
                return false;
            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    using(var command = connection.CreateCommand())
                    {
                        SetupDeleteObjectsCommand(command, transaction);

                        foreach(var obj in objects)
                        {
                            if(_dbType != DataBaseType.dbSqlCe)
                            {
                                command.Parameters[DeleteObjectIdIndex].Value = obj.ID;
                                command.ExecuteNonQuery();
                            }
                            else
                            {
                                DeleteObjectFromBaseRecursive(obj, command);
                            }
                        }
                        try
                        {
                            transaction.Commit();
                        }
                        catch(Exception ex)
                        {
                            _logger.Error(ex, "Сбой при удалении объектов: ");
                            if(connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }

                            NotifyConnectionFailed(ex.Message);
                            
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Collects ids of objects without children and does not descend into links, so a link
        /// child is never listed. An object with no children at all adds itself.
        /// </summary>
        private void GetLeafs(IObject @object, List<int> children)
        {
            foreach(var c in @object.Children)
            {
                if (!(c is IRefObject))
                {
                    GetLeafs(c, children);
                }
            }
            if(@object.Children.Count == 0)
            {
                children.Add(@object.ID);
            }
        }

        /// <summary>
        /// Collects the object and its descendants in post-order, children before parents, leaving
        /// out link children and their subtrees.
        /// </summary>
        private void GetAll(IObject @object, List<IObject> children)
        {
            foreach (var c in @object.Children)
            {
                if (!(c is IRefObject))
                {
                    GetAll(c, children);
                }
            }
            children.Add(@object);
        }

        /// <summary>
        /// Deletes children before the object. A link's own row is deleted, but its children are
        /// not visited.
        /// </summary>
        private void DeleteObjectFromBaseRecursive(IObject @object, DbCommand command)
        {
            if (!(@object is IRefObject))
            {
                foreach (var c in @object.Children)
                {
                    DeleteObjectFromBaseRecursive(c, command);
                }
            }
            command.Parameters[DeleteObjectIdIndex].Value = @object.ID;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Picks the link or plain factory from the definition type, attaches the instance to the
        /// parent and caches it. In database mode it then loads the property rows inserted for the
        /// object. ObjectCreated is raised while the caller still holds _guard.
        /// </summary>
        private TObject CreateObjectInstanceAndLoadProperties(TObject parent, IObjectDefinition definition, string name, string description, int number, int childId)
        {
            var obj = (definition.Type == ObjectType.Link) ? (TObject)_refObjectCreator(childId, (short)number, name, description, definition) : _objectCreator(childId, (short)number, name, description, definition);
            obj.SetInternals(this);
            parent.AddChild(obj);
            _objects[obj.ID] = obj;
            if(_connection != null)
            {
                LoadProperties(_connection, obj.ID);
            }
            ObjectCreated?.Raise(new ObjectCreatedArgs(parent, obj), this);
            return obj;
        }

        /// <summary>
        /// Size is set only when it is non-zero.
        /// </summary>
        private IDbDataParameter CreateParameter(IDbCommand command, string name, DbType type, int size = 0)
        {
            var res = command.CreateParameter();
            res.ParameterName = name;
            res.DbType = type;
            if(size != 0)
                res.Size = size;
            return res;
        }

        /// <summary>
        /// Background loop. While the background connection cannot be opened it sleeps a second and
        /// retries, even with nothing queued. Otherwise it drains one batch from each queue per
        /// pass and loops again while any batch was found. An exception closes the background
        /// connection, so the next pass reopens it. The worker ends only after seeing every queue
        /// empty under _guard, clearing _processingTask.
        /// </summary>
        private void ProcessQueue()
        {
            do
            {
                if(!CheckConnection(_backgroundConnection))
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                try
                {
                    // Properties, then objects, then user data, each batch in its own transaction.
                    bool hasProperyChanges = ProcessPropertiesQueue(_backgroundConnection);
                    bool hasObjectChages = ProcessObjectsQueue(_backgroundConnection);
                    bool hasObjectDataChanges = ProcessObjectDataQueue(_backgroundConnection);
                    if(hasProperyChanges || hasObjectChages || hasObjectDataChanges)
                        continue;
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, "Сбой при обработке очередей записи в базу");
                    SafeCloseConnection(_backgroundConnection);
                    NotifyConnectionFailed(ex.Message);
                }
                lock(_guard)
                {
                    if(_propertyUpdates.IsEmpty && _objectUpdates.IsEmpty && _objectDataUpdates.IsEmpty)
                    {
                        _processingTask = null;
                        break;
                    }
                }
            } while(true);
        }

        private void SafeCloseConnection(DbConnection connection)
        {
            try
            {
                connection.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cбой при попытке закрыть соединение к БД");
            }
        }

        /// <summary>
        /// Raises ConnectionFailed only when there is a subscriber and more than a minute has
        /// passed since the last one. _notifyFailedTime starts at its default value, so the first
        /// failure always notifies.
        /// </summary>
        private void NotifyConnectionFailed(string errorMessage)
        {
            if(ConnectionFailed != null)
            {
                // E.g. failures 30 seconds apart raise the event once; a failure 90 seconds after
                // the last event raises it again.
                if((((DateTimeOffset)DateTime.Now) - _notifyFailedTime).TotalMinutes > 1.0)
                {
                    _notifyFailedTime = DateTime.Now;
                    ConnectionFailed.Raise(new ConnectionFailArg(ConnectionString, errorMessage), this);
                }
            }
        }

        /// <summary>
        /// Takes up to 1000 queued objects under _guard, then writes them in one transaction under
        /// _transactionGuard. A commit failure puts the whole batch back. Returns true whenever a
        /// batch was taken, even if it failed.
        /// </summary>
        private bool ProcessObjectsQueue(DbConnection connection)
        {
            TObject[] updates;
            lock(_guard)
            {
                updates = _objectUpdates.Get(1000);
                if(updates.Length == 0)
                    return false;
            }
            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    using(var command = connection.CreateCommand())
                    {
                        SetupUpdateObjectCommand(command, transaction);
                        foreach(var obj in updates)
                        {
                            try
                            {
                                SaveObject(obj, command);
                            }
                            catch(Exception)
                            {
                                // An object that fails to save is queued again on its own, so
                                // the rest of the batch still commits.
                                SaveChanges(obj);
                            }
                        }
                        try
                        {
                            transaction.Commit();
                        }
                        catch(Exception ex)
                        {
                            _logger.Error(ex, "Сбой при записи объектов в базу: ");
                            _objectUpdates.Add(updates);

                            if(connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }
                            NotifyConnectionFailed(ex.Message);
                        }
                    }
                }
            }
            return true;
        }

        private void SaveObjectData(DbCommand command, int id, byte[] data)
        {
            if(_dbType == DataBaseType.dbJet)
            {
                string res = Utils.EncodeArrayData(data);
                command.CommandText = $"UPDATE [Object] SET UserData='{res}' WHERE ID={id}";
            }
            else
            {
                command.CommandText = $"UPDATE [Object] SET UserData=@data WHERE ID={id}";
                command.Parameters[0].Value = data;
            }
            try
            {
                command.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Ошибка при записи данных объекта:");
            }
        }

        /// <summary>
        /// Same batch-and-requeue pattern as ProcessObjectsQueue, with one command whose text
        /// SaveObjectData rewrites for each item.
        /// </summary>
        private bool ProcessObjectDataQueue(DbConnection connection)
        {
            ObjectData[] updates;
            lock(_guard)
            {
                updates = _objectDataUpdates.Get(1000);
                if(updates.Length == 0)
                    return false;
            }
            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    using(var command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        // @data is added once at position 0 before the loop, so SaveObjectData can
                        // set Parameters[0].
                        AddParameter(command, "@data", DbType.Binary, 8000);
                        foreach(var update in updates)
                        {
                            SaveObjectData(command, update.Id, update.Data);
                        }
                        try
                        {
                            transaction.Commit();
                        }
                        catch(Exception ex)
                        {
                            _logger.Error(ex, "Сбой при записи данных объектов в базу: ");
                            _objectDataUpdates.Add(updates);

                            if(connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }

                            NotifyConnectionFailed(ex.Message);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Cuts name and description to the column widths and writes the cut values back to the
        /// object, so memory matches the row; e.g. a 60-character name with width 50 becomes its
        /// first 50 characters in both. Parameters are set by position; errors are logged and
        /// rethrown.
        /// </summary>
        private void SaveObject(TObject @object, DbCommand command)
        {
            try
            {
                string name = @object.Name ?? String.Empty;
                if(name.Length > _objectNameFieldSize)
                {
                    name = name.Substring(0, _objectNameFieldSize);
                    @object.Name = name;
                }
                string description = @object.Description ?? String.Empty;
                if(description.Length > _objectDescriptionFieldSize)
                {
                    description = description.Substring(0, _objectDescriptionFieldSize);
                    @object.Description = description;
                }
                command.Parameters[0].Value = name;
                command.Parameters[1].Value = description;
                command.Parameters[2].Value = @object.Number;
                command.Parameters[3].Value = @object.Definition.ID;
                command.Parameters[4].Value = @object.ID;
                command.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                _logger.Error(ex, $"Ошибка при обновлении объекта в базе {@object.Name} id={@object.ID}");
                throw;
            }
        }

        /// <summary>
        /// The parameter order (name, description, number, type, id) is what SaveObject fills by
        /// position.
        /// </summary>
        private void SetupUpdateObjectCommand(DbCommand command, DbTransaction transaction)
        {
            command.CommandText = "UPDATE [Object] SET [Name] = @name, [Description] = @description, [Number] = @number, [Type] = @type WHERE [ID] = @oid;";
            AddParameter(command, NameParameter, DbType.String);
            AddParameter(command, DescriptionParameter, DbType.String);
            AddParameter(command, NumberParameter, DbType.Int16);
            AddParameter(command, "@type", DbType.Int32);
            AddParameter(command, "@oid", DbType.Int32);
            command.Transaction = transaction;
        }

        /// <summary>
        /// Takes up to 10000 property ids and writes the current cached value of each; ids no
        /// longer cached, such as deleted properties, are skipped. A single failing property is
        /// logged, with protected values masked, and queued again. A commit failure queues the
        /// whole batch again.
        /// </summary>
        private bool ProcessPropertiesQueue(DbConnection connection)
        {
            int[] updates;
            lock(_guard)
            {
                updates = _propertyUpdates.Get(10000);
                if(updates.Length == 0)
                    return false;
            }
            lock(_transactionGuard)
            {
                using(var transaction = connection.BeginTransaction())
                {
                    using(var command = connection.CreateCommand())
                    {
                        SetupUpdatePropertyCommand(command, transaction);
                        foreach(var update in updates)
                        {
                            var property = PropertyByID(update);
                            if(property != null)
                            {
                                try
                                {
                                    SaveProperty(property, command);
                                }
                                catch (ThreadAbortException)
                                {
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, "Сбой при записи свойства {0} значение {1} в базу: ", property.Definition.Name, property.Definition.Protected ? "***" : GetValue(property));
                                    SaveChanges(property);
                                }
                            }
                        }
                        try
                        {
                            transaction.Commit();
                        }
                        catch(Exception ex)
                        {
                            _logger.Error(ex, "Сбой при записи свойств в базу: ");
                            _propertyUpdates.Add(updates);
                            
                            if(connection.State == ConnectionState.Open)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch(Exception)
                                {
                                }
                            }

                            NotifyConnectionFailed(ex.Message);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the object and its properties from the caches. A link is only unregistered from
        /// its target, and its children are left alone. Any other object raises ObjectDeleted and
        /// clears the reference of every link pointing at it. Each such link goes to
        /// UpdateRefObject, the object's incoming-link list is dropped, and the method then
        /// recurses into the children.
        /// </summary>
        private void DeleteFromCacheRecursive(IObject @object)
        {
            lock(_guard)
            {
                this._objects.Remove(@object.ID);
                foreach(IProperty p in @object.Properties)
                {
                    this._properties.Remove(p.ID);
                }
            }

            if(@object is IRefObject)
            {
                RemoveReference((TRefObject)@object);
                return;
            }
            ObjectDeleted?.Raise(new ObjectEventArgs(@object), this);
            var links = this.GetIncomingLinks(@object.ID);
            if(links.Any())
            {
                foreach(var l in links)
                {
                    (l as IRefObject).SetReference(null);
                    UpdateRefObject?.Invoke(l);
                }
                this._refObjects.Remove(@object.ID);
            }

            foreach(var o in @object.Children)
            {
                DeleteFromCacheRecursive(o);
            }
        }

        /// <summary>
        /// On a Broken or Closed state change it tries to reopen the connection, logging failures.
        /// </summary>
        private void HandleConnectionStateChange(object connection, StateChangeEventArgs args)
        {
            _logger.Trace("{0} state={1}", "HandleConnectionStateChange", args.CurrentState);

            if((args.CurrentState == ConnectionState.Broken) || (args.CurrentState == ConnectionState.Closed))
            {
                var conn = connection as DbConnection;
                _logger.Error("Обнаружен разрыв соединения");
                try
                {
                    conn.Open();
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, "Ошибка при открытии соединения: ");
                }
            }
        }

        /// <summary>
        /// Database dialect; it decides timestamp storage, user-data encoding and how objects are
        /// deleted.
        /// </summary>
        private enum DataBaseType
        {
            dbJet,
            dbSqlCe,
            dbSql
        }

        /// <summary>
        /// Factory signatures. number arrives as short, read from the Int16 Number column or cast
        /// in CreateObjectInstanceAndLoadProperties.
        /// </summary>
        public delegate TObject ObjectCreator(int id, short number, string name, string description, IObjectDefinition definition);
        public delegate TProperty PropertyCreator(int id, TObject owner, IPropertyDefinition definition, object value, DateTime timestamp, QualityType quality, bool updated, SeasonType season);
        public delegate TRefObject RefObjectCreator(int id, short number, string name, string description, IObjectDefinition definition);
        /// <summary>
        /// Called for each link whose target is deleted, after its reference has been cleared.
        /// </summary>
        public Action<TObject> UpdateRefObject;

        /// <summary>
        /// Read by the constructor to pick the dialect and open the connections. Setting it later
        /// only changes the string reported in ConnectionFailed.
        /// </summary>
        public string ConnectionString { get; set; }
        public IDictionary Dictionary { get { return _dictionary; } }
        /// <summary>
        /// Live value collection of the cache, not a snapshot.
        /// </summary>
        public IEnumerable<TObject> Objects { get { return this._objects.Values; } }
        IEnumerable<IObject> IAddressSpace.Objects { get { return this._objects.Values.Cast<IObject>(); } }
        public IEnumerable<TProperty> Properties { get { return this._properties.Values; } }
        public int PropertiesCount { get { return this._properties.Count; } }
        public int ObjectsCount { get {return this._objects.Count; } }
        /// <summary>
        /// Set by AddObject when it creates the in-memory root, or by LoadObjects.
        /// </summary>
        public TObject Root { get; private set; }
        IEnumerable<IProperty> IAddressSpace.Properties { get { return this._properties.Values.Cast<IProperty>(); } }
        IObject IAddressSpace.Root { get { return Root; } }
        #region Events
        /// <summary>
        /// Raised at most once a minute; see NotifyConnectionFailed.
        /// </summary>
        public event EventHandler<ConnectionFailArg> ConnectionFailed;
        public event EventHandler<ObjectCreatedArgs> ObjectCreated;
        public event EventHandler<ObjectEventArgs> ObjectDeleted;
        #endregion
    }
}
