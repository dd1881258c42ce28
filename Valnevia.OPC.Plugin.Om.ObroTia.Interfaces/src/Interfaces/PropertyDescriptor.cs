/*
 * Carries a property's value, quality, timestamp, season, updated flag and owning object id as a
 * class that both the WCF data contract and the binary formatter can serialize;
 * Utilities.ToDescriptor fills one from an IProperty.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using OPCBase;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [DataContract]
    public class PropertyDescriptor
    {
        [DataMember]
        public int TypeId;  // ID типа свойства
        [DataMember]
        public System.Object Value;        // Значение
        [DataMember]
        public Int16 Quality;           // Качество значения
        [DataMember]
        public DateTime Timestamp;      // Время последнего изменения
        [DataMember]
        public Boolean Updated;         // Значение было обновлено
        [DataMember]
        public SeasonType Season;   // Сезон
        [DataMember]
        public int OwnerId;         // ID объекта владельца
        [DataMember]
        public int Id;  // ID свойства

        /// <summary>
        /// Id and OwnerId start at -1 and Timestamp at the current UTC time until a caller, such as
        /// ToDescriptor, overwrites them.
        /// </summary>
        public PropertyDescriptor()
        {
            Timestamp = DateTime.UtcNow;
            OwnerId = -1;
            Id = -1;
        }
    }
}
