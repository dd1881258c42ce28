namespace Melnoro.Model.KP.Objects.Properties
{
    /// <summary>
    /// Методы расширения для параметра.
    /// </summary>
    public static class ParameterExtensions
    {
        /// <summary>
        /// Получить значение параметра.
        /// </summary>
        /// <typeparam name="T">Тип получаемого параметра.</typeparam>
        /// <param name="parameter">Входящий пареметр.</param>
        /// <param name="defaultValue">Значение по умолчанию.</param>
        /// <returns>Значение параметра заданного типа.</returns>
        public static T Get<T>(this Parameter parameter, T defaultValue = default(T))
        {
            // A missing parameter (for example, one the agent does not define) yields the default
            // instead of throwing.
            if (parameter == null)
                return defaultValue;

            return parameter.GetTypedValue(defaultValue);
        }

        /// <summary>
        /// Задать значение для парамерта.
        /// </summary>
        /// <param name="parameter">Параметр.</param>
        /// <param name="value">Задаваемое значение.</param>
        public static void Set(this Parameter parameter, object value)
        {
            // Setting a missing parameter is silently ignored and the problem flag is discarded.
            if (parameter == null)
                return;

            parameter.SetValue(value);
        }
    }
}
