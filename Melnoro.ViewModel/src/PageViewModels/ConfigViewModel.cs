/*
 * Hosts the controller configuration page: it tracks the selected controller, builds the settings
 * tabs for the current selection, and runs the commands that read, write, import, export and cache
 * configuration and update the boot loader. Selection changes arrive through messenger
 * registrations and controller change events, which feed LoadTabs; LoadTabs then drives the Tabs
 * and SelectedTab state. Each device operation follows the same pattern: it resolves the target
 * agent, writes an audit record, pauses current-data collection and calls the service's Before
 * hook. It then runs the FileService or converter call. A finally block resumes collection, calls
 * the After hook and, for reads, sends ReadCompletedMessage.
 */
using System.Windows.Input;
namespace Melnoro.ViewModel.PageViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Forms;
	using CfgFiles;
	using CfgFiles.Common;
	using CfgFiles.ConfigDat;
	using CfgFiles.RAY;
	using DialogViewModels;
	using GalaSoft.MvvmLight.Command;
	using Grid;
	using PropertyType = Grid.PropertyType;
	using IAddressSpace = Grid.IAddressSpace;
	using IDictionary = Grid.IDictionary;
	using CommandViewModel = Melnoro.ViewModel.CommandViewModel;
	using Import.OPC.Model.Converters;
	using IKPBasis;
	using IKPBasis.ASUTP;
	using IKPBasis.CEE;
	using IKPBasis.KP;
	using ImportExport;
	using Logic.KP;
	using Model.KP;
	using Model.Services;
	using Model.Services.Audit;
	using Model.Services.AccessLevel;
	using Model.Models;
	using Model.Services.CommandLine;
	using Model.Services.Data;
	using Model.Services.FileTransfer;
	using Model.Services.WarningManager;
	using DialogViewModels.WarningManager;

	using Dialogs;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Messaging;
	using GalaSoft.MvvmLight.Threading;
	using InfoPanel;
	using Messages;
	using CommonServiceLocator;
	using Model.KP.Objects.Properties;
	using NLog;
	using OPCBase;
	using PageViewModels.CommonSettings;
	using Melnoro.Import.OPC.Model;
	using Melnoro.Model;
	using Melnoro.Model.Services;
	using Melnoro.Model.Services.Data;
	using Melnoro.Strings;
	using Melnoro.ViewModel.Main;
	using Melnoro.ViewModel.DialogViewModels;
	using PageViewModels.Accounting;
	using PageViewModels.Addressing;
	using PageViewModels.Communication;
	using PageViewModels.Iec61850;
	using PageViewModels.Measurer;
	using PageViewModels.ObjectModel;
	using PageViewModels.Oscillograms.Configuration;
	using PageViewModels.Storage;
	using PageViewModels.Time;
	using PageViewModels.Traffic;
	using PageViewModels.Debug;
	using PageViewModels.Service;
	using Melnoro.IKPBasis.KP;
	using Melnoro.Model.KP.Channels;
	using Melnoro.Model.KP.Controllers;
	using Melnoro.Model.KP.Task;
	using Melnoro.Model.KP.Task.TM.Modules;
	using Melnoro.Model.KP.Task.TM.Subblocks;
	using Thread.Utils;
	using Utils;

	public class ConfigViewModel : PageViewModel
	{
		#region Constants

		/// <summary>
		/// Appended to the chosen name when the OPC export filter is picked and the name lacks this
		/// suffix.
		/// </summary>
		private const string MelnoroOpcXMLExtension = ".xml";
		/// <summary>
		/// Appended to the chosen name when the archive export filter is picked, so "site1" is
		/// saved as "site1.pcca".
		/// </summary>
		private const string MelnoroArchiveConfigurationExtension = ".pcca";
		/// <summary>
		/// Default extension pattern handed to the save dialog in Export.
		/// </summary>
		private const string MelnoroArchiveConfigurationFileFilter = "*.pcca";
		/// <summary>
		/// Compared against the filter index reported by the save dialog; this value selects the
		/// OPC XML branch in Export.
		/// </summary>
		private const int ExportOpcXmlFilterIndex = 2;
		/// <summary>
		/// Compared against the save dialog's filter index; this value selects the configuration
		/// archive branch in Export.
		/// </summary>
		private const int ExportMelnoroConfigArchiveFilterIndex = 1;

		#endregion
		#region Fields


		/// <summary>
		/// Set by ReadStartedMessage and reset by ReadCompletedMessage; IsStarted reads it so other
		/// code can tell whether a configuration read is running.
		/// </summary>
		private RunningOperationType _typeOperationStarted;
		/// <summary>
		/// Reused across LoadTabs calls while the same controller stays selected; it is cleaned up
		/// and recreated only when the controller changes.
		/// </summary>
		private CommonConfigViewModel _commonConfig;
		/// <summary>
		/// The controller the tabs were last built for, compared in LoadTabs to decide whether
		/// _commonConfig can be reused.
		/// </summary>
		private Controller _controller;
		/// <summary>
		/// Kit number computed in the last LoadTabs run for a controller selection.
		/// </summary>
		private KitNumber _reserveComplect;

		/// <summary>
		/// Current tab list; it is only replaced through the Tabs setter, which also restores the
		/// selection.
		/// </summary>
		private List<PageViewModel> _tabs;
		/// <summary>
		/// True while the Tabs setter swaps lists, so SelectedTab changes raised by the binding do
		/// not overwrite _lastSelectedPage.
		/// </summary>
		private bool _updatingTabsList;
		private PageViewModel _selectedTab;
		/// <summary>
		/// Last multi-selection from SelectedModulesChangedMessage; null or empty makes
		/// SelectedElements fall back to the controller alone.
		/// </summary>
		private IEnumerable<Base> _lastSelectedModules;
		private readonly TagID _lastSelectedTab;
		/// <summary>
		/// ID of the tab the user last chose; RestoreSelectedTab reselects a tab with this ID after
		/// the list is rebuilt.
		/// </summary>
		private PageID _lastSelectedPage;
		private InfoPanelViewModel _info;
		/// <summary>
		/// Resolved once in the constructor; operations suspend and resume its collection for the
		/// agent they talk to.
		/// </summary>
		private readonly CurrentDataService _currentData;
		/// <summary>
		/// Resolved once in the constructor; read operations call Show and NavigateTo on it in
		/// their finally blocks.
		/// </summary>
		private readonly ComponentsConfigViewModel _modules;

		#endregion
		#region Commands

		/// <summary>
		/// Обновить загрузчик
		/// </summary>
		private GalaSoft.MvvmLight.Command.RelayCommand _updateBoot;

		/// <summary>
		/// Считать конфигурацию из кэша
		/// </summary>
		private RelayCommand _readCommandFromCache;

		/// <summary>
		/// Записать конфигурацию в кэш
		/// </summary>
		private RelayCommand _writeCommandToCache;

		/// <summary>
		/// Записать конфигурацию учета в кэш
		/// </summary>
		private RelayCommand _writeAccountingConfigCommandToCache;

		/// <summary>
		/// Backing field of SelectedController; the setter moves the HotReserveActive subscription
		/// when this changes.
		/// </summary>
		private Controller _selectedController;

		/// <summary>
		/// Записать конфигурацию в контроллер
		/// </summary>
		private RelayCommand _writeCommand;

		/// <summary>
		/// Записать конфигурацию ГР в контроллер
		/// </summary>
		private RelayCommand _writeHotStandbyCommand;

		/// <summary>
		/// Записать конфигурацию учета в контроллер
		/// </summary>
		private RelayCommand _writeAccountingCommand;

		/// <summary>
		/// Записать настройки поддержки протокола МЭК-104 и МЭК-101 непосредственно в контроллер.
		/// </summary>
		private readonly RelayCommand _writeIECParamsCommand;

		/// <summary>
		/// Записать выбранную конфигурацию в контроллер
		/// </summary>
		private RelayCommand _writeSelectedCommand;

		/// <summary>
		/// Записать настройки мониторинга RDU в контроллер.
		/// </summary>
		private RelayCommand _writeRDULogCommand;

		/// <summary>
		/// Считать конфигурацию с контроллера
		/// </summary>
		private RelayCommand _readCommand;

		/// <summary>
		/// Считать конфигурацию ГР с контроллера
		/// </summary>
		private RelayCommand _readHotStandbyCommand;

		/// <summary>
		/// Считать настройки поддержки протокола МЭК-104 и МЭК-101 непосредственно из контроллера.
		/// </summary>
		private readonly RelayCommand _readIECParamsCommand;

		/// <summary>
		/// Full-read variant of the configuration read; ReadCommandFiles builds it with
		/// ReadConfig(true).
		/// </summary>
		private RelayCommand _readCommandFiles;

		/// <summary>
		/// Считать конфигурацию учета величин с контроллера
		/// </summary>
		private RelayCommand _readAccountingCommand;


		/// <summary>
		/// Подтвердить настройки системы
		/// </summary>
		private ICommand _updateSystemSettingsCommand;

		/// <summary>
		/// Writes network settings for the kit chosen from the current reserve selection.
		/// </summary>
		private ICommand _writeNetworkConfigCommand;

		/// <summary>
		/// Writes network settings to the main controller kit regardless of selection.
		/// </summary>
		private ICommand _writeNetworkConfigForMainControllerCommand;

		/// <summary>
		/// Writes network settings to the reserve controller kit regardless of selection.
		/// </summary>
		private ICommand _writeNetworkConfigForReserveControllerCommand;

		/// <summary>
		/// Записать настройки сети 1 комплекта КП
		/// </summary>
		private readonly ICommand _writeNetworkConfigFirstKitCommand;

		/// <summary>
		/// Записать настройки сети 2 комплекта КП
		/// </summary>
		private readonly ICommand _writeNetworkConfigSecondKitCommand;

		/// <summary>
		/// Reads network settings for the controller of the first selected object.
		/// </summary>
		private ICommand _readNetworkConfigCommand;

		/// <summary>
		/// Reads network settings from the main controller kit.
		/// </summary>
		private ICommand _readNetworkConfigForMainControllerCommand;

		/// <summary>
		/// Reads network settings from the reserve controller kit.
		/// </summary>
		private ICommand _readNetworkConfigForReserveControllerCommand;

		/// <summary>
		/// Команда для тестирования чтения журнала с прибора через ЦОМАРК
		/// </summary>
		private ICommand _testReadDLMSJournalCommand;

		/// <summary>
		/// Built lazily in ExportCommand; it is enabled by CanExport.
		/// </summary>
		private RelayCommand _exportCommand;

		/// <summary>
		/// Built lazily in ImportCommand; it is enabled by CanImport.
		/// </summary>
		private RelayCommand _importCommand;

		/// <summary>
		/// Built lazily in IdentificationCommand; it is enabled only while a controller agent is
		/// selected.
		/// </summary>
		private RelayCommand _identificationCommand;

		/// <summary>
		/// Built lazily in TestConnectionCommand, with no CanExecute check.
		/// </summary>
		private RelayCommand _testConnectionCommand;

		/// <summary>
		/// Built lazily in StatusPollCommand; it is enabled only for Linux agents.
		/// </summary>
		private RelayCommand _statusPollCommand;

		/// <summary>
		/// Тестирование чтения журнала с прибора через ЦОМАРК
		/// </summary>
		private void ReadDLMSJournal()
		{
			// Nothing is sent to the gateway when the selection does not resolve to a controller
			// agent.
			var agent = GetSelectedAgent();
			if (agent == null)
				return;
			string password;
			// The gateway's address comes from the settings (a run points it at 127.0.0.1).
			new DLMS.Client.DlmsX().Configure(global::Melnoro.ViewModel.Properties.Settings.Default.DlmsTestHost, global::Melnoro.ViewModel.Properties.Settings.Default.DlmsTestPort, 16383, "00000000", out password);
		}

		#endregion

		#region Constructor/destructor

		/// <summary>
		/// Создает вкладку конфигурации контроллера
		/// </summary>
		public ConfigViewModel()
		{
			// The constructor only registers handlers and resolves services; tabs stay empty until
			// a selection message or controller event calls LoadTabs.
			Title = global::Common.Strings.Properties.Resources.Communication;
			_tabs = new List<PageViewModel>();

			// Read start and completion messages keep _typeOperationStarted in step with any read,
			// including the reads started by this class itself.
			MessengerInstance.Register<ReadStartedMessage>(this, OnConfigReadStarted);
			MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReadCompleted);
			// A single-module selection only replaces the info panel, while a multi-selection
			// rebuilds the tabs.
			MessengerInstance.Register<SelectedModuleChangedMessage>(this, OnSelectModule);
			MessengerInstance.Register<SelectedModulesChangedMessage>(this, OnSelectModules);
			// Any WriteConfigMessage triggers the RDU monitoring write.
			MessengerInstance.Register<WriteConfigMessage>(this, OnRDULogConfig);

			// Both services are resolved once here and reused by every operation below.
			_currentData = Service.GetInstance<CurrentDataService>();
			_modules = Service.GetInstance<ComponentsConfigViewModel>();
		}

		/// <summary>
		/// Обработка события начала операции считывания конфигурации.
		/// </summary>
		/// <param name="obj">Сообщение.</param>
		private void OnConfigReadStarted(ReadStartedMessage obj)
		{
			// Marks a configuration read as running until the matching ReadCompletedMessage
			// arrives.
			_typeOperationStarted = RunningOperationType.ReadingConfiguration;
		}

		/// <summary>
		/// Обработка события окончания операции считывания конфигурации.
		/// </summary>
		/// <param name="obj">Сообщение.</param>
		private void OnConfigReadCompleted(ReadCompletedMessage obj)
		{
			// The flag is cleared only if it still says ReadingConfiguration, so a completion
			// message does not wipe out a different operation type stored later.
			if (_typeOperationStarted == RunningOperationType.ReadingConfiguration)
				_typeOperationStarted = RunningOperationType.Nothing;
		}

		// Обработка изменения адреса устройства.
		private void Software_Changed(object sender, ParameterChangedEventArgs e)
		{
			// Rebuilds the tabs for the selected controller alone, without the stored
			// multi-selection, because a software change can change which tabs the controller
			// supports.
			LoadTabs(DefaultSelectedElements);
		}
		#endregion

		#region Properties

		internal override PageID ID
		{
			// Identifies this page to the page navigation as the configuration page.
			get { return PageID.Config; }
		}

		/// <summary>
		/// Обработка события отображения страницы.
		/// </summary>
		public override void Show()
		{
			// Selection may have changed while the page was hidden, so the controller is
			// re-resolved before the tabs are shown.
			UpdateSelectedController();
			var components = Service.GetInstance<ComponentsConfigViewModel>();
			// The components pane is marked selected, so showing this page also activates the
			// component tree.
			if (components != null)
				components.IsSelected = true;
			// Only the active tab gets Show, matching Hide below, so background tabs stay hidden.
			if (SelectedTab != null)
				SelectedTab.Show();
		}

		/// <summary>
		/// Обработка события сокрытия страницы.
		/// </summary>
		public override void Hide()
		{
			// The active tab is hidden first, and then the base page is hidden.
			if (SelectedTab != null)
				SelectedTab.Hide();
			base.Hide();
		}
		/// <summary>
		/// Обработка события перехода к элементу, вызвавшему ошибку.
		/// </summary>
		/// <param name="object">Объект с ошибкой.</param>
		/// <param name="propertyType">Свойство объекта с ошибкой.</param>
		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
			// The target tab function is computed from the current tabs before any branch runs;
			// some branches then override it.
			TagID function = GetFunction(@object, propertyType);

			// For these output and kit definitions, the owning controller is selected and the
			// components pane goes to the controller object, not to the object itself.
			if (ControllerConfig.IsIuOutputDTU(@object.Definition) || ControllerConfig.IsMeterTIOutput(@object.Definition) || ControllerConfig.IsControlSOEV(@object.Definition) || ControllerConfig.IsActiveKP1(@object.Definition) || ControllerConfig.IsActiveKP2(@object.Definition))
			{
				// The model's parent is cast to a controller; when it is not one, the current
				// selection is kept.
				var ctrl = Service.GetInstance<Workspace>().ModelByObject(@object).Parent  as Melnoro.Model.KP.Controller;
				if(ctrl != null)
					SelectControllerIfNeed(ctrl);
				Service.GetInstance<ComponentsConfigViewModel>().NavigateTo(SelectedController.Object);
			}
			else if(@object.IsController() && propertyType == PropertyType.Block1)
			{
				// A controller error on Block1 clears the selection and reloads the channel list,
				// so the user picks the controller again.
				ClearSelectedController();
				Service.GetInstance<ComponentsConfigViewModel>().SelectedController = null;
				Service.GetInstance<ComponentsConfigViewModel>().RefreshChannels(true);
			}
			else if (@object.IsController() && propertyType == PropertyType.Channels)
			{
				// Channel errors on a controller are shown on the main tab, with the components
				// pane refocused on the controller agent.
				function = TagID.PageMain;
				Components.RefreshSelectedItem(SelectedController.Agent);
			}
			else if (@object.IsHotReserveConfig())
			{
				// Hot reserve errors go to the hot standby tab after the owning controller is
				// selected.
				function = TagID.ConfigHotStandbyView;
				var ctrl = Service.GetInstance<Workspace>().ModelByObject(@object).Parent  as Melnoro.Model.KP.Controller;
				if (ctrl != null)
					SelectControllerIfNeed(ctrl);
			}
			else
			{
				// Every other object is located by the components pane itself.
				Components.NavigateTo(@object, propertyType);
			}

			// The first tab that supports the function is selected; if none does, SelectedTab
			// becomes null and the navigation below is skipped.
			SelectedTab = Tabs.FirstOrDefault(t => t.FunctionSupported(function));
			try
			{
				// A failure inside the tab is logged and shown in a dialog instead of being passed
				// to the caller.
				SelectedTab?.NavigateTo(@object, propertyType);
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при навигации к месту ошибки диагностики");
				DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.FailNavigateToDiagError,
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Обработка события проверки работоспособности функции.
		/// </summary>
		/// <param name="tagID">Проверяемая функция.</param>
		/// <returns>
		/// true - функция работоспособна; false - функция не работоспособна;
		/// </returns>
		public override bool FunctionSupported(TagID tagID = TagID.NULL)
		{
			// The page supports only its own function code; NULL and every other tag return false.
			return tagID == Function;
		}


		/// <summary>
		/// Свойство, возвращающее код функции данной страницы.
		/// </summary>
		public override TagID Function { get { return TagID.ConfigurationTab; } }

		public bool IsStarted(RunningOperationType type)
		{
			// Compares against the operation type last stored by the read messages.
			return _typeOperationStarted == type;
		}
		#endregion
		/// <summary>
		/// Detaches Software_Changed before the selection is dropped, so the old controller's
		/// software changes no longer rebuild the tabs.
		/// </summary>
		public void ClearSelectedController()
		{
			// The handler is removed only when both the controller and its Software exist; this
			// mirrors the condition used when it is attached.
			if (SelectedController != null && SelectedController.Software != null)
				SelectedController.Software.Changed -= Software_Changed;
			SelectedController = null;
		}
		/// <summary>
		/// Swaps the selection and the Software subscription only when the controller differs, but
		/// always refreshes the components pane with the agent; a null controller passes a null
		/// agent.
		/// </summary>
		public void SelectControllerIfNeed(Melnoro.Model.KP.Controller kp)
		{
			// Reference comparison: selecting the same controller again keeps the existing
			// subscription, so the handler is never attached twice.
			if (kp != SelectedController)
			{
				ClearSelectedController();
				SelectedController = kp;
				if (SelectedController != null && SelectedController.Software != null)
					SelectedController.Software.Changed += Software_Changed;
			}
			// Runs even when the controller did not change, so the components pane stays in step
			// with the selection.
			Base backup = SelectedController?.Agent;
			Components.RefreshSelectedItem(backup);
		}
		/// <summary>
		/// Attaches to HotReserveActive so that turning hot reserve on or off rebuilds the tabs.
		/// </summary>
		private void SubscribeOnChanges()
		{
			if (SelectedController == null)
				return;
			// Each link in the chain may be null; the handler is attached only when the property
			// object exists.
			if (SelectedController?.Config?.Properties?.HotReserveActive != null)
				SelectedController.Config.Properties.HotReserveActive.Changed += HotReserveActive_Changed;
		}

		/// <summary>
		/// Must run before _selectedController is replaced, otherwise the handler would stay
		/// attached to the previous controller.
		/// </summary>
		private void UnsubscribeFromChanges()
		{
			if (SelectedController == null)
				return;
			if (SelectedController?.Config?.Properties?.HotReserveActive != null)
				SelectedController.Config.Properties.HotReserveActive.Changed -= HotReserveActive_Changed;
		}
		/// <summary>
		/// The tabs depend on hot reserve mode, so a change rebuilds them for the controller alone.
		/// </summary>
		private void HotReserveActive_Changed(object sender, PropertyBaseChangedEventArg e)
		{
			LoadTabs(DefaultSelectedElements);
		}
		/// <summary>
		/// Returns the stored multi-selection when it has elements, and otherwise a one-element
		/// list holding the selected controller.
		/// </summary>
		public IEnumerable<Base> SelectedElements
		{
			get
			{
				if (!_lastSelectedModules.IsNullOrEmpty())
					return _lastSelectedModules;
				return DefaultSelectedElements;
			}
		}
		/// <summary>
		/// A new list on every call, holding only SelectedController, even when that is null.
		/// </summary>
		public IEnumerable<Base> DefaultSelectedElements
		{
			get { return new List<Base>{SelectedController}; }
		}
		/// <summary>
		/// Setting the same controller again does nothing; otherwise the HotReserveActive
		/// subscription moves from the old controller to the new one before the change is raised.
		/// </summary>
		public Controller SelectedController
		{
			get { return _selectedController; }
			set
			{
				if (_selectedController == value)
					return;
				// Unsubscribe runs while the field still holds the old controller; subscribe runs
				// after the new one is stored.
				UnsubscribeFromChanges();
				_selectedController = value;
				SubscribeOnChanges();
				RaisePropertyChanged(() => SelectedController);
			}
		}

		/// <summary>
		/// Информационная панель выбранного модуля.
		/// </summary>
		public InfoPanelViewModel Info
		{
			// The setter cleans up the previous panel before replacing it, so each module
			// selection keeps only one live panel.
			get { return _info; }
			set
			{
				if (_info == value)
					return;
				// The old panel is cleaned up only when it is replaced by a different instance.
				if (_info != null)
					_info.Cleanup();
				_info = value;
				RaisePropertyChanged(() => Info);
			}
		}

		/// <summary>
		/// Вкладки настроек выбранного элемента.
		/// </summary>
		public IEnumerable<PageViewModel> Tabs
		{
			// Replaced only through the private setter, which LoadTabs calls.
			get { return _tabs; }
			private set
			{
				// Compares the new list with the old one element by element using default
				// equality, so an identical list does not refresh tabs or reset the selection.
				if (_tabs.SequenceEqual(value))
					return;
				// While this flag is set, SelectedTab changes caused by the view rebinding to the
				// new list do not change _lastSelectedPage.
				_updatingTabsList = true;
				// Every outgoing tab is refreshed before the list is swapped, including tabs that
				// are reused in the new list.
				foreach (var tab in _tabs)
					tab.Refresh();
				_tabs = value.ToList();
				try
				{
					// An exception thrown by a PropertyChanged handler is logged here, so the flag
					// below is still reset and the selection is still restored.
					RaisePropertyChanged(() => Tabs);
				}
				catch (Exception ex)
				{
					LogManager.GetCurrentClassLogger().Error(ex);
				}
				_updatingTabsList = false;
				// Runs after the flag is cleared so that the restored selection goes through the
				// normal setter.
				RestoreSelectedTab();
			}
		}

		/// <summary>
		/// Selects the tab whose ID equals _lastSelectedPage, otherwise the first tab, and null
		/// when the list is empty.
		/// </summary>
		public void RestoreSelectedTab()
		{
			// The backing field is cleared directly, so the setter below sees a change and does
			// not treat the restore as a user switch from a previous tab.
			_selectedTab = null;
			SelectedTab = _tabs.Any(t => t.ID == _lastSelectedPage)
				? _tabs.FirstOrDefault(t => t.ID == _lastSelectedPage)
				: _tabs.FirstOrDefault();
		}

		/// <summary>
		/// Rebuilds the tabs from the stored multi-selection, or from the controller when nothing
		/// is stored.
		/// </summary>
		public void RefreshTabs()
		{
			LoadTabs(SelectedElements);
		}

		/// <summary>
		/// Keeps IsSelected on exactly the current tab and records _lastSelectedPage for
		/// user-driven changes.
		/// </summary>
		public PageViewModel SelectedTab
		{
			get { return _selectedTab; }
			set
			{
				if (_selectedTab == value)
					return;
				// The previous tab is deselected before the switch, so at most one tab reports
				// itself as selected.
				if (_selectedTab != null)
					_selectedTab.IsSelected = false;
				if (!_updatingTabsList)
				{
					// Clearing the selection remembers the tab being left; switching between two
					// tabs remembers the new one. Going from none to a tab records nothing.
					// Example: switching from tab A to tab B stores B's ID, while a restore from
					// null stores nothing.
					if (value == null && _selectedTab != null)
						_lastSelectedPage = _selectedTab.ID;
					else if (value != null && _selectedTab != null)
						_lastSelectedPage = value.ID;
				}
				_selectedTab = value;
				if (_selectedTab != null)
					_selectedTab.IsSelected = true;
				RaisePropertyChanged(() => SelectedTab);
			}
		}

		public ComponentsConfigViewModel Components
		{
			// Resolved from the service locator on each access, unlike the _modules field.
			get { return Service.GetInstance<ComponentsConfigViewModel>(); }
		}

		#region Command properties

		/// <summary>
		/// Свойство, возвращающее команду проверки связи с контроллером.
		/// </summary>
		public ICommand TestConnectionCommand
		{
			get
			{
				// Each command property creates its command on first access and returns the same
				// instance after that.
				return _testConnectionCommand ??
					(_testConnectionCommand = new MelnoroCommand(TestConnection));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду запуска считывания статусной информации контроллера.
		/// </summary>
		public ICommand StatusPollCommand
		{
			get
			{
				return _statusPollCommand ??
					(_statusPollCommand = new MelnoroCommand(StatusPoll, CanStatusPoll));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду идентификации контроллера.
		/// </summary>
		public ICommand IdentificationCommand
		{
			get
			{
				return _identificationCommand ??
					(_identificationCommand = new MelnoroCommand(IdentificateKP, CanIdentificateKP));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду экспорта файла конфигурации.
		/// </summary>
		public ICommand ExportCommand
		{
			get
			{
				return _exportCommand ??
					(_exportCommand = new MelnoroCommand(Export, CanExport));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду импорта файла конфигурации.
		/// </summary>
		public ICommand ImportCommand
		{
			get
			{
				return _importCommand ??
					(_importCommand = new MelnoroCommand(Import, CanImport));
			}
		}

		/// <summary>
		/// Свойство возвращающее команду записи настроек мониторинга RDU в контроллер
		/// </summary>
		public ICommand WriteRDULogCommand
		{
			get
			{
				// Has no CanExecute check, so OnRDULogConfig can run it for any
				// WriteConfigMessage.
				return _writeRDULogCommand ??
					   (_writeRDULogCommand = new MelnoroCommand(this.WriteRDULog));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду записи выбранной конфигурации в контроллер
		/// </summary>
		public ICommand WriteSelectedCommand
		{
			get
			{
				return _writeSelectedCommand ??
					(_writeSelectedCommand = new MelnoroCommand(WriteSelected, CanWriteSelected));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду записи обычной конфигурации в контроллер
		/// </summary>
		public ICommand WriteCommand
		{
			get
			{
				// The lambda drops WriteConfig's return value so the method fits the command's
				// action signature.
				return _writeCommand ??
					(_writeCommand = new MelnoroCommand(() => WriteConfig(), CanWriteConfig));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду записи конфигурации ГР в контроллер
		/// </summary>
		public ICommand WriteHotStandbyCommand
		{
			get
			{
				// Enabled by the same write-rights check as the normal configuration write.
				return _writeHotStandbyCommand ??
					(_writeHotStandbyCommand = new MelnoroCommand(() => WriteHotStandbyConfig(), CanWriteConfig));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду записи конфигурации учета в контроллер
		/// </summary>
		public ICommand WriteAccountingCommand
		{
			get
			{
				return _writeAccountingCommand ??
					(_writeAccountingCommand = new MelnoroCommand(() => WriteAccountingConfig(), CanWriteConfig));
			}
		}

		/// <summary>
		/// Команда записи обычной конфигурации в кэш.
		/// </summary>
		public ICommand WriteCommandToCache
		{
			get
			{
				// Builds the files locally without a rights check, because nothing is sent to the
				// controller.
				return _writeCommandToCache ??
					(_writeCommandToCache = new MelnoroCommand(() => WriteToCache()));
			}
		}
		/// <summary>
		/// Команда записи конфигурации учета в кэш.
		/// </summary>
		public ICommand WriteAccountingConfigCommandToCache
		{
			get
			{
				return _writeAccountingConfigCommandToCache ??
					(_writeAccountingConfigCommandToCache = new MelnoroCommand(() => WriteAccountingConfigToCache()));
			}
		}

		/// <summary>
		/// Команда записи конфигурации сети контроллера
		/// </summary>
		public ICommand WriteNetworkConfigCommand
		{
			get
			{
				// The target kit depends on the reserve selection when the command runs, not when
				// it is created.
				return _writeNetworkConfigCommand ??
					   (_writeNetworkConfigCommand = new MelnoroCommand(WriteNetworkConfig, CanWriteConfig));
			}
		}

		public ICommand WriteNetworkConfigForMainControllerCommand
		{
			get
			{
				return _writeNetworkConfigForMainControllerCommand ??
					   (_writeNetworkConfigForMainControllerCommand = new MelnoroCommand(() => WriteNetworkConfigFor(KP_HotReserveType.MainController), CanWriteConfig));
			}
		}

		public ICommand WriteNetworkConfigForReserveControllerCommand
		{
			get
			{
				return _writeNetworkConfigForReserveControllerCommand ??
					   (_writeNetworkConfigForReserveControllerCommand = new MelnoroCommand(() => WriteNetworkConfigFor(KP_HotReserveType.Reserve), CanWriteConfig));
			}
		}

		/// <summary>
		/// Команда подтверждения системных настроек
		/// </summary>
		public ICommand UpdateSystemSettingsCommand
		{
			get
			{
				// Enabled only for QNX controllers in the uninitialized state when the user has
				// write rights.
				return _updateSystemSettingsCommand ??
					   (_updateSystemSettingsCommand = new MelnoroCommand(UpdateSystemSettings, CanUpdateSystemSettings));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду считывания конфигурации из кэша.
		/// </summary>
		public ICommand ReadConfigFromCacheCommand
		{
			get
			{
				// Reads from the local cache folder, so it has no rights check, unlike
				// ReadCommand.
				return _readCommandFromCache ??
					(_readCommandFromCache = new MelnoroCommand(ReadConfigFromCache));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду считывания конфигурации из контроллера.
		/// </summary>
		public ICommand ReadCommand
		{
			get
			{
				return _readCommand ??
					(_readCommand = new MelnoroCommand(() => ReadConfig(false), CanReadConfig));
			}
		}

		public ICommand ReadHotStandbyCommand
		{
			get
			{
				return _readHotStandbyCommand ??
					(_readHotStandbyCommand = new MelnoroCommand(ReadHotStandbyConfig, CanReadConfig));
			}
		}

		public ICommand ReadCommandFiles
		{
			get
			{
				return _readCommandFiles ??
					(_readCommandFiles = new MelnoroCommand(() => ReadConfig(true), CanReadConfig));
			}
		}

		/// <summary>
		/// Свойство, возвращающее команду считывания конфигурации Учета из контроллера.
		/// </summary>
		public ICommand ReadAccountingCommand
		{
			get
			{
				return _readAccountingCommand ??
					(_readAccountingCommand = new MelnoroCommand(() => ReadAccountingConfig(), CanReadConfig));
			}
		}

		public ICommand ReadNetworkConfigCommand
		{
			get
			{
				return _readNetworkConfigCommand ??
					   (_readNetworkConfigCommand = new MelnoroCommand(ReadNetworkConfig, CanReadConfig));
			}
		}

		public ICommand ReadNetworkConfigForMainControllerCommand
		{
			get
			{
				return _readNetworkConfigForMainControllerCommand ??
					   (_readNetworkConfigForMainControllerCommand = new MelnoroCommand(() => ReadNetworkConfigFor(KP_HotReserveType.MainController), CanReadConfig));
			}
		}

		public ICommand ReadNetworkConfigForReserveControllerCommand
		{
			get
			{
				return _readNetworkConfigForReserveControllerCommand ??
					   (_readNetworkConfigForReserveControllerCommand = new MelnoroCommand(() => ReadNetworkConfigFor(KP_HotReserveType.Reserve), CanReadConfig));
			}
		}

		public ICommand TestReadDLMSJournalCommand
		{
			get
			{
				return _testReadDLMSJournalCommand ??
					   (_testReadDLMSJournalCommand = new MelnoroCommand(ReadDLMSJournal));
			}
		}

		#endregion

		/// <summary>
		/// Reads network settings for one kit; Linux controllers go through FileService, while QNX
		/// controllers receive raw files into the cache and convert them into the model.
		/// </summary>
		private void ReadNetworkConfigFor(KP_HotReserveType type)
		{
			bool breakAction;
			// If the service asks to stop, the method returns before any audit record or start
			// message, so no completion message is sent either.
			Service.GetInstance<ServiceViewModel>().BeforeReadConfig(out breakAction);
			if (breakAction)
				return;
			var kp = SelectedController;
			var agent = kp.Agent;
			// The audit string describes the main or reserve connection, chosen from the requested
			// type.
			string nameKPForAudit = agent.GetConnectionString(type.IsReserveController());

			var audit = Service.GetInstance<IAudit>();
			audit.AddRecord(Melnoro.Strings.Properties.Resources.ReadingControllersNetworkSettings, nameKPForAudit);
			var isCanceled = false;
			try
			{
				MessengerInstance.Send(new ReadStartedMessage());

				// An early return on a failed or cancelled transfer still runs the finally block,
				// which restores the page and sends ReadCompletedMessage.
				if (agent.OnLinux())
				{
					if (!FileService.ReadNetworkConfigFor(agent, type, out isCanceled))
						return;
				}
				else
				{
					// On QNX, the controller address is updated and the requested kit is
					// identified before the files are fetched.
					ControllerUtilsViewModels.ChangeIPController(agent);
					ControllerUtilsViewModels.IdentificationController(agent, type);
					if (!FileService.RecieveFiles(type, out isCanceled, false,
						"/etc/netstart",
						"/etc/netstartOptions",
						"/TM/config.ini"))
						return;
					// RecieveFiles has filled this cache folder, and the converter reads the three
					// files from it for the kit that matches the type.
					var path = FileCache.CachePath(kp);

					new ModelConverterQnx().ToModelNetworkFor(path, type.ToKitNumber(), kp);
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.ErrorReadingConfigurationTemplate, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.ErrorReadingConfiguration);
			}
			finally
			{
				// A cancelled transfer is recorded in the audit in addition to the start record.
				if (isCanceled)
					audit.AddRecord(Melnoro.Strings.Properties.Resources.CanceledReadingControllerNetworkSettings, nameKPForAudit);
				// Refocuses the component tree on the controller and re-resolves the selection
				// after the read.
				_modules.Show();
				_modules.NavigateTo(kp.Object);
				Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
				UpdateSelectedController();
				MessengerInstance.Send(new ReadCompletedMessage());

			}
		}

		/// <summary>
		/// Same flow as ReadNetworkConfigFor, but the target kit follows the reserve selection and
		/// QNX fetches only two files.
		/// </summary>
		private void ReadNetworkConfig()
		{
			bool breakAction;
			Service.GetInstance<ServiceViewModel>().BeforeReadConfig(out breakAction);
			if (breakAction)
				return;
			// When nothing is selected, the server object under the root stands in as the
			// selection, and its controller is used.
			var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
			var kp = Service.GetInstance<Workspace>().ControllerByObject(selectedItem);
			var path = FileCache.CachePath(kp);
			var agent = kp.Agent;
			var controllersVM = Service.GetInstance<ControllersListViewModel>();
			// The address change happens before the audit string is built, so the record uses the
			// updated connection.
			ControllerUtilsViewModels.ChangeIPController(agent);
			string nameKPForAudit = agent.GetConnectionString(controllersVM.IsSelectedReserveController(agent));

			var audit = Service.GetInstance<IAudit>();
			audit.AddRecord(Melnoro.Strings.Properties.Resources.ReadingControllersNetworkSettings, nameKPForAudit);
			var isCanceled = false;
			try
			{
				MessengerInstance.Send(new ReadStartedMessage());

				if (agent.OnLinux())
				{
					if (!FileService.ReadNetworkConfig(agent, out isCanceled))
						return;
				}
				else
				{
					// On QNX this receives the two network files into the cache, and
					// ToModelNetwork below parses them from path.
					if (!FileService.RecieveFiles(out isCanceled, false,
						"/etc/netstart",
						"/etc/netstartOptions"))
						return;

					new ModelConverterQnx().ToModelNetwork(path, kp);
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.ErrorReadingConfigurationTemplate, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.ErrorReadingConfiguration);
			}
			finally
			{
				if (isCanceled)
					audit.AddRecord(Melnoro.Strings.Properties.Resources.CanceledReadingControllerNetworkSettings, nameKPForAudit);
				_modules.Show();
				_modules.NavigateTo(kp.Object);
				Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
				UpdateSelectedController();
				MessengerInstance.Send(new ReadCompletedMessage());
			}
		}

		/// <summary>
		/// Проверка возможности настройки системы
		/// </summary>
		/// <returns>TRUE - Можно настроить систему</returns>
		private bool CanUpdateSystemSettings()
		{
			// All three must hold: write rights, a QNX controller, and the KP_NoInit state.
			return Service.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.WriteController) && SelectedController.OnQNX() && SelectedController.IsCurrentState(KP_States.KP_NoInit);
		}

		/// <summary>
		/// Настройка сети и системных сервисов КП
		/// </summary>
		private void UpdateSystemSettings()
		{
			// The selected object, or the root server object when nothing is selected, decides
			// which controller's kit is configured.
			var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
			var agent = Service.GetInstance<Workspace>().ControllerByObject(selectedItem).Agent;
			// Reserve selection maps to the second kit, otherwise the first.
			ControllerUtilsViewModels.UpdateSystemSettingsFor(Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agent) ? KitNumber.SecondDevice : KitNumber.FirstDevice);
		}

		private void WriteNetworkConfigFor(KP_HotReserveType type)
		{
			// Converts the hot reserve type to its kit number before the write; the write itself
			// runs in ControllerUtilsViewModels.
			ControllerUtilsViewModels.WriteNetworkConfigSuccessfullyFor(type.ToKitNumber(), false);
		}

		private void WriteNetworkConfig()
		{
			var agent = SelectedController.Agent;
			// Reserve selection writes to the reserve kit, otherwise to the main controller.
			KP_HotReserveType type = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agent) ?
				KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
			WriteNetworkConfigFor(type);
		}

		/// <summary>
		/// Чтение конфигурации из кэша.
		/// </summary>
		private void ReadConfigFromCache()
		{
			// Resolves the controller and the kit from the selection, then parses that
			// controller's cache folder into the model without contacting the device.
			var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
			var workspace = Service.GetInstance<Workspace>();
			var kp = workspace.ControllerByObject(selectedItem);
			var cachePath = FileCache.CachePath(kp);
			var controllerVM = Service.GetInstance<ControllersListViewModel>();
			KitNumber kit = controllerVM.IsSelectedReserveController(kp.Agent) ? KitNumber.SecondDevice : KitNumber.FirstDevice;

			// The outer try only reports errors; the inner finally restores collection and the
			// page before any error dialog appears.
			try
			{
				try
				{
					MessengerInstance.Send(new ReadStartedMessage());

					// Current-data collection for the agent is paused while the model is rebuilt,
					// and the inner finally always resumes it.
					_currentData.SuspendCollecting(kp.Agent);


					if (kp.Agent.OnLinux())
					{
						ModelConverterLinux model = new ModelConverterLinux();
						// Linux parsing runs in two phases on the same converter, and phase 2
						// needs the kit so it reads the matching device's files.
						CommandViewModel.RunSlowOperation(Melnoro.Strings.Properties.Resources.ParseConfigPhase2,
							() =>
							{
								model.ToModelPhase1(kp, cachePath, fullyRead: true);
								model.ToModelPhase2(kp,
										cachePath,
										SelectDeviceTypeByUser,
										fullyLoad: true,
										kit: kit);
							});
					}
					else
					{
						ModelConverterQnx model = new ModelConverterQnx();
						// QNX configuration is parsed in a single pass.
						CommandViewModel.RunSlowOperation(Melnoro.Strings.Properties.Resources.ParseConfigPhase2,
							() => model.ToModel(kp, cachePath,
								SelectDeviceTypeByUser));
					}
				}
				finally
				{
					_currentData.ResumeCollecting(kp.Agent);
					_modules.Show();
					_modules.NavigateTo(kp.Object);
					Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
					UpdateSelectedController();
					MessengerInstance.Send(new ReadCompletedMessage());
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.ErrorReadingConfigurationTemplate, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.ErrorReadingConfiguration);
			}
		}

		/// <summary>
		/// Проверка возможности считывания конфигурации контроллера.
		/// </summary>
		/// <returns>
		/// true - конфигурация может быть считана; false - конфигурация не может быть считана;
		/// </returns>
		private bool CanReadConfig()
		{
			return Service.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.ReadController);
		}

		/// <summary>
		/// Проверка возможности экспорта конфигурации контроллера.
		/// </summary>
		/// <returns>
		/// true - конфигурация может быть экспортирована; false - конфигурация не может быть экспортирована;
		/// </returns>
		private bool CanExport()
		{
			// Export needs a selected controller with at least one center channel or one meter
			// agent.
			var controller = _selectedController;
			if (controller == null)
				return false;
			return controller.Channels.Centers.Any() || controller.Agents<AgentMeter>().Any();
		}

		/// <summary>
		/// Обработка события начала экспорта файла конфигурации.
		/// </summary>
		private void Export()
		{
			// Starts on the first filter, with the controller name as the default file name.
			var exportDialog = Dialogs.Service.SaveFileDialogService(Melnoro.Strings.Properties.Resources.ExportTypeFilter,
				0, MelnoroArchiveConfigurationFileFilter, fileName: SelectedController.Name);
			if (!exportDialog.Confirmed)
				return;

			string fileName = exportDialog.FileName;
			int filterIndex = exportDialog.FilterIndex;
			// Any other filter index does nothing; only the archive export handles its own errors
			// internally, so the OPC branch catches here.
			switch (filterIndex)
			{
				case ExportMelnoroConfigArchiveFilterIndex:
					// Example: with the archive filter, "kp7" becomes "kp7.pcca" while "kp7.pcca"
					// stays unchanged; the check is case-sensitive.
					if (!fileName.EndsWith(MelnoroArchiveConfigurationExtension))
						fileName = fileName + MelnoroArchiveConfigurationExtension;
					ExportToMelnoroConfigArchive(fileName);
					break;
				case ExportOpcXmlFilterIndex:
					if (!fileName.EndsWith(MelnoroOpcXMLExtension))
						fileName = fileName + MelnoroOpcXMLExtension;
					try
					{
						// ExportToOpcXml throws when the controller has no centers, and this catch
						// turns that into an error dialog.
						ExportToOpcXml(fileName);
					}
					catch (Exception ex)
					{
						DialogServiceExtentions.ShowError(ex.Message);
					}
					break;
			}
		}

		/// <summary>
		/// Проверка возможности импорта.
		/// </summary>
		/// <returns>TRUE - Импорт возможен</returns>
		private bool CanImport()
		{
			// Import needs the XML access right, a selected controller and at least one center.
			if (!Service.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.Xml))
				return false;
			var controller = _selectedController;
			if (controller == null)
				return false;
			if (!controller.Centers.Any())
				return false;
			return true;
		}

		/// <summary>
		/// Обработка события начала импорта файла конфигурации.
		/// </summary>
		private void Import()
		{
			var openDialog = Dialogs.Service.OpenFileDialogService(
				Melnoro.Strings.Properties.Resources.ImportTypeFilter, true, true);

			if (!openDialog.Confirmed)
				return;

			// The archive importer always replaces the selected controller's configuration, not
			// the controller picked in the file.
			ImportFromMelnoroConfigArchive(openDialog.FileName);
		}

		/// <summary>
		/// Обработка события записи конфигурации мониторинга RDU
		/// </summary>
		private void WriteRDULog()
		{
			try
			{
				// Resolves the controller from the selection and sends its RDU monitoring
				// settings.
				var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
				var kp = Service.GetInstance<Workspace>().ControllerByObject(selectedItem);
				// The output folder is created if missing; FileService does the sending.
				var outPath = CreateOutSettingsPath(kp);
				var agent = kp.Agent;
				Service.GetInstance<IAudit>().AddRecord("Включение мониторинга канала связи с ИВК в контроллере", kp.Name);
				try
				{
					// Collection pauses only around the send, and the inner finally resumes it
					// before any error dialog.
					_currentData.SuspendCollecting(agent);
					FileService.WriteRDULog(agent);
				}
				finally
				{
					_currentData.ResumeCollecting(agent);
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке отправить конфигурацию");
			}
		}


		/// <summary>
		/// Проверка возможности записи выбранной конфигурации в контроллер 
		/// </summary>
		/// <returns>TRUE - Возможно записать выбранную конфигурацию</returns>
		private bool CanWriteSelected()
		{
			// Same rights check as the other controller writes.
			return Service.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.WriteController);
		}

		/// <summary>
		/// Обработка события начала записи выбранной конфигурации.
		/// </summary>
		private void WriteSelected()
		{
			try
			{
				// Writes the configuration without the hot reserve choice that WriteConfig offers.
				var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
				var controller = Service.GetInstance<Workspace>().ControllerByObject(selectedItem);
				var kp = controller;
				var agent = kp.Agent;
				// Scans for warnings, lets the user cancel, and writes the audit record;
				// cancelling returns before the Before hook.
				if (!CanContinueOperation(controller, "Запись конфигурации в контроллер"))
					return;

				try
				{
					bool breakAction;
					// When the hook asks to stop, the finally block still resumes collection and
					// calls AfterWriteConfig.
					Service.GetInstance<ServiceViewModel>().BeforeWriteConfig(out breakAction);
					if (breakAction)
						return;

					_currentData.SuspendCollecting(agent);

					// The completion message is sent only when FileService reports success, tagged
					// as common configuration.
					if (FileService.WriteConfig(agent))
						MessengerInstance.Send(new WriteConfigCompletedMessage(agent?.Physical, ConfigurationType.Common));
				}
				finally
				{
					_currentData.ResumeCollecting(agent);
					Service.GetInstance<ServiceViewModel>().AfterWriteConfig(true);
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке отправить конфигурацию");
			}
		}
		private bool CanIdentificateKP()
		{
			// True whenever the selection resolves to an AgentController.
			return GetSelectedAgent() != null;
		}
		private void IdentificateKP()
		{
			// Reads controller identification through FileService and refreshes the page
			// afterwards.
			var agent = GetSelectedAgent();
			if (agent == null)
				return;

			var audit = Service.GetInstance<IAudit>();
			var controllersVM = Service.GetInstance<ControllersListViewModel>();
			// The audit names the main or reserve connection, depending on the reserve selection.
			string nameKPForAudit = agent.GetConnectionString(controllersVM.IsSelectedReserveController(agent));
			audit.AddRecord("Идентификация контроллера", nameKPForAudit);

			try
			{

				// The start message and the suspension come before the Before hook, so an early
				// stop still reaches the finally block that undoes both.
				MessengerInstance.Send(new ReadStartedMessage());
				_currentData.SuspendCollecting(agent);
				bool breakAction;
				Service.GetInstance<ServiceViewModel>().BeforeReadConfig(out breakAction);
				if (breakAction)
					return;

				FileService.ReadKPInfo(agent);
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.ErrorReadingConfigurationTemplate, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.ErrorReadingConfiguration);
			}
			finally
			{
				_modules.Show();
				// Navigates to the physical controller object behind the agent.
				_modules.NavigateTo(agent.Physical.Object);
				_currentData.ResumeCollecting(agent);
				Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
				UpdateSelectedController();
				MessengerInstance.Send(new ReadCompletedMessage());
			}
		}

		/// <summary>
		/// Операция (перед записью/доступом к отсутствующим в настройках объектам)
		/// выполняющаяся выполняет возможности сканирования настроек на предводители типовых ошибок и вывод пользователю
		/// Отменить/Продолжить
		/// </summary>
		private bool CanContinueOperation(Controller kp, string nameOperation)
		{
			// Returns false only when warnings were found and the user did not confirm; in every
			// other case it writes the audit record and returns true.
			var audit = Service.GetInstance<IAudit>();
			var controllersVM = Service.GetInstance<ControllersListViewModel>();
			// The controller may be null here, so the agent is read with null propagation and the
			// connection string is built from that possibly null agent.
			string nameKPForAudit = (kp?.Agent).GetConnectionString(controllersVM.IsSelectedReserveController(kp?.Agent));
			var warningLog = new WarningService(kp);
			// When no warnings are found, no dialog is shown and the audit gets the plain
			// operation name.
			warningLog.Scan();
			if (!warningLog.IsEmpty())
			{
				var warningList = new ListOfWarningsViewModel(
					"Внимание! Обнаружены возможные проблемы конфигурации. Продолжить запись конфигурации?");
				warningList.Add(warningLog.Warnings);
				// The confirmation dialog relabels its OK button to "continue"; any result other
				// than OK cancels the operation.
				var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, warningList, nameOperation,
					MessageBoxButton.OKCancel, new Config() { ConfirmButtonTitle = "Продолжить" });

				if (result != MessageBoxResult.OK)
					return false;

				// Warning codes are appended to the audit text. Example: codes A and B turn the
				// operation name into "<operation>: A,B" after the trailing comma is trimmed.
				var codes = ": ";
				nameOperation += codes;
				foreach (var warning in warningLog.Warnings)
				{
					string code = WarningTypeData.GetCode(warning.Type);
					nameOperation = nameOperation + code + ",";
					// Each warning is also logged as "<code>: <message>".
					LogManager.GetCurrentClassLogger().Warn(code + codes + warning.Message);
				}
				nameOperation = nameOperation.TrimEnd(',');
			}
			audit.AddRecord(nameOperation, nameKPForAudit);
			return true;
		}

		/// <summary>
		/// Проверка возможности записи конфигурации в контроллер
		/// </summary>
		/// <returns>TRUE - Возможно записать конфигурацию</returns>
		private bool CanWriteConfig()
		{
			// Write operations are allowed only for users with the controller-write right.
			return Service.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.WriteController);
		}

		/// <summary>
		/// Builds the main-or-both choice for hot reserve writes; an agent without a physical
		/// controller gets an empty list.
		/// </summary>
		private List<ElementFromSelectList> GetWriteConfigurationSelectors(AgentController agent)
		{
			var selectors = new List<ElementFromSelectList>();
			if (agent?.Physical == null)
				return selectors;

			// The list IDs are WriteConfigurationModificator values, and the write methods compare
			// them with WriteToBoth.
			var selectorMain = new ElementFromSelectList((int)WriteConfigurationModificator.WriteToMain, "Записать на основной " + agent.Physical.CommonName);
			selectors.Add(selectorMain);

			var selectorCheck = new ElementFromSelectList((int)WriteConfigurationModificator.WriteToBoth, "Записать на оба " + agent.Physical.CommonName);
			selectors.Add(selectorCheck);

			return selectors;
		}

		/// <summary>
		/// Обработка события начала записи конфигурации ГР в контроллер
		/// </summary>
		private void WriteHotStandbyConfig()
		{
			try
			{
				// Writes the hot standby configuration; the reserve kit is included automatically
				// when QNX supports hot reserve, and otherwise only if the user asks.
				var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
				var controller = Service.GetInstance<Workspace>().ControllerByObject(selectedItem);
				var kp = controller;
				var agent = kp.Agent;
				if (!CanContinueOperation(controller, "Запись конфигурации горячего резерва в контроллер"))
					return;

				try
				{
					bool breakAction;
					// The extra flags passed to the Before hook here differ from those used for
					// the common configuration write.
					Service.GetInstance<ServiceViewModel>().BeforeWriteConfig(out breakAction, false, true, true);
					if (breakAction)
						return;

					_currentData.SuspendCollecting(agent);
					// Example: when hot reserve is supported on QNX, includeReserve is true and no
					// dialog appears; when hot reserve is active without that support, the dialog
					// decides.
					bool includeReserve = agent.SupportHotReserveOnQNX();
					if (agent.IsHotReserveActive() && !agent.SupportHotReserveOnQNX())
					{
						SelectElementsViewModel selectrElement = new SelectElementsViewModel(GetWriteConfigurationSelectors(agent),
							TypeWindowSelectElements.SelectAndCloseItems, 0, Int32.MaxValue);
						Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, selectrElement, "Запись конфигурации ГР");

						// Closing the dialog without a choice cancels the write, and the finally
						// block still resumes collection.
						if (selectrElement.SelectedItem == null)
						{
							LogManager.GetCurrentClassLogger().Info("Запись конфигурации ГР отменена");
							return;
						}
						// Only the WriteToBoth entry, ID 1, includes the reserve kit; WriteToMain,
						// ID 0, writes to the main kit only.
						includeReserve = selectrElement.SelectedItem != null && selectrElement.SelectedItem.ID == (int)WriteConfigurationModificator.WriteToBoth;

					}

					if (FileService.WriteHotStandbyConfig(agent, includeReserve))
						MessengerInstance.Send(new WriteConfigCompletedMessage(agent?.Physical, ConfigurationType.HotStandby));
				}
				finally
				{
					_currentData.ResumeCollecting(agent);
					Service.GetInstance<ServiceViewModel>().AfterWriteConfig(true);
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке отправить конфигурацию ГР");
			}
		}

		/// <summary>
		/// Numeric values stored as element IDs in the selection list; WriteToBoth must stay 1 to
		/// match the comparisons in the write methods.
		/// </summary>
		private enum WriteConfigurationModificator : int
		{
			WriteToMain = 0,
			WriteToBoth = 1,
		}

		/// <summary>
		/// Обработка события начала записи конфигурации в контроллер
		/// </summary>
		private void WriteConfig()
		{
			try
			{
				// Writes the common configuration; the main-or-both dialog appears only when hot
				// reserve is active on the agent.
				var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
				var controller = Service.GetInstance<Workspace>().ControllerByObject(selectedItem);
				var kp = controller;
				var agent = kp.Agent;
				if (!CanContinueOperation(controller, "Запись конфигурации в контроллер"))
					return;

				try
				{
					bool breakAction;
					Service.GetInstance<ServiceViewModel>().BeforeWriteConfig(out breakAction);
					if (breakAction)
						return;

					_currentData.SuspendCollecting(agent);
					// Without active hot reserve the write goes to the main kit only.
					bool includeReserve = false;
					if (agent.IsHotReserveActive())
					{
						SelectElementsViewModel selectrElement = new SelectElementsViewModel(GetWriteConfigurationSelectors(agent),
							TypeWindowSelectElements.SelectAndCloseItems, 0, Int32.MaxValue);
						Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, selectrElement, "Запись конфигурации");

						if (selectrElement.SelectedItem == null)
						{
							LogManager.GetCurrentClassLogger().Info("Запись конфигурации отменена");
							return;
						}
						// Choosing "both" sets includeReserve; choosing "main" leaves it false.
						includeReserve = selectrElement.SelectedItem != null && selectrElement.SelectedItem.ID == (int)WriteConfigurationModificator.WriteToBoth;
					}

					if (FileService.WriteConfig(agent, includeReserve))
						MessengerInstance.Send(new WriteConfigCompletedMessage(agent?.Physical, ConfigurationType.Common));
				}
				finally
				{
					_currentData.ResumeCollecting(agent);
					Service.GetInstance<ServiceViewModel>().AfterWriteConfig(true);
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке отправить конфигурацию");
			}
		}



		/// <summary>
		/// Обработка события записи конфигурации в контроллер
		/// </summary>
		private void WriteAccountingConfig()
		{
			try
			{
				// Writes the accounting configuration; unlike the other writes it skips the
				// warning scan and records the audit directly.
				var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
				// Null propagation lets a selection without a controller pass a null agent to the
				// calls below.
				var agent = Service.GetInstance<Workspace>().ControllerByObject(selectedItem)?.Agent;
				var audit = Service.GetInstance<IAudit>();
				var controllersVM = Service.GetInstance<ControllersListViewModel>();
				string nameKPForAudit = agent.GetConnectionString(controllersVM.IsSelectedReserveController(agent));
				audit.AddRecord("Запись конфигурации Учета в контроллер", nameKPForAudit);
				try
				{
					bool breakAction;
					Service.GetInstance<ServiceViewModel>().BeforeWriteConfig(out breakAction);
					if (breakAction)
						return;

					_currentData.SuspendCollecting(agent);
					bool includeReserve = false;
					// The main-or-both dialog appears here only when hot reserve is active, as in
					// WriteConfig.
					if (agent.IsHotReserveActive())
					{
						SelectElementsViewModel selectrElement = new SelectElementsViewModel(GetWriteConfigurationSelectors(agent),
							TypeWindowSelectElements.SelectAndCloseItems, 0, Int32.MaxValue);
						Dialogs.Service.ShowWindowWithoutButtons(ViewModelLocator.Instance.CurrentMainVM, selectrElement, "Запись конфигурации учета");

						if (selectrElement.SelectedItem == null)
						{
							LogManager.GetCurrentClassLogger().Info("Запись конфигурации учета отменена");
							return;
						}
						includeReserve = selectrElement.SelectedItem != null && selectrElement.SelectedItem.ID == (int)WriteConfigurationModificator.WriteToBoth;
					}

					// The completion message is tagged as accounting configuration and is sent
					// only on success.
					if (FileService.WriteAccountingConfig(agent, includeReserve))
						MessengerInstance.Send(new WriteConfigCompletedMessage(agent?.Physical, ConfigurationType.Accounting));
				}
				finally
				{
					_currentData.ResumeCollecting(agent);
					Service.GetInstance<ServiceViewModel>().AfterWriteConfig(true);
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.SendConfigFailed);
			}
		}

		/// <summary>
		/// Обработка события начала записи конфигурации учета в кэш.
		/// </summary>
		private void WriteAccountingConfigToCache()
		{
			try
			{
				// Only the currently selected controller is used; when there is none the method
				// does nothing.
				var kp = SelectedController;
				if (kp == null)
					return;
				var controllersVM = Service.GetInstance<ControllersListViewModel>();
				// Reserve selection makes the generator build files for the second kit.
				var kit = controllersVM.IsSelectedReserveController(kp.Agent) ? KitNumber.SecondDevice : KitNumber.FirstDevice;

				var outPath = CreateOutSettingsPath(kp);

				// The Cache subfolder of the controller's settings folder is created if it is
				// missing.
				var cachePath = kp.SettingsFolder + "Cache\\";
				if (!Directory.Exists(cachePath))
					Directory.CreateDirectory(cachePath);

				FileData predScript = null;
				FileData postScript = null;
				FileData[] files = null;

				// Generation runs inside the slow-operation indicator; generator failures are
				// reported inside GenerateAccountingConfig and yield an empty set.
				CommandViewModel.RunSlowOperation(Melnoro.Strings.Properties.Resources.GeneratingConfig,
					() => files = GenerateAccountingConfig(kp, outPath, kit, out predScript, out postScript).ToArray());
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при формировании конфигурации");
			}
		}

		/// <summary>
		/// Обработка события начала записи конфигурации в кэш.
		/// </summary>
		private void WriteToCache()
		{
			try
			{
				// Same flow as the accounting variant, but it generates the full configuration
				// through GenerateConfig.
				var kp = SelectedController;
				if (kp == null)
					return;
				var controllersVM = Service.GetInstance<ControllersListViewModel>();
				var kit = controllersVM.IsSelectedReserveController(kp.Agent) ? KitNumber.SecondDevice : KitNumber.FirstDevice;

				var outPath = CreateOutSettingsPath(kp);

				var cachePath = kp.SettingsFolder + "Cache\\";
				if (!Directory.Exists(cachePath))
					Directory.CreateDirectory(cachePath);

				FileData predScript = null;
				FileData postScript = null;
				FileData[] files = null;

				// QuickFilters.Full inside GenerateConfig selects the full configuration for the
				// chosen kit.
				CommandViewModel.RunSlowOperation(Melnoro.Strings.Properties.Resources.GeneratingConfig,
					() => files = GenerateConfig(kp, outPath, kit, out predScript, out postScript).ToArray());
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.SendConfigFailed, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при формировании конфигурации");
			}
		}

		/// <summary>
		/// Обработка события начала считывания конфигурации Учета.
		/// </summary>
		private void ReadAccountingConfig()
		{
			// Reads the accounting configuration for the selected agent; the start and completion
			// messages bracket the read, even when the Before hook stops it.
			var agent = GetSelectedAgent();
			if (agent == null)
				return;
			var audit = Service.GetInstance<IAudit>();
			var controllersVM = Service.GetInstance<ControllersListViewModel>();
			string nameKPForAudit = agent.GetConnectionString(controllersVM.IsSelectedReserveController(agent));
			audit.AddRecord("Чтение конфигурации Учета из контроллера", nameKPForAudit);

			try
			{
				MessengerInstance.Send(new ReadStartedMessage());
				_currentData.SuspendCollecting(agent);
				bool breakAction;
				Service.GetInstance<ServiceViewModel>().BeforeReadConfig(out breakAction);
				if (breakAction)
					return;

				// FileService performs the read and updates the model.
				FileService.ReadAccountingConfig(agent);
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format("Сбой при чтении конфигурации Учета: {0}", ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при чтении конфигурации Учета");
			}
			finally
			{
				_modules.Show();
				// The page then returns to the physical controller object.
				_modules.NavigateTo(agent.Physical.Object);
				_currentData.ResumeCollecting(agent);
				Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
				UpdateSelectedController();
				MessengerInstance.Send(new ReadCompletedMessage());
			}
		}

		/// <summary>
		/// Обработка события считывания конфигурации.
		/// </summary>
		/// <param name="fullRead">True - считывать полностью</param>
		private void ReadConfig(bool fullRead)
		{
			// Reads the configuration through FileService; fullRead selects a full read and is
			// reflected in the audit text.
			var agent = GetSelectedAgent();
			if (agent == null)
				return;
			var audit = Service.GetInstance<IAudit>();
			var controllersVM = Service.GetInstance<ControllersListViewModel>();
			string nameKPForAudit = agent.GetConnectionString(controllersVM.IsSelectedReserveController(agent));
			// Example: fullRead true gives "Чтение полной конфигурации из контроллера", and false
			// gives the same text without "полной".
			var strl = fullRead ? "полной " : String.Empty;
			audit.AddRecord("Чтение " + strl + "конфигурации из контроллера", nameKPForAudit);
			try
			{
				MessengerInstance.Send(new ReadStartedMessage());
				_currentData.SuspendCollecting(agent);
				bool breakAction;
				// These Before hook flags are the same as in the hot standby write, but differ
				// from the plain read hook used elsewhere.
				Service.GetInstance<ServiceViewModel>().BeforeReadConfig(out breakAction, false, true, false);
				if (breakAction)
					return;

				FileService.ReadConfig(agent, fullRead);
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format(Melnoro.Strings.Properties.Resources.ErrorReadingConfigurationTemplate, ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, Melnoro.Strings.Properties.Resources.ErrorReadingConfiguration);
			}
			finally
			{
				// Unlike the accounting and identification reads, this read does not navigate the
				// components pane to the controller object.
				_modules.Show();
				_currentData.ResumeCollecting(agent);
				Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
				UpdateSelectedController();
				MessengerInstance.Send(new ReadCompletedMessage());
			}
		}


		/// <summary>
		/// Обработка события начала операции считывания конфигурации ГР.
		/// </summary>
		private void ReadHotStandbyConfig()
		{
			// Reads the hot standby configuration with the same bracketing as ReadConfig.
			var agent = GetSelectedAgent();
			if (agent == null)
				return;
			var audit = Service.GetInstance<IAudit>();
			var controllersVM = Service.GetInstance<ControllersListViewModel>();
			string nameKPForAudit = agent.GetConnectionString(controllersVM.IsSelectedReserveController(agent));
			audit.AddRecord("Чтение конфигурации ГР из контроллера", nameKPForAudit);

			try
			{
				MessengerInstance.Send(new ReadStartedMessage());
				_currentData.SuspendCollecting(agent);
				bool breakAction;
				Service.GetInstance<ServiceViewModel>().BeforeReadConfig(out breakAction, false, true, true);
				if (breakAction)
					return;

				FileService.ReadHotStandbyConfig(agent);
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format("Сбой при чтении конфигурации ГР: {0}", ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при чтении конфигурации ГР");
			}
			finally
			{
				_modules.Show();
				_currentData.ResumeCollecting(agent);
				Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
				UpdateSelectedController();
				MessengerInstance.Send(new ReadCompletedMessage());
			}
		}

		/// <summary>
		/// Re-resolves the controller from the first selected object; with no selection a null
		/// object goes to the workspace lookup.
		/// </summary>
		private void UpdateSelectedController()
		{
			var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault();
			var workspace = Service.GetInstance<Workspace>();
			SelectControllerIfNeed(workspace.ControllerByObject(selectedItem));
		}

		/// <summary>
		/// Создание пути для сохранения настроек
		/// </summary>
		/// <param name="kp">КП из модели сервера</param>
		/// <returns>Путь</returns>
		private static string CreateOutSettingsPath(Controller kp)
		{
			// The returned path ends with a backslash, so callers can append file names directly;
			// the folder is created when missing.
			string outPath = FileCache.OutCachePath(kp) + "\\";
			if (!Directory.Exists(outPath))
				Directory.CreateDirectory(outPath);
			return outPath;
		}

		/// <summary>
		/// Определение функции вкладки, отвечающей за объект или его свойство.
		/// </summary>
		private TagID GetFunction(IObjectBase @object, PropertyType? propertyType)
		{
			// A property-level match wins: when the property is present, the first tab whose
			// function tag it carries is used.
			if (propertyType.HasValue)
			{
				var property = @object[propertyType.Value];
				if (property != null)
				{
					foreach (var tab in _tabs)
					{
						if (property.CheckTag(tab.Function))
							return tab.Function;
					}
				}
			}
			// A null object, or one with no matching tag, maps to the common information tab.
			if (@object == null)
				return TagID.ConfigCommonInformationView;
			// Tab order decides ties, so the earlier tab in _tabs wins when the object carries
			// several tags.
			foreach (var tab in _tabs)
			{
				if (@object.CheckTag(tab.Function))
					return tab.Function;
			}
			return TagID.ConfigCommonInformationView;
		}

		/// <summary>
		/// Формирование файлов конфигурации учета.
		/// </summary>
		private static IEnumerable<FileData> GenerateAccountingConfig(Controller kp, string outPath, KitNumber kit, out FileData predScript, out FileData postScript)
		{
			try
			{
				// QNX converters return the pre and post scripts through the out parameters, while
				// Linux has none and returns them as null.
				if (!kp.Agent.OnLinux())
					return new ModelConverterQnx().FromModelAccounting(outPath, kp, out predScript, out postScript, true);
				var converter = new ModelConverterLinux();
				predScript = null;
				postScript = null;
				return converter.FromModelAccounting(outPath, kp, kit);
			}
			catch (Exception ex)
			{
				// Failures are reported here and turned into an empty array with null scripts, so
				// callers never receive the exception.
				DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.ConfigGenerationFailed,
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при формировании конфигурации Учета");
				predScript = null;
				postScript = null;
				return new FileData[0];
			}
		}

		/// <summary>
		/// Формирование файлов конфигурации.
		/// </summary>
		private static IEnumerable<FileData> GenerateConfig(Controller kp, string outPath, KitNumber kit, out FileData predScript, out FileData postScript)
		{
			try
			{
				// QNX derives a hot reserve type from the kit with MainController as the fallback,
				// while Linux takes the kit directly.
				if (!kp.Agent.OnLinux())
					return new ModelConverterQnx().FromModel(outPath, kp, kit.ToReserveType(KP_HotReserveType.MainController), out predScript, out postScript, QuickFilters.Full());
				var converter = new ModelConverterLinux();
				predScript = null;
				postScript = null;
				return converter.FromModel(kp, outPath, kit, QuickFilters.Full(), true);
			}
			catch (Exception ex)
			{
				// Same error handling as the accounting generator: a dialog, a log entry and an
				// empty result.
				DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.ConfigGenerationFailed,
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при формировании конфигурации");
				predScript = null;
				postScript = null;
				return new FileData[0];
			}
		}

		/// <summary>
		/// Формирование файлов конфигурации мониторинга RDU.
		/// </summary>
		private static IEnumerable<FileData> GenerateLogRDUConfig(Controller kp, string outPath)
		{
			try
			{
				// Uses only the QNX converter and returns an empty array on failure.
				return new ModelConverterQnx().FromModelRDU(outPath, kp);
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(Melnoro.Strings.Properties.Resources.ConfigGenerationFailed,
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при формировании конфигурации");
				return new FileData[0];
			}
		}

		/// <summary>
		/// Запрос у пользователя типов неизвестных устройств.
		/// </summary>
		private void SelectDeviceTypeByUser(IEnumerable<DeviceDescriptor> unknownDevices)
		{
			// The dialog is created on the UI dispatcher, because the converter may call this from
			// the slow-operation callback on another thread.
			DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
			{
				var askDeviceType = new AskDeviceTypeViewModel(unknownDevices);
				// The modal dialog is shown only when the view model reports unknown devices, so
				// an empty list shows nothing.
				if (askDeviceType.HaveUnknownDevices)
					Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, askDeviceType, askDeviceType.Title, MessageBoxButton.OK, null);
			}));
		}

		private void OnRDULogConfig(WriteConfigMessage msg)
		{
			// Runs the command directly, without a CanExecute check.
			WriteRDULogCommand.Execute(null);
		}

		private bool CanViewCommunicationConfig(IEnumerable<Base> modules)
		{
			// True when any selected item is an AgentModule whose device is a subblock or a
			// module.
			return modules.Any(m =>
			{
				var module = m as AgentModule;
				return module != null && (module.Device is SubblocBase || module.Device is ModuleBase);
			});
		}

		/// <summary>
		/// Формирование списка вкладок для выбранных элементов.
		/// </summary>
		private void LoadTabs(IEnumerable<Base> selectedModules)
		{
			// Builds the tab list from the first selected element; tab order here is the order
			// shown and the fallback used by RestoreSelectedTab.
			var tabs = new List<PageViewModel>();
			// An empty or null selection clears the tabs.
			if (selectedModules.IsNullOrEmpty())
			{
				Tabs = tabs;
				return;
			}

			var first = selectedModules.FirstOrDefault();
			bool isMeter = first is AgentMeter;
			var meter = isMeter ? first as AgentMeter : null;
			bool isController = first is Controller;
			var controller = first as Controller;
			ControllerKPR01M kpr;
			bool isKPR = first.IsKPRControllerType(out kpr);
			ControllerMP04 mp;
			bool isMP = first.IsMPControllerType(out mp);
			bool isServer = first is AgentServer;
			var server = isServer ? first as AgentServer : null;
			// The owning controller comes from the selected controller, or else from a selected
			// server or meter, and stays null for other element types.
			var ownerController = controller != null ? controller : server != null ? server.Controller : meter != null ? meter.Controller : null;
			bool onLinux = ownerController.OnLinux();
			// Uses the non-short-circuit AND; both operands are plain booleans, so the result
			// equals that of &&.
			bool linuxMP = onLinux & isMP;
			bool linuxMPController = onLinux && ownerController.IsMPControllerType();
			bool controllerOnLinux = controller.OnLinux();
			bool supportAddressingTables = ownerController.SupportAddressingTables();
			bool qnxMP = ownerController.OnQNX() & isMP;
			KitNumber kit = KitNumber.FirstDevice;
			// The second kit is used only when a controller with LAN interfaces is selected on its
			// reserve entry; every other case keeps the first kit.
			if (isController && controller.InterfacesLan().Length != 0 && Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller.Agent))
				kit = KitNumber.SecondDevice;

			if (isController)
			{
				tabs.Add(new CommonInformationViewModel(controller));
				// The common config tab is reused while the same controller is selected, and the
				// old one is cleaned up before a new one is created.
				if (_commonConfig == null || _controller != controller)
				{
					if (_commonConfig != null)
						_commonConfig.Cleanup();
					_commonConfig = new CommonConfigViewModel();
				}
				tabs.Add(_commonConfig);
			}
			if (!isController && !CanViewCommunicationConfig(selectedModules))
				tabs.Add(new CommunicationConfigViewModel());
			if (isKPR && first.SupportGSMModule())
			{
				tabs.Add(new InterfaceGSMConfigViewModel(kpr));
				tabs.Add(new TransparentModeConfigViewModel(kpr));
			}
			if (qnxMP)
				tabs.Add(new TransparentModeConfigViewModel(mp));

			bool accountingOnlyMeter = false;
			if (isMeter)
			{
				var meterDevice = meter.Device as Meter;
				if (meterDevice != null)
				{
					Model.KP.Objects.AgentControllerIEC iec;
					bool meterOnLinux = meterDevice.Controller.OnLinux(out iec);
					// A meter counts as accounting-only when it lacks IU support, its controller
					// runs Linux and accounting mode is AccountingOnly; such a meter gets no
					// input/output or debug tabs.
					accountingOnlyMeter = (!meterDevice.SupportIU & meterOnLinux) && meterDevice.Controller.Accounting.AccountingMode == CEE_Mode.AccountingOnly;
				}
			}
			if (controller.SupportModuleADE())
				tabs.Add(new MeasurerConfigViewModel());
			if (first.SupportAddressingTables())
				tabs.Add(new DataBroadcastMainViewModel(_modules));
			// Meters need accounting support on both the device and the controller; other elements
			// only need accounting support for KP.
			if (isMeter && meter.Device.SupportAccounting() && meter.Controller.AccountingForKPEnabled() || !isMeter && first.SupportAccountingForKP())
				tabs.Add(Service.GetInstance<ConfigAccountingViewModel>());
			if (first.SupportOscillograms())
				tabs.Add(Service.GetInstance<OscillographyViewModel>());
			if (controller.SupportModuleADE())
				tabs.Add(new ObjectModelConfigViewModel(kpr));
			if (selectedModules.Any(dev => dev.SupportTM()) && !accountingOnlyMeter)
				tabs.Add(Service.GetInstance<InOutPutViewModel>());
			// The centers tab needs TM support and also needs a controller without addressing
			// tables, a KPR, or a Linux MP; it is added only when the centers view has content.
			if (selectedModules.Any(dev => dev.SupportTM()) && !accountingOnlyMeter && (!supportAddressingTables | isKPR | linuxMP | linuxMPController))
			{
				var centers = Service.GetInstance<InOutPutCentersViewModel>();
				if (centers != null && centers.IsNotEmpty())
					tabs.Add(centers);
			}
			// The element's own time tag is checked first, then the tag on an agent's device.
			if (first.CheckTag(TagID.Time))
			{
				tabs.Add(new TimeConfigViewModel(first));
			}
			else
			{
				var device = first as AgentDevice;
				if (device?.Device != null && device.Device.CheckTag(TagID.Time))
					tabs.Add(new TimeConfigViewModel(device));
			}
			if (isController)
				tabs.Add(new StorageConfigViewModel(first));
			if (isController && first.SupportSettingUpCommunicationChannelDLMS())
				tabs.Add(new CommunicationChannelDLMSConfigViewModel(controller));
			if (isController)
				tabs.Add(new Addressing.Protocols.IEC60870ProtocolConfigViewModel(_modules));
			if (isController & controllerOnLinux)
				tabs.Add(new Iec61850ViewModel());
			if (isServer && server.SupportFunctionTraffic())
				tabs.Add(new TrafficConfigViewModel(first));

			// Debug is allowed for non-server elements and for servers not on Linux.
			bool debugAllowed = isServer && !onLinux || !isServer;
			bool isRadioClock = first is AgentRadioClock;
			var radioClock = isRadioClock ? first as AgentRadioClock : null;
			if (debugAllowed && first.SupportDebug())
			{
				// Radio clocks on Linux are excluded, and the tab also needs a non-Linux owner and
				// a meter that is not accounting-only.
				if (!isRadioClock || isRadioClock && !radioClock.OnLinux)
				{
					if (!onLinux && !accountingOnlyMeter)
						tabs.Add(new DebugConfigViewModel(first));
				}
			}
			if (isController)
			{
				// Stored after building, so the next call can compare controllers when deciding
				// whether to reuse _commonConfig.
				_controller = controller;
				_reserveComplect = kit;
			}
			// Assigning through the setter skips an identical list and restores the last chosen
			// tab when the list changes.
			Tabs = tabs;
		}

		private void OnSelectModules(SelectedModulesChangedMessage msg)
		{
			// An empty selection or a null message both leave null, and the tabs then fall back to
			// the controller alone.
			_lastSelectedModules = msg != null && msg.Selection.IsNullOrEmpty() ? null : msg?.Selection.ToList();
			RefreshTabs();
		}

		private void OnSelectModule(SelectedModuleChangedMessage msg)
		{
			// The Info setter cleans up the previous panel.
			Info = new InfoPanelViewModel(msg.SelectedModule);
		}

		/// <summary>
		/// Экспорт конфигурации в файл OPC.
		/// </summary>
		private void ExportToOpcXml(string fileName)
		{
			// Throws when the controller has no centers; Export catches this and shows an error.
			Service.GetInstance<IAudit>().AddRecord("Экспорт конфигурации в файл *.lib.xml (OPC)", _selectedController.NameTypeConnectInfo);
			if (_selectedController.Channels == null || _selectedController.Channels.Centers == null || !_selectedController.Channels.Centers.Any())
				throw new InvalidOperationException(Melnoro.Strings.Properties.Resources.ProblemTypeNoChannels);

			var center = _selectedController.Channels.Centers.First();
			// With more than one center the user picks one; cancelling ends the export without
			// writing a file.
			if (_selectedController.Channels.Centers.Count() > 1)
			{
				var selectCenter = new SelectObjectViewModel(_selectedController.Channels.Centers, Melnoro.Strings.Properties.Resources.Centers, "NameImport");
				if (Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, selectCenter, Melnoro.Strings.Properties.Resources.ChooseCenter, MessageBoxButton.OKCancel, null) != MessageBoxResult.OK)
					return;
				center = (ChannelPU)selectCenter.SelectedObject;
			}
			// PrepareToSave runs before the object tree is converted, on the UI thread.
			_selectedController.PrepareToSave();
			var indicator = new SlowOperationIndicatorViewModel(string.Empty, () =>
			{
				var stopwatch = new Stopwatch();
				stopwatch.Start();
				LogManager.GetCurrentClassLogger().Info("Экспорт конфигурации в файл *.lib.xml (OPC)");
				// The tree is converted with the centers mask and the flag set to true, unlike the
				// archive export, which passes false.
				var smallObject = TreeConverter.Convert(_selectedController.Object, _selectedController.MaskCenters, true, null);
				// A forced collection runs after the large conversion, before the OPC object is
				// built.
				GC.Collect();
				OpcObject opcObject;
				try
				{
					opcObject = smallObject.CreateOpcObjectFromSmallObject(center.NumberSection, AddressSpace.Dictionary, AddressSpace);
				}
				catch (Exception ex)
				{
					// The inner exception's message is preferred in the log when there is one; the
					// exception is rethrown to the indicator.
					var message = string.Format("Ошибка при экспорте конфигурации в файл *.lib.xml(OPC): {0}", ex.InnerException != null ? ex.InnerException.Message : ex.Message);
					LogManager.GetCurrentClassLogger().Error(message);
					throw;
				}
				var opcObjects = opcObject.ToOpcObjects(AddressSpace.Dictionary.PluginsDictionary);
				// FileMode.Create overwrites an existing file of the same name.
				using (var stream = new FileStream(fileName, FileMode.Create))
				{
					((OpcXmlBase<OPCBase.IObject, OPCBase.IProperty, OPCBase.ObjectPropertyArg, OPCBase.IDictionary>)new OpcXml()).Save(stream, opcObjects, null, null);
				}
				// The elapsed time is read before the stopwatch is stopped, so the logged value
				// covers conversion and save.
				LogManager.GetCurrentClassLogger().Info(string.Format("Экспорт конфигурации в файл *.lib.xml (OPC) завершен за {0} мс.", stopwatch.ElapsedMilliseconds));
				stopwatch.Stop();
				return true;
			});
			// The modal indicator runs the lambda and closes itself through its auto-close
			// property.
			Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, indicator, global::Common.Strings.Properties.Resources.Exporting + " : " + fileName,
				MessageBoxButton.OK, new Config() { AutoClosePropertyName = indicator.AutoClosePropertyName });
		}

		/// <summary>
		/// Экспорт конфигурации в архив конфигурации.
		/// </summary>
		private void ExportToMelnoroConfigArchive(string fileName)
		{
			try
			{
				// Errors from preparation, conversion or saving are shown and logged here rather
				// than passed to Export.
				Service.GetInstance<IAudit>().AddRecord("Экспорт конфигурации в файл *.pcca (архив конфигурации)", _selectedController.NameTypeConnectInfo);
				_selectedController.PrepareToSave();
				// The converted tree is stored in the archive under the entry name config.dat.
				TreeConverter.SaveToArchive(TreeConverter.Convert(_selectedController.Object, _selectedController.MaskCenters, false, null), "config.dat", fileName);
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.ShowError(ex.Message);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при экспорте в архив конфигурации");
			}
		}

		/// <summary>
		/// Вызов справки для выбранной вкладки.
		/// </summary>
		public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Ignores every key except F1.
			if (e.Key != Key.F1)
				return;

			// Help is passed to the first tab type that matches; tab types not listed here get no
			// help.
			var communication = SelectedTab as CommunicationConfigViewModel;
			if (communication != null)
			{
				communication.ShowHelp(sender, e);
				return;
			}
			var accounting = SelectedTab as ConfigAccountingViewModel;
			if (accounting != null)
			{
				accounting.ShowHelp(sender, e);
				return;
			}
			var inOutPut = SelectedTab as InOutPutViewModel;
			if (inOutPut != null)
			{
				inOutPut.ShowHelp(sender, e);
				return;
			}
			var inOutPutCenters = SelectedTab as InOutPutCentersViewModel;
			if (inOutPutCenters != null)
			{
				inOutPutCenters.ShowHelp(sender, e);
				return;
			}
			var time = SelectedTab as TimeConfigViewModel;
			if (time != null)
			{
				time.ShowHelp(sender, e);
				return;
			}
			var debug = SelectedTab as DebugConfigViewModel;
			if (debug != null)
			{
				debug.ShowHelp(sender, e);
				return;
			}
			var storage = SelectedTab as StorageConfigViewModel;
			if (storage != null)
				storage.ShowHelp(sender, e);
		}

		/// <summary>
		/// Импорт конфигурации из архива конфигурации.
		/// </summary>
		private void ImportFromMelnoroConfigArchive(string fileName)
		{
			// Returns before any audit record when no controller agent is selected.
			var agent = GetSelectedAgent();
			if (agent == null)
				return;
			Service.GetInstance<IAudit>().AddRecord("Импорт конфигурации из файла *.pcca " + fileName, _selectedController.NameTypeConnectInfo);
			try
			{
				try
				{
					MessengerInstance.Send(new ReadStartedMessage());
					_currentData.SuspendCollecting(agent);
					byte[] archiveData;
					// The archive data is loaded and then applied to the selected controller;
					// DeleteController is passed as a callback the importer may use.
					var smallObject = TreeConverter.LoadFromArchiveFile(fileName, out archiveData, false);
					// A false result becomes an InvalidDataException whose message is the file
					// name, and the outer catch shows it.
					if (!new CfgFiles.ConfigDat.ConfigDat().ToModel(_selectedController, DeleteController, smallObject))
						throw new InvalidDataException(fileName);
					// The main channel list is cleared before the controller is refreshed, so the
					// channels are rebuilt from the imported model.
					ViewModelLocator.Instance.Main.Channels = null;
					ViewModelLocator.Instance.Main.RefreshController(agent);
				}
				finally
				{
					// Runs before the outer catch, so the page is restored and
					// ReadCompletedMessage is sent before the error dialog appears.
					_modules.Show();
					_modules.NavigateTo(agent.Physical.Object);
					_currentData.ResumeCollecting(agent);
					Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
					UpdateSelectedController();
					MessengerInstance.Send(new ReadCompletedMessage());
				}
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.MessageBox(string.Format("Сбой при импорте конфигурации: {0}", ex.Message),
					global::Common.Strings.Properties.Resources.Error,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);
				LogManager.GetCurrentClassLogger().Error(ex, "Сбой при импорте конфигурации");
			}
		}

		private void CleanCache(Controller controller)
		{
			// A null controller is ignored.
			if (controller == null)
				return;
			FileCache.CleanCache(controller);
			try
			{
				// Non-recursive delete: it fails if files or folders remain, and the failure is
				// only logged.
				Directory.Delete(controller.SettingsFolder);
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при удалении папки контроллера {0}", controller.Name));
			}
		}

		public void DeleteController(Controller controller)
		{
			// The cache and folder are cleaned before the object leaves the workspace, because
			// CleanCache needs the controller's paths.
			CleanCache(controller);
			Workspace.RemoveObject(controller.Object);
		}

		/// <summary>
		/// Обработка события выполнения команды тестового подключения к контроллеру.
		/// </summary>
		private void TestConnection()
		{
			var agent = GetSelectedAgent();
			if (agent == null)
				return;
			// Main may be null; the nullable result then counts as false and the first kit is
			// tested.
			var connectToReserve = ViewModelLocator.Instance.Main?.IsSelectedCurrentReserveController();
			ControllerUtilsViewModels.CheckConnectionFor(agent, ((connectToReserve.HasValue && connectToReserve.Value)) ? KitNumber.SecondDevice : KitNumber.FirstDevice);
		}

		private bool CanStatusPoll()
		{
			var agent = GetSelectedAgent();
			if (agent == null)
				return false;

			Model.KP.Objects.AgentControllerIEC lib;
			// Only agents running Linux can be polled for status.
			return agent.OnLinux(out lib);
		}

		private void StatusPoll()
		{
			var agent = GetSelectedAgent();
			if (agent == null)
				return;

			bool isSuccess = false;

			try
			{
				{
					bool breakAction;
					// When the hook asks to stop, the method returns, but the finally block still
					// calls AfterReadConfig.
					Service.GetInstance<ServiceViewModel>().BeforeReadConfig(out breakAction);
					if (breakAction)
						return;
				}

				var controllersVM = Service.GetInstance<ControllersListViewModel>();
				string nameKPForAudit = agent.GetConnectionString(controllersVM.IsSelectedReserveController(agent));
				// The log line reports success or failure from FileService's return value.
				isSuccess = FileService.ReadKPStatus(agent);

				LogManager.GetCurrentClassLogger().Info(
					"{0} контроллера {1} завершен: {2}",
					Melnoro.Strings.Properties.Resources.StatusPoll,
					nameKPForAudit,
					isSuccess
						? Melnoro.Strings.Properties.Resources.Successfully
						: Melnoro.Strings.Properties.Resources.Unsuccessfully);

			}
			finally
			{
				Service.GetInstance<ServiceViewModel>().AfterReadConfig(true, true);
			}
		}

		private Grid.IAddressSpace AddressSpace
		{
			// Resolved from the service locator on each access.
			get { return Service.GetInstance<IAddressSpace>(); }
		}
		private Workspace Workspace
		{
			get { return Service.GetInstance<Workspace>(); }
		}


		#region Управление обновлением boot

		public GalaSoft.MvvmLight.Command.RelayCommand UpdateBoot
		{
			get
			{
				// The command checks the file, sends the helper files and the boot image, starts
				// installation, then waits for the controller to drop the connection, forcing a
				// shutdown if it does not.
				return _updateBoot ??
					(_updateBoot = new MelnoroCommand(() =>
					{
						// Does nothing when no controller is selected.
						if (_selectedController == null)
							return;
						var caption = "Обновление загрузчика";
						if (DialogServiceExtentions.MessageBox(
							"Внимание! Сейчас будет произведено обновление загрузчика, выбранного контроллера с последующей перезагрузкой.\r\nДля этого вам необходимо будет предварительно выбрать соответствующий файл загрузчика.\r\nВы действительно хотите продолжить обновление загрузчика?",
							caption, MessageBoxButton.YesNo, MessageBoxImage.Question, defaultResult: MessageBoxResult.OK) != MessageBoxResult.Yes)
							return;
						var dlg = new OpenFileDialog();
						dlg.Multiselect = false;
						dlg.Title = "Выберите boot";
						// On 64-bit Windows the helper files are looked up under the 32-bit
						// Program Files folder.
						string windowsFolder = (Environment.Is64BitOperatingSystem) ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
						if (dlg.ShowDialog() == DialogResult.OK)
						{

							var log = NLog.LogManager.GetCurrentClassLogger();
							var audit = Service.GetInstance<IAudit>();
							// The reserve selection decides the kit for the transfer, the commands
							// and the host that is watched later.
							bool isReserve = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(_selectedController.Agent);
							KP_HotReserveType type = isReserve ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
							string nameKPForAudit = _selectedController.Agent.GetConnectionString(isReserve);
							audit.AddRecord("Запущено обновление загрузчика", nameKPForAudit);

							var bpath = dlg.FileName;

							// The leading bytes of the chosen file must equal this fixed sequence,
							// or the file is rejected.
							var bootArray = new byte[] { 0xEB, 0x7E, 0x44, 0x44, 0x44, 0x44};

							var bootData = File.ReadAllBytes(bpath);

							var definedBoot = true;
							var mi = 0;
							// A file shorter than the sequence fails; otherwise the bytes are
							// compared from the start and the loop stops at the first mismatch.
							if (bootArray.Length > bootData.Length)
								definedBoot = false;
							else
							{
								foreach (var b in bootArray)
								{
									if (bootData[mi] != bootArray[mi])
									{
										definedBoot = false;
										break;
									}
									mi++;
								}
							}

							if (!definedBoot)
							{
								var warn = "Загружаемый файл " + bpath + " не соответствует файлу загрузчика";
								log.Warn(warn);
								DialogServiceExtentions.MessageBox(warn, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
								return;
							}

							// Two helper files come from the install folder and the third is the
							// chosen boot file; all three must exist.
							var files = new List<string>() 
							{
								Path.Combine(windowsFolder, "VALNEVIA\\Melnoro\\Files", "melnoro"),
								Path.Combine(windowsFolder, "VALNEVIA\\Melnoro\\Files", "umount"),
								bpath,
							};

							var filesToSend = new List<FileData>();
							foreach (var path in files)
							{
								if (!File.Exists(path))
								{
									log.Info("Отсутствует необходимый файл  " + path + " для обновления загрузчика для " + nameKPForAudit);
									continue;
								}
								// The boot file is renamed to newboot and the helpers keep their
								// file names; for example the umount helper goes to /ram/umount
								// and the boot file to /ram/newboot.
								var fileName = path == bpath ? "newboot" : path.Substring(path.LastIndexOf('\\') + 1);
								var filePath = "/ram/" + fileName;
								filesToSend.Add(new FileData() { Name = filePath, CacheName = path, Content = File.ReadAllBytes(path) });
							}
							// Missing helpers were skipped above, so a count below three aborts
							// before anything is sent.
							if (filesToSend.Count != files.Count)
							{
								var warn = "Отсутствуют один или нескольколько файлов, необходимых для обновления загрузчика " + nameKPForAudit;
								log.Warn(warn);
								DialogServiceExtentions.MessageBox(warn, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
								return;
							}

							log.Info("Отправляем файлы на устройство " + nameKPForAudit + ":");
							foreach (var file in filesToSend)
								log.Info("\t" + file.Name);

							FileWriter writer = new FileWriter(_selectedController.Agent, type, Service, filesToSend);
							var vm = new ServiceWorkProgressViewModel("Отправка файлов для загрузчика", nameKPForAudit, writer);
							// The dialog's OK button acts as cancel and stops the writer through
							// CancelHandler.
							var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title,
								MessageBoxButton.OK, new Config() { AutoClosePropertyName = vm.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true, CancelHandler = () => { vm.StopService(); } });
							vm.Cleanup();

							// A cancelled transfer is never treated as success.
							var success = writer.Succeded && result != MessageBoxResult.Cancel;
							// After a failed transfer that was not cancelled, the first file that
							// did not succeed is reported and the update ends.
							if (!success && result !=  MessageBoxResult.Cancel)
								foreach (var file in filesToSend)
									if (!file.Success)
									{
										var warn = "Не удалось записать файл " + file.Name + " на устройство";
										log.Warn(warn);
										DialogServiceExtentions.MessageBox(warn, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
										return;
									}
							if (result == MessageBoxResult.Cancel)
							{
								log.Info("Обновление загрузчика отменено");
								return;
							}
							log.Info("Запускаем команду установки загрузчика на устройстве " + nameKPForAudit);
							// The boot image is copied from RAM into place, and then the install
							// is started.
							ControllerCommandLineService commandService = new ControllerCommandLineService(_selectedController.Agent, new string[] {
								Melnoro.Model.Services.ControllerCommands.CopyFile("/ram/newboot", "/.boot"),
								Melnoro.Model.Services.ControllerCommands.StartInstallBootRam(),
							}, Service, type);
							var vmm = new ServiceWorkProgressViewModel("Установка загрузчика", nameKPForAudit, commandService);
							result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmm, vmm.Title,
								MessageBoxButton.OK, new Config() { AutoClosePropertyName = vmm.AutoClosePropertyName, ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true});
							vmm.Cleanup();
							// The success reported at the end comes from this command step, not
							// from the shutdown below.
							success = commandService.Succeded && result != MessageBoxResult.Cancel;
							
							// The main controller is watched on Host and the reserve on HostMP2;
							// if the connection does not close, a shutdown command is sent.
							if (!ControllerUtilsViewModels.WaitCloseConnection(type.IsMainController() ? _selectedController.Agent.Host : _selectedController.Agent.HostMP2))
							{
								log.Info("Принудительно запускаем перезагрузку контроллера " + nameKPForAudit);
								ControllerCommandLineService commandService1 = new ControllerCommandLineService(_selectedController.Agent, new string[] {
									Melnoro.Model.Services.ControllerCommands.Shutdown(),
								}, Service, type);
								var vmShutdown = new ServiceWorkProgressViewModel("Установка загрузчика", nameKPForAudit, commandService1);
								result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmShutdown, vmShutdown.Title,
									MessageBoxButton.OK, new Config()
									{
										AutoClosePropertyName = vmShutdown.AutoClosePropertyName,
										ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
										UseButtonOkAsCancel = true,
										CancelHandler = () => { vmShutdown.StopService(); }
									});
								vmShutdown.Cleanup();
							}
							

							// The final message depends on whether the install command succeeded
							// and was not cancelled.
							var result1 = success ? "Внимание! Установка загрузчика запущена" : "Не удалось произвести установку загрузчика";
							log.Info(result1);
							DialogServiceExtentions.MessageBox(result1, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
						}
					}));
			}
		}
		#endregion

		/// <summary>
		/// Получаем контроллер, для которого делается опрос статуса.
		/// </summary>
		/// <returns></returns>
		private AgentController GetSelectedAgent()
		{
			// Uses the first selected object, or the root server object when nothing is selected.
			var selectedItem = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() ?? AddressSpace.Root(ObjectConsts.MelnoroRoot).ServerObject();
			// Returns null whenever the model behind the selection is not an AgentController;
			// callers treat null as nothing to do.
			var kp = Service.GetInstance<Workspace>().ModelByObject(selectedItem) as AgentController;
			if (kp != null)
				return kp;
			return null;
		}
	}
}
