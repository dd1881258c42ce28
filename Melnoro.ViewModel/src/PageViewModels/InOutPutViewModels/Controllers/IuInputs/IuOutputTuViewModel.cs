/*
 * Shows the telecontrol outputs of agent devices and sends on/off commands to them. The list view
 * model resolves the address space and the command manager once and gives both to each row it
 * builds on every read of Input. A row's TurnOnOffCommand runs these steps in order: a
 * confirmation, device preparation in a modal progress dialog, a yes-or-no choice, and then a
 * command-line command pushed to the command manager with the main or reserve controller set. When
 * that command completes, its standard output decides whether a success or a failure message is
 * shown on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.Update;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.Utils;
using System.Collections.Generic;
using System.Linq;
using Dialogs;
using GalaSoft.MvvmLight.Threading;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.ViewModel.Main;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    public class IuOutputsTuViewModel : BaseInputsViewModel<IuOutputTU>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManager _commandManager;

        public IuOutputsTuViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            // The services are resolved once here and shared by every row, so the rows do not
            // resolve them themselves.
            _commandManager = ServiceLocator.Current.GetInstance<ICommandManager>();
            _addressSpace = ServiceLocator.Current.GetInstance<IAddressSpace>();
            Title = Melnoro.Strings.Properties.Resources.IuOutputTu;
            _currentMeterings = currentMeterings;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // Input rebuilds all rows on each read, so the row found here is a new instance
            // matched by the model it wraps; a null propertyType gives an empty column name.
            var model = this.Service.GetInstance<Workspace>().ModelByObject(@object);
            // Строка для выделения в гриде
            var cell = Input.FirstOrDefault(x => x.Input.Equals(model));

            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(cell, propertyType.ToString()) };
            this.RaisePropertyChanged(() => SelectedCells);
        }

        /// <summary> Выходы телеуправления </summary>
        public IEnumerable<IuOutputTuViewModel> Input
        {
            get
            {
                var modules = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
                var inputs = GetInputs(modules);
                return inputs.Select(input => new IuOutputTuViewModel(input, _currentMeterings, _addressSpace, _commandManager)).ToList();
            }
        }

        public bool TurnOnOffCommandIsHidden
        {
            // The on/off command is hidden on any controller that is not QNX.
            get { return !OnQNX; }
        }

        public bool OnQNX
        {
            get { return Component != null && Component.SelectedController.OnQNX(); }
        }

        public bool IsHiddenAddressCommandPu
        {
            get { return Component != null && Component.SelectedController.SupportAddressingTables(); }
        }
    }

    public sealed class IuOutputTuViewModel : BaseInputViewModel
    {
        /// <summary>
        /// The command is created on the first read of TurnOnOffCommand and reused after that.
        /// </summary>
        private ICommand _turnOnOffCommand;
        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManager _commandManager;
        private readonly IuOutputTU _input;

        public IuOutputTuViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings, IAddressSpace addressSpace, ICommandManager commandManager)
            : base(input, currentMeterings)
        {
            _addressSpace = addressSpace;
            _commandManager = commandManager;
            _input = Input as IuOutputTU;
        }

        #region Activity

        public override bool Activity
        {
            get { return Input.Activity; }
            // Besides Activity, the setter also announces MeasurementID and IoaCommand as changed,
            // so that bindings read them again after the switch.
            set
            {
                Input.Activity = value;
                this.RaisePropertyChanged(() => Activity);
                this.RaisePropertyChanged(() => MeasurementID);
                this.RaisePropertyChanged(() => IoaCommand);
            }
        }

        #endregion



        #region свойства

        public string AddressMain
        {
            get { return _input.AdrMain(); }
            set { _input.SetAdrMain(value); }
        }

        public string AddressExtended
        {
            get { return _input.AdrExtended(); }
            set { _input.SetAdrExtended(value); }
        }

        public IPropertyBase AdrHiadr { get { return Input.Properties.AdrHiadr; } }
        public IPropertyBase TypeValue { get { return Input.Properties.TypeParameter; } }
        public IPropertyBase PeriodMeasure { get { return Input.Properties.PeriodMeasure; } }
        public IPropertyBase PeriodPolling { get { return Input.Properties.PeriodPolling; } }
        public IPropertyBase TimeRetention { get { return Input.Properties.TimeRetention; } }

        /// <summary>
        /// This is the address property of the telecontrol command, taken from the input's
        /// CommandTu.
        /// </summary>
        public IPropertyBase IoaCommand { get { return Input.CommandTu.SourceProperty; } }

        public ICommand TurnOnOffCommand
        {
            get { return _turnOnOffCommand ?? (_turnOnOffCommand = new MelnoroCommand(TurnOnOffAction, CanTurnOnOffAction)); }
        }

        /// <summary> Проверка сервисов </summary>
        private bool CheckServices()
        {
            // Prepares the device before telecontrol and reports whether that worked. It returns
            // false when the user cancels the progress dialog or when the preparer does not
            // succeed, and it shows an error message in the second case.
            var controller = Input.Controller;
            var title = string.Format(Strings.Properties.Resources.PreparingControllerTitle,
                controller.Name);
            // The reserve controller is prepared when it is the one selected in the controllers
            // list, and the main one otherwise; TurnOnOffAction applies the same rule again before
            // it pushes the command.
            var preparedType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent) ?
                KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            var connectionString = controller.Agent.GetConnectionString(preparedType == KP_HotReserveType.Reserve, true);
            var preparer = new Preparer(Input.Controller.Agent, ServiceLocator.Current, preparedType);

            var serviceWorkProgressViewModel = new ServiceWorkProgressViewModel(title, connectionString, preparer, false);

            // The dialog's single button is titled Cancel and acts as cancel, and
            // AutoClosePropertyName names the progress view model property through which the
            // dialog closes itself.
            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM,
                serviceWorkProgressViewModel, serviceWorkProgressViewModel.Title, config: new Config {
                    AutoClosePropertyName = serviceWorkProgressViewModel.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            // Cleanup runs whatever the dialog result was, before that result is checked.
            serviceWorkProgressViewModel.Cleanup();

            // A Cancel result means the user stopped the preparation, so the preparer's outcome is
            // not examined.
            if (result == System.Windows.MessageBoxResult.Cancel)
                return false;

            if (!preparer.Succeded)
            {
                Melnoro.ViewModel.Utils.DialogServiceExtentions.ShowError(Melnoro.Strings.Properties.Resources.FailedPrepareDeviceForExecutingTelecontrolCommand);
                return false;
            }

            return true;
        }

        private bool CanTurnOnOffAction()
        {
            // The command is available only while the output is active.
            return Activity;
        }


        private void TurnOnOffAction()
        {
            // Подтверждение выполнения самой команды телеуправления
            var result = Melnoro.ViewModel.Utils.DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.QuestionAreYouSureYouWantToUseRemoteControl,
                string.Empty,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.OK);
            // Any answer other than Yes stops before device preparation starts.
            if (result != MessageBoxResult.Yes)
                return;

            // Подготовка устройства
            if (!CheckServices()) return;

            // At the second question, both Yes and No send a command, Yes passing true and No
            // passing false to TelecontrolCommand; only Cancel aborts.
            result = Melnoro.ViewModel.Utils.DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.QuestionEnableTelecontrol,
                string.Empty,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question,
                MessageBoxResult.OK);
            if (result == MessageBoxResult.Cancel)
                return;
            // The command text carries the parent device (null if the parent is not a Device), the
            // input, the yes-or-no flag, the current user name and this machine's name.
            var commandLine = new
                TelecontrolCommand(Input.Parent as Device, Input, result == MessageBoxResult.Yes,
                    ServiceLocator.Current.GetInstance<IAccessLevel>().CurrentUser.Username,
                    Environment.MachineName).ToString();

            // The text is wrapped in a command-line command addressed to the controller's agent
            // object.
            var objectCommand = CommandFactory.CreateCommandLineCommand(_addressSpace, Input.Controller.Agent.Object, true, false, commandLine);
            // The handler is subscribed before the push, so it is attached when the command
            // finishes.
            objectCommand.Completed += OnPrepareCurrentDataCompleted;
            var preparedType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(Input.Controller.Agent) ?
                KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            // The hot reserve type can be set only on the concrete CommandManager; any other
            // implementation receives the command without it.
            if (_commandManager is Melnoro.Model.Services.Commands.CommandManager)
                ((Melnoro.Model.Services.Commands.CommandManager)_commandManager).SetHotReserveType(preparedType);
            _commandManager.PushCommand(objectCommand);
        }

        /// <summary> Обработчик завершения команды телеуправления </summary>
        private void OnPrepareCurrentDataCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            // A command that did not succeed ends here without any message to the user.
            if (e.Command.Result != CommandResult.Successed)
            {
                return;
            }

            var resData = e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT);

            // Empty or whitespace output also ends here without a message.
            if (string.IsNullOrWhiteSpace(resData))
            {
                return;
            }

            // Output that contains Result=OK anywhere counts as success; for example,
            // Result=OK;code=0 shows the completed message, and anything else shows the failed
            // message.
            if (resData.Contains("Result=OK"))
            {
                RunOnUiThread(() => Melnoro.ViewModel.Utils.DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.CommandCompleted, string.Empty,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk));
            }
            else
            {
                RunOnUiThread(() => Melnoro.ViewModel.Utils.DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.CommandFailed, string.Empty, MessageBoxButton.OK,
                    MessageBoxImage.Hand));
            }
        }

        private void RunOnUiThread(Action action)
        {
            // MvvmLight's DispatcherHelper runs the action at once when the call is already on the
            // UI thread and queues it to the UI dispatcher otherwise; DispatcherHelper must have
            // been initialised first.
            DispatcherHelper.CheckBeginInvokeOnUI(action);
        }

        #endregion
    }
}
