/*
 * Exposes a controller's accounting settings as integer properties over the object model. The
 * constructor builds an AccountingKPConfigProperties from the controller's object to find the
 * settings node. Each getter reads its property and falls back to 0. Each setter writes its
 * property and then raises PropertiesChanged.
 */
using Grid;
using System;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
	public class AccountingKPConfig : BaseConfig
	{
		private readonly Controller _controller;

		public AccountingKPConfig(Controller controller, IObjectBase @object)
			: base(controller, @object)
		{
			_controller = controller;
			// The properties come from the controller's object, not from the @object argument
			// passed to the base constructor.
			Properties = new AccountingKPConfigProperties(_controller.Object);
		}

		public int PeriodIntegrationCommercial
		{
			get { return Properties.PeriodIntegrationCommercialAccounting.Get(0); }
			set { Properties.PeriodIntegrationCommercialAccounting.Set(value); SetPropertiesChangedEvent(); }
		}

		public int PeriodIntegrationTechnical
		{
			get { return Properties.PeriodIntegrationTechnicalAccounting.Get(0); }
			set { Properties.PeriodIntegrationTechnicalAccounting.Set(value); SetPropertiesChangedEvent(); }
		}

		public int DataStorageDepthInDay
		{
			get { return Properties.DayDataStorageDeep.Get(0); }
			set { Properties.DayDataStorageDeep.Set(value); SetPropertiesChangedEvent(); }
		}

		public int DataStorageDepthInYear
		{
			get { return Properties.YearDataStorageDeep.Get(0); }
			set { Properties.YearDataStorageDeep.Set(value); SetPropertiesChangedEvent(); }
		}

		public IObjectBase ConfigObject
		{
			get { return Properties.ConfigObject; }
		}

		public AccountingKPConfigProperties Properties { get; private set; }
		public event EventHandler PropertiesChanged;

		private void SetPropertiesChangedEvent()
		{
			// The event is raised only when there are subscribers, and the handler field is passed
			// by reference to the Raise extension.
			if(PropertiesChanged != null) EventArgs.Empty.Raise(this, ref PropertiesChanged);
		}
	}
}
