using System;
using System.Runtime.Serialization;

namespace AddressSpaceStorage
{
    /// <summary>
    /// Carries the id of a single property to remove.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RemovePropertyArgs
    {
        [DataMember]
        public int IdProperty { get; set; }
    }
}
