/*
 * Extension helpers for meterings: matching a metering against a channel, mapping IntervalType to
 * and from numeric dictionary codes, building display titles for channels, and folding several
 * validity statuses into one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Grid.Measures;

namespace Grid
{
	public static class MeteringsExtentions
	{
		public static bool CheckChannel(this Metering metering, ChannelDescription channel)
		{
			// A channel matches only when type, interval type and value interpretation are all
			// equal.
			return (metering.Type == channel.Type && metering.IntervalType == channel.IntervalType && metering.ValueInterpretation == channel.ValueInterpretation);
		}

		public static bool CheckChannel(this Metering metering, IdentityChannelDescription channel)
		{
			return (metering.IdObject == channel.IdObject && metering.CheckChannel(channel.Channel));
		}

		public static IdentityChannelDescription IdChannel(this Metering metering )
		{
			return new IdentityChannelDescription(metering.IdObject, metering.Channel);
		}
		public static int DictionaryIntervalType(this IntervalType interval)
		{
			switch (interval)
			{
				case IntervalType.Fixed: return 1500000;
				case IntervalType.Slice: return 1500010;
				case IntervalType.LimitMin: return 1500020;
				case IntervalType.LimitMax: return 1500030;
				case IntervalType.OverLoad: return 1500040;
				case IntervalType.StatusChange: return 1500050;
				case IntervalType.Availability: return 1500060;
				// Values outside the seven listed map to -1; PluginIntervalType below is the
				// inverse mapping.
				default:
					return -1;
			}
		}

		public static IntervalType PluginIntervalType(this int interval)
		{
			switch (interval)
			{
				case 1500000:return IntervalType.Fixed;
				case 1500010:return IntervalType.Slice;
				case 1500020:return IntervalType.LimitMin;
				case 1500030:return IntervalType.LimitMax;
				case 1500040:return IntervalType.OverLoad;
				case 1500050:return IntervalType.StatusChange;
				case 1500060:return IntervalType.Availability;
				default:
					// Unknown codes fall back to Fixed rather than failing, so an unrecognized
					// code reads as Fixed.
					return IntervalType.Fixed;
			}
		}

		public static string Title(this ChannelDescription description, IDictionary dictionary = null)
		{
			if (description.Type == Grid.Measures.Type.None)
				return "Отсутствует канал измерений";
			// When given, the dictionary is looked up by the numeric value of the channel type; if
			// it has no entry, the enum member's Description attribute is used, or else its name.
			var objectDefenition = (dictionary == null) ? null : dictionary.GetObjectByID((int)description.Type);
			return (objectDefenition != null) ? objectDefenition.Name : DescriptionAttr(description.Type);
		}

		public static string Title(this IdentityChannelDescription description, IDictionary dictionary = null)
		{
			return Title(description.Channel, dictionary);
		}

        static string DescriptionAttr<T>(T source)
        {
            // Reads the enum field named by the value and returns its first DescriptionAttribute
            // text, or the plain name when there is none.
            var fi = source.GetType().GetField(source.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            return source.ToString();
        }

		public static double PeriodSec(this Metering metering)
		{
			return (metering.TimeEnd - metering.TimeBegin).TotalSeconds;
		}

		public static Validity AggregateStatus(this IEnumerable<Metering> measures)
		{
			return measures.Select(m => m.Status).AggregateStatus();

		}

		public static Validity AggregateStatus(this IEnumerable<Validity> validities)
		{
			// Empty input yields Ok. The first status is taken unchanged as the starting result;
			// later Error, Emergency or Unknown force Unknown, Repair and Reliable replace only an
			// Ok result, and Normal or Ok change nothing. Example: Ok, Repair, Error goes Ok, then
			// Repair, then Unknown; Error followed by Ok stays Error.
			var result = Validity.Ok;
			bool first = true;
			foreach (var vl in validities)
			{
				if (first)
				{
					result = vl;
					first = false;
					continue;
				}
				switch (vl)
				{
					case Validity.Normal:
					case Validity.Ok:
						continue;
					case Validity.Error:
					case Validity.Emergency:
					case Validity.Unknown:
						result = Validity.Unknown;
						continue;
					case Validity.Repair:
						if (result == Validity.Ok)
							result = Validity.Repair;
						continue;
					case Validity.Reliable:
						if (result == Validity.Ok)
							result = Validity.Reliable;
						continue;
				}
			}
			return result;
		}

		public static Validity AggregateStatus(params Validity[] validities)
		{
			return validities.AggregateStatus();
		}

		public static Validity AggregateStatus(this IEnumerable<Metering> measures, IEnumerable<int> idObjects)
		{
			if (idObjects == null)
				return measures.AggregateStatus();
			// Returns Error when there are no meterings or every one is Error, Unknown when some
			// listed object has no metering or any status is not Ok, and Ok otherwise.
			if (!(measures.Any() && !measures.All(m => Validity.Error.Equals(m.Status))))
				return Validity.Error;
			if (!(idObjects.All(cId => measures.Any(m => m.IdObject == cId)) && measures.All(m => Validity.Ok.Equals(m.Status))))
				return Validity.Unknown;
			return Validity.Ok;
		}
	}
}
