namespace Melnoro.Model.KP.Controllers.Addressing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Grid;
    using Grid.Logic;

    using Melnoro.IKPBasis.KP;
    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model.KP.Controllers;

    using Melnoro.Model.KP.Channels;

    /// <summary>
    /// Таблицы адресации программы КП
    /// </summary>
    public class TableAddressing : Base
    {
        #region События

        /// <summary>
        /// Событие изменения списка входов
        /// </summary>
        public event EventHandler<PropertyBaseChangedEventArg> RetransmissionInputsChanged;

        /// <summary>
        /// Событие изменения списка входов
        /// </summary>
        public event EventHandler<PropertyBaseChangedEventArg> InputsChanged;

        /// <summary>
        /// Произошло событие изменения
        /// </summary>
        public event EventHandler<PropertyBaseCanChangedEventArg> IdentifierCanChanged;

        #endregion События

        #region Конструкторы

        /// <summary>
        /// Класс TableAddressing
        /// </summary>
        /// <param name="parent">Родительский объект</param>
        /// <param name="objectBase">Связанный объект в дереве</param>
        /// <param name="defaultID">ID таблицы адресации</param>
        /// <param name="defaultName">Имя таблицы адресации</param>
        internal TableAddressing(Controller parent, IObjectBase objectBase, int defaultID, string defaultName)
            : base(parent, objectBase)
        {
            // Properties must exist before SetDefaultData writes Identifier and Name through them,
            // and before the CanChanged handlers are attached.
            this.Properties = new TableAddressingProperies(objectBase);
            // Runs before the CanChanged handlers are attached, so writing the default ID and name
            // is not vetoed by Name_CanChanged or Identifier_CanChanged; IDs that are not default
            // table IDs leave the object unchanged.
            this.SetDefaultData(defaultID, defaultName);

            if (this.Properties.Identifier != null)
            {
                // Subscribed in both constructors, so an Identifier edit is vetoed when the new
                // value is not a user table ID.
                this.Properties.Identifier.CanChanged += this.Identifier_CanChanged;
            }

            if (this.Properties.Name != null)
            {
                // For default tables this constructor only guards Name and TypeProtocol against
                // edits; no Changed notification is wired, unlike the public constructor.
                this.Properties.Name.CanChanged += this.Name_CanChanged;
            }

            if (this.Properties.TypeProtocol != null)
            {
                this.Properties.TypeProtocol.CanChanged += this.TypeProtocol_CanChanged;
            }

            // 	Загрузка информации о ретрансляционных входах
            this.RetransmissionInputs = new ObservableCollection<RetransmissionInputOutputAddressing>();
            this.DicInputs = new Dictionary<TOI, InputOutputAddressing>();
            this.Inputs = new ObservableCollection<InputOutputAddressing>();
            // This constructor loads only retransmission entries; Inputs and DicInputs start
            // empty here.
            var refObjects = this.Object.ChildrenOfType(ObjectConsts.MelnoroRetransmissionMeasurementAddressing);
            foreach (var refObject in refObjects)
            {
                this.RetransmissionInputs.Add(new RetransmissionInputOutputAddressing(this, refObject));
            }
        }

        /// <summary>
        /// Класс TableAddressing
        /// </summary>
        /// <param name="parent">Родительский объект</param>
        /// <param name="objectBase">Связанный объект в дереве</param>
        public TableAddressing(Controller parent, IObjectBase objectBase)
            : base(parent, objectBase)
        {
            // The public constructor loads existing tables: it does not set default data, and it
            // subscribes to Changed notifications instead of CanChanged vetoes for Name and
            // TypeProtocol.
            this.Properties = new TableAddressingProperies(objectBase);

            if (this.Properties.Identifier != null)
            {
                this.Properties.Identifier.CanChanged += this.Identifier_CanChanged;
            }

            if (this.Properties.Name != null)
            {
                this.Properties.Name.Changed += this.Name_Changed;
            }

            if (this.Properties.TypeProtocol != null)
            {
                this.Properties.TypeProtocol.Changed += this.TypeProtocol_Changed;
            }

            // 	Загрузка информации о таблице адресации
            this.DicInputs = new Dictionary<TOI, InputOutputAddressing>();
            this.Inputs = new ObservableCollection<InputOutputAddressing>();
            // Children are loaded through AddInputOutput, so a second child with a TOI already
            // present is skipped and Inputs and DicInputs keep the same entries.
            var refObjects = this.Object.ChildrenOfType(ObjectConsts.MelnoroMeasurementAddressing);
            foreach (var refObject in refObjects)
            {
                var addressingTable = new InputOutputAddressing(this, refObject);
                this.AddInputOutput(addressingTable);
            }

            // 	Загрузка информации о ретрансляционных входах
            this.RetransmissionInputs = new ObservableCollection<RetransmissionInputOutputAddressing>();
            var refRetransmissionObjects = this.Object.ChildrenOfType(ObjectConsts.MelnoroRetransmissionMeasurementAddressing);
            foreach (var refObject in refRetransmissionObjects)
            {
                this.RetransmissionInputs.Add(new RetransmissionInputOutputAddressing(this, refObject));
            }
        }

        #endregion Конструкторы

        #region Методы

        /// <summary>
        /// Метод проверки эквивалентности двух таблиц
        /// </summary>
        /// <param name="table">Таблица для сравнения</param>
        /// <param name="onlyContent">Сравнить только контент (игнорирование Identifier/Name)</param>
        /// <returns>Результат</returns>
        public bool Equals(TableAddressing table, bool onlyContent = false)
        {
            // отсекаем таблицы с разными идентификатором, именем или типом протокола
            if ((!onlyContent && (table.Identifier != this.Identifier || table.Name != this.Name)) || table.TypeProtocol != this.TypeProtocol)
            {
                return false;
            }

            // отсекаем таблицы с разным количеством данных
            if ((!table.Inputs.IsNullOrEmpty() || !this.Inputs.IsNullOrEmpty()) && table.Inputs.Count != this.Inputs.Count)
            {
                return false;
            }

            // сравниваем данные
            foreach (var input in this.Inputs)
            {
                // если найденного входа с таким же адресом нетe, или они не идентичные - выходим из цикла
                var inputCompare = table.GetInputOutputAddressing(input.UniqueTOI);
                if (inputCompare == null || !inputCompare.Equals(input))
                {
                    return false;
                }
            }

            // отсекаем таблицы с разным количеством данных
            if ((!table.RetransmissionInputs.IsNullOrEmpty() || !this.RetransmissionInputs.IsNullOrEmpty()) && table.RetransmissionInputs.Count != this.RetransmissionInputs.Count)
            {
                return false;
            }

            // сравниваем данные
            foreach (var input in this.RetransmissionInputs)
            {
                // если найденного входа с таким же адресом нетe, или они не идентичные - выходим из цикла
                var compareFamilies = table.RetransmissionInputs.Where(i => input.UniqueTOI.Equals(i.UniqueTOI));
                if (compareFamilies.IsNullOrEmpty())
                {
                    return false;
                }

                var inputCompare = compareFamilies.First();
                if (inputCompare == null || !inputCompare.Equals(input))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Методы

        #region TableAddressingProperies

        /// <summary>
        /// Обрабатываемый контроллер
        /// </summary>
        public Controller Controller
        {
            get
            {
                var controller = this.Parent as Controller;
                return controller ?? null;
            }
        }

        /// <summary>
        /// Признак таблицы адресации по умолчанию
        /// </summary>
        public bool IsDefaultTable
        {
            get
            {
                // The identifier is cast to uint, so a negative ID becomes a large unsigned value
                // before the range check.
                return Melnoro.IKPBasis.KP.AddresingTable.IsDefaultTableID((uint)this.Identifier);
            }
        }

        #endregion TableAddressingProperies

        #region TableAddressing

        /// <summary>
        /// Метод, который устанавливает идентификатор и имя таблицы для дефолтной таблицы
        /// </summary>
        /// <param name="defaultID">ID таблицы адресации</param>
        /// <param name="defaultName">Имя таблицы адресации</param>
        private void SetDefaultData(int defaultID, string defaultName)
        {
            // Only default table IDs are written; for any other ID the freshly read Identifier and
            // Name stay as stored in the object.
            if (!Melnoro.IKPBasis.KP.AddresingTable.IsDefaultTableID((uint)defaultID))
            {
                return;
            }

            this.Properties.Identifier.Set(defaultID);
            this.Properties.Name.Set(defaultName);
            this.RaisePropertyChanged("Identifier");
            this.RaisePropertyChanged("Name");
            this.RaisePropertyChanged("FullName");
        }

        /// <summary>
        /// Идентификатор таблицы адресации
        /// </summary>
        public int Identifier
        {
            get
            {
                return this.Properties.Identifier.Get<int>(0);
            }

            set
            {
                // Writes are ignored silently when the table is a default one or when the new
                // value is outside the user ID range; no event is raised in that case.
                if (this.IsDefaultTable || !Melnoro.IKPBasis.KP.AddresingTable.IsUserTableID((uint)value))
                {
                    return;
                }

                this.Properties.Identifier.Set(value);
                this.RaisePropertyChanged("Identifier");
                this.RaisePropertyChanged("FullName");
            }
        }

        /// <summary>
        /// Имя таблицы адресации
        /// </summary>
        public override string Name
        {
            get
            {
                return this.Properties.Name.Get<string>(string.Empty);
            }

            set
            {
                // Default table names are read-only through this setter; the value is dropped
                // without notice.
                if (this.IsDefaultTable)
                {
                    return;
                }

                this.Properties.Name.Set(value);
                this.RaisePropertyChanged("Name");
                this.RaisePropertyChanged("FullName");
            }
        }

        /// <summary>
        /// Имя таблицы адресации
        /// </summary>
        public string FullName
        {
            get
            {
                return string.Format("{0} - {1}", this.Identifier, this.Name);
            }
        }

        /// <summary>
        /// Имя протокола (IEC, Modbus)
        /// </summary>
        public string TypeProtocolName
        {
            get
            {
                return this.Properties.TypeProtocol.ValueDescription;
            }
        }

        /// <summary>
        /// Тип протокола
        /// </summary>
        public KP_AddresingProtocol TypeProtocol
        {
            get
            {
                return this.Properties.TypeProtocol.Get<KP_AddresingProtocol>(default(KP_AddresingProtocol));
            }

            set
            {
                // The protocol of a default table cannot be changed through this setter; the value
                // is dropped without notice.
                if (this.IsDefaultTable)
                {
                    return;
                }

                this.Properties.TypeProtocol.Set(value);
                this.RaisePropertyChanged("TypeProtocol");
            }
        }

        /// <summary>
        /// Получает входы и ретransmission входы
        /// </summary>
        /// <returns>Адресации таблицы</returns>
        public IEnumerable<AddressingUnit> GetAddressingUnits()
        {
            // Plain inputs come first and retransmission inputs after them; the result is a new
            // list, so changing it leaves the table untouched.
            var unitList = new List<AddressingUnit>();
            if (!this.Inputs.IsNullOrEmpty())
            {
                unitList.AddRange(this.Inputs);
            }

            if (!this.RetransmissionInputs.IsNullOrEmpty())
            {
                unitList.AddRange(this.RetransmissionInputs);
            }

            return unitList;
        }

        /// <summary>
        /// Получить ретransmission входы по адресу источника
        /// </summary>
        /// <param name="srcOID">OID источника</param>
        /// <returns>Результат</returns>
        public RetransmissionInputOutputAddressing GetRetransmissionInputOutputAddressingBySourceOID(OID srcOID)
        {
            var compareInputs = this.RetransmissionInputs.Where(inp => inp.SourceOID.Equals(srcOID));
            if (compareInputs.IsNullOrEmpty())
            {
                return null;
            }

            return compareInputs.First();
        }

        /// <summary>
        /// Получить ретransmission входы по адресу TOI
        /// </summary>
        /// <param name="toi">TOI</param>
        /// <returns>Результат</returns>
        public RetransmissionInputOutputAddressing GetRetransmissionInputOutputAddressing(TOI toi)
        {
            if (toi == null)
            {
                return null;
            }

            var compareInputs = this.RetransmissionInputs.Where(inp => inp.UniqueTOI.Equals(toi));
            if (compareInputs.IsNullOrEmpty())
            {
                return null;
            }

            return compareInputs.First();
        }

        /// <summary>
        /// Получить входы по адресу TOI
        /// </summary>
        /// <param name="toi">TOI входа</param>
        /// <returns>Выход по адресу. null - если вывода с таким адресом нет</returns>
        public InputOutputAddressing GetInputOutputAddressing(TOI toi)
        {
            InputOutputAddressing result;
            // Null TOI and an empty dictionary both return null instead of throwing.
            if (toi == null || this.DicInputs.IsNullOrEmpty() || !this.DicInputs.TryGetValue(toi, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Удалить вход из объекта
        /// </summary>
        /// <param name="input">Удаляемый вход</param>
        public void RemoveInput(InputOutputAddressing input)
        {
            if (input == null)
            {
                return;
            }

            // Removed from the dictionary first and then from the collection, so both views stay
            // in step before the underlying object is removed.
            this.DicInputs.Remove(input.UniqueTOI);
            this.Inputs.Remove(input);
            input.Remove();
            // This only clears the local parameter; the caller's reference is unaffected.
            input = null;
        }

        /// <summary>
        /// Удалить вход из объекта
        /// </summary>
        /// <param name="input">Удаляемый вход</param>
        public void RemoveRetransmissionInput(RetransmissionInputOutputAddressing input)
        {
            if (input == null)
            {
                return;
            }

            this.RetransmissionInputs.Remove(input);
            input.Remove();
            input = null;
        }

        /// <summary>
        /// Очистка объекта
        /// </summary>
        public void ClearInputs()
        {
            if (this.Inputs.IsNullOrEmpty())
            {
                return;
            }

            // Iterates over a copy because RemoveInput changes Inputs during the loop;
            // InputsChanged is raised once at the end, not once per entry.
            foreach (var input in this.Inputs.ToList())
            {
                this.RemoveInput(input);
            }

            this.RaiseInputsChanged();
        }

        /// <summary>
        /// Очистка объекта
        /// </summary>
        public void ClearRetransmissionInputs()
        {
            if (this.RetransmissionInputs.IsNullOrEmpty())
            {
                return;
            }

            // Iterates over a copy, because RemoveRetransmissionInput changes the collection it
            // would otherwise be enumerating.
            foreach (var input in this.RetransmissionInputs.ToList())
            {
                this.RemoveRetransmissionInput(input);
            }

            this.RaiseRetransmissionChanged();
        }

        /// <summary>
        /// Удалить выход
        /// </summary>
        /// <param name="input">Выход для удаления</param>
        /// <param name="typeTOI">Тип TOI для адресации выхода</param>
        public void RemoveInputOutput(InputOutput input, ExtensionsIoa.TOIType typeTOI = ExtensionsIoa.TOIType.Begin)
        {
            // The TOI chosen by typeTOI is removed before the channel activities are updated for
            // this table's identifier.
            this.RemoveInputOutput(input.GetToiBy(typeTOI));
            ExtensionChannel.UpdateActivitiesInUsedCentersByAddressingType(input, this.Identifier, false);
        }

        /// <summary>
        /// Удалить выход
        /// </summary>
        /// <param name="toi">Toi выхода для удаления</param>
        public void RemoveInputOutput(TOI toi)
        {
            if (toi == null)
            {
                return;
            }

            InputOutputAddressing input;
            if (!this.DicInputs.TryGetValue(toi, out input))
            {
                return;
            }

            // RemoveInput raises nothing itself, so the change event is raised here for a single
            // removal.
            this.RemoveInput(input);
            this.RaiseInputsChanged();
        }

        /// <summary>
        /// Удалить ретransmission выход
        /// </summary>
        /// <param name="oid">OID выхода для удаления</param>
        public void RemoveRetransmissionInputOutput(OID oid)
        {
            var compareInputs = this.RetransmissionInputs.Where(inp => inp.UniqueOID.Equals(oid));
            if (compareInputs.IsNullOrEmpty())
            {
                return;
            }

            // All entries matching the OID are removed, not only the first; the copy stops the
            // collection from changing under the deferred query.
            foreach (var input in compareInputs.ToList())
            {
                this.RemoveRetransmissionInput(input);
            }

            this.RaiseRetransmissionChanged();
        }

        /// <summary>
        /// Удалить ретransmission выход
        /// </summary>
        /// <param name="toi">TOI выхода для удаления</param>
        public void RemoveRetransmissionInputOutput(TOI toi)
        {
            if (toi == null)
            {
                return;
            }

            var compareInputs = this.RetransmissionInputs.Where(inp => inp.UniqueTOI.Equals(toi));
            if (compareInputs.IsNullOrEmpty())
            {
                return;
            }

            foreach (var input in compareInputs.ToList())
            {
                this.RemoveRetransmissionInput(input);
            }

            this.RaiseRetransmissionChanged();
        }

        /// <summary>
        /// Добавляет все измерения в таблицу
        /// </summary>
        public void AddAllMeasurementsAddressing()
        {
            if (this.Controller == null)
            {
                return;
            }

            // Every measurement is added with the address read from the object's defaults; entries
            // that already exist are kept and only have their address overwritten.
            var allMeasurmentDic = this.Controller.GetAllMeasurementsDic(false, false, false);
            if (allMeasurmentDic.IsNullOrEmpty())
            {
                return;
            }

            foreach (var toiToIO in allMeasurmentDic)
            {
                var toi = toiToIO.Key;
                var input = toiToIO.Value;
                var typeToi = input.GetToiTypeBy(toi);

                this.AddInputOutput(input, typeToi);
            }
        }

        /// <summary>
        /// Добавляет команду в таблицу добавлений с данными по умолчанию
        /// </summary>
        /// <param name="input">Команда</param>
        /// <returns>Результат добавления</returns>
        public InputOutputAddressing AddIOCommand(InputOutput input)
        {
            // A command TOI is tried first; when the input has none, the Begin TOI is used
            // instead.
            var result = this.AddInputOutput(input, ExtensionsIoa.TOIType.Command);
            if (result != null)
            {
                return result;
            }

            return this.AddInputOutput(input);
        }

        /// <summary>
        /// Добавляет Вход в таблицу добавлений с данными по умолчанию
        /// </summary>
        /// <param name="input">Вход/команда протокола</param>
        /// <param name="typeTOI">Тип TOI для адресации выхода</param>
        /// <returns>Результат добавления</returns>
        public InputOutputAddressing AddInputOutput(InputOutput input, ExtensionsIoa.TOIType typeTOI = ExtensionsIoa.TOIType.Begin)
        {
            var toi = input != null ? input.GetToiBy(typeTOI) : null;
            if (input == null || toi == null)
            {
                return null;
            }

            // Получаем адрес по умолчанию из таблицы адресации объекта
            var addrs = (uint)input.GetIoaIec870DefaultByTable(typeTOI, (KP_AddresingTable)this.Identifier);

            var entry = this.GetInputOutputAddressing(toi);
            if (entry == null)
            {
                // Creates the child object in the tree when no entry for this TOI exists yet.
                entry = this.AddInputOutput(toi);
            }

            if (entry == null)
            {
                return null;
            }

            entry.AddressObjInf = addrs;
            ExtensionChannel.UpdateActivitiesInUsedCentersByAddressingType(input, this.Identifier, true);
            return entry;
        }

        /// <summary>
        /// Добавляет Выход в таблицу добавлений
        /// </summary>
        /// <param name="inputOutputAddressing">Добавляемый вход</param>
        private void AddInputOutput(InputOutputAddressing inputOutputAddressing)
        {
            // The dictionary guards against a duplicate TOI; while Inputs is empty the key check
            // is skipped, and the indexer write below replaces any stale key.
            if (inputOutputAddressing == null || !this.Inputs.IsNullOrEmpty() && this.DicInputs.ContainsKey(inputOutputAddressing.UniqueTOI))
            {
                return;
            }

            this.Inputs.Add(inputOutputAddressing);
            this.DicInputs[inputOutputAddressing.UniqueTOI] = inputOutputAddressing;
        }

        /// <summary>
        /// Добавляет Выход в таблицу добавлений с данными по умолчанию
        /// </summary>
        /// <param name="toi">Toi входа</param>
        /// <returns>Результат добавления</returns>
        public InputOutputAddressing AddInputOutput(TOI toi)
        {
            // A new entry needs the relation to the address table definition; without it nothing
            // is created and null is returned.
            var sRelation = FnDictionary.FirstRelation(this.Object, IsSettingsMeasurementAddressing);
            if (sRelation == null)
            {
                return null;
            }

            var newObj = CreateObject(this.Object, sRelation.Object);
            if (newObj == null)
            {
                return null;
            }

            // UniqueTOI is set on an entry that is not yet in the table, so the dictionary is
            // keyed by the value that was just assigned.
            var entry = new InputOutputAddressing(this, newObj) { UniqueTOI = toi };

            this.AddInputOutput(entry);

            this.RaiseInputsChanged();
            return entry;
        }

        /// <summary>
        /// Добавляет  ретransmission Выход в таблицу добавлений с данными по умолчанию
        /// </summary>
        /// <returns>Результат добавления</returns>
        public RetransmissionInputOutputAddressing AddRetransmissionInputOutput()
        {
            return this.AddRetransmissionInputOutput(string.Empty);
        }

        /// <summary>
        /// Проверяет, есть ли в таблице адресация для выхода, и связывает её с ним
        /// </summary>
        /// <param name="io">Выход из таблицы</param>
        /// <returns>Результат проверки</returns>
        public bool IsExistAddressingFor(InputOutput io)
        {
            if (io == null)
            {
                return false;
            }

            var uniqueTOI = io.GetToi();
            if (uniqueTOI == null)
            {
                return false;
            }

            InputOutputAddressing adressingInput;
            // A found entry is linked back to the input, so this check changes state as well as
            // testing it.
            this.DicInputs.TryGetValue(uniqueTOI, out adressingInput);
            if (adressingInput == null)
            {
                return false;
            }

            adressingInput.LinkedIO = io;

            return true;
        }

        /// <summary>
        /// Добавляет  ретransmission Выход в таблицу добавлений с данными по умолчанию
        /// </summary>
        /// <param name="defaultID">ID выхода</param>
        /// <returns>Результат добавления</returns>
        public RetransmissionInputOutputAddressing AddRetransmissionInputOutput(string defaultID)
        {
            // Controller is used without a null check, so calling this on a table with no
            // controller parent throws.
            if (!this.Controller.SupportRetransmissionInAddressingTables())
            {
                return null;
            }

            var sRelation = FnDictionary.FirstRelation(this.Object, IsSettingsRetransmissionMeasurementAddressing);
            if (sRelation == null)
            {
                return null;
            }


            // An entry that already exists for this ID is returned unchanged rather than
            // duplicated; an empty ID builds a TOI from the empty string for the lookup.
            var result = GetRetransmissionInputOutputAddressing(new TOI(defaultID));
            if (result != null)
            {
                return result;
            }

            var newObj = CreateObject(this.Object, sRelation.Object);
            if (newObj == null)
            {
                return null;
            }

            var entry = new RetransmissionInputOutputAddressing(this, newObj);
            if (entry == null)
            {
                return null;
            }

            // отдельно выставлять Id нужно напрямую, а не через property прописанный в конструкторе
            // T-702 - запись ссылки всегда должна работать, а данный id использовать для сериализации объекта
            if (!string.IsNullOrWhiteSpace(defaultID))
            {
                // A blank ID leaves the UniqueID that the new entry was created with.
                entry.UniqueID = defaultID;
            }

            this.RetransmissionInputs.Add(entry);
            this.RaiseRetransmissionChanged();
            return entry;
        }

        /// <summary>
        /// Проверяет является ли таблица адресация пустой (не содержит адресов)
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return this.Inputs.IsNullOrEmpty() && this.RetransmissionInputs.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// Словарь "TOI - Адрес"
        /// </summary>
        public Dictionary<TOI, InputOutputAddressing> DicInputs { get; private set; }

        /// <summary>
        /// Входы
        /// </summary>
        public ObservableCollection<InputOutputAddressing> Inputs { get; private set; }

        /// <summary>
        /// ретransmission входы
        /// </summary>
        public ObservableCollection<RetransmissionInputOutputAddressing> RetransmissionInputs { get; private set; }

        #endregion Методы

        /// <summary>
        /// Свойства TableAddressing
        /// </summary>
        public TableAddressingProperies Properties { get; private set; }

        /// <summary>
        /// Метод проверки таблицы выходов
        /// </summary>
        /// <param name="definition">Tаблица</param>
        /// <returns>Результат проверки</returns>
        internal static bool IsSettingsMeasurementAddressing(IObjectDefinition definition)
        {
            // Matches the object type used when loading plain inputs in the constructor.
            return definition.ID == 200508;
        }

        /// <summary>
        /// Метод проверки таблицы ретransmission выходов
        /// </summary>
        /// <param name="definition">Tаблица</param>
        /// <returns>Результат проверки</returns>
        internal static bool IsSettingsRetransmissionMeasurementAddressing(IObjectDefinition definition)
        {
            // таблица адресации из объекта 'Таблицы адресации ретransmission'
            return definition.ID == 200509;
        }

        /// <summary>
        /// Метод проверки свойства 'Тип протокола' при изменении
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргумент события</param>
        private void TypeProtocol_CanChanged(object sender, PropertyBaseCanChangedEventArg e)
        {
            if (this.IsDefaultTable)
            {
                e.CanChanged = false;
            }
        }

        /// <summary>
        /// Метод проверки свойства 'Имя' при изменении
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргумент события</param>
        private void Name_CanChanged(object sender, PropertyBaseCanChangedEventArg e)
        {
            if (this.IsDefaultTable)
            {
                e.CanChanged = false;
            }
        }

        /// <summary>
        /// Метод уведомления об изменении свойства 'Имя'
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргумент события</param>
        private void Name_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            this.RaisePropertyChanged("Name");
            this.RaisePropertyChanged("FullName");
        }

        /// <summary>
        /// Метод проверки свойства 'Идентификатор' при изменении
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргумент события</param>
        private void Identifier_CanChanged(object sender, PropertyBaseCanChangedEventArg e)
        {
            // The veto is applied first and the event is raised afterwards, so subscribers see the
            // vetoed value and may still set CanChanged.
            if (!Melnoro.IKPBasis.KP.AddresingTable.IsUserTableID((uint)e.NewValue))
            {
                e.CanChanged = false;
            }

            if (this.IdentifierCanChanged != null)
            {
                this.IdentifierCanChanged(this, e);
            }

            // Raised even when the change is vetoed, so bound views re-read the current value.
            this.RaisePropertyChanged("Identifier");
            this.RaisePropertyChanged("FullName");
        }

        /// <summary>
        /// Метод уведомления об изменении свойства 'Тип протокола'
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Аргумент события</param>
        private void TypeProtocol_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            this.RaisePropertyChanged("TypeProtocol");
        }

        /// <summary>
        /// Сгенерировать событие обновлении списка ретransmission входов
        /// </summary>
        private void RaiseRetransmissionChanged()
        {
            if (this.RetransmissionInputsChanged != null)
            {
                // Null is passed as the event argument, so handlers must not read fields from it.
                this.RetransmissionInputsChanged(this, null);
            }
        }

        /// <summary>
        /// Сгенерировать событие обновлении списка входов
        /// </summary>
        private void RaiseInputsChanged()
        {
            if (this.InputsChanged != null)
            {
                this.InputsChanged(this, null);
            }
        }
    }
}
