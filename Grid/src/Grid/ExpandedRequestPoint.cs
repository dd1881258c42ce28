/*
 * Pairs an original object id with an object id in data-contract fields, exposed through read-only
 * getters.
 */
using System;
using System.Runtime.Serialization;

namespace Grid
{
	[Serializable]
	[DataContract]
	public class ExpandedRequestPoint
	{
		[DataMember]
		private int _originalObject;
		[DataMember]
		private int _object;

		/// <summary>
		/// Leaves both ids at 0 for serializers that need a parameterless constructor.
		/// </summary>
		public ExpandedRequestPoint()
		{
		}
		
		public ExpandedRequestPoint(int originalObject, int obj)
		{
			_originalObject = originalObject;
			_object = obj;
		}

		public int OriginalObject
		{
			get { return _originalObject; }
		}

		public int Object
		{
			get { return _object; }
		}
	}
}
