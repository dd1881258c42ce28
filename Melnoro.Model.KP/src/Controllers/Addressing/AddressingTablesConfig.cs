/*
 * Manages a controller's addressing tables. Each table is a TableAddressing wrapper over a child
 * object of type SettingsAddressingTable, and tables are split by identifier into user tables
 * (Tables) and predefined ones (DefaultTables). The constructor first wraps the children that
 * already exist and then creates any available predefined tables that are still absent. A new
 * table passes through CreateTableObject, the TableAddressing constructor and InitTable, which
 * picks a free identifier, files the table into the list its identifier belongs to and raises
 * TablesChanged. The retransmission queries scan RetransmissionInputs in both lists to find
 * objects by TOI, keep one object per TOI, or compute the next free IOA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Grid;
using Grid.Logic;
using OPCBase;
using ObjectType = Grid.ObjectType;
using PropertyType = Grid.PropertyType;
using IObjectDefinition = Grid.IObjectDefinition;
using IPropertyDefinition = Grid.IPropertyDefinition;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis.ObjId.Linux;
using Melnoro.Model.KP.Controllers.Extensions;

namespace Melnoro.Model.KP.Controllers.Addressing
{
    // Содержит в себе список ссылок на спецификации на объекты TableAddressing, RetransmissionInputOutputAddressing
    public class AddressingTablesConfig
    {
        /// <summary>
        /// Source of the object model: its Object holds the table children and relation
        /// definitions, and it creates objects and reports which default tables and retransmission
        /// are supported.
        /// </summary>
        private readonly Controller _controller;

        // первый доступный номер для таблицы адресации
        private const int FirstNumber = 1;

        // шаблон названия для добавляемой таблице с включённым порядковым номером  в конце.
        private const string TableNameNumeredTemplate = "{0} {1}";

        // регулярное выражение для получения из названия таблицы порядкового номера для новой таблицы
        private const string TableNameNumberedRegex = @"([^\d]+)(\d+)";

        // кол-во групп в регулярном выражении TableNameNumberedRegex
        private const int TableNameNumberedRegexCount = 3;

        // минимальный идентификатор пользовательской таблицы адресации
        private const int MinUserTableID = 100;

        /// <summary>
        /// Raised with Added from InitTable and with BeforeDelete from RemoveTable(int). Tables
        /// wrapped by LoadExistTables raise nothing, and tables created inside the constructor
        /// raise it before anyone can subscribe.
        /// </summary>
        public event EventHandler<AddressingTableEventArgs> TablesChanged;

        /// <summary>
        /// LoadExistTables must run first because it creates both lists, and CreateDefaultTables
        /// relies on GetTable to skip predefined tables that already exist. In the reverse order it
        /// would fail on null lists or create duplicates.
        /// </summary>
        public AddressingTablesConfig(Controller controller)
        {
            _controller = controller;

            LoadExistTables();
            CreateDefaultTables();
        }

        // Coздает и возвращает список объектов ретрансляционной адресации с текущим TOI
        public IEnumerable<RetransmissionInputOutputAddressing> GetRelayObjects(TOI toi)
        {
            // An empty list, never null, is returned when toi is null or the controller does not
            // support retransmission in addressing tables.
            List<RetransmissionInputOutputAddressing> retransmissions = new List<RetransmissionInputOutputAddressing>();
            if (toi == null || !_controller.SupportRetransmissionInAddressingTables())
                return retransmissions;

            // User tables are scanned before predefined ones, so matches from Tables come first in
            // the result.
            foreach (TableAddressing table in Tables)
                LoadRetransmissionFrom(table, toi, ref retransmissions);

            foreach (TableAddressing table in DefaultTables)
                LoadRetransmissionFrom(table, toi, ref retransmissions);

            return retransmissions;
        }

        // возвращает уникальный OID на лету, большее чем у всех остальных ретрансляционных объектов
        public OID GetUniqueOIDFromRelayObjects()
        {
            // Each table raises the running value to one past the largest IEC IOA seen. For IOAs 5
            // and 12 across all tables the result is OID.FromIoa(13); with no such objects it is
            // OID.FromIoa(0).
            uint lastIOA = 0;
            foreach (TableAddressing table in DefaultTables)
                lastIOA = GetUniqueIOAFromRelayObjectsBy(table, lastIOA);

            foreach (TableAddressing table in Tables)
                lastIOA = GetUniqueIOAFromRelayObjectsBy(table, lastIOA);
            
            return OID.FromIoa(lastIOA);
        }
        
        // Возвращает ретрансляционные объекты для команд управления и уставок.
        // В качестве ключа используется уникальный TOI.
        // Следим за уникльностью объектов ретрансляции управляющих командм, так как пары могут отправлять одну команду.
        // Возможна ситуации, когда в своих таблицах пары используют одинаковые TOI, но с разными OID.
        // В этом случае нет гарантии, что будет возвращен объект, на основании которого был создан atom.
        public IEnumerable<RetransmissionInputOutputAddressing> GetUniqueRelayObjects()
        {
            // Keyed by TOI, and the first object stored for a TOI wins. Predefined tables are
            // loaded before user ones, so for a shared TOI the predefined table's object is
            // returned.
            Dictionary<TOI, RetransmissionInputOutputAddressing> relayObjects = new Dictionary<TOI, RetransmissionInputOutputAddressing>();
            if (!_controller.SupportRetransmissionInAddressingTables())
                return relayObjects.Values;

            foreach (TableAddressing table in DefaultTables)
                LoadUniqueRelayObjectsFrom(table, ref relayObjects);

            foreach (TableAddressing table in Tables)
                LoadUniqueRelayObjectsFrom(table, ref relayObjects);
            
            return relayObjects.Values;
        }

        /// <summary>
        /// Walks the definition relations from the controller object to the addressing table
        /// definition, then on to its measurement settings, and returns the enum values of
        /// P_HARD_NORM_DATATYPE. If any step in that chain is absent the result is null.
        /// </summary>
        public IEnumerable<IEnumValue> DataTypeIEC60870
        {
            get
            {
                var relation = _controller.Object.FirstRelation(IsSettingsAddressingTable);
                if (relation == null || relation.Object == null)
                    return null;

                var anRelation = relation.Object.FirstRelation(TableAddressing.IsSettingsMeasurementAddressing);
                if (anRelation == null || anRelation.Object == null)
                    return null;

                var anProperty = anRelation.Object.GetProperty(PropertyType.P_HARD_NORM_DATATYPE);
                if (anProperty == null || anProperty.ValueEnum == null)
                    return null;

                return anProperty.ValueEnum.Values;
            }
        }

        // Очищает список таблиц адресации от данных.
        public void ClearTables()
        {
            if (Tables.IsNullOrEmpty())
                return;

            // ToList takes a copy because RemoveTable removes from Tables during the loop. Only
            // user tables are cleared, and no BeforeDelete is raised.
            foreach (var anTable in Tables.ToList())
                RemoveTable(anTable);
        }

        public void RemoveTableAddressingForDevice(short deviceNum)
        {
            // Only user tables are touched; predefined tables keep their inputs for the device.
            foreach (var table in Tables)
            {
                // TOIs are gathered first and removed afterwards, so table.Inputs is not changed
                // while it is being enumerated.
                var toiList = new List<TOI>();
                foreach (var input in table.Inputs)
                {
                    if (input.UniqueTOI.Devnum == deviceNum)
                        toiList.Add(input.UniqueTOI);
                }
                foreach (var toi in toiList)
                    table.RemoveInputOutput(toi);
            }
        }

        // Удаляет таблицу адресации и освобождает занимаемую ею память.
        public void RemoveTable(TableAddressing table)
        {
            // Takes the table out of the user list (nothing happens there if it is absent) and
            // then calls table.Remove(). Unlike the overload by identifier, it raises no event.
            if (table == null)
                return;

            Tables.Remove(table);
            table.Remove();
        }

        // Удаляет таблицу адресации и освобождает занимаемую ею память.
        public void RemoveTable(int idTable)
        {
            // Only user tables are searched. The query is deferred, so ToList snapshots the
            // matches before RemoveTable changes Tables, and each match gets BeforeDelete while it
            // is still in the list.
            var table = Tables.Where(t => t.Identifier == idTable);
            if (table.IsNullOrEmpty())
                return;

            foreach (var anTable in table.ToList())
            {
                SetTablesChangedEvent(anTable, AddressingTableStates.BeforeDelete);
                RemoveTable(anTable);
            }
        }

        // Возвращает таблицу адресации по идентификатору
        public TableAddressing GetTable(int idTable)
        {
            // User tables are searched before predefined ones, so an identifier present in both
            // resolves to the user table.
            TableAddressing table = Tables.FirstOrDefault(t => t.Identifier == idTable);
            if (table == null && DefaultTables.FirstOrDefault(t => t.Identifier == idTable) != null)
            {
                table = DefaultTables.FirstOrDefault(t => t.Identifier == idTable);
            }
            return table;
        }

        // Дубликат таблицы адресации
        public TableAddressing DuplicateTable(TableAddressing table, bool generateName)
        {
            // The new table is created before the null check, so a null source still yields a new
            // table with a generated identifier and no content.
            TableAddressing newTable = AddTable(false);
            if (table == null)
                return newTable;

            string tableName = table.Name;
            // Without generateName the copy keeps the source name unchanged. A name the pattern
            // does not match, such as "Main", becomes "Main 1" without any check against other
            // tables.
            if (generateName)
            {
                // The pattern is not anchored: it takes the first run of non-digits followed by
                // digits, and on success Groups.Count is always 3 (the whole match plus two
                // groups). For "Table 3" the prefix is "Table " and the number 3, so "Table 4",
                // "Table 5" and so on are tried until no user table has that name. "A1 B2" gives
                // "A 2".
                Match regExMatch = Regex.Match(table.Name, TableNameNumberedRegex);
                if (regExMatch.Success && regExMatch.Groups.Count == TableNameNumberedRegexCount)
                {
                    int newNumber = FirstNumber;
                    int currentNumber;
                    // If the digits overflow int, TryParse fails and counting starts from
                    // FirstNumber, so the first candidate ends in 2.
                    if (int.TryParse(regExMatch.Groups[2].Value, out currentNumber))
                        newNumber = currentNumber;

                    do
                    {
                        // TrimEnd drops the space before the number so that the template's own
                        // space is not doubled.
                        tableName = string.Format(TableNameNumeredTemplate, regExMatch.Groups[1].Value.TrimEnd(), ++newNumber);
                    } while (Tables.Any(t => t.Name == tableName));
                }
                else
                    tableName = string.Format(TableNameNumeredTemplate, table.Name, FirstNumber);
            }
            // копируем все параметры основной таблицы в создаваемую
            newTable.Name = tableName;
            // A predefined source is not copied input by input; instead the copy is filled with
            // all measurements. Inputs from a user table are re-added by TOI and their settings
            // copied, skipping any TOI for which AddInputOutput returns null.
            newTable.TypeProtocol = table.TypeProtocol;
            if (table.IsDefaultTable)
                newTable.AddAllMeasurementsAddressing();
            else
            {
                if (!table.Inputs.IsNullOrEmpty())
                {
                    foreach (var anInput in table.Inputs)
                    {
                        var newInput = newTable.AddInputOutput(anInput.UniqueTOI);
                        if (newInput != null)
                            newInput.Copy(anInput);
                    }
                }
            }

            // Retransmission objects are copied for both kinds of source table.
            if (!table.RetransmissionInputs.IsNullOrEmpty())
            {
                foreach (var anRetransmission in table.RetransmissionInputs)
                {
                    var newRetransmission = newTable.AddRetransmissionInputOutput();
                    if (newRetransmission != null)
                        newRetransmission.Copy(anRetransmission);
                }
            }
            return newTable;
        }

        // Добавляет таблицу адресации
        public TableAddressing AddTable(bool addAllMeasurements = false)
        {
            // Returns null when CreateTableObject cannot create a table object. InitTable is
            // called with generateID set to true, so the table gets a free user identifier.
            var objTable = CreateTableObject();
            if (objTable == null)
                return null;

            var newTable = new TableAddressing(_controller, objTable);
            if (newTable == null)
                return null;

            InitTable(newTable, true, addAllMeasurements);
            return newTable;
        }

        // Наличие предопределенных таблиц адресации
        public bool IsExistDefaultAddressing
        {
            // True only when at least one predefined table is not empty.
            get { return DefaultTables != null && DefaultTables.Any(t => !t.IsEmpty); }
        }

        // Наличие таблиц адресации
        public bool IsExistAddressing
        {
            get
            {
                // True when any user table is not empty; otherwise the result comes from
                // IsExistDefaultAddressing.
                return Tables != null && Tables.Any(t => !t.IsEmpty)
                                      ? true
                                      : IsExistDefaultAddressing;
            }
        }

        /// <summary>
        /// Filled by LoadExistTables and InitTable according to the identifier range. RemoveTable
        /// only takes tables out of Tables.
        /// </summary>
        public IList<TableAddressing> Tables { get; private set; }
        public IList<TableAddressing> DefaultTables { get; private set; }

        // uses in Linq to object
        internal static bool IsSettingsAddressingTable(IObjectDefinition definition)
        {
            // Predicate passed to FirstRelation to pick the relation whose definition is the
            // addressing table type.
            return definition.ID == (int) ObjectType.SettingsAddressingTable;
        }

        // Создает объект таблицы адресации
        private IObjectBase CreateTableObject()
        {
            if (_controller == null)
                return null;

            // The relation from the controller object to the table definition tells CreateObject
            // which type of child to create under the controller object.
            var relation = _controller.Object.FirstRelation(IsSettingsAddressingTable);
            if (relation == null)
                return null;

            return _controller.CreateObject(_controller.Object, relation.Object);
        }

        // Инициализирует таблицу адресации.
        private void InitTable(TableAddressing table, bool generateID, bool addAllMeasurements = false)
        {
            if (table == null)
                return;

            // If GetFreeId returns -1, the identifier stays as the TableAddressing constructor set
            // it.
            if (generateID)
            {
                int freeId = GetFreeId();
                if (freeId > 0)
                    table.Identifier = freeId;
            }

            if (addAllMeasurements)
                table.AddAllMeasurementsAddressing();

            // A table whose identifier is in neither range lands in no list, yet Added is still
            // raised for it.
            if (AddresingTable.IsUserTableID((uint) table.Identifier))
                Tables.Add(table);
            else if (AddresingTable.IsDefaultTableID((uint) table.Identifier))
                DefaultTables.Add(table);

            SetTablesChangedEvent(table, AddressingTableStates.Added);
        }

        // Добавляет предопределенную таблицу адресации.
        private TableAddressing AddDefaultTable(KP_AddresingTable defaultID)
        {
            // A predefined table gets the enum value as its identifier and AddresingTable.GetName
            // as its description, so InitTable is told not to generate an identifier.
            var objTable = CreateTableObject();
            if (objTable == null)
                return null;

            string tableDescription = AddresingTable.GetName(defaultID);
            var defTable = new TableAddressing(_controller, objTable, (int) defaultID, tableDescription);
            if (defTable == null)
                return null;

            InitTable(defTable, false);
            return defTable;
        }

        // Возвращает дефинишн для свойства Identifier для TableAddressing
        private IPropertyDefinition GetIDAddressingTablePropertyDefinition()
        {
            // Searches all relations of the controller's definition for the addressing table type.
            // GetMinID and GetMaxID use the returned Identifier definition to decide whether
            // identifiers can be bounded at all.
            var relations = _controller.Object.Definition.AllRelations().Where(rel => rel.Object.ID == (int) ObjectType.SettingsAddressingTable);
            if (relations.IsNullOrEmpty())
                return null;

            var relation = relations.First();
            if (relation == null || relation.Object == null)
                return null;

            return relation.Object.GetProperty(PropertyType.Identifier);
        }

        private void LoadExistTables()
        {
            // Creates both lists; CreateDefaultTables, GetTable and InitTable depend on them being
            // non-null.
            if (Tables == null)
                Tables = new List<TableAddressing>();

            if (DefaultTables == null)
                DefaultTables = new List<TableAddressing>();

            // Children without an Identifier property are skipped. An unset value reads as 0, and
            // a child whose identifier is in neither range is not wrapped.
            foreach (var table in _controller.Object.ChildrenOfType((ObjectConsts) ObjectType.SettingsAddressingTable))
            {
                var prop = table[PropertyType.Identifier];
                if (prop == null)
                    continue;

                int idNumber = prop.Get(0);
                if (AddresingTable.IsUserTableID((uint) idNumber))
                    Tables.Add(new TableAddressing(_controller, table));
                else if (AddresingTable.IsDefaultTableID((uint) idNumber))
                    DefaultTables.Add(new TableAddressing(_controller, table, idNumber, AddresingTable.GetName((KP_AddresingTable) idNumber)));
            }
        }

        // Создает предопределённые таблицы, если их нет
        private void CreateDefaultTables()
        {
            if (_controller == null)
                return;

            // GetTable searches both lists, so only predefined identifiers not already loaded from
            // existing children get a new table.
            var availableTables = _controller.GetAvailableDefaultAddressingTables();
            if (availableTables.IsNullOrEmpty())
                return;

            foreach (var anDefaultTable in availableTables)
            {
                var curTable = GetTable((int) anDefaultTable);
                if (curTable == null)
                    AddDefaultTable(anDefaultTable);
            }
        }

        /// <summary>
        /// Appends to the caller's list each retransmission object of the table whose UniqueTOI
        /// equals toi. A null table or an empty retransmission list leaves the list unchanged.
        /// </summary>
        private void LoadRetransmissionFrom(TableAddressing table, TOI toi, ref List<RetransmissionInputOutputAddressing> retransmissions)
        {
            if (table == null || table.RetransmissionInputs.IsNullOrEmpty() || retransmissions == null)
                return;
            
            foreach (RetransmissionInputOutputAddressing retransmissionObject in table.RetransmissionInputs)
            {
                if (retransmissionObject.UniqueTOI.Equals(toi))
                    retransmissions.Add(retransmissionObject);
            }
        }
        
        private uint GetUniqueIOAFromRelayObjectsBy(TableAddressing table, uint lastUsedIOA)
        {
            uint result = lastUsedIOA;
            foreach (var retransmissionObject in table.RetransmissionInputs)
            {
                // Only OIDs of module IoaIec count. An object lifts the result only when its IOA
                // is at least the current value, so with a running value of 13 an IOA of 13 gives
                // 14 and an IOA of 7 changes nothing.
                if (retransmissionObject.UniqueOID.Module == module_t.IoaIec &&
                    (long)result <= retransmissionObject.UniqueOID.Ioa())
                {
                    result = (uint)(retransmissionObject.UniqueOID.Ioa() + 1);
                }
            }
            return result;
        }

        // Добавляет для в словарь ретрансляционные объекты из указанной таблицы.
        // Если ретрансляционный объект с таким TOI уже есть в словаре - он не добавляется.
        private void LoadUniqueRelayObjectsFrom(TableAddressing table, ref Dictionary<TOI, RetransmissionInputOutputAddressing> relayObjects)
        {
            if (table == null || table.RetransmissionInputs.IsNullOrEmpty() || relayObjects == null)
                return;

            foreach (var retransmissionObject in table.RetransmissionInputs)
            {
                RetransmissionInputOutputAddressing existingObject = null;
                // TryGetValue keeps the first object stored for a TOI; later objects with the same
                // TOI are dropped.
                if (!relayObjects.TryGetValue(retransmissionObject.UniqueTOI, out existingObject))
                    relayObjects[retransmissionObject.UniqueTOI] = retransmissionObject;
            }
        }

        // Возвращает минимально возможное значения для идентификатора таблицы адресации, 
        // если = -1 - определить эту возможность не удалось
        private int GetMinID()
        {
            // Once the Identifier definition exists, the lower bound is always MinUserTableID
            // (100); without that definition the result is -1.
            int minNumber = -1;
            if (GetIDAddressingTablePropertyDefinition() == null)
                return minNumber;

            minNumber = MinUserTableID;
            return minNumber;
        }

        // Возвращает максимально возможное значения для идентификатора таблицы адресации,
        // если = -1 - определить эту возможность не удалось
        private int GetMaxID()
        {
            int maxNumber = -1;
            var maxDef = GetIDAddressingTablePropertyDefinition();
            if (maxDef == null)
                return maxNumber;

            // Convert.ToInt16 throws OverflowException when MaxValue lies outside the Int16 range.
            maxNumber = Convert.ToInt16(maxDef.MaxValue);
            return maxNumber;
        }

        // Возвращает свободный (не используемый другими таблицами адресации) идентификатор
        // Если -1 - определить эту возможность не удалось
        private int GetFreeId()
        {
            // Walks user tables in ascending identifier order, starting from the minimum, and
            // returns the first gap. Ids 100, 101, 103 give 102. Ids 100, 101 with a maximum of
            // 200 give 102 after the loop, but with a maximum of 101 the step at 101 returns -1.
            // With no user tables, the minimum of 100 is returned.
            int firstFreeID = -1;

            firstFreeID = GetMinID();
            int maxNumber = GetMaxID();
            if (firstFreeID < 0 || Tables.IsNullOrEmpty())
                return firstFreeID;

            foreach (var table in Tables.OrderBy(t => t.Identifier))
            {
                if (table.Identifier != firstFreeID)
                    return firstFreeID;
                if (maxNumber == firstFreeID)
                {
                    firstFreeID = -1;
                    return firstFreeID;
                }
                firstFreeID++;
            }
            return firstFreeID;
        }

        private void SetTablesChangedEvent(TableAddressing table, AddressingTableStates state)
        {
            // Raised only when there are subscribers; handlers run synchronously on the calling
            // thread.
            if (TablesChanged != null)
                TablesChanged(this, new AddressingTableEventArgs(table, state));
        }
    }
}
