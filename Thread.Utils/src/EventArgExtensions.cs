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

        /// <summary>
        /// Событие с аргументом, вызываемое от делегата</summary>
        /// <typeparam name="TEventArgs">Аргументы события</typeparam>
        /// <param name="eventDelegate">Делегат для обработки</param>
        /// <param name="e">Событие</param>
        /// <param name="sender">Отправитель события</param>
        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> eventDelegate, TEventArgs e, Object sender)
          where TEventArgs : EventArgs
        {
            if (eventDelegate != null)
                eventDelegate(sender, e);
        }

        /// <summary>
        /// Событие с аргументом, вызываемое от делегата (отправитель первым)</summary>
        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> eventDelegate, Object sender, TEventArgs e)
          where TEventArgs : EventArgs
        {
            if (eventDelegate != null)
                eventDelegate(sender, e);
        }

        /// <summary>
        /// Обычное событие, вызываемое от делегата
        /// </summary>
        public static void Raise(this EventHandler eventDelegate, EventArgs e, Object sender)
        {
            if (eventDelegate != null)
                eventDelegate(sender, e);
        }

        /// <summary>
        /// Обычное событие, вызываемое от делегата (отправитель первым)
        /// </summary>
        public static void Raise(this EventHandler eventDelegate, Object sender, EventArgs e)
        {
            if (eventDelegate != null)
                eventDelegate(sender, e);
        }

        /// <summary>
        /// Обычное событие без аргументов (EventArgs.Empty)
        /// </summary>
        public static void Raise(this EventHandler eventDelegate, Object sender)
        {
            if (eventDelegate != null)
                eventDelegate(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Обычное событие без отправителя и аргументов (статические события)
        /// </summary>
        public static void Raise(this EventHandler eventDelegate)
        {
            if (eventDelegate != null)
                eventDelegate(null, EventArgs.Empty);
        }

        /// <summary>
        /// Событие PropertyChanged, вызываемое от делегата
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler eventDelegate, PropertyChangedEventArgs e, Object sender)
        {
            if (eventDelegate != null)
                eventDelegate(sender, e);
        }

        /// <summary>
        /// Событие PropertyChanged, вызываемое от делегата (отправитель первым)
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler eventDelegate, Object sender, PropertyChangedEventArgs e)
        {
            if (eventDelegate != null)
                eventDelegate(sender, e);
        }
    }
}
