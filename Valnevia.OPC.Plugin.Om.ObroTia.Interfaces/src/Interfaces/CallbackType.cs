namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    /// <summary>
    /// Says whether a CallbackData entry describes a property or an object.
    /// </summary>
    public enum CallbackType
    {
        /// <summary>
        /// Zero by default, so an uninitialised CallbackData counts as a property.
        /// </summary>
        ctProperty,             // Обработка значений свойства
        ctObject                // Обработка объекта
    }
}
