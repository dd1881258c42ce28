/*
 * Drives a five-page wizard that replaces a controller's flash disk. Moving forward reads the full
 * configuration, then either waits for a physical disk swap or creates partitions from a loaded
 * system archive, installs application firmware, and writes the configuration and network settings
 * back before restarting the device; the last page shows a report. OnPageChanged runs the step of
 * the page being left, and each step appends a line to _reportBuilder and adds audit records.
 * _hotReserveType chooses the main or reserve controller for every service call, and
 * _userSettedPassword carries the user's password from SetIpToController to RestorePassword. A
 * separate command fetches extended device info by running a detect utility, uploading it first
 * when the device lacks it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Dialogs;
using Grid;
using CommonServiceLocator;
using Microsoft.Win32;
using NLog;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Audit;
using Melnoro.Model.Services.CommandLine;
using Melnoro.Model.Services.Data;
using Melnoro.Model.Services.FileTransfer;
using Melnoro.Model.Services.Update;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels.CreateDisk;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Properties;
using Melnoro.ViewModel.Utils;
using GalaSoft.MvvmLight.Messaging;
using DialogService = Dialogs.Service;

namespace Melnoro.ViewModel.DialogViewModels.DiskManager
{
	public class DiskReplacementWizardViewModel : BaseWizardViewModel
	{
	    /// <summary>
	    /// DetectExist looks for this text in the check command's output; finding it means the
	    /// utility is absent from the device path.
	    /// </summary>
	    private const string _error_no_such_file = "No such file";

        /// <summary>
        /// Path run directly when DetectExist reports the utility present.
        /// </summary>
        private const string _file_path_detect_on_device = "/test/detect";

        /// <summary>
        /// Upload target used by SendDetect; this copy is made executable and run when the
        /// installed one is missing.
        /// </summary>
        private const string _file_path_tmp_detect_on_device = "/tmp/detect";

        /// <summary>
        /// Chooses the controller of a hot-reserve pair that services address. It is set in the
        /// constructor from the list selection, changed by the two selection properties, and reset
        /// by SendDetect.
        /// </summary>
        private KP_HotReserveType _hotReserveType;

        /// <summary>
        /// The user's password, kept before SetIpToController installs the default one. It is null
        /// until the firmware step first runs, and RestorePassword writes it back.
        /// </summary>
        private string _userSettedPassword;

        /// <summary>
        /// Collects one "step...\tstate" line per AddStepState call, and page 4 shows them. Nothing
        /// clears it, so a repeated step adds another line.
        /// </summary>
        private readonly StringBuilder _reportBuilder;

		private readonly Logger _logger;

		private readonly IServiceLocator _service;

        private readonly AgentController _agentController;

        private string _pathToFirmwareArchive;

        private string _pathToSystemArchive;

        private string _extendedInfoOnCommand;

        /// <summary>
        /// Lazily created on the first get of SelectArchivePathCommand and cached afterwards.
        /// </summary>
        private ICommand _selectArchivePathCommand;

        /// <summary>
        /// Lazily created on the first get of RequestExtendedInfoOnProduct and cached afterwards.
        /// </summary>
        private ICommand _requestExtendedInfoOnProduct;

        /// <summary>
        /// Mode flags for page 1. The constructor turns on physical replacement. Neither setter
        /// clears the other flag.
        /// </summary>
        private bool _isPhysicalReplacingFlashDiskModeMode;

        private bool _isCreatePartitionsOnControllerMode;
        private DeviceCodeViewModel _deviceSelectItem;
        /// <summary>
        /// Archive bytes stored by a successful LoadSystemFile and handed to
        /// CreateFlashDiskService.
        /// </summary>
        private byte[] _systemTarContent;
        /// <summary>
        /// Highest page index reached so far. It never decreases, so ClosingHandler still warns
        /// after the user steps back.
        /// </summary>
        private int _max_selected_page_index;
        private readonly IAudit _audit;

		/// <summary>
		/// Resolves services, titles page 0, defaults to physical replacement and picks main or
		/// reserve from the controller list selection. It then reloads the last system archive,
		/// which can open a modal loading dialog during construction when that file exists.
		/// </summary>
		public DiskReplacementWizardViewModel(IServiceLocator service, AgentController agentController)
		{
            _audit = service.GetInstance<IAudit>();
            _logger = LogManager.GetCurrentClassLogger();
			_service = service;
            _agentController = agentController;
			_reportBuilder = new StringBuilder();
			UpdateTitle(0);
            IsPhysicalReplacingFlashDiskModeMode = true;
            IsDeviceCodeSelectorVisible = false;

            var controllerLsv = _service.GetInstance<ControllersListViewModel>();
            _hotReserveType = controllerLsv.IsSelectedReserveController(_agentController) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;

            // Starts from the base wizard's current page, so that ClosingHandler sees the page
            // already reached.
            _max_selected_page_index = SelectedPageIndex;
            LoadSettingsFromRegistry();

        }

        /// <summary>
        /// Restores the last system archive path. Registry.GetValue gives null for a missing key
        /// and the empty default for a missing value. Any exception leaves the path empty, so
        /// File.Exists is false and nothing loads.
        /// </summary>
        public void LoadSettingsFromRegistry()
	    {
	        string pathToSystemArchive = string.Empty;

            try
            {
                var value = Registry.GetValue(Settings.Default.RegistryDiskPartParamsPath, Settings.Default.RegistrySystemArchFileName, string.Empty);
                if (value != null)
                {
                    pathToSystemArchive = value.ToString();
                }
            }
            catch (Exception)
	        {
                //Если ключей в реестре нет, то всё сложится само
	        }

	        // Assigned to the field rather than the property, so the registry is not rewritten
	        // here. LoadSystemFile later sets the property once the archive has parsed.
	        _pathToSystemArchive = pathToSystemArchive;

	        if (File.Exists(_pathToSystemArchive))
	        {
	            LoadSystemFile(_pathToSystemArchive);
	        }
	    }

	    #region Props
	    /// <summary>
	    /// The setter notifies only on a real change.
	    /// </summary>
	    public bool IsPhysicalReplacingFlashDiskModeMode
        {
            get { return _isPhysicalReplacingFlashDiskModeMode; }
            set
		    {
                if (_isPhysicalReplacingFlashDiskModeMode == value)
				{
					return;
				}

			    _isPhysicalReplacingFlashDiskModeMode = value;
                RaisePropertyChanged("IsPhysicalReplacingFlashDiskModeMode");
			}
        }

        public bool IsCreatePartitionsOnControllerMode
        {
            get { return _isCreatePartitionsOnControllerMode; }
            set
            {
                if (_isCreatePartitionsOnControllerMode == value)
                {
                    return;
                }

                _isCreatePartitionsOnControllerMode = value;
                RaisePropertyChanged("IsCreatePartitionsOnControllerMode");
            }
        }

        /// <summary>
        /// The setter saves the path to the registry. A save failure is only logged, and the new
        /// value is still kept and announced.
        /// </summary>
        public string PathToSystemArchive
        {
            get
            {
                return _pathToSystemArchive;
            }
            set
            {
                if (_pathToSystemArchive == value)
                {
                    return;
                }

                _pathToSystemArchive = value;

                try
                {
                    Registry.SetValue(Settings.Default.RegistryDiskPartParamsPath, Settings.Default.RegistrySystemArchFileName, _pathToSystemArchive);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, Resources.ErrorMsgSaveInRegistry + "... " + ex.Message);
                }

                RaisePropertyChanged("PathToSystemArchive");
            }
        }

        /// <summary>
        /// Видимость блока выбора исполнения контроллера
        /// </summary>
        public bool IsDeviceCodeSelectorVisible { get; private set; }

        public IEnumerable<DeviceCodeViewModel> DeviceSelect { get; private set; }

        /// <summary>
        /// Null is ignored, so once set the selection cannot be cleared through this property.
        /// </summary>
        public DeviceCodeViewModel DeviceSelectItem
        {
            get
            {
                return _deviceSelectItem;
            }
            set
            {
                if ((value == null) || (_deviceSelectItem == value))
                {
                    return;
                }

                _deviceSelectItem = value;
                RaisePropertyChanged("DeviceSelectItem");
            }
        }

        /// <summary>
        /// Same state as HotReserveControllerSelected, seen from the other side. Setting false
        /// selects the reserve controller. Neither setter raises PropertyChanged.
        /// </summary>
        public bool MainControllerSelected
        {
            get { return _hotReserveType == KP_HotReserveType.MainController; }
            set { _hotReserveType = value ? KP_HotReserveType.MainController : KP_HotReserveType.Reserve; }
        }

        public bool HotReserveControllerSelected
        {
            //В VM настоящий контроллер MainController всегда равен 0, горячий резерв = 1
            get { return (_hotReserveType==KP_HotReserveType.Reserve); }
            set { _hotReserveType = value ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController; }
        }

        /// <summary>
        /// Set only by SelectFirmwareArchivePath. UpdateTitle checks it to enable Next on page 2.
        /// </summary>
        public string PathToFirmwareArchive
		{
			get { return _pathToFirmwareArchive; }
			private set
			{
				if (value == _pathToFirmwareArchive)
				{
					return;
				}

				_pathToFirmwareArchive = value;
				RaisePropertyChanged("PathToFirmwareArchive");
			}
		}

	    /// <summary>
	    /// Output of the detect run, with the command path removed.
	    /// </summary>
	    public string ExtendedInfoOnCommand
	    {
	        get { return _extendedInfoOnCommand; }
	        private set
	        {
	            if (value == _extendedInfoOnCommand)
	            {
	                return;
	            }

                _extendedInfoOnCommand = value;
                RaisePropertyChanged("ExtendedInfoOnCommand");
	        }
	    }

        #endregion

	    /// <summary>
	    /// Returns whether the wizard may close. If page 2 or 3 was ever reached, it asks for
	    /// confirmation, and any answer other than Yes keeps the wizard open. For example, a user
	    /// who reached page 3 and went back to page 1 (max index 3) is asked. A user who reached
	    /// page 4 falls to default and closes without a prompt.
	    /// </summary>
	    public bool ClosingHandler()
        {
            switch (_max_selected_page_index)
            {
                case 2: //Перезапись ПО
                case 3: //Запись конфигурации на контроллер
                    if (DialogServiceExtentions.MessageBox(Resources.CancelLostDataAfterUpdateQuestion, String.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                        return false;
                    break;
                default:
                    return true;
            }
            return true;
        }

	    #region Commands

        /// <summary>
        /// Builds a new command on each get. A confirmed file sets the path and enables Next when
        /// the path isn't blank, and a cancelled dialog changes nothing.
        /// </summary>
        public ICommand SelectFirmwareArchivePath
        {
            get
            {
                return new MelnoroCommand(() =>
                {
                    DialogService.FileDialogResult result = DialogService.OpenFileDialogService(Resources.FirmwareFileFilter, true, true, null, false, Resources.FirmwareChooseTitle);
                    if (result.Confirmed)
                    {
                        PathToFirmwareArchive = result.FileName;
                        CanMoveNext = !String.IsNullOrWhiteSpace(_pathToFirmwareArchive);
                    }
                });
            }
        }

        public ICommand SelectArchivePathCommand
        {
            get
            {
                return _selectArchivePathCommand ?? (_selectArchivePathCommand = new MelnoroCommand(SelectArchivePath));
            }
        }

        public ICommand RequestExtendedInfoOnProduct
        {
            get
            {
                return _requestExtendedInfoOnProduct ?? (_requestExtendedInfoOnProduct = new MelnoroCommand(RunAndInstallTestDetect));
            }
        }

	    #endregion

	    /// <summary>
	    /// Runs the step of the page being left only when moving forward. Going back runs nothing
	    /// but still updates the title. On success the new page's title and flags are applied; on
	    /// failure a fail audit record is added and false is returned to the base wizard.
	    /// </summary>
	    protected override bool OnPageChanged(int oldSelectedIndex, int newSelectedIndex)
		{
            bool success = true;
		    // Updated before the step runs, so reaching a page counts even when its step fails.
		    if (newSelectedIndex > _max_selected_page_index)
		        _max_selected_page_index = newSelectedIndex;

            switch (oldSelectedIndex)
            {
                case 0:
                    if (oldSelectedIndex < newSelectedIndex)
                    {
                        // The empty state marks the start of the run in the audit.
                        AddAuditRecord(string.Empty);

                        success = ReadControllerConfigFull();//Прочитать всю конфу в начале
                        // UpdateTitle(1) runs afterwards when reading succeeds and sets
                        // CanMoveNext again for page 1 by mode.
                        if ((newSelectedIndex == 1) && (!File.Exists(_pathToSystemArchive)))
                        {
                            CanMoveNext = false;
                        }
                    }

                    break;
                case 1:
                    if (oldSelectedIndex < newSelectedIndex)
                    {
                        // Physical replacement needs no device action here, because the user
                        // swapped the disk by hand.
                        if (IsCreatePartitionsOnControllerMode)
                        {
                            AddAuditRecord("Запущено создание разделов на контроллере");
                            success = CreatePartitionsOnController();
                        }
                    }
                    break;

                case 2:
                    if (oldSelectedIndex < newSelectedIndex)
                    {
                        AddAuditRecord("Запущено обновление прикладного ПО на контроллере");
                        success = InstallSoftware();
                    }
                    break;
                case 3:
                    if (oldSelectedIndex < newSelectedIndex)
                    {
                        // The only audit record with a success state comes from this final write
                        // step.
                        success = WriteConfigFull();
                        if (success)
                        {
                            AddAuditRecord(Resources.StateSuccess);
                        }
                    }
                    break;
            }

            if (success)
            {
                UpdateTitle(newSelectedIndex);
            }
            else
            {
                AddAuditRecord(Resources.StateFail);
            }

            return success;
		}

        /// <summary>
        /// Runs one device command in a modal progress dialog and reads the first result. On
        /// success it stores the output with every occurrence of the command path removed. If there
        /// is no result or the command failed, the user is warned and the stored info is cleared.
        /// </summary>
        private void RunDetect(string detectFileName)
        {
            var testDetectCmd = detectFileName;
            var runTestDetectService = new ControllerCommandLineService(_agentController, new[] { testDetectCmd }, _service, _hotReserveType);
            var controllerLsv = _service.GetInstance<ControllersListViewModel>();
            var reserv = controllerLsv.IsSelectedReserveController(_agentController);
            var connectionString = _agentController.GetConnectionString(reserv);

            var serviceProgressViewModel = new ServiceWorkProgressViewModel("Запрашиваем расширенную информацию по контроллеру", connectionString, runTestDetectService, false);

            DialogService.ShowModal(ViewModelLocator.Instance.CurrentMainVM, serviceProgressViewModel, serviceProgressViewModel.Title,
               MessageBoxButton.OK, new Config { AutoClosePropertyName = serviceProgressViewModel.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true });

            serviceProgressViewModel.Cleanup();

            // FirstOrDefault gives null when no result came back, and the ?. check treats that as
            // failure.
            var resultTestDetect = runTestDetectService.Results.FirstOrDefault();

            if (resultTestDetect?.Success == true)
            {
                var result = resultTestDetect.ResultCommand;
                ExtendedInfoOnCommand = result.Replace(testDetectCmd, string.Empty);
            }
            else
            {
                var errorMessage = "Не удалось запросить расширенную информацию на устройстве  " + connectionString;
                DialogServiceExtentions.MessageBox(errorMessage, global::Common.Strings.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                _logger.Warn(errorMessage);
                ExtendedInfoOnCommand = string.Empty;
            }
        }

        /// <summary>
        /// Only a confirmed dialog loads the archive, and the path is saved only after
        /// LoadSystemFile parses it.
        /// </summary>
        private void SelectArchivePath()
        {
            DialogService.FileDialogResult result = DialogService.OpenFileDialogService(Resources.SystemFileFilter, true, true, null,
                    false, Resources.FirmwareChooseTitle);
            if (result.Confirmed)
            {
                LoadSystemFile(result.FileName);
            }
        }

        /// <summary>
        /// Tries the installed detect first, then uploads a copy and runs that, then warns. The
        /// worst case opens four modal dialogs in a row: the check, the upload, chmod and the run.
        /// </summary>
        private void RunAndInstallTestDetect()
        {
            //Запросить расширенные данные по контроллеру
            var controllerLsv = _service.GetInstance<ControllersListViewModel>();
            var reserv = controllerLsv.IsSelectedReserveController(_agentController);
            var connectionString = _agentController.GetConnectionString(reserv);

            //Проверить наличие файла detect на устройстве.
            var isExistDetect = DetectExist();
            //Запустить его
            if (isExistDetect)
            {
                RunDetect(_file_path_detect_on_device);
                return;
            }

            var isSendedDetect = SendDetect();

            if (isSendedDetect)
            {
                RunDetect(_file_path_tmp_detect_on_device);
                return;
            }

            // Reached when SendDetect fails for any reason, including a cancelled dialog.
            var errorMessage = "Не удалось не удалось установить утилиту " + Path.GetFileName(_file_path_detect_on_device) + " на устройство  " + connectionString;
            DialogServiceExtentions.MessageBox(errorMessage, global::Common.Strings.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            _logger.Warn(errorMessage);

        }

	    /// <summary>
	    /// Returns true only when the local file was read, the upload and chmod both succeeded, and
	    /// neither dialog was cancelled.
	    /// </summary>
	    private bool SendDetect()
	    {
            // 1) Записать detect в /tmp/detect
            // 2) Выполнить chmod /tmp/detect 777
	        var fd = new FileData
	        {
	            Name = _file_path_tmp_detect_on_device
	        };

	        try
	        {
	            // The utility is read from the application's own directory, combined with a
	            // relative path from settings. A read failure is logged and returns false without
	            // showing a dialog.
	            var executeDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
	            var filePath = Path.Combine(executeDir, Melnoro.Model.Properties.Settings.Default.DetectServiceFilePath);
	            fd.Content = File.ReadAllBytes(filePath);
	        }
	        catch (Exception exception)
	        {
	            _logger.Error(exception);
	            return false;
	        }

            var controllerLsv = _service.GetInstance<ControllersListViewModel>();
            var reserv = controllerLsv.IsSelectedReserveController(_agentController);
            var connectionString = _agentController.GetConnectionString(reserv);
            // Overwrites the shared field from the current list selection, which also affects the
            // wizard steps that run later.
            _hotReserveType= (reserv) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;

            var service = new FileWriter(_agentController, _hotReserveType, _service, new[] { fd }, null, null, null,true);
	        var serviceProgressViewModel = new ServiceWorkProgressViewModel("Подготавливаем к опросу устройство", connectionString, service, false);
	        var result = DialogService.ShowModal(ViewModelLocator.Instance.CurrentMainVM, serviceProgressViewModel, serviceProgressViewModel.Title,
	            MessageBoxButton.OK, new Config
	            {
	                AutoClosePropertyName = serviceProgressViewModel.AutoClosePropertyName,
	                ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
	                UseButtonOkAsCancel = true
	            });

	        serviceProgressViewModel.Cleanup();
            // A cancelled dialog counts as failure even if the write finished.
            if (!service.Succeded || result == MessageBoxResult.Cancel)
	        {
	            return false;
	        }

	        var chmodDetect = new ControllerCommandLineService(_agentController, new[] { ControllerCommands.ChmodFile(fd.Name, 777) }, _service, _hotReserveType);
            var serviceProgressViewModelChmod = new ServiceWorkProgressViewModel("Запрашиваем расширенную информацию по контроллеру", connectionString, chmodDetect, false);
	        result = DialogService.ShowModal(ViewModelLocator.Instance.CurrentMainVM, serviceProgressViewModelChmod, serviceProgressViewModelChmod.Title,
	            MessageBoxButton.OK, new Config
	            {
	                AutoClosePropertyName = serviceProgressViewModelChmod.AutoClosePropertyName,
	                ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
	                UseButtonOkAsCancel = true
	            });

	        serviceProgressViewModelChmod.Cleanup();

            if (chmodDetect.Succeded)
            {
               return (result != MessageBoxResult.Cancel);                   
            }

            return false;
	    }

	    /// <summary>
	    /// Returns true only when the check ran, returned a successful result, was not cancelled,
	    /// and its output lacks the "No such file" text.
	    /// </summary>
	    private bool DetectExist()
	    {
            var controllerLsv = _service.GetInstance<ControllersListViewModel>();
            var reserv = controllerLsv.IsSelectedReserveController(_agentController);
            var connectionString = _agentController.GetConnectionString(reserv);

            var checkDetect = ControllerCommands.CheckTestDetect();
	        var service = new ControllerCommandLineService(_agentController, new[] { checkDetect }, _service, _hotReserveType);
	        var serviceProgressViewModel = new ServiceWorkProgressViewModel("Запрашиваем расширенную информацию по контроллеру", connectionString, service, false);
	        var result = DialogService.ShowModal(ViewModelLocator.Instance.CurrentMainVM, serviceProgressViewModel, serviceProgressViewModel.Title,
	            MessageBoxButton.OK, new Config
	            {
	                AutoClosePropertyName = serviceProgressViewModel.AutoClosePropertyName,
	                ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
	                UseButtonOkAsCancel = true
	            });

	        serviceProgressViewModel.Cleanup();

            var resultTestDetect = service.Results.FirstOrDefault();

	        if (resultTestDetect == null || !resultTestDetect.Success || result == MessageBoxResult.Cancel)
	        {
	            return false;
	        }

	        if (resultTestDetect.ResultCommand.Contains(_error_no_such_file))
	        {
	            return false;
	        }

	        return true;
	    }

        /// <summary>
        /// Parses the archive inside the indicator's delegate while a modal dialog shows progress.
        /// A good parse stores the bytes, builds one selector entry per key/value pair, selects the
        /// first, enables Next, saves the path and shows the selector. Either failure path throws
        /// with the same message.
        /// </summary>
        private void LoadSystemFile(string fileName)
        {
            var progressViewModel = new SlowOperationIndicatorViewModel(Resources.StateLoadingSystemArchive, () =>
            {
                byte[] content = null;
                Dictionary<string, string> modForBoards = null;
                try
                {
                    // Returns the device types found in the archive and puts the archive bytes
                    // into content.
                    modForBoards = CreateFlashDiskService.GetDeviceTypesFromArchive(fileName, out content);
                }
                catch (Exception)
                {
                    throw new Exception(Resources.StateLoadingSystemArchive + "... " + Resources.StateFail);
                }

                // Empty content or no device types disables Next before throwing, so the wizard
                // cannot go on without an archive.
                if ((content == null) || content.Length == 0 || !modForBoards.Any())
                {
                    CanMoveNext = false;
                    throw new Exception(Resources.StateLoadingSystemArchive + "... " + Resources.StateFail);
                }

                _systemTarContent = content;

                // Materialized once with ToArray, so the selector and FirstOrDefault see the same
                // objects.
                DeviceSelect = modForBoards.Select(t => new DeviceCodeViewModel(t.Key, t.Value)).ToArray();
                RaisePropertyChanged("DeviceSelect");

                // The dictionary was checked non-empty, so this entry is not null and the next
                // line enables Next.
                DeviceSelectItem = DeviceSelect.FirstOrDefault();

                CanMoveNext = (DeviceSelectItem != null);

                // Set through the property, so the registry stores the path only after a
                // successful parse.
                PathToSystemArchive = fileName;
                IsDeviceCodeSelectorVisible = !String.IsNullOrWhiteSpace(_pathToSystemArchive);
                RaisePropertyChanged("IsDeviceCodeSelectorVisible");

                return true;
            });

            DialogService.ShowModal(ViewModelLocator.Instance.CurrentMainVM, progressViewModel, progressViewModel.Title, MessageBoxButton.OK,
                new Config { AutoClosePropertyName = progressViewModel.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true });

            progressViewModel.Cleanup();
        }

	    /// <summary>
	    /// Requires a loaded archive and a selected variant, because it reads _systemTarContent and
	    /// dereferences _deviceSelectItem. A true result from the progress window means an error
	    /// message, which is only logged; only success adds a report line. The return value comes
	    /// from the service itself.
	    /// </summary>
	    private bool CreatePartitionsOnController()
        {
            var service = new CreateFlashDiskService(_agentController, _systemTarContent, _deviceSelectItem.Code, _service, _hotReserveType);

            if (ShowServiceProgressWindow(Resources.CreatePartitionsOnController + " " + service.FullAgentName, service))
            {
                _logger.Error(Resources.CreatePartitionsOnController + "...\t " + Resources.StateFail);
            }
            else
            {
                AddStepState(Resources.CreatePartitionsOnController, Resources.StateSuccess);
            }

            return service.Succeded;
        }

        /// <summary>
        /// Returns the progress view model's error flag rather than the service's success. Unlike
        /// the other dialogs here, it does not set UseButtonOkAsCancel.
        /// </summary>
        private bool ShowServiceProgressWindow(string title, CreateFlashDiskService service)
        {
            var controllerLsv = _service.GetInstance<ControllersListViewModel>();
            var reserv = controllerLsv.IsSelectedReserveController(_agentController);
            var connectionString = _agentController.GetConnectionString(reserv);

            var serviceProgressViewModel = new ServiceWorkProgressViewModel(title + " " + connectionString, connectionString, service,false);

            DialogService.ShowModal(ViewModelLocator.Instance.CurrentMainVM, serviceProgressViewModel, serviceProgressViewModel.Title, MessageBoxButton.OK,
                new Config { AutoClosePropertyName = serviceProgressViewModel.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel });

            serviceProgressViewModel.Cleanup();

            return serviceProgressViewModel.HasErrorMessage;
        }


        #region Wizard

        /// <summary>
        /// Sets the title, description and Next/Finish flags for a page. On page 1, physical mode
        /// is checked before create-partitions mode. If neither is set, an error title appears and
        /// only Finish is enabled. Page 4 shows the accumulated report as its description.
        /// </summary>
        private void UpdateTitle(int selectedTabIndex)
		{
			switch (selectedTabIndex)
			{
				case 0:
                    Title = Resources.ReplacingFlashDiskWizard;
					Description = "Мастер замены флеш-диска содержит следующие шаги:"
						+ "\n\t-Чтение основной конфигурации и сетевых настроек"
						+ "\n\t-Физическая замена флеш-диска CF на подготовленный диск с системным ПО, или создание разделов на контроллере\n\t  Флеш-диск можно создать с помощью мастера создания диска(Сервис - Производство - Разметить диск)"
						+ "\n\t-Установка прикладного ПО"
						+ "\n\t-Запись основной конфигурации и сетевых настроек"
						+ "\n\t-Перезапуск устройства"
						+ "\nПосле нажатия \"Далее\" выполнится чтение основной конфигурации и настроек сети";

					CanMoveNext = true;
					break;
				case 1:
				    if (IsPhysicalReplacingFlashDiskModeMode)
				    {
                        Title = Resources.StepReplacingFlash;
                        Description = "Замените флеш-диск в контроллере на подготовленный флеш-диск с системным ПО и нажмите \"Далее\"."+
                            "\nФлеш-диск можно создать с помощью мастера создания диска(Сервис - Производство - Разметка диска)";
                        CanMoveNext = true;
                    }
				    else if (IsCreatePartitionsOnControllerMode)
				    {
				        Title = Resources.StateCreatePartitions;
                        Description = "Выберите файл системного ПО и исполнение контроллера";
                        // Next stays enabled only when the chosen archive exists on disk and has
                        // loaded, so that a controller variant is selected.
                        CanMoveNext = File.Exists(_pathToSystemArchive) && _deviceSelectItem != null;
				    }
                    else
				    {
				        Title = global::Common.Strings.Properties.Resources.UnknownError;
				        CanMoveNext = false;
				        CanFinish = true;
                    }
					break;
                case 2:
                    Title = Resources.StepFirmwareSetup;
                    Description = "Выберите файл прикладного ПО";
                    CanMoveNext = !String.IsNullOrWhiteSpace(_pathToFirmwareArchive);
                    break;
				case 3:
                    Title = Resources.StepWriteFullConfig;
                    Description = "После нажатия \"Далее\" выполнится запись основной конфигурации, настроек сети"+
			            "\nи будет произведен перезапуск устройства";
					CanMoveNext = true;
					break;
				case 4:
					Title = global::Common.Strings.Properties.Resources.Report;
					Description = GetReport();
					CanFinish = true;
					break;
			}
		}

        /// <summary>
        /// Запись основной конфигурации и настроек сети
        /// </summary>
        private bool WriteConfigFull()
        {
            // restored stays false unless both writes succeed, because RestorePassword runs only
            // then.
            bool result = false;
            bool restored = false;

            // Both the main configuration write and the network write must succeed; together they
            // decide success, the report line and whether the password is restored.
            result = FileService.WriteConfig(_agentController, _hotReserveType);

            // &= still runs the network write after a failed main write. Either failure makes the
            // result false.
            result &= FileService.WriteNetworkConfig(_agentController, _hotReserveType);

            if (result)
            {
                AddStepState(Resources.StepWriteFullConfig, Resources.StateSuccess);
            }
            else
            {
                AddStepState(Resources.StepWriteFullConfig, Resources.StateFail);
            }

            //После любой операции записи перезапустить контроллер
            if (result)
            {
                //Восстанавливаем пароль
                restored = RestorePassword();

                // The restart goes to Object for the main controller or Object2 for the reserve.
                // It runs only after successful writes, even if the password restore failed.
                CommandLineService.Shutdown(((_hotReserveType == KP_HotReserveType.MainController) ?
                                                new IObjectBase[] { _agentController.Object } :
                                                new IObjectBase[] { _agentController.Object2 }));

            }

            // A failed restore makes the step fail even though the report says the write
            // succeeded. OnPageChanged then records the fail state.
            return result && restored;
        }

        /// <summary>
        /// Sets the IP first, which also switches to the default password; if that fails, no
        /// upgrade runs. Data collection is suspended during the upgrade and always resumed in
        /// finally, including after an exception.
        /// </summary>
        private bool InstallSoftware()
        {
            //Установить новый IP-адрес
            if (!SetIpToController()) return false;

            var collectionService = _service.GetInstance<CurrentDataService>();
            try
            {
                collectionService.SuspendCollecting(_agentController);

                // The upgrade targets the physical controller using the chosen firmware archive
                // and the current reserve choice.
                var window = new UpgradeFirmwareViewModel(_agentController.Physical, PathToFirmwareArchive, _service, _hotReserveType);
                var result = DialogService.ShowModal(ViewModelLocator.Instance.CurrentMainVM, window, window.Title, MessageBoxButton.OK,
                    new Config { AutoClosePropertyName = window.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true });

                window.Cleanup();

                if (window.Failed)
                {
                    AddStepState(Resources.StepFirmwareSetup, Resources.StateFail);
                    _logger.Error(Resources.StepFirmwareSetup + "... " + Resources.StateFail);
                }
                else
                {
                    AddStepState(Resources.StepFirmwareSetup, Resources.StateSuccess);
                }

                // A cancelled dialog without a failure reports success in the report but still
                // returns false, so the wizard stays on the page.
                return !window.Failed && result != MessageBoxResult.Cancel;
            }
            catch (Exception)
            {
                AddStepState(Resources.StepFirmwareSetup, Resources.StateFail);
                _logger.Error(Resources.StepFirmwareSetup + "... " + Resources.StateFail);
                DialogServiceExtentions.MessageBox(Resources.FirmwareUpdateApplyStep + "... " + Resources.StateFail, global::Common.Strings.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }
            finally
            {
                collectionService.ResumeCollecting(_agentController);
            }
        }

        /// <summary>
        /// Чтение основной конфигурации
        /// </summary>
        private bool ReadControllerConfigFull()
        {
            // Writes a report line for either outcome and logs failures. The result decides
            // whether page 0 can be left.
            bool result = FileService.ReadConfig(_agentController, true);
            if (result)
            {
                AddStepState(Resources.ReadingConfig, Resources.StateSuccess);
                return result;
            }
            else
            {
                AddStepState(Resources.ReadingConfig, Resources.StateFail);
                _logger.Error(Resources.ReadingConfig + "... " + Resources.StateFail);
                return result;
            }
        }

        /// <summary>
        /// Установка IP-адреса контроллера
        /// </summary>
        private bool SetIpToController()
        {
            // The user's password is saved, on the first run only, before it is replaced by the
            // default. The freshly installed controller is reached with the default password, and
            // RestorePassword writes this saved value back once the configuration has been written.
            _userSettedPassword = _userSettedPassword ?? _agentController.Password;

            // Takes the default from the property definition, which must hold a string for this
            // cast to work.
            string defaultPassword = (string)_agentController.PasswordProp.Definition.DefaultValue;
            _agentController.PasswordProp.Set(defaultPassword);

            // Failure adds a report line, logs it and shows an error box, and the firmware step
            // then stops.
            bool result = ControllerUtilsViewModels.SetIPController(_agentController, _hotReserveType);
            if (result)
            {
                AddStepState(Resources.SetControllerIpAddress, Resources.StateSuccess);
                return result;
            }
            else
            {
                AddStepState(Resources.SetControllerIpAddress, Resources.StateFail);
                _logger.Error(Resources.SetControllerIpAddress + "... " + Resources.StateFail);
                DialogServiceExtentions.MessageBox(Resources.SetControllerIpAddress + "... " + Resources.StateFail, global::Common.Strings.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return result;
            }
        }

        /// <summary>
        /// With no saved password, or only whitespace, it returns false, which fails
        /// WriteConfigFull; an empty user password is one example. On success the local property is
        /// set to match the device.
        /// </summary>
        private bool RestorePassword()
        {
            if (String.IsNullOrWhiteSpace(_userSettedPassword)) return false;

            bool result = ControllerUtilsViewModels.ChangePassword(_agentController, _userSettedPassword, _hotReserveType);
            if (result)
            {
                _agentController.PasswordProp.Set(_userSettedPassword);
            }
            return result;
        }
        #endregion

        #region Report

        /// <summary>
        /// Example: ("Reading", "OK") appends "Reading...\tOK" followed by Environment.NewLine.
        /// </summary>
        private void AddStepState(string stepName, string state)
		{
			_reportBuilder.Append(stepName);
			_reportBuilder.Append("...\t");
			_reportBuilder.Append(state);
			_reportBuilder.AppendLine();
		}

		private string GetReport()
		{
			return _reportBuilder.ToString();
		}

        #endregion

        /// <summary>
        /// Create-partitions mode is checked first. Only in that mode is the connection string also
        /// passed as the controller-type argument. With neither mode set, no record is written.
        /// </summary>
        private void AddAuditRecord(string state)
		{
		    // The controller is taken from _hotReserveType, not from the list selection as
		    // elsewhere in this class.
		    var reserveController = HotReserveTypeExtensions.IsReserveController(_hotReserveType);
            var connectionString = _agentController.GetConnectionString(reserveController);
		    var contrType = string.Empty;
		    string operation;

		    if (IsCreatePartitionsOnControllerMode)
		    {
		        operation = Resources.CreatePartitionsOnController;
                contrType = connectionString;
		    }
		    else if (IsPhysicalReplacingFlashDiskModeMode)
		    {
                operation = Resources.PhysicalReplacingFlashDisk;
            }
            else return;

            _audit.AddRecord(operation + "... " + state + " (" + connectionString + ")", contrType);
		}
    }
}
