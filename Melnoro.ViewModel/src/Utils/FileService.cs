/*
 * Runs service operations on a controller behind modal progress dialogs: receiving and sending
 * files, reading configuration, power profiles, status and identification, and writing
 * configuration, network settings and logs. Each operation builds a worker, either the Linux/IEC
 * kind (ConfigReaderWriter, FileReaderIEC) or the other kind (ConfigReader, ConfigWriter,
 * FileReader). It chooses the main or reserve side, mostly from the controller list selection, and
 * hands the worker to a ServiceWorkProgressViewModel shown with ShowModal, where the Cancel button
 * calls StopService. An operation succeeds only when the worker's Succeded flag is set and the
 * dialog did not return Cancel. Write operations put one worker per host into a dictionary and run
 * them one after another through ShowProgress. Every service comes from the static locator, so
 * SetServiceLocator has to be called before anything else.
 */
namespace Melnoro.ViewModel.Utils
{
  using Dialogs;
  using Grid;
  using Grid.Commands;
  using GalaSoft.MvvmLight.Threading;
  using lib60870;
  using CommonServiceLocator;
  using NLog;
  using Melnoro.CfgFiles.Common;
  using Melnoro.IKPBasis;
  using Melnoro.IKPBasis.Common;
  using Melnoro.IKPBasis.IEC60870;
  using Melnoro.IKPBasis.KP;
  using Melnoro.Model.KP;
  using Melnoro.Model.KP.Channels;
  using Melnoro.Model.KP.Interfaces;
  using Melnoro.Model.KP.Objects;
  using Melnoro.Model.Services;
  using Melnoro.Model.Services.Commands;
  using Melnoro.Model.Services.ConfigurationController;
  using Melnoro.Model.Services.FileTransfer;
  using Melnoro.Model.Services.FileTransfer.Writers;
  using Melnoro.Model.Services.IEC60870;
  using Melnoro.Model.Services.PowerProfiles;
  using Melnoro.Strings.Properties;
  using Melnoro.ViewModel.DialogViewModels;
  using Melnoro.ViewModel.DialogViewModels.CheckConnection;
  using Melnoro.ViewModel.Main;
  using Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles;
  using Melnoro.ViewModel.PageViewModels.Service;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using global::Common.Strings;
  using Melnoro.Function.KP;
  using Melnoro.Logic.KP;
  using ConfigReaderWriter = Melnoro.Model.Services.ConfigurationController.ConfigReaderWriter;

  public static class FileService
  {
    /// <summary>
    /// Shared by every method in the class. It stays null until SetServiceLocator assigns it, so
    /// any earlier call fails with a NullReferenceException on its first GetInstance.
    /// </summary>
    private static IServiceLocator _serviceLocator;

    /// <summary>
    /// Downloads the named files from the selected controller on the given side. It returns false,
    /// with cancelled left false and no dialog shown, when no controller is selected. cancelled
    /// becomes true only when the progress dialog closes with Cancel.
    /// </summary>
    public static bool RecieveFiles(KP_HotReserveType type, out bool cancelled, bool fastRead, params string[] fileNames)
    {
      cancelled = false;

      ViewModelState viewModelState = _serviceLocator.GetInstance<ViewModelState>();
      Workspace workspace = _serviceLocator.GetInstance<Melnoro.Model.KP.Workspace>();

      // With several controllers selected, only the first one in selection order is used.
      var selectedController = viewModelState.SelectedObjects.FirstOrDefault(o => o.IsController());

      if (selectedController == null)
        return false;

      // The explicit cast throws InvalidCastException when the workspace model for the object is
      // not an AgentController.
      var agentController = (AgentController)workspace.ModelByObject(selectedController);

      // MP-type controllers force the IEC reader into the same mode the fastRead flag selects,
      // whatever the caller passed.
      var agentForceIec = ExtensionsModel.IsMPControllerType(agentController);

      ControllerServiceBase aFileReader;
      AgentControllerIEC agentControllerIec;
      // The IEC reader is used only when OnLinux reports true and also returns a non-null IEC
      // agent. Every other case falls back to FileReader, which takes no fastRead or count
      // argument.
      if (agentController.OnLinux(out agentControllerIec) && agentControllerIec != null)
        aFileReader = new FileReaderIEC(agentControllerIec, _serviceLocator, fileNames, fileNames.Count(), fastRead || agentForceIec, false, type);
      else
        aFileReader = new FileReader(agentController, _serviceLocator, fileNames, type);
      ControllersListViewModel controllersListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
      // The reserve address goes into the connection string only when type is a reserve type, so
      // the dialog names the side actually being read.
      var sConnection = agentController.GetConnectionString(type.IsReserveController());

      ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(global::Common.Strings.Properties.Resources.RecievingFilesTitle, sConnection, aFileReader, fastRead);

      // The dialog closes itself through the view model's auto-close property when the worker
      // finishes. Its single button is relabelled Cancel, acts as a cancel button, and calls
      // StopService to stop the worker early.
      var res = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
      {
        AutoClosePropertyName = vm.AutoClosePropertyName,
        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
        UseButtonOkAsCancel = true,
        CancelHandler = () => vm.StopService()
      });

      // A reader that finished successfully still gives false when the user pressed Cancel,
      // because result requires both conditions.
      cancelled = res == MessageBoxResult.Cancel;
      var result = aFileReader.Succeded && !cancelled;
      vm.Cleanup();

      return result;
    }

    /// <summary>
    /// Convenience overload that always reads from the main controller.
    /// </summary>
    public static bool RecieveFiles(out bool cancelled, bool fastRead, params string[] fileNames)
    {
      return RecieveFiles(KP_HotReserveType.MainController, out cancelled, fastRead, fileNames);
    }

    /// <summary>
    /// Reads power profile archives for the given date range. The IEC path runs three dialogs in a
    /// fixed order: time-sync configuration, accounting configuration, then the profiles, and it
    /// stops at the first one that fails or is cancelled. A controller that is not an
    /// AgentControllerIEC gets no read and the method returns false. BeforeReadData and
    /// AfterReadData always bracket the call, because the finally block runs even on early return.
    /// </summary>
    public static bool ReadPowerProfilesByRange(AgentController agentController,   DateTime startDate,  DateTime endDate)
    {
      // range keeps the caller's unshifted bounds. Later it goes to AddPowerProfiles together with
      // the timezone, while the reader itself gets a shifted copy.
      RangeDate range = new RangeDate(startDate, endDate);

      var readResult = false;
      try
      {
        _serviceLocator.GetInstance<ServiceViewModel>().BeforeReadData(readCounters: false, readConfig: true);

        if (agentController  is AgentControllerIEC)
        {
          // Чтение конфигурации (СОЕВ)
          var configReader = new Melnoro.Model.Services.IEC60870.ConfigReaderWriter(agentController, ConfigOperationType.ReadControllerTimeInfo, _serviceLocator, KP_HotReserveType.MainController);
          // The selection only decides which address the dialog shows. All three readers are built
          // with MainController regardless.
          var isReserve = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agentController);
          var strConnection = agentController.GetConnectionString(isReserve);

          ServiceWorkProgressViewModel vmTime = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.ReadingConfig, strConnection, configReader, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmTime, vmTime.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vmTime.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vmTime.StopService()
          });
          vmTime.Cleanup();
          // The accounting step is only attempted when the time configuration read succeeded and
          // was not cancelled.
          readResult = configReader.Succeded && (showModal != MessageBoxResult.Cancel);

          // Returning here still runs the finally block, so AfterReadData is reported even when
          // the sequence stops after the first step.
          if (!readResult)
            return readResult;
          // Чтение конфигурации (СЧЕТЧИКИ)
          var configReaderAccounting = new Melnoro.Model.Services.IEC60870.ConfigReaderWriter(agentController, ConfigOperationType.ReadControllerAccountingInfo, _serviceLocator, KP_HotReserveType.MainController);
          var vmAccounting = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.ReadingConfig, strConnection, configReaderAccounting, false);
          showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmAccounting, vmAccounting.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vmAccounting.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vmAccounting.StopService()
          });
          vmAccounting.Cleanup();
          readResult = configReaderAccounting.Succeded && (showModal != MessageBoxResult.Cancel);

          if (!readResult)
            return readResult;
          // корректируем старт и конец для количества суток задвоении с учетом времени в ntptimezone контроллера
          var timezone = agentController.Physical.SOEV.NTPTimezone;

          startDate.AddDays(((timezone > 0 ? -1 : 0)));
          // The shift is applied to this copy and not to range. With a timezone of 3, AddHours(-3)
          // moves the copy's bounds three hours earlier, and the copy's day count then sizes the
          // reader.
          RangeDate newRangeDate = new RangeDate(range.Begin, range.End);
          newRangeDate.AddHours(-timezone);
          var numberDays = newRangeDate.TotalDays();
          var powerProfilesReader = new PowerProfilesReader(agentController, newRangeDate, _serviceLocator, (int) numberDays);

          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.ReadingPowerProfiles, strConnection, powerProfilesReader, false);
          showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });

          vm.Cleanup();
          // AllRecords is passed to the power profile view whatever readResult is, so records
          // gathered before a failure or cancellation are still shown.
          readResult = powerProfilesReader.Succeded && (showModal != MessageBoxResult.Cancel);
          IDictionary<DateTime, ArchRecord> allRecords = powerProfilesReader.AllRecords;
          _serviceLocator.GetInstance<PowerProfilesMainViewModel>().AddPowerProfiles(allRecords, range, timezone);
          _serviceLocator.GetInstance<PowerProfilesMainViewModel>().Refresh();
        }
      }
      finally
      {
        // Runs on every exit path, including the early returns and the non-IEC case, always with
        // successReadConfig and readCounters set to true.
        _serviceLocator.GetInstance<ServiceViewModel>().AfterReadData(successReadConfig: true, readCounters: true);
      }
      return readResult;
    }


    /// <summary>
    /// Reads one day: from today's midnight to the next midnight, both taken from the local clock.
    /// </summary>
    public static bool ReadPowerProfiles(AgentController agentController)
    {
      DateTime startDate;
      DateTime endDate;
      startDate = DateTime.Now.Date;
      endDate = DateTime.Now.Date.AddDays(1);
      return ReadPowerProfilesByRange(agentController, startDate, endDate);

    }

    /// <summary>
    /// Reads the 30 days before today. Both bounds are truncated to midnight, so when called at
    /// 15:00 on day D the range is from D-30 at 00:00 to D at 00:00.
    /// </summary>
    public static bool ReadPowerProfilesByMonth(AgentController agentController)
    {
      DateTime startDate;
      DateTime endDate;

      startDate = DateTime.Now.AddDays(-30).Date;
      endDate = DateTime.Now.Date;
      return ReadPowerProfilesByRange(agentController, startDate, endDate);
    }

    /// <summary>
    /// Shows the interval dialog, then reads with whatever start and end the view model holds
    /// afterwards. The dialog's result is not checked.
    /// </summary>
    public static bool ReadPowerProfilesAtTheRequestedInterval(AgentController agentController, SetTimeRangeViewModel trItervalVM)
    {
      var title = string.Format(Melnoro.Strings.Properties.Resources.SelecteIntervalFor,
        Melnoro.Strings.Properties.Resources.PowerProfilesRequest_Genitive);

      Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, trItervalVM, title, MessageBoxButton.OK);
      return ReadPowerProfilesByRange(agentController, trItervalVM.DateTimeStart, trItervalVM.DateTimeEnd);
    }
    public static bool ReadPowerProfilesByInterval(AgentController agentController)
    {

      var trItervalVM = new SetTimeRangeViewModel();

      Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, trItervalVM, "Выберите интервал профилей мощности");
      return false;

    }

    /// <summary>
    /// Picks the reserve side when the controller list has the reserve selected, otherwise the main
    /// side.
    /// </summary>
    public static bool ReadNetworkConfig(AgentController agentController, out bool cancelled)
    {
      var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();

      KP_HotReserveType type = controllersList.IsSelectedReserveController(agentController)
        ? KP_HotReserveType.Reserve
        : KP_HotReserveType.MainController;

      return ReadNetworkConfigFor(agentController, type, out cancelled);
    }

    /// <summary>
    /// Reads only the network part of the configuration, and only for Linux controllers. For other
    /// controllers it returns false with cancelled still false. If BeforeReadConfig sets bExit, the
    /// method returns false before any read, and AfterReadConfig still runs from finally.
    /// </summary>
    public static bool ReadNetworkConfigFor(AgentController agentController, KP_HotReserveType type, out bool cancelled)
    {
      bool success = false;
      cancelled = false;
      try
      {
        bool bExit;

        _serviceLocator.GetInstance<ServiceViewModel>().BeforeReadConfig(out bExit);
        if (bExit)
          return false;

        if (agentController.OnLinux())
        {

          // ConfigReaderWriter here is the alias from the using directives, the
          // ConfigurationController type, not the IEC60870 type named in full in
          // ReadPowerProfilesByRange. SelectDeviceTypeByUser is passed so unknown devices can be
          // typed by the user during the read.
          var aConfigRW = new ConfigReaderWriter(agentController,
            ConfigOperationType.ReadOnlyNetworkConfig,
            _serviceLocator, SelectDeviceTypeByUser, null, type);


          var strConnection = agentController.GetConnectionString(type.IsReserveController());

          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.ReadingConfig, strConnection, aConfigRW, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });

          // cancelled follows only the dialog result. success also needs the worker's Succeded
          // flag.
          cancelled = showModal == MessageBoxResult.Cancel;
          success = aConfigRW.Succeded && !cancelled;
          vm.Cleanup();
        }
      }
      finally
      {
        _serviceLocator.GetInstance<ServiceViewModel>().AfterReadConfig(true);
      }

      return success;
    }

    /// <summary>
    /// Reads the accounting configuration set. Controllers on Linux with an OPC channel skip
    /// PrepareController. For all others, a false result from PrepareController ends the method
    /// with false before any dialog is shown.
    /// </summary>
    public static bool ReadAccountingConfig( AgentController agentController)
    {
      var forceIec = agentController.OnLinuxWithOPCChannel();
      var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();
      KP_HotReserveType type = controllersList.IsSelectedReserveController(agentController)
        ? KP_HotReserveType.Reserve
        : KP_HotReserveType.MainController;

      if(!forceIec && !ControllerUtilsViewModels.PrepareController(agentController, type)){return false;}

      // read configs
      var configReader = new ConfigReader(agentController, _serviceLocator,
        ConfigSet.Accounting, SelectDeviceTypeByUser,(action) => { action(); } ,type);


     bool isReserve = false ;
     string strConnection = agentController.GetConnectionString(isReserve);

      ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.ReadingConfig, strConnection, configReader, false);

      var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
      {
        AutoClosePropertyName = vm.AutoClosePropertyName,
        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
        UseButtonOkAsCancel = true,
        CancelHandler = () => vm.StopService()
      });
      vm.Cleanup();
      return configReader.Succeded && (showModal != MessageBoxResult.Cancel);
    }
    
    /// <summary>
    /// Any exception is logged and swallowed, and the method returns false. AfterReadConfig is
    /// called through finally after BeforeReadConfig.
    /// </summary>
    public static bool ReadKPStatus(AgentController agent)
    {
      bool success = false;

      try
      {
        bool bExit;

        _serviceLocator.GetInstance<ServiceViewModel>().BeforeReadConfig(out bExit);
        if (bExit)
          return success;

        AgentControllerIEC agentControllerIec;
        // Linux controllers that yield an IEC agent get a StatusPoll through ConfigReaderWriter in
        // a progress dialog. All other controllers are polled through
        // ControllerUtilsViewModels.StatusPollController, without this dialog.
        if (agent.OnLinux(out agentControllerIec) && agentControllerIec != null)
        {
          var isReserve = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agent);
          KP_HotReserveType type = isReserve
            ? KP_HotReserveType.Reserve
            : KP_HotReserveType.MainController;

          // A status poll passes neither a device-type callback nor a parameter dictionary, so
          // unknown devices are not offered to the user here.
          var configReader = new ConfigReaderWriter(agent, ConfigOperationType.StatusPoll, _serviceLocator, null, null, type);

          var strConnection = agent.GetConnectionString(isReserve);
          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.StatusPoll, strConnection, configReader, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });
          vm.Cleanup();
          success = configReader.Succeded && (showModal != MessageBoxResult.Cancel);

          // The outcome is logged at Info level with the connection string, using the localized
          // success or failure word.
          var sState= success ? Melnoro.Strings.Properties.Resources.Successfully : Melnoro.Strings.Properties.Resources.Unsuccessfully;
          LogManager.GetCurrentClassLogger().Info("{0} контроллера {1} завершен: {2}", Melnoro.Strings.Properties.Resources.StatusPoll,
            strConnection, sState);
        }

        else
          success = ControllerUtilsViewModels.StatusPollController(agent);

      }
      catch (Exception ex)
      {
        LogManager.GetCurrentClassLogger().Error("Ошибка при чтении статуса устройства: {0}", ex.Message);
      }
      finally
      {
        _serviceLocator.GetInstance<ServiceViewModel>().AfterReadConfig(true);
      }


      return success;
    }

    /// <summary>
    /// Identifies the controller. Linux controllers use an IdentificateCP operation in a progress
    /// dialog; others go through ControllerUtilsViewModels.IdentificationController. There is no
    /// catch here, so exceptions reach the caller after AfterReadConfig has run.
    /// </summary>
    public static bool ReadKPInfo(AgentController agentController)
    {
      bool success = false;

      try
      {
        bool bExit;

        _serviceLocator.GetInstance<ServiceViewModel>().BeforeReadConfig(out bExit);
        if (bExit)
          return success;

        // The side is taken from the list selection and used both for the worker's hot-reserve
        // type and for the connection string.
        var isReserve = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agentController);
        KP_HotReserveType type = isReserve
          ? KP_HotReserveType.Reserve
          : KP_HotReserveType.MainController;

        if (agentController.OnLinux())
        {
          var identificationReader = new ConfigReaderWriter(agentController, ConfigOperationType.IdentificateCP, _serviceLocator, SelectDeviceTypeByUser, null, type);
          var strConnection = agentController.GetConnectionString(isReserve);
          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.Identification, strConnection, identificationReader, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });
          vm.Cleanup();
          success = identificationReader.Succeded && (showModal != MessageBoxResult.Cancel);
        }
        else
          success = ControllerUtilsViewModels.IdentificationController(agentController, type);


      }
      finally
      {
        _serviceLocator.GetInstance<ServiceViewModel>().AfterReadConfig(true);
      }

      return success;
    }

    /// <summary>
    /// Вычитывает конфигурацию для заданного контроллера из горячего резерва
    /// </summary>
    public static bool ReadHotStandbyConfig(AgentController agentController, KP_HotReserveType hotReserveType)
    {
      bool success = false;

      // The dialog title is the localized config-reading title with a hot-standby suffix added.
      string title = Melnoro.Strings.Properties.Resources.ReadingConfig + " ГР";
      string error = string.Empty;

      try
      {
        bool bExit;

        // acceptHotReserveError is set only here, so BeforeReadConfig is told that hot-reserve
        // errors are acceptable for this read.
        _serviceLocator.GetInstance<ServiceViewModel>().BeforeReadConfig(out bExit, acceptHotReserveError: true);
        if (bExit)
          return false;

        // On Linux the side the caller asked for is read directly. On the other path that side is
        // replaced by the one FindedMainControllerInHotStandby picks.
        if (agentController.OnLinux())
        {
          var configOperationType = ConfigOperationType.ReadOnlyHotStandbyConfig;
          var aConfigRW = new ConfigReaderWriter(agentController, configOperationType, _serviceLocator, SelectDeviceTypeByUser, null, hotReserveType);
          var isReserve = hotReserveType.IsReserveController();
          var strConnection = agentController.GetConnectionString(isReserve);

          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(title, strConnection, aConfigRW, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });
          vm.Cleanup();
          success = aConfigRW.Succeded && (showModal != MessageBoxResult.Cancel);
        }
        else
        {
          KP_HotReserveType writableType;
          // When no controller of the pair can be reached, the user sees an error and the method
          // returns false before any read. The finally block still calls AfterReadConfig.
          if (!ControllerUtilsViewModels.FindedMainControllerInHotStandby(agentController, out writableType))
          {
            Dialogs.Service.ShowError("Отсутсвует подключение ко всем контроллерам из пары!", title);
            return false;
          }

          // The side passed in is the one found in the pair, not hotReserveType, and the
          // connection string below follows that same side.
          var configReader = new ConfigReader(agentController, _serviceLocator,
            ConfigSet.HotStandby, SelectDeviceTypeByUser,(action) => { action(); }, writableType);

          var isReserve = writableType.IsReserveController();
          string strConnection = agentController.GetConnectionString(isReserve);

          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(title, strConnection, configReader, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });
          vm.Cleanup();
          success = configReader.Succeded && (showModal != MessageBoxResult.Cancel);
        }
      }
      finally
      {
        _serviceLocator.GetInstance<ServiceViewModel>().AfterReadConfig(true);
      }

      if (!success && !string.IsNullOrWhiteSpace(error))
      {
        Dialogs.Service.ShowError(error, title);
      }

      return success;
    }

    /// <summary>
    /// Reads hot-standby configuration from the side selected in the controller list.
    /// </summary>
    public static bool ReadHotStandbyConfig(AgentController agentController)
    {
      var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();
      KP_HotReserveType type = controllersList.IsSelectedReserveController(agentController)
        ? KP_HotReserveType.Reserve
        : KP_HotReserveType.MainController;

      return ReadHotStandbyConfig(agentController, type);
    }

    /// <summary>
    /// Reads the full controller configuration through one of three branches. Old IEC agents are
    /// handled first, then Linux controllers, then all others. fullRead matters only in the last
    /// branch, where it chooses ConfigSet.Full over ConfigSet.Default. Every exit after
    /// BeforeReadConfig goes through the finally that calls AfterReadConfig.
    /// </summary>
    public static bool ReadConfig(AgentController agentController, bool fullRead)
    {
      bool success = false;

      string title = Melnoro.Strings.Properties.Resources.ReadingConfig;
      string error = string.Empty;

      try
      {
        bool bExit;

        _serviceLocator.GetInstance<ServiceViewModel>().BeforeReadConfig(out bExit);
        if (bExit)
          return false;

        // This type test comes before the OnLinux test, so an old IEC agent always takes this
        // branch even if it would also count as Linux. The branch returns directly.
        if (agentController is AgentControllerIEC_OLD)
        {
          var configReader = new ConfigReaderWriter(agentController, ConfigOperationType.ReadConfig, _serviceLocator, SelectDeviceTypeByUser, null);
          ControllersListViewModel controllersListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
          bool isReserve = false;
          var strConnection = agentController.GetConnectionString(isReserve);

          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.ReadingConfig, strConnection, configReader, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });
          vm.Cleanup();
          success = configReader.Succeded && (showModal != MessageBoxResult.Cancel);

          return success;
        }

        if (agentController.OnLinux())
        {
          ControllerServiceBase aConfigReader;
          var isReserve = _serviceLocator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agentController);
          var hotReserveType = isReserve
            ? KP_HotReserveType.Reserve
            : KP_HotReserveType.MainController;

          // The worker reads from whichever side is selected in the controller list.
          aConfigReader = new ConfigReaderWriter(agentController, ConfigOperationType.ReadConfig, _serviceLocator, SelectDeviceTypeByUser, null, hotReserveType);

          var strConnection = agentController.GetConnectionString(isReserve);

          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(title, strConnection, aConfigReader, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });
          vm.Cleanup();
          success = aConfigReader.Succeded && (showModal != MessageBoxResult.Cancel);
        }
        else
        {
          bool isHotReserveActive = false;
          var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();
          var isReserve = controllersList.IsSelectedReserveController(agentController);
          KP_HotReserveType writableType = isReserve
            ? KP_HotReserveType.Reserve
            : KP_HotReserveType.MainController;

          // With hot reserve active, the side to read is chosen by
          // FindedMainControllerInHotStandby, replacing the list selection, and PrepareController
          // is skipped.
          if (agentController.IsHotReserveActive())
          {
            KP_HotReserveType w;
            if (!ControllerUtilsViewModels.FindedMainControllerInHotStandby(agentController, out w))
            {
              Dialogs.Service.ShowError("Отсутсвует подключение ко всем контроллерам из пары!", title);
              return false;
            }

            writableType = w;
            isHotReserveActive = true;
          }
          
          // PrepareController runs only when hot reserve is inactive. If it returns false, the
          // read is abandoned with false.
          if (!isHotReserveActive && !ControllerUtilsViewModels.PrepareController(agentController,  writableType))
          {
            return false;
          }

          // Full reads the complete set. Default reads the standard subset that ConfigReader
          // defines.
          var configSet = fullRead ? ConfigSet.Full : ConfigSet.Default;
          var configReader = new ConfigReader(agentController, _serviceLocator,
            configSet, SelectDeviceTypeByUser, (action) =>
            {
              action();
            },writableType);

          isReserve = false;
          string strConnection = agentController.GetConnectionString(isReserve);

          ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.ReadingConfig, strConnection, configReader, false);
          var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
          {
            AutoClosePropertyName = vm.AutoClosePropertyName,
            ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
            UseButtonOkAsCancel = true,
            CancelHandler = () => vm.StopService()
          });
          vm.Cleanup();
          success = configReader.Succeded && (showModal != MessageBoxResult.Cancel);
        }
      }
      finally
      {
        _serviceLocator.GetInstance<ServiceViewModel>().AfterReadConfig(true);
      }

      if (!success && !string.IsNullOrWhiteSpace(error))
      {
        Dialogs.Service.ShowError(error, title);
      }

      return success;
    }


    /// <summary>
    /// Uploads files to the first selected controller, on the side selected in the controller list.
    /// The preScript and the post-script callback are handed to FileWriter along with the files.
    /// </summary>
    public static bool SendFiles(FileData preScript, FileWriter.GetPostScript getPostScript, params FileData[] files)
    {
      ViewModelState viewModelState = _serviceLocator.GetInstance<ViewModelState>();
      Workspace workspace = _serviceLocator.GetInstance<Melnoro.Model.KP.Workspace>();

      var agentController = (AgentController)workspace.ModelByObject(viewModelState.SelectedObjects.FirstOrDefault(o => o.IsController()));

      ControllersListViewModel controllersListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
      // The same selection flag decides both the writer's hot-reserve type and the address in the
      // connection string.
      bool isReserve = controllersListViewModel.IsSelectedReserveController(agentController);
      KP_HotReserveType hotReserveType = isReserve
        ? KP_HotReserveType.Reserve
        : KP_HotReserveType.MainController;

      FileWriter aFileWriter = new FileWriter(agentController, hotReserveType, _serviceLocator, files, preScript, getPostScript);
      var sConnection = agentController.GetConnectionString(isReserve);

      ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(global::Common.Strings.Properties.Resources.SendingFilesTitle, sConnection, aFileWriter, false);
      var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
      {
        AutoClosePropertyName = vm.AutoClosePropertyName,
        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
        UseButtonOkAsCancel = true,
        CancelHandler = () => vm.StopService()
      });
      vm.Cleanup();
      return aFileWriter.Succeded && (showModal != MessageBoxResult.Cancel);
    }

    /// <summary>
    /// Checks a precondition for writing. Linux controllers of the KPR type need at least one
    /// center channel that uses IEC 60870-5-101 or -104. If none is found, an error is shown,
    /// titled with the full-config-write step, and the method returns false. All other controllers
    /// pass without any check.
    /// </summary>
    public static bool CanWrite(AgentController agentController)
    {
      var error = Melnoro.Strings.Properties.Resources.StepWriteFullConfig;

      if (agentController.OnLinux() && agentController.IsKPRControllerType())
      {
        bool found = false;
        // The loop stops at the first matching channel. An empty Centers collection leaves found
        // false, so the write is refused.
        foreach (var v in agentController.Physical.Centers)
        {
          if (v is ChannelPU_101 || v is ChannelPU_104)
          {
            found = true;
            break;
          }
        }

        if (!found)
        {
          Dialogs.Service.ShowError("Внимание! Запись уставок невозможна без единого центра работающего по протоколу МЭК 870-5", error);
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Writes the accounting configuration to one side, or to both when writeAll is true. Each
    /// worker is keyed by its side's host name, and ShowProgress runs them in turn. When writeAll
    /// is true, Host and HostMP2 must differ, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    public static bool WriteAccountingConfig(AgentController agentController, bool writeAll = false)
    {
      var writers = new Dictionary<string, ControllerServiceBase>();
       
      foreach (var v in new[] { KP_HotReserveType.MainController, KP_HotReserveType.Reserve })
      {
        AgentControllerIEC agentControllerIec;
        if (!writeAll)
        {
          var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();
          bool isReserve = controllersList.IsSelectedReserveController(agentController);
          // Without writeAll, only the side matching the list selection stays. A selected reserve
          // skips MainController, and a selected main skips Reserve.
          if ((v == KP_HotReserveType.MainController && isReserve) || (v == KP_HotReserveType.Reserve && !isReserve))
            continue;
        }
        
        // The reserve side is reached through HostMP2 and the main side through Host. The same
        // host string is the dictionary key and is later shown in the progress title.
        string hostname = v.IsReserveController() ? agentController.HostMP2 : agentController.Host;

        // Linux controllers with an IEC agent get a ConfigReaderWriter. Others get a ConfigWriter
        // with the same operation and side.
        if (agentController.OnLinux(out agentControllerIec) && agentControllerIec != null)
        {
          var configReaderWriter = new ConfigReaderWriter(agentController, ConfigOperationType.WriteAccountingConfig, _serviceLocator, SelectDeviceTypeByUser, null, v);
          writers.Add(hostname, configReaderWriter);
        }
        else
        {
          var configWriter = new ConfigWriter(agentController, _serviceLocator, ConfigOperationType.WriteAccountingConfig, v);
          writers.Add(hostname, configWriter);
        }
      }

      bool isCancelled;
      return ShowProgress(writers, out isCancelled);

    }

    /// <summary>
    /// Writes hot-standby configuration to the selected side, or to both when writeToAll is true,
    /// after CanWrite has passed. On the non-IEC path without writeToAll, each worker's side is
    /// replaced by the one FindedMainControllerInHotStandby finds. If no controller of the pair is
    /// reachable, the method returns false before any write. After writing, QNX controllers whose
    /// ConfigWriter reports network settings written are offered a restart, unless the user stopped
    /// the write.
    /// </summary>
    public static bool WriteHotStandbyConfig(AgentController agentController, bool writeToAll = false)
    {
      if (!CanWrite(agentController))
        return false;

      var error = "Запись конфигурации ГР";
      var writers = new Dictionary<string, ControllerServiceBase>();
      var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();
      bool isReserveSelected = controllersList.IsSelectedReserveController(agentController);
      foreach (var v in new[] { KP_HotReserveType.MainController, KP_HotReserveType.Reserve })
      {
        if (!writeToAll && ((v == KP_HotReserveType.MainController && isReserveSelected)
          || (v == KP_HotReserveType.Reserve && !isReserveSelected)))
          continue;

        var hostname = v == KP_HotReserveType.Reserve ? agentController.HostMP2 : agentController.Host;
        ControllerServiceBase writer;
        AgentControllerIEC agentControllerIec;
        if (agentController.OnLinux(out agentControllerIec) && agentControllerIec != null)
        {
          // writeToAll selects the all-devices variant of the operation for the IEC worker.
          // Otherwise the plain hot-standby write is used.
          ConfigOperationType operationType = writeToAll ? ConfigOperationType.WriteHotStandbyConfigToAllDevices : ConfigOperationType.WriteHotStandbyConfig;
          writer = new ConfigReaderWriter(agentController, operationType, _serviceLocator,
            SelectDeviceTypeByUser, null, v);
        }
        else
        {
          KP_HotReserveType writableType = v;
          if (!writeToAll)
          {
            KP_HotReserveType w;
            if (!ControllerUtilsViewModels.FindedMainControllerInHotStandby(agentController, out w))
            {
              Dialogs.Service.ShowError("Отсутсвует подключение ко всем контроллерам из пары!", error);
              return false;
            }

            writableType = w;
          }

          writer = new ConfigWriter(agentController, _serviceLocator,
            ConfigOperationType.WriteHotStandbyConfig, writableType);
        }

        writers.Add(hostname, writer);
      }

      bool isCancelled;
      bool result = ShowProgress(writers, out isCancelled);

      // A stop request during any write skips the restart offer but still returns the write
      // result.
      if (isCancelled)
        return result;

      // The restart goes to the side each writer actually wrote. lastType only bounds the loop:
      // it ends once the type cycles back to Main, so each side is visited at most once.
      var lastType = KP_HotReserveType.MainController;
      foreach (var v in writers)
      {
        // Only QNX controllers go through the restart step. Entries that are ConfigReaderWriter
        // fail the as-cast and are skipped, as are writers that did not write network settings.
        if (agentController.OnQNX())
        {
          var configWriter = v.Value as ConfigWriter;
          if (configWriter != null && configWriter.NetworkSettingsWrited)
          {
            // forceRestart is false, so PostProcessSendingNetstart asks for confirmation before
            // restarting that writer's side.
            PostProcessSendingNetstart(agentController.Physical, false, configWriter.HotReserveType);
          }
        }

        lastType = lastType.OtherType();
        if (lastType.IsMainController())
          break;
      }

      return result;
    }

    /// <summary>
    /// Writes the full configuration after CanWrite has passed. It follows the same per-side
    /// selection and hot-standby lookup as WriteHotStandbyConfig but offers no restart afterwards.
    /// A missing connection to the pair returns false before anything is written.
    /// </summary>
    public static bool WriteConfig(AgentController agentController, bool writeToAll = false)
    {
      if (!CanWrite(agentController))
        return false;

      var title = global::Common.Strings.Properties.Resources.SendingFilesTitle;
      var writers = new Dictionary<string, ControllerServiceBase>();
      ControllersListViewModel controllersListViewModel = _serviceLocator.GetInstance<ControllersListViewModel>();
      bool isReserveSelected = controllersListViewModel.IsSelectedReserveController(agentController);
      foreach (var v in new[] { KP_HotReserveType.MainController, KP_HotReserveType.Reserve })
      {
        if (!writeToAll && ((v == KP_HotReserveType.MainController && isReserveSelected)
          || (v == KP_HotReserveType.Reserve && !isReserveSelected)))
          continue;

        var hostname = v == KP_HotReserveType.Reserve ? agentController.HostMP2 : agentController.Host;
        ControllerServiceBase writer;
        AgentControllerIEC agentControllerIec;
        if (agentController.OnLinux(out agentControllerIec) && agentControllerIec != null)
        {
          // The all-devices operation is used only when writeToAll is true, and only for IEC
          // workers.
          ConfigOperationType operationType = writeToAll ? ConfigOperationType.WriteConfigToAllDevices : ConfigOperationType.WriteConfig;
          writer = new ConfigReaderWriter(agentController, operationType, _serviceLocator, SelectDeviceTypeByUser, null, v);
        }
        else
        {
          KP_HotReserveType writableType = v;
          if (!writeToAll)
          {
            KP_HotReserveType w;
            if (!ControllerUtilsViewModels.FindedMainControllerInHotStandby(agentController, out w))
            {
              Dialogs.Service.ShowError("Отсутсвует подключение ко всем контроллерам из пары!", title);
              return false;
            }

            writableType = w;
          }

          writer = new ConfigWriter(agentController, _serviceLocator,
            ConfigOperationType.WriteConfig, writableType);
        }

        writers.Add(hostname, writer);
      }

      bool isCancelled;
      return ShowProgress(writers, out isCancelled);
    }

    /// <summary>
    /// Writes the full configuration to exactly one side, always with a ConfigWriter and without
    /// the CanWrite check. Host is used as the key for MainController and HostMP2 for any other
    /// side.
    /// </summary>
    public static bool WriteConfig(AgentController agentController, KP_HotReserveType hotReserveType)
    {
      var writers = new Dictionary<string, ControllerServiceBase>();

      var writer = new ConfigWriter(agentController, _serviceLocator,
        ConfigOperationType.WriteConfig, hotReserveType);
      writers.Add(hotReserveType == KP_HotReserveType.MainController ? agentController.Host : agentController.HostMP2, writer);

      bool isCancelled;
      return ShowProgress(writers, out isCancelled);
    }


    /// <summary>
    /// Отправка на контроллер сетевых настроек
    /// </summary>
    /// <param name="agentController">конроллер</param>
    /// <param name="hotReserveType">тип: главный или ГР</param>
    public static bool WriteNetworkConfig(AgentController agentController, KP_HotReserveType hotReserveType)
    {
      var writers = new Dictionary<string, ControllerServiceBase>();

      var writer = new ConfigWriter(agentController, _serviceLocator,
        ConfigOperationType.WriteNetworkConfig, hotReserveType);
      // The single worker is keyed by the host of the requested side. ShowProgress uses that key
      // to build the connection string and the dialog title.
      writers.Add(hotReserveType == KP_HotReserveType.MainController ? agentController.Host : agentController.HostMP2, writer);

      bool isCancelled;
      return ShowProgress(writers, out isCancelled);
    }

    /// <summary>
    /// Sends the RDU log with a ConfigWriter to the side selected in the controller list.
    /// </summary>
    public static bool WriteRDULog(AgentController agentController)
    {
      var writers = new Dictionary<string, ControllerServiceBase>();
      var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();
      KP_HotReserveType type = controllersList.IsSelectedReserveController(agentController)
        ? KP_HotReserveType.Reserve
        : KP_HotReserveType.MainController;

      var hostname = type.IsReserveController() ? agentController.HostMP2 : agentController.Host;
      var writer = new ConfigWriter(agentController, _serviceLocator, ConfigOperationType.WriteRDULog, type);
      writers.Add(hostname, writer);

      bool isCancelled;
      return ShowProgress(writers, out isCancelled);
    }

    /// <summary>
    /// Interactive variant: forceRestart is false, so the user is asked before any restart, and a
    /// restart is only considered on QNX controllers.
    /// </summary>
    public static bool WriteNetworkConfigInteractive(AgentController agentController, KitNumber kit, out bool cancelled)
    {
      var needRestart = agentController.OnQNX();

      return WriteNetworkConfigInternal(agentController, kit, false, needRestart, out cancelled);
    }

    /// <summary>
    /// Non-interactive variant: forceRestart is true and restartController decides whether a
    /// restart follows.
    /// </summary>
    public static bool WriteNetworkConfig(AgentController agentController, KitNumber kit, bool restartController, out bool cancelled)
    {
      return WriteNetworkConfigInternal(agentController, kit, true, restartController, out cancelled);
    }

    /// <summary>
    /// Always passes forceRestart and needRestartController as true, so after a write that was not
    /// cancelled the controller is restarted without asking.
    /// </summary>
    public static bool UpdateSystemSettings(AgentController agentController, KitNumber kit, out bool cancelled)
    {
      return UpdateSystemSettingsInternal(agentController, kit, true, true, out cancelled);
    }

    /// <summary>
    /// Queues one command-line command for each selected controller. When a handler is given, it is
    /// attached to each command's Completed event, and the factory's second flag is true exactly in
    /// that case. On the concrete CommandManager the hot-reserve type is set to MainController
    /// before every push. Other ICommandManager implementations queue the command without that
    /// step.
    /// </summary>
    public static void RunCommandLine(string commandLine, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler)
    {
      ICommandManager commandManager = _serviceLocator.GetInstance<ICommandManager>();
      IAddressSpace addressSpace = _serviceLocator.GetInstance<IAddressSpace>();

      // The selection is copied with ToList, so the loop works on a snapshot taken at the moment
      // of the call.
      IList<IObjectBase> controllers = _serviceLocator.GetInstance<ViewModelState>().SelectedObjects.Where(
        o => o.IsController()).ToList();

      foreach (var controller in controllers)
      {
        IObjectCommand command = CommandFactory.CreateCommandLineCommand(addressSpace, controller,
          onCompleteHandler != null, false, new string[] { commandLine });

        if (onCompleteHandler != null)
          command.Completed += (sender, e) => onCompleteHandler(sender, e);

        var commandManagerConcrete = commandManager as Melnoro.Model.Services.Commands.CommandManager;
        if (commandManagerConcrete != null)
          commandManagerConcrete.SetHotReserveType(IKPBasis.KP.KP_HotReserveType.MainController);


        commandManager.PushCommand(command);
      }
    }

    #region Utils

    /// <summary>
    /// Replaces the locator that every other member reads. It must be called before any of them.
    /// </summary>
    public static void SetServiceLocator(IServiceLocator serviceLocator)
    {
      _serviceLocator = serviceLocator;
    }

    private static Dictionary<string, string> GetFilesCrc(AgentController controllerAgent, IServiceLocator services, IEnumerable<string> files)
    {
      var reader = new CrcCalculator(controllerAgent, services, files);

      var title = "Расчет изменений";
      var vm = new ServiceWorkProgressViewModel(title, controllerAgent.Name, reader, false);
      var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
      {
        AutoClosePropertyName = vm.AutoClosePropertyName,
        ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
        UseButtonOkAsCancel = true,
        CancelHandler = () => vm.StopService()
      });
      vm.Cleanup();

      if (!reader.Succeded || showModal == MessageBoxResult.Cancel)
        return null;

      return reader.FilesMd5;
    }

    /// <summary>
    /// Runs each worker in the dictionary's enumeration order, one modal dialog at a time. The
    /// result reflects only the last worker that ran. If the first fails, the user answers Yes, and
    /// the second succeeds, the result is true; the reverse order gives false. An empty dictionary
    /// returns false with isCancelled false. Cancel in a dialog gives false and stops the loop.
    /// </summary>
    private static bool ShowProgress(Dictionary<string, ControllerServiceBase> writers, out bool isCancelled)
    {
      isCancelled = false;
      bool result = false;

      int idx = 0;
      foreach (var v in writers)
      {
        // The connection string is built from the dictionary key, the host, plus the worker's
        // side, so each dialog shows the address that worker writes to.
        var connection = v.Value.Agent.GetConnectionString(v.Key, v.Value.HotReserveType.IsReserveController());
        var vm = new ServiceWorkProgressViewModel(global::Common.Strings.Properties.Resources.SendingFilesTitle + " " + v.Key, connection, v.Value, false);
        var showModal = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config()
        {
          AutoClosePropertyName = vm.AutoClosePropertyName,
          ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
          UseButtonOkAsCancel = true,
          CancelHandler = () => vm.StopService()
        });

        // Once a worker reports a stop request, isCancelled stays true for the rest of the loop
        // and is not cleared by later workers.
        if (!isCancelled)
          isCancelled = v.Value.IsStopRequested();

        vm.Cleanup();
        if (showModal == MessageBoxResult.Cancel)
        {
          result = false;
          break;
        }

        if (!v.Value.Succeded)
        {
          result = false;
          // A failure on the last worker ends the loop without a question, since no controller is
          // left to offer.
          if (idx >= writers.Count - 1)
            break;


          // The question names the failed host and the next one, found with ElementAt(idx + 1).
          // Answering No stops the loop with result false.
          if (DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.NextControllerWriteConfigQuestion, v.Key,
                writers.Keys.ElementAt(idx + 1)), global::Common.Strings.Properties.Resources.SendingFilesTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK) == MessageBoxResult.No)
          {
            break;
          }
        }
        else
          result = true;

        ++idx;
      }

      return result;
    }

    /// <summary>
    /// Runs when a network-settings write lost its connection. The user can pick a new address for
    /// the given kit, or the method returns early. The list offers valid DHCP-derived addresses of
    /// the LAN interfaces first, then the available hosts in reverse order, with indices running on
    /// across both parts. The chosen host is stored even when the connection test fails, and the
    /// test outcome is recorded with the current time.
    /// </summary>
    private static void OnLostConnectionAfterWriteSettings(Controller kp, KitNumber kit)
    {
      string hostBeforeSendingSettings = kp.Agent.GetHostFor(kit);
      string question = string.Format(
        Melnoro.Strings.Properties.Resources.QuestionOnLostConnectionInProcessedWriteNetworkSettingsSelectNewHostTemplate,
        hostBeforeSendingSettings);

      IEnumerable<string> availableHosts = kp.AvailableHostsBy(kit);
      // Nothing changes if there are no available hosts or the user answers anything but Yes. The
      // question's default answer is No.
      if (availableHosts.IsNullOrEmpty() ||
        DialogServiceExtentions.MessageBox(question, global::Common.Strings.Properties.Resources.Confirmation,
        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
        return;

      var elementsFromSelectList = new List<ElementFromSelectList>();
      int index = 0;

      var interfacesLan = kp.InterfacesLan();
      if (!interfacesLan.IsNullOrEmpty())
      {
        foreach (var v in interfacesLan)
        {
          // The second kit uses each interface's MP2 DHCP name, the first kit its plain DHCP name.
          var ip = FunctionNetwork.GetIPAddressFromDHCPName(
            kit.IsSecond() ? v.DhcpNameMP2 : v.DhcpName);
          kp.TMPData.SetDHCPIPAddressFor(v.SelectInterface, kit, ip);

          // The address is stored and then read back. It is listed only when
          // FunctionNetwork.IsValidIPAddress accepts the stored value.
          var resultIP = kp.TMPData.GetDHCPIPAddressFor(v.SelectInterface, kit);
          if (FunctionNetwork.IsValidIPAddress(resultIP))
          {
            elementsFromSelectList.Add(new ElementFromSelectList(index++, resultIP));
          }
        }
      }

      // Available hosts are added in reverse order after the DHCP addresses, so the last known
      // host comes first among them.
      foreach (var ip in availableHosts.Reverse())
      {
        elementsFromSelectList.Add(new ElementFromSelectList(index++, ip));
      }

      SelectElementsViewModel vmSelect = new SelectElementsViewModel(
        elementsFromSelectList,
        TypeWindowSelectElements.SelectAndCloseItems);

      Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vmSelect,
        Melnoro.Strings.Properties.Resources.SelectIPAddress);

      // Closing the selection window without choosing leaves the kit's host unchanged.
      if (vmSelect.SelectedItem == null)
        return;

      string newHost = vmSelect.SelectedItem.Name.Trim();
      var connectionCheckIPAddressesVM = new ConnectionCheckIPAddressesViewModel(new List<string>() { newHost });

      Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, connectionCheckIPAddressesVM,
        Melnoro.Strings.Properties.Resources.CommunicationTest,
        new Config() { AutoClosePropertyName = connectionCheckIPAddressesVM.AutoClosePropertyName });

      var availability = connectionCheckIPAddressesVM.AvailabilityIPAddresses.FirstOrDefault();
      // The flag is true only when the probe reports the chosen host as Available. If the list
      // comes back empty, the flag stays false.
      var connection = availability != null && availability.IPAddressAvailability == ConnectionAvailability.Available;

      var dt = DateTime.Now;
      // The host is switched before the result is considered. The availability flag and timestamp
      // record whether the new host answered.
      kp.Agent.SetHostFor(kit, newHost);
      kp.Agent.SetConnectionAvailabilityFor(kit, connection, dt);

      connectionCheckIPAddressesVM.Cleanup();
      connectionCheckIPAddressesVM = null;
    }

    /// <summary>
    /// Restarts the controller after network settings were sent, either at once when forceRestart
    /// is true or after the user confirms; the confirmation's default answer is No. Linux
    /// controllers get a RunCommand through ConfigReaderWriter with a single parameter under key
    /// 1600 set to true, aimed at hotReserveType. Other controllers go to
    /// CommandLineService.ShutdownFor on that side. The connection string shown follows the list
    /// selection, not hotReserveType.
    /// </summary>
    private static void PostProcessSendingNetstart(Controller kp, bool forceRestart, KP_HotReserveType hotReserveType)
    {
      if (forceRestart || DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.ConfirmRestartAfterNetstart,
            global::Common.Strings.Properties.Resources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
      {
        var agentController = kp.Agent;
        var controllersList = _serviceLocator.GetInstance<ControllersListViewModel>();
        var isReserveType = controllersList.IsSelectedReserveController(agentController);
        var strConnection = agentController.GetConnectionString(isReserveType);
        if (agentController.OnLinux())
        {
          var paramVariantRestarController = new ParamVariant();
          paramVariantRestarController.SetValue(true);
          var dictionary = new Dictionary<int, ParamVariant>() { { 1600, paramVariantRestarController } };

          ConfigOperationType operationType = ConfigOperationType.RunCommand;
          var configReaderWriter = new ConfigReaderWriter(agentController, operationType, _serviceLocator,
            null, dictionary, hotReserveType);
          ServiceWorkProgressViewModel vmTUWriter = new ServiceWorkProgressViewModel(Melnoro.Strings.Properties.Resources.RestartCommandTitle, strConnection, configReaderWriter, false);
          // The dialog's result is not checked, and the method returns nothing, so a failed
          // restart is not reported to the caller.
          Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmTUWriter,
            vmTUWriter.Title, MessageBoxButton.OK, new Config()
            {
              AutoClosePropertyName = vmTUWriter.AutoClosePropertyName,
              ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
              UseButtonOkAsCancel = true,
              CancelHandler = () => vmTUWriter.StopService()
            });
          vmTUWriter.Cleanup();
        }
        else
          CommandLineService.ShutdownFor(kp, hotReserveType); 
      }
    }

    /// <summary>
    /// Callback handed to the readers and writers for devices whose type is unknown. Invoke runs on
    /// the UI dispatcher synchronously, so the calling worker thread waits until the dialog is
    /// closed. The dialog appears only when the view model reports unknown devices.
    /// </summary>
    private static void SelectDeviceTypeByUser(IEnumerable<DeviceDescriptor> unknownDevices)
    {
      DispatcherHelper.UIDispatcher.Invoke((Action)(() =>
      {
        var vm = new AskDeviceTypeViewModel(unknownDevices);
        if (vm.HaveUnknownDevices)
        {
          Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title);
        }
      }));
    }

    #endregion

    /// <summary>
    /// Writes system settings only on QNX controllers. Otherwise the dictionary stays empty,
    /// ShowProgress returns false, and only the restart step can still run. SecondDevice maps to
    /// the reserve side and any other kit to the main side. A stop request returns before the
    /// restart. Otherwise the restart follows needRestartController regardless of the write result.
    /// </summary>
    private static bool UpdateSystemSettingsInternal(AgentController agentController, KitNumber kit, bool forceRestart, bool needRestartController, out bool cancelled)
    {
      cancelled = false;
      var writers = new Dictionary<string, ControllerServiceBase>();

      KP_HotReserveType hotReserveType = kit == KitNumber.SecondDevice
        ? KP_HotReserveType.Reserve
        : KP_HotReserveType.MainController;

      var host = hotReserveType.IsReserveController() ? agentController.HostMP2 : agentController.Host;

      if (agentController.OnQNX())
      {
        var writer = new ConfigWriter(agentController, _serviceLocator, ConfigOperationType.UpdateSystemSettings, hotReserveType);
        writers.Add(host, writer);
      }

      var result = ShowProgress(writers, out cancelled);
      if (cancelled)
        return result;

      if (needRestartController)
        PostProcessSendingNetstart(agentController.Physical, forceRestart, hotReserveType);

      return result;
    }

    /// <summary>
    /// Writes network settings for one kit's side. Linux controllers with an IEC agent get a
    /// ConfigReaderWriter and keep the caller's forceRestart. Other controllers get a ConfigWriter,
    /// and forceRestart is replaced by whether DHCP is enabled for that kit. If any IEC worker
    /// reports a lost connection, the host reselection runs before the cancellation check. A
    /// restart follows only when the write was not stopped and needRestartController is true.
    /// </summary>
    private static bool WriteNetworkConfigInternal(AgentController agentController, KitNumber kit, bool forceRestart, bool needRestartController, out bool cancelled)
    {
      cancelled = false;
      var writers = new Dictionary<string, ControllerServiceBase>();

      var controller = agentController.Physical;
      KP_HotReserveType hotReserveType = kit.IsSecond()
        ? KP_HotReserveType.Reserve
        : KP_HotReserveType.MainController;

      var host = hotReserveType.IsReserveController() ? agentController.HostMP2 : agentController.Host;

      AgentControllerIEC agentControllerIec;
      if (agentController.OnLinux(out agentControllerIec) && agentControllerIec != null)
      {
        ControllerServiceBase writer = new ConfigReaderWriter(agentController,
          ConfigOperationType.WriteNetworkConfig, _serviceLocator, SelectDeviceTypeByUser,
            null, hotReserveType);
        writers.Add(host, writer);
      }
      else
      {

        var writer = new ConfigWriter(agentController, _serviceLocator,
          ConfigOperationType.WriteNetworkConfig, hotReserveType);
        writers.Add(host, writer);

        // The caller's forceRestart is overwritten here, so on this path a kit with DHCP enabled
        // restarts without asking and a kit without DHCP asks first.
        forceRestart = LogicNetwork.IsEnabledDHCP(controller, hotReserveType.ToKitNumber());
      }

      var result = ShowProgress(writers, out cancelled);

      // Only ConfigReaderWriter entries can report a lost connection. ConfigWriter entries fail
      // the as-cast and never trigger the host selection.
      if (!writers.IsNullOrEmpty() && writers.Any(wi =>
      {
        var rw = wi.Value as ConfigReaderWriter;
        return rw != null && rw.LostConnectionAfterWriteSettings;
      }))
      {
        OnLostConnectionAfterWriteSettings(controller, kit);
      }

      // Returning here skips the restart, but the host reselection above has already had its
      // chance to run.
      if (cancelled)
        return result;

      if (needRestartController)
        PostProcessSendingNetstart(controller, forceRestart, hotReserveType);

      return result;
    }
  }
}
