namespace Grid.Measures
{
    /// <summary>
    /// Связь объекта и измерения.
    /// </summary>
    public class ObjectMeasure
    {
		/// <summary>
		/// Источник измерения.
		/// </summary>
		public IObjectBase Object;

        /// <summary>
        /// Измерение.
        /// </summary>
        public Measure Measure;

        /// <summary>
        /// Конструктор связи объекта и измерения.
        /// </summary>
        public ObjectMeasure()
        {
            // Measure is created here so callers can fill its fields at once; Object stays null
            // until assigned.
            Measure = new Measure();
        }
    }
}
