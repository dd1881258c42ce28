/*
 * Row view model for one IuOutputDTU remote-control output in the IU outputs grid. It exposes two
 * selectable source outputs, one used for switching off and one for switching on, plus address
 * cells and the IOA of the command. TurnOnOffCommand drives the control flow: confirmation,
 * service preparation on the controller through CheckServices in a modal progress dialog, an
 * enable-or-disable choice, then a command-line command pushed to the command manager.
 * OnPrepareCurrentDataCompleted reports the outcome by inspecting the command's standard output.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Grid;
using Grid.Commands;
using GalaSoft.MvvmLight.CommandWpf;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.Features;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.Update;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.Utils;
using Expression = System.Linq.Expressions.Expression;
using ICommand = System.Windows.Input.ICommand;
using IP = Grid.IPropertyBase;
using Melnoro.Strings.Properties;
using Melnoro.IKPBasis.KP;
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    public sealed class IuOutputTu3ViewModel : BaseInputViewModel
    {
        /// <summary>
        /// The base Input cast to IuOutputDTU; the members that read _input assume Input is of that
        /// type.
        /// </summary>
        private readonly IuOutputDTU _input;
        private ICommand _clearSelectedInputCommand;
        private ICommand _clearSelectedInput2Command;
        private ICommand _turnOnOffCommand;
        private IP[] _addressPu;
        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManager _commandManager;

        public IuOutputTu3ViewModel (InputOutput input, CurrentMeteringsMainViewModel currentMeterings, IAddressSpace addressSpace, ICommandManager commandManager)
            : base (input, currentMeterings)
        {
            _addressSpace = addressSpace;
            _commandManager = commandManager;
            _input = Input as IuOutputDTU;
        }

        /// <summary>
        /// Also notifies MeasurementID and IoaCommand so those cells refresh together with the
        /// activity change.
        /// </summary>
        public override bool Activity
        {
            get { return Input.Activity; }
            set
            {
                Input.Activity = value;
                RaisePropertyChanged(() => Activity);
                RaisePropertyChanged(() => MeasurementID);
                RaisePropertyChanged(()=>IoaCommand);
            }
        }

        #region Свойства

        /// <summary>
        /// SourceOff and SourceOn are both built from the same _input.Source; each read returns a
        /// new copied collection, or null when Source is null.
        /// </summary>
        public ObservableCollection<IuOutputTU> SourceOff
        {
            get
            {
                var source = _input.Source;
                return source != null ? new ObservableCollection<IuOutputTU>(source) : null;
            }
        }
        public ObservableCollection<IuOutputTU> SourceOn
        {
            get
            {
                var source = _input.Source;
                return source != null ? new ObservableCollection<IuOutputTU>(source) : null;
            }
        }

        public string SelectedInputOffName { get { return SelectedInputOff != null ? SelectedInputOff.Name : string.Empty; } }
        public string SelectedInputOnName { get { return SelectedInputOn != null ? SelectedInputOn.Name : string.Empty; } }

        /// <summary>
        /// Setting the current value does nothing; otherwise both selections and their names are
        /// notified, not just this one, and OnUpdateProperties runs afterwards.
        /// </summary>
        public IuOutputTU SelectedInputOff
        {
            get { return _input.SourceOff; }
            set
            {
                if (value == _input.SourceOff)
                    return;
                _input.SourceOff = value;
                RaisePropertyChanged(() => SelectedInputOff);
                RaisePropertyChanged(() => SelectedInputOffName);

                RaisePropertyChanged(() => SelectedInputOn);
                RaisePropertyChanged(() => SelectedInputOnName);

                OnUpdateProperties();
            }
        }

        public IuOutputTU SelectedInputOn
        {
            get { return _input.SourceOn; }
            set
            {
                if (value == _input.SourceOn)
                    return;
                _input.SourceOn = value;
                RaisePropertyChanged(() => SelectedInputOn);
                RaisePropertyChanged(() => SelectedInputOnName);

                RaisePropertyChanged(() => SelectedInputOff);
                RaisePropertyChanged(() => SelectedInputOffName);

                OnUpdateProperties();
            }
        } 

        #endregion

        /// <summary>
        /// Commands are created on first read and cached, so every binding receives the same
        /// instance.
        /// </summary>
        public ICommand ClearSelectedInputCommand
        {
            get
            {
                return _clearSelectedInputCommand ??
                   (_clearSelectedInputCommand = new MelnoroCommand(() => ClearSelectedInput()));
            }
        }

        public ICommand ClearSelectedInput2Command
        {
            get { return _clearSelectedInput2Command ?? (_clearSelectedInput2Command = new MelnoroCommand(() => ClearSelectedInput2())); }
        }

        public ICommand TurnOnOffCommand
        {
            // Enabled only while Activity is true.
            get { return _turnOnOffCommand ?? (_turnOnOffCommand = new MelnoroCommand(TurnOnOffAction, CanTurnOnOffAction)); }
        }

        /// <summary>
        /// Chooses reserve or main controller by which one is selected in the controllers list,
        /// prepares the service on it in a modal progress dialog whose OK button acts as cancel,
        /// and returns false on cancel or failed preparation; the failure case also shows an error.
        /// </summary>
        private bool CheckServices()
        {
            Controller controller = Input.Controller;

            string preparerTitle = string.Format(Resources.PreparingControllerTitle, controller.Name);
            KP_HotReserveType hotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            string connectionString = controller.Agent.GetConnectionString(hotReserveType == KP_HotReserveType.Reserve, true, true);
            PrepareType prepareType = PrepareType.PrepareMelnoroService;
            var preparer = new Preparer(Input.Controller.Agent, ServiceLocator.Current, hotReserveType, prepareType);

            var progressViewModel = new ServiceWorkProgressViewModel(preparerTitle, connectionString, preparer, false);
            var dialogResult = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, progressViewModel, progressViewModel.Title, MessageBoxButton.OK, new Dialogs.Config
            {
                AutoClosePropertyName = progressViewModel.AutoClosePropertyName,
                ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                UseButtonOkAsCancel = true
            });
            // Cleanup runs whatever the dialog result, before that result and preparer.Succeded
            // are checked.
            progressViewModel.Cleanup();

            // если выполней отмена
            if (dialogResult == MessageBoxResult.Cancel)
                return false;

            if (!preparer.Succeded)
            {
                DialogServiceExtentions.ShowError(Resources.FailedPrepareDeviceForExecutingTelecontrolCommand);
                return false;
            }
            return true;
        }

        private bool CanTurnOnOffAction()
        {
            return Activity;
        }

        /// <summary>
        /// Order matters: confirmation first, then service preparation (aborting if it fails), then
        /// the choice: Yes switches on using SelectedInputOn, No switches off using
        /// SelectedInputOff, Cancel aborts.
        /// </summary>
        private void TurnOnOffAction()
        {
            MessageBoxResult dlgResult = DialogServiceExtentions.MessageBox(
                Resources.QuestionAreYouSureYouWantToUseRemoteControl,
                string.Empty,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (dlgResult != MessageBoxResult.Yes)
                return;

            if (!CheckServices())
                return;

            dlgResult = DialogServiceExtentions.MessageBox(
                            Resources.QuestionEnableTelecontrol,
                            string.Empty,
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question);

            if (dlgResult == MessageBoxResult.Cancel)
                return;

            bool turnOn = dlgResult == MessageBoxResult.Yes;
            Device parent = _input.Parent as Device;

            // Built from the parent device, the chosen source output, the current user's name and
            // the machine name; its ToString form becomes the command line's parameter text.
            TelecontrolCommand commandLineParameters = new TelecontrolCommand(parent, (turnOn?SelectedInputOn:SelectedInputOff), true,
                ServiceLocator.Current.GetInstance<IAccessLevel>().CurrentUser.Username, Environment.MachineName);
            string telecontrolParameters = commandLineParameters.ToString();
            IObjectCommand command = CommandFactory.CreateCommandLineCommand(_addressSpace, Input.Controller.Agent.Object, true, false, telecontrolParameters);
            // The completion handler is attached before the command is pushed, so the result is
            // reported even if it completes right away.
            command.Completed += OnPrepareCurrentDataCompleted;
            KP_HotReserveType hotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(Input.Controller.Agent)
                                               ? KP_HotReserveType.Reserve
                                               : KP_HotReserveType.MainController;
            // The hot-reserve choice is applied only when the manager is the concrete
            // CommandManager; any other ICommandManager receives the command without it.
            var commandManager = _commandManager as CommandManager;
            if(commandManager!=null)
                commandManager.SetHotReserveType(hotReserveType);
            _commandManager.PushCommand(command);
        }

        public IP PeriodMeasure { get { return _input.Properties.PeriodMeasure; } }

        private void ClearSelectedInput()
        {
            SelectedInputOff = null;
        }

        private void ClearSelectedInput2()
        {
            SelectedInputOn = null;
        }

        /// <summary>
        /// Shows nothing if the command did not succeed or its stdout is empty; otherwise success
        /// is decided only by whether stdout contains "Result=OK".
        /// </summary>
        private void OnPrepareCurrentDataCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result != CommandResult.Successed)
                return;

            string command = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);
            if (string.IsNullOrWhiteSpace(command))
                return;
            if(command.Contains("Result=OK"))
                DialogServiceExtentions.MessageBox(Resources.CommandCompleted, string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
                DialogServiceExtentions.MessageBox(Resources.CommandFailed, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #region Adress
        /// <summary>
        /// Rebuilds the cached address cells from the input and notifies the grid.
        /// </summary>
        public override void UpdateColumn()
        {
            _addressPu = Input.AddressArray();

            RaisePropertyChanged(() => AddressPu);
        }

        /// <summary>
        /// Filled on first read; later reads return the cached array until UpdateColumn runs again.
        /// </summary>
        public IP[] AddressPu
        {
            get
            {
                if (_addressPu == null) UpdateColumn();

                return _addressPu;
            }
        }
        public IP IoaCommand
        {
            // Read through Input.CommandTu on every access, so it is never cached here.
            get{ return Input.CommandTu.SourceProperty; }
        } 
        #endregion
    }
}
