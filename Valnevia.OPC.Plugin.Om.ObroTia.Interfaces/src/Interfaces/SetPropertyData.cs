/*
 * Value write for one property id, sent through SetProperties; the timestamp is a double in OLE
 * Automation date form rather than a DateTime.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    [DataContract]
    public class SetPropertyData
    {
        [DataMember]
        public int Id;  // ID свойства

        [DataMember]
        public Object Value;            // Значение свойства
        [DataMember]
        public double Timestamp;        // Временная метка
        [DataMember]
        public Int16 Quality;	            // Качество значения

        public SetPropertyData() { }

        /// <summary>
        /// Stamps the current UTC time as an OLE Automation date, a day count with fractional time,
        /// and sets a fixed quality of 192.
        /// </summary>
        public SetPropertyData(int id, object value)
        {
            Id = id;
            Value = value;
            Timestamp = DateTime.UtcNow.ToOADate();
            Quality = 192;
        }

        public SetPropertyData(int id, object value, double timestamp, Int16 quality)
        {
            Id = id;
            Value = value;
            Timestamp = timestamp;
            Quality = quality;
        }
    }
}
