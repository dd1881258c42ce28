/*
 * Wraps a transformer substation object and collects its connection points from the scheme tree.
 * FillConnectionPoints must run before the metering and point-listing methods; until then
 * ConnectionPoints is null and those methods return no points for it. GetFromEstps only creates
 * wrappers and does not fill them.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using NLog;

namespace ReportLibrary
{
	public class ReportTransformerSubstation
	{
		public IObjectBase ESTPObject;
		public ReportConnectionPoint BalancePoint;
		public IObjectBase DmTPObject;
		public List<ReportConnectionPoint> ConnectionPoints;

		public ReportTransformerSubstation(IObjectBase ESTP)
		{
			ESTPObject = ESTP;
		}

		public void FillConnectionPoints()
		{
			DmTPObject = ESTPObject.ChildOfType(ObjectConsts.Scheme).ChildOfType(ObjectConsts.SchemeNode).ChildOfType(ObjectConsts.DmTP);
			var LinesNode = DmTPObject.ChildOfType(ObjectConsts.LinesNode);

			var balancePoint = LinesNode.ChildOfType(ObjectConsts.BalancePoint);
			if (balancePoint != null)
			{
				BalancePoint = new ReportConnectionPoint(balancePoint, this);
			}
			var LineObjects = new HashSet<IObjectBase>();
			// Every BalancePoint in the tree under the lines node becomes a connection point,
			// except the one taken as BalancePoint; the HashSet drops duplicates.
			foreach (var connectionPoint in LinesNode.GetChildFromTree(ObjectConsts.BalancePoint))
			{
				if (BalancePoint == null || connectionPoint != BalancePoint.ConnectionPointObject)
				{
					LineObjects.Add(connectionPoint);
				}
			}
			ConnectionPoints = new List<ReportConnectionPoint>();
			foreach (var point in LineObjects)
			{
				ConnectionPoints.Add(new ReportConnectionPoint(point, this));
			}
		}

		public IEnumerable<Metering> GetMeteringsForConsumers(IEnumerable<Metering> meterings)
		{
			var returnMeterings = new List<Metering>();
			if (meterings != null &&
				ConnectionPoints != null)
			{
				foreach (var connectionPoint in ConnectionPoints)
				{
					// Results are grouped in connection point order. The BalancePoint's own
					// meterings are not included, and meterings are scanned once per point.
					returnMeterings.AddRange(meterings.Where(metering => metering.IdObject == connectionPoint.ConnectionPointObject.Id));
				}
			}
			return returnMeterings;
		}

		public IEnumerable<IObjectBase> GetAllConnectionPointObjects()
		{
			var connectionPoints = new List<IObjectBase>();
			if (BalancePoint != null && BalancePoint.ConnectionPointObject != null)
			{
				connectionPoints.Add(BalancePoint.ConnectionPointObject);
			}
			if (ConnectionPoints != null)
			{
				connectionPoints.AddRange(ConnectionPoints.Where(conpoint => conpoint != null).Select(conpoint => conpoint.ConnectionPointObject));
			}
			return connectionPoints;
		}

		/// <summary>
		/// Works as an iterator: wrappers are made only as the result is enumerated, and each
		/// enumeration makes new ones.
		/// </summary>
		public static IEnumerable<ReportTransformerSubstation> GetFromEstps(IEnumerable<IObjectBase> estps, bool isCheckForScheme)
		{
			if (isCheckForScheme)
			{
				foreach (var estp in estps)
				{
					if (estp.ChildOfType(ObjectConsts.Scheme) != null)
					{
						yield return new ReportTransformerSubstation(estp);
					}
				}
			}
			else
			{
				foreach (var estp in estps)
				{
					yield return new ReportTransformerSubstation(estp);
				}
			}
		}
	}
}
