using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OPCBase;
using Melnoro.Dictionary;

namespace Grid
{
    #region using



    #endregion using

    /// <summary>
    /// Грид словарь технологических свойств.
    /// </summary>
    public class DictionaryMelnoro : IDictionary
    {
        /// <summary>
        /// Префикс имени файла в котором находятся записи из таблиц объединённых с пользовательскими
        /// </summary>
        public const string PrefixUserFile = "*";

        /// <summary>
        /// Адаптер словаря
        /// </summary>
        internal readonly DictionaryAdapter Adapter;

        /// <summary>
        /// Лог
        /// </summary>
        private NLog.Logger _log;

        /// <summary>
        /// Конструктор
        /// </summary>
        public DictionaryMelnoro()
        {
            this.Adapter = new DictionaryAdapter();
            this.Templates = new TemplatesIU(this);
            this._log = NLog.LogManager.GetCurrentClassLogger();
        }

        #region методы

        /// <summary>
        /// Очистка загруженного словаря
        /// </summary>
        public void Clear()
        {
            Templates.Clear();
        }

        #endregion

        #region свойства.

        /// <summary>
        /// Строка для загрузки словаря
        /// </summary>
        public string ConnectionString
        {
            get { return this.Adapter.ConnectionString; }
            set { this.Adapter.ConnectionString = value; }
        }

        /// <summary>
        /// Объекты определения словаря
        /// </summary>
        public IEnumerable<IObjectDefinition> Objects
        {
            get
            {
                return this.Adapter.Objects;
            }
        }

        /// <summary>
        /// получить объект плагин словаря
        /// </summary>
        public OPCBase.IDictionary PluginsDictionary
        {
            get { return Adapter.PluginsDictionary; }
        }

        /// <summary>
        /// Свойства определения словаря
        /// </summary>
        public IEnumerable<IPropertyDefinition> Properties
        {
            get
            {
                return this.Adapter.Properties;
            }
        }

        /// <summary>
        /// Статические свойства определения словаря
        /// </summary>
        public IEnumerable<IPropertyDefinition> PropertiesStatic
        {
            get
            {
                return this.Adapter.PropertiesStatic;
            }
        }

        /// <summary>
        /// Кеш шаблонов
        /// </summary>
        public TemplatesIU Templates { get; }

        #endregion.

        /// <summary>
        /// Загрузка словаря.
        /// </summary>
        public void Load()
        {
            Adapter.LoadExtra();
        }

        public void Unload()
        {
            Adapter.Unload();
        }

        /// <summary>
        /// Получить обьект из словаря
        /// </summary>
        /// <param name="id">id обьекта</param>
        public IObjectDefinition GetObjectByID(int id)
        {
            return this.Adapter.GetObjectByID(id);
        }

        /// <summary>
        /// Получить свойство из словаря
        /// </summary>
        /// <param name="id">id свойства</param>
        public IPropertyDefinition GetPropertyByID(int id)
        {
            return this.Adapter.GetPropertyByID(id);
        }

        /// <summary>
        /// Свойства обьекта
        /// </summary>
        /// <param name="id">id обьекта</param>
        public IEnumerable<IPropertyDefinition> GetPropertiesByBaseID(int id)
        {
            return this.Adapter.GetPropertiesByBaseID(id);
        }

        /// <summary>
        /// Доступные обьекты
        /// </summary>
        /// <param name="type">тип обьекта</param>
        /// <param name="subType">подтип обьекта</param>
        public IEnumerable<IObjectDefinition> SupportedObjects(ObjectType type, ObjectSubtype subType)
        {
            return this.Adapter.SupportedObjects(type, subType);
        }

        /// <summary>
        /// Доступные дочерние обьекты для текущего обьекта
        /// </summary>
        /// <param name="obj">обьект</param>
        /// <returns>дочерние обьекты</returns>
        public IEnumerable<IObjectDefinition> SupportedSubObjects(IObjectDefinition obj)
        {
            return this.Adapter.SupportedSubObjects(obj);
        }

        /// <summary>
        /// Доступные дочерние обьекты для текущего обьекта указанного типа
        /// </summary>
        /// <param name="obj">обьект</param>
        /// <param name="subObjectType">тип дочернего обьекта</param>
        /// <returns>дочерние обьекты</returns>
        public IEnumerable<IObjectDefinition> SupportedSubObjects(IObjectDefinition obj, ObjectType subObjectType)
        {
            return this.Adapter.SupportedSubObjects(obj, subObjectType);
        }


        public bool GetOPCTemplates(IObjectDefinition parentObject, IObjectDefinition obj,
           out OPCBase.IObjectDefinition objectTemplate)
        {
            return this.Adapter.GetOPCTemplates(parentObject, obj, out objectTemplate);
        }
        /// <summary>
        /// возвращает true, если есть Опц шаблон.
        /// </summary>
        public bool HasOPCTemplates(IObjectDefinition parentObject, IObjectDefinition obj)
        {
            return this.Adapter.HasOPCTemplates(parentObject, obj);
        }
        /// <summary>
        /// Связи обьекта
        /// </summary>
        /// <param name="Object">обьект</param>
        /// <param name="relationType">тип связи</param>
        /// <returns>связи</returns>
        public IEnumerable<IObjectRelation> ObjectRelations(IObjectDefinition Object, Relation relationType = Relation.Any)
        {
            return this.Adapter.ObjectRelations(Object, relationType);
        }

        /// <summary>
        /// Получить все связи обьекта по условию.
        /// </summary>
        /// <param name="Object">обьект</param>
        /// <param name="condition">условие.</param>
        /// <returns>все связи обьекта по условию.</returns>
        public IEnumerable<IObjectRelation> ObjectRelations(IObjectDefinition Object, Predicate<IObjectRelation> condition)
        {
            return this.Adapter.ObjectRelations(Object, condition);
        }
        /// <summary>
        /// Relation between objects with specified IDs
        /// </summary>
        /// <param name="firstObjectID">The first object ID</param>
        /// <param name="secondObjectID">The second object ID</param>
        /// <returns>Relation between objects</returns>
        public IObjectRelation RelationBetweenObjects(int firstObjectID, int secondObjectID)
        {
            return this.Adapter.RelationBetweenObjects(firstObjectID, secondObjectID);
        }

        /// <summary>
        /// Relation between objects
        /// </summary>
        /// <param name="firstObject">The first object</param>
        /// <param name="secondObject">The second object</param>
        /// <returns>Relation between objects</returns>
        public IObjectRelation RelationBetweenObjects(IObjectDefinition firstObject, IObjectDefinition secondObject)
        {
            return this.Adapter.RelationBetweenObjects(firstObject, secondObject);
        }

        /// <summary>
        /// Плоский список доступных свойств обьекта
        /// </summary>
        /// <param name="obj">обьект</param>
        /// <param name="childrenType">тип обьекта-потомка</param>
        /// <returns>список свойств обьекта-потомка в привязки к текущему обьекту</returns>
        public IEnumerable<IPropertyDefinition> FlatPropertyList(IObjectDefinition obj, ObjectType childrenType = (ObjectType.DSObject | ObjectType.Unit | ObjectType.DS))
        {
            // ObjectType is no flags enum: the default's three types are walked one by one, as a list.
            if (childrenType == (ObjectType.DSObject | ObjectType.Unit | ObjectType.DS))
                return this.Adapter.FlatPropertyList(obj, new[] { ObjectType.DSObject, ObjectType.Unit, ObjectType.DS });
            return this.Adapter.FlatPropertyList(obj, childrenType);
        }

        /// <summary>
        /// Плоский список доступных свойств обьекта
        /// </summary>
        /// <param name="obj">обьект</param>
        /// <param name="childrenTypes">типы обьектов-потомков</param>
        /// <returns>список свойств обьекта-потомка в привязки к текущему обьекту</returns>
        public IEnumerable<IPropertyDefinition> FlatPropertyList(IObjectDefinition obj, ObjectType[] childrenTypes)
        {
            return this.Adapter.FlatPropertyList(obj, childrenTypes);
        }

        /// <summary>
        /// Получить родительские объекты первого уровня
        /// </summary>
        public IEnumerable<IObjectDefinition> Parents(IObjectDefinition Object)
        {
            return this.Adapter.Parents(Object);
        }

        /// <summary>
        /// Получить объекты у которых Опц шаблоны указывают на указанный объект.
        /// </summary>
        public IEnumerable<IObjectDefinition> OPCParents(IObjectDefinition Object)
        {
            return this.Adapter.OPCParents(Object);
        }

        /// <summary>
        /// Список свойств обьекта по его OPC-идентификатору
        /// </summary>
        /// <param name="id">OPC-идентификатор в спецификации OPCAE</param>
        /// <returns>список свойств обьекта</returns>
        public IEnumerable<IPropertyDefinition> GetPropertiesByOPCID(int id)
        {
            return this.Adapter.GetPropertiesByOPCID(id);
        }

        /// <summary>
        /// Получить обьекты содержащие указанное свойство
        /// </summary>
        /// <param name="pDef">Тип свойства</param>
        public IEnumerable<IObjectDefinition> GetObjectsWithProperty(IPropertyDefinition pDef)
        {
            return this.Adapter.GetObjectsWithProperty(pDef);
        }

        /// <summary>
        /// Объекты со свойствами с определённым тегом
        /// </summary>
        /// <param name="tag">Тег</param>
        /// <returns>Объекты</returns>
        public IEnumerable<IObjectDefinition> ObjectsWithTag(TagID tag)
        {
            return Adapter.ObjectsWithTag(tag);
        }

        /// <summary>
        /// Объекты со свойствами с определёнными тегами
        /// </summary>
        /// <param name="tags">Теги</param>
        /// <returns>Объекты</returns>
        public IEnumerable<IObjectDefinition> ObjectsWithTags(IEnumerable<TagID> tags)
        {
            return Adapter.ObjectsWithTags(tags);
        }

        /// <summary>
        /// Конвертация данных из файла adress space в формате xml
        /// </summary>
        /// <param name="addressSpaceXmlPath">Путь к файлу adress space</param>
        /// <param name="loadLastArchive">Необходимо ли загружать файл из архива</param>
        public void XmlConverter(string addressSpaceXmlPath, bool loadLastArchive = false,
            ConvertDeviceProgressHandler convertDeviceProgressHandler = null)
        {
            // Forced collections between stages keep peak memory down while large XML documents
            // are held.
            GC.Collect();
            var convXml = new ConverterAddressSpaceXml(addressSpaceXmlPath, Templates.CacheXml);
            convXml.SetConvertDeviceProgressHandler(convertDeviceProgressHandler);

            if (loadLastArchive)
            {
                convXml.LoadLastArchiveFile();
            }

            XDocument doc = null;
            try
            {
                // The version 1.0 step fills doc. A missing file ends the conversion with no
                // error, and the later steps are skipped.
                convXml.ConvertVersion1_0(ref doc);
                GC.Collect();
            }
            catch (FileNotFoundException)
            {
                //Если файла нет, то ничего страшного, значит мы на свежей версии (по идее):)
                return;
            }
            catch (Exception ee)
            {
                throw ee;
            }

            // Objects are converted before devices, and both steps work on the same document.
            convXml.ConvertObjects(ref doc);
            GC.Collect();
            convXml.ConvertDevices(ref doc);
            GC.Collect();
        }
    }

    /// <summary>
    /// Адаптер словаря
    /// </summary>
    internal class DictionaryAdapter : Dictionary
    {
        /// <summary>
        /// Идентификатор для создания новых не модифицированных объектов.
        /// </summary>
        private int _idObject;

        /// <summary>
        /// Идентификатор для создания новых не модифицированных объектов.
        /// </summary>
        private int _idObjectDevice;

        /// <summary>
        /// Идентификатор для создания новых не модифицированных связей между объектами.
        /// </summary>
        private int _idRelObjects;

        /// <summary>
        /// Идентификатор для создания новых не модифицированных привязок свойств к объектам.
        /// </summary>
        private int _idRelProperty;

        /// <summary>
        /// Базовые свойства
        /// </summary>
        private Dictionary<int, PropertyDefinition.BasePropertyDefinition> _baseProperts;

        /// <summary>
        /// Конструктор
        /// </summary>
        internal DictionaryAdapter()
            : base()
        {
            // Each identifier kind starts from its own base so that generated IDs stay in separate
            // numeric ranges. Init and SetIdXmlBase can move these counters later.
            this._idObject = 260000;
            this._idObjectDevice = 240000;
            this._idRelObjects = 80000;
            this._idRelProperty = 500000;
            this._baseProperts = new Dictionary<int, PropertyDefinition.BasePropertyDefinition>();
        }

        /// <summary>
        /// Загрузка словаря.
        /// </summary>
        public void LoadExtra()
        {
            // The base properties have to be loaded before Init runs, because Init reads
            // _propDefMap and the relation lists to move the ID counters past every existing
            // identifier.
            this._baseProperts = LoadInternal();
            Init();
        }


        /// <summary>
        /// The next generated ID is one past the given maximum. For example, idMeasure 260500 makes
        /// the next measurement object 260501.
        /// </summary>
        public void SetIdXmlBase(int idMeasure, int idDevice)
        {
            _idObject = idMeasure + 1;
            _idObjectDevice = idDevice + 1;
        }

        /// <summary>
        /// Matches on the string form of OPCValue. If nothing matches, or the property is null, it
        /// returns "0" rather than null.
        /// </summary>
        public string EnumValueByValueOpc(string indexOpc, OPCBase.IPropertyDefinition property)
        {
            if (property != null)
            {
                foreach (var enumValue in property.ValueEnum.Values)
                {
                    if (enumValue.OPCValue.ToString() == indexOpc)
                    {
                        return enumValue.Value;
                    }
                }
            }

            return "0";
        }

        public string EnumValueByValueOpc(string indexOpc, int idPropertyDefinition)
        {
            return EnumValueByValueOpc(indexOpc, PluginsDictionary.GetPropertyByID(idPropertyDefinition));
        }

        /// <summary>
        /// Добавление объекта.
        ///  <returns>Идентификатор объекта</returns>
        /// </summary>
        public ObjectDefinition AddObject(string name, ObjectType type, ObjectSubtype subtype, int? idFixed, bool isDevice = false, string description = null)
        {
            // A fixed ID is used as it is. Otherwise the device or non-device counter is
            // post-incremented, so each call without an ID takes the next free number in that
            // range.
            if (!idFixed.HasValue)
            {
                idFixed = isDevice ? _idObjectDevice++ : _idObject++;
            }

            // Создание списка свойств и передача в создание объекта
            var obj = new ObjectDefinition(idFixed.Value,                                                               // ID
                                           name,                                                                        // Name
                                           type,                                                                        // Type тип
                                           this.GetObjectSubtypeById((int)subtype),                                     // Subtype
                                           new List<IPropertyDefinition>(),
                                           name,                                                                        // AltName
                                           null,                                                                        // Template
                                           null,                                                                        // Parent
                                           null,                                                                        // PrototypeID
                                           1000000000,                                                                  // Max. Number
                                           description);
            // Assigning by index overwrites any object that already has this ID instead of
            // throwing.
            this._objectDefMap[idFixed.Value] = obj;
            return obj;
        }

        /// <summary>
        /// Добаление унаследованных свойств.
        /// </summary>
        /// <param name="objDef">Родительский объект.</param>
        /// <param name="childDefinition">Обьект от которого наследует</param>
        public void AddInheritedProperties(ObjectDefinition objDef, IObjectDefinition childDefinition)
        {
            // Only property types that the target does not already have are copied, so properties
            // already on objDef win over inherited ones. Regular and static lists are checked
            // separately.
            foreach (IPropertyDefinition property in childDefinition.Properties)
            {
                if (objDef.Properties.FirstOrDefault(p => p.Type == property.Type) == null)
                {
                    objDef.AddProperty(property, false);
                }
            }

            foreach (var property in childDefinition.PropertiesStatic)
            {
                if (objDef.PropertiesStatic.FirstOrDefault(p => p.Type == property.Type) == null)
                {
                    objDef.AddProperty(property, false);
                }
            }
        }

        /// <summary>
        /// Добаление тега свойству
        /// </summary>
        /// <param name="id">id свойства</param>
        /// <param name="idtag">id тега</param>
        public void AddPropertyTag(int id, int idtag)
        {
            (this._propDefMap[id] as PropertyDefinition)?.AddTag(this._tags[idtag]);
        }

        /// <summary>
        /// ПОлучить подтип по id
        /// </summary>
        /// <param name="id">id подтипа</param>
        private IObjectSubtypeDefinition GetObjectSubtypeById(int id)
        {
            return this._objectSubType[id];
        }

        /// <summary>
        /// Получить свойство по id
        /// </summary>
        /// <param name="id">id свойства</param>
        private PropertyDefinition.BasePropertyDefinition GetBasePropertyById(int id)
        {
            return this._baseProperts[id];
        }

        /// <summary>
        /// ДОбавление связи
        /// </summary>
        /// <param name="firstObject">Первый объект</param>
        /// <param name="secondObject">Второй объект</param>
        /// <param name="rel">Тип отношения</param>
        /// <param name="group">Подтип</param>
        /// <param name="requiredCount">Тербуемое кол-во</param>
        /// <param name="maxCount">Максимальное кол-во</param>
        /// <param name="minNumber">Минимальный номер</param>
        /// <param name="maxNumber">Максимальный номер</param>
        public ObjectRelation AddRelation(IObjectDefinition firstObject, IObjectDefinition secondObject, Relation rel, ObjectSubtype group, int requiredCount, int maxCount, int minNumber = 1, int? maxNumber = null)
        {
            // When no maximum number is given, it defaults to maxCount. For example, maxCount 4
            // with minNumber 1 allows numbers 1..4.
            if (!maxNumber.HasValue)
            {
                maxNumber = maxCount;
            }

            int gg = minNumber;

            var objRel = new ObjectRelation(this._idRelObjects++,
                                            firstObject,
                                            secondObject,
                                            rel,
                                            requiredCount,
                                            maxCount,
                                            minNumber,
                                            maxNumber.Value,
                                            -1,
                                            -1,
                                            gg,
                                            (int)group,
                                            false);
                                       
            // The relation is registered only on the first object, and that object must already be
            // in _objectDefMap or the indexer throws.
            this._objectDefMap[firstObject.ID].AddRelation(objRel);
            return objRel;
        }

        /// <summary>
        /// Добаление тега к обьекту
        /// </summary>
        /// <param name="objectDef">обьект</param>
        /// <param name="idfunc">id тега</param>
        public void AddRelTag(ObjectDefinition objectDef, int idfunc)
        {
            if (objectDef == null)
            {
                // The object is checked first so that the error names the tag that could not be
                // attached.
                throw new InvalidOperationException(string.Format("Тег {0} привязан к несуществующему объекту", idfunc));
            }

            ITag tag;
            if (!this._tags.TryGetValue(idfunc, out tag))
            {
                throw new InvalidOperationException(string.Format("Тега {0} нет в словаре тегов", idfunc));
            }

            // Определяем словарь объектов по идентификатору тега
            // Если нет словаря, то и нету объектов у которых есть этот тег
            Dictionary<int, IObjectDefinition> objectsOfTag;
            // A tag's object map is created the first time it is needed. Adding the same object
            // again just overwrites its entry in that map.
            if (!this._objectsTagsMap.TryGetValue((int)tag.ID, out objectsOfTag))
            {
                objectsOfTag = new Dictionary<int, IObjectDefinition>();
                this._objectsTagsMap[(int)tag.ID] = objectsOfTag;
            }

            objectsOfTag[objectDef.ID] = objectDef;

            objectDef.AddTag(tag);
        }

        /// <summary>
        /// Добаление свойства к углу-объекта
        /// </summary>
        /// <param name="Object">объект</param>
        /// <param name="idprop">id свойства</param>
        /// <param name="defaultValue">дефалтное значение</param>
        /// <param name="Enum">перечисление</param>
        /// <param name="unit">единицы измерения</param>
        /// <param name="constraintSet">строка ограничений</param>
        /// <param name="accessRight">права доступа</param>
        /// <param name="range">допустимые значения</param>
        /// <param name="sortGroup">группа сортировки</param>
        public int AddRelPropertyObject(ObjectDefinition Object, int idprop, object defaultValue, EnumProperty Enum, UnitMeasure unit, string constraintSet, AccessRight accessRight,
            string range = "", int sortGroup = 0)
        {
            if (Object == null)
            {
                throw new InvalidOperationException(string.Format("Свойство {0} привязано к несуществующему объекту", idprop));
            }

            // GetBasePropertyById uses the dictionary indexer, so an unknown idprop throws
            // KeyNotFoundException here instead of reaching the null check below.
            PropertyDefinition.BasePropertyDefinition property = this.GetBasePropertyById(idprop);
            if (property == null)
            {
                throw new InvalidOperationException(string.Format("Свойство {0} отсутствует в словаре", idprop));
            }

            PropertyDefinition newDef;
            try
            {
                // The default value is converted through its string form into the property's OPC
                // value type. A null default stays null.
                var defValue = defaultValue == null ? null : Utils.GetTypedValue(defaultValue.ToString(), property.ValueType.OPCValueType());
                newDef = new PropertyDefinition(
                    this._idRelProperty++,                                          // ID
                    idprop,                                                         // PropertyID
                    property.Name,                                                  // Name
                    property.Name,                                                  // AltName
                    property.Type,                                                  // Type
                    Utils.GetValueType(property.ValueType.OPCValueType()),          // DataType
                    property.ValueType,                                             // ValueType
                    defValue,                                                       // DefaultValue
                    property.ValueCategory,                                         // Valuecategory
                    this._units[(int)unit],                                         // Unit
                    this._enumsDefinition[(int)Enum],                               // Enums
                    constraintSet ?? string.Empty,                                  // ConstraintSet
                    accessRight,                                                    // AccessRight
                    -1,                                                             // ProtocolID
                    EmptyProtoSpecs,                                                // Protocol specific
                    sortGroup);


                if (!string.IsNullOrEmpty(range))
                {
                    // Заполнение рэнджей свойства.
                    FillPropertyValueRanges(newDef, range);
                }


                // The definition is put in the map before it is attached to the object. If
                // attaching throws, the map entry and the used ID both remain.
                this._propDefMap[newDef.ID] = newDef;

                // Привязать к объекту
                Object.AddProperty(newDef, false);
            }
            catch (Exception ee)
            {
                // Any failure, including a bad default value, unknown unit or unknown enum, is
                // rethrown with only the message and the property id.
                throw new InvalidOperationException(string.Format("Свойство {0} не загружено: {1}", idprop, ee.Message));
            }

            return newDef.ID;
        }

        private void Init()
        {
            foreach (var obj in _objectDefMap)
            {
                // Moves the relation counter up to the highest existing relation ID. The increment
                // at the end then makes it one past that.
                if (obj.Value.OriginalRelations.ToArray().Any())
                {
                    int maxIdRel = obj.Value.OriginalRelations.ToArray().Max(r => r.ID);
                    if (maxIdRel > _idRelObjects)
                    {
                        _idRelObjects = maxIdRel;
                    }
                }
            }

            // Max throws on an empty map, so this needs at least one property definition loaded.
            int maxIdProp = _propDefMap.Keys.Max() + 1;
            if (maxIdProp > _idRelProperty)
            {
                _idRelProperty = maxIdProp;
            }

            // The relation counter is incremented here because it was set to the existing maximum,
            // not to the maximum plus one.
            _idRelObjects++;
        }
    }
}
