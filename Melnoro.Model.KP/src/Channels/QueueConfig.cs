using Grid;

namespace Melnoro.Model.KP.Channels
{
  /// <summary>
  /// Queue service data config
  /// </summary>
  public class QueueConfig
  {
    public QueueConfig( IObjectBase channel )
    {
      // Properties are read from the channel object on every access, so the values always reflect
      // what is stored there.
      Properties = new QueueConfigProperties(channel);
    }

    /// <summary>
    /// Data collection from internal control loop allocation of control tasks
    /// </summary>
    public bool BuiltInTS
    {
      // Every queue option reads true when unset, so a new channel collects all data kinds until
      // they are turned off.
      get { return Properties.BuiltInTS.Get( true ); }
      set { Properties.BuiltInTS.Set( value ); }
    }

    /// <summary>
    /// Data collection from subsystems individual task configuration
    /// </summary>
    public bool CommProfile
    {
      get { return Properties.CommProfile.Get( true ); }
      set { Properties.CommProfile.Set( value ); }
    }

    /// <summary>
    /// Data collection from subsystems individual task configuration
    /// </summary>
    public bool TechProfile
    {
      get { return Properties.TechProfile.Get( true ); }
      set { Properties.TechProfile.Set( value ); }
    }

    /// <summary>
    /// Receive data from service auxiliary parameters
    /// </summary>
    public bool AuxData
    {
      get { return Properties.AuxData.Get( true ); }
      set { Properties.AuxData.Set( value ); }
    }

    /// <summary>
    /// Collection of logs
    /// </summary>
    public bool EventLog
    {
      get { return Properties.EventLog.Get( true ); }
      set { Properties.EventLog.Set( value ); }
    }

    /// <summary>
    /// Archive day data
    /// </summary>
    public bool DayData
    {
      get { return Properties.DayData.Get( true ); }
      set { Properties.DayData.Set( value ); }
    }

    /// <summary>
    /// Archive month data
    /// </summary>
    public bool MonthData
    {
      get { return Properties.MonthData.Get( true ); }
      set { Properties.MonthData.Set( value ); }
    }

    /// <summary>
    /// IsTD Parameters
    /// </summary>
    public bool IUParams
    {
      get { return Properties.IUParams.Get( true ); }
      set { Properties.IUParams.Set( value ); }
    }

    /// <summary>
    /// Collect diagnostic data of equipment from hardware cards HARD
    /// </summary>
    public bool ControlDb
    {
      get { return Properties.ControlDb.Get( true ); }
      set { Properties.ControlDb.Set( value ); }
    }

    /// <summary>
    /// Exposes the raw properties, for example to bind them or check whether a value is set.
    /// </summary>
    public QueueConfigProperties Properties { get; private set; }
  }

    /// <summary>
    /// Properties for <see cref="QueueConfig"/>
    /// </summary>
    public class QueueConfigProperties
    {
        private readonly IObjectBase _channel;

        public QueueConfigProperties(IObjectBase channel)
        {
            _channel = channel;
        }

        /// <summary>
        /// Data collection from internal control loop allocation of control tasks
        /// </summary>
        public IPropertyBase BuiltInTS
        {
            get { return _channel[PropertyType.PROP_TS_BUILT_IN_TS]; }
        }

        /// <summary>
        /// Data collection from subsystems individual task configuration
        /// </summary>
        public IPropertyBase CommProfile
        {
            get { return _channel[PropertyType.ts_comm_profile]; }
        }

        /// <summary>
        /// Data collection from subsystems individual task configuration
        /// </summary>
        public IPropertyBase TechProfile
        {
            get { return _channel[PropertyType.ts_tech_profile]; }
        }

        /// <summary>
        /// Receive data from service auxiliary parameters
        /// </summary>
        public IPropertyBase AuxData
        {
            get { return _channel[PropertyType.PROP_TS_AUX_DATA]; }
        }

        /// <summary>
        /// Collection of logs
        /// </summary>
        public IPropertyBase EventLog
        {
            get { return _channel[PropertyType.ts_event_log]; }
        }

        /// <summary>
        /// Archive day data
        /// </summary>
        public IPropertyBase DayData
        {
            get { return _channel[PropertyType.ts_day_data]; }
        }

        /// <summary>
        /// Archive month data
        /// </summary>
        public IPropertyBase MonthData
        {
            get { return _channel[PropertyType.ts_month_data]; }
        }

        /// <summary>
        /// IsTD Parameters
        /// </summary>
        public IPropertyBase IUParams
        {
            get { return _channel[PropertyType.PROP_TS_IU_PARAMS]; }
        }

        /// <summary>
        /// Collect diagnostic data of equipment from hardware cards HARD
        /// </summary>
        public IPropertyBase ControlDb
        {
            // This option is stored under PropertyType.phantom, not under a key of its own.
            get { return _channel[PropertyType.phantom]; }
        }

    }
}
