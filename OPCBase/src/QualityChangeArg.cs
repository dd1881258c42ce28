using System;

namespace OPCBase
{
    /// <summary>
    /// The old code is captured when the change is raised. The new one is read live.
    /// </summary>
    public class QualityChangeArg : EventArgs
    {
        public QualityChangeArg(IQuality quality, short oldValue)
        {
            Quality = quality;
            OldValue = oldValue;
        }

        public IQuality Quality { get; private set; }

        public short OldValue { get; private set; }

        public short NewValue
        {
            get { return Quality.Value; }
        }
    }
}
