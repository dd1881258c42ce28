/*
 * Builds the telemechanics settings page for one device agent. The constructor picks a child page
 * once: an empty page when there is no device or its object lacks the Work tag, a meter page for
 * meters, and a property list for subblocks and modules. The bindable getters expose the device's
 * enable flag and address, plus visibility flags that are worked out from the chosen Content.
 * Edits to the enable flag or the address are passed on to the shared ServiceViewModel so that it
 * re-reads its state. For TIT subblocks, building the content also sets Information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Grid;
using PropertyType = Grid.PropertyType;
using OPCBase;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Model.Services;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.Strings;
using Common.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    public class DeviceTelemechanicsConfigViewModel : PageViewModel
	{
		#region Var
		/// <summary>
		/// Every getter reads this agent's Device and Controller. It is fixed at construction, so
		/// the page is tied to one device for its whole life.
		/// </summary>
		readonly AgentDevice _deviceAgent;
		
		#endregion
		
		public DeviceTelemechanicsConfigViewModel( AgentDevice deviceAgent )
		{
			_deviceAgent = deviceAgent;
			// Information is reset before SelectContentForDevice runs because that call may
			// overwrite it for a TIT subblock. Resetting it afterwards would erase that text.
			Information = string.Empty;
            // Content is chosen only here. If the device type changes later, the page does not
            // follow until a new instance is built.
            Content = SelectContentForDevice(deviceAgent);
            // Both properties are read through Device?, so they are null when the agent has no
            // device, and the subscriptions are then skipped.
            if (IsEnabled != null)
                IsEnabled.Changed += IsEnabled_Changed;
            if (DeviceAddress != null)
                DeviceAddress.Changed += DeviceAddress_Changed;
        }

        private void IsEnabled_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            OnAnyParamChanged();
        }

        private void DeviceAddress_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            OnAnyParamChanged();
        }

        /// <summary>
        /// Both change handlers end here. Any edit makes the shared ServiceViewModel raise its own
        /// change notification.
        /// </summary>
        private void OnAnyParamChanged()
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        #region Override

        internal override PageID ID => PageID.DeviceTelemechanicsConfig;

        /// <summary>
        /// Left empty: this page has nothing to navigate to.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }

        /// <summary>
        /// Only tag 0 is supported, because Function is 0. A call with the default argument
        /// therefore returns true.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = 0) => tagID == Function;

        public override TagID Function => 0;

		#endregion

		#region IVisualable

        public bool DeviceOnLinux
            => _deviceAgent.Controller.OnLinux();

        public IPropertyBase IsEnabled => _deviceAgent.Device?.UseTelemechanicsProperty;

        public IPropertyBase DeviceAddress => _deviceAgent.Device?.DeviceAddressProperty;
		
		/// <summary>
		/// Only modules and subblocks show the address row. A meter that has a
		/// DeviceAddressProperty still keeps it hidden.
		/// </summary>
		public bool AddressVisible => DeviceAddress != null && IsModuleOrSubbloc();

        /// <summary>
        /// Only modules are locked into telemechanics. This is also true when Device is null, since
        /// a null is not a ModuleBase.
        /// </summary>
        public bool CanChangeTelemechanic => !(_deviceAgent.Device is ModuleBase);

        public bool DefaultTelemechanicDevice => !CanChangeTelemechanic;

        /// <summary>
        /// True when the property list has at least one row, or when the content is the meter page.
        /// An EmptyPageViewModel or a null Content gives false.
        /// </summary>
        public bool GroupVisible
        {
            get
            {
                var propertyListVM = Content as PropertyListViewModel;
                if (propertyListVM != null)
                    return propertyListVM.Properties.Any();
                return Content is MeterTelemechanicsConfigViewModel;
            }
        }

        public bool SimpleView => !GroupVisible;

        public bool IsEmpty => Content == null || Content is EmptyPageViewModel;

        public string Information { get; set; }

        public PageViewModel Content { get; private set; }

        /// <summary>
        /// The command is created on first access and cached, so bindings always receive the same
        /// instance.
        /// </summary>
        ICommand _setDefaultAddressCommand;
        public ICommand SetDefaultAddressCommand
        {
            get
            {
                return _setDefaultAddressCommand ?? (_setDefaultAddressCommand =
                    new Melnoro.Model.Services.MelnoroCommand<object>(SetDefaultAddress));
            }
        }

        /// <summary>
        /// Only the meter page has I/O to refresh. For any other content this does nothing.
        /// </summary>
        public void RefreshDeviceIO()
        {
            if (Content is MeterTelemechanicsConfigViewModel)
                (Content as MeterTelemechanicsConfigViewModel).RefreshIO();
        }

        #endregion

        #region Static 
        /// <summary>
        /// The command parameter is cast with as, so a parameter that is not an IPropertyBase
        /// reaches InitAddress as null.
        /// </summary>
        void SetDefaultAddress(object obj)
        {
            _deviceAgent.InitAddress(obj as IPropertyBase);
        }

		/// <summary>
		/// The checks run in order: meter, then subblock, then module. Any other device type gets
		/// an empty page.
		/// </summary>
		PageViewModel SelectContentForDevice(AgentDevice agentDevice)
		{
            // The || short-circuits, so Device.Object is only read when Device is non-null.
            if (agentDevice.Device == null || !agentDevice.Device.Object.CheckTag(TagID.Work))
				return new EmptyPageViewModel();

			if ( agentDevice.Device is Meter )
                return SelectContentForMeter(agentDevice);
            if ( agentDevice.Device is SubblocBase )
                return SelectContentForSubblock( agentDevice.Device as SubblocBase );
            if (agentDevice.Device is ModuleBase)
                return SelectContentForModules(agentDevice.Device as ModuleBase);
            return new EmptyPageViewModel();
		}

        /// <summary>
        /// Number and Address rows always come first, then the rows for the module type. Example: a
        /// ModuleTU on Linux gets Number, Address and ControlWorkTU (three rows); off Linux the two
        /// polling periods make five.
        /// </summary>
        PageViewModel SelectContentForModules(ModuleBase module)
        {
            var props = new PropertyListViewModel(module as Base);

            props.AddProperties(new PropertyViewModel(
                    module.Object[PropertyType.Number],
                    global::Common.Strings.Properties.Resources.Number,
                    Length.Middle,
                    null));
            props.AddProperties(new PropertyViewModel(
                    module.DeviceAddressProperty,
                    global::Common.Strings.Properties.Resources.Address,
                    Length.Middle,
                    null));

            // This is evaluated once and reused by every branch to drop the polling-period rows.
            var isLinux = module.Controller.OnLinux();
            // The type tests form a chain in which the first match wins. A module that is none of
            // TIT, TS, TU or USO keeps only the Number and Address rows.
            var modTIT = module as ModuleTIT;
            //Для линукса функции опроса нельзя будет реализовать
            if (modTIT != null)
            {
                props.AddProperties(new PropertyViewModel(
                        module.ManualDataProperty,
                        Strings.Properties.Resources.ManualData,
                        Length.Middle,
                        null));
                if (!isLinux)
                {
                    // The TIT polling row is labelled with its Definition.Description, while the
                    // other polling rows use Definition.Name.
                    props.AddProperties(new PropertyViewModel(
                        modTIT.PollingPeriodTIT,
                        modTIT.PollingPeriodTIT.Definition.Description,
                        Length.Middle,
                        null));
                }
            }
            else
            {
                var modTS = module as ModuleTS;
                if (modTS != null)
                {
                    props.AddProperties(new PropertyViewModel(
                        module.ManualDataProperty,
                        Strings.Properties.Resources.ManualData,
                        Length.Middle,
                        null));
                    if (!isLinux)
                    {
                        props.AddProperties(new PropertyViewModel(
                            modTS.PollingPeriodTS,
                            modTS.PollingPeriodTS.Definition.Name,
                            Length.Middle,
                            null));
                    }
                }
                else
                {
                    // TU modules get no ManualData row, unlike TIT, TS and USO.
                    var modTU = module as ModuleTU;
                    if (modTU != null)
                    {
                        if (!isLinux)
                        {
                            props.AddProperties(new PropertyViewModel(
                                modTU.PollingPeriodTS,
                                modTU.PollingPeriodTS.Definition.Name,
                                Length.Middle,
                                null));
                            props.AddProperties(new PropertyViewModel(
                                modTU.PollingPeriodTU,
                                modTU.PollingPeriodTU.Definition.Name,
                                Length.Middle,
                                null));
                        }
                        props.AddProperties(new PropertyViewModel(
                            modTU.ControlWorkTUProperty,
                            modTU.ControlWorkTUProperty.Definition.Name, 
                            Length.Middle,
                            null));
                    }
                    else
                    {
                        // A USO module gets the most rows: Number, Address, ManualData,
                        // Modification and ControlWorkTU (five on Linux), plus three polling
                        // periods elsewhere (eight).
                        var modUSO = module as ModuleUSO;
                        if (modUSO != null)
                        {
                            props.AddProperties(new PropertyViewModel(
                                module.ManualDataProperty,
                                Strings.Properties.Resources.ManualData,
                                Length.Middle,
                                null));

                            props.AddProperties(new PropertyViewModel(
                                modUSO.Modification,
                                Strings.Properties.Resources.Modification,
                                Length.Middle,
                                null));
                            if (!isLinux)
                            {
                                props.AddProperties(new PropertyViewModel(
                                    modUSO.PollingPeriodTIT,
                                    modUSO.PollingPeriodTIT.Definition.Description,
                                    Length.Middle,
                                    null));
                                props.AddProperties(new PropertyViewModel(
                                    modUSO.PollingPeriodTS,
                                    modUSO.PollingPeriodTS.Definition.Name,
                                    Length.Middle,
                                    null));
                                props.AddProperties(new PropertyViewModel(
                                    modUSO.PollingPeriodTU,
                                    modUSO.PollingPeriodTU.Definition.Name,
                                    Length.Middle,
                                    null));
                            }
                            props.AddProperties(new PropertyViewModel(
                            modUSO.ControlWorkTUProperty,
                            modUSO.ControlWorkTUProperty.Definition.Name,
                            Length.Middle,
                            null));
                        }
                    }
                }
            }
            return props;
        }

        /// <summary>
        /// Collects the rows in a plain list first and wraps them in a PropertyListViewModel at the
        /// end, with the subblock as owner.
        /// </summary>
        PageViewModel SelectContentForSubblock(SubblocBase subblock)
        {
            var props = new List<PropertyViewModel>();

            // The address row is always the first row for every subblock type.
            props.Add(new PropertyViewModel(
                subblock.DeviceAddressProperty,
                global::Common.Strings.Properties.Resources.Address,
                Length.Middle,
                null));

            var tit = subblock as SubblocTIT;
            if (tit != null)
            {
                props.Add(new PropertyViewModel(
                    tit.ModificationProp,
                    global::Common.Strings.Properties.Resources.Type,
                    Length.Middle,
                    null));
                props.Add(new PropertyViewModel(
                    tit.VersionProperty,
                    global::Common.Strings.Properties.Resources.SoftwareVersion,
                    Length.Middle,
                    null));
                props.Add(new PropertyViewModel(
                    tit.ModeSend,
                    global::Common.Strings.Properties.Resources.ModeSendTIT,
                    Length.Middle,
                    null));
                // The TIT subblock's information text is copied into this page's Information. For
                // other types it stays empty.
                Information = tit.Information;
            }
            else if (subblock is SubblocTI)
            {
                // For SubblocTI the Type row is built from this local value, not from a subblock
                // property. It offers a single enum entry whose value is defSubmod (0).
                ushort defSubmod = 0;
                var enSubmods = new List<IEnumValue>
                    {
                        new EnumValue(1,
                            defSubmod, Strings.Properties.Resources.mA0_5Sensor,
                            defSubmod.ToString(),string.Empty)
                    };
                props.Add(new PropertyViewModel(global::Common.Strings.Properties.Resources.Type, defSubmod, enSubmods, Length.Middle));
            }

            // This row is added only when the subblock supplies the property.
            if (subblock.AllowCurrentDataProperty != null)
            {
                props.Add(new PropertyViewModel(
                    subblock.AllowCurrentDataProperty,
                    Strings.Properties.Resources.CurrentDataByQuery,
                    Length.Middle,
                    null));
            }
            // This second SubblocTIT test places the period row after the optional current-data
            // row. A TIT subblock therefore ends with Address, Type, SoftwareVersion, ModeSend,
            // [CurrentData], PeriodMeasure.
            var subITEnergy = subblock as SubblocTIT;
            if (subITEnergy != null)
            {
                props.Add(new PropertyViewModel(
                    subITEnergy.PeriodMeasureProp,
                    subITEnergy.PeriodMeasureProp.Definition.Name,
                    Length.Middle,
                    null));
            }

            // The TI and TII2 period rows exclude each other through this else.
            var subTI = subblock as SubblocTI;
            if (subTI != null)
            {
                props.Add(new PropertyViewModel(
                    subTI.PeriodMeasureProp,
                    subTI.PeriodMeasureProp.Definition.Name,
                    Length.Middle,
                    null));
            }
            else
            {
                var subTIImpulse2 = subblock as SubblocTII2;
                if (subTIImpulse2 != null)
                {
                    props.Add(new PropertyViewModel(
                        subTIImpulse2.PeriodMeasureProperty,
                        subTIImpulse2.PeriodMeasureProperty.Definition.Name,
                        Length.Middle,
                        null));
                }
            }

            if (!props.Any())
                return new EmptyPageViewModel();

            return new PropertyListViewModel(subblock, props.ToArray());
        }

		/// <summary>
		/// Backs AddressVisible: it is true only for subblocks and modules.
		/// </summary>
		bool IsModuleOrSubbloc()
		{
			return _deviceAgent.Device is SubblocBase
				|| _deviceAgent.Device is ModuleBase;
		}

		/// <summary>
		/// Unlike the module and subblock builders, the meter page receives the whole agent rather
		/// than just the device.
		/// </summary>
		PageViewModel SelectContentForMeter(AgentDevice agent)
		{
            return new MeterTelemechanicsConfigViewModel(agent);
        }
		#endregion
	}
}
