/*
 * Collects the main window's commands for the controller tree and for the selected controller's
 * components. The commands it owns are built on first access and cached, each paired with a
 * can-execute check that usually combines the current user's access rights with what is currently
 * selected. Handlers resolve the address space, workspace, selection state, audit and access level
 * through the service locator on every use, open dialogs through Service, then change the
 * workspace and write audit records. Read and write commands are forwarded from ConfigViewModel
 * and the event-log page. Messenger messages track whether a configuration read is running, which
 * callers query through IsStarted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

using CommonServiceLocator;

using Melnoro.Model.Models;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.DialogViewModels.ControllerSearch;
using Melnoro.ViewModel.DialogViewModels.DataViewers;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Audit;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.PageViewModels.EventLogs;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Utils;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.Main;

using NLog;

using Dialogs;

using Grid;

namespace Melnoro.ViewModel
{
  /// <summary>
  /// Holds no model data of its own beyond the running-operation flag and the cached command
  /// instances. Everything else is looked up through ServiceLocator.Current each time, so results
  /// follow whatever instances the container returns at that moment.
  /// </summary>
  public class CommandViewModel : ViewModelBase
  {
    /// <summary>
    /// Set to ReadingConfiguration by ReadStartedMessage and back to Nothing by
    /// ReadCompletedMessage; until the first message arrives it holds the enum's default value.
    /// </summary>
    private RunningOperationType _typeOperationStarted;
    /// <summary>
    /// Показать режим разработчика
    /// </summary>
    private ICommand _showDevelopCommand;
    /// <summary>
    /// Добавить контроллер
    /// </summary>
    private ICommand _addDeviceCommand;
    /// <summary>
    /// Удаление объекта
    /// </summary>
    private ICommand _deleteCommand;
    /// <summary>
    /// Поиск контроллера на сервере
    /// </summary>
    private ICommand _searchControllerCommand;
    /// <summary>
    /// Окно редактирования пользовательского интерфейса
    /// </summary>
    private ICommand _templatesIUCommand;
    /// <summary>
    /// Добавить устройство
    /// </summary>
    private ICommand _addModuleCommand;
    /// <summary>
    /// Добавить дубликат устройства
    /// </summary>
    private ICommand _duplicateModuleCommand;
    /// <summary>
    /// Удалить устройство
    /// </summary>
    private ICommand _removeModuleCommand;
    /// <summary>
    /// Подключиться к WEB странице
    /// </summary>
    private ICommand _connectToWebControllerCommand;
    /// <summary>
    /// Уровень доступа
    /// </summary>
    private ICommand _accessLevelCommand;
    /// <summary>
    /// Авторизация
    /// </summary>
    private ICommand _logonCommand;
    /// <summary>
    /// Регистрация
    /// </summary>
    private ICommand _registerCommand;
    /// <summary>
    /// Журнал действий оператора
    /// </summary>
    private ICommand _journalAuditCommand;
    /// <summary>
    /// Обновить шаблон интерфейса подключения
    /// </summary>
    private ICommand _reloadTemplateIU;
    /// <summary>
    /// Подключиться к странице адаптера
    /// </summary>
    private ICommand _remoteWebCommand;
    /// <summary>
    /// Cached help commands, each opening the help file at a fixed topic; _tuneDialogCommand caches
    /// the tuning dialog command.
    /// </summary>
    private ICommand _helpAddDevice;
    private ICommand _helpAccessLevel;
    private ICommand _helpConnectCommand;
    private ICommand _tuneDialogCommand;
    /// <summary>
    /// Просмотрщик архива учетных данных
    /// </summary>
    private ICommand _credentialArchiveCommand;
    /// <summary>
    /// Открывает модальный диалог отображения процесса
    /// </summary>
    /// <param name="operation">Операция, выполняемая в потоке интерфейса</param>
    public static SlowOperationIndicatorViewModel RunSlowOperation(string title, Action operation)
    {
      // The indicator gets a delegate that runs the operation on the UI dispatcher. Any exception
      // is logged and swallowed, and the delegate returns true either way, so a failure is visible
      // only in the log.
      var vmodel = new SlowOperationIndicatorViewModel(title, () =>
      {
        try
        {
          // Invoke waits until the operation has run on the UI thread, so the operation may work
          // with UI-bound objects.
          DispatcherHelper.UIDispatcher.Invoke(operation);
        }
        catch (Exception ex)
        {
          LogManager.GetCurrentClassLogger().Error(ex);
        }
        return true;
      });

      // The indicator dialog is modal. Its OK button is titled Cancel and acts as cancel, and the
      // config carries the indicator's auto-close property name. The view model is returned to the
      // caller once ShowModal returns.
      Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodel, vmodel.Title, MessageBoxButton.OK,
        new Config { AutoClosePropertyName = vmodel.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true });

      return vmodel;
    }

    /// <summary>
    /// Initializes a new instance of the CommandViewModel class.
    /// </summary>
    public CommandViewModel(IMessenger messenger)
      : base(messenger)
    {
      // In the designer no messenger registrations are made, so the running-operation flag keeps
      // its default there.
      if (IsInDesignMode)
      {
        return;
      }

      // These two registrations keep _typeOperationStarted in step with configuration reads, with
      // this instance as the recipient.
      MessengerInstance.Register<ReadStartedMessage>(this, OnConfigReadStarted);
      MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
    }

    /// <summary>
    /// Compares against the single recorded operation. This class records only ReadingConfiguration
    /// or Nothing, so asking for Nothing is true once a read has completed and no new one has
    /// started.
    /// </summary>
    public bool IsStarted(RunningOperationType type)
    {
      return _typeOperationStarted == type;
    }

    private void OnConfigReadStarted(ReadStartedMessage obj)
    {
      _typeOperationStarted = RunningOperationType.ReadingConfiguration;
    }

    private void OnConfigReaded(ReadCompletedMessage obj)
    {
      _typeOperationStarted = RunningOperationType.Nothing;
    }

    #region ICommands
    /// <summary>
    /// Each owned command is created on first access and stored in its field, so every binding
    /// shares one instance. The lambda checks query the access level again on every can-execute
    /// evaluation.
    /// </summary>
    public ICommand AddDeviceCommand
    {
      get { return _addDeviceCommand ?? (_addDeviceCommand = new MelnoroCommand(AddController, CanAddDevice)); }
    }
    public ICommand SearchControllerCommand
    {
      get { return _searchControllerCommand ?? (_searchControllerCommand = new MelnoroCommand(SearchController, CanOpenSearchDevice)); }
    }
    public ICommand TemplatesIUCommand
    {
      get
      {
        return _templatesIUCommand ?? (_templatesIUCommand = new MelnoroCommand(TemplatesIU, () => Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.ConfTemplatesIU)));
      }
    }
    public ICommand AccessLevelCommand
    {
      get { return _accessLevelCommand ?? (_accessLevelCommand = new MelnoroCommand(AccessLevel, () => Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.ConfUsers))); }
    }
    public ICommand JournalAuditCommand
    {
      get { return _journalAuditCommand ?? (_journalAuditCommand = new MelnoroCommand(JournalAudit, () => Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.ConfAudit))); }
    }
    public ICommand LogonCommand
    {
      // The bool parameter tells Logon whether this is a user change (true) or the first logon
      // (false); that decides what cancelling does.
      get { return _logonCommand ?? (_logonCommand = new MelnoroCommand<bool>(Logon)); }
    }
    public ICommand RegisterCommand
    {
      get { return _registerCommand ?? (_registerCommand = new MelnoroCommand(Register)); }
    }
    public ICommand DeleteCommand
    {
      get { return _deleteCommand ?? (_deleteCommand = new MelnoroCommand(DeleteNode, CanDeleteDevice)); }
    }
    /// <summary>
    /// Forwarded commands are not cached. Each get resolves the target view model again and returns
    /// its command.
    /// </summary>
    public ICommand RecieveEventLogsCommand
    {
      get { return Locator.GetInstance<EventLogsViewModel>().RecieveCommand; }
    }
    /// <summary>
    /// Write and read commands below belong to ConfigViewModel and only pass through here.
    /// </summary>
    public ICommand WriteCommand
    {
      get { return ConfigVM.WriteCommand; }
    }
    public ICommand WriteSelectedCommand
    {
      get { return ConfigVM.WriteSelectedCommand; }
    }
    public ICommand WriteAccountingCommand
    {
      get { return ConfigVM.WriteAccountingCommand; }
    }
    public ICommand ReadCommand
    {
      get { return ConfigVM.ReadCommand; }
    }
    public ICommand ReadCommandFiles
    {
      get { return ConfigVM.ReadCommandFiles; }
    }
    public ICommand ReadAccountingCommand
    {
      get { return ConfigVM.ReadAccountingCommand; }
    }
    public ICommand WriteNetworkConfigCommand
    {
      get { return ConfigVM.WriteNetworkConfigCommand; }
    }
    public ICommand WriteNetworkConfigForMainCommand
    {
      get { return ConfigVM.WriteNetworkConfigForMainControllerCommand; }
    }
    public ICommand WriteNetworkConfigForReserveCommand
    {
      get { return ConfigVM.WriteNetworkConfigForReserveControllerCommand; }
    }
    public ICommand ReadNetworkConfigCommand
    {
      get { return ConfigVM.ReadNetworkConfigCommand; }
    }
    public ICommand ReadNetworkConfigForMainCommand
    {
      get { return ConfigVM.ReadNetworkConfigForMainControllerCommand; }
    }
    public ICommand ReadNetworkConfigForReserveCommand
    {
      get { return ConfigVM.ReadNetworkConfigForReserveControllerCommand; }
    }
    public ICommand AddModuleCommand
    {
      get { return _addModuleCommand ?? (_addModuleCommand = new MelnoroCommand(AddModule, CanAddModule)); }
    }
    public ICommand DuplicateModuleCommand
    {
      get { return _duplicateModuleCommand ?? (_duplicateModuleCommand = new MelnoroCommand(DuplicateModule, CanDuplicateModule)); }
    }
    public ICommand ConnectToWebControllerCommand
    {
      get { return _connectToWebControllerCommand ?? (_connectToWebControllerCommand = new MelnoroCommand(ConnectToWeb, CanConnectToWeb)); }
    }
    public ICommand RemoteWebCommand
    {
      get { return _remoteWebCommand ?? (_remoteWebCommand = new MelnoroCommand(RemoteWebOPC, CanConnectToWeb)); }
    }
    public ICommand RemoveModuleCommand
    {
      get { return _removeModuleCommand ?? (_removeModuleCommand = new MelnoroCommand(RemoveModule, CanRemoveModule)); }
    }
    public ICommand ReloadTemplateIU
    {
      get { return _reloadTemplateIU ?? (_reloadTemplateIU = new MelnoroCommand(ApplyTemplateIU, CanReloadTemplateIU)); }
    }

    public ICommand ShowDevelopCommand
    {
      get { return _showDevelopCommand ?? (_showDevelopCommand = new MelnoroCommand(ShowDevelop)); }
    }
    public ICommand TuneDialogCommand
    {
      get { return _tuneDialogCommand ?? (_tuneDialogCommand = new MelnoroCommand(TuneDialog)); }
    }

    /// <summary>
    /// The three help commands differ only in the topic index passed to ShowHelpByIndex.
    /// </summary>
    public ICommand Help_DirectConnection
    {
      get
      {
        return _helpAddDevice ?? (_helpAddDevice = new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.DirectConnection)));
      }
    }
    public ICommand Help_AccessLevel
    {
      get
      {
        return _helpAccessLevel ?? (_helpAccessLevel = new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.UserRights)));
      }
    }
    public ICommand Help_ConnectCommand
    {
      get
      {
        return _helpConnectCommand ?? (_helpConnectCommand = new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.WebInterface)));
      }
    }

    /// <summary>
    /// Просмотрщик архива учетных данных
    /// </summary>
    public ICommand CredentialArchiveCommand
    {
      get { return _credentialArchiveCommand ?? (_credentialArchiveCommand = new MelnoroCommand(CredentialArchive)); }
    }

    #endregion

    #region Properties
    /// <summary>
    /// These properties resolve through the locator on every access and never store a reference.
    /// </summary>
    private IServiceLocator Locator
    {
      get { return ServiceLocator.Current; }
    }

    private IAddressSpace AddressSpace
    {
      get { return Locator.GetInstance<IAddressSpace>(); }
    }

    private Workspace Workspace
    {
      get { return Locator.GetInstance<Workspace>(); }
    }

    private ConfigViewModel ConfigVM
    {
      get { return Locator.GetInstance<ConfigViewModel>(); }
    }

    private ComponentsConfigViewModel ComponentsConfigVM
    {
      get { return Locator.GetInstance<ComponentsConfigViewModel>(); }
    }

    private ViewModelState StateVM
    {
      get { return Locator.GetInstance<ViewModelState>(); }
    }
    #endregion


    /// <summary>
    /// Needs the add/delete right and exactly one selected object whose definition type is Channel.
    /// Example: two selected channels give Count == 2 and fail; an empty selection leaves first
    /// null and fails.
    /// </summary>
    private bool CanAddDevice()
    {
      if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
        return false;
      var objects = StateVM.SelectedObjects;
      var first = objects.FirstOrDefault();
      return first != null && objects.Count == 1 && first.Definition.Type == ObjectType.Channel; // выделен сервер
    }

    /// <summary>
    /// Shows the logon dialog again and again until the chosen user's stored password equals the
    /// entered one, or the user cancels. The same dialog view model is reused for every attempt, so
    /// the warning set after a failed check is shown on the next round.
    /// </summary>
    private void Logon(bool isUserChange)
    {
      IAudit audit = Locator.GetInstance<IAudit>();
      IAccessLevel accessLevel = Locator.GetInstance<IAccessLevel>();
      if (isUserChange)
        audit.AddRecord("Смена пользователя");
      var vmodel = new LogonDialogViewModel();
      bool result = false;
      while (!result)
      {
        if (Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodel, global::Common.Strings.Properties.Resources.AccessLevel) == MessageBoxResult.Cancel)
        {
          audit.AddRecord("Отмена авторизации");
          // Cancelling the first logon closes the controllers list. Cancelling a user change
          // returns without touching the current user.
          if (!isUserChange) ViewModelLocator.Instance.State.CloseControllersList();
          return;
        }
        // остаемся в цикле пока не введем верную пару логин пароль
        vmodel.Warning = global::Common.Strings.Properties.Resources.PasswordsDoNotMatch;
        result = vmodel.CurrentUser?.Password == vmodel.Password;
        if (!result) audit.AddRecord("Авторизация не выполнена");
      }

      // After success the chosen user becomes the user for access checks. AuthorizedUser is called
      // before the success record is added.
      accessLevel.CurrentUser = vmodel.CurrentUser;
      audit.AuthorizedUser(vmodel.CurrentUser.Username);
      audit.AddRecord("Авторизация выполнена");
      var controllers = Locator.GetInstance<ControllersListViewModel>();
      // The title is rebuilt from HeaderTitle each time, so repeated logons replace the name
      // instead of appending. Example: header "Controllers" and user "admin" give "Controllers --
      // admin".
      controllers.Title = controllers.HeaderTitle + " -- " + vmodel.CurrentUser.Username;

    }

    /// <summary>
    /// Unlike the other handlers, registration sends a ShowDialogMessage through the default
    /// messenger, and whichever handler receives it shows the dialog. Nothing after Send depends on
    /// the dialog's outcome.
    /// </summary>
    private void Register()
    {
      IAudit audit = Locator.GetInstance<IAudit>();
      audit.AddRecord("Регистрация");

      var vmodel = new RegisterDialogViewModel();

      // The message carries the view model as data context and names DialogResult as the
      // auto-close property, with no button set or target. Cancelling writes an audit record and
      // closes the controllers list.
      var msgModal = new ShowDialogMessage(global::Common.Strings.Properties.Resources.Registration, null)
      {
        IsModal = true,
        Button = null,
        Target = null,
        DataContext = vmodel,
        AutoClosePropertyName = "DialogResult",
        CancelHandler = () =>
        {
          audit.AddRecord("Отмена регистрации");
          ViewModelLocator.Instance.State.CloseControllersList();
        }
      };
      Messenger.Default.Send(msgModal);
    }
    /// <summary>
    /// Открыть журнал действий оператора
    /// </summary>
    private void JournalAudit()
    {
      // Uses Service.Show rather than ShowModal, with a resizable window.
      var vmodel = new AuditLogViewModel();
      Service.Show(ViewModelLocator.Instance.CurrentMainVM, vmodel, global::Common.Strings.Properties.Resources.Audit, MessageBoxButton.OK, new Config { CanResizeWindow = true });
    }
    /// <summary>
    /// Открыть уровень доступа
    /// </summary>
    private void AccessLevel()
    {
      // The edited users are written back to the access level whichever button closed the dialog,
      // because the result of ShowModal is not checked.
      var vmodel = new AccessLevelViewModel();
      Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodel, Melnoro.Strings.Properties.Resources.AuthorizationParameters, MessageBoxButton.OK);
      Locator.GetInstance<IAccessLevel>().Users = vmodel.Users;
    }
    /// <summary>
    /// Открыть окно редактирования шаблонов ИУ
    /// </summary>
    private void TemplatesIU()
    {
      // The editor gets the current address space and workspace. Its result is not read here.
      var vmodel = new TemplateDeviceViewModel(AddressSpace, Workspace);
      Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodel, Melnoro.Strings.Properties.Resources.EditorTemplatesIU, MessageBoxButton.OK);
    }

    /// <summary>
    /// Dispatches on the selected object's definition ID: the direct-connect ID goes to
    /// SearchControllerDirect, either OPC connect ID goes to SearchControllerOpc, and any other ID
    /// does nothing after the audit record. An empty selection returns before anything is audited.
    /// </summary>
    private void SearchController()
    {
      var selectedObject = StateVM.SelectedObjects.FirstOrDefault();
      if (selectedObject == null) return;

      var pixav = StateVM.SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
      Locator.GetInstance<IAudit>().AddRecord("Запущен поиск контроллеров", pixav.Name);

      switch ((ObjectConsts)selectedObject.Definition.ID)
      {
        case ObjectConsts.MelnoroDirectConnect:
          SearchControllerDirect();
          break;
        case ObjectConsts.MelnoroOpc3Connect:
        case ObjectConsts.MelnoroOpc5Connect:
          SearchControllerOpc();
          break;
      }
    }

    /// <summary>
    /// Shows the OPC search dialog for the selected connection object. On OK, each checked
    /// controller with a chosen type is added under that object. The add/delete right is checked
    /// only after the dialog closes, so a user without it can search but adds nothing.
    /// </summary>
    private void SearchControllerOpc()
    {
      try
      {
        BeforeWorkWithAddressSpace();
        var audit = Locator.GetInstance<IAudit>();

        // First() relies on SearchController calling this only after it has found a selected
        // object.
        var selectedObject = StateVM.SelectedObjects.First();

        var vmodelSearch = new OpcControllerSearchViewModel(Locator, selectedObject);

        if (Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodelSearch, vmodelSearch.Title) != MessageBoxResult.OK)
          return;

        if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
          return;

        // The chosen type object itself gets the found OPC tag, the name, and the State
        // definition's default value. It is then passed to AddObjectAsTemplate as both template
        // and subtype.
        foreach (var controller in vmodelSearch.Controllers.Where(c => c.IsChecked && c.SelectedType != null))
        {
          controller.SelectedType.Set(PropertyType.PropOpcID, controller.OpcTag);
          controller.SelectedType.Set(PropertyType.DPROP_NAME, controller.Name);
          controller.SelectedType.Set<object>(PropertyType.State, controller.SelectedType[PropertyType.State].Definition.DefaultValue);
          var newDevice = Workspace.AddObjectAsTemplate(selectedObject, controller.SelectedType, controller.SelectedType);

          // Only devices that resolve to a parent controller produce an audit record.
          var parentController = Workspace.ControllerByObject(newDevice);
          if (parentController != null)
          {
            var addedMessage = "Добавлен, найденный ранее контроллер " + parentController.NameTypeConnectInfo;
            audit.AddRecord(addedMessage);
          }
        }
      }
      finally
      {
        AfterWorkWithAddressSpace();
      }
    }

    /// <summary>
    /// Shows the direct-connection search dialog. On OK, and with the add/delete right, each
    /// checked controller is added under the first selected object, or under the root's server
    /// object when nothing is selected. Its host address is set, and the new controllers are then
    /// handed together to the controllers list.
    /// </summary>
    private void SearchControllerDirect()
    {
      try
      {
        BeforeWorkWithAddressSpace();
        var audit = Locator.GetInstance<IAudit>();

        var vmodel = new ControllerSearchViewModel();

        if (Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodel, Melnoro.Strings.Properties.Resources.SearchAndAddControllersTitle) == MessageBoxResult.OK)
        {
          if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
            return;

          var pixav = StateVM.SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();

          var checkedControllers = vmodel.ControllerList.Where(controller => controller.IsChecked).ToList();

          var newControllers = new List<Controller>();
          foreach (var controller in checkedControllers)
          {
            var newController = Workspace.AddDetectedController(pixav, controller.Info, controller.CurrentInterface.IPSection);
            var addedMessage = "Добавлен, найденный ранее контроллер " + newController.NameTypeConnectInfo;
            audit.AddRecord(addedMessage);

            // Three cases for the host. An empty address starts auto-detection. An address that is
            // among the addresses the controller reports is used directly. Any other address is
            // first written to the controller by ChangeIPController inside a slow-operation
            // dialog. Example: reported {A}, entered B takes the third branch.
            if (string.IsNullOrWhiteSpace(controller.IpAddress))
              AutoDetectControllerIp(newController);
            else if (controller.IpAddresses.Contains(controller.IpAddress))
              newController.Agent.Host = controller.IpAddress;
            else
            {
              // The entered address is saved before the slow operation and assigned after it. The
              // host is therefore set to it even when ChangeIPController throws, because
              // RunSlowOperation only logs the exception.
              var savedIpAddress = controller.IpAddress;
              RunSlowOperation(Melnoro.Strings.Properties.Resources.SetControllerIpAddress, () => ControllerUtilsViewModels.ChangeIPController(newController.Agent));
              newController.Agent.Host = savedIpAddress;
            }
            newControllers.Add(newController);
          }

          Locator.GetInstance<ControllersListViewModel>().CheckNew(newControllers);
        }
        // Reached after both OK and cancel. The early return for a missing right leaves before
        // this line.
        vmodel.Cleanup();
      }
      finally
      {
        AfterWorkWithAddressSpace();
      }
    }

    /// <summary>
    /// Detects controller IP address and sets this IP address for the controller.
    /// </summary>
    /// <param name="controller">Controller which address shoud be detected and set</param>
    private void AutoDetectControllerIp(Controller controller)
    {
      // The kit is SecondDevice when the controllers list reports this agent as the selected
      // reserve controller, otherwise FirstDevice. The dialog can close through its auto-close
      // property or through the confirm button titled Cancel.
      var kit = Locator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent) ? KitNumber.SecondDevice : KitNumber.FirstDevice;
      var vmodel = new AutoDetectControllerIpAddressViewModel(controller, kit);
      Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodel, Melnoro.Strings.Properties.Resources.AutoDetectControllerIpTitle, MessageBoxButton.OK,
        new Config { AutoClosePropertyName = vmodel.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel });

      vmodel.Cleanup();

      // The host changes only when a non-empty address was detected, so a cancelled detection
      // leaves it as it was.
      if (string.IsNullOrEmpty(vmodel.DetectedAddress)) return;

      controller.Agent.Host = vmodel.DetectedAddress;
    }

    /// <summary>
    /// Enabled only for exactly one selected object whose definition ID is the direct, OPC3 or OPC5
    /// connect constant. An empty selection makes currentType null and fails at HasValue.
    /// </summary>
    private bool CanOpenSearchDevice()
    {
      // выбран сервер
      var objects = StateVM.SelectedObjects;
      var currentType = objects.FirstOrDefault()?.Definition.ID;
      return currentType.HasValue && objects.Count() == 1 && (currentType == (int)ObjectConsts.MelnoroDirectConnect || currentType == (int)ObjectConsts.MelnoroOpc3Connect || currentType == (int)ObjectConsts.MelnoroOpc5Connect);
    }

    /// <summary>
    /// Needs the add/delete right and a non-empty selection in which every object passes
    /// IRightLogic.IsAllowDelete. One disallowed object disables the whole command.
    /// </summary>
    private bool CanDeleteDevice()
    {
      if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
        return false;
      var objects = StateVM.SelectedObjects;
      return objects.Any() && objects.All(obj => Locator.GetInstance<IRightLogic>().IsAllowDelete(obj));
    }

    /// <summary>
    /// BeforeWorkWithAddressSpace runs before the try here. If it throws, AfterWorkWithAddressSpace
    /// is not called.
    /// </summary>
    private void DeleteNode()
    {
      BeforeWorkWithAddressSpace();
      try
      {
        var audit = Locator.GetInstance<IAudit>();
        // The selection is copied to a list before the items are unchecked, so the set of objects
        // to delete stays fixed even if unchecking changes SelectedObjects.
        var objects = StateVM.SelectedObjects.ToList();
        foreach (var comItem in StateVM.SelectedObjectsEx.ToList())
        {
          comItem.IsChecked = false;
        }
        foreach (var obj in objects)
        {
          // The parent controller and parent name are read before RemoveObject, while the object
          // is still in place, and are used for the audit record.
          var parentController = Workspace.ControllerByObject(obj);
          var parentName = obj.Parent()?.Name;
          //Удаление кеша
          CleanCache(obj);

          Workspace.RemoveObject(obj);
          // The audit text uses the parent controller's connection info when there is one,
          // otherwise the object's own name.
          var mes = "Удален объект " + (parentController?.NameTypeConnectInfo ?? obj.Name);
          audit.AddRecord(mes, parentName);
        }
        // After all removals the channels are reloaded once and the first channel is checked,
        // giving the tree a checked item again after the earlier unchecking.
        var controllers = Locator.GetInstance<ControllersListViewModel>();
        if (controllers != null)
        {
          controllers.ReloadChannels();
          controllers.CheckFirstChannel();
        }
      }
      finally
      {
        AfterWorkWithAddressSpace();
      }
    }
    /// <summary>
    /// Удаление кеша при удалении объекта
    /// </summary>
    private void CleanCache(IObjectBase obj)
    {
      // Only objects that belong to a controller have anything to clean: that controller's file
      // cache is cleared and its settings folder deleted.
      var parentController = Workspace.ControllerByObject(obj);
      if (parentController == null) return;

      FileCache.CleanCache(parentController);
      try
      {
        // Directory.Delete without the recursive flag throws when the folder is missing or not
        // empty. The failure is logged, and the object is still removed by the caller.
        Directory.Delete(parentController.SettingsFolder);
      }
      catch (Exception e)
      {
        LogManager.GetCurrentClassLogger().Error(e, $"Сбой при удалении папки контроллера {parentController.Name}");
      }

    }
    /// <summary>
    /// Builds the list of controller types allowed under the first selected object. If the list is
    /// empty, a message box names that object and nothing is added; otherwise the chosen type and
    /// subtype are added after OK.
    /// </summary>
    private void AddController()
    {
      try
      {
        BeforeWorkWithAddressSpace();
        var selectedObject = StateVM.SelectedObjects.FirstOrDefault();
        var newObjectVM = new AddObjectViewModel(TypeDevicesToBeAdded.Controller, selectedObject);
        if (newObjectVM.IsEmpty)
        {
          // контрллеров для добавления нет
          Service.MessageBox(ViewModelLocator.Instance.CurrentMainVM, string.Format(Melnoro.Strings.Properties.Resources.ThereAreNoDevicesAvailableToAddToTemplate, selectedObject.Name), global::Common.Strings.Properties.Resources.AddObject,
              MessageBoxButton.OK, MessageBoxImage.None);
          return;
        }
        if (Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, newObjectVM, global::Common.Strings.Properties.Resources.AddObject,
            MessageBoxButton.OKCancel, new Config { ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Add, CancelButtonTitle = global::Common.Strings.Properties.Resources.Close })
            != MessageBoxResult.OK)
          return;

        AddController(newObjectVM.SelectedObject, newObjectVM.SelectedSubType);
      }
      finally
      {
        AfterWorkWithAddressSpace();
      }
    }

    /// <summary>
    /// Adds the chosen controller under the first selected object, or under the root's server
    /// object, after writing the audit record. If the device has an interface property and the new
    /// controller links to objects, the first linked object's channel mode is then set from that
    /// interface.
    /// </summary>
    private void AddController(IObjectBase deviceToAdd, IObjectBase deviceSubType)
    {
      if (deviceToAdd == null) return;

      var audit = Locator.GetInstance<IAudit>();
      var parent = StateVM.SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();

      var deviceToAddName = deviceToAdd.Definition.Description;
      var addedMessage = string.Format(Melnoro.Strings.Properties.Resources.AddedControllerTemplate, deviceToAddName);
      var propsInInterfaces = deviceToAdd.Properties.Where(p => p.IsType(PropertyType.USPD_INTERFACE));
      // Only the first interface property and the first model property are used when there are
      // several.
      var selectedInterface = propsInInterfaces.Count() > 0 ? propsInInterfaces.First() : null;

      var propsModels = deviceToAdd.Properties.Where(p => p.IsType(PropertyType.USPD_MODIF));
      var selectedModel = propsModels.Count() > 0 ? propsModels.First() : null;

      int modelNumber;
      // The model text is used only when the property's range is non-negative, its value parses as
      // an int, and the KP_Modif description is not blank. Example: value 3 gives modelNumber 3
      // and the model template; a negative MinValue keeps the plain template.
      if (selectedModel != null && selectedModel.Definition.MaxValue >= 0 && selectedModel.Definition.MinValue >= 0 && int.TryParse(selectedModel.Value.ToString(), out modelNumber))
      {
        var modelName = ((KP_Modif)modelNumber).DescriptionExt();
        if (!string.IsNullOrWhiteSpace(modelName))
          addedMessage = string.Format(Melnoro.Strings.Properties.Resources.AddedControllerWithExecutionModelTemplate, deviceToAddName, modelName);
      }
      audit.AddRecord(addedMessage, parent.Name);

      var newController = Workspace.AddObjectAsTemplate(parent, deviceToAdd, deviceSubType);

      var linkedObjects = newController.Links.Select(l => l.To).ToList();
      // No interface property, or no links on the new controller, ends the method here, before the
      // channel mode and the agent states are set.
      if (selectedInterface == null || linkedObjects == null || linkedObjects.Count == 0) return;

      var props = linkedObjects.FirstOrDefault().Properties.Where(p => p.IsType(PropertyType.PropChannelMode));
      if (props == null || props.Count() == 0) return;

      var propMode = props.FirstOrDefault();

      // The interface property's value, read with argument 2, picks the mode: 2 gives Secondary, 1
      // or 0 gives Primary, and any other value leaves the mode unchanged.
      var uspdInterface = selectedInterface.Get<int>(2);
      if (uspdInterface == 2) propMode.Set(KP_Software.Secondary);
      else if (uspdInterface == 1 || uspdInterface == 0) propMode.Set(KP_Software.Primary);

      // Only an AgentController model with a Physical part gets its Connect and Manual states set
      // to true.
      var newControllerAgent = Workspace.ModelByObject(newController) as AgentController;
      if (newControllerAgent != null)
      {
        if (newControllerAgent?.Physical != null)
        {
          newControllerAgent.Physical.SetState(true, IKPBasis.ASUTP.KP_States.Connect);
          newControllerAgent.Physical.SetState(true, IKPBasis.ASUTP.KP_States.Manual);
        }
      }

    }
    /// <summary>
    /// Both web commands share this check, which needs a selected controller in the components
    /// view.
    /// </summary>
    private bool CanConnectToWeb()
    {
      return Locator.GetInstance<ComponentsConfigViewModel>().SelectedController != null;
    }

    private void RemoteWebOPC()
    {
      var selectedController = Locator.GetInstance<ComponentsConfigViewModel>().SelectedController;

      if (selectedController == null) return;

      // The embedded browser is built from the selected controller and the address space and shown
      // modally. Its result is not read.
      var vmodel = new WebBrowserViewModel(selectedController, AddressSpace);
      Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmodel, global::Common.Strings.Properties.Resources.AddObject,
          MessageBoxButton.OK);
    }

    /// <summary>
    /// Opens the selected controller's web page through Process.Start with a plain http URL.
    /// </summary>
    private void ConnectToWeb()
    {
      var selectedController = Locator.GetInstance<ComponentsConfigViewModel>().SelectedController;

      if (selectedController == null) return;

      // get a correct host - support adapters and USPD
      var host = Locator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(selectedController.Agent)
        ? selectedController.Agent.HostMP2
        : selectedController.Agent.Host;

      Process.Start("http://" + host);
    }

    #region AddModule

    /// <summary>
    /// Needs the add/delete right and exactly one selected module, which must be an AgentDevice.
    /// </summary>
    private bool CanDuplicateModule()
    {
      if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
        return false;
      // выбран агент устройства
      var modules = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModules;
      if (modules.Any() && modules.Count == 1)
        return modules.All(module => module is AgentDevice);

      return false;
    }

    private void DuplicateModule()
    {
      // Takes the first selected module as an AgentDevice. Any other type gives null, and the
      // method returns.
      var module = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModules.Select(m => m as AgentDevice).FirstOrDefault();
      if (module == null) return;
      // The components view's selected item is cleared before the copy. The channels are refreshed
      // only when Workspace.Copy returned a duplicate.
      Locator.GetInstance<ComponentsConfigViewModel>().RefreshSelectedItem(null);
      var dup = Workspace.Copy(module, module.Interface);

      if (dup != null) Locator.GetInstance<ComponentsConfigViewModel>().RefreshChannels(true);
    }

    /// <summary>
    /// Needs the add/delete right and exactly one selected module that IsInterfaceKP reports as an
    /// interface.
    /// </summary>
    private bool CanAddModule()
    {
      if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
        return false;

      // выбран интерфейс
      var vmodel = Locator.GetInstance<ComponentsConfigViewModel>();
      if (vmodel.SelectedModules.Count != 1) return false;
      return vmodel.SelectedModules.First().IsInterfaceKP();
    }

    /// <summary>
    /// Добавить устройство
    /// </summary>
    private void AddSelectedModule(Base selectedInterface, IObjectBase selectedObject, IObjectBase selectedSubType)
    {
      // Runs on the UI thread inside RunSlowOperation, so an exception here is logged rather than
      // thrown to the command. Nothing is added unless both selections are set and the workspace
      // reports a free number for the subtype on the selected controller.
      if (selectedObject == null || selectedSubType == null) return;
      var parentObject = StateVM.SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
      var controller = Locator.GetInstance<ComponentsConfigViewModel>().SelectedController;
      if (Workspace.CheckedFreeNumberFor(controller, selectedSubType.Definition))
      {
        var newDevice = Workspace.AddObjectAsTemplate(parentObject, selectedObject, selectedSubType, selectedInterface);
        if (newDevice != null)
        {
          MessengerInstance.Send(new ObjectsAddedByUserMessage(parentObject, newDevice));
          var newModule = Workspace.ModelByObject(newDevice);
          // The audit record names the device agent's selected interface when the new module is a
          // Device with an agent, otherwise the interface's own name.
          var interfaceNameToAddModule = selectedInterface.Name;
          var device = newModule as Device;
          if (device != null && device.Agent != null)
            interfaceNameToAddModule = device.Agent.SelectInterfaceName;

          var meter = newModule as Meter;
          // A new Meter is marked Taken before the workspace checks the module's parameters.
          if (meter != null) meter.SetState(true, IKPBasis.ASUTP.IU_States.Taken);

          Workspace.CheckModuleParametersAfterAdd(controller, newModule);

          Locator.GetInstance<IAudit>().AddRecord("Добавлен объект " + newDevice.Name + " в " + interfaceNameToAddModule, controller.NameTypeConnectInfo);
        }
      }
    }
    /// <summary>
    /// Добавить устройство
    /// </summary>
    private void AddModule()
    {
      // The first selected module is the interface. Its object is the master that the list of
      // addable types is built from.
      try
      {
        BeforeWorkWithAddressSpace();
        var selectedInterface = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModules.FirstOrDefault();
        if (selectedInterface == null) return;

        var logic = Locator.GetInstance<IRightLogic>();

        var master = selectedInterface.Object;

        var newModuleVM = new AddObjectViewModel(TypeDevicesToBeAdded.Module, master);

        if (newModuleVM.IsEmpty)
        {
          // устройств для добавления нет
          Service.MessageBox(ViewModelLocator.Instance.CurrentMainVM, string.Format(Melnoro.Strings.Properties.Resources.ThereAreNoDevicesAvailableToAddToTemplate, master.Name), global::Common.Strings.Properties.Resources.AddObject,
              MessageBoxButton.OK, MessageBoxImage.None);
          return;
        }

        if (Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, newModuleVM, global::Common.Strings.Properties.Resources.AddObject,
            MessageBoxButton.OKCancel, new Config { ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Add, CancelButtonTitle = global::Common.Strings.Properties.Resources.Close })
            != MessageBoxResult.OK)
          return;

        // The add runs in RunSlowOperation. The selections are captured from the dialog view model
        // when the operation executes.
        RunSlowOperation(global::Common.Strings.Properties.Resources.AddObject, () => AddSelectedModule(selectedInterface, newModuleVM.SelectedObject, newModuleVM.SelectedSubType));
      }
      finally
      {
        AfterWorkWithAddressSpace();
      }

    }
    #endregion

    #region Apply Template IU
    /// <summary>
    /// Применить актуальный шаблон интерфейса подключения
    /// </summary>
    private void ApplyTemplateIU()
    {
      // Reloads the connection interface template for each selected module, in selection order,
      // from a copied list.
      try
      {
        BeforeWorkWithAddressSpace();
        var listRefreshTemplateIu = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModules.ToList();
        var workSpace = Workspace;
        foreach (var module in listRefreshTemplateIu)
        {
          workSpace.ReloadTemplateIu(module);
        }
      }
      finally
      {
        AfterWorkWithAddressSpace();
      }

    }
    #endregion
 
    private void RemoveModule()
    {
      try
      {
        BeforeWorkWithAddressSpace();
        var listRemoveModules = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModules.ToList();
        var workSpace = Workspace;
        // The parent of the selected module is read before UncheckAll and before any removal, so
        // the final refresh targets the parent as it was.
        var parentModule = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModule.Parent;
        Locator.GetInstance<ComponentsConfigViewModel>().UncheckAll(false);

        foreach (Base module in listRemoveModules)
        {
          var moduleName = module.Name;

          var isAgentDevice = module is AgentDevice;
          var interfaceName = string.Empty;
          if (isAgentDevice)
          {
            var agentModule = module as AgentDevice;
            interfaceName = " в " + agentModule.SelectInterfaceName;
          }

          // The parent controller is looked up before Remove, while the module's object is still
          // in place. The audit record accepts a null controller, but the removal message is sent
          // only when one was found.
          var parentController = workSpace.ControllerByObject(module.Object);
          module.Remove();
          Locator.GetInstance<IAudit>().AddRecord("Удален объект " + moduleName + interfaceName, parentController?.NameTypeConnectInfo);

          if (parentController != null)
            MessengerInstance.Send(new ObjectRemovedByUserMessage(parentController, module));
        }

        Locator.GetInstance<ComponentsConfigViewModel>().RefreshSelectedItem(parentModule);
      }
      finally
      {
        AfterWorkWithAddressSpace();
      }

    }
    /// <summary>
    /// Ограничение на удаление устройства
    /// </summary>
    private bool CanRemoveModule()
    {
      // Needs the add/delete right, a non-empty selection, and every selected module being
      // something other than a Controller for which CanDelete returns true.
      if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
        return false;
      var selectedObjects = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModules;
      if (selectedObjects.Any())
        return selectedObjects.All(module => !(module is Controller) && module.CanDelete());

      return false;
    }

    /// <summary>
    /// Template reload uses the add/delete right too, and requires every selected module to be an
    /// AgentMeter.
    /// </summary>
    private bool CanReloadTemplateIU()
    {
      if (!Locator.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.AddingDeletingObject))  // отсутсвует уровень доступа
        return false;
      var selectedObjects = Locator.GetInstance<ComponentsConfigViewModel>().SelectedModules;
      if (selectedObjects.Any())
        return selectedObjects.All(module => module is AgentMeter);

      return false;
    }

    private void AfterWorkWithAddressSpace()
    {
    }

    /// <summary>
    /// Stops the service page's diagnostics before the address space is changed. The handlers call
    /// this before their work and call AfterWorkWithAddressSpace in a finally block.
    /// </summary>
    private void BeforeWorkWithAddressSpace()
    {
      Locator.GetInstance<ServiceViewModel>().StopDiagnosticsSilence();
    }

    private void ShowDevelop()
    {
      // The workspace is refreshed with false once the modal developer dialog returns.
      Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, new DeveloperViewModel(), "Режим отладки");
      Workspace.Refresh(false);
    }

    private void CredentialArchive()
    {
      // Works on the controller that owns the first selected object, or the root's server object.
      // Without a controller and its agent the method returns before any dialog is shown.
      var pixav = Locator.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
      var controller = Locator.GetInstance<Workspace>().ControllerByObject(pixav);

      if (controller == null || controller.Agent == null) return;

      // Выбор файла архива учетных данных
      var dialog = Service.OpenFileDialogService("Файл архива учетных данных (*.arc)|*.arc",
        multiselect: true, checkPathExists: true, caption: "Выберите файл архива учетных данных", checkFileExists: false);

      // The dialog allows multiple files but only FileName is used. With checkFileExists false, a
      // path to a file that does not exist can reach Load.
      if (!dialog.Confirmed) return;  // Диалог закрыт не кнопкой "открыть"
      var archivePath = dialog.FileName;

      var vm = new CredentialArchiveViewModel(controller.Agent, archivePath);
      // Load runs before the window opens, so the viewer is shown with the archive already loaded.
      vm.Load();
      Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Просмотрщик архива учетных данных");
    }

    private void TuneDialog()
    {
      // Opens the tuning dialog for the first selected object, or the root's server object, with
      // the current address space and workspace.
      var pixav = StateVM.SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
      Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, new TuneViewModel(AddressSpace, Workspace, pixav), "Tune develop");
    }

    /// <summary>
    /// Показать справку
    /// </summary>
    private void ShowHelpByIndex(HelpIndex helpIndex)
    {
      // Opens the help file at DocPath combined with HelpFileName, at the topic whose ID is the
      // enum's integer value as text. The null parent gives the help window no owner control.
      Help.ShowHelp(null, Path.Combine(Melnoro.ViewModel.Properties.Settings.Default.DocPath, Melnoro.ViewModel.Properties.Settings.Default.HelpFileName), HelpNavigator.TopicId, ((int)helpIndex).ToString());
    }
  }
}
