/*
 * Pairs an item id with a value. GroupValues carries arrays of these, and GroupItem adds a name to
 * it.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class GroupItemValue
    {
        [DataMember] public int Id;

        [DataMember] public Object Value;

        public GroupItemValue()
        { }

        public GroupItemValue(int id, Object value)
        {
            this.Id = id;
            this.Value = value;
        }
    }
}
