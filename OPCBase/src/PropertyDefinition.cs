using System;
using System.Linq;

namespace OPCBase
{
    /// <summary>
    /// Dictionary entry for a property (a DicProperty row).
    /// </summary>
    public class PropertyDefinition : IPropertyDefinition
    {
        public PropertyDefinition(int id, string name, string description, object defaultValue, IEnumDefinition valueEnum,
            PropertyAccessRight accessRight, PropertyValueType valueType, bool editable, bool required, double maxValue,
            bool useMax, double minValue, bool useMin, PropertyVisibility visibility, bool protect)
        {
            ID = id;
            Name = name;
            Description = description;
            DefaultValue = defaultValue;
            ValueEnum = valueEnum;
            AccessRight = accessRight;
            ValueType = valueType;
            Editable = editable;
            Required = required;
            MaxValue = maxValue;
            UseMax = useMax;
            MinValue = minValue;
            UseMin = useMin;
            Visibility = visibility;
            Protected = protect;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public PropertyAccessRight AccessRight { get; private set; }

        public object DefaultValue { get; private set; }

        public PropertyValueType ValueType { get; private set; }

        public IEnumDefinition ValueEnum { get; private set; }

        public bool Editable { get; private set; }

        public bool Required { get; private set; }

        public double MaxValue { get; private set; }

        public double MinValue { get; private set; }

        public bool UseMax { get; private set; }

        public bool UseMin { get; private set; }

        public bool Protected { get; private set; }

        public PropertyVisibility Visibility { get; private set; }

        /// <summary>
        /// A value is accepted when it converts to the value type, lies within the limits that are
        /// in use and, for an enumeration with values, is one of its values.
        /// </summary>
        public bool CheckValue(object value)
        {
            if (value == null)
                return false;
            try
            {
                var type = Utils.GetValueType(ValueType);
                if (type != null && type != typeof(byte[]) && !type.IsInstanceOfType(value))
                    Convert.ChangeType(value, type);
                if ((UseMax || UseMin) && !(value is string) && !(value is byte[]))
                {
                    double number = Convert.ToDouble(value);
                    if (UseMax && number > MaxValue)
                        return false;
                    if (UseMin && number < MinValue)
                        return false;
                }
                if (ValueEnum != null && ValueEnum.Values.Count > 0 && !(value is string) && !(value is byte[]))
                {
                    int number = Convert.ToInt32(value);
                    return ValueEnum.Values.Any(v => v.OPCValue == number);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
