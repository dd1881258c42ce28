using System;
using System.ComponentModel;
using System.Runtime;
using System.Threading;
using System.Windows.Threading;

namespace Thread.Utils
{
    /// <summary>
    /// Helpers that take the event field by ref and read it once. A handler removed after that read
    /// is still called for this event.
    /// </summary>
    public static class EventArgExtensions
    {
        /// <summary>
        /// Событие с аргументом</summary>
        /// <typeparam name="TEventArgs">Аргументы события</typeparam>
        /// <param name="e">Событие</param>
        /// <param name="sender">Отправитель события</param>
        /// <param name="eventDelegate">Делегат для обработки</param>
        public static void Raise<TEventArgs>(this TEventArgs e, Object sender, ref EventHandler<TEventArgs> eventDelegate)
          where TEventArgs : EventArgs
        {
            // CompareExchange with null and null never changes the field. It is an atomic, fenced
            // read, so the null check and the call use the same delegate.
            var handler = Interlocked.CompareExchange(ref eventDelegate, null, null);
            if (handler != null)
                handler(sender, e);
        }
        /// <summary>
        /// Обычное событие
        /// </summary>
        /// <param name="e">Событие</param>
        /// <param name="sender">Отправитель события</param>
        /// <param name="eventDelegate">Делегат для обработки</param>
        public static void Raise(this EventArgs e, Object sender, ref EventHandler eventDelegate)
        {
            // Same single read as the generic overload.
            var handler = Interlocked.CompareExchange(ref eventDelegate, null, null);

            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Событие PropertyChanged
        /// </summary>
        /// <param name="e">Событие</param>
        /// <param name="sender">Отправитель события</param>
        /// <param name="eventDelegate">Делегат для обработки</param>
        public static void Raise(this PropertyChangedEventArgs e, Object sender, ref PropertyChangedEventHandler eventDelegate)
        {
            // Same single read as the generic overload.
            var handler = Interlocked.CompareExchange(ref eventDelegate, null, null);

            if (handler != null)
                handler(sender, e);
        }
    }
}
