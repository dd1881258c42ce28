/*
 * Nested in PropertyDefinition, an immutable record that links a property value category to its
 * name and to the value type carried by values of that category.
 */
using System;

namespace Grid
{
    public partial class PropertyDefinition
    {
        public class PropertyCategory
        {
            private readonly PropertyValueCategory FID;
            private readonly string FName;
            /// <summary>
            /// Set once in the constructor; nothing here checks it against the ValueType of
            /// properties that use this category.
            /// </summary>
            private readonly PropertyValueType FValueType;

            public PropertyCategory(PropertyValueCategory id, string name, PropertyValueType valueType)
            {
                FID = id;
                FName = name;
                FValueType = valueType;
            }

            public PropertyValueCategory ID
            {
                get
                {
                    return FID;
                }
            }
            public string Name
            {
                get
                {
                    return FName;
                }
            }
            public PropertyValueType ValueType
            {
                get
                {
                    return FValueType;
                }
            }
        }
    }
}
