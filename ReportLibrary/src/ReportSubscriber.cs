/*
 * Builds report-side views of a grid connection point: the meter installed there, the subscriber
 * with its contract and an address found by walking up the object tree, and the link to its
 * transformer substation. ReportConnectionPoint creates its meter and subscriber lazily on first
 * read. A ReportMeter built from an agent or point object creates its own ReportConnectionPoint
 * that points back to it. The Null subclasses blank out the address or the meter number.
 */
using System;
using System.Linq;
using Grid;
using NLog;

namespace ReportLibrary
{
	public class ReportSubscriber
	{
		public ReportConnectionPoint ConnectionPoint { get; set; }
		public IObjectBase Contract { get; set; }
		public string Name
		{
			get
			{
				if (Subscriber == null)
					return string.Empty;
				return Subscriber.Name;
			}
		}
		public string SubscribNumber
		{
			get
			{
				if (Contract == null)
					return string.Empty;
				return Contract.Name;
			}
		}
		public IObjectBase Region { get; set; }
		public IObjectBase Settlement { get; set; }
		public IObjectBase Street { get; set; }
		public IObjectBase Building { get; set; }
		public IObjectBase Flat { get; set; }
		public IObjectBase Subscriber { get; set; }
		public virtual string Address 
		{
			get
			{
				// All three parts must be present; Settlement and Region are not used here.
				if (Street != null &&
					Building != null &&
					Flat != null)
				{
					return Street.Name + " " + Building.Name + " " + Flat.Name;
				}
				return string.Empty;
			}
		}

		public ReportSubscriber(ReportConnectionPoint connectionPoint)
		{
			// These lines sit outside the try, so an exception here reaches the caller.
			var contract = connectionPoint.ConnectionPointObject.ChildOfType(ObjectConsts.LSV);
			Contract = contract;
			ConnectionPoint = connectionPoint;
			// Walks up from the connection point through flat, building, street, settlement and
			// region. A NullReferenceException at any step is logged and swallowed, leaving that
			// level and every level above it null.
			try
			{
				Subscriber = contract.ChildOfType(ObjectConsts.Subscriber);
				Flat = connectionPoint.ConnectionPointObject.ParentOfType(ObjectConsts.Kvartira);
				Building = Flat.ParentOfType(ObjectConsts.House);
				Street = Building.ParentOfType(ObjectConsts.Street);
				Settlement = Street.ParentOfType(ObjectConsts.Settlement);
				Region = Settlement.ParentOfType(ObjectConsts.Region);
			}
			catch (NullReferenceException ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex, "Ошибка при создании потребителя для точки" + ConnectionPoint.ConnectionPointObject.Name);
			}

		}

	}

	public class NullReportSubscriber : ReportSubscriber
	{
		public override string Address
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// The base constructor still runs the full tree lookup; only Address is blanked.
		/// </summary>
		public NullReportSubscriber(ReportConnectionPoint connectionPoint)
			: base(connectionPoint)
		{
		}
	}

	public class ReportMeter
	{
		public IObjectBase Agent;
		public IObjectBase MeterObject;
		public ReportConnectionPoint ConnectionPoint;
		public string MeterNumber;
		public bool IsActive;
		/// <summary>
		/// A connection point object wins in both Id properties; they differ only in whether the
		/// meter or the agent Id comes next, and -1 means none was found.
		/// </summary>
		public int QueryId
		{
			get
			{
				if (ConnectionPoint != null && ConnectionPoint.ConnectionPointObject != null)
				{
					return ConnectionPoint.ConnectionPointObject.Id;
				}
				if (MeterObject != null)
				{
					return MeterObject.Id;
				}
				if (Agent != null)
				{
					return Agent.Id;
				}
				return -1;
			}
		}
		public int QueryIdAgentFirst
		{
			get
			{
				if (ConnectionPoint != null && ConnectionPoint.ConnectionPointObject != null)
				{
					return ConnectionPoint.ConnectionPointObject.Id;
				}
				if (Agent != null)
				{
					return Agent.Id;
				}
				if (MeterObject != null)
				{
					return MeterObject.Id;
				}
				return -1;
				}
		}
		public ReportMeter(ReportConnectionPoint connectionPoint)
		{
			ConnectionPoint = connectionPoint;
			// Takes the first meter-agent child; IsActive is not read on this path and stays
			// false.
			Agent = connectionPoint.ConnectionPointObject.Children().FirstOrDefault(o => o.IsMeterAgent());
			if (Agent != null)
			{
				MeterObject = Agent.DeviceForAgent();
				MeterNumber = Agent.Get<string>(PropertyType.PropNumberSI);
			}
		}
		public ReportMeter(IObjectBase agentOrCP)
		{
			IObjectBase cp;
			// Given a connection point, the agent is its AgentController child; given an agent,
			// the connection point is its BalancePoint parent.
			if (agentOrCP.IsConnectionPoint())
			{
				Agent = agentOrCP.ChildOfType(ObjectType.AgentController);
				cp = agentOrCP;
			}
			else
			{
				Agent = agentOrCP;
				cp = agentOrCP.ParentOfType(ObjectConsts.BalancePoint);
			}
			if (Agent != null)
			{
				MeterObject = Agent.DeviceForAgent();
				MeterNumber = Agent.Get<string>(PropertyType.PropNumberSI);
				IsActive = Agent.Get<bool>(PropertyType.PropIsActive);
			}
			// Passing this presets the new connection point's Meter, so reading Meter there
			// returns this instance instead of building another.
			ConnectionPoint = new ReportConnectionPoint(cp, this);
		}
	}

	public class NullReportMeter : ReportMeter
	{
		public NullReportMeter(ReportConnectionPoint connectionPoint) : base(connectionPoint)
		{
			// Overwrites any number the base constructor read from the agent.
			MeterNumber = string.Empty;
		}
	}

	public class ReportConnectionPoint
	{
		public IObjectBase ConnectionPointObject;
		ReportMeter _meter;
		ReportSubscriber _subscriber;
		ReportTransformerSubstation _transformerSubstation;

		public ReportMeter Meter
		{
			get { return _meter ?? (_meter = GetMeter()); }
			set { _meter  = value; }
		}

		public ReportSubscriber Subscriber
		{
			// GetSubscriber returns null when no contract is found, so each read repeats the
			// lookup, and any logging, until a value is set.
			get { return _subscriber ?? (_subscriber = GetSubscriber()); }
			set { _subscriber = value; }
		}

		public ReportTransformerSubstation TransformerSubstation
		{
			get 
			{
				return _transformerSubstation;
			}
			set
			{
				_transformerSubstation = value;
			}
		}

		public ReportConnectionPoint(IObjectBase connectionPoint,ReportTransformerSubstation transformerSubstation)
		{
			ConnectionPointObject = connectionPoint;
			TransformerSubstation = transformerSubstation;
		}
		public ReportConnectionPoint(IObjectBase connectionPoint,ReportMeter meter)
		{
			ConnectionPointObject = connectionPoint;
			Meter = meter;
		}
		public ReportConnectionPoint(IObjectBase connectionPoint)
		{
			ConnectionPointObject = connectionPoint;
		}

		public ReportMeter GetMeter()
		{
			return new ReportMeter(this);
		}

		public ReportSubscriber GetSubscriber()
		{
			var subscriber = new ReportSubscriber(this);
			return subscriber.Contract != null ? subscriber : null;
		}
	}
}
