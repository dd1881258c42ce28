using System.Collections.Generic;
using OPCBase;

namespace Grid
{
    /// <summary>
    /// Что является объектом.
    /// </summary>
    public interface IObjectDefinition
    {
        #region Properties
        /// <summary>
        /// Идентификатор.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Имя.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Печатное имя.
        /// </summary>
        string PrintName { get; }

        /// <summary>
        /// Описание.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Связанный объект опк.
        /// </summary>
        OPCBase.IObjectDefinition OPCObject { get; }

        /// <summary>
        /// Для какого объекта опк родитель. Если null, то не указан.
        /// </summary>
        OPCBase.IObjectDefinition OPCParentObject { get; }

        /// <summary>
        /// Порядковый номер для OPC протокола.
        /// </summary>
        int? OPCNumber { get; }

        /// <summary>
        /// Тип объекта.
        /// </summary>
        ObjectType Type { get; }

        /// <summary>
        /// Подтип объекта.
        /// </summary>
        IObjectSubtypeDefinition SubType { get; }

        /// <summary>
        /// Список динамических (настраиваемых) свойств объекта.
        /// Является результатом кеширования функции FilterProperties
        /// </summary>
        IEnumerable<IPropertyDefinition> Properties { get; }
        /// <summary>
        /// Список статических(не настраиваемых) свойств объекта.
        /// </summary>
        IEnumerable<IPropertyDefinition> PropertiesStatic { get; }

        /// <summary>
        /// Список тэгов объекта.
        /// </summary>
        IEnumerable<ITag> Tags { get; }

        /// <summary>
        /// Размер группы сортировки.
        /// </summary>
        int SortGroup { get; }

        /// <summary>
        /// Связи объекта.
        /// </summary>
        IEnumerable<IObjectRelation> Relations { get; }

        /// <summary>
        /// Оригинальные связи.
        /// </summary>
        IEnumerable<IObjectRelation> OriginalRelations { get; }

        /// <summary>
        /// Входящие связи. Только для проверки каскадного удаления
        /// </summary>
        IEnumerable<IObjectRelation> IncomingRelations { get; }
        #endregion
    }
}
