using System;

namespace Grid.Measures
{
	/// <summary>
	/// Измерение. Содержит значение измерения и информационные поля о нём.
	/// </summary>
	public class Measure
    {
        /// <summary>
        /// Тип измерения.
        /// </summary>
        public Type Type;

        /// <summary>
        /// Интервал измерения (время замера).
        /// </summary>
        public IntervalType IntervalType;

        /// <summary>
        /// Значение измерения.
        /// </summary>
        public double Value;

        /// <summary>
        /// Интерпретация значения измерения.
        /// </summary>
        public ValueInterpretation ValueInterpretation;

        /// <summary>
        /// Время начала усреднения.
        /// </summary>
        public DateTime TimeBegin;

        /// <summary>
        /// Время окончания усреднения (время замера).
        /// </summary>
        public DateTime TimeEnd;

        /// <summary>
        /// Достоверность измерения.
        /// </summary>
        public Validity Validity; // ошибки и достоверность

        /// <summary>
        /// Источник измерения.
        /// </summary>
        public Source Source;

	    /// <summary>
	    /// Возвращает строковое представление текущего объекта типа <see cref="Measure"/>.
	    /// </summary>
	    /// <returns>Строковое представление текущего объекта типа <see cref="Measure"/>.</returns>
	    public override string ToString()
	    {
	        // TimeBegin and Source are left out of the text. Value and TimeEnd are formatted with
	        // the current thread culture, so the output differs between machines and is not suited
	        // for parsing.
	        return string.Format("{0} {1} {2} {3} {4} {5}",
	            Type, IntervalType, Value, ValueInterpretation, TimeEnd, Validity);
	    }
    }
}
