/*
 * Describes a metering request in an older form: an explicit list of object-channel pairs with a
 * local-time interval, a signed averaging period, a validity list and a channel aggregation.
 * ToRequest3 converts it into one MeteringsRequest3 per distinct channel, each carrying every
 * object id requested for that channel. ObjectAggregation is a value-equal combination of object
 * id, recursive flag and aggregation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using Grid.Measures;

namespace Grid
{
	/// <summary>
	/// Параметры запроса метрологических данных за интервал
	/// </summary>
	[Serializable]
	public class MeteringRequestParams
	{
		public IList<IdentityChannelDescription>	 IdChannels;				// Список объектов	
		public bool                                 AllMeterings = false;           // Использовать весь рекорд метрологии
		public bool									Recursive { get; set; } = true;	// Подсуммирование в вышестоящие объекты
		public DateTime							    TimeBegin;						// Начало интервала   (локальное время!)
		/// <summary>
		/// With TimeBegin defaulting to DateTime.MinValue and TimeEnd to DateTime.MaxValue, an
		/// untouched instance covers the whole range.
		/// </summary>
		public DateTime							    TimeEnd = DateTime.MaxValue;     // Конец интервала     (локальное время!)
		/// <summary>
		/// ToRequest3 reads this through TPeriod.FromOldMannerPeriod: positive means seconds,
		/// negative means months.
		/// </summary>
		public int								    Period;							// Период усреднения (0, если усреднение не проводится)
		public string								TimeZoneId;						// Запись поэтапного усреднения (время в UTC )
		public IList<Validity>						 Status;						// Список типов достоверности данных
		public Aggregation							    AggregationByChannels;				// Тип агрегации значений
		public bool                                 AgggregateCurrentByTimes = false;   // Отдать ли значения суммированные по записям текущих значений

		public MeteringRequestParams( MeteringRequestParams request )
		{
			// IdChannels and Status are shared with the source rather than copied, so changes made
			// through one instance show in the other.
			IdChannels = request.IdChannels;
			AllMeterings = request.AllMeterings;
			TimeBegin = request.TimeBegin;
			TimeEnd = request.TimeEnd;
			Period = request.Period;
			TimeZoneId = request.TimeZoneId;
			Status = request.Status;
			AggregationByChannels = request.AggregationByChannels;
			AgggregateCurrentByTimes = request.AgggregateCurrentByTimes;
			Recursive = request.Recursive;
		}

		public MeteringRequestParams(IEnumerable<IdentityChannelDescription> channels)
		{
			// A list argument is kept as is; any other sequence is materialized with ToList.
			IdChannels = channels as IList<IdentityChannelDescription> ?? channels.ToList();
		}

		public MeteringRequestParams(IEnumerable<int> objects, IEnumerable<ChannelDescription> channels)
		{
			IdChannels = IdentityChannelDescription.GetList(objects, channels);
		}

		public MeteringRequestParams(IEnumerable<IObjectBase> objects, IEnumerable<ChannelDescription> channels)
		{
			IdChannels = IdentityChannelDescription.GetList(objects, channels);
		}
	}

	public static class MeteringRequestParamsExtentions
	{
		public static IEnumerable<MeteringsRequest3> ToRequest3(this MeteringRequestParams r )
		{
			// Для обычной агрегации формируем по группе запросов на каждый канал
			var agg = PointAggregation.None;
			// Only SumAll, AvgAll, Last, First and None are accepted here; SumAny, AvgAny and any
			// other value throw.
			switch (r.AggregationByChannels)
			{
				case Aggregation.SumAll:
					agg = PointAggregation.Sum;
					break;
				case Aggregation.AvgAll:
					agg = PointAggregation.Avg;
					break;
				case Aggregation.Last:
					agg = PointAggregation.Last;
					break;
				case Aggregation.First:
					agg = PointAggregation.First;
					break;
				case Aggregation.None:
					break;
				default:
					throw new Exception(String.Format("Не могу преобразовать агрегацию {0} в новый запрос PointAggregation", r.AggregationByChannels));
			}
			// Необходимо сформировать запросы на группы каналов одинаковых измерений данных.
			var groupedChannels = new Dictionary<ChannelDescription, List<int>>();
			foreach (var idChannel in r.IdChannels)
			{
				// Pairs are grouped by channel, using ChannelDescription's equality as the
				// dictionary key, and an object repeated for the same channel appears twice in its
				// group. Example: (1, A), (2, A), (1, B) gives two requests, A for objects 1 and 2
				// and B for object 1.
				if (!groupedChannels.ContainsKey(idChannel.Channel))
					groupedChannels[idChannel.Channel] = new List<int>();
				groupedChannels[idChannel.Channel].Add(idChannel.IdObject);
			}

			var requests = new List<MeteringsRequest3>();
			foreach (var group in groupedChannels)
			{
				var request = new MeteringsRequest3(group.Value.Select( id=> new RequestPoint3(id, agg) ), new[] { group.Key } );	
				// With AllMeterings set, TimeBegin and TimeEnd are ignored and no interval is set
				// on the request.
				if(!r.AllMeterings)
					request.SetInterval(r.TimeBegin, r.TimeEnd);
				// Last and First get period processing even without averaging; a zero Period then
				// becomes a period of 0 months through FromOldMannerPeriod.
				if (r.Period != 0 || r.AggregationByChannels == Aggregation.Last || r.AggregationByChannels == Aggregation.First)
				{
					var processingType = ProcessingType.Sum;
					switch (r.AggregationByChannels)
					{
						case Aggregation.SumAll:
							processingType = ProcessingType.Sum;
							break;
						case Aggregation.AvgAll:
							processingType = ProcessingType.Avg;
							break;
						case Aggregation.Last:
							processingType = ProcessingType.Last;
							break;
						case Aggregation.First:
							processingType = ProcessingType.First;
							break;
						// None with a nonzero Period keeps the Sum processing type.
						case Aggregation.None:
							break;
						default:
							throw new Exception(String.Format("Не могу преобразовать агрегацию {0} в новый запрос ProcessingType", r.AggregationByChannels));
					}

					// A null Status passes null as the validity filter; otherwise the list is
					// copied into an array.
					request.SetPeriodProcessing(new PeriodProcessing(TPeriod.FromOldMannerPeriod(r.Period), processingType, new Filters(null, null, r.Status != null ? r.Status.ToArray() : null, true)));
				}
				requests.Add(request);
			}
			return requests;
		}
	}


	// Класс для внутреннего использования при вычислении сумм по отдельным объектам
	[Serializable]
	public class ObjectAggregation : IEquatable<ObjectAggregation>
	{
		public readonly int ObjectId;
		public readonly bool Reqursive;
		public readonly Aggregation Aggregation;

		public ObjectAggregation(int objectId, bool reqursive, Aggregation aggregation)
		{
			ObjectId = objectId;
			Reqursive = reqursive;
			Aggregation = aggregation;
		}

		public override bool Equals(object other)
		{
			if(other == null)
				return false;
			if(ReferenceEquals(this, other))
				return true;
			if(other.GetType() != GetType())
				return false;
			return Equals((ObjectAggregation) other);
		}

		public bool Equals(ObjectAggregation other)
		{
			if(other == null)
				return false;
			if(ReferenceEquals(this, other))
				return true;
			// Equality and hash use all three readonly fields, so equal instances match as
			// dictionary keys.
			return ObjectId == other.ObjectId && Reqursive == other.Reqursive && Aggregation == other.Aggregation;
		}

		public override int GetHashCode()
		{
			return ObjectId.GetHashCode() ^ Reqursive.GetHashCode() ^ Aggregation.GetHashCode();
		}

		public static bool operator ==(ObjectAggregation m1, ObjectAggregation m2)
		{
			if ((object)m1 == null || (object)m2 == null)
				return object.Equals(m1, m2);
			return m1.Equals(m2);
		}

		public static bool operator !=(ObjectAggregation m1, ObjectAggregation m2)
		{
			if ((object)m1 == null || (object)m2 == null)
				return !object.Equals(m1, m2);
			return !m1.Equals(m2);
		}
	}
}
