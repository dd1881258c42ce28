/*
 * Result of starting a request: its id and the expanded request points, serializable as a data
 * contract. ToArray snapshots the points at construction, while the parameterless constructor
 * leaves the array null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Grid
{
	[Serializable]
	[DataContract]
	public class StartGetResult
	{
		[DataMember]
		private int _requestId;
		[DataMember]
		private ExpandedRequestPoint[] _requestPoints;
		
		public StartGetResult()
		{
		}

		public StartGetResult(int requestId, IEnumerable<ExpandedRequestPoint> requestPoints)
		{
			_requestId = requestId;
			_requestPoints = requestPoints.ToArray();
		}

		public int RequestId
		{
			get { return _requestId; }
		}

		public ExpandedRequestPoint[] RequestPoints
		{
			get { return _requestPoints; }
		}
	}
}
