using System;
using System.Runtime.Serialization;
using OPCBase;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Wire form of a server object; ObjectType holds the kind and Type holds the definition's user
    /// id narrowed to short.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct ObjectDescriptor
    {
        [DataMember]
        public int Id;					    // ID объекта
        /// <summary>
        /// Minus one when the object has no parent.
        /// </summary>
        [DataMember]
        public int ParentId;				// ID объекта-родителя		
        [DataMember]
        public ObjectType ObjectType;				// Тип объекта
        [DataMember]
        public Int16 Number;	            // Номер объекта
        [DataMember]
        public Int16 Type;				    // Тип объекта
        [DataMember]
        public Boolean Updated;		        // Изменение свойств не требуется
        [DataMember]
        public String Name;		            // Наименование объекта
        [DataMember]
        public int RealId;  // ID реального объекта для дублей

    }
}
