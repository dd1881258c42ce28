/*
 * Describes how meterings over a period are processed: a period, a processing type and optional
 * filters, with value equality over all three. The copy constructor makes new copies of the period
 * and the filters. NoneProcessing and LastProcessing are shared presets.
 */
using System;
using System.Runtime.Serialization;
using Grid.Measures;

namespace Grid
{
	[DataContract]
	public class PeriodProcessing
	{	
		[DataMember]
		private TPeriod _period;
		/// <summary>
		/// Type and filters are readonly; only the period can change, through SetPeriod.
		/// </summary>
		[DataMember]
		private readonly ProcessingType _type;	
		[DataMember]
		private readonly Filters _filters;

		/// <summary>
		/// These instances are shared and SetPeriod mutates them, so callers copy them before
		/// changing the period.
		/// </summary>
		public static readonly PeriodProcessing NoneProcessing = new PeriodProcessing(TPeriod.NoPeriod, ProcessingType.None);
		public static readonly PeriodProcessing LastProcessing = new PeriodProcessing(TPeriod.NoPeriod, ProcessingType.Last);

		/// <summary>
		/// Leaves the type at its enum default and the filters null.
		/// </summary>
		public PeriodProcessing()
		{
			_period = TPeriod.NoPeriod;
		}

		public PeriodProcessing(TPeriod period, ProcessingType type)
		{
			_period = new TPeriod(period);
			_type = type;
		}

		public PeriodProcessing(TPeriod period, ProcessingType type, Filters filters)
		{
			_period = new TPeriod(period);
			_type = type;
			// Null filters stay null instead of being copied.
			if (filters != null)
			{
				_filters = new Filters(filters);
			}
		}

		public PeriodProcessing(PeriodProcessing pp)
		{
			_period = new TPeriod(pp.Period);
			_type = pp.Type;
			_filters = pp.Filters == null ? null : new Filters(pp.Filters);
		}

		public void SetPeriod(TPeriod period)
		{
			_period = new TPeriod(period);
		}

		public TPeriod Period
		{
			get { return _period; }
		}

		public ProcessingType Type
		{
			get { return _type; }
		}

		public Filters Filters
		{
			get { return _filters; }
		}

		#region comparisions
		public virtual bool Equals(PeriodProcessing other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Static Equals makes two null filter sets equal and a null and a non-null set
			// unequal.
			return Type == other.Type && Equals(Period, other.Period) && Equals(Filters, other.Filters);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int result = (int)Type;
				// Mixes the hashes of type, period and filters with 397 as in ChannelDescription;
				// the period must be non-null here, and null filters count as 0.
				result = (result*397) ^ Period.GetHashCode();
				result = (result * 397) ^ (Filters != null ? Filters.GetHashCode() : 0);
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
			if (other.GetType() != GetType())
			{
				return false;
			}
			return Equals((PeriodProcessing) other);
		}
		#endregion
	}
}
