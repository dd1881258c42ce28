/*
 * Grid row for one output that can send a telecontrol command to its controller. TurnOnOffCommand
 * is enabled only while the row is active. Running it asks for confirmation, prepares the
 * controller service in a modal progress dialog, and asks whether to switch on or off. It then
 * queues a command-line command through the command manager for the main or reserve controller.
 * The completion handler reports the result from the command's standard output.
 */
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
  using System;
  using System.Windows;
  using System.Windows.Input;
  using Dialogs;
  using Grid;
  using Grid.Commands;
  using CommonServiceLocator;
  using Melnoro.CfgFiles;
  using Melnoro.IKPBasis.KP;
  using Melnoro.Model.KP;
  using Melnoro.Model.KP.Task.TM.Subblocks;
  using Melnoro.Model.Services;
  using Melnoro.Model.Services.AccessLevel;
  using Melnoro.Model.Services.Commands;
  using Melnoro.Model.Services.Update;
  using Melnoro.Strings.Properties;
  using Melnoro.ViewModel.DialogViewModels;
  using Melnoro.ViewModel.Main;
  using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
  using Melnoro.ViewModel.Utils;

  /// <summary>
  /// Spec - Поле ввода 7.9.5
  /// </summary>
  public sealed class SubOutputTuViewModel : BaseInputWithCenterAOIViewModel
  {
    #region Fields

    /// <summary>
    /// Created on first read of TurnOnOffCommand and reused afterwards.
    /// </summary>
    private ICommand _turnOnOffCommand;
    private readonly IAddressSpace _addressSpace;
    private readonly ICommandManager _commandManager;

    #endregion

    #region Constructors

    public SubOutputTuViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings, IAddressSpace addressSpace, ICommandManager commandManager)
      : base(input, currentMeterings)
    {
      // The address space and command manager come from the owning list and are used only when a
      // command is sent.
      _addressSpace = addressSpace;
      _commandManager = commandManager;
      UpdateColumn();
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Beyond Activity itself, this also notifies MeasurementID and IoaCommand, so cells bound to
    /// them re-read their values when activity toggles. It also feeds CanTurnOnOffAction.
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
      }
    }

    /// <summary>
    /// Spec - Выдержка времени ВУ 
    /// </summary>
    public IPropertyBase HoldTime
    {
      get { return Input.Properties.HoldTime; }
    }

    /// <summary>
    /// Spec - Адрес команды (telecontrol_off =183)
    /// </summary>
    public IPropertyBase IoaCommand
    {
      // Returns the source property of the model's CommandTu, not an entry of Input.Properties.
      get { return Input.CommandTu.SourceProperty; }
    }

    public ICommand TurnOnOffCommand
    {
      // CanTurnOnOffAction ties whether the command can run to Activity.
      get { return _turnOnOffCommand ?? (_turnOnOffCommand = new MelnoroCommand(TurnOnOffAction, CanTurnOnOffAction)); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Decides main or reserve from the controller list's current selection and builds the matching
    /// connection string. It then runs a Preparer for the Melnoro service inside a modal progress
    /// dialog whose OK button serves as cancel. Returns true only when the dialog was not cancelled
    /// and the preparer reports success.
    /// </summary>
    private bool CheckServices()
    {
      var controller = Input.Controller;
      var title = string.Format(Resources.PreparingControllerTitle, controller.Name);
      var kpType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
      var withTest = controller.Agent.GetConnectionString(kpType == KP_HotReserveType.Reserve, true, true);
      var service = new Preparer(Input.Controller.Agent, ServiceLocator.Current, kpType, PrepareType.PrepareMelnoroService);
      var prepareVm = new ServiceWorkProgressViewModel(title, withTest, service, false);
      var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, prepareVm, prepareVm.Title, MessageBoxButton.OK,
                                             new Config
                                             {
                                               AutoClosePropertyName = prepareVm.AutoClosePropertyName,
                                               ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                                               UseButtonOkAsCancel = true
                                             });

      // Cleanup runs before the result checks, so the progress view model is released on every
      // return path.
      prepareVm.Cleanup();
      if (result == MessageBoxResult.Cancel)
        return false;

      if (!service.Succeded)
      {
        DialogServiceExtentions.ShowError("Не удалось подготовить устройство для выполнения команды телеуправления!");
        return false;
      }

      return true;
    }

    private bool CanTurnOnOffAction()
    {
      return Activity;
    }

    private void TurnOnOffAction()
    {
      var result = DialogServiceExtentions.MessageBox(Resources.QuestionAreYouSureYouWantToUseRemoteControl,
                                                      string.Empty,
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Question,
                                                      MessageBoxResult.OK);
      // Any answer other than Yes ends the action before the controller is touched.
      if (result != MessageBoxResult.Yes) return;

      // The controller service must be prepared first; a cancel or failure stops the command.
      if (!CheckServices()) return;

      result = DialogServiceExtentions.MessageBox(Resources.QuestionEnableTelecontrol,
                                                  string.Empty,
                                                  MessageBoxButton.YesNoCancel,
                                                  MessageBoxImage.Question, MessageBoxResult.OK);
      // Yes means switch on and No means switch off; only Cancel aborts.
      if (result == MessageBoxResult.Cancel) return;

      // The argument string records the parent device, the output, the on/off choice, the current
      // user name and the machine name.
      var commandArgument = new TelecontrolCommand((Input.Parent as Device), Input, result == MessageBoxResult.Yes, ServiceLocator.Current.GetInstance<IAccessLevel>().CurrentUser.Username, System.Environment.MachineName).ToString();
      var command = CommandFactory.CreateCommandLineCommand(_addressSpace,
                                                            Input.Controller.Agent.Object,
                                                            true,
                                                            false,
                                                            commandArgument);
      // Completion is reported asynchronously through OnPrepareCurrentDataCompleted once the
      // queued command finishes.
      command.Completed += OnPrepareCurrentDataCompleted;


      // The main/reserve choice is read again after the dialogs. The hot reserve type is set only
      // when the manager is the concrete CommandManager, and always before the command is pushed.
      var kpType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(Input.Controller.Agent) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
      var commandManager = _commandManager as Melnoro.Model.Services.Commands.CommandManager;
      if (commandManager != null)
        commandManager.SetHotReserveType(kpType);
      _commandManager.PushCommand(command);
    }

    /// <summary>
    /// Shows nothing unless the command succeeded with non-blank standard output. After that, text
    /// containing "Result=OK" shows the completed message and any other text shows the failed
    /// message.
    /// </summary>
    private void OnPrepareCurrentDataCompleted(object sender, ObjectCommandCompleteEventArgs e)
    {
      if (e.Command.Result != CommandResult.Successed) return;
      var resultText = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);
      if (string.IsNullOrWhiteSpace(resultText)) return;

      if (resultText.Contains("Result=OK"))
        DialogServiceExtentions.MessageBox(Resources.CommandCompleted, string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
      else
        DialogServiceExtentions.MessageBox(Resources.CommandFailed, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
    }

    #endregion
  }
}
