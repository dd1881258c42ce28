/*
 * Builds the controller's debug log settings page as up to four property lists. The common,
 * telemechanics and accounting lists come from the controller's log properties; the hot reserve
 * list is built only when hot reserve is active and its configuration is available. The
 * constructor registers for read-completed messages and attaches to the log's PropertiesChanged
 * event, which Cleanup detaches. Any log property change starts diagnostics silence through the
 * service view model, and each completed read re-raises the hot reserve visibility flag.
 */
using System;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.Service;

namespace Melnoro.ViewModel.PageViewModels.Debug
{
    public class ControllerDebugConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Kept for Cleanup and for the hot reserve visibility check.
        /// </summary>
        private readonly Controller _controller;

        public ControllerDebugConfigViewModel(Controller controller)
        {
            // Assigned before the null check; a null argument still ends in the
            // ArgumentNullException thrown below.
            _controller = controller;

            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            // Registers this instance as the messenger recipient, so OnConfigReaded runs on each
            // ReadCompletedMessage.
            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);

            #region Подключение событий об изменении конфигурации
            // This handler is attached to the controller log and detached in Cleanup, when the
            // debug page replaces this content.
            controller.Log.PropertiesChanged += LogConfig_PropertiesChanged;

            #endregion

            var logProperties = controller.Log.Properties;

            // Thirteen general log entries, each shown at medium width; two of the labels are
            // literal strings rather than resources.
            CommonProperties = new PropertyListViewModel(controller,
                new PropertyViewModel(logProperties.Path, Resources.LogPath, Length.Middle),
                new PropertyViewModel(logProperties.MaxSize, Resources.MaxLogSize, Length.Middle),
                new PropertyViewModel(logProperties.CutPeriod, Resources.LogCutPeriod, Length.Middle),
                new PropertyViewModel(logProperties.LogDefAddr, Resources.LogDefAddr, Length.Middle),
                new PropertyViewModel(logProperties.LevelDebugQueue, Resources.LogQueues, Length.Middle),
                new PropertyViewModel(logProperties.DebugWatchdog, Resources.LogWatchdog, Length.Middle),
                new PropertyViewModel(logProperties.DebugIEC104, "Отладка протокола МЭК-104", Length.Middle),
                new PropertyViewModel(logProperties.DebugTunnel, "Отладка Туннеля", Length.Middle),
                new PropertyViewModel(logProperties.RadioClock, Resources.LogRadioWatch, Length.Middle),
                new PropertyViewModel(logProperties.NTPLogSize, Resources.LogNTP, Length.Middle),
                new PropertyViewModel(logProperties.LCDLogSize, Resources.LogLCD, Length.Middle),
                new PropertyViewModel(logProperties.AccSrvLogSize, Resources.LogAccSrv, Length.Middle),
                new PropertyViewModel(logProperties.SaveToDBLogSize, Resources.LogSaveToDB, Length.Middle)
            );
            // Six telemechanics log entries, also at medium width.
            TelemechanicsProperties = new PropertyListViewModel(controller,
                 new PropertyViewModel(logProperties.DebugIU, Resources.LogASUTP, Length.Middle),
                 new PropertyViewModel(logProperties.Telemechanics, Resources.LogTelemechanics, Length.Middle),
                 new PropertyViewModel(logProperties.Retranslation, Resources.LogRetranslation, Length.Middle),
                 new PropertyViewModel(logProperties.Subblocks, Resources.LogSubblocks, Length.Middle),
                 new PropertyViewModel(logProperties.Server, Resources.LogServer, Length.Middle),
                 new PropertyViewModel(logProperties.Manager, Resources.LogManager, Length.Middle));
            // Six accounting log entries, sized like the other lists.
            AccountingProperties = new PropertyListViewModel(controller,
                new PropertyViewModel(logProperties.SborLogSize, Resources.LogSbor, Length.Middle),
                new PropertyViewModel(logProperties.TimeSyncLogSize, Resources.LogTimeSync, Length.Middle),
                new PropertyViewModel(logProperties.QueryLogSize, Resources.LogQuery, Length.Middle),
                new PropertyViewModel(logProperties.TSTIILogSize, Resources.LogTSTII, Length.Middle),
                new PropertyViewModel(logProperties.ErrorLogSize, Resources.LogErrors, Length.Middle),
                new PropertyViewModel(logProperties.SpvisLogSize, Resources.LogSpvis, Length.Middle));


            HotReserveConfig config;

            // Short-circuit evaluation means HotReserveAvailable is called only when
            // HotReserveActive is true. When either test fails, HotReserveProperties stays null,
            // so bindings must cope with a null list.
            if (controller.HotReserveActive && controller.HotReserveAvailable(out config))
            {
                var configProperties = config.Properties;

                HotReserveProperties = new PropertyListViewModel(controller,
                    new PropertyViewModel(configProperties.LogHotserver, Resources.LogHotserver, Length.Middle),
                    new PropertyViewModel(configProperties.LogState, Resources.LogHSState, Length.Middle),
                    new PropertyViewModel(configProperties.LogHotserverChans, Resources.LogHotserverChans, Length.Middle),
                    new PropertyViewModel(configProperties.LogHotserverMsg, Resources.LogHotserverMsg, Length.Middle),
                    new PropertyViewModel(configProperties.LogHotserverRecieve, Resources.LogHotserverRecv, Length.Middle),
                    new PropertyViewModel(configProperties.LogRsync, Resources.LogRSync, Length.Middle));
            }
        }

        /// <summary>
        /// Runs on any log property change and asks the service view model to start diagnostics
        /// silence, passing true.
        /// </summary>
        public void LogConfig_PropertiesChanged(object sender, EventArgs e) { this.Service.GetInstance<ServiceViewModel>().StartDiagnosticsSilence(true); }

        /// <summary>
        /// Detaches the log handler before base cleanup, so the controller's log no longer calls
        /// into this page.
        /// </summary>
        public override void Cleanup()
        {
            _controller.Log.PropertiesChanged -= LogConfig_PropertiesChanged;
            base.Cleanup();
        }

        #region Overrides of ViewModelBase
        internal override PageID ID
        {
            get { return PageID.ControllerDebugConfig; }
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.All)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.FunctionDiagnostics; }
        }
        #endregion

        public PropertyListViewModel CommonProperties { get; private set; }
        public PropertyListViewModel AccountingProperties { get; private set; }
        public PropertyListViewModel TelemechanicsProperties { get; private set; }
        public PropertyListViewModel HotReserveProperties { get; private set; }

        /// <summary>
        /// Read live from the controller on each access, independent of whether
        /// HotReserveProperties was built.
        /// </summary>
        public bool HotReservePropertiesVisibility
        {
            get { return _controller.HotReserveActive; }
        }
        /// <summary>
        /// Raises the visibility change after a configuration read; the hot reserve property list
        /// built in the constructor is not rebuilt here.
        /// </summary>
        private void OnConfigReaded(ReadCompletedMessage obj)
        {
            RaisePropertyChanged(()=>HotReservePropertiesVisibility);
        }
    }
}
