using System.Runtime.Serialization;

namespace Valnevia.OPC.Core
{
    /// <summary>
    /// An object of the address space as the configuration sees it: with its type and parent.
    /// </summary>
    [DataContract]
    public class ObjectInfoFull : ObjectInfo
    {
        /// <summary>
        /// Object type (definition) id.
        /// </summary>
        [DataMember]
        public long DefinitionId;

        /// <summary>
        /// Parent object id, -1 for a root.
        /// </summary>
        [DataMember]
        public long ParentId;
    }
}
