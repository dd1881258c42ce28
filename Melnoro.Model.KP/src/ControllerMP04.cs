/*
 * Models an MP04-type controller: typed views over the controller object's properties, hot-reserve
 * module and input selection, listings of inputs, outputs and operator panels, and
 * per-modification interface counts. The constructor subscribes to hot-reserve, type and
 * serial-number changes, and these handlers, like the overridden modification and PO-structure
 * handlers, reload interfaces or refresh internal objects before or after deferring to the base.
 * The reserve choice is stored as numbers: the module as a device address, where 0 stands for the
 * controller's own inputs, and the input as a TS number in Config.ReservePowerTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.Files;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task.TM.Modules;

namespace Melnoro.Model.KP
{
    public class ControllerMP04 : Controller
    {
        public const int MP04_03_CountCAN = 1;
        public const int MP04_00_CountCAN = 2;
        public const int MP04_CountRS232 = 2;
        public const int MP04_00_CountRS485 = 6;
        public const int MP04_02_CountRS485 = 10;
        public const int MP04_03_CountRS485 = 2;
        public const int MP04_00_CountLAN = 1;
        public const int MP04_01_CountLAN = 3;
        public const int MP04_CountAnyIntefaces = 0;

        public ControllerMP04(AgentController agent, IObjectBase controllerAgent) : base(agent, controllerAgent)
        {
            ((IPropertyBaseEvents)Config.Properties.HotReserveActive).Changed += HotReserveActiveOnChanged;
            // TypeParam and the serial-number source property may be absent, so these
            // subscriptions are conditional, unlike the hot-reserve one.
            if(TypeParam != null) TypeParam.Changed += TypeParam_Changed;
            if (SerialNumberParam?.SourceProperty is IPropertyBaseEvents prop)
                 prop.Changed += SerialNumberOnChanged;
        }

        #region Свойства


        public bool OnLinux
        {
            get { return System.IsLinuxSystem(); }
        }

        #region Интерфейсы 

        public InterfaceCAN[] InterfacesCAN()
        {
            return Interfaces<InterfaceCAN>();
        }
        #endregion
    


        public HotReserveConfig HotReserve
        {
            get
            {
                var obj = Children.OfType<HotReserveConfig>();
                return obj.FirstOrDefault();
            }
        }
 


        public IPropertyBase AddressMeterTIProperty
        {
            get
            {
                var inputsMeterTI = InputOutputs<Input_MeterTI>();
                // Null when there is no Input_MeterTI input; otherwise the address property of the
                // first one.
                if (inputsMeterTI.IsNullOrEmpty()) return null;
                return inputsMeterTI.First().AddressObjectInfo();
            }
        }

        public IPropertyBase ReserveModuleProperty { get { return Object[PropertyType.ModuleReservePower];} }

        public int? ReserveModule
        {
            get { return ReserveModuleProperty.Get<int>(); }
            set { ReserveModuleProperty.Set(value);}
        }

        public IPropertyBase TCPPortNTP { get { return Object[PropertyType.NTPTCPPort];} }
        public int? PortNTP {
            // Get receives 123 as the value to use when the property is unset.
            get { return TCPPortNTP.Get<int>(123); }
            set { TCPPortNTP.Set(value);}
        }

        public IEnumerable<AgentModule> InputTSModules
        {
            get { return this.ChildrenOfType<AgentModuleController>(); }
        }

        public IEnumerable<AgentModule> ReserveModules
        {
            get
            {
                var res = new List<AgentModule>();
                
                // Candidates are TM agents whose device is a TS, USO or TU module, plus this
                // controller's own AgentModuleController children, all sorted by NameView.
                res.AddRange(TM.GetAgents().Where(a => a.Device is ModuleTS || a.Device is ModuleUSO || a.Device is ModuleTU));
                res.AddRange(InputTSModules);
                return res.OrderBy(a => a.NameView); 
            }
        }

        public AgentModule SelectReserveModule
        {
            get { return ReserveModules.FirstOrDefault(m =>
            {
                // A module matches when its device address equals ReserveModule, with null read as
                // 0; an AgentModuleController also matches when ReserveModule is null or 0.
                // Example: ReserveModule = 5 picks the first module in name order with address 5;
                // ReserveModule = null picks whichever sorts first of a module addressed 0 and a
                // controller entry.
                if ((m.DeviceAddress != null && m.DeviceAddress.Get<int>() == (ReserveModule ?? 0)) || m is AgentModuleController && (ReserveModule ?? 0) == 0) return true;
                return false;
            }); }
            // The inverse of the getter: a controller entry stores 0, any other module stores its
            // device address, and null clears the value.
            set { if (value != null) ReserveModule = value is AgentModuleController ? 0 : value.DeviceAddress.Get<int>(); else ReserveModule = null; }
        }

        public IEnumerable<IModInputTSBase> ReserveInputsTS
        {
            get
            {
                var agent = SelectReserveModule;
                // Yields an empty sequence when nothing is selected, or when the selected agent
                // lacks the device or controller whose children would be read.
                if (agent == null || (!(agent is AgentModuleController) && agent.Device == null) ||
                    (agent is AgentModuleController && agent.Controller == null)) return Enumerable.Empty<IModInputTSBase>();
                // A controller entry lists the controller's InputTS_MP children; any other module
                // lists its device's ModInputTS children, both ordered by Name.
                if (agent is AgentModuleController)
                    return (agent.Controller.ChildrenOfType<InputTS_MP>()).OrderBy(ts => ts.Name);
                return (agent.Device.ChildrenOfType<ModInputTS>()).OrderBy(ts => ts.Name);
            }
        }

        public IModInputTSBase SelectReserveInputsTS
        {
            // Matched by Number against Config.ReservePowerTC; assigning null writes 0.
            get { return ReserveInputsTS.FirstOrDefault(i => i.Number == Config.ReservePowerTC); }
            set { Config.ReservePowerTC = value != null ? value.Number : 0; }
        }


        public IPropertyBase ReserveInverseProperty { get { return Object[PropertyType.Inversion];} }
        public bool ReserveInverse
        {
            get { return ReserveInverseProperty.Get(true); }
            set { ReserveInverseProperty.Set(value);}
        }

        public int TU_HoldTime
        {
            // Get falls back to 1000 when the property is unset; the setter then raises a change
            // notification.
            get { return TU_HoldTimeProp.Get<int>(1000); }
            set { TU_HoldTimeProp.Set(value); RaisePropertyChanged("HoldTime"); }
        }

        public IPropertyBase TU_HoldTimeProp
        {
            get
            {
                return Object[PropertyType.HoldTime];
            }
        }
        
        #endregion

        #region Инициализация объекта

        public override void RefreshInternalObjects()
        {
            base.RefreshInternalObjects();
            RaisePropertyChanged("HotReserve");
        }

        public override void InitAddress(IPropertyBase property)
        {
        }
        #endregion

        #region Выборка объектов

        public IEnumerable<InputTS_MP> InputsTS_KP()
        {
            return Children.OfType<InputTS_MP>();
        }


        public IEnumerable<InputDTS_KPR> InputsDTS_KP()
        {
            return Children.OfType<InputDTS_KPR>();
        }

        public IEnumerable<InputOutput> InputsTS()
        {
            var inputs = new List<InputOutput>();
            // Inputs are concatenated by type, in this order: MP, KPR, then special inputs.
            inputs.AddRange(Children.OfType<InputTS_MP>());
            inputs.AddRange(Children.OfType<InputTS_KPR>());
            inputs.AddRange(Children.OfType<InputTS_Special>());
            return inputs;
        }
        
        public IEnumerable<InputOutput> InputsTU()
        {
            return Children.OfType<OutputTU_MP>();
        }
        

        #endregion

        #region Выборка панелей
        
        public IEnumerable<AgentDevice> GetPanelsOperator()
        {
            return this.InterfacesRS().SelectMany(i => i.Agents<AgentPanelOperator>()); 
        }

        /// <summary>
        /// Создать панель оператора
        /// </summary>
        public AgentDevice CreatePanelOperator(KP_Interface interfaceKP)
        {
            // Looks up the operator-panel exhibitor-device relation; with no relation, or when
            // AddObject returns null, no panel is made and null is returned.
            var relPanel = Object.FirstRelation(def => def.Type == ObjectType.ExhibitorDevice && def.SubType.ID == ObjectSubtype.Device_OperatorPanel);
            if (relPanel != null)
            {
                var panelOperator =
                    InstanceCasket.GetInstance().Logic.AddObject(Object, relPanel.Object, -1);

                if (panelOperator == null) return null;
                // The new object serves as both the object and the agent object of the model agent
                // created on the interface that interfaceKP selects.
                return ExtensionsModel.Workspace().CreateModelAgentOnAdd(this.Controller.InterfaceByIndex(interfaceKP), panelOperator, panelOperator, panelOperator.Properties);
            }
            return null;
        }

        #endregion

        #region Методы
        protected override void SerialNumberOnChanged(object sender, PropertyBaseChangedEventArg args)
        {
            LoadInterfaces(false);
            base.SerialNumberOnChanged(sender, args);
        }
        
        private global::Melnoro.Model.KP.Task.TM.Modules.DirectControlTaskModTM _tmMod;

        public global::Melnoro.Model.KP.Task.TM.Modules.TaskModTM TM {
            // Created on first access by LazyInitTask and kept in _tmMod afterwards.
            get { return LazyInitTask(ref _tmMod, this); }
        }

        protected override void ModifOnChanged(object sender, PropertyBaseChangedEventArg args)
        {
            LoadInterfaces(false);
            // The modification may no longer support hot reserve, so the flag is cleared before
            // the base handler runs.
            if (HotReserveActive && !this.SupportHotReserve()) HotReserveActive = false;
            
            base.ModifOnChanged(sender, args);
        }

        protected override void StructPOOnChanged(object sender, PropertyBaseChangedEventArg e)
        {
            // Interfaces are reloaded first, then internal objects are refreshed and centers
            // updated against the new structure, and the base handler runs last.
            LoadInterfaces(false);
            RefreshInternalObjects();
            UpdateCenters();
            base.StructPOOnChanged(sender, e);
        }

        void TypeParam_Changed(object sender, ParameterChangedEventArgs e)
        {
            RefreshInternalObjects();
        }

        void HotReserveActiveOnChanged(object sender, PropertyBaseChangedEventArg a)
        {
            RefreshInternalObjects();
            // Only when the value actually changed to true: every IEC 104 center whose T1 is at or
            // below 0 gets T1 = 1.
            if (a.ValueChanged && Convert.ToBoolean(a.NewValue))
            {
                foreach (var center in Channels.CentersIEC104)
                {
                    if (center.TimeoutT1 <= 0)
                        center.TimeoutT1 = 1;
                }
            }
            // On Linux, switching hot reserve on also sets the accounting mode to MODE_0.
            if (ExtensionsModel.OnLinux(this) && a.ValueChanged && Convert.ToBoolean(a.NewValue))
            {
                Accounting.AccountingMode = CEE_Mode.MODE_0;
            }
        }

        void UpdateCenters()
        {
            var channels = Agents<AgentServer>().ToList();
            // For each channel index below MaxChannels, the server agent on that section is
            // checked; if its Protocol is missing from its NameProtocolList, it is removed when
            // the list is empty, otherwise reset to the first entry.
            for (int idx = 0; idx < Controllers.Extensions.ExtensionBaseInfo.MaxChannels(this); idx++)
            {
                var pu = channels.FirstOrDefault(a => a.Channel != null && a.Channel.NumberSection == idx);
                if (pu != null && pu.NameProtocolList.FirstOrDefault(pr => (int)pr.Protocol == pu.Protocol) == null)
                {
                    if (pu.NameProtocolList.IsNullOrEmpty()) pu.Remove();
                    else pu.NameProtocolListSelect = 0;
                }
            }
        }
        /// <summary>
        /// Counts per group by modification: CAN is 1 for MP_04_03, else 2; LAN is 1 for MP_04_00
        /// and MP_04_03, else 3; RS485 is 6 for 00 and 01, 10 for 02, else 2; RS232 is always 2;
        /// other groups and a null controller give 0. Example: MP_04_02 gives CAN 2, LAN 3, RS485
        /// 10.
        /// </summary>
        public static int GetCountInterfacesBy(ControllerMP04 mp, KP_InterfaceGroup group)
        {
            if (mp == null) return 0;
            var modif = mp.ModificationType;
            switch (group)
            {
                case KP_InterfaceGroup.CAN:
                    return modif == KP_Modif.MP_04_03 ? 1 : 2;
                case KP_InterfaceGroup.LAN:
                    switch (modif)
                    {
                        case KP_Modif.MP_04_00:
                        case KP_Modif.MP_04_03: return 1;
                        default: return 3;
                    }

                case KP_InterfaceGroup.RS485:
                    switch (modif)
                    {
                        case KP_Modif.MP_04_00:
                        case KP_Modif.MP_04_01: return MP04_00_CountRS485;
                        case KP_Modif.MP_04_02: return MP04_02_CountRS485;
                        default:
                            return MP04_03_CountRS485;
                    }
                case KP_InterfaceGroup.RS232:
                    return 2;
                default:
                    return 0;
            }
        }
        protected override int GetCountAvailableInterfacesBy(KP_InterfaceGroup group, bool defaultCount = false)
        {
            
            return GetCountInterfacesBy(this, group);
        }

        internal override void LoadDefaultInterfaces()
        {
            // Loads default interfaces unless running on Linux with a serial number set. Example:
            // non-Linux passes true; Linux with a blank serial passes true; Linux with a serial
            // passes false.
            LoadInterfaces((!OnLinux || (OnLinux && string.IsNullOrWhiteSpace(SerialNumber))));
        }
        #endregion
    }
}
