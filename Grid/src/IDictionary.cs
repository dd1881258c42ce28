using System;
using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// Объект словаря.
    /// </summary>
    public interface IDictionary
    {
        #region Properties
        /// <summary>
        /// Строка подключения.
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// Объекты.
        /// </summary>
        IEnumerable<IObjectDefinition> Objects { get; }
        /// <summary>
        /// Словарь плагинов.
        /// </summary>
        OPCBase.IDictionary PluginsDictionary { get; }

        /// <summary>
        /// Свойства.
        /// </summary>
        IEnumerable<IPropertyDefinition> Properties { get; }

        /// <summary>
        /// Статические свойства.
        /// </summary>
        IEnumerable<IPropertyDefinition> PropertiesStatic { get; }
        #endregion

        #region Public
        /// <summary>
        /// Загрузить.
        /// </summary>
        void Load();

        /// <summary>
        /// Выгрузить.
        /// </summary>
        void Unload();

        /// <summary>
        /// Получить объект по ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IObjectDefinition GetObjectByID(int id);

        /// <summary>
        /// Получить свойство по ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IPropertyDefinition GetPropertyByID(int id);

        /// <summary>
        /// Получить свойства по ID базового свойства.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IEnumerable<IPropertyDefinition> GetPropertiesByBaseID(int id);

        /// <summary>
        /// Список объектов, поддержаживаемых указанным типом и подтипом объекта.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="subType"></param>
        /// <returns></returns>
        IEnumerable<IObjectDefinition> SupportedObjects(ObjectType type, ObjectSubtype subType);

        /// <summary>
        /// Поддерживаемые объекты (определения) для переданного объекта.
        /// </summary>
        IEnumerable<IObjectDefinition> SupportedSubObjects(IObjectDefinition obj);
        /// <summary>
        /// Все поддерживаемые объекты (определения) указанного типа
        /// </summary>
        /// <param name="subObjectType"></param>
        /// <returns></returns>
        IEnumerable<IObjectDefinition> SupportedSubObjects(IObjectDefinition obj, ObjectType subObjectType);

        /// <summary>
        /// Отношения между объектами.
        /// </summary>
        /// <param name="Object"></param>
        /// <param name="relationType"></param>
        /// <returns></returns>
        IEnumerable<IObjectRelation> ObjectRelations(IObjectDefinition Object, Relation relationType = Relation.Any);

        /// <summary>
        /// Условие в качестве функции предиката.
        /// </summary>
        /// <param name="Object"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        IEnumerable<IObjectRelation> ObjectRelations(IObjectDefinition Object, Predicate<IObjectRelation> condition);

        /// <summary>
        /// Отношение между объектами.
        /// </summary>
        /// <param name="firstObjectID"></param>
        /// <param name="secondObjectID"></param>
        /// <returns></returns>
        IObjectRelation RelationBetweenObjects(Int32 firstObjectID, Int32 secondObjectID);

        /// <summary>
        /// Найти Связь между ObjechtDefinitions.
        /// </summary>
        /// <param name="firstObject"></param>
        /// <param name="secondObject"></param>
        /// <returns></returns>
        IObjectRelation RelationBetweenObjects(IObjectDefinition firstObject, IObjectDefinition secondObject);

        /// <summary>
        /// Плоский список. Все свойства объекта и его дочерних (указанного типа) объектов.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="childrenType"></param>
        /// <returns></returns>
        IEnumerable<IPropertyDefinition> FlatPropertyList(IObjectDefinition obj, ObjectType childrenType = ObjectType.Configuration);

        /// <summary>
        /// Плоский список. Все свойства объекта и его дочерних (указанных типов) объектов.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="childrenTypes"></param>
        /// <returns></returns>
        IEnumerable<IPropertyDefinition> FlatPropertyList(IObjectDefinition obj, ObjectType[] childrenTypes);

        /// <summary>
        /// Родительские объекты.
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        IEnumerable<IObjectDefinition> Parents(IObjectDefinition Object);

        /// <summary>
        /// Родительские объекты (только для опк).
        /// </summary>
        /// <param name="Object"></param>
        /// <returns></returns>
        IEnumerable<IObjectDefinition> OPCParents(IObjectDefinition Object);
        /// <summary>
        /// Возвращает свойства по id объекта плагин-представления
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IEnumerable<IPropertyDefinition> GetPropertiesByOPCID(int id);
        /// <summary>
        /// Получение объектов содержащих указанное свойство
        /// </summary>
        /// <param name="pDef"></param>
        /// <returns></returns>
        IEnumerable<IObjectDefinition> GetObjectsWithProperty(IPropertyDefinition pDef);

        /// <summary>
        /// Если нужно несколько OPCObject-ов для создания объекта Grid, то нужно использовать этот метод. Например, КП и Группа Типов ТИ_АСКУЭ
        /// </summary>
        /// <param name="parentObject">OPCObject объекта, в котором создаётся дочерний объект.</param>
        /// <param name="obj">Какой дочерний объект надо проверить на наличие нескольких template-ов</param>
        /// <param name="objectTemplate">Записывает результат, тоесть какой OPCObject-шаблон надо добавить</param>
        /// <returns></returns>
        bool GetOPCTemplates(IObjectDefinition parentObject, IObjectDefinition obj, out OPCBase.IObjectDefinition objectTemplate);
        /// <summary>
        /// Возвращает true, если обект имеет несколько шаблонов OPCObject и их нужно добавлять в соотв. с условиями из метода GetOPCTemplates.
        /// Производит поиск по первому OPCObject в списке, который имеет значение CustomData = "*" в свойсте SelectorCustomDataName.
        /// Если не нашел то возвращает false.
        /// </summary>
        /// <param name="parentObject"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        bool HasOPCTemplates(IObjectDefinition parentObject, IObjectDefinition obj);

        /// <summary>
        /// Возвращает список объектов, которым принадлежит указанный тег
        /// </summary>
        IEnumerable<IObjectDefinition> ObjectsWithTag(TagID tag);
        /// <summary>
        /// Returns the object definitions that carry any of the given tags.
        /// </summary>
        IEnumerable<IObjectDefinition> ObjectsWithTags(IEnumerable<TagID> tags);
        #endregion
    }
}
