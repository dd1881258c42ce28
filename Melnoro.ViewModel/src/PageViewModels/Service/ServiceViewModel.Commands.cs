namespace Melnoro.ViewModel.PageViewModels.Service
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Windows;
	using System.Windows.Forms;
	using System.Windows.Input;
	using Dialogs;
	using Grid;
	using Melnoro.Features;
	using Melnoro.IKPBasis.KP;
	using Melnoro.CfgFiles.Common;
	using Melnoro.CfgFiles.Common.Addressing;
	using Melnoro.Model.KP;
	using Melnoro.Model.Models;
	using Melnoro.Model.Services;
	using Melnoro.Model.Services.AccessLevel;
	using Melnoro.Model.Services.Addressing;
	using Melnoro.Model.Services.Audit;
	using Melnoro.ViewModel.Diagnostics;
	using Melnoro.ViewModel.DialogViewModels;
	using Melnoro.ViewModel.DialogViewModels.Addressing;
	using Melnoro.ViewModel.DialogViewModels.Backup;
	using Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration;
	using Melnoro.ViewModel.DialogViewModels.CreateDisk;
	using Melnoro.ViewModel.DialogViewModels.DiskManager;
	using Melnoro.ViewModel.DialogViewModels.HotStandby;
	using Melnoro.ViewModel.DialogViewModels.NetworkSettings;
	using Melnoro.ViewModel.Utils;
	using Newtonsoft.Json;
	using NLog;

	public partial class ServiceViewModel
	{
		#region Команды обслуживания контроллера

		/// <summary> Перезапуск контроллера </summary>
		public ICommand RestartCommand => _restartCommand ?? (_restartCommand = new MelnoroCommand(Restart, () => CanController(FuncAccessUser.OffController)));

		/// <summary> Терминал контроллера </summary>
		public ICommand ShowTerminalCommand => _showTerminalCommand ?? (_showTerminalCommand = new MelnoroCommand(ShowTerminal, () => CanController(FuncAccessUser.Console)));

		/// <summary> Установка времени контроллера по времени ПК </summary>
		public ICommand SetTimeCommand => _setTimeCommand ?? (_setTimeCommand = new MelnoroCommand(SetTime, () => CanController(FuncAccessUser.SetTimeRange)));

		/// <summary> Смена пароля контроллера и канала </summary>
		public ICommand ChangePasswordChannelCommand => _changePasswordChannelCommand ?? (_changePasswordChannelCommand = new MelnoroCommand(ChangePasswordChannel, () => CanController(FuncAccessUser.ConfPassword)));

		/// <summary> Смена пароля доступа к настройкам контроллера </summary>
		public ICommand ChangePasswordCpCommand => _changePasswordCpCommand ?? (_changePasswordCpCommand = new MelnoroCommand(ChangePasswordCp, () => CanController(FuncAccessUser.ConfPassword)));

		/// <summary> Настройка времени и сезона счетчиков </summary>
		public ICommand CEETimeSettingsCommand => _ceeTimeSettingsCommand ?? (_ceeTimeSettingsCommand = new MelnoroCommand(CEETimeSettings, () => CanController(FuncAccessUser.SetTimeRange)));

		/// <summary> Заводская конфигурация </summary>
		public ICommand FactoryConfigCommand => _factoryConfigCommand ?? (_factoryConfigCommand = new MelnoroCommand(() => FactoryConfig(true), () => CanController(FuncAccessUser.FactoryController)));

		/// <summary> Конфигурация по умолчанию </summary>
		public ICommand DefaultConfigCommand => _defaultConfigCommand ?? (_defaultConfigCommand = new MelnoroCommand(() => FactoryConfig(false), () => CanController(FuncAccessUser.FactoryController)));

		/// <summary> Обновление прошивки </summary>
		public ICommand UpgradeFirmwareCommand => _upgradeFirmwareCommand ?? (_upgradeFirmwareCommand = new MelnoroCommand(UpgradeFirmware, () => CanController(FuncAccessUser.UpdateSoftControllers)));

		/// <summary> Обновление прошивки (производитель) </summary>
		public ICommand UpgradeFirmwareByFactoryCommand => _upgradeFirmwareByFactoryCommand ?? (_upgradeFirmwareByFactoryCommand = new MelnoroCommand(UpgradeFirmware, () => CanController(FuncAccessUser.FactoryController)));

		/// <summary> Резервное копирование прошивки контроллеров </summary>
		public ICommand BackupControllersFirmwareCommand => _backupControllersFirmwareCommand ?? (_backupControllersFirmwareCommand = new MelnoroCommand(BackupControllersFirmware, () => CanController(FuncAccessUser.UpdateSoftControllers)));

		/// <summary> Настройки конфигуратора </summary>
		public ICommand RecordConfigurationCommand => _recordConfigurationCommand ?? (_recordConfigurationCommand = new MelnoroCommand(RecordConfiguration, () => AccessLevel.AllowedFunction(FuncAccessUser.ConfFunction)));

		/// <summary> Настройки горячего резерва </summary>
		public ICommand HotStandbySettingsCommand => _hotStandbySettingsCommand ?? (_hotStandbySettingsCommand = new MelnoroCommand(HotStandbySettings, () => CanController(FuncAccessUser.NetworkConfigRead)));

		/// <summary> Сетевые настройки контроллера </summary>
		public ICommand NetworkSettingsCommand => _networkSettingsCommand ?? (_networkSettingsCommand = new MelnoroCommand(NetworkSettings, () => CanController(FuncAccessUser.NetworkConfigRead)));

		/// <summary> Передать файл в контроллер </summary>
		public ICommand SendFileCommand => _sendFileCommand ?? (_sendFileCommand = new MelnoroCommand(SendFile, () => CanController(FuncAccessUser.WriteController)));

		/// <summary> Принять файл из контроллера </summary>
		public ICommand AcceptFileCommand => _acceptFileCommand ?? (_acceptFileCommand = new MelnoroCommand(AcceptFile, () => CanController(FuncAccessUser.ReadController)));

		/// <summary> Открыть папку кэша контроллера </summary>
		public ICommand OpenCacheCommand => _openCacheCommand ?? (_openCacheCommand = new MelnoroCommand(OpenCache, () => SelectedController != null));

		/// <summary> Диагностика конфигурации </summary>
		public ICommand ConfigurationDiagnosticsCommand => _configurationDiagnosticsCommand ?? (_configurationDiagnosticsCommand = new MelnoroCommand(ConfigurationDiagnostics, () => SelectedController != null));

		/// <summary> Менеджер дисков </summary>
		public ICommand OpenDiskManagerCommand => _openDiskManagerCommand ?? (_openDiskManagerCommand = new MelnoroCommand(OpenDiskManager, () => CanController(FuncAccessUser.UpdateSoftControllers)));

		/// <summary> Создание загрузочного диска </summary>
		public ICommand CreateFlashDiskCommand => _createFlashDiskCommand ?? (_createFlashDiskCommand = new MelnoroCommand(CreateFlashDisk, () => CanController(FuncAccessUser.UpdateSoftControllers)));

		/// <summary> Сравнение адресации конфигуратора с адресацией из файла контроллера </summary>
		public ICommand AddressingComparisonCommand => _addressingComparisonCommand ?? (_addressingComparisonCommand = new MelnoroCommand(AddressingComparison, () => CanController(FuncAccessUser.ReadController)));

		/// <summary> Сбор диагностической информации контроллера </summary>
		public ICommand CollectDiagnosticsInfoCommand => _collectDiagnosticsInfoCommand ?? (_collectDiagnosticsInfoCommand = new MelnoroCommand(CollectDiagnosticsInfo, () => CanController(FuncAccessUser.ReadController)));

		#endregion

		#region Архивы

		/// <summary> Архив журналов конфигуратора </summary>
		public ICommand CreateDebugReportArchiveCommand => _createDebugReportArchiveCommand ?? (_createDebugReportArchiveCommand = new MelnoroCommand(() => CreateArchive("DebugReport", LogsFolder())));

		/// <summary> Архив кэша данных контроллеров </summary>
		public ICommand CreateCacheDataArchiveCommand => _createCacheDataArchiveCommand ?? (_createCacheDataArchiveCommand = new MelnoroCommand(() => CreateArchive("CacheData", CacheFolder())));

		/// <summary> Архив диагностики контроллера </summary>
		public ICommand CreateDiagnosticsArchiveCommand => _createDiagnosticsArchiveCommand ?? (_createDiagnosticsArchiveCommand = new MelnoroCommand(CollectDiagnosticsInfo, () => CanController(FuncAccessUser.ReadController)));

		/// <summary> Архив отладочной информации контроллера </summary>
		public ICommand CreateDebugControllerReportArchiveCommand => _createDebugControllerReportArchiveCommand ?? (_createDebugControllerReportArchiveCommand = new MelnoroCommand(CreateDebugControllerReportArchive, () => CanController(FuncAccessUser.ReadController)));

		/// <summary> Архив журналов конфигуратора и кэша данных контроллеров </summary>
		public ICommand CreateAnyDiagnosticsArchiveCommand => _createAnyDiagnosticsArchiveCommand ?? (_createAnyDiagnosticsArchiveCommand = new MelnoroCommand(() => CreateArchive("Diagnostics", LogsFolder(), CacheFolder())));

		#endregion

		#region Адресное пространство и журнал

		/// <summary> Сохранить адресное пространство </summary>
		public ICommand SaveAddressSpaceCommand => _saveAddressSpaceCommand ?? (_saveAddressSpaceCommand = new MelnoroCommand(SaveAddressSpace, CanChangeAddressSpace));

		/// <summary> Сохранить адресное пространство как </summary>
		public ICommand SaveAddressSpaceAsCommand => _saveAddressSpaceAsCommand ?? (_saveAddressSpaceAsCommand = new MelnoroCommand(SaveAddressSpaceAs, CanChangeAddressSpace));

		/// <summary> Загрузить адресное пространство </summary>
		public ICommand LoadAddressSpaceCommand => _loadAddressSpaceCommand ?? (_loadAddressSpaceCommand = new MelnoroCommand(LoadAddressSpace, CanChangeAddressSpace));

		public ICommand Load1RecentAddressSpaceCommand => _load1RecentAddressSpaceCommand ?? (_load1RecentAddressSpaceCommand = new MelnoroCommand(() => LoadRecentAddressSpace(1), CanChangeAddressSpace));
		public ICommand Load2RecentAddressSpaceCommand => _load2RecentAddressSpaceCommand ?? (_load2RecentAddressSpaceCommand = new MelnoroCommand(() => LoadRecentAddressSpace(2), CanChangeAddressSpace));
		public ICommand Load3RecentAddressSpaceCommand => _load3RecentAddressSpaceCommand ?? (_load3RecentAddressSpaceCommand = new MelnoroCommand(() => LoadRecentAddressSpace(3), CanChangeAddressSpace));
		public ICommand Load4RecentAddressSpaceCommand => _load4RecentAddressSpaceCommand ?? (_load4RecentAddressSpaceCommand = new MelnoroCommand(() => LoadRecentAddressSpace(4), CanChangeAddressSpace));
		public ICommand Load5RecentAddressSpaceCommand => _load5RecentAddressSpaceCommand ?? (_load5RecentAddressSpaceCommand = new MelnoroCommand(() => LoadRecentAddressSpace(5), CanChangeAddressSpace));

		/// <summary> Сохранить журнал действий оператора в файл </summary>
		public ICommand SaveAuditJournalInFileCommand => _saveAuditJournalInFileCommand ?? (_saveAuditJournalInFileCommand = new MelnoroCommand(SaveAuditJournalInFile, () => AccessLevel.AllowedFunction(FuncAccessUser.ConfAudit)));

		#endregion

		#region Справка

		public ICommand Help_RestartCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.Restart));
		public ICommand Help_ShowTerminalCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.CommandLine));
		public ICommand Help_FactoryConfigCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.DefaultSettings));
		public ICommand Help_DefaultConfigCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.DefaultSettings));
		public ICommand Help_SetTimeCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.UniversalTimeSystem));
		public ICommand Help_ChangePasswordCpCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.ControllerAuthorizationParameters));
		public ICommand Help_ChangePasswordChannelCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.ControllerAuthorizationParameters));
		public ICommand Help_UpgradeFirmwareCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.UpgradeFirmware));
		public ICommand Help_BackupControllersFirmwareCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.Backup));
		public ICommand Help_OpenDiskManagerCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.DiskManagement));
		public ICommand Help_CreateFlashDiskCommand => new MelnoroCommand(() => ShowHelpByIndex(HelpIndex.DiskPatrition));

		private static void ShowHelpByIndex(HelpIndex helpIndex)
		{
			Help.ShowHelp(null, Path.Combine(Properties.Settings.Default.DocPath, Properties.Settings.Default.HelpFileName), HelpNavigator.TopicId, ((int)helpIndex).ToString());
		}

		#endregion

		#region Выполнение команд

		private bool CanController(FuncAccessUser function)
		{
			return AccessLevel.AllowedFunction(function) && SelectedController != null;
		}

		private bool CanChangeAddressSpace()
		{
			return AccessLevel.AllowedFunction(FuncAccessUser.ConfSpaceChange);
		}

		private string ConnectionString(Controller controller)
		{
			return controller.Agent.GetConnectionString(SelectedHotReserveType(controller.Agent).IsReserveController());
		}

		private void Restart()
		{
			var controller = SelectedController;
			Audit.AddRecord("Перезапуск контроллера", ConnectionString(controller));
			CommandLineService.ShutdownFor(controller, SelectedHotReserveType(controller.Agent));
		}

		private void ShowTerminal()
		{
			var controller = SelectedController;
			Audit.AddRecord("Терминал контроллера", ConnectionString(controller));
			var vm = new ControllerTerminalViewModel(controller, Locator, MessengerInstance, SelectedHotReserveType(controller.Agent));
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Терминал " + ConnectionString(controller));
		}

		private void SetTime()
		{
			var controller = SelectedController;
			Audit.AddRecord("Установка времени контроллера", ConnectionString(controller));
			CommandLineService.SetTime();
		}

		private void ChangePasswordChannel()
		{
			var vm = new ChangePasswordChannelCpViewModel();
			Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, "Смена пароля", MessageBoxButton.OK);
		}

		private void ChangePasswordCp()
		{
			var vm = new ChangePasswordCpViewModel(SelectedHotReserveType(SelectedController.Agent).ToKitNumber());
			Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, Strings.Properties.Resources.ChangePasswordCP, MessageBoxButton.OK);
		}

		private void CEETimeSettings()
		{
			var controller = SelectedController;
			var vm = new CEETimeSetViewModel(new UsettimeCommandCreator(controller));
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Время счетчиков");
		}

		private void FactoryConfig(bool isFactory)
		{
			var controller = SelectedController;
			Audit.AddRecord(isFactory ? "Заводская конфигурация" : "Конфигурация по умолчанию", ConnectionString(controller));
			ControllerUtilsViewModels.FactoryConfiguration(controller, isFactory);
		}

		private void UpgradeFirmware()
		{
			var controller = SelectedController;
			var dialog = Dialogs.Service.OpenFileDialogService("Прошивка (*.*)|*.*", true, true, caption: "Выберите файл прошивки");
			if (!dialog.Confirmed)
				return;
			Audit.AddRecord("Обновление прошивки", ConnectionString(controller));
			var vm = new UpgradeFirmwareViewModel(controller, dialog.FileName, Locator, SelectedHotReserveType(controller.Agent));
			Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, "Обновление прошивки", MessageBoxButton.OK,
				new Config { AutoClosePropertyName = vm.AutoClosePropertyName });
		}

		private void BackupControllersFirmware()
		{
			var controller = SelectedController;
			var vm = new BackupFirmwareWizardViewModel(controller.Agent);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Резервное копирование прошивки");
		}

		private void RecordConfiguration()
		{
			var vm = new ConfigWritingViewModel();
			// The dialog's setters change the settings in memory; OK writes them to the project file.
			if (Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, "Настройки конфигуратора") == MessageBoxResult.OK)
				vm.SaveSettings();
		}

		private void HotStandbySettings()
		{
			var vm = new HotStandbySettingsViewModel(SelectedController);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Горячий резерв");
		}

		private void NetworkSettings()
		{
			var vm = new NetworkSettingsViewModel(SelectedController);
			Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, "Сетевые настройки", MessageBoxButton.OK);
		}

		/// <summary>
		/// Передача выбранного файла в контроллер, в папку /tmp.
		/// </summary>
		private void SendFile()
		{
			var controller = SelectedController;
			var dialog = Dialogs.Service.OpenFileDialogService("Все файлы (*.*)|*.*", true, true, caption: "Выберите файл для передачи");
			if (!dialog.Confirmed)
				return;
			var remote = "/tmp/" + Path.GetFileName(dialog.FileName);
			Audit.AddRecord("Передача файла " + remote, ConnectionString(controller));
			FileService.SendFiles(null, null, new FileData { Name = remote, CacheName = Path.GetFileName(remote), Content = File.ReadAllBytes(dialog.FileName) });
		}

		/// <summary>
		/// Прием файла из папки /tmp контроллера: имя файла задает выбранный оператором файл,
		/// в который принятый файл сохраняется из кэша.
		/// </summary>
		private void AcceptFile()
		{
			var controller = SelectedController;
			var save = Dialogs.Service.SaveFileDialogService("Все файлы (*.*)|*.*", false, false, string.Empty, "Файл /tmp/<имя> контроллера сохранить как");
			if (!save.Confirmed)
				return;
			var remote = "/tmp/" + Path.GetFileName(save.FileName);
			Audit.AddRecord("Прием файла " + remote, ConnectionString(controller));
			bool cancelled;
			if (!FileService.RecieveFiles(SelectedHotReserveType(controller.Agent), out cancelled, false, remote) || cancelled)
				return;
			string cached;
			if (FileCache.FileExists(controller, remote, out cached))
				File.Copy(cached, save.FileName, true);
		}

		private void OpenCache()
		{
			var path = FileCache.CachePath(SelectedController);
			Directory.CreateDirectory(path);
			Process.Start(path);
		}

		private void ConfigurationDiagnostics()
		{
			// Окно получает проблемы, найденные после его создания: оно создается до проверки.
			var diagnosticsVm = Locator.GetInstance<DiagnosticsViewModel>();
			var diagnostics = Diagnostics;
			// Окно следит за изменениями модели: идущая или законченная проверка останавливается,
			// и сканирование запускается заново в фоне (закрытие окна его останавливает).
			diagnostics.Stop(false);
			diagnostics.UnlockStart();
			diagnostics.Start();
			diagnostics.ForceScan(SelectedController.Object);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, diagnosticsVm, Strings.Properties.Resources.ConfigurationDiagnostics);
		}

		private void OpenDiskManager()
		{
			var vm = new DiskReplacementWizardViewModel(Locator, SelectedController.Agent);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Менеджер дисков");
		}

		private void CreateFlashDisk()
		{
			var vm = new CreateDiskDialogViewModel(Locator, SelectedController.Agent);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Создание загрузочного диска");
		}

		/// <summary>
		/// Сравнение адресации: файл адресации (*.json, как его пишет AddressingComparisonService)
		/// сравнивается с адресацией выбранного контроллера, сформированной из конфигурации.
		/// </summary>
		private void AddressingComparison()
		{
			var controller = SelectedController;
			var open = Dialogs.Service.OpenFileDialogService("Адресация (*.json)|*.json", true, true, "json", caption: "Выберите файл адресации");
			if (!open.Confirmed)
				return;
			var toCompareData = JsonConvert.DeserializeObject<AddressingComparisonData>(File.ReadAllText(open.FileName));

			var service = new AddressingComparisonService(Locator, controller, null);
			var vm = new ServiceWorkProgressViewModel("Формирование адресации контроллера", ConnectionString(controller), service, false);
			var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Config
			{
				AutoClosePropertyName = vm.AutoClosePropertyName,
				ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
				UseButtonOkAsCancel = true,
				CancelHandler = () => vm.StopService()
			});
			vm.Cleanup();
			if (result == MessageBoxResult.Cancel || service.KPAddressingData == null)
				return;

			var comparison = new AddressingComparisonViewModel(controller, open.FileName, service.KPAddressingData, toCompareData);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, comparison, "Сравнение адресации",
				new Config { CanResizeWindow = true });
		}

		private void CollectDiagnosticsInfo()
		{
			var controller = SelectedController;
			var type = controller.Agent.OnLinux() ? DiagnosticType.LinuxHotReserveArchive : DiagnosticType.QnxDefaultArchive;
			var vm = new CollectDiagnosticsInfoViewModel(controller, type);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Сбор диагностической информации");
		}

		private void CreateDebugControllerReportArchive()
		{
			var vm = new CollectDebugControllerReportArchiveViewModel(SelectedController);
			Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, vm, "Отладочная информация контроллера");
		}

		private static string LogsFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.LogsPath);
		}

		private static string CacheFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.MelnoroPath);
		}

		/// <summary>
		/// Архив zip из содержимого папок в выбранный оператором файл.
		/// </summary>
		private void CreateArchive(string name, params string[] folders)
		{
			var now = DateTime.Now;
			var save = Dialogs.Service.SaveFileDialogService(ArchiveFilter, 1, "zip", string.Format("{0}-{1:yyyy_MM_dd_HH_mm_ss}.zip", name, now));
			if (!save.Confirmed)
				return;
			WriteArchive(save.FileName, folders);
		}

		/// <summary>
		/// Пишет в архив каждый файл папок; путь в архиве начинается с имени папки.
		/// </summary>
		internal static void WriteArchive(string archivePath, params string[] folders)
		{
			if (File.Exists(archivePath))
				File.Delete(archivePath);
			using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
			{
				foreach (var folder in folders.Where(Directory.Exists))
				{
					var root = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
					foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
					{
						if (string.Equals(Path.GetFullPath(file), Path.GetFullPath(archivePath), StringComparison.OrdinalIgnoreCase))
							continue;
						var entry = root + "/" + file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/');
						try
						{
							using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
							using (var target = archive.CreateEntry(entry).Open())
								source.CopyTo(target);
						}
						catch (IOException ex)
						{
							LogManager.GetCurrentClassLogger().Error(ex, "Файл не добавлен в архив: " + file);
						}
					}
				}
			}
		}

		/// <summary>
		/// Сохраняет адресное пространство в его файл.
		/// </summary>
		private void SaveAddressSpace()
		{
			Audit.AddRecord("Сохранение адресного пространства");
			Locator.GetInstance<IAddressSpaceStorage>().Close();
		}

		/// <summary>
		/// Сохраняет адресное пространство и его копию в выбранный файл.
		/// </summary>
		private void SaveAddressSpaceAs()
		{
			var save = Dialogs.Service.SaveFileDialogService(AddressSpaceFilter, 1, "xml", Properties.Settings.Default.AddressSpaceStoreXML);
			if (!save.Confirmed)
				return;
			SaveAddressSpaceTo(save.FileName);
		}

		internal void SaveAddressSpaceTo(string fileName)
		{
			Audit.AddRecord("Сохранение адресного пространства как", fileName);
			Locator.GetInstance<IAddressSpaceStorage>().Close();
			File.Copy(ViewModelLocator.GetAddressSpaceXmlPath(), fileName, true);
			ConfiguratorCacheRegistry.SaveRecentAddressSpace(fileName);
		}

		private void LoadAddressSpace()
		{
			var open = Dialogs.Service.OpenFileDialogService(AddressSpaceFilter, true, true, "xml");
			if (!open.Confirmed)
				return;
			LoadAddressSpaceFrom(open.FileName);
		}

		private void LoadRecentAddressSpace(ushort index)
		{
			var fileName = ConfiguratorCacheRegistry.GetRecentAddressSpaceByIndex(index);
			if (string.IsNullOrWhiteSpace(fileName))
				return;
			if (!File.Exists(fileName))
			{
				DialogServiceExtentions.ShowError("Файл не найден: " + fileName);
				return;
			}
			LoadAddressSpaceFrom(fileName);
		}

		/// <summary>
		/// Загружает адресное пространство из файла: текущее сохраняется в резервную копию,
		/// файл становится файлом адресного пространства, и пространство перезагружается.
		/// </summary>
		internal bool LoadAddressSpaceFrom(string fileName)
		{
			Audit.AddRecord("Загрузка адресного пространства", fileName);
			var addressSpacePath = ViewModelLocator.GetAddressSpaceXmlPath();
			string reservePath;
			var haveReserve = ViewModelLocator.CreateCopyCurrentAddressSpace(out reservePath, out addressSpacePath);
			if (!string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(addressSpacePath), StringComparison.OrdinalIgnoreCase))
				File.Copy(fileName, addressSpacePath, true);
			if (!ViewModelLocator.Instance.ReloadAddressSpace())
			{
				ViewModelLocator.LoadFileAddressSpaceFromCopy(haveReserve, reservePath, addressSpacePath);
				ViewModelLocator.Instance.ReloadAddressSpace();
				return false;
			}
			ConfiguratorCacheRegistry.SaveRecentAddressSpace(fileName);
			Locator.GetInstance<ViewModelState>().OpenControllersList();
			return true;
		}

		private void SaveAuditJournalInFile()
		{
			var save = Dialogs.Service.SaveFileDialogService(AuditFilter, 1, "txt", string.Format("Audit-{0:yyyy_MM_dd_HH_mm_ss}.txt", DateTime.Now));
			if (!save.Confirmed)
				return;
			File.WriteAllText(save.FileName, Audit.ToString());
		}

		#endregion
	}
}
