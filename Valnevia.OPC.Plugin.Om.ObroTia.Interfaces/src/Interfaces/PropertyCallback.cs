using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Value change for one property sent from the driver host to the server; flags travel as a
    /// plain int so the contract does not depend on the flag enum.
    /// </summary>
    [DataContract]
    public struct PropertyCallback
    {
        [DataMember]
        public int Id;  // ID свойства
        [DataMember]
        public Object Value;        // Новое значение
        [DataMember]
        public DateTime Timestamp;  // Время изменения
        [DataMember]
        public Int16 Quality;           // Качество значения
        [DataMember]
        public Int16 Season;        // Сезон
        [DataMember]
        public Boolean Updated;     // Изменение этого параметра не подлежит дальшейшей обработке
        [DataMember]
        private int _flags;  // Флаги обрабатывемого события обратного вызова

        /// <summary>
        /// Casts both ways without checking, so bits outside the defined flags pass through
        /// unchanged.
        /// </summary>
        public CallbackFlags Flags
        {
            get { return (CallbackFlags)_flags; }
            set { _flags = (int)value; }
        }
    };
}
