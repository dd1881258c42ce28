/*
 * Exposes the controller object's time-synchronisation settings as properties, mostly in pairs: a
 * raw accessor that looks up one IPropertyBase by PropertyType on the controller object at each
 * call, and a typed property that reads it through ObjectBaseExtentions.Get with a fallback
 * default and writes it through ObjectBaseExtentions.Set. Each typed setter writes first and then
 * calls SetPropertiesChangedEvent, so subscribers are told after the stored value has changed.
 * Some settings have only the raw accessor and no typed wrapper. SmartSyncRCH is the exception: it
 * keeps nothing on the controller object and forwards to the first ChannelRCH found among the
 * controller's channels.
 */
using System;
using System.Linq;
using Grid;
using Melnoro.Function.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.IKPBasis;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
    /// <summary>
    /// Typed view over the controller object's time-synchronisation settings: sync limits, NTP
    /// parameters and per-source priorities; setters raise PropertiesChanged.
    /// </summary>
    public class SOEVConfig
    {
        /// <summary>
        /// Raised with this as sender and EventArgs.Empty from the typed setters and from
        /// SmartSyncRCH when a channel took the value; assigning Value on an IPropertyBase returned
        /// by any raw accessor skips it, so such edits go unannounced.
        /// </summary>
        public event EventHandler PropertiesChanged;

        /// <summary>
        /// Source of every PropertyType lookup in this class; the typed getters and setters all
        /// reach it through the raw accessors.
        /// </summary>
        readonly IObjectBase _object;
        /// <summary>
        /// Used only by SmartSyncRCH to search the controller's channels; no other member reads the
        /// controller.
        /// </summary>
        readonly Controller _controller;


        /// <summary>
        /// Settings are read from controller.Object on each access, so they follow that object
        /// rather than a copy.
        /// </summary>
        public SOEVConfig(Controller controller)
        {
            // The reference is taken once here; a null controller fails at this line, and nothing
            // later re-reads controller.Object.
            _object = controller.Object;
            _controller = controller;
        }

        
        /// <summary>
        /// Raw-only setting: no typed wrapper reads or writes the synchronise interval, so callers
        /// work on the IPropertyBase directly.
        /// </summary>
        public   IPropertyBase TimeIntervalProperty
        {
            get
            {
                return _object[PropertyType.SynchronizeInterval];
            }
        }

        public IPropertyBase SyncMinProperty
        {
            get
            {
                return _object[PropertyType.TimeSynchMinPeriod];
            }
        }
        public int SyncMin
        {
            // Defaults of 2000 and 90000 below apply only when the property is absent; nothing
            // here checks that the minimum stays below the maximum.
            get { return ObjectBaseExtentions.Get(SyncMinProperty, 2000); }
            set
            {
                // The write comes before the event, so handlers that read SyncMin back see the new
                // value; every typed setter below keeps this order.
                ObjectBaseExtentions.Set(SyncMinProperty, value);
                SetPropertiesChangedEvent();
            }
        }
        public IPropertyBase SyncMaxProperty
        {
            get { return _object[PropertyType.TimeSynchMaxPeriod]; }
        }
        public int SyncMax
        {
            get { return ObjectBaseExtentions.Get(SyncMaxProperty, 90000); }
            set
            {
                ObjectBaseExtentions.Set(SyncMaxProperty, value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Missing zone bounds default to DateTime.MinValue and DateTime.MaxValue, i.e. an
        /// unbounded window.
        /// </summary>
        public DateTime TimeSyncZoneBegin
        {
            // The type argument is given explicitly, which fixes the return type to DateTime for
            // the fallback and the stored value alike.
            get { return ObjectBaseExtentions.Get<DateTime>(TimeSyncZoneBeginProperty, DateTime.MinValue); }
            set
            {
                ObjectBaseExtentions.Set(TimeSyncZoneBeginProperty, value);
                SetPropertiesChangedEvent();
            }
        }

        public IPropertyBase TimeSyncZoneBeginProperty
        {
            get
            {
                return _object[PropertyType.SyncBeginTime];
            }
        }

        public DateTime TimeSyncZoneEnd
        {
            get { return ObjectBaseExtentions.Get<DateTime>(TimeSyncZoneEndProperty, DateTime.MaxValue); }
            set
            {
                ObjectBaseExtentions.Set(TimeSyncZoneEndProperty, value);
                SetPropertiesChangedEvent();
            }
        }

        public IPropertyBase TimeSyncZoneEndProperty
        {
            get
            {
                return _object[PropertyType.SyncFinalTime];
            }
        }

        public  IPropertyBase TimeSyncEventDeltaProperty
        {
            get
            {
                // The event delta is stored under BiasTimeUTS, a different name from the property
                // it backs, so searches by PropertyType must use that name.
                return _object[PropertyType.BiasTimeUTS];
            }
        }
        /// <summary>
        /// Falls back to 5000 when the property is absent.
        /// </summary>
        public int TimeSyncEventDelta
        {
            get { return ObjectBaseExtentions.Get(TimeSyncEventDeltaProperty, 5000); }
            set
            {
                ObjectBaseExtentions.Set(TimeSyncEventDeltaProperty, value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Both this flag and WaitSyncTime default to true when their properties are absent.
        /// </summary>
        public bool Decline4BytedTime
        {
            get { return ObjectBaseExtentions.Get(Decline4BytedTimeProperty, true); }
            set
            {
                ObjectBaseExtentions.Set(Decline4BytedTimeProperty, value);
                SetPropertiesChangedEvent();
            }
        }


        /// <summary>
        /// «Игнорировать 4 байтную шкалу времени»
        /// </summary>
        public IPropertyBase Decline4BytedTimeProperty
        {
            get
            {
                // Backing store for Decline4BytedTime is the DeclineQualityT setting.
                return _object[PropertyType.DeclineQualityT];
            }
        }
        public bool WaitSyncTime
        {
            get { return ObjectBaseExtentions.Get(WaitSyncTimeProperty, true); }
            set
            {
                ObjectBaseExtentions.Set(WaitSyncTimeProperty, value);
                SetPropertiesChangedEvent();
            }
        }


        /// <summary>
        /// Ожидать подтверждение синхронизации
        /// </summary>
        public IPropertyBase WaitSyncTimeProperty
        {
            get
            {
                // Backing store for WaitSyncTime is the SynchTimePermission setting.
                return _object[PropertyType.SynchTimePermission];
            }
        }
        /// <summary>
        /// Exposed only as raw properties with no typed wrapper, so writes through them do not
        /// raise PropertiesChanged.
        /// </summary>
        public IPropertyBase MaxDiffTime
        {
            get { return _object[PropertyType.MaxSelfTimeDiff]; }
        }

        /// <summary>
        /// Like MaxDiffTime, these return the lookup result with no fallback value, so callers must
        /// cope themselves when the setting is absent.
        /// </summary>
        public IPropertyBase PeriodCorr
        {
            get { return _object[PropertyType.CorrectInterval]; }
        }

        public IPropertyBase NumRecordTemp
        {
            get { return _object[PropertyType.RecordCount]; }
        }

        public IPropertyBase PeriodTemp
        {
            get { return _object[PropertyType.SavingInterval]; }
        }

        public IPropertyBase PorogRegTemp
        {
            get { return _object[PropertyType.RegThreshold]; }
        }



        /// <summary>
        /// Delegates to the first ChannelRCH among all channels; reads false when there is none.
        /// </summary>
        public bool SmartSyncRCH
        {
            get
            {
                // Only the first ChannelRCH in ChannelsAll is consulted; any further ChannelRCH
                // instances are neither read nor written through this property.
                var rch = _controller.ChannelsAll.FirstOrDefault(ch => ch is ChannelRCH) as ChannelRCH;
                return rch != null && rch.SmartSyncRCH;
            }
            set
            {
                // The channel is searched again rather than cached, so the write goes to whichever
                // ChannelRCH is first at the moment of the call.
                var rch = _controller.ChannelsAll.FirstOrDefault(ch => ch is ChannelRCH) as ChannelRCH;
                // Without a ChannelRCH the value is dropped and no change event is raised.
                if (rch != null)
                {
                    // The value lives on the channel, not on the controller object, yet the change
                    // is still announced through this config's PropertiesChanged.
                    rch.SmartSyncRCH = value;
                    SetPropertiesChangedEvent();
                }
            }
        }

        /// <summary>
        /// SelfSyncBiasOn maps to ModeSelfSync and, with SelfSyncBiasOff below, is raw-only, so
        /// writes through them raise no event.
        /// </summary>
        public IPropertyBase SelfSyncBiasOn
        {
            get { return _object[PropertyType.ModeSelfSync]; }
        }

        public IPropertyBase SelfSyncBiasOff
        {
            get { return _object[PropertyType.SelfSyncBiasOff]; }
        }

        public bool AllowTimeSetting
        {
            // Time setting reads as disallowed when the SetTimeAllowed property is absent.
            get { return ObjectBaseExtentions.Get(AllowTimeSettingProp, false); }
            set { ObjectBaseExtentions.Set(AllowTimeSettingProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase AllowTimeSettingProp
        {
            get { return _object[PropertyType.SetTimeAllowed]; }
        }

        public string NTPServer2
        {
            // An absent setting and an explicitly empty server string read the same, so callers
            // cannot tell them apart from this property.
            get { return ObjectBaseExtentions.Get(NTPServer2Prop, string.Empty); }
            set { ObjectBaseExtentions.Set(NTPServer2Prop, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase NTPServer2Prop
        {
            get { return _object[PropertyType.NTPServer2]; }
        }

        /// <summary>
        /// Port, accuracy, sync period and timezone fall back to 1, 1, 1800 and 6 when their
        /// properties are absent.
        /// </summary>
        public int NTPTCPPort
        {
            get { return ObjectBaseExtentions.Get(NTPTCPPortProp, 1); }
            set { ObjectBaseExtentions.Set(NTPTCPPortProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase NTPTCPPortProp
        {
            get { return _object[PropertyType.NTPTCPPort]; }
        }

        public bool ActiveNTP
        {
            // NTP reads as inactive when NTPActive is absent, even though the other NTP settings
            // have non-empty fallbacks such as port 1 and period 1800.
            get { return ObjectBaseExtentions.Get(ActiveNTPProp, false); }
            set { ObjectBaseExtentions.Set(ActiveNTPProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase ActiveNTPProp
        {
            get { return _object[PropertyType.NTPActive]; }
        }

        public int PeriodSyncNTP
        {
            get { return ObjectBaseExtentions.Get(PeriodSyncNTPProp, 1800); }
            set { ObjectBaseExtentions.Set(PeriodSyncNTPProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase PeriodSyncNTPProp
        {
            get { return _object[PropertyType.PeriodSyncNTP]; }
        }

        public string NTPServer
        {
            // Same empty-string fallback as NTPServer2, so an unset primary server reads as an
            // empty string.
            get { return ObjectBaseExtentions.Get(NTPServerProp, string.Empty); }
            set { ObjectBaseExtentions.Set(NTPServerProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase NTPServerProp
        {
            get { return _object[PropertyType.NTPServer]; }
        }

        public int NTPTimezone
        {
            get { return ObjectBaseExtentions.Get(NTPTimezoneProp, 6); }
            set { ObjectBaseExtentions.Set(NTPTimezoneProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase NTPTimezoneProp
        {
            get { return _object[PropertyType.NTPTimezone]; }
        }

        public int NTPAccuracy
        {
            get { return ObjectBaseExtentions.Get(NTPAccuracyProp, 1); }
            set { ObjectBaseExtentions.Set(NTPAccuracyProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase NTPAccuracyProp
        {
            get { return _object[PropertyType.NTPAccuracy]; }
        }

        /// <summary>
        /// Every source priority below defaults to 0 when its property is absent, so unset sources
        /// tie with one another.
        /// </summary>
        public short ClockRadioPriority
        {
            // The (Int16) cast makes the fallback a short, so Get is inferred for short and its
            // result matches the property's type; a bare 0 would be an int and need a narrowing
            // conversion.
            get { return ObjectBaseExtentions.Get(ClockRadioPriorityProp, (Int16)0); }
            // The short value is passed to Set as is; no range is checked here, so negative
            // priorities are written unchanged.
            set { ObjectBaseExtentions.Set(ClockRadioPriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase ClockRadioPriorityProp
        {
            get { return _object[PropertyType.ClockRadioPriority]; }
        }

        public short PTPPriority
        {
            get { return ObjectBaseExtentions.Get(PTPPriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(PTPPriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase PTPPriorityProp
        {
            get { return _object[PropertyType.PTPPriority]; }
        }

        public short NTPPriority
        {
            get { return ObjectBaseExtentions.Get(NTPPriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(NTPPriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase NTPPriorityProp
        {
            get { return _object[PropertyType.NTPPriority]; }
        }

        /// <summary>
        /// This priority for the controller hot-reserve time source is kept on the controller
        /// object itself, separate from the hot-reserve configuration object.
        /// </summary>
        public short ControllersHotReservePriority
        {
            get { return ObjectBaseExtentions.Get(ControllersHotReservePriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(ControllersHotReservePriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase ControllersHotReservePriorityProp
        {
            get { return _object[PropertyType.ControllersHotReservePriority]; }
        }

        public short ConfiguratorPriority
        {
            get { return ObjectBaseExtentions.Get(ConfiguratorPriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(ConfiguratorPriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase ConfiguratorPriorityProp
        {
            get { return _object[PropertyType.ConfiguratorPriority]; }
        }

        public short CANPriority
        {
            get { return ObjectBaseExtentions.Get(CANPriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(CANPriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase CANPriorityProp
        {
            get { return _object[PropertyType.CANPriority]; }
        }

        public short WEBPriority
        {
            get { return ObjectBaseExtentions.Get(WEBPriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(WEBPriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase WEBPriorityProp
        {
            get { return _object[PropertyType.WEBPriority]; }
        }

        /// <summary>
        /// Channel priorities are eight separate pairs, one per ChannelNPriority type, with no
        /// indexed access; a ninth channel would need its own pair added here.
        /// </summary>
        public short Channel1Priority
        {
            get { return ObjectBaseExtentions.Get(Channel1PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel1PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel1PriorityProp
        {
            get { return _object[PropertyType.Channel1Priority]; }
        }

        public short Channel2Priority
        {
            get { return ObjectBaseExtentions.Get(Channel2PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel2PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel2PriorityProp
        {
            get { return _object[PropertyType.Channel2Priority]; }
        }

        public short Channel3Priority
        {
            get { return ObjectBaseExtentions.Get(Channel3PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel3PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel3PriorityProp
        {
            get { return _object[PropertyType.Channel3Priority]; }
        }

        public short Channel4Priority
        {
            get { return ObjectBaseExtentions.Get(Channel4PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel4PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel4PriorityProp
        {
            get { return _object[PropertyType.Channel4Priority]; }
        }

        public short Channel5Priority
        {
            get { return ObjectBaseExtentions.Get(Channel5PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel5PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel5PriorityProp
        {
            get { return _object[PropertyType.Channel5Priority]; }
        }

        public short Channel6Priority
        {
            get { return ObjectBaseExtentions.Get(Channel6PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel6PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel6PriorityProp
        {
            get { return _object[PropertyType.Channel6Priority]; }
        }

        public short Channel7Priority
        {
            get { return ObjectBaseExtentions.Get(Channel7PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel7PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel7PriorityProp
        {
            get { return _object[PropertyType.Channel7Priority]; }
        }

        public short Channel8Priority
        {
            get { return ObjectBaseExtentions.Get(Channel8PriorityProp, (Int16)0); }
            set { ObjectBaseExtentions.Set(Channel8PriorityProp, value); SetPropertiesChangedEvent(); }
        }

        public IPropertyBase Channel8PriorityProp
        {
            get { return _object[PropertyType.Channel8Priority]; }
        }

        /// <summary>
        /// Same raise pattern as in HotReserveConfig.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            // Every typed setter ends here, so it is the single place that decides how change
            // notices go out; the field is passed by ref for Raise to invoke.
            if (this.PropertiesChanged != null)
                EventArgExtensions.Raise(EventArgs.Empty, this, ref PropertiesChanged);
        }
    }
}
