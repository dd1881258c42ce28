/*
 * Finds a controller's accounting settings child and hands out its property handles by type. All
 * accessors use the child found once in the constructor, so they return null when the lookup found
 * nothing.
 */
using Grid;

namespace Melnoro.Model.KP.Controllers
{
	public class AccountingKPConfigProperties
	{
		private readonly IObjectBase _object;

		public AccountingKPConfigProperties(IObjectBase controller)
		{
			// The parameter is the controller's object, and the child of the accounting config
			// type is searched under it.
			_object = controller.ChildOfType(ObjectConsts.MelnoroAccountingElectricityConfigKPR01);
		}

		public IPropertyBase PeriodIntegrationCommercialAccounting
		{
			get
			{
				return _object?[PropertyType.PeriodIntegrationCommercialAccounting];
			}
		}

		public IPropertyBase PeriodIntegrationTechnicalAccounting
		{
			get
			{
				return _object?[PropertyType.PeriodIntegrationTechnicalAccounting];
			}
		}

		public IPropertyBase DayDataStorageDeep
		{
			get
			{
				return _object?[PropertyType.DayDataStorageDeep];
			}
		}

		public IPropertyBase YearDataStorageDeep
		{
			get
			{
				return _object?[PropertyType.YearDataStorageDeep];
			}
		}

		/// <summary>
		/// Callers get the child node itself, which is null when the lookup found nothing.
		/// </summary>
		public IObjectBase ConfigObject
		{
			get { return _object; }
		}
	}
}
