using System;

namespace OPCBase
{
    /// <summary>
    /// Raised once per Set: the old value, timestamp and quality code are captured, the new ones
    /// are read live from the property.
    /// </summary>
    public class PropertyChangedArg : EventArgs
    {
        public PropertyChangedArg(IProperty property, object oldValue, DateTime oldTimestamp, short oldQuality)
        {
            Property = property;
            OldValue = oldValue;
            OldTimestamp = oldTimestamp;
            OldQuality = oldQuality;
        }

        public IProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public DateTime OldTimestamp { get; private set; }

        public short OldQuality { get; private set; }

        public object NewValue
        {
            get { return Property.Value; }
        }
    }
}
