/*
 * Models IU communication channels whose settings live on an underlying IObjectBase. ChannelIU
 * reads and writes each setting through ChannelIUProperties, which looks up the matching
 * PropertyType on that object at every access. ChannelIU_LAN adds the gateway address and port
 * and, under an AgentMeter parent, derives ComId from the meter. EqualitySimpleComparerChannelIU
 * treats two channels as equal when their type and SelectInterface match and a hash over the
 * settings relevant to that channel kind matches. ChannelIU.ToString prints that same hash.
 */
using System;
using System.Collections.Generic;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ASUTP;
using CEE = Melnoro.IKPBasis.CEE;

namespace Melnoro.Model.KP.Channels
{
	public class ChannelIU_LAN : ChannelIU
	{
		internal ChannelIU_LAN(AgentDevice agent, IObjectBase channel)
			: base(agent, channel) { }

		/// <summary>
		/// IP-адес шлюза
		/// </summary>
		public string IpAddress
		{
			get { return Properties.IpAddress.Get(String.Empty); }
			set { Properties.IpAddress.Set(value); }
		}

		/// <summary>
		/// IP-порт шлюза
		/// </summary>
		public int Port
		{
			get { return Properties.Port.Get(0); }
			set { Properties.Port.Set(value); }
		}

		public override int ComId
		{
			get
			{
				// Only an AgentMeter parent derives the id, from ID_IED through ShiftComIDOnLan
				// when ID_IEDParameter is set and from ID_CEE otherwise; any other parent falls
				// back to the stored ChannelIU_ComId value.
				var agent = Parent as AgentMeter;
				if (agent == null)
					return base.ComId;

				return agent.ID_IEDParameter != null ? agent.ID_IED.ShiftComIDOnLan() : agent.ID_CEE.ShiftComIDOnLan();
			}

			set
			{
				// The value is always stored, even though the getter ignores the stored value
				// under an AgentMeter parent.
				base.ComId = value;
			}
		}

	}

	/// <summary>
	/// Compares IU channels by the settings that matter for each channel kind, so two distinct
	/// objects describing the same link count as equal.
	/// </summary>
	public class EqualitySimpleComparerChannelIU : IEqualityComparer<ChannelIU>
	{
		public bool Equals(ChannelIU x, ChannelIU y)
		{
			if (ReferenceEquals(x, y)) return true;

			if (x.GetType() != y.GetType() ||
				x.SelectInterface != y.SelectInterface) return false;

			// Type and SelectInterface already match here, so the remaining settings are compared
			// only through their combined hash, and a hash collision also counts as equal.
			return GetHashCode(x) == GetHashCode(y);
		}

		public int GetHashCode(ChannelIU obj)
		{
			// A LAN channel is identified only by type, ComId, trimmed IP address and port, so
			// surrounding spaces in the address and all serial settings are ignored.
			var lan = obj as ChannelIU_LAN;
			if (lan != null)
				return HashHelper.GetHashCode(obj.GetType(), lan.ComId, lan.IpAddress.Trim(), lan.Port);

			int result = HashHelper.GetHashCode(obj.GetType(), obj.SelectInterface,
								obj.CommandRepeat, obj.TimeOut, obj.TypeReserve, obj.Baudrate);

			// A CAN channel uses just the common fields above.
			var can = obj as ChannelIU_CAN;

			if (can != null)
				return result;

			// An RS channel adds its framing: data bits, parity and stop bits.
			var rs = obj as ChannelIU_RS;
			if (rs != null)
				return HashHelper.GetHashCode(result, rs.DataBits, rs.Parity, rs.StopBits);

			// Any other ChannelIU type hashes to 0, so Equals tells such channels apart only by
			// type and SelectInterface.
			return 0;
		}
	}

	public class ChannelIU : ChannelKP
	{
		private readonly ChannelIUProperties _properties;

		internal ChannelIU(AgentDevice agent, IObjectBase channel)
			: base(agent, channel)
		{
			_properties = new ChannelIUProperties(channel);
		}

		public AgentDevice ParentAgent
		{
			get { return Parent as AgentDevice; }
		}

		public int TimeOut
		{
			get { return Properties.TimeOut.Get(0); }
			set { Properties.TimeOut.Set(value); }
		}

		private const string DelayTxRxTemplate = "{0}/{1}";

		/// <summary>
		/// A DelayTxRx of 20 gives "20/20", while any negative value, including the -1 passed to
		/// Get, gives an empty string.
		/// </summary>
		public string DelayTxRxCommon
		{
			get
			{
				if (DelayTxRx >= 0)
					return String.Format(DelayTxRxTemplate, DelayTxRx, DelayTxRx);

				return String.Empty;
			}
		}

		public int DelayTxRx
		{
			get { return Properties.DelayTxRx.Get(-1); }
			set { Properties.DelayTxRx.Set(value); }
		}

		public int TimeoutBetweenBytes
		{
			get { return Properties.TimeoutBetweenBytes.Get(15); }
			set { Properties.TimeoutBetweenBytes.Set(value); }
		}

		public bool FlexibleTimeoutAnswer
		{
			get { return Properties.FlexibleTimeoutAnswer.Get(false); }
			set { Properties.FlexibleTimeoutAnswer.Set(value); }
		}

		public int CommandRepeat
		{
			get { return Properties.CommandRepeat.Get(2); }
			set { Properties.CommandRepeat.Set(value); }
		}

		public int Baudrate
		{
			get { return Properties.Baudrate.Get(9600); }
			set { Properties.Baudrate.Set(value); }
		}

		public int DataBits
		{
			get { return Properties.DataBits.Get(8); }
			set { Properties.DataBits.Set(value); }
		}

		public int StopBits
		{
			get { return Properties.StopBits.Get(1); }
			set { Properties.StopBits.Set(value); }
		}

		public string Parity
		{
			get { return Properties.Parity.Get("N"); }
			set { Properties.Parity.Set(value); }
		}
		public TypeReserveIED TypeReserve
		{
			get { return Properties.TypeReserve.Get<TypeReserveIED>(TypeReserveIED.Empty); }
			set { Properties.TypeReserve.Set(value); }
		}

		/// <summary>
		/// This property is virtual so that ChannelIU_LAN can derive the id from its meter; -1 is
		/// passed to Get here.
		/// </summary>
		public virtual int ComId 
		{
			get { return Properties.ComId.Get(-1); } 
			set { Properties.ComId.Set(value); }
		}

		public override string ToString()
		{
			var comparer = new EqualitySimpleComparerChannelIU();
			return String.Format("[{0}] {1} Hash={2}", ComId.ToString(), Parent.NameView, comparer.GetHashCode(this).ToString());
		}

		public ChannelIUProperties Properties
		{
			get { return _properties; }
		}
	}

	/// <summary>
	/// Maps each IU setting to its PropertyType key on the wrapped channel object; every getter
	/// indexes the object anew, so no property handle is cached.
	/// </summary>
	public class ChannelIUProperties
	{
		private readonly IObjectBase _channel;
		public ChannelIUProperties(IObjectBase channel)
		{
			_channel = channel;
		}
		//ComId
		public IPropertyBase ComId
		{
			get { return _channel[PropertyType.ChannelIU_ComId]; }
		}
		//TypeReserveIED
		public IPropertyBase TypeReserve
		{
			get { return _channel[PropertyType.ChannelIU_TypeReserveIED]; }
		}
		public IPropertyBase TimeOut
		{
			get { return _channel[PropertyType.ChannelIU_TimeOut]; }
		}

		public IPropertyBase DelayTxRx
		{
			get { return _channel[PropertyType.DelayTxRx]; }
		}

		public IPropertyBase TimeoutBetweenBytes
		{
			get { return _channel[PropertyType.TimeoutBetweenBytes]; }
		}

		public IPropertyBase FlexibleTimeoutAnswer
		{
			get { return _channel[PropertyType.FlexibleTimeoutAnswer]; }
		}


		public IPropertyBase CommandRepeat
		{
			get { return _channel[PropertyType.ChannelIU_CommandRepeat]; }
		}

		public IPropertyBase IpAddress
		{
			get { return _channel[PropertyType.IPAddress]; }
		}

		public IPropertyBase Port
		{
			get { return _channel[PropertyType.Port]; }
		}

		public IPropertyBase DataBits
		{
			get { return _channel[PropertyType.ChannelIU_DataBits]; }
		}
		public IPropertyBase StopBits
		{
			get { return _channel[PropertyType.ChannelIU_StopBits]; }
		}
		public IPropertyBase Baudrate
		{
			get { return _channel[PropertyType.ChannelIU_Baudrate]; }
		}
		public IPropertyBase Parity
		{
			get { return _channel[PropertyType.ChannelIU_Parity]; }
		}
		public IPropertyBase CheckBusyChannel
		{
			get { return _channel[PropertyType.ChannelIU_CheckBusyChannel]; }
		}

		public IPropertyBase SwitchSpeed
		{
			get { return _channel[PropertyType.ChannelIU_SwitchSpeed]; }
		}
	}
}
