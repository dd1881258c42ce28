/*
 * Holds one typed measurement value and raises PropertyChanged when that value changes, which is
 * how the calculators learn to recompute.
 */
using System.ComponentModel;
using Thread.Utils;

namespace Diagrams
{
	public class Measure : IMeasure, INotifyPropertyChanged
	{
		public const string ValuePropertyName = "Value";

		private double _value;

		#region Implementation of IMeasure

		public MeasureType Type { get; private set; }

		public double Value
		{
			get { return _value; }
			set
			{
				// This is an exact comparison, so assigning the same value raises no event.
				if (_value == value)
					return;

				_value = value;

				if (PropertyChanged == null)
					return;

				PropertyChanged
					.Raise(
						new PropertyChangedEventArgs(ValuePropertyName),
						this);
			}
		}

		#endregion

		public Measure(MeasureType type)
		{
			Type = type;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
