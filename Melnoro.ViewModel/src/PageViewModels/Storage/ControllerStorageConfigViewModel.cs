/*
 * Builds a storage page for one controller by grouping its storage model properties into several
 * property lists and computing each measured size's share of total memory at construction time.
 * The lazily created Calculate command sends the metrics script as a command-line command through
 * the shared command manager from the service locator. When that command completes, its output is
 * parsed into the controller model, the storage figures are recalculated, and the Timestamp is
 * refreshed. The controller type decides whether the accounting profile section exists, and the
 * controller's OS decides the OnLinux and OnQNX flags. The page identifies itself by the disk-info
 * tag and answers FunctionSupported only for that tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Grid;
using Grid.Commands;
using Melnoro.CfgFiles.ConfigIni;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP.Commands;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Commands;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Main;
using CommandManager = Melnoro.Model.Services.Commands.CommandManager;
using Length = Melnoro.ViewModel.PageViewModels.Length;
using NLog;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.PageViewModels.Storage
{
    /// <summary>
    /// Storage depth and disk usage page for one controller, with a remote query that refreshes the
    /// measured sizes.
    /// </summary>
    public class ControllerStorageConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Written only to the trace log when the command completes; it is not part of the command
        /// sent.
        /// </summary>
        private const string _commandScriptName = "Script";

        /// <summary>
        /// Set once in the constructor. Every property list binds to this controller's storage
        /// model, and RunCommandLine addresses its agent.
        /// </summary>
        private readonly Controller _controller;
        #region Fields

        /// <summary>
        /// Created on the first read of CalculateCommand and reused on every later read.
        /// </summary>
        private ICommand _calculateCommand;
        /// <summary>
        /// Both services are resolved from the service locator as the last steps of the
        /// constructor, and RunCommandLine uses them on every Calculate.
        /// </summary>
        readonly ICommandManager _commandManager;
        readonly IAddressSpace _addressSpace;
        #endregion

        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for a null controller; the assignment above runs first but
        /// the object is never built.
        /// </summary>
        public ControllerStorageConfigViewModel(Controller controller)
        {
            _controller = controller;


            if (controller == null)
                throw new ArgumentNullException("controller");

            // Accounting profile settings exist only for ControllerKPR01M; for other controllers
            // AccountingKPProperties stays null and AccountingKPVisible is false.
            var ke = _controller as ControllerKPR01M;
            if (ke != null)
            {
                #region AccountingKPProperties

                // Four rows from the accounting settings: the integration periods for the two
                // profiles, then the day and year storage depths. The first two captions are
                // literal strings, not resource entries.
                AccountingKPProperties = new PropertyListViewModel(controller, new[]
                {
                    new PropertyViewModel(ke.AccountingKP.Properties.PeriodIntegrationCommercialAccounting, "Период интегрирования, профиль 1", Length.Long, null,false, false),
                    new PropertyViewModel(ke.AccountingKP.Properties.PeriodIntegrationTechnicalAccounting, "Период интегрирования, профиль 2", Length.Long, null,false, false), 
                    new PropertyViewModel(ke.AccountingKP.Properties.DayDataStorageDeep, Resources.LoadProfileStorageDepth, Length.Long, null,false, false),
                    new PropertyViewModel(ke.AccountingKP.Properties.YearDataStorageDeep, Resources.StorageDepthAnnualData, Length.Long, null,false, false),

                  
                });
                #endregion
            }

            #region AccountingCEEProperties

            // Built for every controller type from the controller's own storage properties: day,
            // month and year depth.
            AccountingCEEProperties = new PropertyListViewModel(controller, new[]
                {
                    new PropertyViewModel(controller.Storage.Properties.DayStorageDeep, Resources.LoadProfileStorageDepth, Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.MonthStorageDeep, Resources.MonthlyDataStorageDepth, Length.Long, null,false, false), 
                    new PropertyViewModel(controller.Storage.Properties.YearStorageDeep, Resources.StorageDepthAnnualData, Length.Long, null,false, false), 

                  
                });
            #endregion

            // Disk quotas for debug files, log files, data queues and archives, without
            // percentages.
            OtherProperties = new PropertyListViewModel(controller, new[]
                {
                    new PropertyViewModel(controller.Storage.Properties.LogStorageSize,  Resources.DiskCapacityForDebugFiles, Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.EventLogStorageSize,  Resources.DiskSpaceForLogFiles, Length.Long, null,false, false), 
                    new PropertyViewModel(controller.Storage.Properties.DataQueueStorageSize,  Resources.DiskCapacityForDataQueues, Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.ArchiveStorageSize, Resources.DiskCapacityForArchives, Length.Long, null,false, false)
                });

            // Record counts for the event log and the time-sync log.
            EventLogProperties = new PropertyListViewModel(controller, new[]
                {
                    new PropertyViewModel(controller.Storage.Properties.EventLogRecordsCount, Resources.VolumeEventLogEntries, Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.TimeSyncEventLogRecordsCount, Resources.VolumeUTSLogRecords, Length.Long, null,false, false)

                });

            // Percentages are taken once, here, from the current storage values; they are not
            // refreshed when Calculate later updates the model.
            ResultProperties = new PropertyListViewModel(controller, new[]
                {
                    new PropertyViewModel(controller.Storage.Properties.MemoryTotal, Resources.TotalDiskSize, GetPercentFrom(controller.Storage.MemoryTotal,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.MemoryFree, Resources.FreeDiskSize, GetPercentFrom(controller.Storage.MemoryFree,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.BaseSizeQE1, Resources.EmergencyPriorityQueueSize, GetPercentFrom(controller.Storage.BaseSizeQE1,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.BaseSizeQE0, Resources.HighPriorityQueueSize, GetPercentFrom(controller.Storage.BaseSizeQE0,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.BaseSizeQM0, Resources.NormalPriorityQueueSize, GetPercentFrom(controller.Storage.BaseSizeQM0,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.BaseSizeQM1, Resources.LowPriorityQueueSize, GetPercentFrom(controller.Storage.BaseSizeQM1,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.DiagEventLogStorageSize, Resources.DiagnosticLogSize, GetPercentFrom(controller.Storage.DiagEventLogStorageSize,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.MaxArchiveRecordCount, Resources.VolumeArchiveRecords, Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.SizeSystemPO, Resources.VolumeOccupiedBySystemSoftware, GetPercentFrom(controller.Storage.SizeSystemPO,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.SizeApplicationPO, Resources.VolumeOccupiedByApplicationSoftware, GetPercentFrom(controller.Storage.SizeApplicationPO,controller.Storage.MemoryTotal), Length.Long, null,false, false),
                    new PropertyViewModel(controller.Storage.Properties.SizeData, Resources.DataVolume,  GetPercentFrom(controller.Storage.SizeData,controller.Storage.MemoryTotal), Length.Long, null,false, false)
                });


            // A separate list of total, system, application and data sizes, used for the usage
            // bar.
            var progress = new List<PropertyViewModel>
		        {
			        new PropertyViewModel(controller.Storage.Properties.MemoryTotal, Resources.TotalDiskSize, Length.Long, null, false, false),
			        new PropertyViewModel(controller.Storage.Properties.SizeSystemPO, Resources.VolumeOccupiedBySystemSoftware, Length.Long, null, false, false),
			        new PropertyViewModel(controller.Storage.Properties.SizeApplicationPO, Resources.VolumeOccupiedByApplicationSoftware, Length.Long, null, false, false),
			        new PropertyViewModel(controller.Storage.Properties.SizeData, Resources.DataVolume, Length.Long, null, false, false)
		        };


            // Copied into an ObservableCollection. These PropertyViewModel instances are separate
            // from the ones in ResultProperties, though they bind the same four storage
            // properties.
            ProgressBarProperties = new ObservableCollection<PropertyViewModel>(progress);

            // Looked up only after all the lists are built; the lists need only the controller.
            _commandManager = Service.GetInstance<ICommandManager>();
            _addressSpace = Service.GetInstance<IAddressSpace>();
        }

        #endregion

        #region Overrided

        /// <summary>
        /// Fixed identifier for this page kind, independent of the controller.
        /// </summary>
        internal override PageID ID
        {
            get { return PageID.ControllerStorageConfig; }
        }

        public override TagID Function
        {
            get
            {
                // FunctionSupported compares against this tag, so the page matches only the
                // disk-info code.
                return TagID.AFTerminal_DISK_INFO;
            }
        }

        /// <summary>
        /// Navigation to an object or property type inside this page does nothing; both arguments
        /// are ignored.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.TCP__INVALID_TCP_CODE)
        {
            // Called without an argument, this compares the default invalid code with the
            // disk-info tag and so returns false.
            return tagID == Function;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setters are private and each list is assigned once in the constructor. No change
        /// notification is raised for these properties, so views read them once.
        /// </summary>
        public PropertyListViewModel AccountingKPProperties { get; private set; }
        public PropertyListViewModel AccountingCEEProperties { get; private set; }
        public PropertyListViewModel OtherProperties { get; private set; }
        public PropertyListViewModel EventLogProperties { get; private set; }
        public PropertyListViewModel ResultProperties { get; private set; }

        #region ProgressBarProperties

        /// <summary>
        /// Holds total, system, application and data sizes in that order; a view that reads items
        /// by position depends on this order.
        /// </summary>
        public ObservableCollection<PropertyViewModel> ProgressBarProperties { get; private set; }
        #endregion

        /// <summary>
        /// Evaluated from the controller type on every read, so it is true exactly when
        /// AccountingKPProperties was built.
        /// </summary>
        public bool AccountingKPVisible
        {
            get { return (_controller is ControllerKPR01M); }
        }

        /// <summary>
        /// Asks the controller on each read rather than caching the result.
        /// </summary>
        public bool OnLinux
        {
            get { return _controller.OnLinux(); }
        }

        /// <summary>
        /// Any controller not on Linux is treated as QNX.
        /// </summary>
        public bool OnQNX
        {
            get { return !OnLinux; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Null until the first successful completion of Calculate. After that it holds the local
        /// time formatted by the current culture's default DateTime format.
        /// </summary>
        public string Timestamp { get; private set; }

        public ICommand CalculateCommand
        {
            get
            {
                // The null-coalescing assignment creates the wrapper around Calculate once and
                // returns the same instance afterwards.
                return _calculateCommand ?? (_calculateCommand = new MelnoroCommand(Calculate));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Share of max as a percentage with at most one decimal, e.g. 250 of 1000 gives "25%", 1
        /// of 3 gives "33.3%"; a zero max gives "0%" instead of dividing by zero.
        /// </summary>
        private string GetPercentFrom(double value, double max)
        {
            // Example: 512 of 2048 gives 25, formatted as "25%". The "0.#" format drops the
            // decimal when it is zero.
            return (max == 0 ? 0 : (value / max) * 100).ToString("0.#") + "%";
        }

        /// <summary>
        /// Runs the metrics script on the controller; the result arrives asynchronously in
        /// OnGetFreeSpaceCommandCompleted.
        /// </summary>
        private void Calculate()
        {
            // The script text is sent as it is, without checking OnLinux.
            RunCommandLine(QNXCommands.GetMetricsScript(), OnGetFreeSpaceCommandCompleted);
        }

        /// <summary>
        /// Forwards any change by raising a property-changed notification, with no argument, on the
        /// ServiceViewModel taken from the locator.
        /// </summary>
        void StorageConfig_PropertiesChanged(object sender, EventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        /// <summary>
        /// On success the base64 result is parsed into the controller model and, only if parsing
        /// succeeds, storage figures are recalculated. The timestamp updates on any successful
        /// command even when parsing fails; failed commands change nothing.
        /// </summary>
        private void OnGetFreeSpaceCommandCompleted(object sender, ObjectCommandCompleteEventArgs e)
        {
            // Logs the script-name constant, not the command or its output.
            LogManager.GetCurrentClassLogger().Trace(_commandScriptName);
            if (e.Command.Result == CommandResult.Successed)
            {
                var ci = new ConfigIni();
                // The command's standard output. A missing entry becomes an empty string, which is
                // still handed to the parser.
                string resultInBase64 = e.Command.ResultData.Get<string>(PropertyType.CMD_STR_STDOUT, String.Empty);
                // The parser writes the decoded disk figures into _controller and reports success.
                // StorageCalculate then works from the updated model. The percentages captured in
                // ResultProperties stay as they were.
                if (ci.ToModelDiskInfoMemory(_controller, resultInBase64))
                    new StorageCalculate(_controller).Calculate();

                // Timestamp has a private setter with no notification of its own, so the change is
                // announced by name on the next line.
                Timestamp = DateTime.Now.ToString();
                RaisePropertyChanged("Timestamp");
            }
        }


        /// <summary>
        /// Queues a command-line command to the controller's agent. The hot-reserve mode is set on
        /// the shared command manager before pushing, so it must match the selected controller at
        /// push time.
        /// </summary>
        private void RunCommandLine(string commandLine, Action<object, ObjectCommandCompleteEventArgs> onCompleteHandler)
        {
            // Traces the literal word "commandLine", not the argument's text.
            LogManager.GetCurrentClassLogger().Trace("commandLine");

            // Built against the shared address space and addressed to the controller's agent
            // object.
            var cmd = Melnoro.Model.Services.Commands.CommandFactory.CreateCommandLineCommand(_addressSpace, _controller.Agent.Object, true, false, commandLine);
            // The lambda only forwards to the given handler. It is attached before PushCommand, so
            // the handler is in place whenever completion is raised.
            cmd.Completed += (sender, e) =>
                                 {
                                     onCompleteHandler(sender, e);
                                 };

            // Reserve when the controllers list reports this agent as the selected reserve
            // controller, otherwise MainController.
            KP_HotReserveType hotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(_controller.Agent)
                                                   ? KP_HotReserveType.Reserve
                                                   : KP_HotReserveType.MainController;

            // SetHotReserveType is available only on the concrete CommandManager; other
            // implementations get the command without it.
            var manager = _commandManager as CommandManager;
            if (manager != null)
                manager.SetHotReserveType(hotReserveType);
            // Pushed through the interface whether or not the hot-reserve mode could be set.
            _commandManager.PushCommand(cmd);
        }



        #endregion
    }
}
