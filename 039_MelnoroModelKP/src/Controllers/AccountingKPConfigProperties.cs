using Grid;

namespace Melnoro.Model.KP.Controllers
{
	/// <summary>
	/// Resolves the integration child once at construction; if it is absent, every property returns
	/// null.
	/// </summary>
	public class AccountingKPConfigProperties
	{
		private readonly IObjectBase _object;

		public AccountingKPConfigProperties(IObjectBase controller)
		{
			_object = controller.ChildOfType(GC.O.IntegrationFromRef);
		}

		public IPropertyBase PeriodIntegrationCommercialAccounting
		{
			get
			{
				return _object?[GC.P.ArIntegrationDataInterval];
			}
		}

		public IPropertyBase PeriodIntegrationTechnicalAccounting
		{
			get
			{
				return _object?[GC.P.ArTechnicalAccountingInterval];
			}
		}

		/// <summary>
		/// Day and year storage depths are kept as separate properties.
		/// </summary>
		public IPropertyBase DayDataStorageDeep
		{
			get
			{
				return _object?[GC.P.AccountingKPDayParametersDataSaveInterval];
			}
		}

		public IPropertyBase YearDataStorageDeep
		{
			get
			{
				return _object?[GC.P.AccountingKPYearParametersDataSaveInterval];
			}
		}

		public IObjectBase ConfigObject
		{
			get { return _object; }
		}
	}
}
