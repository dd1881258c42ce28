/*
 * Wraps one telecontrol output model as a grid row, exposing its activity, command and timing
 * properties, its group mask and eight per-channel inversion flags. Every PropertyChanged from the
 * model re-raises the inversion and mask properties, and UpdateColumn re-raises the inversion
 * flags after the base refresh. The on/off command runs as a chain: two confirmations, then a
 * modal preparation of the controller's services in CheckServices, then a command-line command
 * pushed to the command manager. OnPrepareCurrentDataCompleted reports that command's outcome. The
 * main or reserve controller is chosen from the controllers list both when preparing and when
 * sending.
 */
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Input;

    using Dialogs;

    using Grid;
    using Grid.Commands;

    using CommonServiceLocator;

    using Melnoro.CfgFiles;
    using Melnoro.IKPBasis.KP;
    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Task.TM.Modules;
    using Melnoro.Model.Services;
    using Melnoro.Model.Services.AccessLevel;
    using Melnoro.Model.Services.Commands;
    using Melnoro.Model.Services.Update;
    using Melnoro.Strings.Properties;
    using Melnoro.ViewModel.DialogViewModels;
    using Melnoro.ViewModel.Main;
    using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
    using Melnoro.ViewModel.Utils;
    #endregion

    public sealed class ModOutputTuViewModel : BaseInputWithCenterAOIViewModel
    {
        #region Fields

        private ICommand _turnOnOffCommand;

        private readonly IAddressSpace _addressSpace;

        private readonly ICommandManager _commandManager;

        /// <summary>
        /// The model cast to ModOutputTU, or null for any other model type; NameDTU checks for that
        /// null.
        /// </summary>
        private readonly ModOutputTU _input;

        #endregion

        #region Constructors

        public ModOutputTuViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings,
            IAddressSpace addressSpace, ICommandManager commandManager)
            : base(input, currentMeterings)
        {
            _addressSpace = addressSpace;
            _commandManager = commandManager;
            _input = Input as ModOutputTU;

            // Forwards every model change to the bound inversion and mask properties through
            // _input_PropertyChanged.
            Input.PropertyChanged += _input_PropertyChanged;
        }

        #endregion

        #region IModInput Members
       

        public OIDNumeric OidNumeric => OIDNumeric.FromToi(Toi);

        public string NameDTU => _input != null ? (_input.DTU != null ? _input.DTU.Name : string.Empty) : string.Empty;

        #endregion

        #region IModOutputTuViewModel Members

        /// <summary>
        /// Setting activity also re-raises MeasurementID and IoaCommand so their bound cells reread
        /// them, and it gates TurnOnOffCommand through CanTurnOnOffAction.
        /// </summary>
        public override bool Activity
        {
            set
            {
                Input.Activity = value;
                RaisePropertyChanged(() => Activity);
                RaisePropertyChanged(() => MeasurementID);
                RaisePropertyChanged(() => IoaCommand);
            }
            get { return Input.Activity; }
        }

        /// <summary>
        /// The IOA cell of the telecontrol command, taken from the source property of the model's
        /// CommandTu.
        /// </summary>
        public IPropertyBase IoaCommand
        {
            get { return Input.CommandTu.SourceProperty; }
        }

        public IPropertyBase PeriodMeasure
        {
            get { return Input.Properties.PeriodMeasure; }
        }
        public IPropertyBase PriorityQueue
        {
            get { return Input.Properties.PriorityQueue; }
        }

        /// <summary>
        /// Setting the mask also refreshes its text form in SelectedMaskGroups and calls
        /// OnUpdateProperties.
        /// </summary>
        public uint MaskGroups
        {
            get { return Input.MaskGroups; }
            set
            {
                Input.MaskGroups = value;
                RaisePropertyChanged(() => MaskGroups);
                RaisePropertyChanged(() => SelectedMaskGroups);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Joins the indexes of the true entries from ArrayToMaskGroups with commas, so the entries
        /// true, false, true give "0, 2". Only the low byte of MaskGroups decides the empty case:
        /// any value whose low 8 bits are zero, such as 0 or 256, shows the no-centers text.
        /// </summary>
        public string SelectedMaskGroups
        {
            get
            {
                var groups = string.Empty;
                var maskGroups = MasksCenters.ArrayToMaskGroups(MaskGroups);
                for (var i = 0; i < maskGroups.Count(); i++)
                {
                    if (maskGroups.ElementAt(i))
                        groups = string.IsNullOrEmpty(groups) ? i.ToString() : string.Format(groups + ", " + i);
                }
                return (byte)MaskGroups == 0 ? Resources.CentersDoesNotSelected : groups;
            }
        }
        public IPropertyBase HoldTime
        {
            get { return Input.Properties.HoldTime; }
        }

        public IPropertyBase PauseBetweenAttempts
        {
            get { return Input.Properties.PauseBetweenAttempts; }
        }

        public IPropertyBase CountAttemptsInclude
        {
            get { return Input.Properties.CountAttemptsInclude; }
        }

        public ICommand TurnOnOffCommand
        {
            get
            {
                return _turnOnOffCommand ??
                       (_turnOnOffCommand = new MelnoroCommand(TurnOnOffAction, CanTurnOnOffAction));
            }
        }

        /// <summary>
        /// Runs a Preparer for the controller's agent inside a modal progress dialog whose single
        /// button acts as cancel. It connects to the main or reserve controller chosen in the
        /// controllers list. The dialog view model is cleaned up before the result is checked.
        /// Returns false when the user cancels or the preparation did not succeed, and shows an
        /// error only in the second case.
        /// </summary>
        bool CheckServices()
        {
            var controller = Input.Controller;
            var title = string.Format(Resources.PreparingControllerTitle, controller.Name);

            var hotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent)
                ? KP_HotReserveType.Reserve
                : KP_HotReserveType.MainController;
            var connectionString = controller.Agent.GetConnectionString(hotReserveType == KP_HotReserveType.Reserve, true);

            var prepare = new Preparer(Input.Controller.Agent, ServiceLocator.Current, hotReserveType);
            var prepareVM = new ServiceWorkProgressViewModel(title, connectionString, prepare, false);
            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, prepareVM, prepareVM.Title, MessageBoxButton.OK,
                new Config { AutoClosePropertyName = prepareVM.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true });
            prepareVM.Cleanup();

            if (result == MessageBoxResult.Cancel)
                return false;
            if (!prepare.Succeded)
            {
                DialogServiceExtentions.ShowError(Resources.FailedPrepareDeviceForExecutingTelecontrolCommand);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The command is available only while the output is active.
        /// </summary>
        bool CanTurnOnOffAction()
        {
            return Activity;
        }

        /// <summary>
        /// Sending needs a yes to the first question and a successful CheckServices before the
        /// on/off question is asked. At that question, Yes passes true and No passes false to
        /// TelecontrolCommand, while Cancel sends nothing.
        /// </summary>
        void TurnOnOffAction()
        {
            var result = DialogServiceExtentions.MessageBox(Resources.QuestionAreYouSureYouWantToUseRemoteControl, string.Empty,
               MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK);
            if (result != MessageBoxResult.Yes) return;
            if (!CheckServices()) return;
            result = DialogServiceExtentions.MessageBox(Resources.QuestionEnableTelecontrol, string.Empty,
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.OK);
            if (result == MessageBoxResult.Cancel) return;

            // The command text carries the device, the output, the on/off flag, the current user
            // name and the machine name, and it is sent as a command-line command for the
            // controller's agent object.
            var commandLines = new TelecontrolCommand(Input.Parent as Device, Input,
                result == MessageBoxResult.Yes, ServiceLocator.Current.GetInstance<IAccessLevel>().CurrentUser.Username, Environment.MachineName).ToString();

            var command = CommandFactory.CreateCommandLineCommand(_addressSpace, Input.Controller.Agent.Object, true, false,
                                                                commandLines);
            command.Completed += OnPrepareCurrentDataCompleted;
            var hotReserveType = Service
                .GetInstance<ControllersListViewModel>()
                .IsSelectedReserveController(Input.Controller.Agent)
                    ? KP_HotReserveType.Reserve
                    : KP_HotReserveType.MainController;
            // The hot-reserve target is set only when the manager is the concrete CommandManager,
            // using the same main/reserve choice as CheckServices.
            var commandManager = _commandManager as Melnoro.Model.Services.Commands.CommandManager;
            if (commandManager != null)
                commandManager.SetHotReserveType(hotReserveType);
            _commandManager.PushCommand(command);
        }

        /// <summary>
        /// Only a successful command with non-empty standard output produces a message: output
        /// containing Result=OK counts as completed, and any other text counts as failed.
        /// </summary>
        void OnPrepareCurrentDataCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result != CommandResult.Successed) return;
            var output = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);
            if (string.IsNullOrWhiteSpace(output)) return;
            if (output.Contains("Result=OK"))
                DialogServiceExtentions.MessageBox(Resources.CommandCompleted, string.Empty,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            else
                DialogServiceExtentions.MessageBox(Resources.CommandFailed, string.Empty,
                   MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        /// <summary>
        /// Each InversionN reads and writes the Inversion flag of model channel N-1, reading false
        /// and ignoring writes when that channel is null.
        /// </summary>
        public bool Inversion1
        {
            get { return _input[0] != null && _input[0].Inversion; }
            set
            {
                if (_input[0] != null)
                    _input[0].Inversion = value;
                RaisePropertyChanged(() => Inversion1);
            }
        }

        public bool Inversion2
        {
            get { return _input[1] != null && _input[1].Inversion; }
            set
            {
                if (_input[1] != null)
                    _input[1].Inversion = value;
                RaisePropertyChanged(() => Inversion2);
            }
        }

        public bool Inversion3
        {
            get { return _input[2] != null && _input[2].Inversion; }
            set
            {
                if (_input[2] != null)
                    _input[2].Inversion = value;
                RaisePropertyChanged(() => Inversion3);
            }
        }
        public bool Inversion4
        {
            get { return _input[3] != null && _input[3].Inversion; }
            set
            {
                if (_input[3] != null)
                    _input[3].Inversion = value;
                RaisePropertyChanged(() => Inversion4);
            }
        }
        public bool Inversion5
        {
            get { return _input[4] != null && _input[4].Inversion; }
            set
            {
                if (_input[4] != null)
                    _input[4].Inversion = value;
                RaisePropertyChanged(() => Inversion5);
            }
        }
        public bool Inversion6
        {
            get { return _input[5] != null && _input[5].Inversion; }
            set
            {
                if (_input[5] != null)
                    _input[5].Inversion = value;
                RaisePropertyChanged(() => Inversion6);
            }
        }

        public bool Inversion7
        {
            get { return _input[6] != null && _input[6].Inversion; }
            set
            {
                if (_input[6] != null)
                    _input[6].Inversion = value;
                RaisePropertyChanged(() => Inversion7);
            }
        }

        public bool Inversion8
        {
            get { return _input[7] != null && _input[7].Inversion; }
            set
            {
                if (_input[7] != null)
                    _input[7].Inversion = value;
                RaisePropertyChanged(() => Inversion8);
            }
        }
        #endregion

        /// <summary>
        /// Re-raises all eight inversion flags after the base column refresh.
        /// </summary>
        public override void UpdateColumn()
        {
            base.UpdateColumn();
            RaisePropertyChanged(() => Inversion1);
            RaisePropertyChanged(() => Inversion2);
            RaisePropertyChanged(() => Inversion3);
            RaisePropertyChanged(() => Inversion4);
            RaisePropertyChanged(() => Inversion5);
            RaisePropertyChanged(() => Inversion6);
            RaisePropertyChanged(() => Inversion7);
            RaisePropertyChanged(() => Inversion8);
        }

        /// <summary>
        /// Ignores which property changed and re-raises every derived property, so any model change
        /// refreshes all eight inversion cells and the mask text, then calls OnUpdateProperties.
        /// </summary>
        void _input_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => Inversion1);
            RaisePropertyChanged(() => Inversion2);
            RaisePropertyChanged(() => Inversion3);
            RaisePropertyChanged(() => Inversion4);
            RaisePropertyChanged(() => Inversion5);
            RaisePropertyChanged(() => Inversion6);
            RaisePropertyChanged(() => Inversion7);
            RaisePropertyChanged(() => Inversion8);
            RaisePropertyChanged(() => MaskGroups);
            RaisePropertyChanged(() => SelectedMaskGroups);
            OnUpdateProperties();
        }
    }
}
