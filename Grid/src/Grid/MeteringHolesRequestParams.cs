/*
 * Collects object ids, channels and a time range for a holes request. Every constructor chains to
 * the parameterless one, which starts with empty lists and an unbounded range, then overwrites the
 * range and adds items. The Add methods return this, so calls can be chained.
 */
using System;
using System.Collections.Generic;

namespace Grid
{
	[Serializable]
	public class MeteringHolesRequestParams
	{
		private List<int> _objectIds;
		private List<ChannelDescription> _channels;
		private DateTime _begin;
		private DateTime _end;

		public IEnumerable<int> ObjectIds
		{
			get { return _objectIds; }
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

		/// <summary>
		/// Defaults: no objects, no channels, range from DateTime.MinValue to DateTime.MaxValue.
		/// </summary>
		public MeteringHolesRequestParams()
		{
			_objectIds = new List<int>();
			_channels = new List<ChannelDescription>();
			_begin = DateTime.MinValue;
			_end = DateTime.MaxValue;
		}
		
		/// <summary>
		/// The order of begin and end is not checked here.
		/// </summary>
		public MeteringHolesRequestParams(ChannelDescription channel, DateTime begin, DateTime end)
			: this()
		{
			_begin = begin;
			_end = end;
			AddChannel(channel);
		}

		public MeteringHolesRequestParams(IEnumerable<ChannelDescription> channels, DateTime begin, DateTime end)
			: this()
		{
			_begin = begin;
			_end = end;
			AddChannels(channels);
		}

		public MeteringHolesRequestParams(int objectId, ChannelDescription channel, DateTime begin, DateTime end)
			: this()
		{
			_begin = begin;
			_end = end;
			AddChannel(channel);
			AddObject(objectId);
		}

		/// <summary>
		/// Ids are appended as given, so a repeated id appears twice.
		/// </summary>
		public MeteringHolesRequestParams AddObject(int objectId)
		{
			_objectIds.Add(objectId);
			return this;
		}

		public MeteringHolesRequestParams AddObject(IEnumerable<int> objectIds)
		{
			_objectIds.AddRange(objectIds);
			return this;
		}

		/// <summary>
		/// Channels are appended without the duplicate check that MeteringsRequest3.AddChannel
		/// performs.
		/// </summary>
		public MeteringHolesRequestParams AddChannel(ChannelDescription channel)
		{
			_channels.Add(channel);
			return this;
		}

		public MeteringHolesRequestParams AddChannels(IEnumerable<ChannelDescription> channels)
		{
			_channels.AddRange(channels);
			return this;
		}
	}
}
