/*
 * Period length as a duration with a unit of seconds, days or months. Provides conversion to
 * seconds, to and from the legacy signed integer form, and to and from short text forms.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Grid
{
	[DataContract]
	public class TPeriod
	{
		public TPeriod()
		{
			Duration = 0;
			Unit = PeriodUnit.Seconds;
		}

		public TPeriod(int duration, PeriodUnit unit = PeriodUnit.Seconds)
		{
			Duration = duration;
			Unit = unit;
		}

		public TPeriod(TPeriod p)
		: this(p.Duration, p.Unit )
		{
		}

		[DataMember]
		public PeriodUnit Unit { get; set; }

		[DataMember]
		public int Duration { get; set; }

		[IgnoreDataMember]
		public int TotalSeconds
		{
			get
			{
				switch (Unit)
				{
					case PeriodUnit.Seconds: return Duration;
					// Months have no fixed length, so asking for their seconds throws; 2 days
					// gives 172800.
					case PeriodUnit.Days: return Duration*24*3600;
					default:
						throw new Exception(string.Format("Не могу определить количество секунд в периоде с типом {0}", Unit));
				}
			}
		}

		public virtual bool Equals(TPeriod other)
		{
			if( other == null )
				return false;
			if( ReferenceEquals(this, other) )
				return true;
			return Duration == other.Duration && Unit == other.Unit;
		}

		public override int GetHashCode()
		{
			// Consistent with Equals, which compares the same two fields.
			return Duration*397 ^ (int) Unit;
		}

		public override bool Equals(object other)
		{
			if(other == null)
				return false;
			if(ReferenceEquals(this, other))
				return true;
			// Requires the exact same type, so a subclass instance never equals a TPeriod.
			if(other.GetType() != GetType())
				return false;
			return Equals((TPeriod)other);
		}

		[IgnoreDataMember]
		public bool IsIndivisible
		{
			get { return Duration == 0; }
		}

		public static TPeriod Parse( string period )
		{
			// "5 Days" is split into a number and an enum member name read by Enum.TryParse; text
			// without a space is taken as plain seconds.
			if (period.Contains(' '))
			{
				var items = period.Split(' ');
				var duration = Convert.ToInt32(items[0]);
				PeriodUnit unit;
				if (!Enum.TryParse(items[1], out unit))
					throw new Exception("Unknow period unit " + items[1]);

				return new TPeriod(duration, unit);
			}
			return new TPeriod(Convert.ToInt32(period), PeriodUnit.Seconds);
		}

		public static TPeriod NoPeriod { get { return new TPeriod(0, PeriodUnit.Seconds); } }

		public static TPeriod FromOldMannerPeriod(int p)
		{
			// Positive values are seconds, while zero and negative values are months by absolute
			// value, so -3 is 3 months and 0 is 0 months.
			return new TPeriod( Math.Abs(p), p > 0 ? PeriodUnit.Seconds : PeriodUnit.Months);
		}

		public int ToOldMannerPeriod()
		{
			switch (Unit)
			{
				case PeriodUnit.Seconds:
				// Days come back as seconds, so 1 day gives 86400, which FromOldMannerPeriod reads
				// back as 86400 seconds; months come back negated, so 3 months gives -3.
				case PeriodUnit.Days: return TotalSeconds;
				case PeriodUnit.Months: return -1 * Duration;
				default:
					throw new Exception(string.Format("Не могу определить количество секунд в периоде с типом {0}", Unit));
			}
		}

        public string Serialize()
        {
            switch (Unit)
            {
                // Seconds carry no suffix, days end in d and months in m; Deserialize reads the
                // same forms by their last character, so "2d" gives 2 days.
                case PeriodUnit.Seconds: return string.Format("{0}", Duration);
                case PeriodUnit.Days: return string.Format("{0}d", Duration);
                case PeriodUnit.Months: return string.Format("{0}m", Duration);
                default:
                    throw new Exception(string.Format("Не могу сериализовать период с типом {0}", Unit));
            }
        }

        public static TPeriod Deserialize(string p)
        {
            if (char.IsDigit(p.Last()))
                return new TPeriod(Convert.ToInt32(p), PeriodUnit.Seconds);
            if (p.Last() == 'd')
                return new TPeriod(Convert.ToInt32(p.TrimEnd('d')), PeriodUnit.Days);
            if (p.Last() == 'm')
                return new TPeriod(Convert.ToInt32(p.TrimEnd('m')), PeriodUnit.Months);
            throw new Exception("Не могу десериализовать период " + p);
        }

        public override string ToString()
		{
			return Duration.ToString() + " " + UnitToStr(Unit);
		}

		public static string UnitToStr(PeriodUnit periodUnit)
		{
			switch (periodUnit)
			{
				case PeriodUnit.Seconds: return "сек";
				case PeriodUnit.Days: return "дн";
				case PeriodUnit.Months: return "мес";
				default:
					// Unknown units yield null, which ToString prints as nothing after the space.
					return null;
			}
		}
	}
}
