/*
 * Collects a request for meterings: request points, channels, a time interval, an optional
 * averaging period with unit, an aggregation and a validity filter. Callers fill it through the
 * constructors and the Add and SetInterval methods. ToRequest3 then translates it into a
 * MeteringsRequest3 with per-point aggregation and, when averaging is set, period processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid.Measures;

namespace Grid
{
	[Serializable]
	public class MeteringRequestParams2
	{
		public int            AveragingPeriod;				// Период усреднения
		public PeriodUnit     AveragingPeriodUnit;			// Тип периода усреднения
		public Aggregation    Aggregation;					// Тип агрегации значений
		/// <summary>
		/// Zero in AveragingPeriod means no averaging, and ToRequest3 then adds no period
		/// processing.
		/// </summary>
		public const int      NoAveragingPeriod = 0;

		private List<RequestPoint> _requestPoints;
		private List<ChannelDescription> _channels;

		private DateTime _begin;
		private DateTime _end;
		private List<Validity> _validities;

		public MeteringRequestParams2()
		{
			_requestPoints = new List<RequestPoint>();
			_channels = new List<ChannelDescription>();
			// An unset interval spans the whole DateTime range.
			_begin = DateTime.MinValue;
			_end = DateTime.MaxValue;
			AveragingPeriod = NoAveragingPeriod;
		}

		public MeteringRequestParams2(MeteringRequestParams2 request) : this(request, true)
		{
		}

		public MeteringRequestParams2(MeteringRequestParams2 request, bool copyPointsAndChannels)
		{
			// With copyPointsAndChannels false, the copy keeps interval, averaging, aggregation
			// and validities but starts with empty point and channel lists; ToList keeps copied
			// lists separate from the source's.
			_requestPoints = copyPointsAndChannels ? request.RequestPoints.ToList() : new List<RequestPoint>();
			_channels = copyPointsAndChannels ? request.Channels.ToList() : new List<ChannelDescription>();

			_begin = request.Begin;
			_end = request.End;

			AveragingPeriod = request.AveragingPeriod;
			AveragingPeriodUnit = request.AveragingPeriodUnit;
			// Only this copy constructor sets validities; the other constructors leave them null.
			_validities = request.Validities == null ? null : request.Validities.ToList();
			Aggregation = request.Aggregation;
		}

		public MeteringRequestParams2(IEnumerable<RequestPoint> requestPoints, IEnumerable<ChannelDescription> channels)
		{
			_requestPoints = requestPoints.ToList();
			_channels = channels.ToList();
			_begin = DateTime.MinValue;
			_end = DateTime.MaxValue;

			AveragingPeriod = NoAveragingPeriod;
		}

		public MeteringsRequest3 ToRequest3()
		{
			var agg = PointAggregation.None;
			switch (Aggregation)
			{
				case Aggregation.SumAll:
				case Aggregation.SumAny:
					agg = PointAggregation.Sum;
					break;
				case Aggregation.AvgAll:
				case Aggregation.AvgAny:
					agg = PointAggregation.Avg;
					break;
				case Aggregation.None:
					break;

				default:
					throw new Exception(String.Format("Не могу преобразовать агрегацию {0} в новый запрос PointAggregation", Aggregation));
			}

			// Each point gets the aggregation mapped above unless it is recursive, in which case
			// PointAggregation.Recursive replaces it; for example, SumAll with one recursive and
			// one plain point gives Recursive and Sum.
			var request = new MeteringsRequest3(_requestPoints.Select(p => new RequestPoint3(p.ObjectId, p.Recursive ? PointAggregation.Recursive : agg)), _channels);

			request.SetInterval(_begin, _end);

			if (AveragingPeriod != NoAveragingPeriod)
			{   
				var processingType = ProcessingType.Sum;
				// With Aggregation.None the processing type stays at Sum, and any value not listed
				// in either switch throws.
				switch (Aggregation)
				{
					case Aggregation.SumAll:
					case Aggregation.SumAny:
						processingType = ProcessingType.Sum;
						break;
					case Aggregation.AvgAll:
					case Aggregation.AvgAny:
						processingType = ProcessingType.Avg;
						break;
					case Aggregation.None:
						break;
					default:
						throw new Exception(String.Format("Не могу преобразовать агрегацию {0} в новый запрос ProcessingType", Aggregation));
				}

				// Validities, possibly null, go straight into the filter.
				request.SetPeriodProcessing(new PeriodProcessing(new TPeriod(AveragingPeriod, AveragingPeriodUnit), processingType, new Filters(Validities, true)));
			}

			return request;
            
		}

		public void AddObjects(IEnumerable<RequestPoint> requestPoints)
		{
			if(requestPoints == null)
				throw new ArgumentNullException("requestPoints");
			_requestPoints.AddRange(requestPoints);
		}

		public void AddObject(int objectId, bool recursive)
		{
			_requestPoints.Add(new RequestPoint(objectId, recursive));
		}

		public void AddChannels(IEnumerable<ChannelDescription> channels)
		{
			if(channels == null)
				throw new ArgumentNullException("channels");
			foreach(ChannelDescription channel in channels)
				AddChannel(channel);
		}

		public void AddChannel(Grid.Measures.Type type, IntervalType intervalType, ValueInterpretation valueInterpretation)
		{
			// Unlike the ChannelDescription overload, this one adds without checking for
			// duplicates.
			_channels.Add(new ChannelDescription(type, intervalType, valueInterpretation));
		}

		public void AddChannel(ChannelDescription channel)
		{
			// Skips a channel already present by the type's equality; AddChannels goes through
			// here, so it skips duplicates too.
			if (!_channels.Contains(channel))
				_channels.Add(channel);
		}

		public void SetInterval(DateTime begin, DateTime end)
		{
			// An end before begin collapses the interval to the single instant begin rather than
			// throwing.
			if(end < begin)
				end = begin;
			_begin = begin;
			_end = end;
		}

		public IEnumerable<RequestPoint> RequestPoints
		{
			get { return _requestPoints; }
		}

		public IEnumerable<ChannelDescription> Channels
		{
			get { return _channels; }
		}

		public DateTime Begin
		{
			get { return _begin; }
		}

		public DateTime End
		{
			get { return _end; }
		}

		public IEnumerable<Validity> Validities
		{
			get { return _validities; }
		}
	}
}
