/*
 * Declares an older address space contract built around a single IObject root and a connection
 * string. It clones objects, adds one or several properties either from definitions or from
 * existing properties, and creates objects from definitions. It also loads and unloads the whole
 * space and finds an object by ID.
 */
using System;
using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// Addresspace. Обертка для операций над объектами.
    /// </summary>
    public interface IAddressSpaceOld
    {
        #region Properties
        /// <summary>
        /// Строка подключения.
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// Корневой узел.
        /// </summary>
        IObject Root { get; }
        #endregion

        /// <summary>
        /// Adds to owner a copy of Object, not the instance itself.
        /// </summary>
        IObject AddObjectClone(IObject owner, IObject Object);
        /// <summary>
        /// The value and timestamp are optional, and both default to null.
        /// </summary>
        IProperty AddProperty(IObject owner, IPropertyDefinition definition, object value = null, DateTime? timestamp = null);
        IProperty AddProperty(IObject owner, IProperty property);
        /// <summary>
        /// Adds one property per definition to owner and returns the created properties.
        /// </summary>
        IEnumerable<IProperty> AddProperties(IObject owner, IEnumerable<IPropertyDefinition> definitions);
        IEnumerable<IProperty> AddProperties(IObject owner, IEnumerable<IProperty> Properties);
        IObject CreateObject(IObjectDefinition Definition);
        #region Public
        /// <summary>
        /// Загрузить.
        /// </summary>
        void Load();

        /// <summary>
        /// Выгрузить.
        /// </summary>
        void Unload();

        IObject ObjectById(int ID);
        #endregion
    }
}
