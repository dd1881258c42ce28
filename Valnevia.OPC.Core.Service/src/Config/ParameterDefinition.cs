using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Config
{
    /// <summary>
    /// Содержит информацию о параметре плагина
    /// </summary>
    [DataContract]
    public class ParameterDefinition : ParameterIdentity
    {
        /// <summary>
        /// Имя параметра. (Например, NetAddress)
        /// </summary>
        [DataMember] public string Name;

        /// <summary>
        /// Описание параметра.
        /// </summary>
        [DataMember] public string Description;

        /// <summary>
        /// Значение по умолчанию.
        /// </summary>
        [DataMember] public object DefaultValue;

        /// <summary>
        /// Тип параметра. В текущей реализации может быть IntNumber и Enum.
        /// </summary>
        [DataMember] public ParameterValueType ValueType;

        /// <summary>
        /// Набор возможных значений для параметра типа Enum.
        /// </summary>
        [DataMember] public PredefinedValue[] Values;

        /// <summary>
        /// Верхняя граница для параметра типа IntNumber.
        /// </summary>
        [DataMember] public double? MaxValue;

        /// <summary>
        /// Нижняя граница для параметра типа IntNumber.
        /// </summary>
        [DataMember] public double? MinValue;
    }
}
