/*
 * Shows the progress of a ServiceBase run in a self-closing dialog. The constructor subscribes to
 * the service's StateChanged and Completed events and then starts Run on a thread-pool task. Later
 * state changes are mirrored into Status, Progress and Failed. On completion the dialog closes
 * when the service succeeded, or also on failure if closeOnFail was requested. Cleanup stops the
 * service.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Melnoro.Model.Services;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class ServiceWorkProgressViewModel : AutoCloseOperationViewModel
    {
        private readonly ServiceBase _service;

        private string _status;

        private double _progress;

        private bool _failed;

        private bool _completed;

        private readonly bool _closeOnFail;

        public ServiceWorkProgressViewModel(string title,
                                            string itemName,
                                            ServiceBase service,
                                            bool closeOnFail = false)
        {
            // itemName is not checked; a null or empty one just hides the item name through
            // ViewItemName.
            if (title == null)
            {
                throw new ArgumentNullException("title");
            }

            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            Title = title;
            ItemName = itemName;
            _service = service;
            _service.StateChanged += OnStateChanged;
            _service.Completed += OnCompleted;
            _status = Resources.PrepairingModel;
            _completed = false;
            _closeOnFail = closeOnFail;

            // Handlers are attached above before the task starts, so no early event is lost.
            // Exceptions from Run are logged and swallowed here.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        _service.Run();
                    }
                    catch (Exception exception)
                    {
                        LogManager.GetCurrentClassLogger().Error(exception);
                    }
                });
        }

        public override void Cleanup()
        {
            // Прерывание сервиса, если task, например, занят обращением к КП.
            _service.Stop();
            base.Cleanup();
        }

        public string Title { get; private set; }

        public string ItemName { get; private set; }

        public bool ViewItemName
        {
            get { return !String.IsNullOrEmpty(ItemName); }
        }

        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string ErrorMessage
        {
            // Read live from the service; change notifications for it are raised only in
            // OnCompleted.
            get { return _service.ErrorMessage; }
        }

        public bool HasErrorMessage
        {
            get { return !string.IsNullOrWhiteSpace(ErrorMessage); }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress == value)
                {
                    return;
                }

                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        /// <summary>
        /// Auto-property without change notification; HasTextProgress is derived from it.
        /// </summary>
        public virtual string TextProgress { get; set; }

        public bool HasTextProgress
        {
            get { return !String.IsNullOrWhiteSpace(TextProgress); }
        }

        public bool Failed
        {
            get
            {
                return _failed;
            }
            set
            {
                if (_failed == value)
                {
                    return;
                }

                _failed = value;
                RaisePropertyChanged(() => Failed);
            }
        }

        public bool Completed
        {
            get
            {
                return _completed;
            }
            set
            {
                if (_completed == value)
                {
                    return;
                }

                _completed = value;
                RaisePropertyChanged(() => Completed);
            }
        }

        public void StopService()
        {
            if (_service == null)
            {
                return;
            }

            _service.Stop();
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            Completed = true;
            // The failure flag is taken from the service's final success state.
            Failed = !_service.Succeded;
            RaisePropertyChanged(() => ErrorMessage);
            RaisePropertyChanged(() => HasErrorMessage);
            // On failure with closeOnFail false, the dialog stays open showing Failed and the
            // error message.
            if (_service.Succeded || _closeOnFail)
            {
                NeedClose = true;
            }
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            Status = _service.State;
            Progress = _service.Progress;
            Failed = !_service.Succeded;
        }
    }
}
