/*
 * Runs a firmware upgrade of one controller from a file and mirrors its progress into a
 * self-closing dialog. The constructor checks its reference arguments and builds a FirmwareUpdater
 * for the controller, hot-reserve type and file. It subscribes to the updater's events and only
 * then calls MainStart. State events copy status, failure flag and progress. Completion closes the
 * dialog only when the updater did not fail. Cleanup stops the updater.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Update;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.DialogViewModels
{
    using IKPBasis.KP;
    using System.IO;

    public class UpgradeFirmwareViewModel : AutoCloseOperationViewModel
    {
        #region Fields

        private readonly Controller _controller;
        private readonly string _firmwarePath;
        private string _status;
        private bool _failed;
        private readonly FirmwareUpdater _firmwareUpdater;
        private double _progress;
        private string _text_progress;
        #endregion

        #region Constructors

        public UpgradeFirmwareViewModel(Controller controller, string firmwarePath, IServiceLocator services, KP_HotReserveType hotReserveType)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }


            if (services == null)
            {
                throw new ArgumentNullException("services");
            }

            if (firmwarePath == null)
            {
                throw new ArgumentNullException("firmwarePath");
            }

            _status = Resources.FirmwareUpgradePreparing;
            _controller = controller;
            _firmwarePath = firmwarePath;

            _firmwareUpdater = new FirmwareUpdater(_controller, services, hotReserveType, _firmwarePath);
            // Subscribed before MainStart so events raised while starting still reach the
            // handlers.
            _firmwareUpdater.StateChanged += OnUpdateStateChanged;
            _firmwareUpdater.Completed += OnUpdatingCompleted;

            _firmwareUpdater.MainStart();
        }
        #endregion

        #region Properties
        public bool IsCancelled { get { return _firmwareUpdater != null && _firmwareUpdater.IsCancelled; } }

        public override void Cleanup()
        {
            _firmwareUpdater.Stop();
            base.Cleanup();
        }

        public string Title
        {
            // Only the file name part of the firmware path appears in the title.
            get { return string.Format(Resources.UpgradeFirmwareTitle,  Path.GetFileName(_firmwarePath)); }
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
            get
            {
                return "";
            }
        }

        public bool HasErrorMessage
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ErrorMessage);
            }
        }

        public TypeUpdate TypeFirmwareFile { get { return _firmwareUpdater.TypeFirmwareFile; } }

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

        public string TextProgress
        {
            get
            {
                return _text_progress;
            }
            set
            {
                if (_text_progress == value)
                {
                    return;
                }

                _text_progress = value;
                RaisePropertyChanged(() => TextProgress);
                // HasTextProgress depends on TextProgress, so it is re-announced with it.
                RaisePropertyChanged(() => HasTextProgress);
            }
        }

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
        #endregion

        #region Methods

        /// <summary>
        /// Copies every displayed value from the updater carried in the event args.
        /// </summary>
        private void OnUpdateStateChanged(object sender, FirmwareUpdaterEventArgs e)
        {
            Status = e.Updater.Status;
            Failed = e.Updater.Failed;
            Progress = e.Updater.Progress;
            TextProgress = e.Updater.TextProgress;
        }

        private void OnUpdatingCompleted(object sender, FirmwareUpdaterEventArgs e)
        {
            // On failure nothing changes here; the dialog stays open with the failure state set by
            // the last state event.
            if (!e.Updater.Failed)
            {
                NeedClose = true;
                return;
            }
        }
        #endregion

    }
}
