namespace Melnoro.Model.KP.Controllers.Addressing
{
    using Grid;

    /// <summary>
    /// Свойства таблицы адресации
    /// </summary>
    public class TableAddressingProperies
    {
        /// <summary>
        /// Объект в котором сработало событие
        /// </summary>
        private readonly IObjectBase _object;

        /// <summary>
        /// Инициализирует новый экземпляр класса 'TableAddressingProperies'
        /// Свойства таблицы адресации
        /// </summary>
        /// <param name="objectBase">Объект в котором сработало событие</param>
        public TableAddressingProperies(IObjectBase objectBase)
        {
            this._object = objectBase;
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public IPropertyBase Identifier
        {
            get
            {
                // Property types are fixed numeric codes; the same codes must be used wherever
                // these table properties are read or written.
                return this._object[PropertyType.Identifier];
            }
        }

        /// <summary>
        /// Имя
        /// </summary>
        public IPropertyBase Name
        {
            get
            {
                return this._object[PropertyType.Description];
            }
        }

        /// <summary>
        /// Тип протокола
        /// </summary>
        public IPropertyBase TypeProtocol
        {
            get
            {
                // The returned property may be null on objects that lack it; TableAddressing only
                // null-checks these properties in its constructors.
                return this._object[PropertyType.TypeProtocol];
            }
        }
    }
}
