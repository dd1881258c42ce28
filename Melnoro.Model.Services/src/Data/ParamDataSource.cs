using System;
using Melnoro.IKPBasis.ObjId;
using Thread.Utils;


namespace Melnoro.Model.Services.Data
{
    /// <summary>
    /// Описывает источник данных о последнем полученном значении и времени.
    /// </summary>
    public class ParamDataSource : IParamDataSource
    {
        /// <summary>
        /// Создает объект источника данных.
        /// </summary>
        /// <param name="address">Адрес параметра типа TParamID</param>
        public ParamDataSource(int address)
        {
            Address = address;
        }

        /// <summary>
        /// Адрес параметра. TParamID.
        /// </summary>
        public int Address { get; private set; }

        /// <summary>
        /// Модуль и канал ввода/вывода. TOI.
        /// </summary>
        public TOI Id { get; private set; }

        /// <summary>
        /// Последнее значение в виде объекта.
        /// </summary>
        public object Value { get; private set; }
        /// <summary>
        /// Время получения данных.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Событие срабатывает когда значение или время получения данных изменилось.
        /// </summary>
        public event EventHandler<ParamDataSourceEventArgs> Changed;

        internal void Set(object value, DateTime timestamp)  
        {
            // A null old value always counts as changed, even when the new value is also null.
            var changedValue = Value == null || !Value.Equals(value);
            Value = value;
            
            // A timestamp change alone also raises Changed, even when the value is the same.
            var changedTimestamp = !Timestamp.Equals(timestamp);
            Timestamp = timestamp;

            // Value and Timestamp are both set before the event, so handlers read the new pair.
            if ((changedValue || changedTimestamp) && Changed != null)
                EventArgExtensions.Raise(new ParamDataSourceEventArgs(this), this, ref Changed);
        }
    }

    /// <summary>
    /// Аргументы события обмена параметрами.
    /// </summary>  
    public class ParamDataSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Источник, сгенерировавший событие.
        /// </summary>
        public readonly IParamDataSource Source;

        /// <summary>
        /// Конструктор объекта аргументов.
        /// </summary>
        /// <param name="paramDataSource">Источник, сгенерировавший событие.</param>
        public ParamDataSourceEventArgs(IParamDataSource paramDataSource)
        {
            Source = paramDataSource;
        }
    }
}
