/*
 * Describes a kind of object: its type and user id, the numeric bounds MinNum and MaxNum, the
 * property definitions it carries, and which definitions can be its parents and children in the
 * tree.
 */
using System.Collections.Generic;

namespace OPCBase
{
    public interface IObjectDefinition
    {
        int ID { get; }
        ObjectType Type { get; }
        string Name { get; }
        string PrintName { get; }
        int UserID { get; }
        int MaxNum { get; }
        int MinNum { get; }
        IList<IPropertyDefinition> Properties { get; }
        IEnumerable<IObjectDefinition> Parents { get; }
        IEnumerable<IObjectDefinition> Children { get; }
    }
}
