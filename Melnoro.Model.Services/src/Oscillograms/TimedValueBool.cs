namespace Melnoro.Model.Services.Oscillograms
{
    /// <summary>
    /// реализует структуру для одного изменения какого-то дискретного сигнала в какой-то момент времени какого-то числа
    /// </summary>
    public class TimedValueBool
    {
        /// <summary>
        /// Keeps the offset in microseconds from the start of the recording together with the new
        /// state.
        /// </summary>
        public TimedValueBool(uint deltaMicroseconds, bool value)
        {
            DeltaMicroseconds = deltaMicroseconds;
            Value = value;
        }

        /// <summary>
        /// Местное время — отстраненность по отношению к времени начала записей в микросекундах.
        /// </summary>
        public uint DeltaMicroseconds { get; set; }
        /// <summary>
        /// Flag.
        /// </summary>
        public bool Value { get; set; }

        /// <summary>
        /// Converts the microsecond offset to ticks (ten per microsecond) and adds it to the start
        /// time.
        /// </summary>
        public System.DateTime GetTime(System.DateTime TimeStart)
        {
            return TimeStart.AddTicks(DeltaMicroseconds * 10L);
        }
    }
}
