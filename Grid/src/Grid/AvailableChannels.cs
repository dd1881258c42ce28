using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Grid.Measures;

namespace Grid
{
	/// <summary>
	/// Имеющиеся для объекта измерения
	/// </summary>
	[Serializable]
	[DataContract]
	public class AvailableChannels
	{
		/// <summary>
		/// Enums are stored as int arrays and cast back on every read, so values that are not
		/// defined in the enums still pass through unchanged.
		/// </summary>
		[DataMember]
		private int[] _intervals;
		[DataMember]
		private int[] _channels;

		/// <summary>
		/// Список интервалов архивирования
		/// </summary>
		public IEnumerable<IntervalType> Intervals { get { return _intervals.Cast<IntervalType>(); } }

		/// <summary>
		/// Список типов измерений
		/// </summary>
		public IEnumerable<Measures.Type> Channels { get { return _channels.Cast<Measures.Type>(); } }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="intervals">Список интервалов архивирования</param>
		/// <param name="channels">Список типов измерений</param>
		public AvailableChannels(IEnumerable<IntervalType> intervals, IEnumerable<Measures.Type> channels)
		{
			// Null arguments throw here, and the input is copied at construction time.
			_intervals = intervals.Select(t => Convert.ToInt32(t)).ToArray();
			_channels = channels.Select(t => Convert.ToInt32(t)).ToArray();
		}
	}
}
