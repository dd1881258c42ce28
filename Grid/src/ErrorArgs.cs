/*
 * Event arguments that carry an exception, a context string and the local time they were created,
 * and format them as text.
 */
using System;

namespace Grid
{
    public class ErrorArgs : EventArgs
    {
        private readonly Exception _exception;
        private readonly string _context;
        private readonly DateTime _dateTime;

        public Exception Exception { get { return _exception; } }

        public string Context { get { return _context; } }

        public DateTime DateTime { get { return _dateTime; } }

        /// <summary>
        /// Uses only the top-level message, so a null Exception makes this throw.
        /// </summary>
        public string Text { get { return DateTime + " " + Context + ": " + Exception.Message; } }

        public ErrorArgs(Exception exception, string context)
        {
            _exception = exception;
            _context = context;
            _dateTime = DateTime.Now;
        }

        /// <summary>
        /// Для сериализации.
        /// </summary>
        protected ErrorArgs() {}

        /// <summary>
        /// This hides Object.ToString rather than overriding it, so a call through an object or
        /// EventArgs reference returns the base result.
        /// </summary>
        public new string ToString()
        {
            return "[" + Context + "] " + DateTime + " " + Exception.Message + ": \n" + Exception.ExceptionAsText();
        }
    }
}
