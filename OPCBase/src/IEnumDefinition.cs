/*
 * Named enumeration with an id, whose values are an ordered list of IEnumValue entries.
 */
using System.Collections.Generic;

namespace OPCBase
{
    public interface IEnumDefinition
    {
        int ID { get; }
        string Name { get; }
        IList<IEnumValue> Values { get; }
    }
}
