/*
 * Data contracts for adding objects and properties. The caller fills the input fields, and the
 * storage reports the new ids in the Out fields. CopyOuts moves those ids from a returned copy
 * back onto the caller's instance, pairing properties by their position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Grid;

namespace AddressSpaceStorage
{
    [Serializable]
    [DataContract]
    public class AddObjectArgs
    {
        [DataMember]
        public const int RootId = -1;

        [DataMember]
        public int DefinitionId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int ParentId { get; set; }
        [DataMember]
        public LinkObjectBase LinkArgs { get; set; }
        [DataMember]
        public IEnumerable<PropertyArgs> Properties { get; set; }

        /// <summary>
        /// True only when ParentId is -1, the same value as RootId.
        /// </summary>
        public bool IsRootObject { get { return ParentId == -1; } }
        [DataMember]
        public int OutId { get; set; }                  // out
        [DataMember]
        public int OutLinkId { get; set; }              // out

        /// <summary>
        /// Copies the object and link ids first, so they are set even when either property list is
        /// null. Properties are then matched by position, not by definition id. With 3 local and 2
        /// returned properties, only the first two get an OutId.
        /// </summary>
        public void CopyOuts(AddObjectArgs outObj)
        {
            OutId = outObj.OutId;
            OutLinkId = outObj.OutLinkId;

            if (Properties == null || outObj.Properties == null)
                return;

            var it1 = Properties.GetEnumerator();
            var it2 = outObj.Properties.GetEnumerator();
            // The loop ends as soon as either sequence runs out. The first MoveNext runs before
            // the second, so the local enumerator can step one item past the last pair.
            while (it1.MoveNext() && it2.MoveNext())
            {
                it1.Current.OutId = it2.Current.OutId;
            }
        }
    }

    [Serializable]
    [DataContract]
    public class PropertyArgsBase
    {
        [DataMember]
        public object Value { get; set; }
        [DataMember]
        public Quality Quality { get; set; }
        [DataMember]
        public DateTime Timestamp { get; set; }
    }

    [Serializable]
    [DataContract]
    public class UpdatePropertyArgs : PropertyArgsBase
    {
        [DataMember]
        public int PropertyTypeId { get; set; }
        [DataMember]
        public int ObjectId { get; set; }
    }

    [Serializable]
    [DataContract]
    public class PropertyArgs : PropertyArgsBase
    {
        [DataMember]
        public int PropertyDefinitionId { get; set; }

        [DataMember]
        public int OutId { get; set; }                  // out
    }

    [Serializable]
    [DataContract]
    public class AddPropertyArgs : PropertyArgs
    {
        [DataMember]
        public int ParentId { get; set; }
    }
}
