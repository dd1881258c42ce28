/*
 * Records a span from Begin to End for one object-channel identity; the fields are set only by the
 * constructors and serialized as a data contract.
 */
using System;
using System.Runtime.Serialization;
using Grid.Measures;

namespace Grid
{
	[Serializable]
	[DataContract]
	public class MeteringHole
	{
		[DataMember]
		private IdentityChannelDescription _identity;
		[DataMember]
		private DateTime _begin;
		[DataMember]
		private DateTime _end;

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

		public MeteringHole(IdentityChannelDescription identity, DateTime begin, DateTime end)
		{
			_identity = identity;
			_begin = begin;
			_end = end;
		}

		/// <summary>
		/// Builds the identity from the object id and channel fields and chains to the main
		/// constructor; neither constructor checks that Begin precedes End.
		/// </summary>
		public MeteringHole(int objectId, Measures.Type type, IntervalType intervalType, ValueInterpretation valueInterpretation, DateTime begin, DateTime end) 
			: this(new IdentityChannelDescription(objectId, type, intervalType, valueInterpretation), begin, end)
		{
		}
	}
}
