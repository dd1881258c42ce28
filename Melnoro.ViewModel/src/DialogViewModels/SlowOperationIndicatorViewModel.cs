/*
 * Runs a boolean operation on a thread-pool task as soon as the dialog view model is built. A
 * normal return closes the dialog through NeedClose. An exception is logged and its message kept
 * for display instead.
 */
using System;
using GalaSoft.MvvmLight;
using NLog;
using Melnoro.Model.Services;
using Melnoro.Strings.Properties;
using System.Threading.Tasks;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class SlowOperationIndicatorViewModel :AutoCloseOperationViewModel
    {
        #region Fields

        private readonly Func<bool> _operation;
        private bool _operationResult;

        #endregion Fields

        #region Constructors

        public SlowOperationIndicatorViewModel(string title, Func<bool> operation)
        {
            Title = title;
            _operation = operation;

            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The result is stored before NeedClose is set, so anything reacting to
                        // the close sees the final value.
                        _operationResult = _operation.Invoke();
                        NeedClose = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetCurrentClassLogger().Error(ex);
                        // Prefers one level of inner exception for the message. A null operation
                        // fails here too and is reported the same way.
                        ErrorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                        RaisePropertyChanged("ErrorMessage");
                        RaisePropertyChanged("Failed");
                        _operationResult = false;
                        NeedClose = false;
                    }
                });
        }

        #endregion Constructors

        #region Properties

        public string Title { get; private set; }

        public bool Succeeded
        {
            // Both must hold: an operation that returns false still closes the dialog, but
            // Succeeded stays false and Failed stays false.
            get { return NeedClose && _operationResult; }
        }

        public bool Failed
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ErrorMessage);
            }
        }

        public string ErrorMessage { get; private set; }

        #endregion Properties
    }
}
