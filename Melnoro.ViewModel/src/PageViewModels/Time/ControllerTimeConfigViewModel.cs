/*
 * Builds the time-synchronization page for one controller: lists of editable controller settings,
 * plus commands that read and write the controller's clock. Init subscribes to NTP-activity and
 * software changes, creates the common list, then calls a Linux builder and a QNX builder, each of
 * which returns early unless the controller runs that system. Either subscribed event calls
 * Refresh, which detaches handlers and cleans the lists through Cleanup, rebuilds everything
 * through Init and raises change notifications so bindings pick up the new list objects. The clock
 * commands act only on a Linux controller with an IEC agent, pass HotReserveType with each call
 * and report results in message boxes. The visibility flags are derived from the operating system,
 * the modification type and the list contents.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Grid;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.Services;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Resources = Melnoro.Strings.Properties.Resources;

namespace Melnoro.ViewModel.PageViewModels.Time
{
    /// <summary>
    /// Page for function tag CORRTIM. The page object stays the same for one controller, while
    /// Refresh replaces its property list objects.
    /// </summary>
    public class ControllerTimeConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Source of every setting and of the connection agent. Most members dereference it without
        /// a null check, so a non-null controller is expected.
        /// </summary>
        private readonly Controller _controller;
        private ICommand _getTimeCommand;
        private ICommand _setPCDateTimeCommand;
        private ICommand _setDateTimeCommand;
        private ICommand _setDefaultPrioritiesCommand;
        /// <summary>
        /// Target time for SetDateTime. It starts as the local time at construction and changes
        /// only through the DateTimeToSet setter.
        /// </summary>
        private DateTime _dateTimeToSet;
        public ControllerTimeConfigViewModel(Controller controller)
        {
            _controller = controller;
            Init();
            _dateTimeToSet = DateTime.Now;
        }
        /// <summary>
        /// Undoes what Init did: it detaches both handlers and cleans the lists. Refresh calls it
        /// before Init so each handler stays attached once; without it, every later Changed event
        /// would run Refresh once more per rebuild. The lists use null-conditional calls because
        /// the OS-specific builders may leave CEE, RTC and NTP lists unset.
        /// </summary>
        public override void Cleanup()
        {
            // Uses the same null guards as the subscription in Init, so a missing SOEV or property
            // is skipped on both sides.
            if (_controller?.SOEV?.ActiveNTPProp != null)
                _controller.SOEV.ActiveNTPProp.Changed -= ActiveNTPProp_Changed;

            if (_controller.Software != null)
                _controller.Software.Changed -= Software_Changed;

            CommonProperties?.Cleanup();
            CEEProperties?.Cleanup();
            RTCProperties?.Cleanup();
            NTPProperties?.Cleanup();

            base.Cleanup();
        }
        internal override PageID ID => PageID.ControllerTimeConfig;
        public override TagID Function => TagID.CORRTIM;
        /// <summary>
        /// Does nothing, so this page ignores navigation requests for any object or property.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
        /// <summary>
        /// Returns true only for CORRTIM, so the default TagID.NULL argument yields false.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.NULL)
        {
            return tagID == Function;
        }
        /// <summary>
        /// The setter notifies so bindings see each change. SetDateTime reads this value at the
        /// moment the user confirms.
        /// </summary>
        public DateTime DateTimeToSet
        {
            get { return _dateTimeToSet; }
            set
            {
                _dateTimeToSet = value;
                RaisePropertyChanged(() => DateTimeToSet);
            }
        }
        /// <summary>
        /// Text of the controller clock from the last successful GetTime; it is null until then.
        /// The setter does not notify, so GetTime raises the change itself.
        /// </summary>
        public string DateTimeController { get; private set; }
        /// <summary>
        /// Local PC time sampled just after the controller's reply, so the two strings can be
        /// compared.
        /// </summary>
        public string DateTimePC { get; private set; }
        /// <summary>
        /// Each command is created on first access and then reused, so bindings get the same
        /// instance on every read.
        /// </summary>
        public ICommand GetTimeCommand
        {
            get { return _getTimeCommand ?? (_getTimeCommand = new MelnoroCommand(GetTime)); }
        }
        public ICommand SetPCDateTimeCommand
        {
            get { return _setPCDateTimeCommand ?? (_setPCDateTimeCommand = new MelnoroCommand(SetPCDateTime)); }
        }
        public ICommand SetDateTimeCommand
        {
            get { return _setDateTimeCommand ?? (_setDateTimeCommand = new MelnoroCommand(SetDateTime)); }
        }
        public ICommand SetDefaultPrioritiesCommand
        {
            get { return _setDefaultPrioritiesCommand ?? (_setDefaultPrioritiesCommand = new MelnoroCommand(SetDefaultPriorities)); }
        }
        public PropertyListViewModel CEEProperties { get; private set; }
        public PropertyListViewModel CommonProperties { get; private set; }
        public PropertyListViewModel RTCProperties { get; private set; }
        public PropertyListViewModel NTPProperties { get; private set; }
        public PropertyListViewModel PriorityProperties { get; private set; }
        /// <summary>
        /// Recomputed on every read from the controllers list. It is Reserve when this controller's
        /// agent is the selected reserve there, otherwise MainController, and it is passed to each
        /// IEC read and write below.
        /// </summary>
        public KP_HotReserveType HotReserveType
        {
            get
            {
                return Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(_controller.Agent)
                       ? KP_HotReserveType.Reserve
                       : KP_HotReserveType.MainController;
            }
        }
        /// <summary>
        /// False for any controller that is not ControllerUSPD and for modifications KP_Other and
        /// KP_KP07BE1L. Otherwise it is true only off Linux and only when at least one RTC entry
        /// has a bound property. It reads RTCProperties without a null check, and only InitForQnx
        /// assigns that list.
        /// </summary>
        public bool RTCPropertiesVisible
        {
            get
            {
                var controllerType = _controller.ModificationType;
                if (!(_controller is ControllerUSPD) || controllerType == KP_Modif.KP_Other ||
                    controllerType == KP_Modif.KP_KP07BE1L)
                    return false;

                return !OnLinux && RTCProperties.Properties.Any(p => p.Property != null);
            }
        }
        /// <summary>
        /// Shows the QNX NTP block off Linux for every modification except KP_Other, while the
        /// Linux block follows OnLinux alone.
        /// </summary>
        public bool NTPPropertiesOnQNXVisible
        {
            get { return !OnLinux && _controller.ModificationType != KP_Modif.KP_Other; }
        }
        public bool NTPPropertiesOnLinuxVisible
        {
            get { return OnLinux; }
        }
        /// <summary>
        /// Shows the warning only for KP_KPR01MD25 and only off Linux.
        /// </summary>
        public bool NTPWarningVisible
        {
            get { return !OnLinux && _controller.ModificationType == KP_Modif.KP_KPR01MD25; }
        }
        /// <summary>
        /// Off Linux it is always true, even when the list is null or empty. On Linux it is true
        /// only when the list exists and has entries; InitForLinux adds two zone entries, so it
        /// shows there.
        /// </summary>
        public bool CEEPropertiesVisible
        {
            get { return !OnLinux || (CEEProperties != null && CEEProperties.Properties.Any()); }
        }
        /// <summary>
        /// Needs a non-empty list, which only InitForLinux creates, and the KP_BIV_PRIORITY
        /// capability. Example: a Linux controller with no radio clock, not KPR01M, no PU channels,
        /// NTP off and no active hot reserve gets an empty list, so the block is hidden.
        /// </summary>
        public bool PriorityPropertiesVisible
        {
            get { return PriorityProperties != null && PriorityProperties.Properties.Any() && _controller.IsSupportCapability(KP_Capabilities.KP_BIV_PRIORITY); }
        }
        /// <summary>
        /// Asks the controller on every read instead of caching. If both OnLinux and OnQnx are
        /// false, Init leaves only an empty CommonProperties.
        /// </summary>
        public bool OnLinux
        {
            get { return _controller.OnLinux(); }
        }
        public bool OnQnx
        {
            get { return _controller.OnQNX(); }
        }
        /// <summary>
        /// Writes the PC's current local time to the controller. It returns unless OnLinux succeeds
        /// and yields a non-null IEC agent. It then asks Yes/No; only Yes calls WriteTime, directly
        /// rather than through RunSlowOperation, with DateTime.Now taken after confirmation. The
        /// boolean result picks the success or failure message.
        /// </summary>
        private void SetPCDateTime()
        {
            AgentControllerIEC agIEC;
            if (!_controller.OnLinux(out agIEC)) return;

            if (agIEC == null) return;

            if (Utils.DialogServiceExtentions.MessageBox(global::Common.Strings.Properties.Resources.UserAgreementTime, global::Common.Strings.Properties.Resources.Write, MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
               MessageBoxResult.OK) == MessageBoxResult.Yes)
                Utils.DialogServiceExtentions.MessageBox(IECConnectionService.WriteTime(agIEC, HotReserveType, DateTime.Now)
                    ? Resources.SuccessedToSetCurrentPCTimeToController
                    : Resources.FailedToSetCurrentPCTimeToController
                    , Resources.SetTimeCommandTitle
                    , MessageBoxButton.OK, MessageBoxImage.None,
                    MessageBoxResult.OK);
        }
        /// <summary>
        /// Follows the same flow as SetPCDateTime but sends DateTimeToSet as it stands when the
        /// user confirms.
        /// </summary>
        private void SetDateTime()
        {
            AgentControllerIEC agIEC;
            if (!_controller.OnLinux(out agIEC)) return;

            if (agIEC == null) return;

            if (Utils.DialogServiceExtentions.MessageBox(global::Common.Strings.Properties.Resources.UserAgreementTime, global::Common.Strings.Properties.Resources.Write, MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
               MessageBoxResult.OK) == MessageBoxResult.Yes)
                Utils.DialogServiceExtentions.MessageBox(IECConnectionService.WriteTime(agIEC, HotReserveType, DateTimeToSet)
                    ? Resources.SuccessedToSetSelectedTimeToController
                    : Resources.FailedToSetSelectedTimeToController
                    , Resources.SetTimeCommandTitle
                    , MessageBoxButton.OK, MessageBoxImage.None,
                    MessageBoxResult.OK);
        }
        /// <summary>
        /// Reads the controller clock inside RunSlowOperation with a progress message. It requests
        /// exactly one parameter, key 1305, as a time value; the lookup below uses the same key, so
        /// the two must change together.
        /// </summary>
        private void GetTime()
        {
            AgentControllerIEC agIEC;
            if (!_controller.OnLinux(out agIEC)) return;

            if (agIEC == null) return;

            CommandViewModel.RunSlowOperation(
                    Resources.QueryingControllerCurrentTime,
                    () => {
                        var variantsToRead = new Dictionary<int, TypeSurvey> {{1305, TypeSurvey.TYPEPARAM_Time}};

                        IDictionary<int, lib60870.ParamVariant> allParams;
                        string falseReadDescription;

                        lib60870.ParamVariantWithDateTime param;
                        // Goes to the error box in three cases, checked left to right: the read
                        // reports failure, the reply lacks key 1305, or its value is not a
                        // ParamVariantWithDateTime. The cast into param runs only when the first
                        // two checks pass.
                        if (!IECConnectionService.ReadParameters(agIEC, HotReserveType, variantsToRead,
                            out allParams, out falseReadDescription) || !allParams.TryGetValue(1305, out var value) ||
                            (param = value as lib60870.ParamVariantWithDateTime) == null)
                        {
                            // The explanation is whatever ReadParameters put into
                            // falseReadDescription, even when the read itself reported success.
                            Utils.DialogServiceExtentions.MessageBox(PermamentTemplates.GetTextWithExplanation(Resources.FailedToRequestCurrentControllerTime, falseReadDescription), global::Common.Strings.Properties.Resources.Error,
                                MessageBoxButton.OK, MessageBoxImage.None,
                                MessageBoxResult.OK);
                            return;
                        }

                        DateTimeController = param.Timestamp.ToString();
                        // Sampled after the reply, so any delay in the read shows up as a
                        // difference between the two strings.
                        DateTimePC = DateTime.Now.ToString();

                        // Raised by hand because the setters of these two properties do not
                        // notify.
                        RaisePropertyChanged(() => DateTimeController);
                        RaisePropertyChanged(() => DateTimePC);
                     });
        }

        /// <summary>
        /// Resets fifteen priority properties to their definition defaults: seven named sources
        /// plus channels 1 to 8. These include PTP, configurator and WEB, which no list here shows,
        /// and entries currently hidden. It checks neither OS nor capability.
        /// </summary>
        private void SetDefaultPriorities()
        {
            _controller.SOEV.ClockRadioPriorityProp.Set(_controller.SOEV.ClockRadioPriorityProp.Definition.DefaultValue);
            _controller.SOEV.PTPPriorityProp.Set(_controller.SOEV.PTPPriorityProp.Definition.DefaultValue);
            _controller.SOEV.NTPPriorityProp.Set(_controller.SOEV.NTPPriorityProp.Definition.DefaultValue);
            _controller.SOEV.ControllersHotReservePriorityProp.Set(_controller.SOEV.ControllersHotReservePriorityProp.Definition.DefaultValue);
            _controller.SOEV.ConfiguratorPriorityProp.Set(_controller.SOEV.ConfiguratorPriorityProp.Definition.DefaultValue);
            _controller.SOEV.CANPriorityProp.Set(_controller.SOEV.CANPriorityProp.Definition.DefaultValue);
            _controller.SOEV.WEBPriorityProp.Set(_controller.SOEV.WEBPriorityProp.Definition.DefaultValue);

            _controller.SOEV.Channel1PriorityProp.Set(_controller.SOEV.Channel1PriorityProp.Definition.DefaultValue);
            _controller.SOEV.Channel2PriorityProp.Set(_controller.SOEV.Channel2PriorityProp.Definition.DefaultValue);
            _controller.SOEV.Channel3PriorityProp.Set(_controller.SOEV.Channel3PriorityProp.Definition.DefaultValue);
            _controller.SOEV.Channel4PriorityProp.Set(_controller.SOEV.Channel4PriorityProp.Definition.DefaultValue);
            _controller.SOEV.Channel5PriorityProp.Set(_controller.SOEV.Channel5PriorityProp.Definition.DefaultValue);
            _controller.SOEV.Channel6PriorityProp.Set(_controller.SOEV.Channel6PriorityProp.Definition.DefaultValue);
            _controller.SOEV.Channel7PriorityProp.Set(_controller.SOEV.Channel7PriorityProp.Definition.DefaultValue);
            _controller.SOEV.Channel8PriorityProp.Set(_controller.SOEV.Channel8PriorityProp.Definition.DefaultValue);
        }

        /// <summary>
        /// Must run after CommonProperties is created, since it adds to it. On Linux the
        /// event-delta entry goes into the common list, whereas the QNX builder puts it into the
        /// CEE list.
        /// </summary>
        private void InitForLinux()
        {
            if (!OnLinux)
                return;

            var controlMode = Length.Middle;

            // AllowTimeSetting is listed only when the controller lacks the BIV priority
            // capability.
            if (!_controller.IsSupportCapability(KP_Capabilities.KP_BIV_PRIORITY))
                CommonProperties.AddProperties(new PropertyViewModel(_controller.SOEV.AllowTimeSettingProp, Resources.AllowTimeSetting, controlMode));

            CommonProperties.AddProperties(new PropertyViewModel(_controller.SOEV.WaitSyncTimeProperty, Resources.TimeSyncWaitSync, controlMode),
                                             new PropertyViewModel(_controller.SOEV.TimeIntervalProperty, Resources.TimeInterval, controlMode),
                                             new PropertyViewModel(_controller.SOEV.TimeSyncEventDeltaProperty, Resources.TimeSyncEventThreshold, controlMode),
                                             new PropertyViewModel(_controller.SOEV.NTPTimezoneProp, global::Common.Strings.Properties.Resources.TimeZone, controlMode,
                                                                   nullText: @"[0..12]"));

            CEEProperties = new PropertyListViewModel(_controller,
                                                      new PropertyViewModel(_controller.SOEV.TimeSyncZoneBeginProperty, Resources.TimeSyncZoneBegin, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.TimeSyncZoneEndProperty, Resources.TimeSyncZoneEnd, controlMode));

            // Starts empty and gains one combo entry per source that applies to this controller,
            // in the order of the checks below.
            PriorityProperties = new PropertyListViewModel(_controller);

            if (_controller.HaveAnyActiveRadioClockChannel())
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.ClockRadioPriorityProp, Resources.ClockRadioPriority, controlMode, isComboBox: true));

            if (_controller is ControllerKPR01M)
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.CANPriorityProp, Resources.CANPriority, controlMode, isComboBox: true));

            // Adds one entry for each PU channel the controller has, checked for channel numbers 1
            // through 8.
            if (_controller.HaveChannelPU(1))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel1PriorityProp, Resources.Channel1Priority, controlMode, isComboBox: true));
            if (_controller.HaveChannelPU(2))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel2PriorityProp, Resources.Channel2Priority, controlMode, isComboBox: true));
            if (_controller.HaveChannelPU(3))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel3PriorityProp, Resources.Channel3Priority, controlMode, isComboBox: true));
            if (_controller.HaveChannelPU(4))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel4PriorityProp, Resources.Channel4Priority, controlMode, isComboBox: true));
            if (_controller.HaveChannelPU(5))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel5PriorityProp, Resources.Channel5Priority, controlMode, isComboBox: true));
            if (_controller.HaveChannelPU(6))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel6PriorityProp, Resources.Channel6Priority, controlMode, isComboBox: true));
            if (_controller.HaveChannelPU(7))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel7PriorityProp, Resources.Channel7Priority, controlMode, isComboBox: true));
            if (_controller.HaveChannelPU(8))
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Channel8PriorityProp, Resources.Channel8Priority, controlMode, isComboBox: true));

            // Depends on ActiveNTP at build time. Toggling NTP fires ActiveNTPProp.Changed, which
            // calls Refresh, so this entry is added or dropped on rebuild.
            if (_controller?.SOEV != null && _controller.SOEV.ActiveNTP)
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.NTPPriorityProp, Resources.NTPPriority, controlMode, isComboBox: true));

            // Needs both hot-reserve support on Linux and an active hot reserve. The label differs
            // for MP controller types.
            if (_controller.SupportHotReserveOnLinux() && _controller.HotReserveActive)
                PriorityProperties.AddProperties(new PropertyViewModel(_controller.SOEV.ControllersHotReservePriorityProp,
                                                _controller.IsMPControllerType()? Resources.MPHotReservePriority: Resources.ControllersHotReservePriority, controlMode, isComboBox: true));

            // Raised explicitly because the property setter does not notify; the other lists set
            // here are announced by Refresh.
            RaisePropertyChanged(() => PriorityProperties);

            // The Linux NTP list includes the second server but not the timezone, which sits in
            // CommonProperties instead.
            NTPProperties = new PropertyListViewModel(_controller,
                                                      new PropertyViewModel(_controller.SOEV.ActiveNTPProp, Resources.NTPActive, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.NTPServerProp, Resources.NTPServer, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.NTPServer2Prop, Resources.NTPServer2, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.PeriodSyncNTPProp, Resources.NTPPeriodSync, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.NTPAccuracyProp, Resources.TimeSyncThreshold, controlMode));
        }

        /// <summary>
        /// Also adds to CommonProperties, and it is the only builder that creates RTCProperties.
        /// </summary>
        private void InitForQnx()
        {
            if (!OnQnx)
                return;

            var controlMode = Length.Middle;

            CommonProperties.AddProperties(new PropertyViewModel(_controller.SOEV.Decline4BytedTimeProperty, Resources.TimeSyncDenyUnixTime, controlMode),
                                             new PropertyViewModel(_controller.SOEV.WaitSyncTimeProperty, Resources.TimeSyncWaitSync, controlMode));

            // The power-on and power-off self-sync entries are skipped for MP controller types.
            if (!_controller.IsMPControllerType())
                CommonProperties.AddProperties(new PropertyViewModel(_controller.SOEV.SelfSyncBiasOn, Resources.TimeSyncOnPowerOn, controlMode),
                                               new PropertyViewModel(_controller.SOEV.SelfSyncBiasOff, Resources.TimeSyncOnPowerOff, controlMode));

            CEEProperties = new PropertyListViewModel(_controller,
                                                      new PropertyViewModel(_controller.SOEV.TimeSyncEventDeltaProperty, Resources.TimeSyncEventThreshold, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.TimeSyncZoneBeginProperty, Resources.TimeSyncZoneBegin, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.TimeSyncZoneEndProperty, Resources.TimeSyncZoneEnd, controlMode));

            RTCProperties = new PropertyListViewModel(_controller,
                                                      new PropertyViewModel(_controller.SOEV.MaxDiffTime, Resources.TimeSyncThreshold, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.PeriodCorr, Resources.TimeSyncPeriod, controlMode));


            // The QNX NTP list has one server and carries the timezone itself.
            NTPProperties = new PropertyListViewModel(_controller,
                                                      new PropertyViewModel(_controller.SOEV.ActiveNTPProp, Resources.NTPActive, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.NTPServerProp, Resources.NTPServer, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.PeriodSyncNTPProp, Resources.NTPPeriodSync, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.NTPAccuracyProp, Resources.TimeSyncThreshold, controlMode),
                                                      new PropertyViewModel(_controller.SOEV.NTPTimezoneProp, global::Common.Strings.Properties.Resources.TimeZone, controlMode));
        }

        /// <summary>
        /// The order matters: handlers attach first, then a fresh empty CommonProperties exists
        /// before either builder adds to it. A list that neither builder assigns keeps whatever
        /// object it held before.
        /// </summary>
        private void Init()
        {
            if (_controller?.SOEV?.ActiveNTPProp != null)
                _controller.SOEV.ActiveNTPProp.Changed += ActiveNTPProp_Changed;

            if (_controller.Software != null)
                _controller.Software.Changed += Software_Changed;

            CommonProperties = new PropertyListViewModel(_controller);

            InitForLinux();
            InitForQnx();
        }

        /// <summary>
        /// Cleanup detaches handlers and cleans the lists, and Init reattaches and recreates them.
        /// The four notifications then rebind the views; PriorityProperties is announced inside
        /// InitForLinux instead.
        /// </summary>
        private void Refresh()
        {
            Cleanup();
            Init();
            RaisePropertyChanged(() => CommonProperties);
            RaisePropertyChanged(() => CEEProperties);
            RaisePropertyChanged(() => RTCProperties);
            RaisePropertyChanged(() => NTPProperties);
        }

        /// <summary>
        /// Rebuilds the whole page on any change of the NTP-active property, whatever the event
        /// arguments.
        /// </summary>
        private void ActiveNTPProp_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            Refresh();
        }
        /// <summary>
        /// Rebuilds the whole page on any software change, without looking at which parameter
        /// changed.
        /// </summary>
        private void Software_Changed(object sender, ParameterChangedEventArgs e)
        {
            Refresh();
        }

        private void SOEVConfig_PropertiesChanged(object sender, EventArgs e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }
    }
}
