/*
 * Immutable, data-contract-serializable request point: an object id plus a flag that
 * MeteringRequestParams2.ToRequest3 turns into recursive point aggregation.
 */
using System;
using System.Runtime.Serialization;

namespace Grid
{
	[Serializable]
	[DataContract]
	public class RequestPoint
	{
		[DataMember] private int _objectId;
		[DataMember] private bool _recursive;

		public RequestPoint(int objectId, bool recursive)
		{
			_objectId = objectId;
			_recursive = recursive;
		}

		public int ObjectId
		{
			get { return _objectId; }
		}

		public bool Recursive
		{
			get { return _recursive; }
		}
	}
}
