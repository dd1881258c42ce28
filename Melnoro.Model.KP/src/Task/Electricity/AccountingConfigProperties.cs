/*
 * Gives named access to the accounting settings stored on the controller's object, one
 * IPropertyBase per PropertyType key. AccountingConfig reads and writes through these properties
 * and supplies the defaults and change events itself; this class only looks the properties up. The
 * object is captured once in the constructor, so every lookup goes to that object even if the
 * controller's Object changes later. Each getter indexes the object on every call, with no
 * caching.
 */
using System;
using Grid;

namespace Melnoro.Model.KP.Task.Electricity
{
	public class AccountingConfigProperties
	{
		/// <summary>
		/// Property container that every getter indexes into; it is fixed at construction.
		/// </summary>
		private readonly IObjectBase _object;


		public AccountingConfigProperties(Controller controller)
		{
			_object = controller.Object;
		}


		/// <summary>
		/// Defaults such as false for the Boolean flags are applied by AccountingConfig, not here.
		/// </summary>
		public IPropertyBase UseDeviceCoef
		{
			get { return _object[PropertyType.PropAccountingConfigUseDeviceCoef]; }
		}

		public IPropertyBase UseModules
		{
			get { return _object[PropertyType.PropAccountingConfigUseModules]; }
		}

		public IPropertyBase UseScheduling
		{
			get { return _object[PropertyType.PropAccountingConfigUseScheduling]; }
		}

		public IPropertyBase CommonDataPriority
		{
			get { return _object[PropertyType.PropAccountingConfigCommonDataPriority]; }
		}

	    public IPropertyBase EventLogQueryPeriod {
	        get { return _object[PropertyType.PropAccountingConfigEventLogQueryPeriod]; }
	    }

	    public IPropertyBase IntegrationCommercialAccountingPeriod {
	        get { return _object[PropertyType.PropAccountingConfigIntegrationCommercialAccountingPeriod]; }
	    }

	    public IPropertyBase IntegrationTechnicalAccountingPeriod {
	        get { return _object[PropertyType.PropAccountingConfigIntegrationTechnicalAccountingPeriod]; }
	    }

	    public IPropertyBase DaylightTransitionRules {
	        get { return _object[PropertyType.PropAccountingConfigDaylightTransitionRules]; }
	    }

	    public IPropertyBase AuxDataPriority {
	        get { return _object[PropertyType.PropAccountingConfigAuxDataPriority]; }
	    }

	    public IPropertyBase CommProfilePriority {
	        get { return _object[PropertyType.PropAccountingConfigCommProfilePriority]; }
	    }

	    public IPropertyBase IndicationPriority {
	        get { return _object[PropertyType.PropAccountingConfigIndicationPriority]; }
	    }

	    public IPropertyBase EventsPriority {
	        get { return _object[PropertyType.PropAccountingConfigEventsPriority]; }
	    }

	    public IPropertyBase TechProfilePriority {
	        get { return _object[PropertyType.PropAccountingConfigTechProfilePriority]; }
	    }

        public IPropertyBase CompatibilityMode
        {
            get { return _object[PropertyType.PropAccountingConfigCompatibilityMode]; }
        }

        public IPropertyBase SaveTechProfileAsComm
        {
            get { return _object[PropertyType.PropAccountingConfigSaveTechProfileAsComm]; }
        }

        public IPropertyBase ConsiderTimeTransitionRules {
            get { return _object[PropertyType.PropAccountingConfigConsiderTimeTransitionRules]; }
        }

        /// <summary>
        /// Holds the data format that AccountingConfig exposes as UchetSpace.
        /// </summary>
        public IPropertyBase DataFormat {
            get { return _object[PropertyType.PropAccountingConfigDataFormat]; }
        }

		/// <summary>
		/// Backs the private ID counter in AccountingConfig; its Definition.MaxValue also sets the
		/// ID limit.
		/// </summary>
		public IPropertyBase MaxIdCounterUchet
		{
			get { return _object[PropertyType.PropAccountingConfigMaxIdCounterUchet]; }
		}

        /// <summary>
        /// AccountingConfig ignores this stored value when the Linux accounting-mode check fails.
        /// </summary>
        public IPropertyBase AccountingMode
        {
            get { return _object[PropertyType.PropAccountingConfigAccountingMode]; }
        }

        public IPropertyBase PollingDepthAtInitiallization
        {
            get { return _object[PropertyType.PropAccountingConfigPollingDepthAtInitiallization]; }
        }
	}
}
