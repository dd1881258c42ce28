using System.Collections;
using System.Collections.Generic;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// Addresspace. Обертка для операций над объектами.
    /// </summary>
    public interface IAddressSpaceCommon: IAddressSpaceEventsOld
    {
        #region Properties

        /// <summary>
        /// Корневые узлы.
        /// </summary>
        IEnumerable<IObject> Roots { get; }

        /// <summary>
        /// Все объекты.
        /// </summary>
        IEnumerable<IObject> Objects { get; }

        /// <summary>
        /// Свойства.
        /// </summary>
        IEnumerable<IProperty> Properties { get; }
        #endregion

        /// <summary>
        /// Создает объект.
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="OPCID"></param>
        /// <param name="ERID"></param>
        /// <param name="Tag"></param>
        /// <param name="Name"></param>
        /// <param name="IndexNum"></param>
        /// <param name="Definition"></param>
        /// <param name="State"></param>
        /// <returns></returns>
        IObject NewObject(int Id, int? OPCID, int? ERID, string Tag, string Name, int IndexNum, IObjectDefinition Definition, ChangesState State);

        /// <summary>
        /// Добавить новый объект.
        /// </summary>
        IObject AddObject(IObject Parent, IObjectDefinition Definition, int StartNumber, bool Recursive = false, TLTypeInsert typeInsert = TLTypeInsert.PushBack);

        /// <summary>
        /// Создает свойство.
        /// </summary>
        /// <param name="Definition"></param>
        /// <param name="value"></param>
        /// <param name="Owner"></param>
        /// <param name="State"></param>
        /// <returns></returns>
        IProperty NewProperty(IPropertyDefinition Definition, object value, IObject Owner, ChangesState State);

        /// <summary>
        /// Удалить объект из кэша.
        /// </summary>
        void RemoveObject(IObject Object);

        /// <summary>
        /// Словарь объектов и свойств.
        /// </summary>
        IDictionary Dictionary { get; }

        /// <summary>
        /// Добавить связь.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        ILink AddLink(IObject from, IObject to, Relation relation, bool Imported = false);

        /// <summary>
        /// Удалить связь.
        /// </summary>
        /// <param name="link"></param>
        void RemoveLink(ILink link);
    }
}
