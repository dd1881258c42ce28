namespace OPCBase
{
    /// <summary>
    /// Dictionary entry for a property. ValueType decides how Utils converts its stored text.
    /// </summary>
    public interface IPropertyDefinition
    {
        int ID { get; }
        string Name { get; }
        string Description { get; }
        PropertyAccessRight AccessRight { get; }
        object DefaultValue { get; } // значение по умолчанию
        PropertyValueType ValueType { get; }

        IEnumDefinition ValueEnum { get; } // определён, если ValueType = PropertyValueType.Enum

        bool Editable { get; }
        bool Required { get; }

        /// <summary>
        /// Limits are doubles for every numeric ValueType, including UI4 and Currency.
        /// </summary>
        double MaxValue { get; } // для числовых значений. использование значения конролируется UseMax
        double MinValue { get; } // для числовых значений. использование значения конролируется UseMin
        bool UseMax { get; }
        bool UseMin { get; }

        // собственно "картинка"
        // это фактически все перечисление из Спецификации 2.16.1, Приложение В, где представлена структура справочника параметров
        bool Protected { get; }
        PropertyVisibility Visibility { get; }

        bool CheckValue(object value);
    }
}
