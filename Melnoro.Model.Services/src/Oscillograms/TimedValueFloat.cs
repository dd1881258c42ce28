namespace Melnoro.Model.Services.Oscillograms
{
    /// <summary>
    /// An analog value at an offset in microseconds from the start of the recording.
    /// </summary>
    public class TimedValueFloat
    {
        public TimedValueFloat(uint deltaMicroseconds, float value)
        {
            DeltaMicroseconds = deltaMicroseconds;
            Value = value;
        }

        /// <summary>
        /// Местное время — отстраненность по отношению к времени начала записей в микросекундах.
        /// </summary>
        public uint DeltaMicroseconds { get; set; }
        public float Value { get; set; }

        /// <summary>
        /// One microsecond is ten ticks, so 1500 µs adds 15000 ticks.
        /// </summary>
        public System.DateTime GetTime(System.DateTime TimeStart)
        {
            return TimeStart.AddTicks(DeltaMicroseconds * 10L);
        }
    }
}
