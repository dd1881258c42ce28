/*
 * Serializable data contract pairing an integer id with a name string.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    [DataContract]
    public struct DicProperty
    {
        [DataMember]
        public Int32 id;
        [DataMember]
        public string name;
    }
}
