using System;
using System.Collections.Generic;
using OPCBase;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// The editable object node: hierarchy, owners, properties and change events.
    /// </summary>
    public interface IObject
    {
        #region Properties

        /// <summary>
        /// Идентификатор.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// A runtime handle, separate from the stored Id.
        /// </summary>
        int Handle { get; }


        /// <summary>
        /// Имя.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Links holds this object's outgoing links; IncomingLinks holds links that point to it.
        /// </summary>
        IEnumerable<ILink> Links { get; }
        IEnumerable<ILink> IncomingLinks { get; }

        /// <summary>
        /// Описание.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Родительский объект.
        /// </summary>
        IObject Parent { get; }

        /// <summary>
        /// Объекты, в которые данный объект встраивается (внедряется).
        /// </summary>
        IEnumerable<IObject> Owners { get; }

        /// <summary>
        /// Дочерние объекты.
        /// </summary>
        IEnumerable<IObject> Children { get; }

        /// <summary>
        /// Определение.
        /// </summary>
        IObjectDefinition Definition { get; }

        /// <summary>
        /// Свойства объекта.
        /// </summary>
        IEnumerable<IProperty> Properties { get; }

        /// <summary>
        /// Тэг.
        /// </summary>
        string OPCTag { get; set; }
        #endregion

        #region Methods
        /// <summary>
        ///  Получить свойство по типу PropertyType.
        /// </summary>
        /// <param name="propType"></param>
        /// <returns></returns>
        IProperty PropertyByType(PropertyType propType);

        /// <summary>
        /// Получить значение свойства.
        /// </summary>
        /// <param name="property">Идентификатор свойства.</param>
        /// <param name="defValue">Значение свойства по умолчанию (если свойства не существует).</param>
        /// <returns>Значение свойства.</returns>
        object GetPropertyValue(PropertyType property, object defValue);

        /// <summary>
        /// Typed form of GetPropertyValue; returns defValue when the property is absent.
        /// </summary>
        T GetPropertyValue<T>(PropertyType property, T defValue);

        /// <summary>
        ///  Установка на свойстве value
        /// </summary>
        /// <param name="property"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        SetValueResult SetPropertyValue(PropertyType property, object newValue);

        /// <summary>
        /// Добавить дочерний объект.
        /// </summary>
        /// <param name="child">Дочерний объект.</param>
        /// <param name="relation">Тип отношения к дочернему объекту.</param>
        /// <returns>Связь с добавленным объектом.</returns>
        ILink AddChild(IObject child, Relation relation);

        /// <summary>
        /// Добавить дочерние объекты.
        /// </summary>
        /// <param name="children">Дочерние объекты.</param>
        void AddChildren(IEnumerable<IObject> children);

        /// <summary>
        /// Добавить объект, в который данный объект встраивается (внедряется).
        /// </summary>
        /// <param name="owner">Объект, в который данный объект встраивается (внедряется).</param>
        void AddOwner(IObject owner);

        /// <summary>
        /// Добавить свойство.
        /// </summary>
        /// <param name="Property"></param>
        IProperty AddProperty(IProperty Property);

        /// <summary>
        /// Удалить дочерний объект.
        /// </summary>
        /// <param name="child">Дочерний объект.</param>
        /// <returns></returns>
        void RemoveChild(IObject child);

        /// <summary>
        /// Удалить объект, в который данный объект встраивается (внедряется).
        /// </summary>
        /// <param name="owner">Объект, в который данный объект встраивается (внедряется).</param>
        void RemoveOwner(IObject owner);
        #endregion

        /// <summary>
        /// Synchronization object for access to this node.
        /// </summary>
        ISynchronizable Sync { get; }

        #region Events
        /// <summary>
        /// Raised before the object is deleted.
        /// </summary>
        event EventHandler<BeforeDeleteArg> BeforeDelete;

        /// <summary>
        /// Событие смена имени.
        /// </summary>
        event EventHandler<ObjectNameChangedArg> NameChanged;

        /// <summary>
        /// Событие смена описания.
        /// </summary>
        event EventHandler<ObjectDescriptionChangedArg> DescriptionChanged;

        /// <summary>
        /// Событие изменение объекта.
        /// </summary>
        event EventHandler<ObjectChangedArg> Changed;

        /// <summary>
        /// Событие смены идентификатора объекта при сохранении.
        /// </summary>
        event EventHandler<ObjectIDChangedArg> IDChanged;
        #endregion
    }
}
