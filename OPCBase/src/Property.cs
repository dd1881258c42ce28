using System;

namespace OPCBase
{
    /// <summary>
    /// Value of one property of an address-space node. A property made with an owner adds itself
    /// to the owner's properties.
    /// </summary>
    public class Property : IProperty
    {
        private readonly PropertyQuality _quality;
        private object _value;
        private IAddressSpaceInternals _internals;

        public Property(int id, IObject owner, IPropertyDefinition definition, object value, DateTime timestamp,
            QualityType quality, bool updated = false, SeasonType season = SeasonType.NA)
        {
            ID = id;
            Owner = owner;
            Definition = definition;
            _value = value;
            Timestamp = timestamp;
            _quality = new PropertyQuality(quality);
            Updated = updated;
            Season = season;
            owner?.AddProperty(this);
        }

        public int ID { get; private set; }

        public IPropertyDefinition Definition { get; private set; }

        public IObject Owner { get; private set; }

        public IQuality Quality
        {
            get { return _quality; }
        }

        public DateTime Timestamp { get; set; }

        public SeasonType Season { get; set; }

        /// <summary>
        /// Setting the value keeps the timestamp and quality, saves and notifies.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { Set(this, value, Timestamp, _quality.Value, true, true); }
        }

        public bool Updated { get; set; }

        public object Tag { get; set; }

        public event EventHandler<PropertyValueChangedArg> ValueChanged;

        public event EventHandler<PropertyValueQualityChangedArg> ValueQualityChanged;

        public event EventHandler<PropertyValueTimestampChangedArg> ValueTimestampChanged;

        public event EventHandler<PropertyChangedArg> Changed;

        public void Set(object sender, object Value, DateTime Timestamp, short Quality, bool Save, bool Notify)
        {
            Set(sender, Value, Timestamp, Season, Quality, Updated, Save, Notify);
        }

        public void Set(object sender, object Value, DateTime Timestamp, SeasonType Season, short Quality, bool Updated,
            bool Save, bool Notify)
        {
            object oldValue = _value;
            DateTime oldTimestamp = this.Timestamp;
            var oldQuality = new PropertyQuality(_quality.Value);

            _value = Value;
            this.Timestamp = Timestamp;
            this.Season = Season;
            this.Updated = Updated;
            _quality.SilentSet((QualityType)Quality);

            if (Save)
                _internals?.SaveChanges(this);

            if (!Notify)
                return;
            if (!Equals(oldValue, Value))
                ValueChanged?.Invoke(sender, new PropertyValueChangedArg(this, oldValue));
            if (oldQuality.Value != Quality)
                ValueQualityChanged?.Invoke(sender, new PropertyValueQualityChangedArg(this, oldQuality));
            if (oldTimestamp != Timestamp)
                ValueTimestampChanged?.Invoke(sender, new PropertyValueTimestampChangedArg(this, oldTimestamp));
            Changed?.Invoke(sender, new PropertyChangedArg(this, oldValue, oldTimestamp, oldQuality.Value));
        }

        public void SetInternals(IAddressSpaceInternals internals)
        {
            _internals = internals;
        }

        public override string ToString()
        {
            return Definition == null ? Convert.ToString(_value) : Definition.Name + " = " + Convert.ToString(_value);
        }
    }
}
