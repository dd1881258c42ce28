/*
 * Holds a mutable metering request: request points, channels, a time interval and a
 * period-processing setting. A new request has no points or channels, the interval
 * DateTime.MinValue to DateTime.MaxValue and NoneProcessing. The copy constructor and
 * SetPeriodProcessing store their own PeriodProcessing copy, so a later SetPeriod on the source
 * instance leaves this request unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid.Measures;

namespace Grid
{
	[Serializable]
	public class MeteringsRequest3
	{
		private readonly List<RequestPoint3> _requestPoints;
		private readonly List<ChannelDescription> _channels;
		private PeriodProcessing _periodProcessing;
		private DateTime _begin;
		private DateTime _end;

		public IEnumerable<RequestPoint3> RequestPoints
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

		public PeriodProcessing PeriodProcessing
		{
			get { return _periodProcessing; }
		}

		/// <summary>
		/// True only while both bounds keep their defaults; any SetInterval with other bounds makes
		/// it false.
		/// </summary>
		public bool IsNotLimitedInterval
		{
			get { return Begin == DateTime.MinValue && End == DateTime.MaxValue; }
		}

		public MeteringsRequest3()
		{
			_requestPoints = new List<RequestPoint3>();
			_channels = new List<ChannelDescription>();
			_begin = DateTime.MinValue;
			_end = DateTime.MaxValue;
			_periodProcessing = PeriodProcessing.NoneProcessing;
		}

		public MeteringsRequest3(MeteringsRequest3 request)
			: this(request, true)
		{
		}

		/// <summary>
		/// With copyPointsAndChannels false, only the interval and processing carry over and both
		/// lists start empty; when copying, the lists are new but hold the same point and channel
		/// instances.
		/// </summary>
		public MeteringsRequest3(MeteringsRequest3 request, bool copyPointsAndChannels)
		{
			_requestPoints = copyPointsAndChannels ? request.RequestPoints.ToList() : new List<RequestPoint3>();
			_channels = copyPointsAndChannels ? request.Channels.ToList() : new List<ChannelDescription>();
			_begin = request.Begin;
			_end = request.End;
			_periodProcessing = new PeriodProcessing(request.PeriodProcessing);
		}

		/// <summary>
		/// Channels are taken as given, so duplicates in the input are kept.
		/// </summary>
		public MeteringsRequest3(IEnumerable<RequestPoint3> requestPoints, IEnumerable<ChannelDescription> channels)
		{
			_requestPoints = requestPoints.ToList();
			_channels = channels.ToList();
			_begin = DateTime.MinValue;
			_end = DateTime.MaxValue;
			_periodProcessing = PeriodProcessing.NoneProcessing;
		}

		public void AddObjects(IEnumerable<RequestPoint3> requestPoints)
		{
			if (requestPoints == null)
			{
                // Checked before AddRange, so a null argument leaves the list unchanged.
                throw new ArgumentNullException("requestPoints");
			}
			_requestPoints.AddRange(requestPoints);
		}

		public void AddObject(int objectId)
		{
			_requestPoints.Add(new RequestPoint3(objectId));
		}

		public void AddObject(int objectId, PointAggregation pointAggregation)
		{
			_requestPoints.Add(new RequestPoint3(objectId, pointAggregation));
		}

		public void AddChannels(IEnumerable<ChannelDescription> channels)
		{
            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }
			// Goes through AddChannel so each channel gets the duplicate check.
			foreach (ChannelDescription channel in channels)
			{
				AddChannel(channel);
			}
		}

		/// <summary>
		/// Adds unconditionally, so a triple already present can appear twice.
		/// </summary>
		public void AddChannel(Measures.Type type, IntervalType intervalType, ValueInterpretation valueInterpretation)
		{
			_channels.Add(new ChannelDescription(type, intervalType, valueInterpretation));
		}

		public void AddChannel(ChannelDescription channel)
		{
			// Contains uses ChannelDescription value equality: adding the triple (1, 2, 0) twice
			// leaves one entry.
			if (!_channels.Contains(channel))
			{
				_channels.Add(channel);
			}
		}

		public void SetInterval(DateTime begin, DateTime end)
		{
			// Equal bounds are allowed; begin after end throws and leaves the current interval in
			// place.
			if (end < begin)
			{
                throw new ArgumentException("Начало интервала больше окончания", "begin");
			}
			_begin = begin;
			_end = end;
		}

		public void SetPeriodProcessing(PeriodProcessing periodProcessing)
		{
			// Stores a copy; a null argument fails inside the copy constructor.
			_periodProcessing = new PeriodProcessing(periodProcessing);
		}
	}
}
