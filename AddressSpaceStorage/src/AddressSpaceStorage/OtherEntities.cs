/*
 * Read and update contracts for objects and properties. Identity supplies the Id shared by
 * ObjectInfo, PropertyHistory and PropertyBase. ObjectProperty adds OwnerId so results for several
 * objects can be grouped by owner. RemoveObjectArgs and UpdateObjectArgs identify their target by
 * Id alone.
 */
using System;
using System.Runtime.Serialization;
using Grid;

namespace AddressSpaceStorage
{
    /// <summary>
    /// Identity Interface base class
    /// </summary>
    [Serializable]
    [DataContract]
    public class Identity
    {
        [DataMember]
        public int Id { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ObjectInfo : Identity
    {
        [DataMember]
        public int DefinitionId { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Stored independently of IsDeleted, since nothing here derives one from the other.
        /// </summary>
        [DataMember]
        public DateTime? TimeDeleted { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
    }

    [Serializable]
    [DataContract]
    public class PropertyHistory : Identity
    {
        /// <summary>
        /// Untyped value, so its runtime type depends on what the storage returns.
        /// </summary>
        [DataMember]
        public object Value { get; set; }
        [DataMember]
        public Quality Quality { get; set; }
        [DataMember]
        public DateTime Timestamp { get; set; }
    }

    [Serializable]
    [DataContract]
    public class PropertyBase : Identity
    {
        [DataMember]
        public int DefinitionId { get; set; }
        [DataMember]
        public object Value { get; set; }
        [DataMember]
        public Quality Quality { get; set; }
        [DataMember]
        public DateTime Timestamp { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ObjectProperty : PropertyBase
    {
        /// <summary>
        /// Id of the object that owns this property.
        /// </summary>
        [DataMember]
        public int OwnerId { get; set; }
    }

    [Serializable]
    [DataContract]
    public class RemoveObjectArgs
    {
        [DataMember]
        public int Id { get; set; }
        /// <summary>
        /// Time the removal takes effect, passed per object.
        /// </summary>
        [DataMember]
        public DateTime TimeUninstall { get; set; }
    }

    [Serializable]
    [DataContract]
    public class UpdateObjectArgs
    {
        /// <summary>
        /// Both new fields are non-nullable, so every update supplies a name and a definition id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string NewName { get; set; }
        [DataMember]
        public int NewDefinitionId { get; set; }
    }
}
