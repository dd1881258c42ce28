/*
 * Result records pair an object id, plus a property type id for properties, with an int Result
 * code. UpdateResult names numbered outcomes, with Success as 0.
 */
using System;
using System.Runtime.Serialization;

namespace AddressSpaceStorage
{
    [Serializable]
    [DataContract]
    public struct UpdateObjectResult
    {
        [DataMember]
        public int ObjectId;
        [DataMember]
        public int Result;
    }

    [Serializable]
    [DataContract]
    public struct UpdatePropertyResult
    {
        [DataMember]
        public int PropertyTypeId;
        [DataMember]
        public int ObjectId;
        [DataMember]
        public int Result;
    }

    public enum UpdateResult
    {
        Success = 0,
        ObjectNotFound = 1,
        PropertyNotFound = 2,
        Fail = 3,
        InvalidValue = 4,
        ValueOutOfRange = 5,
        ValueTooLong = 6,
        ValueTooShort = 7,
        WriteProtected = 8
    }
}
