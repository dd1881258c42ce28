using System;
using System.Runtime.Serialization;
using OPCBase;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Object change event sent to the server through OnObjectsChanged.
    /// </summary>
    [DataContract]
    public struct ObjectCallback
    {
        [DataMember]
        public int Id;					        // ID объекта
        [DataMember]
        public ObjectType Type;				    // Тип объекта
        [DataMember]
        public Int16 SubType;	                // Подтип объекта
        [DataMember]
        public Boolean Updated;			        // Изменение этого объекта не подлежит дальшейшей обработке
        [DataMember]
        public CallbackFlags Flags;             // Флаги callback-а
    }
}
