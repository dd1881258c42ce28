/*
 * Binds an object id to a ChannelDescription, forwards the channel's type, interval and
 * interpretation through its own getters, and gives value equality over the id plus the channel.
 * GetList builds every object-channel pair from an object sequence and a channel sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Grid.Measures;

namespace Grid
{
	[Serializable]
	[DataContract]
	public class IdentityChannelDescription : IEquatable<IdentityChannelDescription>
	{
		[DataMember]
		private int _idObject;
		[DataMember]
		private ChannelDescription _channel;

		public int IdObject
		{
			get { return _idObject; }
		}

		public Measures.Type Type
		{
			// These forwarding getters dereference Channel, so they need a non-null channel, while
			// hashing and equality accept a null one.
			get { return Channel.Type; }
		}

		public ValueInterpretation ValueInterpretation
		{
			get { return Channel.ValueInterpretation; }
		}

		public IntervalType IntervalType
		{
			get { return Channel.IntervalType; }
		}

		public ChannelDescription Channel
		{
			get { return _channel; }
		}

		public IdentityChannelDescription(int idObject, ChannelDescription channel)
		{
			_idObject = idObject;
			_channel = channel;
		}

		public IdentityChannelDescription(int idObject,
			Measures.Type type, IntervalType intervalType, ValueInterpretation valueInterpretation)
		{
			_idObject = idObject;
			_channel = new ChannelDescription(type, intervalType, valueInterpretation);
		}

		/// <summary>
		/// Builds the cross product in object-major order: objects {5, 6} with channels {A, B} give
		/// (5,A), (5,B), (6,A), (6,B); the channel sequence is enumerated once per object.
		/// </summary>
		public static IList<IdentityChannelDescription> GetList(IEnumerable<int> objects,
			IEnumerable<ChannelDescription> channels)
		{
			return objects.SelectMany(o => channels, (o, ch) => new IdentityChannelDescription(o, ch)).ToList();
		}

		public static IList<IdentityChannelDescription> GetList(IEnumerable<IObjectBase> objects,
			IEnumerable<ChannelDescription> channels)
		{
			// Takes each object's Id and delegates to the id-based overload, so the result holds
			// only ids.
			return GetList(objects.Select(o => o.Id), channels);
		}

		#region comparisions

		public override int GetHashCode()
		{
			unchecked
			{
				// A null channel contributes 0, so hashing does not throw; id 2 with a null
				// channel hashes to 794.
				return (IdObject * 397) ^ (Channel != null ? Channel.GetHashCode() : 0);
			}
		}

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (other.GetType() != GetType())
			{
				return false;
			}
			return Equals((IdentityChannelDescription)other);
		}

		public bool Equals(IdentityChannelDescription other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Static Equals tolerates a null channel on either side, then falls through to
			// ChannelDescription's triple comparison.
			return IdObject == other.IdObject && Equals(Channel, other.Channel);
		}

		public static bool operator ==(IdentityChannelDescription id1, IdentityChannelDescription id2)
		{
			if ((object)id1 == null || (object)id2 == null)
			{
				return Equals(id1, id2);
			}
			return id1.Equals(id2);
		}

		public static bool operator !=(IdentityChannelDescription id1, IdentityChannelDescription id2)
		{
			if ((object)id1 == null || (object)id2 == null)
			{
				return !Equals(id1, id2);
			}
			return !id1.Equals(id2);
		}
		
		#endregion
	}
}
