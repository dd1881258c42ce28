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
	using CommonServiceLocator;
	using Dialogs;
	using GalaSoft.MvvmLight;
	using Grid;
	using Melnoro.Features;
	using Melnoro.IKPBasis.KP;
	using Melnoro.Model.KP;
	using Melnoro.Model.Models;
	using Melnoro.Model.Services;
	using Melnoro.Model.Services.AccessLevel;
	using Melnoro.Model.Services.Audit;
	using Melnoro.Model.Services.Diagnostics;
	using Melnoro.ViewModel.Diagnostics;
	using Melnoro.ViewModel.DialogViewModels;
	using Melnoro.ViewModel.DialogViewModels.Backup;
	using Melnoro.ViewModel.DialogViewModels.ConfiguratorConfiguration;
	using Melnoro.ViewModel.DialogViewModels.CreateDisk;
	using Melnoro.ViewModel.DialogViewModels.DiskManager;
	using Melnoro.ViewModel.DialogViewModels.HotStandby;
	using Melnoro.ViewModel.DialogViewModels.NetworkSettings;
	using Melnoro.ViewModel.Main;
	using Melnoro.ViewModel.Messages;
	using Melnoro.ViewModel.Utils;
	using NLog;
	using MessageBox = System.Windows.MessageBox;

	/// <summary>
	/// Модель представления вкладки "Сервис": команды обслуживания контроллера и адресного
	/// пространства, а также действия до и после обмена с контроллером
	/// (чтение и запись конфигурации, чтение данных, проверка связи).
	/// </summary>
	public partial class ServiceViewModel : ViewModelBase
	{
		#region Поля

		private ICommand _restartCommand;
		private ICommand _showTerminalCommand;
		private ICommand _setTimeCommand;
		private ICommand _changePasswordChannelCommand;
		private ICommand _changePasswordCpCommand;
		private ICommand _ceeTimeSettingsCommand;
		private ICommand _factoryConfigCommand;
		private ICommand _defaultConfigCommand;
		private ICommand _upgradeFirmwareCommand;
		private ICommand _upgradeFirmwareByFactoryCommand;
		private ICommand _backupControllersFirmwareCommand;
		private ICommand _recordConfigurationCommand;
		private ICommand _hotStandbySettingsCommand;
		private ICommand _networkSettingsCommand;
		private ICommand _sendFileCommand;
		private ICommand _acceptFileCommand;
		private ICommand _openCacheCommand;
		private ICommand _configurationDiagnosticsCommand;
		private ICommand _openDiskManagerCommand;
		private ICommand _createFlashDiskCommand;
		private ICommand _collectDiagnosticsInfoCommand;
		private ICommand _addressingComparisonCommand;
		private ICommand _createDebugReportArchiveCommand;
		private ICommand _createCacheDataArchiveCommand;
		private ICommand _createDiagnosticsArchiveCommand;
		private ICommand _createDebugControllerReportArchiveCommand;
		private ICommand _createAnyDiagnosticsArchiveCommand;
		private ICommand _saveAddressSpaceCommand;
		private ICommand _saveAddressSpaceAsCommand;
		private ICommand _loadAddressSpaceCommand;
		private ICommand _load1RecentAddressSpaceCommand;
		private ICommand _load2RecentAddressSpaceCommand;
		private ICommand _load3RecentAddressSpaceCommand;
		private ICommand _load4RecentAddressSpaceCommand;
		private ICommand _load5RecentAddressSpaceCommand;
		private ICommand _saveAuditJournalInFileCommand;

		/// <summary>
		/// Фоновая диагностика конфигурации приостановлена на время обмена с контроллером.
		/// </summary>
		private bool _diagnosticsSuspended;

		private const string AddressSpaceFilter = "Адресное пространство (*.xml)|*.xml";
		private const string ArchiveFilter = "Archive (.zip)|*.zip";
		private const string ConfigurationHasErrorsMessage = "Диагностика нашла ошибки в конфигурации контроллера.";
		private const string AuditFilter = "Журнал действий оператора (*.txt)|*.txt";

		#endregion

		#region Свойства

		private IServiceLocator Locator => ServiceLocator.Current;

		private IAccessLevel AccessLevel => Locator.GetInstance<IAccessLevel>();

		private IAudit Audit => Locator.GetInstance<IAudit>();

		private DiagnosticsService Diagnostics => Locator.GetInstance<DiagnosticsService>(DiagnosticsViewModel.FastDiagnosticsKey);

		/// <summary> Выбранный контроллер (основной или резервный комплект) </summary>
		private Controller SelectedController
		{
			get
			{
				var state = Locator.GetInstance<ViewModelState>();
				var selected = state.SelectedObjects.FirstOrDefault();
				if (selected == null)
					return null;
				return Locator.GetInstance<Workspace>().ControllerByObject(selected);
			}
		}

		/// <summary> Выбранный комплект выбранного контроллера </summary>
		private KP_HotReserveType SelectedHotReserveType(AgentController agent)
		{
			return Locator.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agent)
				? KP_HotReserveType.Reserve
				: KP_HotReserveType.MainController;
		}

		#endregion

		#region Действия до и после обмена с контроллером

		/// <summary>
		/// Перед чтением конфигурации: проверка прав и приостановка фоновой диагностики.
		/// </summary>
		/// <param name="exit">TRUE - чтение выполнять нельзя</param>
		/// <param name="acceptHotReserveError">Читать и при ошибке пары горячего резерва (здесь пара не проверяется)</param>
		/// <param name="suspendDiagnostics">Приостановить фоновую диагностику на время чтения</param>
		/// <param name="hotStandby">Чтение конфигурации горячего резерва</param>
		public void BeforeReadConfig(out bool exit, bool acceptHotReserveError = false, bool suspendDiagnostics = true, bool hotStandby = false)
		{
			exit = !AccessLevel.AllowedFunction(hotStandby ? FuncAccessUser.NetworkConfigRead : FuncAccessUser.ReadController);
			if (!exit && suspendDiagnostics)
				SuspendDiagnostics();
		}

		/// <summary>
		/// После чтения конфигурации: возобновление диагностики и обновление команд.
		/// </summary>
		/// <param name="success">Чтение выполнено</param>
		/// <param name="refresh">Перепроверить конфигурацию выбранного контроллера</param>
		public void AfterReadConfig(bool success, bool refresh = false)
		{
			ResumeDiagnostics(success && refresh);
			OnPropertyChanged();
		}

		/// <summary>
		/// Перед записью конфигурации: проверка прав, ошибок конфигурации и приостановка диагностики.
		/// </summary>
		/// <param name="doNotSend">TRUE - запись выполнять нельзя</param>
		/// <param name="acceptHotReserveError">Записывать и при ошибке пары горячего резерва (здесь пара не проверяется)</param>
		/// <param name="suspendDiagnostics">Приостановить фоновую диагностику на время записи</param>
		/// <param name="hotStandby">Запись конфигурации горячего резерва</param>
		public void BeforeWriteConfig(out bool doNotSend, bool acceptHotReserveError = false, bool suspendDiagnostics = true, bool hotStandby = false)
		{
			doNotSend = !AccessLevel.AllowedFunction(hotStandby ? FuncAccessUser.NetworkConfigWrite : FuncAccessUser.WriteController);
			if (!doNotSend)
				doNotSend = HaveConfigurationErrors(true);
			if (!doNotSend && suspendDiagnostics)
				SuspendDiagnostics();
		}

		/// <summary>
		/// После записи конфигурации: возобновление диагностики.
		/// </summary>
		/// <param name="success">Запись выполнена</param>
		/// <param name="refresh">Перепроверить конфигурацию выбранного контроллера</param>
		public void AfterWriteConfig(bool success, bool refresh = false)
		{
			ResumeDiagnostics(success && refresh);
			OnPropertyChanged();
		}

		/// <summary>
		/// Перед чтением данных (профили мощности, счетчики): приостановка диагностики.
		/// </summary>
		public void BeforeReadData(bool readCounters, bool readConfig)
		{
			if (readConfig || readCounters)
				SuspendDiagnostics();
		}

		/// <summary>
		/// После чтения данных: возобновление диагностики.
		/// </summary>
		public void AfterReadData(bool successReadConfig, bool readCounters)
		{
			ResumeDiagnostics(successReadConfig);
			OnPropertyChanged();
		}

		/// <summary>
		/// Перед проверкой связи: ошибки конфигурации выбранного контроллера прерывают проверку.
		/// </summary>
		/// <param name="haveErrorReport">TRUE - найдены ошибки конфигурации</param>
		public void BeforeCheckConnection(out bool haveErrorReport)
		{
			haveErrorReport = HaveConfigurationErrors(false);
		}

		/// <summary>
		/// Запуск фоновой диагностики конфигурации.
		/// </summary>
		/// <param name="oneCheck">Одна проверка</param>
		public void StartDiagnosticsSilence(bool oneCheck = false)
		{
			var diagnostics = Diagnostics;
			if (diagnostics == null || _diagnosticsSuspended)
				return;
			// Законченная разовая проверка оставляет свою задачу, и сервис не запустился бы снова:
			// он сначала останавливается.
			if (!diagnostics.IsStopped() && diagnostics.State != DiagnosticState.Started)
				diagnostics.Stop(false);
			diagnostics.UnlockStart();
			diagnostics.Start(oneCheck);
		}

		/// <summary>
		/// Остановка фоновой диагностики конфигурации.
		/// </summary>
		public void StopDiagnosticsSilence()
		{
			Diagnostics?.Stop(false);
		}

		/// <summary>
		/// Изменение конфигурации: перепроверка и обновление доступности команд.
		/// </summary>
		public void OnPropertyChanged()
		{
			StartDiagnosticsSilence(true);
			DispatcherHelperInvoke(CommandManager.InvalidateRequerySuggested);
		}

		private static void DispatcherHelperInvoke(Action action)
		{
			var dispatcher = GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher;
			if (dispatcher == null)
				return;
			dispatcher.BeginInvoke(action);
		}

		private void SuspendDiagnostics()
		{
			_diagnosticsSuspended = true;
			Diagnostics?.Stop(true);
		}

		private void ResumeDiagnostics(bool rescan)
		{
			_diagnosticsSuspended = false;
			var diagnostics = Diagnostics;
			if (diagnostics == null)
				return;
			diagnostics.UnlockStart();
			if (rescan)
			{
				var controller = SelectedController;
				if (controller != null)
					diagnostics.ForceScan(controller.Object);
			}
		}

		/// <summary>
		/// Ошибки конфигурации выбранного контроллера, найденные диагностикой.
		/// </summary>
		/// <param name="ask">Спросить оператора, продолжать ли при ошибках</param>
		private bool HaveConfigurationErrors(bool ask)
		{
			var controller = SelectedController;
			var diagnosticsVm = Locator.GetInstance<DiagnosticsViewModel>();
			if (controller == null || diagnosticsVm == null || diagnosticsVm.NoProblems)
				return false;
			if (!diagnosticsVm.CurrentProblems.Any(p => p.Severity == Severity.Error))
				return false;
			if (!ask)
			{
				DialogServiceExtentions.ShowError(ConfigurationHasErrorsMessage);
				return true;
			}
			return DialogServiceExtentions.MessageBox(ConfigurationHasErrorsMessage + " Продолжить?",
					   global::Common.Strings.Properties.Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)
				   != MessageBoxResult.Yes;
		}

		#endregion
	}
}
