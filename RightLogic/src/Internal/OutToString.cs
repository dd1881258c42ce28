/*
 * Formats objects and properties as text labels: an object becomes "[id / definition id] name - ",
 * and a property becomes its owner's label plus "[id] definition-name - ".
 */
using System;
using Grid;

namespace RightLogic.Internal
{
    internal static class OutToString
    {
        public static string Property(IPropertyBase prop)
        {
            // A null owner gives an empty object label, so only a leading space and the property
            // prefix remain.
            return prop == null ? "" : Object(prop.Owner) + " " + PrefixProperty(prop);
        }
        public static string Object(IObjectBase obj)
        {
            return obj == null ? "" : ObjectID(obj) + " " + obj.Name + " - ";
        }


        static string PrefixProperty(IPropertyBase prop)
        {
            return "[" + prop.Id.ToString() + "] " + prop.Definition.Name + " - ";
        }
        static string ObjectID(IObjectBase obj)
        {
            return "[" + obj.Id.ToString() + " / " + DefinitionID(obj.Definition) + "]";
        }
        static string DefinitionID(IObjectDefinition def)
        {
            // A null definition prints as -1 instead of being dereferenced.
            return def == null ? "-1" : def.ID.ToString();
        }
    }
}
