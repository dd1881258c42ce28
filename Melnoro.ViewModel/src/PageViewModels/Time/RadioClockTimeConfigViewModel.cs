/*
 * Builds the time-settings page for a radio clock as one property list over its channel
 * parameters, created once in the constructor. The set depends on whether the clock's controller
 * runs Linux. Linux gets threshold, sync period, message count and two zone periods; otherwise the
 * list has timezone, threshold, loss-detection period and message count.
 */
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;
using System;
using Resources = Melnoro.Strings.Properties.Resources;

namespace Melnoro.ViewModel.PageViewModels.Time
{
    /// <summary>
    /// Page for function tag CORRTIM, the same tag the controller time page uses.
    /// </summary>
    public class RadioClockTimeConfigViewModel : PageViewModel
    {
        public RadioClockTimeConfigViewModel(AgentRadioClock radioClock)
        {
            // A null controller or a non-Linux one falls to the else branch, which still reads
            // radioClock.ChannelRch, so radioClock itself must be non-null.
            if (radioClock?.Controller != null && radioClock.Controller.OnLinux())
                Properties = new PropertyListViewModel(radioClock,
                                                         new PropertyViewModel(radioClock.ChannelRch.SyncDifference, Resources.TimeSyncThreshold, Length.Long, null, false, true),
                                                         new PropertyViewModel(radioClock.ChannelRch.SyncPeriodParam, Resources.SynchronizationPeriod, true, Length.Long, null),
                                                         new PropertyViewModel(radioClock.ChannelRch.SameSequence, Resources.TimeSetMsgCount, Length.Long, null, false, true),
                                                         new PropertyViewModel(radioClock.ChannelRch.InitialZoneLong, Resources.CommunicationLossDetectionPeriod, Length.Long, null, false, true),
                                                         new PropertyViewModel(radioClock.ChannelRch.InitialZoneShort, Resources.ConnectionCheckPeriod, Length.Long, null, false, true));
            else
                Properties = new PropertyListViewModel(radioClock,
                                                         new PropertyViewModel(radioClock.ChannelRch.TimeZone, global::Common.Strings.Properties.Resources.TimeZone, Length.Long),
                                                         new PropertyViewModel(radioClock.ChannelRch.SyncDifference, Resources.TimeSyncThreshold, Length.Long),
                                                         new PropertyViewModel(radioClock.ChannelRch.InitialZoneLong, Resources.CommunicationLossDetectionPeriod, Length.Long, null, false, true),
                                                         new PropertyViewModel(radioClock.ChannelRch.SameSequence, Resources.TimeSetMsgCount, Length.Long, null, false, true));
        }
        internal override PageID ID => PageID.RadioClockTimeConfig;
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
        public override TagID Function => TagID.CORRTIM;
        /// <summary>
        /// Assigned once in the constructor and never rebuilt, so later changes to the controller
        /// are not reflected here.
        /// </summary>
        public PropertyListViewModel Properties { get; private set; }
    }
}
