/*
 * Builds the info-panel content for a module: a title formatted from the module's display name,
 * and a list of property rows chosen by the module's runtime type. SelectContentFor dispatches to
 * one of the per-type builders, falling back to a plain list. The constructor subscribes to the
 * module's PropertyChanged and, when the module is an AgentMeter whose device is a Meter, to five
 * meter property Changed events. Cleanup detaches the same handlers, so it must be called when the
 * panel is discarded. A meter value change rebuilds the whole list, because which rows appear
 * depends on the current values.
 */
using Common.Strings.Properties;
using GalaSoft.MvvmLight;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.ViewModel.PageViewModels;
using System;
using System.ComponentModel;
using System.Linq;

namespace Melnoro.ViewModel.InfoPanel
{
    public class InfoPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Module whose info is shown; may be null, in which case Title is empty and nothing is
        /// subscribed.
        /// </summary>
        private readonly Base _module;

        public InfoPanelViewModel(Base module)
        {
            // The list is chosen before the null check, so a null module is passed to
            // SelectContentFor as-is and falls through to the plain PropertyListViewModel.
            Properties = SelectContentFor(module);
            _module=module;
            if (_module != null)
            {
                _module.PropertyChanged += OnPropertyChanged;
            }
            // Individual meter properties are watched only when the device is a Meter; each is
            // null-checked because any of them may be absent.
            if (module is AgentMeter)
            {
                var meter = (((AgentMeter) module).Device as Meter);
                if (meter != null)
                {
                    var meterProperties = meter.Properties;
                    if(meterProperties.SerialNumber!= null)
                    {
                        meterProperties.SerialNumber.Changed += OnChangedProperty;
                    }
                    if (meterProperties.KU_IED != null)
                    {
                        meterProperties.KU_IED.Changed += OnChangedProperty;
                    }
                    if (meterProperties.KI_IED != null)
                    {
                        meterProperties.KI_IED.Changed += OnChangedProperty;
                    }
                    if (meterProperties.FixedImplied != null)
                    {
                        meterProperties.FixedImplied.Changed += OnChangedProperty;
                    }
                    if (meterProperties.VersionPO != null)
                    {
                        meterProperties.VersionPO.Changed += OnChangedProperty;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches every handler the constructor attached, so the module and meter properties stop
        /// holding references to this view model; base.Cleanup runs first.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (_module != null)
            {
                _module.PropertyChanged -= OnPropertyChanged;
            }
            if (_module is AgentMeter)
            {
                var meter = (((AgentMeter)_module).Device as Meter);
                if (meter != null)
                {
                    var meterProperties = meter.Properties;
                    if (meterProperties.SerialNumber != null)
                    {
                        meterProperties.SerialNumber.Changed -= OnChangedProperty;
                    }
                    if (meterProperties.KU_IED != null)
                    {
                        meterProperties.KU_IED.Changed -= OnChangedProperty;
                    }
                    if (meterProperties.KI_IED != null)
                    {
                        meterProperties.KI_IED.Changed -= OnChangedProperty;
                    }
                    if (meterProperties.FixedImplied != null)
                    {
                        meterProperties.FixedImplied.Changed -= OnChangedProperty;
                    }
                    if (meterProperties.VersionPO != null)
                    {
                        meterProperties.VersionPO.Changed -= OnChangedProperty;
                    }
                }
            }
        }
        
        /// <summary>
        /// The panel shows only when the chosen list has at least one row; for example, a Meter
        /// with serial "0", zero coefficients, no CEE and an empty version gives an empty list and
        /// Visible is false.
        /// </summary>
        public bool Visible {get { return Properties.Properties.Any(); } }

        public string Title
        {
            get
            {
                // Refreshed through OnPropertyChanged, which fires on any module property change.
                return _module != null ? string.Format(Melnoro.Strings.Properties.Resources.InfoAbout, _module.NameView) : string.Empty;
            }
        }
        public PropertyListViewModel Properties {get; private set;}

        /// <summary>
        /// Any module property change re-raises Title only; the property list is not rebuilt here.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => Title);
        }

        /// <summary>
        /// A meter value change can add or remove rows, for example a serial number going from "0"
        /// to a real number, so the list is rebuilt from current values before Title is re-raised.
        /// </summary>
        private void OnChangedProperty(object sender, Grid.PropertyBaseChangedEventArg propertyBaseChangedEventArg)
        {
            Properties = SelectContentFor(_module);
            RaisePropertyChanged(()=>Title);
        }

        /// <summary>
        /// ControllerIEC is tried first, then Controller, then AgentMeter, so a module matching
        /// more than one cast gets the first matching list. Any other type, including null, gets a
        /// list built from the module alone with no extra rows.
        /// </summary>
        private PropertyListViewModel SelectContentFor(Base module)
        {
            var moduleKpr01M = module as ControllerIEC;
            if (moduleKpr01M != null)
                return SelectPropertiesForControllerKPR01M(moduleKpr01M);
            var controller = module as Melnoro.Model.KP.Controller;
            if (controller != null)
                return SelectPropertiesForController(controller);
            var agentMeter = module as AgentMeter;
            if (agentMeter != null)
                return SelectPropertiesForMeter(agentMeter);
            return new PropertyListViewModel(module);
        }
        /// <summary>
        /// Adds a row only for a value that looks set: serial number and software version must be
        /// non-empty and not "0", the voltage and current coefficients must be positive, and the
        /// fixed value needs an existing CEE with a positive value. A non-Meter device yields an
        /// empty list. Rows appear in the order serial, KU, KI, fixed, version.
        /// </summary>
        private PropertyListViewModel SelectPropertiesForMeter(AgentMeter agentMeter)
        {
            if (agentMeter == null)
                throw new ArgumentNullException("agentMeter");
            var properties = new PropertyListViewModel(agentMeter);
            var meter = agentMeter.Device as Meter;
            if (meter != null)
            {
                if (!string.IsNullOrEmpty(meter.SerialNumber) && meter.SerialNumber != "0")
                {
                    properties.AddProperties(new PropertyViewModel(meter.Properties.SerialNumber, Resources.SerialNumber));
                }
                if (meter.KoefficientU > 0)
                {
                    properties.AddProperties(new PropertyViewModel(meter.Properties.KU_IED, Strings.Properties.Resources.KuName));
                }
                if (meter.KoefficientI > 0)
                {
                    properties.AddProperties(new PropertyViewModel(meter.Properties.KI_IED, Strings.Properties.Resources.KiName));
                }
                if (meter.CEE != null && meter.CEE.FixedImplied > 0)
                {
                    properties.AddProperties(new PropertyViewModel(meter.Properties.FixedImplied, Resources.FixedImplied));
                }
                if (!string.IsNullOrEmpty(meter.VersionPO) && meter.VersionPO != "0")
                {
                    properties.AddProperties(new PropertyViewModel(meter.Properties.VersionPO, Resources.SoftwareVersion));
                }
            }
            return properties;
        }

        /// <summary>
        /// Always three rows: MAC address, factory ID and MD5 identifier, two of them with literal
        /// labels. The MAC label is read through ?., so a missing MAC property gives a null label
        /// here instead of an exception.
        /// </summary>
        private PropertyListViewModel SelectPropertiesForController(Melnoro.Model.KP.Controller controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            return new PropertyListViewModel(controller,
                                             new PropertyViewModel(controller.Config.Properties.MACAddress,
                                                                   controller.Config.Properties.MACAddress?.Definition.Name),
                                             new PropertyViewModel(controller.Config.Properties.FactoryID,
                                                                   "Обозначение ПО"),
                                             new PropertyViewModel(controller.Config.Properties.MD5_PO,
                                                                   "Цифровой идентификатор")
                );
        }
        /// <summary>
        /// Same three-row shape with serial number, factory ID and code ID. The serial number and
        /// code ID labels are read from their definitions without a null check, so both properties
        /// must be present or a NullReferenceException is thrown.
        /// </summary>
        private PropertyListViewModel SelectPropertiesForControllerKPR01M(ControllerIEC controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            return new PropertyListViewModel(controller,
                                             new PropertyViewModel(controller.Config.Properties.SerialNumber,
                                                                   controller.Config.Properties.SerialNumber.Definition.Name),
                                             new PropertyViewModel(controller.Config.Properties.FactoryID,
                                                                   "Системное ПО"),
                                             new PropertyViewModel(controller.Config.Properties.CodeID,
                                                                   controller.Config.Properties.CodeID.Definition.Name)
                );
        }
    }
}
