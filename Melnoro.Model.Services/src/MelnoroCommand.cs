/*
 * Wraps MvvmLight's RelayCommand and RelayCommand<T> so that an exception from the execute
 * delegate is logged and then thrown on to the caller. The entry goes to the logger named Error
 * and is tagged with the command type and the delegate's module and method name. The delegate is
 * kept in _action only to supply those names.
 */
using System;
using GalaSoft.MvvmLight.Command;

namespace Melnoro.Model.Services
{
    public class MelnoroCommand : RelayCommand
    {
        public MelnoroCommand(Action execute)
            : base(execute)
        {
            _action = execute;

        }

        public MelnoroCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute)
        {
            _action = execute;
        }

        public override void Execute(object parameter)
        {
            try
            {
                base.Execute(parameter);
            }
            catch (Exception ex)
            {
                    HandleException(ex);
            }
        }

        private void HandleException(Exception ex)
        {
            // Null-conditional access lets logging proceed even without method info. The exception
            // still propagates after it is logged.
            string module = _action?.Method?.Module?.Name;
            string template = _action?.Method?.Name;

            NLog.Logger currentLogger = NLog.LogManager.GetLogger("Error");
            var message = GetFullMessage(ex);
            currentLogger.Error(ErrorLogTemplate, GetType().Name, module, template, ex?.Message, ex?.StackTrace);

            throw ex;
        }

        /// <summary>
        /// Walks InnerException recursively. Message A wrapping message B gives A, a line break,
        /// then " --&gt; B".
        /// </summary>
        public string GetFullMessage(Exception ex)
        {
            if (ex.InnerException != null)
                return ex.Message + "\r\n --> " + GetFullMessage(ex.InnerException);
            return ex.Message;
        }

        private const string ErrorLogTemplate = "{0}: {1} ({2}): \r\nException:{3}\r\nStackTrace:{4}";
        private readonly Action _action;
    }
    public class MelnoroCommand<T> : RelayCommand<T>
    {
        public MelnoroCommand(Action<T> execute)
            : base(execute)
        {
            _action = execute;

        }

        public MelnoroCommand(Action<T> execute, Func<T, bool> canExecute) : base(execute, canExecute)
        {
            _action = execute;
        }

        public override void Execute(object parameter)
        {
            try
            {
                base.Execute(parameter);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private void HandleException(Exception ex)
        {
            string module = _action?.Method?.Module?.Name;
            string template = _action?.Method?.Name;

            NLog.Logger currentLogger = NLog.LogManager.GetLogger("Error");
            // Unlike the non-generic class, this template logs only the stack trace, not the
            // exception message.
            currentLogger.Error(ErrorLogTemplate, GetType().Name, module, template, ex?.StackTrace);

            throw ex;
        }

        private const string ErrorLogTemplate = "{0}: {1} ({2}): {3}";
        private readonly Action<T> _action;
    }
}
