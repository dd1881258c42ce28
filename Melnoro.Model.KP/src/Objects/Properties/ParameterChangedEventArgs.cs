namespace Melnoro.Model.KP.Objects.Properties
{
    using System;

    /// <summary>
    /// Аргументы события изменения параметра.
    /// </summary>
    public class ParameterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Создать экземпляр класса <see cref="ParameterChangedEventArgs"/>.
        /// </summary>
        /// <param name="property">Свойство параметра.</param>
        public ParameterChangedEventArgs(Parameter property)
        {
            // Carries the wrapper parameter rather than the underlying Grid property.
            Property = property;
        }

        /// <summary>
        /// Источник события.
        /// </summary>
        public Parameter Property { get; }
    }
}
