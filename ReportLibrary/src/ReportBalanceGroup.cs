/*
 * Wraps a balance group object and exposes its plus and minus balance agents as ReportMeter lists,
 * built on first read and then cached. Meters is the plus meters followed by the minus meters, so
 * reading it fills both caches. A null group yields empty lists.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace ReportLibrary
{
	public class ReportBalanceGroup
	{
		List<ReportMeter> _minusMeters;
		List<ReportMeter> _plusMeters;
		List<ReportMeter> _meters;
		
		public ReportBalanceGroup(IObjectBase balanceGroup)
		{
			GroupBase = balanceGroup;
		}
		public IObjectBase GroupBase{ get; private set; }
		public IObjectBase PlusBalance
		{
			get
			{
				if (GroupBase == null)
				{
					return null;
				}
				return GroupBase.ChildOfType(ObjectConsts.PlusBalance);
			}
		}
		public IObjectBase MinusBalance
		{
			get
			{
				if (GroupBase == null)
				{
					return null;
				}
				return GroupBase.ChildOfType(ObjectConsts.MinusBalance);
			}
		}

		public List<ReportMeter> PlusMeters 
		{
			// The list is built once, so later changes to the group's agents are not seen by this
			// instance.
			get { return _plusMeters ?? (_plusMeters = GetPlusMeters().ToList()); }
		}
		public List<ReportMeter> MinusMeters
		{
			get { return _minusMeters ?? (_minusMeters = GetMinusMeters().ToList()); }
		}
		public List<ReportMeter> Meters
		{
			get { return _meters ?? (_meters = new List<ReportMeter>(PlusMeters.Concat(MinusMeters))); }
		}
		public string Name
		{
			get
				{
				return GroupBase.Name;
			}
		}

		IEnumerable<ReportMeter> GetPlusMeters()
		{
			if (GroupBase == null)
			{
				return Enumerable.Empty<ReportMeter>();
			}
			var balancePoints = GroupBase.GetPlusBalanceAgents();
			// Each agent goes through ReportMeter's object constructor, which also looks up its
			// BalancePoint parent.
			return balancePoints.Select(agent => new ReportMeter(agent));
		}
		IEnumerable<ReportMeter> GetMinusMeters()
		{
			if (GroupBase == null)
			{
				return Enumerable.Empty<ReportMeter>();
			}
			var balancePoints = GroupBase.GetMinusBalanceAgents();
			return balancePoints.Select(agent => new ReportMeter(agent));
		}
		public static List<ReportBalanceGroup> GetFromGroupsBase(IEnumerable<IObjectBase> groupsBase)
		{
			// Makes one wrapper per input object, in the same order.
			return groupsBase.Select(group => new ReportBalanceGroup(group)).ToList();
		}
	}
}
