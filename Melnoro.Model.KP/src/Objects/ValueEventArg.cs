namespace Melnoro.Model.KP.Objects
{
    using System;

    /// <summary>
    /// Аргументы для события изменения свойства.
    /// </summary>
    public class ValueEventArg : EventArgs
    {
        /// <summary>
        /// Создать экземпляр класса <see cref="ValueEventArg"/>.
        /// </summary>
        /// <param name="oldValue">Старое значение.</param>
        /// <param name="newValue">Новое значение.</param>
        public ValueEventArg(object oldValue, object newValue)
        {
            // Both values are boxed objects, so receivers must cast them to the type they expect.
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Старое значение.
        /// </summary>
        public object OldValue { get; private set; }

        /// <summary>
        /// Новое значение.
        /// </summary>
        public object NewValue { get; private set; }
    }
}
