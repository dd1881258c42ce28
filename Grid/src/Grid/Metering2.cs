/*
 * Immutable measured value keyed by an object-and-channel identity, with interval bounds,
 * insertion time, validity and a non-nullable value. Fields are set only by the constructors and
 * exposed through read-only properties. Equality compares all six fields, so equal instances can
 * serve as dictionary keys or be deduplicated.
 */
using System;
using System.Runtime.Serialization;
using Grid.Measures;

namespace Grid
{
	[Serializable]
	[DataContract]
	public class Metering2 : IEquatable<Metering2>
	{
		[DataMember] private IdentityChannelDescription _identity;
		[DataMember] private DateTime _begin;
		[DataMember] private DateTime _end;
		[DataMember] private DateTime _insertTime;
		[DataMember] private Validity _validity;
		[DataMember] private double _value;

		public Metering2()
		{
		}

		public Metering2(Metering2 metering)
		{
			// Unlike the Metering copy constructor, a null source is rejected with an exception
			// here.
			if(metering == null)
				throw new ArgumentNullException("metering");

			_identity = metering.Identity;
			_begin = metering.Begin;
			_end = metering.End;
			_insertTime = metering.InsertTime;
			_validity = metering.Validity;
			_value = metering.Value;
		}

		public Metering2(int objectId, ChannelDescription channel, DateTime begin, DateTime end, DateTime insertTime, Validity validity, double value)
		{
			_identity = new IdentityChannelDescription(objectId, channel);
			_begin = begin;
			_end = end;
			_insertTime = insertTime;
			_validity = validity;
			_value = value;
		}

		/// <summary>
		/// A null Metering.Value becomes 0, so a missing value and a real zero can no longer be
		/// told apart after conversion; the time fields pass through without conversion.
		/// </summary>
		public Metering2(Metering metering)
			: this(metering.IdObject, metering.Channel, metering.TimeBegin, metering.TimeEnd, metering.TimeInsert, metering.Status, metering.Value ?? 0)
		{
		}

		public override bool Equals(object other)
		{
			if(other == null)
				return false;
			if(ReferenceEquals(this, other))
				return true;
			// Requires the exact same runtime type, so a derived instance never equals a base one
			// even with identical fields.
			if(other.GetType() != GetType())
				return false;
			return Equals((Metering2) other);
		}

		public bool Equals(Metering2 other)
		{
			if(other == null)
				return false;
			if(ReferenceEquals(this, other))
				return true;
			return Identity.Equals(other.Identity)
			       && Begin.Equals(other.Begin)
			       && End.Equals(other.End)
			       && InsertTime.Equals(other.InsertTime)
			       && Validity.Equals(other.Validity)
			       && Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			// XOR of the six field hashes, which stays consistent with Equals because equal
			// instances have equal fields.
			return Identity.GetHashCode() ^ Begin.GetHashCode() ^ End.GetHashCode() ^ InsertTime.GetHashCode() ^ Validity.GetHashCode() ^ Value.GetHashCode();
		}

		public static bool operator ==(Metering2 m1, Metering2 m2)
		{
			// When either side is null, object.Equals gives true only if both are null.
			if ((object)m1 == null || (object)m2 == null)
				return object.Equals(m1, m2);
			return m1.Equals(m2);
		}

		public static bool operator !=(Metering2 m1, Metering2 m2)
		{
			if ((object)m1 == null || (object)m2 == null)
				return !object.Equals(m1, m2);
			return !m1.Equals(m2);
		}

		public IdentityChannelDescription Identity
		{
			get { return _identity; }
		}

		public DateTime Begin
		{
			get { return _begin; }
		}

		public DateTime End
		{
			get { return _end; }
		}

		public DateTime InsertTime
		{
			get { return _insertTime; }
		}

		public Validity Validity
		{
			get { return _validity; }
		}

		public double Value
		{
			get { return _value; }
		}

		public override string ToString()
		{
			return string.Format("{0}, {1}, {2}, {3}, {4}, {5}",
				Identity.IdObject,
				Identity.Channel.Type,
				Identity.Channel.IntervalType,
				End,
				Validity,
				Value);
		}
	}
}
