using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using EventExtension = Thread.Utils.EventArgExtensions;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// One data point: value, timestamp and quality, all guarded by _sync. Every write happens
    /// under the write lock, and every event is raised only after that lock is released.
    /// </summary>
    public class Property : IProperty, IPropertyBase, IPropertyBaseEvents, IPropertyInternals, INotifyPropertyChanged
    {
        #region " field "

        /// <summary>
        /// An object that provide asynchronous, cross-thread access to this object.
        /// </summary>
        private ISynchronizable _sync;
        private const string ValuePropertyName = "Value";
        private const string ValueIndexPropertyName = "OPCValueIndex";
        private const string EnumValuePropertyName = "OPCEnumValue";

        /// <summary>
        /// These back the explicit IProperty events. Handlers are added and removed under the write
        /// lock and raised only from ChangeNotify, each one only when its own field differs.
        /// </summary>
        private EventHandler<PropertyValueChangedArg> _valueChangedOld;
        private EventHandler<PropertyValueTimestampChangedArg> _timestampChangedOld;
        private EventHandler<PropertyQualityChangedArg> _qualityChangedOld;
        private EventHandler<PropertyChangedArg> _changedOld;

        private const string ValueDescriptionPropertyName = "ValueDescription";
        private const string ValueUnitPropertyName = "ValueUnit";
        private const string TimestampPropertyName = "Timestamp";
        private const string QualityPropertyName = "Quality";
        /// <summary>
        /// The unique identifier of an object in the address space.
        /// </summary>
        private int _id;

        /// <summary>
        /// The handle (used for internal purposes) for an object in the address space.
        /// </summary>
        private readonly int _handle;

        /// <summary>
        /// Parent object.
        /// </summary>
        private IObjectBase _owner;

        /// <summary>
        /// Class containing information about parameter.
        /// </summary>
        private readonly IPropertyDefinition _definition;

        /// <summary>
        /// Parameter value.
        /// </summary>
        private object _value;

        /// <summary>
        /// Time stamp of the value of parameter.
        /// </summary>
        private DateTime _timestamp;

        /// <summary>
        /// Quality of the value of the parameter.
        /// </summary>
        private Quality _quality;

        /// <summary>
        /// Gets or sets the address space internals.
        /// </summary>
        /// <remarks>
        /// This property should be set only by the address space,
        /// manipulation of which requires access.
        /// </remarks>
        /// <value>
        /// The address space internals.
        /// </value>
        private IAddressSpaceInternals _addressSpaceInternals;

        /// <summary>
        /// Ranges for property
        /// </summary>
        private IEnumerable<IValueRange> _ranges;

        #endregion
        
        #region " constructor "

        /// <summary>
        /// The value starts as the definition's default, the quality as Initial and the timestamp
        /// as the current UTC time. No lock is taken and no event is raised here.
        /// </summary>
        public Property(ISynchronizable sync, int id, int handle, IPropertyDefinition definition, Source source=Source.Internal)
        {
            _sync = sync;
            _id = id;
            _handle = handle;
            _definition = definition;
            _value = _definition.DefaultValue;
            _timestamp = DateTime.UtcNow;
            _quality = Quality.Initial;
        }

        private void NotifyValueChangedOld(object oldValue)
        {
            if (_valueChangedOld != null)
                EventExtension.Raise(new PropertyValueChangedArg(this, oldValue, false), this, ref _valueChangedOld);
        }

        private void NotifyTimestampChangedOld(DateTime oldTimestamp)
        {
            if (_timestampChangedOld != null)
                EventExtension.Raise(new PropertyValueTimestampChangedArg(this, oldTimestamp, false), this, ref _timestampChangedOld);
        }

        private void NotifyQualityChangedOld(Quality oldQuality)
        {
            if (_qualityChangedOld != null)
                EventExtension.Raise(new PropertyQualityChangedArg(this, oldQuality, false), this, ref _qualityChangedOld);
        }



        #endregion

        #region " IProperty implementation "

        #region " interface "

        /// <summary>
        /// Gets or sets the unique identifier value of an object in the address space.
        /// </summary>
        /// <value>
        /// The unique identifier value of an object in the address space.
        /// </value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int IProperty.Id
        {
            get { return Id; }
            set { SetId(value); }
        }

        /// <summary>
        /// Gets or sets the address space object, which is the owner of the current object.
        /// </summary>
        /// <value>
        /// The owner address space object of the current object.
        /// </value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IObject IProperty.Owner
        {
            // Returns null when the owner is not an IObject. The setter throws, so the owner can
            // be changed only through SetOwner.
            get { return Owner as IObject; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the address space object definition of  the current object.
        /// </summary>
        /// <value>
        /// The address space object definition of the current object.
        /// </value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IPropertyDefinition IProperty.Definition => Definition;

        bool IProperty.Dirty
        {
            get { return Dirty; }
            set { Dirty = value; }
        }

        /// <summary>
        /// Whether object is hidden in OPC
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool Hidden { get; set; }

        /// <summary>
        /// Value of the parameter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        object IProperty.Value
        {
            get { return Value; }
            set { Value = value; }
        }

        /// <summary>
        /// Reads through Value, which substitutes the definition default for a stored null. So this
        /// is true only when both the stored value and the default are null.
        /// </summary>
        bool IProperty.IsValueNull
        {
            get
            {
                return Value == null;
            }
        }

        /// <summary>
        /// Timestamp of the parameter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime IProperty.Timestamp
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }

        /// <summary>
        /// Quality of the parameter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Quality IProperty.Quality
        {
            get { return Quality; }
            set { Quality = value; }
        }

        /// <summary>
        /// Enum definition.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        OPCBase.IEnumDefinition IProperty.ValueEnum
        {
            get { return _definition.ValueEnum; }
            set { throw new NotSupportedException(); }
        }

        public int OPCEnumValue
        {
            get { return ((IPropertyBase)this).GetOPCEnumValue(); }
            set { this.SetOPCEnumValue(value); }
        }

        public int OPCValueIndex
        {
            get { return this.GetOPCValueIndex(); }
            set { this.SetOPCValueIndex(value); }
        }

        public string ValueDescription
        {
            get { return ((IPropertyBase)this).GetValueDescription(); }
            set { ((IPropertyBase)this).SetValueDescription(value); }
        }

        /// <summary>
        /// The unit is appended only when the description parses as a double (current culture). For
        /// example, "12.5" with unit "kV" gives "12.5 kV". A non-numeric description is returned
        /// unchanged.
        /// </summary>
        public string ValueUnit
        {
            get
            {
                double dValue;
                var sValue = ((IPropertyBase)this).GetValueDescription();
                return double.TryParse(sValue, out dValue) ?
                    string.Format("{0} {1}", sValue, Definition.Unit == null ? string.Empty : Definition.Unit.Name) :
                    sValue;
            }
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        /// <summary>
        /// Save in this handler stored changes.
        /// </summary>
        void IProperty.SaveChanges()
        {
        }

        /// <summary>
        /// Raised when value is changed
        /// </summary>
        event EventHandler<PropertyValueChangedArg> IProperty.ValueChanged
        {
            add
            {
                using (new WriteSync(_sync))
                    _valueChangedOld += value;
            }
            remove
            {
                using (new WriteSync(_sync))
                    _valueChangedOld -= value;
            }
        }

        event EventHandler<PropertyValueTimestampChangedArg> IProperty.TimestampChanged
        {
            add
            {
                using (new WriteSync(_sync))
                    _timestampChangedOld += value;
            }
            remove
            {
                using (new WriteSync(_sync))
                    _timestampChangedOld -= value;
            }
        }

        event EventHandler<PropertyQualityChangedArg> IProperty.QualityChanged
        {
            add
            {
                using (new WriteSync(_sync))
                    _qualityChangedOld += value;
            }
            remove
            {
                using (new WriteSync(_sync))
                    _qualityChangedOld -= value;
            }
        }

        /// <summary>
        /// Carries only the old value, timestamp and quality. It passes true where the single-field
        /// events pass false.
        /// </summary>
        private void NotifyChangedOld(object oldValue, DateTime oldTimestamp, Quality oldQuality)
        {
            if (_changedOld != null)
                EventExtension.Raise(new PropertyChangedArg(this, oldValue, oldTimestamp, oldQuality, true), this, ref _changedOld);
        }

        event EventHandler<PropertyChangedArg> IProperty.Changed
        {
            add
            {
                using (new WriteSync(_sync))
                    _changedOld += value;
            }
            remove
            {
                using (new WriteSync(_sync))
                    _changedOld -= value;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Set value of the parameter.
        /// </summary>
        /// <param name="value">New value.</param>
        /// <param name="timestamp">New value time stamp.</param>
        /// <param name="quality">New value quality.</param>
        /// <seealso cref="Grid.IProperty.Value"/>
        /// <seealso cref="Grid.IProperty.Timestamp"/>
        /// <seealso cref="Grid.IProperty.Quality"/>
        public void Set(object value, DateTime? timestamp=null, Quality quality=Quality.Good)
        {
            // With a null timestamp the current one is kept. Quality defaults to GoodNoData, so a
            // call without a quality overwrites whatever quality was set before.
            Set(this, value, timestamp, quality, save: true, notify: true);
        }

        /// <summary>
        /// Set value of the parameter.
        /// </summary>
        /// <param name="source">Source of incident.</param>
        /// <param name="value">New value.</param>
        /// <param name="timestamp">New value time stamp.</param>
        /// <param name="quality">New value quality.</param>
        /// <seealso cref="Grid.IProperty.Value"/>
        /// <seealso cref="Grid.IProperty.Timestamp"/>
        /// <seealso cref="Grid.IProperty.Quality"/>
        public void Set(object source, object value, DateTime? timestamp = null, Quality quality = Quality.Good)
        {
            Set(source, value, timestamp, quality, save: true, notify: true);
        }

        void IPropertyInternals.Set(object value, DateTime? timestamp, Quality quality)
        {
            // Notifies with save false, so ProcessPropertyChanges is skipped and
            // NotifyPropertyChanged receives save false.
            Set(this, value, timestamp, quality, save: false, notify: true);
        }

        /// <summary>
        /// While this is null, changes reach neither ProcessPropertyChanges nor
        /// NotifyPropertyChanged.
        /// </summary>
        public void SetAddressSpaceInternals(IAddressSpaceInternals internals)
        {
            try
            {
                _sync.SafeBeginWrite();
                _addressSpaceInternals = internals;
            }
            finally
            {
                _sync.SafeEndWrite();
            }
        }

        /// <summary>
        /// Sets the unique identifier value of an object in the address space. Method that does not write to the address the storage space and does not send this information to OPC.
        /// </summary>
        /// <param name="newId">
        /// New unique identifier value of an object in the address space.
        /// </param>
        public void SetId(int newId)
        {
            // An equal id does nothing. The event argument is built under the lock, but IdChanged
            // is raised after the lock is released.
            PropertyBaseIdChangedEventArg idChanged = null;
            try
            {
                _sync.SafeBeginWrite();
                if (_id != newId)
                {
                    int oldId = _id;
                    _id = newId;
                    if (IdChanged != null)
                        idChanged = new PropertyBaseIdChangedEventArg(this, oldId, newId);
                }
            }
            finally
            {
                _sync.SafeEndWrite();
            }
            if (idChanged != null)
                EventExtension.Raise(idChanged, this, ref IdChanged);
        }

        /// <summary>
        /// Sets the address space object, which is the owner of the current object. Method that does not write to the address the storage space and does not send this information to OPC.
        /// </summary>
        /// <value>
        /// The owner address space object of the current object. 
        /// </value>
        public void SetOwner(IObjectBase owner)
        {
            try
            {
                _sync.SafeBeginWrite();
                _owner = owner;
            }
            finally
            {
                _sync.SafeEndWrite();
            }
        }

        /// <summary>
        /// Установка параметр без (уведомления об измнении и записи).
        /// </summary>
        /// <param name="value">Значение параметра.</param>
        /// <param name="timestamp">OPC метка времени для параметра.</param>
        /// <param name="quality">OPC качество параметра.</param>
        /// <seealso cref="Grid.IProperty.Value"/>
        /// <seealso cref="Grid.IProperty.Timestamp"/>
        /// <seealso cref="Grid.IProperty.Quality"/>
        public void SetSilent(object value, DateTime? timestamp = null, Quality quality = Quality.Good)
        {
            // Neither saves nor raises the change events. When something differs, PropertyChanged
            // is still raised for the field names, because Set raises those before it checks
            // notify.
            Set(this, value, timestamp, quality, save: false, notify: false);
        }

        /// <summary>
        /// The swap itself takes no lock, so it must happen before other threads use the property.
        /// </summary>
        public void SetSync(ISynchronizable sync)
        {
            _sync = sync;
        }

        public override string ToString()
        {
            // base.ToString() yields the full type name, for example "Grid.Property: Voltage".
            return string.Format("{0}: {1}", base.ToString(), Definition.Name);
        }

        /// <summary>
        /// Set only the value of the parameter, keeping its time stamp and quality.
        /// </summary>
        /// <param name="value">New value.</param>
        public void SetOnlyValue(object value)
        {
            // Keeps timestamp and quality, does not consult CanChanged, and does not reset quality
            // to GoodNoData, all unlike the Value setter. Old and new timestamp and quality are
            // reported as equal, so only value handlers fire among the per-field ones.
            object oldValue, newValue = null;
            DateTime timestamp;
            Quality quality;
            try
            {
                _sync.SafeBeginWrite();
                // Returning here still runs the finally block, so the lock is released and no
                // event is raised.
                if (!SetValue(value, out newValue))
                    return;
                oldValue = _value;
                _value = newValue;
                timestamp = _timestamp;
                quality = _quality;
            }
            finally
            {
                _sync.SafeEndWrite();
            }
            ChangeNotify(ValuePropertyName);
            ChangeNotify(ValueIndexPropertyName);
            ChangeNotify(EnumValuePropertyName);
            ChangeNotify(ValueDescriptionPropertyName);
            ChangeNotify(ValueUnitPropertyName);
            ChangeNotify(this, oldValue, newValue, timestamp, timestamp, quality, quality, save: true);
        }

        #region " private member "

        protected void ChangeNotify(string propertyName)
        {
            if (PropertyChanged == null)
                return;
            EventExtension.Raise(new PropertyChangedEventArgs(propertyName), this, ref PropertyChanged);
        }

        /// <summary>
        /// The order is storage (only when save is set), then the per-field events, the combined
        /// events, Changed, and finally NotifyPropertyChanged. NotifyPropertyChanged runs even when
        /// save is false.
        /// </summary>
        private void ChangeNotify(object source, object oldValue, object newValue, DateTime oldTimestamp, DateTime newTimestamp, Quality oldQuality, Quality newQuality, bool save)
        {
            if (save && _addressSpaceInternals != null)
                _addressSpaceInternals.ProcessPropertyChanges(this, newValue, newTimestamp, newQuality);
            // This is a reference comparison on object. Two separately boxed 5s count as
            // different. The Timestamp and Quality setters pass the same reference twice, so they
            // never fire the value event.
            if(_valueChangedOld!=null && oldValue!=newValue)
                NotifyValueChangedOld(oldValue);
            if(_timestampChangedOld!=null && oldTimestamp!=newTimestamp)
                    NotifyTimestampChangedOld(oldTimestamp);
            if(_qualityChangedOld!=null && oldQuality!=newQuality)
                    NotifyQualityChangedOld(oldQuality);
            if(_changedOld!=null)
                    NotifyChangedOld(oldValue, oldTimestamp, oldQuality);
            // Changed is raised with the caller's source as sender, while every other event uses
            // this.
            if (Changed != null)
                EventExtension.Raise(new PropertyBaseChangedEventArg(this, oldValue, newValue, oldTimestamp, newTimestamp, oldQuality, newQuality, save), source, ref Changed);
            // отправка в OPC
            if (_addressSpaceInternals != null)
                _addressSpaceInternals.NotifyPropertyChanged(source, this, oldValue, newValue, oldTimestamp, newTimestamp, oldQuality, newQuality, save);
        }
        #endregion
        #region " private "

        /// <summary>
        /// Here notify comes before save. Callers pass both by name, so the mismatch with the call
        /// sites' order is harmless only while they stay named.
        /// </summary>
        private void Set(object source, object value, DateTime? timestamp, Quality quality, bool notify, bool save)
        {
            bool changed = false;
            object oldValue, newValue = null;
            DateTime oldTimestamp, newTimestamp;
            Quality oldQuality, newQuality;
            try
            {
                _sync.SafeBeginWrite();
                oldTimestamp = _timestamp;
                oldValue = _value;
                oldQuality = _quality;
                // The value is replaced only when SetValue reports a difference, and the timestamp
                // only when one is given. Quality is always replaced. A repeat of an identical
                // value, timestamp and quality raises nothing.
                changed = SetValue(value, out newValue);
                if (changed)
                    _value = newValue;
                if (timestamp != null)
                {
                    // Once changed is true the comparison is skipped, but the assignment below
                    // still runs.
                    changed = changed || _timestamp != timestamp.Value;
                    _timestamp = timestamp.Value;
                    newTimestamp = _timestamp;
                }
                else
                {
                    newTimestamp = _timestamp;
                }
                changed = changed || _quality != quality;
                _quality = quality;
                newQuality = _quality;
            }
            finally
            {
                _sync.SafeEndWrite();
            }

            if (!changed)
                return;
            // All seven names are raised whichever field actually differed, for example when only
            // the quality changed.
            ChangeNotify(ValuePropertyName);
            ChangeNotify(ValueIndexPropertyName);
            ChangeNotify(EnumValuePropertyName);
            ChangeNotify(ValueDescriptionPropertyName);
            ChangeNotify(ValueUnitPropertyName);

            ChangeNotify(QualityPropertyName);
            ChangeNotify(TimestampPropertyName);
            // With notify false, processing ends after the PropertyChanged events.
            if (notify)
                ChangeNotify(source, oldValue, newValue, oldTimestamp, newTimestamp, oldQuality, newQuality, save);
        }

        /// <summary>
        /// Normalises against the definition but does not store; the caller decides. A null always
        /// counts as a change, even over a stored null, so setting null twice marks Dirty and
        /// notifies twice. Dirty is set here but never cleared.
        /// </summary>
        private bool SetValue(object value, out object newValue)
        {
            if (value == null)
                newValue = null;
            else
                newValue = value.NormalizeValue(_definition);
            bool dirty = newValue == null || !newValue.ValueEquals(_value);
            if (dirty)
                Dirty = true;
            return dirty;
        }
        #endregion

        #region " public "

        /// <summary>
        /// Unique identifier of the object in the address space.
        /// </summary>
        /// <seealso cref="Grid.IObject2.Id"/>
        public int Id => _id;

        /// <summary>
        /// OPC object.
        /// </summary>
        /// <seealso cref="OPCBase.IProperty"/>
        public OPCBase.IProperty OpcProperty { get; set; }

        /// <summary>
        /// Parameter handle used in OPC.
        /// </summary>
        /// <value>
        /// The handle used in OPC.
        /// </value>
        public int Handle => _handle;

        /// <summary>
        /// Parent object.
        /// </summary>
        /// <seealso cref="Grid.IObject2"/>
        public virtual IObjectBase Owner => _owner;

        /// <summary>
        /// Class containing information about parameter.
        /// </summary>
        /// <seealso cref="Grid.IPropertyDefinition"/>
        public IPropertyDefinition Definition => _definition;

        /// <summary>
        /// Object has changed.
        /// </summary>
        public bool Dirty { get; set; }

        /// <summary>
        /// Value of the parameter.
        /// </summary>
        public virtual object Value
        {
            // A stored null reads as the definition default. Use Assigned to tell the two apart.
            get
            {
                try
                {
                    _sync.SafeBeginRead();
                    return _value == null ? _definition.DefaultValue : _value;
                }
                finally
                {
                    _sync.SafeEndRead();
                }
            }
            // The order is normalise and compare, then let CanChanged veto, then store. The veto
            // handlers run while the write lock is held. If ea.CanChanged is false, nothing is
            // stored and no event is raised. The timestamp is left unchanged.
            set
            {
                bool changed = false;
                object oldValue, newValue = null;
                DateTime oldTimestamp;
                Quality oldQuality;

                try
                {
                    _sync.SafeBeginWrite();
                    changed = SetValue(value, out newValue);
                    if (changed && CanChanged != null)
                    {
                        var ea = new PropertyBaseCanChangedEventArg(this, _value, newValue, _timestamp, _timestamp, _quality, Quality, true);
                        EventExtension.Raise(ea, this, ref CanChanged);
                        if (!ea.CanChanged)
                            return;
                    }

                    if (!changed)
                        return;
                    // This goes through the Quality setter, not the field, so a differing quality
                    // is notified by that setter before the value notifications below.
                    Quality = Quality.Good;
                    oldValue = _value;
                    _value = newValue;
                    oldTimestamp = _timestamp;
                    oldQuality = _quality;
                }
                finally
                {
                    _sync.SafeEndWrite();
                }
                ChangeNotify(ValuePropertyName);
                ChangeNotify(ValueIndexPropertyName);
                ChangeNotify(EnumValuePropertyName);
                ChangeNotify(ValueDescriptionPropertyName);
                ChangeNotify(ValueUnitPropertyName);
                ChangeNotify(this, oldValue, newValue, oldTimestamp, oldTimestamp, oldQuality, Quality, save: true);
            }
        }

        /// <summary>
        /// Value is assigned. 
        /// </summary>
        public bool Assigned
        {
            // True only for a stored non-null value. The default that Value substitutes does not
            // count.
            get
            {
                try
                {
                    _sync.SafeBeginRead();
                    return _value != null;
                }
                finally
                {
                    _sync.SafeEndRead();
                }
            }
        }

        /// <summary>
        /// Timestamp of the parameter.
        /// </summary>
        public virtual DateTime Timestamp
        {
            get
            {
                try
                {
                    _sync.SafeBeginRead();
                    return _timestamp;
                }
                finally
                {
                    _sync.SafeEndRead();
                }
            }
            // An equal timestamp does nothing. Otherwise the change is saved and notified with the
            // current value and quality. Dirty is not touched.
            set
            {
                DateTime oldTimestamp;
                object currentValue;
                Quality quality;
                try
                {
                    _sync.SafeBeginWrite();
                    if (_timestamp == value)
                        return;
                    oldTimestamp = _timestamp;
                    _timestamp = value;
                    currentValue = _value;
                    quality = _quality;
                }
                finally
                {
                    _sync.SafeEndWrite();
                }
                ChangeNotify(TimestampPropertyName);
                ChangeNotify(this, currentValue, currentValue, oldTimestamp, value, quality, quality, true);
            }
        }

        /// <summary>
        /// Quality of the parameter.
        /// </summary>
        public virtual Quality Quality
        {
            get
            {
                try
                {
                    _sync.SafeBeginRead();
                    return _quality;
                }
                finally
                {
                    _sync.SafeEndRead();
                }
            }
            // An equal quality does nothing. Otherwise the change is saved and notified with the
            // current value and timestamp. Dirty and the timestamp are not touched.
            set
            {
                DateTime oldTimestamp;
                object currentValue;
                Quality oldQuality;
                try
                {
                    _sync.SafeBeginWrite();
                    if (_quality == value)
                        return;
                    oldTimestamp = _timestamp;
                    oldQuality = _quality;
                    _quality = value;
                    currentValue = _value;
                }
                finally
                {
                    _sync.SafeEndWrite();
                }
                ChangeNotify(QualityPropertyName);
                ChangeNotify(this, currentValue, currentValue, oldTimestamp, oldTimestamp, oldQuality, value, true);
            }
        }

        /// <summary>
        /// Value ranges
        /// </summary>
        /// <value>
        /// The ranges.
        /// </value>
        public IEnumerable<IValueRange> Ranges
        {
            // A null override falls back to the definition's ranges, so assigning null restores
            // that fallback.
            get
            {
                return _ranges ?? Definition.Ranges;
            }
            // The setter takes no lock. It notifies with save false, so storage is skipped, but
            // NotifyPropertyChanged still runs, with equal old and new fields.
            set
            {
                _ranges = value;
                if (RangesChanged != null)
                    EventExtension.Raise(EventArgs.Empty, this, ref RangesChanged);
                ChangeNotify(this, Value, Value, Timestamp, Timestamp, Quality, Quality, false);
            }
        }

        /// <summary>
        /// Object can be changed.
        /// </summary>
        public event EventHandler<PropertyBaseCanChangedEventArg> CanChanged;

        /// <summary>
        /// Object has been changed. 
        /// </summary>
        public event EventHandler<PropertyBaseChangedEventArg> Changed;

        /// <summary>
        /// Event occurs when id changes
        /// </summary>
        public event EventHandler<PropertyBaseIdChangedEventArg> IdChanged;


        /// <summary>
        /// Event occurs when property is changed.
        /// </summary>
        /// <remarks>
        /// For INotifyPropertyChanged interface
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when ranges are changed
        /// </summary>
        public event EventHandler RangesChanged;
        #endregion

    }
}
