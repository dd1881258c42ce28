/*
 * Nested in PropertyDefinition, a mutable record of a base property's ID, name, type, value type
 * and value category, with no behaviour of its own.
 */
using System;

namespace Grid
{
    public partial class PropertyDefinition
    {
        public class BasePropertyDefinition
        {
            public int ID {get; set;}
            public string Name { get; set; }
            public PropertyType Type { get; set; }
            public PropertyValueType ValueType { get; set; }
            public PropertyValueCategory ValueCategory { get; set; }
        }
    }
}
