/*
 * Event arguments for property changes, in three layers. The base class carries only the property.
 * A subclass adds old and new value, timestamp and quality, plus a save flag. A further subclass
 * adds a settable flag that handlers can use to answer back. New values are stored at construction
 * rather than read from the property, so they stay fixed if the property changes later.
 */
using System;

namespace Grid
{
    public class PropertyBaseEventArg : EventArgs
    {
        /// <summary>
        /// Свойсто, у которого произошло изменение.
        /// </summary>
        public IPropertyBase Property { get; private set; }

        public PropertyBaseEventArg(IPropertyBase property)
        {
            Property = property;
        }
    }

    public class PropertyBaseCanChangedEventArg : PropertyBaseChangedEventArg
    {
        public PropertyBaseCanChangedEventArg(IPropertyBase property, object oldValue, object newValue, DateTime oldTimestamp, DateTime newTimestamp, Quality oldQuality, Quality newQuality, bool needSave)
            : base(property, oldValue, newValue, oldTimestamp, newTimestamp, oldQuality, newQuality, needSave)
        {
            // Starts true, and because it is publicly settable, a handler can clear it for the
            // raiser to read back afterwards.
            CanChanged = true;
        }

        public bool CanChanged { get; set; }
    }

    public class PropertyBaseChangedEventArg : PropertyBaseEventArg
    {
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
        public DateTime OldTimestamp { get; private set; }
        public DateTime NewTimestamp { get; private set; }
        public Quality OldQuality { get; private set; }
        public Quality NewQuality { get; private set; }
        public bool NeedSave { get; }

        /// <summary>
        /// Computed on each read by calling ValueEquals on the stored NewValue, so it ignores the
        /// property's current value.
        /// </summary>
        public bool ValueChanged { get { return !NewValue.ValueEquals(OldValue); } }

        public PropertyBaseChangedEventArg(IPropertyBase property, object oldValue, object newValue, DateTime oldTimestamp, DateTime newTimestamp, Quality oldQuality, Quality newQuality, bool needSave)
            : base(property)
        {
            OldValue = oldValue;
            NewValue = newValue;
            OldTimestamp = oldTimestamp;
            NewTimestamp = newTimestamp;
            OldQuality = oldQuality;
            NewQuality = newQuality;
            NeedSave = needSave;
        }
    }
}
