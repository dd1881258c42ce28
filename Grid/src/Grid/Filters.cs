/*
 * Holds optional lower and upper bounds, a Validity array and a flag, all serialized through the
 * data contract fields. Constructors take a new array from any given validity sequence. Value
 * equality compares the bounds and the flag exactly, and treats two validity arrays as equal when
 * they have the same length and every element of one appears in the other. The hash matches that
 * rule by folding in an order-independent term for the validity values.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Grid.Measures;

namespace Grid
{
	[DataContract]
	public class Filters
	{
		[DataMember]
		private double? _minValue;
		[DataMember]
		private double? _maxValue;
		[DataMember] 
		private Validity[] _validity;
		[DataMember]
		private bool _isInValidity;

		public double? MinValue
		{
			get { return _minValue; }
		}

		public double? MaxValue
		{
			get { return _maxValue; }
		}

		public Validity[] Validity
		{
			get { return _validity; }
		}

		public bool IsInValidity
		{
			get { return _isInValidity; }
		}

		/// <summary>
		/// Only this constructor defaults IsInValidity to true; the others take the value given.
		/// </summary>
		public Filters()
		{
			_isInValidity = true;
		}

		public Filters(double? minValue, double? maxValue, System.Collections.Generic.IEnumerable<Validity> validityList, bool isInValidity)
		{
			_minValue = minValue;
			_maxValue = maxValue;
			// ToArray takes a snapshot, so later changes to the caller's sequence do not reach
			// this instance; null stays null.
			_validity = validityList == null ? null : validityList.ToArray();
			_isInValidity = isInValidity;
		}

		/// <summary>
		/// Both bounds stay null here.
		/// </summary>
		public Filters(System.Collections.Generic.IEnumerable<Validity> validityList, bool isInValidity)
		{
			_validity = validityList == null ? null : validityList.ToArray();
			_isInValidity = isInValidity;
		}

		/// <summary>
		/// The validity array is copied so the two instances share no mutable state.
		/// </summary>
		public Filters(Filters filters)
		{
			if (filters == null)
			{
				throw new ArgumentNullException("filters");
			}
			_minValue = filters.MinValue;
			_maxValue = filters.MaxValue;
			_validity = filters.Validity == null ? null : filters.Validity.ToArray();
			_isInValidity = filters.IsInValidity;
		}

		#region comparisions
		public virtual bool Equals(Filters other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// For example {A, B} and {B, A} compare equal, because the check is length plus
			// containment, not position.
			return MinValue == other.MinValue && MaxValue == other.MaxValue && IsInValidity == other.IsInValidity
				&& (Validity == null ? other.Validity == null : other.Validity != null && Validity.Length == other.Validity.Length && Validity.All(v => other.Validity.Contains(v)));
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Bounds are truncated toward zero, so 2.1 and 2.9 give the same term, 2.
				int result = MinValue.HasValue ? (int)MinValue.Value : 0;
				result = (result*397) ^ (MaxValue.HasValue ? (int)MaxValue.Value : 0);
				result = (result * 397) ^ IsInValidity.GetHashCode();
				// XOR over distinct values keeps this term independent of order and repeats, which
				// fits the containment-based comparison in Equals.
				result = (result * 397) ^ (Validity != null ? Validity.Distinct().Aggregate(0, (h, v) => h ^ System.Collections.Generic.EqualityComparer<Validity>.Default.GetHashCode(v)) : 0);
				return result;
			}
		}

		public override bool Equals(object other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// An exact type match is required, so an instance of a derived type never equals a
			// plain Filters here.
			if (other.GetType() != GetType())
			{
				return false;
			}
			return Equals((Filters)other);
		}
		#endregion
	}
}
