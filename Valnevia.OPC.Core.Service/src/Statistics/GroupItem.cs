/*
 * Extends GroupItemValue with a name. The full constructor passes the id and value to the base
 * constructor and then sets Name.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Statistics
{
    [DataContract]
    public class GroupItem : GroupItemValue
    {
        [DataMember] public string Name;

        public GroupItem()
        { }

        public GroupItem(int id, string name, Object value)
            : base(id, value)
        {
            this.Name = name;
        }
    }
}
