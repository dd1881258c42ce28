/*
 * Shows one DTU-type input in the grid and lets the user send a telecontrol command for it. The
 * wrapped model is read as `IuOutputDTU`. Its "off" and "on" source selections are exposed for
 * binding, with their names. `TurnOnOffCommand` runs in a fixed order: a confirmation, then a
 * modal connection check, then a choice between the on and off sources. After that it builds a
 * command-line command and queues it on the command manager. When that command completes, its
 * standard output is checked and a success or failure message is shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Grid;
using Grid.Commands;
using Grid.Logic;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis.KP;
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

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    /// <summary>
    /// Вход общий типа КП-ДТУ
    /// </summary>
    public sealed class InputCommonDTUViewModel : BaseInputViewModel
    {
        /// <summary>
        /// Typed view of the base `Input`. It is null when the model is not an `IuOutputDTU`, and
        /// then every member that reads `_input` throws.
        /// </summary>
        private readonly IuOutputDTU _input;

        #region Commands
        /// <summary>
        /// Command fields are created on the first read of their property and reused after that, so
        /// each view model builds each command at most once.
        /// </summary>
        private ICommand _clearSelectedInputCommand;
        private ICommand _clearSelectedInput2Command;
        private ICommand _turnOnOffCommand;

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
        #endregion
        private IPropertyBase[] _addressPu;
        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManager _commandManager;

        /// <summary>
        /// The address space and command manager are used only by `TurnOnOffAction`, to build the
        /// telecontrol command and queue it.
        /// </summary>
        public InputCommonDTUViewModel(InputOutput input, IAddressSpace addressSpace, ICommandManager commandManager, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            _addressSpace = addressSpace;
            _commandManager = commandManager;
            _input = Input as IuOutputDTU;
        }

        #region IMelnoroInput Members
        /// <value><c>true</c> if [activity]; otherwise, <c>false</c>.</value>
        public override bool Activity
        {
            get { return Input.Activity; }
            set
            {
                // `MeasurementID` and `IoaCommand` are re-announced together with `Activity`, so
                // bindings to them are read again after the flag changes.
                Input.Activity = value;
                RaisePropertyChanged(() => Activity);
                RaisePropertyChanged(() => MeasurementID);
                RaisePropertyChanged(() => IoaCommand);
            }
        }
        /// <summary>
        /// Coll.
        /// </summary>
        public ObservableCollection<InputOutput> SourceOff {
            get {
                // Each read builds a new collection from `_input.Source`, so bound lists never
                // share an instance; a null source gives null. `SourceOn` returns the same
                // content.
                var _property = _input.Source;
                if (_property == null) return null;
                return new ObservableCollection<InputOutput>(_property);
            }
        }

        /// <summary>
        /// Coll.
        /// </summary>
        public ObservableCollection<InputOutput> SourceOn {
            get {
                var _property = _input.Source;
                if (_property == null) return null;
                return new ObservableCollection<InputOutput>(_property);
            }
        }

        /// <summary>
        /// Название выбранного входа (Выключить)
        /// </summary>
        public string SelectedInputOffName
        {
            // With no selection the name is an empty string, not null, so bound text never
            // receives null.
            get { return SelectedInputOff == null ? string.Empty : SelectedInputOff.Name; }
        }

        /// <summary>
        /// Название выбранного входа (Включить)
        /// </summary>
        public string SelectedInputOnName
        {
            get { return SelectedInputOn == null ? string.Empty : SelectedInputOn.Name; }
        }

        /// <summary>
        /// Выбранный вход (Выключить)
        /// </summary>
        public InputOutput SelectedInputOff
        {
            get { return _input.SourceOff; }
            set
            {
                // Assigning the current value returns early, with no notifications and no
                // `OnUpdateProperties` call.
                if (value == _input.SourceOff) return;
                // The `as` cast stores null for any value that is not an `IuOutputTU`, so the
                // getter can then return something other than what was assigned.
                _input.SourceOff = value as IuOutputTU;
                RaisePropertyChanged(() => SelectedInputOff);
                RaisePropertyChanged(() => SelectedInputOffName);
                // The "on" pair is announced as well, so views of both selections re-read the
                // model after either one changes.
                RaisePropertyChanged(() => SelectedInputOn);
                RaisePropertyChanged(() => SelectedInputOnName);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Выбранный вход (Включить)
        /// </summary>
        public InputOutput SelectedInputOn
        {
            get { return _input.SourceOn; }
            set
            {
                if (value == _input.SourceOn) return;
                _input.SourceOn = value as IuOutputTU;
                RaisePropertyChanged(() => SelectedInputOn);
                RaisePropertyChanged(() => SelectedInputOnName);
                RaisePropertyChanged(() => SelectedInputOff);
                RaisePropertyChanged(() => SelectedInputOffName);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Сбросить выбранный
        /// </summary>
        private void ClearSelectedInput()
        {
            // Goes through the property setter, so notifications and `OnUpdateProperties` run;
            // when nothing is selected it does nothing.
            SelectedInputOff = null;
        }

        /// <summary>
        /// Сбросить выбранный
        /// </summary>
        private void ClearSelectedInput2()
        {
            SelectedInputOn = null;
        }
        #endregion
        #region TurnOnOff Command
        /// <summary>
        /// Включить / Выключить / Установить в 0/ установить в 1
        /// </summary>
        public ICommand TurnOnOffCommand
        {
            get
            {
                // `CanTurnOnOffAction` enables the command only while `Activity` is true.
                return _turnOnOffCommand ?? (_turnOnOffCommand = new MelnoroCommand(TurnOnOffAction, CanTurnOnOffAction));
            }
        }

        /// <summary> Проверить связь </summary>
        /// <returns>Связь работает</returns>
        private bool CheckServices()
        {
            // Runs a `Preparer` for the controller's agent inside a modal progress dialog. It
            // targets the reserve or main controller, depending on the selection in
            // `ControllersListViewModel`. It returns false if the user cancels, or if preparation
            // fails, in which case an error is shown first.
            Controller control = Input.Controller;
            string workCaption = string.Format(Melnoro.Strings.Properties.Resources.PreparingControllerTitle, control.Name);
            var reserveType = this.Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(control.Agent)
                    ? KP_HotReserveType.Reserve
                    : KP_HotReserveType.MainController;
            // The connection string shown in the dialog is the reserve one exactly when the
            // reserve controller is selected.
            var notes = control.Agent.GetConnectionString(reserveType == KP_HotReserveType.Reserve);
            Preparer ping = new Preparer(Input.Controller.Agent, ServiceLocator.Current, reserveType);
            ServiceWorkProgressViewModel pingVm = new ServiceWorkProgressViewModel(workCaption, notes, ping, false);
            // The only button is titled Cancel and acts as cancel; `AutoClosePropertyName` lets
            // the progress view model close the dialog on its own.
            var dlgResult = global::Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, pingVm, pingVm.Title, System.Windows.MessageBoxButton.OK,
                new global::Dialogs.Config
                {
                    AutoClosePropertyName = pingVm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                    UseButtonOkAsCancel = true
                });
            // Cleanup runs whatever the dialog result, before that result is checked.
            pingVm.Cleanup();
            // A Cancel result means the user aborted; no error message is shown.
            if (dlgResult == System.Windows.MessageBoxResult.Cancel )
            {
                return false;
            }
            if (ping.Succeded == false)
            {
                Melnoro.ViewModel.Utils.DialogServiceExtentions.ShowError(Melnoro.Strings.Properties.Resources.FailedPrepareDeviceForExecutingTelecontrolCommand);
                return false;
            }
            return true;
        }

        /// <summary> Возможно выполнения ТУ </summary>
        /// <returns>Можно выполнить ТУ</returns>
        private bool CanTurnOnOffAction()
        {
            return Activity;
        }

        /// <summary> Выполнение ТУ </summary>
        private void TurnOnOffAction()
        {

            // Nothing is sent unless the user answers Yes here, and `CheckServices` then succeeds.
            var rt = Melnoro.ViewModel.Utils.DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.QuestionAreYouSureYouWantToUseRemoteControl, string.Empty, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            if (rt != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }
            if (!CheckServices())
            {
                return;
            }
            rt = Melnoro.ViewModel.Utils.DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.QuestionEnableTelecontrol, string.Empty, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
            // The second question uses Yes/No/Cancel: Cancel stops, and both Yes and No go on to
            // send a command.
            if (rt == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }
            // Yes sends the command for `SelectedInputOn`, No for `SelectedInputOff`.
            bool ringConnectAddressTable = rt == System.Windows.MessageBoxResult.Yes;

            // The command line holds the parent device, the chosen source, the current user's name
            // and the machine name.
            string args = new TelecontrolCommand(_input.Parent as Device, ringConnectAddressTable ? SelectedInputOn : SelectedInputOff, true, ServiceLocator.Current.GetInstance<IAccessLevel>().CurrentUser.Username, System.Environment.MachineName).ToString();
            IObjectCommand command = CommandFactory.CreateCommandLineCommand(_addressSpace, Input.Controller.Agent.Object, true, false, args);
            // The completion handler is attached before `PushCommand` queues the command.
            command.Completed += OnPrepareCurrentDataCompleted;
            KP_HotReserveType rt1 = this.Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(Input.Controller.Agent) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
            // The hot-reserve type is set only when the manager is the concrete `CommandManager`;
            // otherwise the command is queued without it.
            var command1 = _commandManager as Melnoro.Model.Services.Commands.CommandManager;
            command1?.SetHotReserveType(rt1);
            _commandManager.PushCommand(command);
        }
        private void OnPrepareCurrentDataCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            // A command that did not succeed, or one with blank standard output, produces no
            // message.
            if (e.Command.Result != CommandResult.Successed) { return; }
            var res = e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, string.Empty);

            if (string.IsNullOrWhiteSpace(res))
            {
                return;
            }
            // Success is judged by the substring "Result=OK" anywhere in standard output; any
            // other non-blank output shows the failure message.
            if (res.Contains("Result=OK"))
            {
                DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.CommandCompleted, string.Empty, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.CommandFailed, string.Empty, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Период измерения
        /// </summary>
        public IPropertyBase PeriodMeasure
        {
            get { return _input.Properties.PeriodMeasure; }
        }
        #endregion
        #region AddressPU

        /// <summary>
        /// Обновление параметра ПУ полей
        /// </summary>
        public override void UpdateColumn()
        {
            // Re-reads the address array from the model and notifies bindings of `AddressPu`.
            _addressPu = Input.AddressArray();
            RaisePropertyChanged(() => AddressPu);
        }

        public IPropertyBase[] AddressPu
        {
            get
            {
                // Filled on first read; if `AddressArray` returns null, every later read calls
                // `UpdateColumn` again.
                if (_addressPu == null) UpdateColumn();
                return _addressPu;
            }
        }
        #endregion
        #region IOA
        /// <summary>
        /// Команда по ту
        /// </summary>
        public IPropertyBase IoaCommand
        {
            get
            {
                return Input.CommandTu.SourceProperty;
            }
        }
        #endregion
    }
}
