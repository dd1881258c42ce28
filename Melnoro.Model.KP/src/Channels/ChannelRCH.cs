/*
 * Wraps a channel object and exposes its settings as typed accessors over the object's property
 * table, each keyed by a PropertyType. Most accessors hand back the property object itself rather
 * than its value. SmartSyncRCH reads a plain boolean that defaults to false when unset. The
 * Baudrate and Parity setters pass the incoming property to SetProp on the property their getter
 * returns, instead of assigning into Object.
 */
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP.Channels
{
    public class ChannelRCH : ChannelSimple
    {        
        internal ChannelRCH(Controller controller, AgentDevice agent, IObjectBase channel)
            : base(controller, agent, channel)
        {
        }

        public bool SmartSyncRCH
        {
            get { return Object.Get(PropertyType.PROP_SmartSyncProperty, false); }
            set { Object.Set(PropertyType.PROP_SmartSyncProperty, value); }
        }

        public IPropertyBase SyncDifference => Object[PropertyType.PROP_TimeCorrector];

        /// <summary>
        /// Fetched through GetParameter, unlike SyncPeriod below, which reads the same key straight
        /// from Object.
        /// </summary>
        public Parameter SyncPeriodParam => GetParameter(PropertyType.PROP_TimeSyncCycles);        

        public IPropertyBase SyncPeriod => Object[PropertyType.PROP_TimeSyncCycles];

        public IPropertyBase TimeZone => Object[PropertyType.TimeZone];

        public IPropertyBase InitialZoneLong => Object[PropertyType.PROP_SA_TransportType];

        public IPropertyBase InitialZoneShort => Object[PropertyType.PROP_AbstractInitialZoneModifier];

        public IPropertyBase SameSequence => Object[PropertyType.PROP_SA_UserType];

        public IPropertyBase Baudrate
        {
            get { return Object[PropertyType.PROP_KP2_BPS]; }
            set { Baudrate.SetProp(value); }
        }
        
        public IPropertyBase Parity
        {
            get { return Object[PropertyType.PROP_ModbusMaster_ParityType]; }
            set { Parity.SetProp(value); }
        }
    }
}
