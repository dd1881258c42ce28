/*
 * Carries one chunk of a metering response: the request it answers, its position among that
 * request's chunks and whether it is the final one.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Grid
{
	[Serializable]
	[DataContract]
	public class MeteringPacket
	{
		[DataMember]
		private int _requestId;
		[DataMember]
		private bool _isLast;
		[DataMember]
		private Metering2[] _data;
		[DataMember]
		private int _index;

		public int RequestId
		{
			get { return _requestId; }
		}

		public int Index
		{
			get { return _index; }
		}

		public bool IsLast
		{
			get { return _isLast; }
		}

		public Metering2[] Data
		{
			get { return _data; }
		}
		/// <summary>
		/// Leaves Data null and every other field at its default.
		/// </summary>
		public MeteringPacket()
		{
		}

		public MeteringPacket(int requestId, int index, bool isLast, System.Collections.Generic.IEnumerable<Metering2> meterings)
		{
			_requestId = requestId;
			_index = index;
			_isLast = isLast;
			// ToArray snapshots the sequence, so later changes to the source do not reach the
			// packet; a null sequence throws ArgumentNullException.
			_data = meterings.ToArray();
		}
	}
}
