/*
 * Identifies a measurement channel by its measure type, archiving interval and value
 * interpretation, and gives it value equality, so two instances holding the same triple compare
 * equal, hash alike and print alike.
 */
using System;
using Grid.Measures;

namespace Grid
{
	/// <summary>
	/// Определение канала для запроса измеренений
	/// </summary>
	[Serializable]
	public class ChannelDescription : IEquatable<ChannelDescription>
	{
		public readonly Grid.Measures.Type Type;
		public readonly IntervalType IntervalType;
		public readonly ValueInterpretation ValueInterpretation;

		/// <summary>
		/// Equal only when all three fields match; the same reference short-circuits to true and
		/// null gives false.
		/// </summary>
		public virtual bool Equals(ChannelDescription other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return Type == other.Type && IntervalType == other.IntervalType && ValueInterpretation == other.ValueInterpretation;
		}

		/// <summary>
		/// Folds the three enum values with multiply-by-397 and XOR in an unchecked block, so
		/// overflow wraps instead of throwing; Type 1, IntervalType 2, ValueInterpretation 0 gives
		/// (1*397)^2 = 399, then 399*397^0 = 158403.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int result = (int)Type;
				result = (result * 397) ^ (int)IntervalType;
				result = (result * 397) ^ (int)ValueInterpretation;
				return result;
			}
		}

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// The exact type check keeps a derived instance from comparing equal to a base
			// instance with the same fields.
			if (other.GetType() != GetType())
			{
				return false;
			}
			return Equals((ChannelDescription)other);
		}

		public static bool operator ==(ChannelDescription cd1, ChannelDescription cd2)
		{
			// Casting to object keeps this operator from calling itself; with a null operand,
			// static Equals is true only when both sides are null.
			if ((object)cd1 == null || (object)cd2 == null)
			{
				return Equals(cd1, cd2);
			}
			return cd1.Equals(cd2);
		}

		public static bool operator !=(ChannelDescription cd1, ChannelDescription cd2)
		{
			if ((object)cd1 == null || (object)cd2 == null)
			{
				return !Equals(cd1, cd2);
			}
			return !cd1.Equals(cd2);
		}

		public override string ToString() 
		{
			return string.Format("{0},{1},{2}", Type, IntervalType, ValueInterpretation);
		}

		public ChannelDescription(Grid.Measures.Type type, IntervalType intervalType, ValueInterpretation valueInterpretation)
		{
			Type = type;
			IntervalType = intervalType;
			ValueInterpretation = valueInterpretation;
		}
	}
}
