namespace Melnoro.CfgFiles.Common.Wrappers.MelnoroProject
{
    /// <summary>
    /// Параметр конфигурации проекта
    /// </summary>
    public class ConfigurationParameter
    {
        private const int _defaultInt32Value = 0;

        private const bool _defaultBoolValue = false;

        /// <summary>
        /// Конструктор класса <see cref="ConfigurationParameter"/>. 
        /// </summary>
        /// <param name="name">Имя параметра.</param>
        /// <param name="type">Тип значения параметра.</param>
        /// <param name="value">Значение параметра.</param>
        public ConfigurationParameter(string name, ConfigurationTypeValue type, object value)
        {
            Name = name;
            Type = type;

            SetValue(value);
        }

        /// <summary>
        /// Метод для установки значения в параметр.
        /// </summary>
        /// <param name="value">Значение.</param>
        public void SetValue(object value)
        {
            // A value whose runtime type does not match Type is silently ignored and Value keeps
            // its previous content, which is null when this happens in the constructor.
            switch (Type)
            {
                case ConfigurationTypeValue.Bool:
                    if (value is bool)
                    {
                        Value = value;
                    }

                    break;

                case ConfigurationTypeValue.String:
                    if (value is string)
                    {
                        Value = value;
                    }

                    break;

                case ConfigurationTypeValue.Int32:
                    // A boxed long or short is not an int and is rejected, e.g. 5L leaves Value
                    // unchanged.
                    if (value is int)
                    {
                        Value = value;
                    }

                    break;
            }
        }

        /// <summary>
        /// Имя параметра.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Тип значения.
        /// </summary>
        public ConfigurationTypeValue Type { get; private set; }

        /// <summary>
        /// Значение параметра.
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Значение параметра для ConfigurationTypeValue.Int32.
        /// </summary>
        public int ValueAsInt
        {
            get
            {
                // Reading a parameter of another type returns 0 instead of throwing.
                if (Type != ConfigurationTypeValue.Int32)
                {
                    return _defaultInt32Value;
                }

                // Value may still be null if no valid int was ever set, giving 0.
                return (Value as int?) ?? _defaultInt32Value;
            }
        }

        /// <summary>
        /// Значение параметра для ConfigurationTypeValue.Bool.
        /// </summary>
        public bool ValueAsBool
        {
            get
            {
                if (Type != ConfigurationTypeValue.Bool)
                {
                    return _defaultBoolValue;
                }

                // Null Value, left by a rejected constructor argument, reads as false.
                return (Value as bool?) ?? _defaultBoolValue;
            }
        }

        /// <summary>
        /// Значение параметра для ConfigurationTypeValue.String.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                // Returns an empty string, never null, for a wrong type or an unset value.
                if (Type != ConfigurationTypeValue.String)
                {
                    return string.Empty;
                }

                return Value as string ?? string.Empty;
            }
        }
    }
}
