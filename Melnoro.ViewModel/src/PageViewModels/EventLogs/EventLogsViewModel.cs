/*
 * Page view model for the event journal screen. It owns fourteen child journal view models and
 * keeps two bit masks of the journals the user picked, one for QNX controllers and one for Linux
 * controllers. Each *IsEnabled getter combines three things: the platform and type of the
 * controller selected in ComponentsConfigViewModel, a capability check where one applies, and,
 * while the filter panel is shown, the matching mask flag. RecieveCommand turns the enabled set
 * into controller file paths, downloads them through FileService, reads PKE journals through
 * JournalsReader in a modal progress dialog when the controller supports it, and then refreshes.
 * Refresh(bool) reloads the children only when something changed, then re-raises every tab
 * visibility notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Journals;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    public class EventLogsViewModel : PageViewModel
    {
        #region Поля и свойства
        /// <summary>
        /// Union of all five QNX journal flags. It is the same set that _qnxJournalMask starts with
        /// and that AllQNXLogsActive compares against and assigns.
        /// </summary>
        private const ETypeJournalQNX AllQNXJournalFilters = ETypeJournalQNX.KPTimeSync |
                                                             ETypeJournalQNX.KPSyncLog |
                                                             ETypeJournalQNX.KPLog |
                                                             ETypeJournalQNX.KPSelfDiagLog |
                                                             ETypeJournalQNX.KPTULog;

        /// <summary>
        /// Union of all eleven Linux journal flags. It matches the initial _linuxJournalMask and
        /// the set that AllLinuxLogsActive compares against and assigns.
        /// </summary>
        private const ETypeJournalLinux AllLinuxJournalFilters = ETypeJournalLinux.KPTimeSync |
                                                                 ETypeJournalLinux.KPLog |
                                                                 ETypeJournalLinux.IVKELog |
                                                                 ETypeJournalLinux.IVKETimeSync |
                                                                 ETypeJournalLinux.PKEFrequencyDeviation |
                                                                 ETypeJournalLinux.PKESlowDeviations |
                                                                 ETypeJournalLinux.PKENonSinusoidality |
                                                                 ETypeJournalLinux.PKESymmetricalComponents |
                                                                 ETypeJournalLinux.PKEDipsAndOvervoltages |
                                                                 ETypeJournalLinux.PKEProtocol |
                                                                 ETypeJournalLinux.KPTU;

        /// <summary>
        /// Written to once per PKE read, to record whether it succeeded.
        /// </summary>
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly PKEFrequencyLogViewModel _pkeFrequencyLog; // Журнал Отклонения частоты
        private readonly PKEVoltageDeviationLogViewModel _pkeVoltageDeviationLog; // Журнал Отклонения напряжения
        private readonly PKENonSinusoidalityLogViewModel _pkeNonSinusoidalityLog; // Журнал Несинусоидальности
        private readonly PKESymmetricalComponentsLogViewModel _pkeSymmetricalComponentsLog; // Журнал Затухания симметричных составляющих
        private readonly PKEDipsAndOvervoltagesLogViewModel _pkeDipsAndOvervoltagesLog; // Журнал Провалы и выбросы
        private readonly PKEProtocolLogViewModel _pkeProtocolLog; // Журнал Протокол
        private readonly IVKELogViewModel _ivkeLog; // Журнал События ИВКЭ
        private readonly IVKETimeSyncLogViewModel _ivkeTimeSyncLog; // Журнал СВ из ИВКЭ
        private readonly TimeSyncLogViewModel _timeSyncLog; // Журнал СВ
        private readonly ControllerLogViewModel _controllerLog; // Журнал Событий контроллера
        private readonly SelfDiagLogViewModel _selfDiagLog; // Журнал Самодиагностики
        private readonly SyncKPLogViewModel _syncKPLog; // Журнал Синхронизации КП
        private readonly TULogViewModel _tuLog; // Журнал команд ТУ
        private readonly KPTUViewModel _kpTU; // Журнал ТУ (только для Линукса);
        /// <summary>
        /// Journals selected in the filter panel for QNX controllers. It starts with every flag
        /// set, so AllQNXLogsActive is initially true. Each *QNXActive property reads or updates
        /// one bit of it.
        /// </summary>
        private ETypeJournalQNX _qnxJournalMask = ETypeJournalQNX.KPTimeSync |
                                                          ETypeJournalQNX.KPSyncLog |
                                                          ETypeJournalQNX.KPLog |
                                                          ETypeJournalQNX.KPSelfDiagLog |
                                                          ETypeJournalQNX.KPTULog;
    

        /// <summary>
        /// Journals selected in the filter panel for Linux controllers. It starts with every flag
        /// set, so AllLinuxLogsActive is initially true. Each *LinuxActive property reads or
        /// updates one bit.
        /// </summary>
        private ETypeJournalLinux _linuxJournalMask = ETypeJournalLinux.KPTimeSync |
                                                              ETypeJournalLinux.KPLog |
                                                              ETypeJournalLinux.IVKELog |
                                                              ETypeJournalLinux.IVKETimeSync |
                                                              ETypeJournalLinux.PKEFrequencyDeviation |
                                                              ETypeJournalLinux.PKESlowDeviations |
                                                              ETypeJournalLinux.PKENonSinusoidality |
                                                              ETypeJournalLinux.PKESymmetricalComponents |
                                                              ETypeJournalLinux.PKEDipsAndOvervoltages |
                                                              ETypeJournalLinux.PKEProtocol |
                                                              ETypeJournalLinux.KPTU;

        /// <summary>
        /// The default interval is the current local day, from midnight today to midnight of the
        /// next day. A page built at 14:30 therefore asks for the whole calendar day. Only the PKE
        /// JournalsReader receives these bounds.
        /// </summary>
        private DateTime _journalStart = DateTime.Now.Date;
        private DateTime _journalEnd = DateTime.Now.Date.AddDays(1);

        /// <summary>
        /// Built on the first read of RecieveCommand and reused on every later read.
        /// </summary>
        private RelayCommand _recieveCommand;

        /// <summary>
        /// Built on the first read of ExportCommand and reused on every later read.
        /// </summary>
        private RelayCommand _exportCommand;

        /// <summary>
        /// Backing field for DetailView. The setter copies each new value into five of the child
        /// logs.
        /// </summary>
        private bool _detailView;

        /// <summary>
        /// Selection at the last reload. It starts empty and is compared element by element with
        /// ViewModelState.SelectedObjects in Refresh(bool), to decide whether a reload can be
        /// skipped.
        /// </summary>
        private IEnumerable<IObjectBase> _lastSelection = new List<IObjectBase>();

        /// <summary>
        /// Shared view state that supplies SelectedObjects for the reload check.
        /// </summary>
        private readonly ViewModelState _viewState;

        /// <summary>
        /// Source of SelectedController. That controller decides the platform (OnLinux/OnQNX), the
        /// controller type checks, the JOURNAL_TU and ADE capability checks, and the cache
        /// directory used by export.
        /// </summary>
        private readonly ComponentsConfigViewModel _components;

        /// <summary>
        /// Set by Refresh() when the page is not selected. The next Refresh(false) then reloads
        /// instead of returning early.
        /// </summary>
        private bool _needRefresh;

        /// <summary>
        /// Makes the first Refresh(bool) reload, even when the empty _lastSelection equals an empty
        /// current selection.
        /// </summary>
        private bool _firstShow = true;

        public EventLogsViewModel()
        {
            // Writes the field directly rather than going through FilterIsVisible, so no
            // notifications or tab refresh happen during construction. The filter panel starts
            // shown, which makes every *IsEnabled getter depend on the mask flags from the start.
            _filterIsVisible = true;
            // ComponentsConfigViewModel comes from Service, while ViewModelState below comes from
            // ServiceLocator.Current. Both are resolved once here and kept for the life of the
            // page.
            _components = Service.GetInstance<ComponentsConfigViewModel>();
            // All fourteen children are created here, before any getter can run, so the *IsVisible
            // null checks find them present.
            _timeSyncLog = new TimeSyncLogViewModel();
            _controllerLog = new ControllerLogViewModel();
            _selfDiagLog = new SelfDiagLogViewModel();
            _syncKPLog = new SyncKPLogViewModel();
            _tuLog = new TULogViewModel();
            _ivkeLog = new IVKELogViewModel();
            _ivkeTimeSyncLog = new IVKETimeSyncLogViewModel();
            _pkeFrequencyLog = new PKEFrequencyLogViewModel();
            _pkeVoltageDeviationLog = new PKEVoltageDeviationLogViewModel();
            _pkeNonSinusoidalityLog = new PKENonSinusoidalityLogViewModel();
            _pkeSymmetricalComponentsLog = new PKESymmetricalComponentsLogViewModel();
            _pkeDipsAndOvervoltagesLog = new PKEDipsAndOvervoltagesLogViewModel();
            _pkeProtocolLog = new PKEProtocolLogViewModel();
            _kpTU = new KPTUViewModel();
            _viewState = Locator().GetInstance<ViewModelState>();
        }

        /// <summary>
        /// Reads ServiceLocator.Current on every call, so each caller gets the locator in effect at
        /// that moment.
        /// </summary>
        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }

        // Журнал Отклонения частоты
        public PKEFrequencyLogViewModel PKEFrequencyLog
        {
            get { return _pkeFrequencyLog; }
        }

        /// <summary>
        /// PKE tabs exist only for a KPR controller on Linux. With the filter panel shown, the tab
        /// follows its mask flag; with the panel hidden, every PKE tab counts as enabled. For
        /// example, on a Linux KPR controller with the filter shown and PKEFrequencyDeviation
        /// cleared the result is false, and with the filter hidden it is true. A QNX controller
        /// gives false in both cases.
        /// </summary>
        public bool PKEFrequencyLogIsEnabled
        {
            get
            {
                if (!FilterJournalsKPROnLinuxIsVisible)
                    return false;

                if (FilterIsVisible)
                    return PKEFrequencyDeviationLinuxActive;

                return true;
            }
        }

        /// <summary>
        /// A tab is shown only when the child exists, reports itself Visible and its journal is
        /// enabled. Every other *IsVisible getter here applies the same three conditions.
        /// </summary>
        public bool PKEFrequencyLogIsVisible
        {
            get { return _pkeFrequencyLog != null && _pkeFrequencyLog.Visible && PKEFrequencyLogIsEnabled; }
        }

        // Журнал Отклонения напряжения
        public PKEVoltageDeviationLogViewModel PKEVoltageDeviationLog
        {
            get { return _pkeVoltageDeviationLog; }
        }

        /// <summary>
        /// Tied to the PKESlowDeviations flag. Otherwise it keeps the same three-step rule as
        /// PKEFrequencyLogIsEnabled.
        /// </summary>
        public bool PKEVoltageDeviationLogIsEnabled
        {
            get
            {
                if (!FilterJournalsKPROnLinuxIsVisible)
                    return false;

                if (FilterIsVisible)
                    return PKESlowDeviationsLinuxActive;

                return true;
            }
        }

        public bool PKEVoltageDeviationLogIsVisible
        {
            get { return _pkeVoltageDeviationLog != null && _pkeVoltageDeviationLog.Visible && PKEVoltageDeviationLogIsEnabled; }
        }

        // Журнал Несинусоидальности
        public PKENonSinusoidalityLogViewModel PKENonSinusoidalityLog
        {
            get { return _pkeNonSinusoidalityLog; }
        }

        /// <summary>
        /// Same three-step rule as the other PKE tabs, driven by the PKENonSinusoidality flag.
        /// </summary>
        public bool PKENonSinusoidalityLogIsEnabled
        {
            get
            {
                if (!FilterJournalsKPROnLinuxIsVisible)
                    return false;

                if (FilterIsVisible)
                    return PKENonSinusoidalityLinuxActive;

                return true;
            }
        }

        public bool PKENonSinusoidalityLogIsVisible
        {
            get { return _pkeNonSinusoidalityLog != null && _pkeNonSinusoidalityLog.Visible && PKENonSinusoidalityLogIsEnabled; }
        }

        // Журнал Затухания симметричных составляющих
        public PKESymmetricalComponentsLogViewModel PKESymmetricalComponentsLog
        {
            get { return _pkeSymmetricalComponentsLog; }
        }

        /// <summary>
        /// Same three-step rule, driven by the PKESymmetricalComponents flag.
        /// </summary>
        public bool PKESymmetricalComponentsLogIsEnabled
        {
            get
            {
                if (!FilterJournalsKPROnLinuxIsVisible)
                    return false;

                if (FilterIsVisible)
                    return PKESymmetricalComponentsLinuxActive;

                return true;
            }
        }

        public bool PKESymmetricalComponentsLogIsVisible
        {
            get { return _pkeSymmetricalComponentsLog != null && _pkeSymmetricalComponentsLog.Visible && PKESymmetricalComponentsLogIsEnabled; }
        }

        // Журнал Провалы и выбросы
        public PKEDipsAndOvervoltagesLogViewModel PKEDipsAndOvervoltagesLog
        {
            get { return _pkeDipsAndOvervoltagesLog; }
        }

        /// <summary>
        /// Same three-step rule, driven by the PKEDipsAndOvervoltages flag.
        /// </summary>
        public bool PKEDipsAndOvervoltagesLogIsEnabled
        {
            get
            {
                if (!FilterJournalsKPROnLinuxIsVisible)
                    return false;

                if (FilterIsVisible)
                    return PKEDipsAndOvervoltagesLinuxActive;

                return true;
            }
        }

        public bool PKEDipsAndOvervoltagesLogIsVisible
        {
            get { return _pkeDipsAndOvervoltagesLog != null && _pkeDipsAndOvervoltagesLog.Visible && PKEDipsAndOvervoltagesLogIsEnabled; }
        }

        // Журнал Протокол
        public PKEProtocolLogViewModel PKEProtocolLog
        {
            get { return _pkeProtocolLog; }
        }

        /// <summary>
        /// Same three-step rule, driven by the PKEProtocol flag. The protocol journal is fetched as
        /// an HTML file rather than a binary one.
        /// </summary>
        public bool PKEProtocolLogIsEnabled
        {
            get
            {
                if (!FilterJournalsKPROnLinuxIsVisible)
                    return false;

                if (FilterIsVisible)
                    return PKEProtocolLinuxActive;

                return true;
            }
        }

        public bool PKEProtocolLogIsVisible
        {
            get { return _pkeProtocolLog != null && _pkeProtocolLog.Visible && PKEProtocolLogIsEnabled; }
        }


        // Журнал События ИВКЭ
        public IVKELogViewModel IVKELog
        {
            get { return _ivkeLog; }
        }

        /// <summary>
        /// Unlike the PKE tabs, this needs only a Linux controller of any type; there is no KPR
        /// type check.
        /// </summary>
        public bool IVKELogIsEnabled
        {
            get
            {
                if (!OnLinux)
                    return false;

                if (FilterIsVisible)
                    return IVKELogLinuxActive;

                return true;
            }
        }

        public bool IVKELogIsVisible
        {
            get { return _ivkeLog != null && _ivkeLog.Visible && IVKELogIsEnabled; }
        }

        // Журнал СВ из ИВКЭ
        public IVKETimeSyncLogViewModel IVKETimeSync
        {
            get { return _ivkeTimeSyncLog; }
        }

        /// <summary>
        /// Same rule as IVKELogIsEnabled: any Linux controller, and the IVKETimeSync flag while the
        /// filter is shown.
        /// </summary>
        public bool IVKETimeSyncIsEnabled
        {
            get
            {
                if (!OnLinux)
                    return false;

                if (FilterIsVisible)
                    return IVKETimeSyncLinuxActive;

                return true;
            }
        }

        public bool IVKETimeSyncIsVisible
        {
            get { return _ivkeTimeSyncLog != null && _ivkeTimeSyncLog.Visible && IVKETimeSyncIsEnabled; }
        }

        // Журнал СВ
        public TimeSyncLogViewModel TimeSync
        {
            get { return _timeSyncLog; }
        }

        /// <summary>
        /// Available on both platforms. With the filter shown, only the KPTimeSync flag of the
        /// current platform's mask counts; on QNX, for example, the Linux flag is ignored. With the
        /// filter hidden it returns true even when no controller is selected.
        /// </summary>
        public bool TimeSyncIsEnabled
        {
            get
            {
                // Фильтр применяется только если он включен
                if (FilterIsVisible)
                {
                    // На QNX используем
                    if (OnQNX && KPTimeSyncQNXActive)
                        return true;
                    // На Linux используем
                    if (OnLinux && KPTimeSyncLinuxActive)
                        return true;
                    // The filter is shown but the current platform's flag is cleared.
                    return false;
                }

                return true;
            }
        }

        public bool TimeSyncIsVisible
        {
            get { return _timeSyncLog != null && _timeSyncLog.Visible && TimeSyncIsEnabled; }
        }

        // Журнал Событий контроллера
        public ControllerLogViewModel ControllerLog
        {
            get { return _controllerLog; }
        }

        /// <summary>
        /// Same shape as TimeSyncIsEnabled, using the KPLog flag of whichever mask matches the
        /// platform.
        /// </summary>
        public bool ControllerLogIsEnabled
        {
            get
            {
                if (FilterIsVisible)
                {
                    // На QNX используем
                    if (OnQNX && KPLogQNXActive)
                        return true;
                    // На Linux используем
                    if (OnLinux && KPLogLinuxActive)
                        return true;
                    return false;
                }

                return true;
            }
        }

        public bool ControllerLogIsVisible
        {
            get { return _controllerLog != null && _controllerLog.Visible && ControllerLogIsEnabled; }
        }

        // Журнал Самодиагностики
        public SelfDiagLogViewModel SelfDiagLog
        {
            get { return _selfDiagLog; }
        }

        /// <summary>
        /// On QNX this uses its own self-diagnostics flag. On Linux it reads KPLogLinuxActive, so
        /// there it switches together with ControllerLogIsEnabled. RecieveJournals requests
        /// self-diagnostics files only on QNX.
        /// </summary>
        public bool SelfDiagLogIsEnabled
        {
            get
            {
                if (FilterIsVisible)
                {
                    // На QNX используем
                    if (OnQNX && KPSelfDiagLogQNXActive)
                        return true;
                    // На Linux используем
                    if (OnLinux && KPLogLinuxActive)
                        return true;
                    return false;
                }

                return true;
            }
        }

        public bool SelfDiagLogIsVisible
        {
            get { return _selfDiagLog != null && _selfDiagLog.Visible && SelfDiagLogIsEnabled; }
        }

        // Журнал Синхронизации КП
        public SyncKPLogViewModel SyncKPLog
        {
            get { return _syncKPLog; }
        }

        /// <summary>
        /// QNX only, which includes the case with no selected controller, because OnQNX is then
        /// true. While the filter is shown it follows the KPSyncLog flag.
        /// </summary>
        public bool SyncKPLogIsEnabled
        {
            get
            {
                if (!OnQNX)
                    return false;
                if (FilterIsVisible)
                    return KPSyncLogQNXActive;

                return true;
            }
        }

        public bool SyncKPLogIsVisible
        {
            get { return _syncKPLog != null && _syncKPLog.Visible && SyncKPLogIsEnabled; }
        }

        // Журнал команд ТУ (только для QNX)
        public TULogViewModel TULog
        {
            get { return _tuLog; }
        }

        /// <summary>
        /// Works out to OnQNX &amp;&amp; (KPTULog flag || filter hidden). For example, on QNX with
        /// the filter shown and KPTULog cleared the result is false; with the filter hidden it is
        /// true whatever the flag.
        /// </summary>
        public bool TULogIsIsEnabled
        {
            get
            {
                if (!OnQNX)
                    return false;

                // На QNX используем
                if (OnQNX && (KPTULogQNXActive || !FilterIsVisible))
                    return true;

                return false;
            }
        }

        public bool TULogIsVisible
        {
            get { return _tuLog != null && _tuLog.Visible && TULogIsIsEnabled; }
        }

        // Журнал ТУ (только для Linux)
        public KPTUViewModel KPtu
        {
            get { return _kpTU; }
        }

        /// <summary>
        /// The three operands are evaluated left to right and stop at the first false. OnLinux is
        /// false when SelectedController is null, so IsSupportCapability is only ever called on a
        /// present controller. A Linux controller without JOURNAL_TU hides the tab even when the
        /// filter is hidden.
        /// </summary>
        public bool KPTUIsEnabled
        {
            get
            {
                return (!FilterIsVisible || KPTULinuxActive) &&
                       OnLinux &&
                       _components.SelectedController.IsSupportCapability(KP_Capabilities.JOURNAL_TU);
            }
        }

        public bool KPTUIsVisible
        {
            get { return _kpTU != null && _kpTU.Visible && KPTUIsEnabled; }
        }

        /// <summary>
        /// Re-raises every tab visibility plus Visible. It is used after changes that can affect
        /// many tabs at once: toggling the filter panel, toggling all flags of a mask, and a
        /// reload.
        /// </summary>
        private void RefreshTabsVisibility()
        {
            RaisePropertyChanged(() => TimeSyncIsVisible);
            RaisePropertyChanged(() => ControllerLogIsVisible);
            RaisePropertyChanged(() => SelfDiagLogIsVisible);
            RaisePropertyChanged(() => SyncKPLogIsVisible);
            RaisePropertyChanged(() => TULogIsVisible);
            RaisePropertyChanged(() => IVKELogIsVisible);
            RaisePropertyChanged(() => IVKETimeSyncIsVisible);
            RaisePropertyChanged(() => PKEFrequencyLogIsVisible);
            RaisePropertyChanged(() => PKEVoltageDeviationLogIsVisible);
            RaisePropertyChanged(() => PKENonSinusoidalityLogIsVisible);
            RaisePropertyChanged(() => PKESymmetricalComponentsLogIsVisible);
            RaisePropertyChanged(() => PKEDipsAndOvervoltagesLogIsVisible);
            RaisePropertyChanged(() => PKEProtocolLogIsVisible);
            RaisePropertyChanged(() => KPTUIsVisible);
            RaisePropertyChanged(() => Visible);
        }

        public bool DetailView
        {
            get { return _detailView; }
            // The equality guard turns repeated assignments into no-ops. A real change is copied
            // to the time-sync, controller, IVKE, IVKE time-sync and Linux TU children only, and
            // no notification is raised for DetailView itself.
            set
            {
                if (_detailView == value)
                    return;

                _detailView = value;
                _timeSyncLog.DetailView = value;
                _controllerLog.DetailView = value;
                _ivkeLog.DetailView = value;
                _ivkeTimeSyncLog.DetailView = value;
                _kpTU.DetailView = value;
            }
        }

        public bool Visible
        {
            get
            {
                // True when any of the eight non-PKE tabs is visible. The six PKE tabs take no
                // part, so a KPR controller whose only visible tabs are PKE ones gives false.
                return TimeSyncIsVisible ||
                       ControllerLogIsVisible ||
                       SelfDiagLogIsVisible ||
                       SyncKPLogIsVisible ||
                       TULogIsVisible ||
                       IVKELogIsVisible ||
                       IVKETimeSyncIsVisible ||
                       KPTUIsVisible;
            }
        }

        private bool _filterIsVisible;

        public bool FilterIsVisible
        {
            get { return _filterIsVisible; }
            // There is no equality check, so every assignment raises FilterIsVisible and all tab
            // visibilities. Each *IsEnabled getter switches between following its mask flag and
            // being always on depending on this value.
            set
            {
                _filterIsVisible = value;
                RaisePropertyChanged(() => FilterIsVisible);
                RefreshTabsVisibility();
            }
        }

        public bool FilterIntervalIsVisible
        {
            get
            {
                // JournalStart and JournalEnd reach only the PKE reader, so the interval controls
                // appear only for a Linux KPR controller with at least one PKE flag set. For
                // example, with KPR on Linux and only PKEProtocol set the result is true; with
                // only KPLog set it is false.
                return FilterJournalsKPROnLinuxIsVisible &&
                       (PKEDipsAndOvervoltagesLinuxActive || 
                        PKEFrequencyDeviationLinuxActive ||
                        PKENonSinusoidalityLinuxActive ||
                        PKEProtocolLinuxActive ||
                        PKESlowDeviationsLinuxActive ||
                        PKESymmetricalComponentsLinuxActive
                        );
            }
        }

        public bool FilterJournalsMPOnLinuxIsVisible
        {
            // OnLinux is evaluated first and is false for a null controller, so IsMPControllerType
            // never runs on null. The KPR variant below relies on the same ordering.
            get { return OnLinux && _components.SelectedController.IsMPControllerType(); }
        }

        public bool FilterJournalsKPROnLinuxIsVisible
        {
            get { return OnLinux && _components.SelectedController.IsKPRControllerType(); }
        }

        public bool FilterJournalsOnQNXIsVisible
        {
            // True whenever neither Linux filter group applies. That covers QNX controllers, no
            // selected controller, and a Linux controller that is neither MP nor KPR type.
            get { return !FilterJournalsMPOnLinuxIsVisible && !FilterJournalsKPROnLinuxIsVisible; }
        }

        public DateTime JournalStart
        {
            get { return _journalStart; }
            // Nothing checks that start precedes end; the value is passed unchanged to
            // JournalsReader.
            set
            {
                _journalStart = value;
                RaisePropertyChanged(() => JournalStart);
            }
        }

        public DateTime JournalEnd
        {
            get { return _journalEnd; }
            set
            {
                _journalEnd = value;
                RaisePropertyChanged(() => JournalEnd);
            }
        }

        public bool AllLinuxLogsActive
        {
            get
            {
                // Exact equality with the full set, so clearing any single flag makes this false.
                return _linuxJournalMask == (ETypeJournalLinux.KPTimeSync |
                                            ETypeJournalLinux.KPLog |
                                            ETypeJournalLinux.IVKELog |
                                            ETypeJournalLinux.IVKETimeSync |
                                            ETypeJournalLinux.PKEFrequencyDeviation |
                                            ETypeJournalLinux.PKESlowDeviations |
                                            ETypeJournalLinux.PKENonSinusoidality |
                                            ETypeJournalLinux.PKESymmetricalComponents |
                                            ETypeJournalLinux.PKEDipsAndOvervoltages |
                                            ETypeJournalLinux.PKEProtocol |
                                            ETypeJournalLinux.KPTU);
            }
            set
            {
                // True selects all eleven Linux journals; false clears the mask to None. There is
                // no way to restore the previous partial selection.
                if (value)
                {
                    _linuxJournalMask = ETypeJournalLinux.KPTimeSync |
                                        ETypeJournalLinux.KPLog |
                                        ETypeJournalLinux.IVKELog |
                                        ETypeJournalLinux.IVKETimeSync |
                                        ETypeJournalLinux.PKEFrequencyDeviation |
                                        ETypeJournalLinux.PKESlowDeviations |
                                        ETypeJournalLinux.PKENonSinusoidality |
                                        ETypeJournalLinux.PKESymmetricalComponents |
                                        ETypeJournalLinux.PKEDipsAndOvervoltages |
                                        ETypeJournalLinux.PKEProtocol |
                                        ETypeJournalLinux.KPTU;
                }
                else
                {
                    _linuxJournalMask = ETypeJournalLinux.None;
                }

                // Every per-flag property is re-raised because all of them changed at once. The
                // individual setters below raise only their own property.
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => KPTimeSyncLinuxActive);
                RaisePropertyChanged(() => KPLogLinuxActive);
                RaisePropertyChanged(() => IVKELogLinuxActive);
                RaisePropertyChanged(() => IVKETimeSyncLinuxActive);
                RaisePropertyChanged(() => PKEFrequencyDeviationLinuxActive);
                RaisePropertyChanged(() => PKESlowDeviationsLinuxActive);
                RaisePropertyChanged(() => PKENonSinusoidalityLinuxActive);
                RaisePropertyChanged(() => PKESymmetricalComponentsLinuxActive);
                RaisePropertyChanged(() => PKEDipsAndOvervoltagesLinuxActive);
                RaisePropertyChanged(() => PKEProtocolLinuxActive);
                RaisePropertyChanged(() => KPTULinuxActive);

                // While the filter is shown, the tabs depend on these flags, so every visibility
                // is recomputed.
                RefreshTabsVisibility();
            }
        }

        public bool KPTimeSyncLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.KPTimeSync); }
            // Changes only the KPTimeSync bit through GetUpdateValue. It then re-raises the flag,
            // the aggregate AllLinuxLogsActive, the tab this flag drives, and Visible. The other
            // non-PKE setters follow the same pattern.
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.KPTimeSync);
                RaisePropertyChanged(() => KPTimeSyncLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => TimeSyncIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool KPLogLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.KPLog); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.KPLog);
                RaisePropertyChanged(() => KPLogLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => ControllerLogIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool IVKELogLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.IVKELog); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.IVKELog);
                RaisePropertyChanged(() => IVKELogLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => IVKELogIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool IVKETimeSyncLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.IVKETimeSync); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.IVKETimeSync);
                RaisePropertyChanged(() => IVKETimeSyncLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => IVKETimeSyncIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool PKEFrequencyDeviationLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.PKEFrequencyDeviation); }
            // PKE setters raise FilterIntervalIsVisible in place of a tab visibility, because the
            // interval controls depend on the PKE flags.
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.PKEFrequencyDeviation);
                RaisePropertyChanged(() => PKEFrequencyDeviationLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => Visible);
                RaisePropertyChanged(() => FilterIntervalIsVisible);
            }
        }

        public bool PKESlowDeviationsLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.PKESlowDeviations); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.PKESlowDeviations);
                RaisePropertyChanged(() => PKESlowDeviationsLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => Visible);
                RaisePropertyChanged(() => FilterIntervalIsVisible);
            }
        }

        public bool PKENonSinusoidalityLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.PKENonSinusoidality); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.PKENonSinusoidality);
                RaisePropertyChanged(() => PKENonSinusoidalityLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => Visible);
                RaisePropertyChanged(() => FilterIntervalIsVisible);
            }
        }

        public bool PKESymmetricalComponentsLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.PKESymmetricalComponents); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.PKESymmetricalComponents);
                RaisePropertyChanged(() => PKESymmetricalComponentsLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => Visible);
                RaisePropertyChanged(() => FilterIntervalIsVisible);
            }
        }

        public bool PKEDipsAndOvervoltagesLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.PKEDipsAndOvervoltages); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.PKEDipsAndOvervoltages);
                RaisePropertyChanged(() => PKEDipsAndOvervoltagesLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => Visible);
                RaisePropertyChanged(() => FilterIntervalIsVisible);
            }
        }

        public bool PKEProtocolLinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.PKEProtocol); }
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.PKEProtocol);
                RaisePropertyChanged(() => PKEProtocolLinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => Visible);
                RaisePropertyChanged(() => FilterIntervalIsVisible);
            }
        }

        public bool KPTULinuxActive
        {
            get { return _linuxJournalMask.IsEnabled(ETypeJournalLinux.KPTU); }
            // Updates the KPTU bit and re-raises the flag, the aggregate and Visible.
            set
            {
                _linuxJournalMask = _linuxJournalMask.GetUpdateValue(value, ETypeJournalLinux.KPTU);
                RaisePropertyChanged(() => KPTULinuxActive);
                RaisePropertyChanged(() => AllLinuxLogsActive);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool AllQNXLogsActive
        {
            get
            {
                // Exact equality with all five QNX flags, so clearing any one makes this false.
                return _qnxJournalMask == (ETypeJournalQNX.KPTimeSync |
                                           ETypeJournalQNX.KPSyncLog |
                                           ETypeJournalQNX.KPLog |
                                           ETypeJournalQNX.KPSelfDiagLog |
                                           ETypeJournalQNX.KPTULog);
            }
            set
            {
                // True selects all five QNX journals; false clears the mask to None.
                if (value)
                {
                    _qnxJournalMask = ETypeJournalQNX.KPTimeSync |
                                      ETypeJournalQNX.KPSyncLog |
                                      ETypeJournalQNX.KPLog |
                                      ETypeJournalQNX.KPSelfDiagLog |
                                      ETypeJournalQNX.KPTULog;
                }
                else
                {
                    _qnxJournalMask = ETypeJournalQNX.None;
                }

                // All five per-flag QNX properties changed together, so each one is re-raised.
                RaisePropertyChanged(() => AllQNXLogsActive);
                RaisePropertyChanged(() => KPTimeSyncQNXActive);
                RaisePropertyChanged(() => KPSyncLogQNXActive);
                RaisePropertyChanged(() => KPLogQNXActive);
                RaisePropertyChanged(() => KPSelfDiagLogQNXActive);
                RaisePropertyChanged(() => KPTULogQNXActive);

                // Tab visibilities depend on the QNX flags while the filter is shown, so all of
                // them are recomputed.
                RefreshTabsVisibility();
            }
        }

        public bool KPTimeSyncQNXActive
        {
            get { return _qnxJournalMask.IsEnabled(ETypeJournalQNX.KPTimeSync); }
            set
            {
                // Changes only the KPTimeSync bit of the QNX mask. It re-raises the flag,
                // AllQNXLogsActive, the time-sync tab and Visible. The other QNX setters below do
                // the same for their own tab.
                _qnxJournalMask = _qnxJournalMask.GetUpdateValue(value, ETypeJournalQNX.KPTimeSync);
                RaisePropertyChanged(() => KPTimeSyncQNXActive);
                RaisePropertyChanged(() => AllQNXLogsActive);
                RaisePropertyChanged(() => TimeSyncIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool KPSyncLogQNXActive
        {
            get { return _qnxJournalMask.IsEnabled(ETypeJournalQNX.KPSyncLog); }
            set
            {
                _qnxJournalMask = _qnxJournalMask.GetUpdateValue(value, ETypeJournalQNX.KPSyncLog);
                RaisePropertyChanged(() => KPSyncLogQNXActive);
                RaisePropertyChanged(() => AllQNXLogsActive);
                RaisePropertyChanged(() => SyncKPLogIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool KPLogQNXActive
        {
            get { return _qnxJournalMask.IsEnabled(ETypeJournalQNX.KPLog); }
            set
            {
                _qnxJournalMask = _qnxJournalMask.GetUpdateValue(value, ETypeJournalQNX.KPLog);
                RaisePropertyChanged(() => KPLogQNXActive);
                RaisePropertyChanged(() => AllQNXLogsActive);
                RaisePropertyChanged(() => ControllerLogIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool KPSelfDiagLogQNXActive
        {
            get { return _qnxJournalMask.IsEnabled(ETypeJournalQNX.KPSelfDiagLog); }
            set
            {
                _qnxJournalMask = _qnxJournalMask.GetUpdateValue(value, ETypeJournalQNX.KPSelfDiagLog);
                RaisePropertyChanged(() => KPSelfDiagLogQNXActive);
                RaisePropertyChanged(() => AllQNXLogsActive);
                RaisePropertyChanged(() => SelfDiagLogIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        public bool KPTULogQNXActive
        {
            get { return _qnxJournalMask.IsEnabled(ETypeJournalQNX.KPTULog); }
            set
            {
                _qnxJournalMask = _qnxJournalMask.GetUpdateValue(value, ETypeJournalQNX.KPTULog);
                RaisePropertyChanged(() => KPTULogQNXActive);
                RaisePropertyChanged(() => AllQNXLogsActive);
                RaisePropertyChanged(() => TULogIsVisible);
                RaisePropertyChanged(() => Visible);
            }
        }

        /// <summary>
        /// Re-raises the properties that depend on the selected controller's platform and type. It
        /// is called on each Show so they match the controller selected at that moment.
        /// </summary>
        private void RefreshFilterPossibilities()
        {
            RaisePropertyChanged(() => FilterIntervalIsVisible);
            RaisePropertyChanged(() => FilterJournalsMPOnLinuxIsVisible);
            RaisePropertyChanged(() => FilterJournalsKPROnLinuxIsVisible);
            RaisePropertyChanged(() => FilterJournalsOnQNXIsVisible);
        }

        public bool OnLinux
        {
            // False when the components view model or its SelectedController is null. That makes
            // OnQNX true, so with no controller the QNX rules apply.
            get { return _components?.SelectedController != null && _components.SelectedController.OnLinux(); }
        }

        public bool OnQNX
        {
            get { return !OnLinux; }
        }

        #endregion

        #region Команды

        public ICommand RecieveCommand
        {
            get
            {
                // The command runs RecieveJournals and has no can-execute condition.
                return _recieveCommand ??
                       (_recieveCommand = new MelnoroCommand(RecieveJournals));
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                // Execution is gated by CanExportJournals.
                return _exportCommand ??
                       (_exportCommand = new MelnoroCommand(ExportJournals, CanExportJournals));
            }
        }

        private bool CanExportJournals()
        {
            // Export needs a selected controller whose local cache directory, as returned by
            // FileCache.CachePath for its Object, already exists on disk.
            return _components?.SelectedController != null &&
                Directory.Exists(FileCache.CachePath(_components.SelectedController.Object));
        }

        private void ExportJournals()
        {
            // The export view model receives the EventLogsViewModel instance from
            // Service.GetInstance, not necessarily this object. The dialog has one OK button
            // captioned Close.
            var vm = new EventExportViewModel(Service.GetInstance<EventLogsViewModel>());
            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm,
                global::Common.Strings.Properties.Resources.Export, MessageBoxButton.OK,
                new Dialogs.Config { ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Close });
        }

        public override void Show()
        {
            // Show always refreshes the filter-group properties, but reloads the logs only through
            // Refresh(false). That call returns early unless the selection changed, a refresh is
            // pending, or this is the first show.
            base.Show();
            RefreshFilterPossibilities();
            Refresh(false);
        }

        public override void Refresh()
        {
            base.Refresh();
            // When the page is not the selected one, the reload is deferred through _needRefresh,
            // which lets the next Refresh(false) from Show go through.
            if (IsSelected)
                Refresh(true);
            else
                _needRefresh = true;
        }

        /// <summary>
        /// Navigation to an object or property has no effect on this page.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        private void RecievePKEJournals()
        {
            // The null-conditional chain gives null when the components, the controller or its
            // agent is missing, and the method then does nothing.
            var ctrl = _components?.SelectedController?.Agent;
            if (ctrl == null)
                return;
            
            // The file list and the mask are both built from the same six PKE getters, so each
            // journal is requested and flagged together. A non-KPR controller makes all six false,
            // which leaves the list empty.
            var files = new List<string>();

            if (PKEFrequencyLogIsEnabled)
                files.Add(@"/KPR/BASE/JRN/freq.bin");
            if (PKEVoltageDeviationLogIsEnabled)
                files.Add(@"/KPR/BASE/JRN/diff.bin");
            if (PKENonSinusoidalityLogIsEnabled)
                files.Add(@"/KPR/BASE/JRN/sin.bin");
            if (PKESymmetricalComponentsLogIsEnabled)
                files.Add(@"/KPR/BASE/JRN/symm.bin");
            if (PKEDipsAndOvervoltagesLogIsEnabled)
                files.Add(@"/KPR/BASE/JRN/rms.bin");
            if (PKEProtocolLogIsEnabled)
                files.Add(@"/KPR/BASE/JRN/protocol.html");

            // Eight flags are passed in a fixed order. The sixth and seventh positions are always
            // false here, and the protocol flag is last.
            var mask = JournalsReader.GetMask(
                PKEFrequencyLogIsEnabled,
                PKEVoltageDeviationLogIsEnabled,
                PKENonSinusoidalityLogIsEnabled,
                PKESymmetricalComponentsLogIsEnabled,
                PKEDipsAndOvervoltagesLogIsEnabled,
                false,
                false,
                PKEProtocolLogIsEnabled);

            // The reader fetches from the controller agent the listed files for JournalStart to
            // JournalEnd, as selected by the mask.
            var service = new JournalsReader(ctrl, JournalsReadType.PKEJournalsLinux, files, JournalStart, JournalEnd, mask, Locator());

            // Whether the agent is the reserve controller only changes the connection text shown
            // in the progress dialog.
            var isReservController = Locator().GetInstance<ControllersListViewModel>().IsSelectedReserveController(ctrl);
            var connectingTitle = ctrl.GetConnectionString(isReservController);
            var vm = new ServiceWorkProgressViewModel("Чтение журналов ПКЭ", connectingTitle, service, false);
            // The dialog's single button acts as Cancel and calls StopService. result is true when
            // the dialog returned Cancel, meaning the user stopped the read.
            var result = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm, vm.Title, MessageBoxButton.OK, new Dialogs.Config
            {
                AutoClosePropertyName = vm.AutoClosePropertyName,
                ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                UseButtonOkAsCancel = true, CancelHandler = () => vm.StopService()
            }) == MessageBoxResult.Cancel;
            // Success is logged only when the service reports success and the read was not
            // cancelled. For example, Succeded true with a cancel is still logged as unsuccessful.
            var stateString = (service.Succeded && !result) ? "успешно" : "неуспешно";
            _logger.Info("Чтение журналов ПКЭ: " + stateString);
            // Runs after the modal dialog has closed, whatever the outcome of the read.
            vm.Cleanup();
        }

        private void RecieveJournals()
        {
            // Загружаем выбранные журналы
            var files = new List<string>();

            // On Linux each journal is a single file under /KPR/BASE/JRN. Only the five
            // Linux-capable tabs are checked here.
            if (OnLinux)
            {
                if (TimeSyncIsEnabled)
                    files.Add(@"/KPR/BASE/JRN/tdiff.tgz");
                if (IVKETimeSyncIsEnabled)
                    files.Add(@"/KPR/BASE/JRN/tdiffIVKE.tbl");
                if (ControllerLogIsEnabled)
                    files.Add(@"/KPR/BASE/JRN/events.tgz");
                if (IVKELogIsEnabled)
                    files.Add(@"/KPR/BASE/JRN/eventsIVKE.tbl");
                if (KPTUIsEnabled)
                    files.Add(@"/KPR/BASE/JRN/tu.tar.gz");
            }
            else
            {
                // On QNX each enabled journal is requested from both /TM/JRN and /TM.
                // Self-diagnostics and sync journals are also requested as .bak copies, giving
                // four paths each.
                if (TimeSyncIsEnabled)
                {
                    files.Add(@"/TM/JRN/tdiff.tbl");
                    files.Add(@"/TM/tdiff.tbl");
                }
                if (ControllerLogIsEnabled)
                {
                    files.Add(@"/TM/JRN/econt.tbl");
                    files.Add(@"/TM/econt.tbl");
                }
                if (SelfDiagLogIsEnabled)
                {
                    files.Add(@"/TM/JRN/diag.csv");
                    files.Add(@"/TM/JRN/diag.csv.bak");
                    files.Add(@"/TM/diag.csv");
                    files.Add(@"/TM/diag.csv.bak");
                }
                if (SyncKPLogIsEnabled)
                {
                    files.Add(@"/TM/JRN/time.csv");
                    files.Add(@"/TM/JRN/time.csv.bak");
                    files.Add(@"/TM/time.csv");
                    files.Add(@"/TM/time.csv.bak");
                }
                if (TULogIsIsEnabled)
                {
                    files.Add(@"/TM/JRN/tu.csv");
                }
            }

            bool critical;
            // All collected paths are downloaded in one call. If no journal is enabled, an empty
            // array is passed.
            FileService.RecieveFiles(out critical, false, files.ToArray());

            // Если прибуха для Линукса - загружаем журналы ПКЭ
            if(OnLinux && _components.SelectedController != null && _components.SelectedController.SupportModuleADE())
                RecievePKEJournals();

            // Calls the public Refresh(), so the logs reload now if the page is selected and
            // otherwise on the next Show.
            Refresh();
        }

        private void Refresh(bool forced)
        {
            // Returns early only when all four conditions hold: no pending refresh, not forced,
            // the selection equal element by element to the last snapshot, and not the first show.
            // For example, a second Show with an unchanged selection returns here.
            if (!_needRefresh && !forced &&
                _lastSelection.SequenceEqual(_viewState.SelectedObjects) &&
                !_firstShow)
                return;

            // Cleared here, so only the very first call is let through by this flag.
            _firstShow = false;

            _needRefresh = true;
            _timeSyncLog.Refresh();
            _controllerLog.Refresh();
            _selfDiagLog.Refresh();
            _syncKPLog.Refresh();
            _tuLog.Refresh();
            _ivkeLog.Refresh();
            _ivkeTimeSyncLog.Refresh();
            _pkeFrequencyLog.Refresh();
            _pkeVoltageDeviationLog.Refresh();
            _pkeNonSinusoidalityLog.Refresh();
            _pkeSymmetricalComponentsLog.Refresh();
            _pkeDipsAndOvervoltagesLog.Refresh();
            _pkeProtocolLog.Refresh();
            _kpTU.Refresh();
            // ToList stores a separate copy, so the next comparison uses the selection as it was
            // at this reload.
            _lastSelection = _viewState.SelectedObjects.ToList();
            // Tab visibility reads each child's Visible, so it is re-raised after the children
            // have reloaded.
            RefreshTabsVisibility();
        }

        #endregion

        internal override PageID ID
        {
            get { return PageID.EventLogs; }
        }

        public override bool FunctionSupported(TagID tagID = 0)
        {
            // Supports exactly one tag: the one returned by Function.
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.VELRENIAEventLogs; }
        }
    }
}
