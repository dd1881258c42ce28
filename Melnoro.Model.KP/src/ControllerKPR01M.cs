using System;
using global::System.Collections.Generic;
using global::System.Linq;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.InternalMeasurements;

namespace Melnoro.Model.KP
{

	public class ControllerKPR01M : Controller
	{
		public ControllerKPR01M(AgentController agent, IObjectBase controllerAgent)
			: base(agent, controllerAgent)
		{
			// Routing is created in the constructor; HotReserve is never assigned in the code
			// shown.
			this.Routing = new RoutingParametersConfig(this);

			if (this.TypeParam != null)
				this.TypeParam.Changed += new EventHandler<Objects.Properties.ParameterChangedEventArgs>(this.TypeParam_Changed);
		}
		

		#region CAN Module

		/// <summary>
		/// Подсчет количества сетевых интерфейсов LAN (включая wifi)
		/// </summary>
		public int CountLAN
		{
			get { return this.ProbeCapabilities().TotalEthernetTX(); }
		}

		/// <summary>
		/// Подсчет количества последовательных портов RS-485
		/// </summary>
		public int CountRS485
		{
			get { return this.ProbeCapabilities().TotalRS485(); }
		}

		public InterfaceCAN[] InterfacesCAN()
		{
			return this.Interfaces<InterfaceCAN>();
		}

		#endregion

		/// <summary>
		/// Подмодуль(конфигурация) GSM модуля
		/// </summary>
		public GSMModuleConfig GSMModule
		{
			get
			{
				return this.Children.OfType<GSMModuleConfig>().FirstOrDefault();
			}
		}

		/// <summary>
		/// Подмодуль(конфигурация) Общих параметров с маршрутом в резерв/основной
		/// </summary>
		public RoutingParametersConfig Routing
		{
			get;
			private set;
		}

		/// <summary>
		/// Подмодуль(конфигурация) горячего резерва
		/// </summary>
		public HotReserveConfig HotReserve
		{
			get;
			private set;
		}

		/// <summary>
		/// Подмодуль(конфигурация) Учет КП
		/// </summary>
		public AccountingKPConfig AccountingKP
		{
			get
			{
				return this.Children.OfType<AccountingKPConfig>().FirstOrDefault();
			}
		}

		/// <summary>
		/// Подмодуль(конфигурация) Функционирование контроллера в объектной модели
		/// </summary>
		public ObjectModelConfig ObjectModel
		{
			get
			{
				return this.Children.OfType<ObjectModelConfig>().FirstOrDefault();
			}
		}

		/// <summary>
		/// Адрес счетчика телеизмерений
		/// </summary>
		public IPropertyBase AddressMeterTIProperty
		{
			get
			{
				var ios = this.InputOutputs<Input_MeterTI>();
				// Only the first telemetering-meter input is used; the result is null when there
				// is none.
				return ios.IsNullOrEmpty() ? null : ios.First().AddressObjectInfo();
			}
		}

		/// <summary>
		/// Резервный модуль
		/// </summary>
		public IPropertyBase ReserveModuleProperty => this.Object[PropertyType.TmReserveInput];

		/// <summary>
		/// Резервный модуль
		/// </summary>
		public int? ReserveModule
		{
			// A missing value reads as 0, and 0 selects the controller's own TS inputs (see
			// SelectReserveModule).
			get { return this.ReserveModuleProperty.Get<int>(0); }
			set { this.ReserveModuleProperty.Set(value); }
		}

		/// <summary>
		/// Возвращает список всех модулей телесигнализации.
		/// </summary>
		public IEnumerable<AgentModule> InputTSModules
		{
			get { return this.ChildrenOfType<AgentModuleController>(); }
		}

		/// <summary>
		/// Возвращает список всех модулей для резервного ввода.
		/// </summary>
		public IEnumerable<AgentModule> ReserveModules
		{
			get
			{
				List<AgentModule> reserveModule = new List<AgentModule>();
				// Candidates are TS, USO and TU modules on the TM task plus the controller's own
				// TS module, sorted by display name.
				reserveModule.AddRange(TM.GetAgents().Where(a => a.Device is ModuleTS
																			|| a.Device is ModuleUSO
																			|| a.Device is ModuleTU
																			));
				reserveModule.AddRange(InputTSModules);

				return reserveModule.OrderBy(a => a.NameView);
			}
		}

		/// <summary>
		/// Выбранный модуль (который есть в списке ReserveModules) для резервного ввода.
		/// </summary>
		public AgentModule SelectReserveModule
		{
			get
			{
				return this.ReserveModules.FirstOrDefault(m =>
				{
					// An external module matches by device address, and the controller module
					// matches the value 0. A module whose address is 0 is checked before the
					// controller module, so it wins because the list is sorted by name.
					if (m.DeviceAddress != null && m.DeviceAddress.Get<int>(0) == this.ReserveModule)
						return true;
					if (m is AgentModuleController && this.ReserveModule == 0)
						return true;
					return false;
				});
			}
			set
			{
				if (value != null)
					this.ReserveModule = value is AgentModuleController ? 0 : value.DeviceAddress.Get<int>(0);
				else
					this.ReserveModule = null;
			}
		}

		/// <summary>
		/// Доступные входы ТС для выбранного модуля из SelectReserveModule.
		/// </summary>
		public IEnumerable<IModInputTSBase> ReserveInputsTS
		{
			get
			{
				var module = this.SelectReserveModule;
				// Empty when nothing is selected or the selected module has no device or
				// controller behind it.
				if (module == null || (!(module is AgentModuleController) && module.Device == null) || (module is AgentModuleController && module.Controller == null))
				{
					return Enumerable.Empty<IModInputTSBase>();
				}
				else if (module is AgentModuleController)
				{
					return ((AgentModuleController)module).Controller.ChildrenOfType<InputTS_KPR>().OrderBy(ts => ts.Name);
				}
				return module.Device.ChildrenOfType<ModInputTS>().OrderBy(ts => ts.Name);
			}
		}

		/// <summary>
		/// Выбранный вход в резерв ТС для выбранного модуля. 
		/// </summary>
		public IModInputTSBase SelectReserveInputsTS
		{
			get
			{
				return this.ReserveInputsTS.FirstOrDefault(i => i.Number == this.Config.ReservePowerTC);
			}
			// Clearing the selection stores input number 0.
			set { this.Config.ReservePowerTC = value != null ? value.Number : 0; }
		}

		/// <summary>
		/// Инверсия ТС в резерв.
		/// </summary>
		public IPropertyBase ReserveInverseProperty => this.Object[PropertyType.TmReserveInputInvert];

		/// <summary>
		/// Инверсия ТС в резерв.
		/// </summary>
		public bool ReserveInverse
		{
			// A missing inversion value reads as true.
			get { return this.ReserveInverseProperty.Get<bool>(true); }
			set { this.ReserveInverseProperty.Set(value); }
		}

		/// <summary>
		/// Значение/адрес удержания команд ТУ
		/// </summary>
		public int TU_HoldTime
		{
			// A missing hold time reads as 1000.
			get { return this.TU_HoldTimeProp.Get<int>(1000); }
			// The notification is raised under the name "HoldTime", not "TU_HoldTime".
			set { this.TU_HoldTimeProp.Set(value); this.RaisePropertyChanged("HoldTime"); }
		}

		/// <summary>
		/// Свойство значения/адреса удержания команд ТУ
		/// </summary>
		public IPropertyBase TU_HoldTimeProp => Object[PropertyType.MinimalTimeTU];

		/// <summary>
		/// Перерегистрация - инициализация адреса (вектора) объекта информации.
		/// </summary>
		/// <param name="property">Свойство - адрес объекта информации.</param>
		public override void InitAddress(IPropertyBase property) { }

		/// <summary>
		/// Возвращает коллекцию всех измерений телесигналов контроллера.
		/// </summary>
		/// <returns>Коллекция всех измерений телесигналов контроллера/</returns>
		public IEnumerable<InputTS_KPR> InputsTS_KP()
		{
			return this.Children.OfType<InputTS_KPR>();
		}

		/// <summary>
		/// Возвращает коллекцию всех внутренних дискретов телесигналов контроллера.
		/// </summary>
		/// <returns>Коллекция всех внутренних дискретов телесигналов контроллера/</returns>
		public IEnumerable<InputDTS_KPR> InputsDTS_KP()
		{
			return this.Children.OfType<InputDTS_KPR>();
		}

		/// <summary>
		/// Возвращает коллекцию всех входов телесигналов контроллера.
		/// </summary>
		/// <returns>Коллекция всех входов телесигналов.</returns>
		public IEnumerable<InputOutput> InputsTS()
		{
			List<InputOutput> ios = new List<InputOutput>();

			ios.AddRange(this.Children.OfType<InputTS_KPR>());
			ios.AddRange(this.Children.OfType<InputTS_Special>());

			return ios;
		}

		/// <summary>
		/// Возвращает коллекцию всех выходов телеуправлений.
		/// </summary>
		/// <returns>Коллекция всех выходов телеуправлений.</returns>
		public IEnumerable<InputOutput> InputsTU()
		{
			return this.Children.OfType<OutputTU_KPR>();
		}

		/// <summary>
		/// Возвращает панели операторов по каждому интерфейсу.
		/// </summary>
		/// <returns>Панели операторов по каждому интерфейсу</returns>
		public IEnumerable<AgentDevice> GetPanelsOperator()
		{
			return InterfacesRS().SelectMany(i => i.Agents<AgentPanelOperator>());
		}

		/// <summary>
		/// Создает панели операторов.
		/// </summary>
		/// <param name="interfaceKP">Интерфейс, в котором создается панель оператора</param>
		/// <returns>Созданная панель оператора.</returns>
		public AgentDevice CreatePanelOperator(KP_Interface interfaceKP)
		{
			var definition = Object.FirstRelation(def => def.Type == Grid.ObjectType.AgentController && def.SubType.ID == Grid.ObjectSubtype.PanelOperator);
			if (definition != null)
			{
				// The new agent is added to this controller's object and placed on the interface
				// matching interfaceKP; the result is null if there is no panel relation or the
				// add fails.
				var ioKP = InstanceCasket.GetInstance().Logic.AddObject(Object, definition.Object, -1);
				if (ioKP == null) return null;
				return ExtensionsModel.Workspace().CreateModelAgentOnAdd(Controller.InterfaceByIndex(interfaceKP), ioKP, ioKP, ioKP.Properties);
			}
			return null;
		}

		private DirectControlTaskModTM _tmMod;

		public TaskModTM TM => LazyInitTask(ref _tmMod, this);
		protected override void SerialNumberOnChanged(object sender, PropertyBaseChangedEventArg args)
		{
			// Interfaces are reloaded before the base handler runs when the serial number changes.
			LoadInterfaces(false);
			base.SerialNumberOnChanged(sender, args);
		}

		#region DYNAMIC

		private void TypeParam_Changed(object sender, Melnoro.Model.KP.Objects.Properties.ParameterChangedEventArgs e)
		{
			this.RefreshInternalObjects();
		}

		public override void RefreshInternalObjects()
		{
			base.RefreshInternalObjects();
			this.RaisePropertyChanged("GSMModule");
			this.RaisePropertyChanged("AccountingKP");
			this.RaisePropertyChanged("ObjectModel");
		}

		/// <summary>
		/// Passes true when the serial number is blank.
		/// </summary>
		internal override void LoadDefaultInterfaces() { LoadInterfaces(string.IsNullOrWhiteSpace(SerialNumber)); }
		#endregion

	}

}
