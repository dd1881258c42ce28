/*
 * Names an object whose meterings are requested, together with how the point is aggregated;
 * equality and hashing cover both values.
 */
using System;
using System.Runtime.Serialization;

namespace Grid
{
	/// <summary>
	/// Точка для которой запрашиваются измерения
	/// </summary>
	[Serializable]
	[DataContract]
	public class RequestPoint3 
	{
		[DataMember]
		private int _objectId;
		[DataMember]
		private PointAggregation _pointAggregation;

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		public int ObjectId { get { return _objectId; } }

		public PointAggregation PointAggregation
		{
			get { return _pointAggregation; }
		}


		/// <summary>
		/// Конструктор запроса измерений для зафиксированной точки
		/// </summary>
		/// <param name="objectId">Идентификатор зафиксированной в АП точки</param>
		public RequestPoint3(int objectId) 
		{
			_objectId = objectId;
			// Without an explicit mode, the point uses PointAggregation.None.
			_pointAggregation = PointAggregation.None;
		}

		public RequestPoint3(int objectId, PointAggregation pointAggregation)
		{
			_objectId = objectId;
			_pointAggregation = pointAggregation;
		}

		public override string ToString()
		{
			// Object 12 with no aggregation prints as "ID:12(None)".
			return string.Format("ID:{0}({1})", ObjectId, PointAggregation);
		}

		#region comparisions
		public virtual bool Equals(RequestPoint3 other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return ObjectId == other.ObjectId && PointAggregation == other.PointAggregation;
		}

		public override int GetHashCode()
		{
			// Object 3 with aggregation value 0 hashes to 3*397 = 1191.
			return (_objectId*397) ^ (int)_pointAggregation;
		}

		public override bool Equals(object other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// The exact type check keeps a derived instance from comparing equal to a base
			// instance.
			if (other.GetType() != GetType()) return false;
			return Equals((RequestPoint3) other);
		}
		#endregion
	}
}
