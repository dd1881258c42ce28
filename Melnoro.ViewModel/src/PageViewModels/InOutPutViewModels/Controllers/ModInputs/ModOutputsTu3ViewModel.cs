/*
 * Holds a page that lists the ModOutputDTU outputs of the selected modules, and the row view model
 * for each output. Every row receives the same shared row collection, so a change in one row's
 * activity can refresh the source lists of all rows. A row's turn-on/off command runs in this
 * order: it asks for confirmation, prepares the controller's service in a modal progress dialog,
 * and asks whether to switch on or off. It then queues a telecontrol command line on the
 * controller through the command manager and reports the result read from the command's standard
 * output.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Grid;
using Grid.Commands;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.Update;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.Utils;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using Config = Dialogs.Config;
using Resources = Melnoro.Strings.Properties.Resources;
using SharedResources = global::Common.Strings.Properties.Resources;
using Service = Dialogs.Service;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    public class ModOutputsTu3ViewModel : BaseInputsViewModel<Melnoro.Model.KP.Task.TM.Modules.ModOutputDTU>
    {
        /// <summary>
        /// The command manager and address space are resolved once in the constructor and passed to
        /// every row, which uses them to send commands.
        /// </summary>
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        private readonly ICommandManager _commandManager;
        private readonly IAddressSpace _addressSpace;

        public ModOutputsTu3ViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Resources.ModOutputTu3;
            _commandManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommandManager>();
            _addressSpace = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAddressSpace>();
            _currentMeterings = currentMeterings;
        }

        /// <summary>
        /// Selects the cell of the row whose model matches the object, keyed by the property type
        /// name. The row is null if nothing matches.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var current = Service.GetInstance<Model.KP.Workspace>().ModelByObject(@object);
            var curr = Input.FirstOrDefault(x => x.Input.Equals(current));
            SelectedCells = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<BaseInputViewModel, string>>
            {
                new System.Collections.Generic.KeyValuePair<BaseInputViewModel, string>(curr, propertyType.ToString())
            };
            RaisePropertyChanged(() => SelectedCells);
        }


        /// <summary>
        /// Rebuilt on every read. Each row receives the collection while it is still being filled,
        /// and because all rows hold the same reference, each ends up seeing every row.
        /// </summary>
        public ObservableCollection<ModOutputTu3ViewModel> Input
        {
            get
            {
                var collection = new ObservableCollection<ModOutputTu3ViewModel>();
                
                var allInputs = GetInputs(
                    LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()
                        .ToList());

                foreach (var input in allInputs)
                {
                    collection.Add(new ModOutputTu3ViewModel(input, collection, _currentMeterings, _addressSpace, _commandManager));
                }

                return collection;
            }
        }

        /// <summary>
        /// The on/off command is hidden whenever the selected controller does not report running on
        /// QNX, or there is no component.
        /// </summary>
        public bool TurnOnOffCommandIsHidden
        {
            get { return !OnQNX; }
        }

        public bool OnQNX
        {
            get { return Component != null && Component.SelectedController.OnQNX(); }
        }

        /// <summary>
        /// True only when a component exists and its selected controller reports support for
        /// addressing tables.
        /// </summary>
        public bool IsHiddenAddressCommandPu
        {
            get
            {
                return Component != null && Component.SelectedController.SupportAddressingTables();
            }
        }
    }

    /// <summary>
    /// Row for one ModOutputDTU output. It lets the user pick the outputs used for off and on,
    /// shows the command's IOA property, and sends a telecontrol command to the controller.
    /// </summary>
    public sealed class ModOutputTu3ViewModel : BaseInputWithCenterAOIViewModel
    {
        private readonly ModOutputDTU _input;
        private ICommand _clearSelectedInputCommand;
        private ICommand _clearSelectedInput2Command;
        private ICommand _turnOnOffCommand;
        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManager _commandManager;
        /// <summary>
        /// The collection of sibling rows built by the page. It includes this row.
        /// </summary>
        private readonly ObservableCollection<ModOutputTu3ViewModel> _meterings;

        public ModOutputTu3ViewModel(InputOutput input, ObservableCollection<ModOutputTu3ViewModel> meterings, CurrentMeteringsMainViewModel currentMeterings, IAddressSpace addressSpace, ICommandManager commandManager)
            : base(input, currentMeterings)
        {
            _addressSpace = addressSpace;
            _commandManager = commandManager;
            _meterings = meterings;
            _input = Input as ModOutputDTU;
        }

        public OIDNumeric OidNumeric
        {
            get { return OIDNumeric.FromToi(Toi); }
        }

        /// <summary>
        /// After the model changes, MeasurementID and IoaCommand are re-announced, and every row in
        /// the shared collection re-raises Source. Bound source lists therefore reflect the new
        /// activity, and the command's enabled state follows Activity.
        /// </summary>
        public override bool Activity
        {
            get { return Input.Activity; }
            set
            {
                Input.Activity = value;

                RaisePropertyChanged(() => Activity);
                RaisePropertyChanged(() => MeasurementID);
                RaisePropertyChanged(() => IoaCommand);

                foreach (var m in _meterings)
                {
                    m.RaiseSource();
                }
            }
        }

        public IPropertyBase IoaCommand
        {
            get { return Input.CommandTu.SourceProperty; }
        }
        
        public IEnumerable<ModOutputTU> Source
        {
            get { return _input.Sources; }
        }

        public ModOutputTU SelectedInputOff
        {
            get { return _input.SourceOff; }
            set
            {
                _input.SourceOff = value;
                RaisePropertyChanged(() => SelectedInputOff);
                OnUpdateProperties();
            }
        }

        public ModOutputTU SelectedInputOn
        {
            get { return _input.SourceOn; }
            set
            {
                _input.SourceOn = value;
                RaisePropertyChanged(() => SelectedInputOn);
                OnUpdateProperties();
            }
        }

        public IPropertyBase PeriodMeasure
        {
            get { return _input.Properties.PeriodMeasure; }
        }

        public ICommand ClearSelectedInputCommand
        {
            get
            {
                return _clearSelectedInputCommand ?? (_clearSelectedInputCommand = new MelnoroCommand(ClearSelectedInput));
            }
        }

        public ICommand ClearSelectedInput2Command
        {
            get
            {
                return _clearSelectedInput2Command ?? (_clearSelectedInput2Command = new MelnoroCommand(ClearSelectedInput2));
            }
        }

        public ICommand TurnOnOffCommand
        {
            get
            {
                return _turnOnOffCommand ?? (_turnOnOffCommand = new MelnoroCommand(TurnOnOffAction, CanTurnOnOffAction));
            }
        }

        /// <summary>
        /// Called by sibling rows when an activity changes, so this row's source list binding is
        /// read again.
        /// </summary>
        internal void RaiseSource()
        {
            RaisePropertyChanged(() => Source);
        }

        /// <summary>
        /// Picks reserve or main mode depending on whether the reserve controller is selected. It
        /// builds the matching connection string and runs a Preparer for the service inside a modal
        /// progress dialog. That dialog's only button is titled Cancel and acts as cancel, and it
        /// can close itself through AutoClosePropertyName. The method returns false if the user
        /// cancels, and shows an error and returns false if preparation did not succeed.
        /// </summary>
        private Boolean CheckServices()
        {
            KP_HotReserveType newHotReserveType;
            PrepareType prepareType;
            String title;
            String descr;
            String connStr;

            var controller = _input.Controller;
            title = string.Format(Resources.PreparingControllerTitle, controller.Name);
            newHotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            connStr = controller.Agent.GetConnectionString(newHotReserveType == KP_HotReserveType.Reserve, true, true);
            prepareType = PrepareType.PrepareMelnoroService;

            Preparer prep = new Preparer(_input.Controller.Agent, CommonServiceLocator.ServiceLocator.Current, newHotReserveType, prepareType);
            ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(title, connStr, prep, false);

            var buttonFlags = MessageBoxButton.OK;
            var state = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, buttonFlags, new Config()
            {
                AutoClosePropertyName = vm.AutoClosePropertyName,
                ConfirmButtonTitle = SharedResources.Cancel,
                UseButtonOkAsCancel = true,
            });

            // Cleans up the progress view model before the result is checked, so it is released
            // whatever the outcome.
            vm.Cleanup();

            if (state == MessageBoxResult.Cancel)
                return false;

            if (!prep.Succeded)
            {
                DialogServiceExtentions.ShowError(Resources.FailedPrepareDeviceForExecutingTelecontrolCommand, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The command is enabled only while the output is active.
        /// </summary>
        private bool CanTurnOnOffAction()
        {
            return Activity;
        }

        /// <summary>
        /// The first prompt confirms remote control at all, and CheckServices must succeed before
        /// the on/off question is asked. On that question, Yes sends the on-source, No sends the
        /// off-source and Cancel stops. The command records the current user name and the machine
        /// name.
        /// </summary>
        private void TurnOnOffAction()
        {
            var answer = DialogServiceExtentions.MessageBox(Resources.QuestionAreYouSureYouWantToUseRemoteControl, string.Empty,
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (answer != MessageBoxResult.Yes)
                return;

            if (!CheckServices())
                return;

            answer = DialogServiceExtentions.MessageBox(Resources.QuestionEnableTelecontrol, string.Empty,
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            if (answer == MessageBoxResult.Cancel)
                return;

            var cmd = new TelecontrolCommand(Input.Parent as Device, answer == MessageBoxResult.Yes ? SelectedInputOn : SelectedInputOff,
                        true, CommonServiceLocator.ServiceLocator.Current.GetInstance<IAccessLevel>().CurrentUser.Username, Environment.MachineName);

            var commandString = cmd.ToString();

            // The command string is wrapped as a command-line command on the controller's agent
            // object.
            var newCommand = CommandFactory.CreateCommandLineCommand(_addressSpace, _input.Controller.Agent.Object, true, false, new[] { commandString });
            // The handler is attached before the command is pushed, so a completion cannot be
            // missed.
            newCommand.Completed += OnPrepareCurrentDataCompleted;

            // The reserve/main choice is worked out again here, the same way as in CheckServices.
            // It is applied only when the manager is the concrete CommandManager type.
            var newHotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(_input.Controller.Agent) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            Melnoro.Model.Services.Commands.CommandManager cmdManager = _commandManager as Melnoro.Model.Services.Commands.CommandManager;
            if (cmdManager != null)
                cmdManager.SetHotReserveType(newHotReserveType);

            _commandManager.PushCommand(newCommand);
        }

        /// <summary>
        /// Stays silent when the command did not succeed or produced no output. Otherwise it
        /// reports completion if the standard output contains "Result=OK" anywhere, and failure if
        /// it does not.
        /// </summary>
        private void OnPrepareCurrentDataCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            if (e.Command.Result != CommandResult.Successed)
                return;
            
            var result = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);

            if (string.IsNullOrWhiteSpace(result))
                return;

            if (result.Contains("Result=OK"))
            {
                DialogServiceExtentions.MessageBox(Resources.CommandCompleted,
                                             string.Empty,
                                             MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            
            DialogServiceExtentions.MessageBox(Resources.CommandFailed,
                                             string.Empty,
                                             MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void ClearSelectedInput()
        {
            // Clears through the setter, so the notification and OnUpdateProperties still run.
            SelectedInputOff = null;
        }

        private void ClearSelectedInput2()
        {
            SelectedInputOn = null;
        }
    }
}
