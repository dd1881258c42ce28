/*
 * Shows a telemechanics page as a set of tabs, one page view model per kind of input or output
 * found among the currently selected modules, agents and controllers. A selection arrives through
 * a SelectedModulesChangedMessage, acted on only while the page is selected, or through Show.
 * SelectContentFor stores the selection, moves change subscriptions from the old objects to the
 * new ones and calls SelectTab, which gathers the input/outputs, builds a new tab list and
 * reselects the previous tab when it is still present. Any subscribed change on a module, meter or
 * controller runs SelectTab again. NavigateTo chooses the tab for an object's model and forwards
 * the navigation, and Cleanup detaches every subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Grid;
using NLog;
using Melnoro.CfgFiles.RAY;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CEE;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs;
using Melnoro.ViewModel.PageViewModels.Telemechanics;
using Melnoro.ViewModel.Properties;
using System.Windows.Forms;
using System.Windows.Input;

namespace Melnoro.ViewModel.PageViewModels
{
    /// <summary>
    /// Page view model for the telemechanics function; the tab view models it switches between are
    /// held in fields that it reuses across rebuilds.
    /// </summary>
    public class InOutPutViewModel : InOutPutBaseViewModel
    {
        /// <summary>
        /// Current tab list; SelectTab replaces it with a new list on each rebuild, and the
        /// constructor starts it empty so DeselectAll can run before the first rebuild.
        /// </summary>
        private List<PageViewModel> _tabs;

        private PageViewModel _selectedTab;

        /// <summary>
        /// Holds the most recent value given to SelectedTab, so a rebuild can keep the same tab
        /// selected if it appears in the new list.
        /// </summary>
        private PageViewModel _oldTab;

        /// <summary>
        /// Copy of the last non-empty selection; null until one arrives, then used for the
        /// unchanged-selection check and for attaching and detaching handlers.
        /// </summary>
        private List<Base> _selectedModules;
        private readonly HelpIndex _helpIndex;

        public InOutPutViewModel()
        {
            Title = Melnoro.Strings.Properties.Resources.Telemechanics;

            _tabs = new List<PageViewModel>();
            // Registered in the constructor, so messages arrive even while the page is hidden;
            // OnSelectModule drops them unless IsSelected.
            MessengerInstance.Register(this, (Action<SelectedModulesChangedMessage>)OnSelectModule);
            _helpIndex = HelpIndex.Telemechanics;
        }

        /// <summary>
        /// On F1 opens the help file at DocPath combined with HelpFileName, on the topic whose id
        /// is the numeric value of _helpIndex written as a string.
        /// </summary>
        public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName),
                    HelpNavigator.TopicId, ((int)_helpIndex).ToString());
            }
        }

        /// <summary>
        /// Resolves the model behind the object through the Workspace and tests it against one type
        /// per check; a match sets SelectedTab, whose setter also refreshes some tab types. Several
        /// types share a tab, for example ModOutputDTU and SubOutputDTU both open _modOutputTu3Vm,
        /// and OutputTU_MP or OutputTU_KPR open _kpInputTuVm. When no type matches, the current tab
        /// is kept and still receives the navigation.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var model = Service.GetInstance<Workspace>().ModelByObject(@object);
            if (model is ModInputTIT)
            {
                SelectedTab = _modInputTitVm;
            }

            if (model is ModInputTS)
            {
                SelectedTab = _modInputTsVm;
            }

            if (model is ModOutputTU)
            {
                SelectedTab = _modOutputTuVm;
            }

            if (model is ModOutputDTU)
            {
                SelectedTab = _modOutputTu3Vm;
            }

            if (model is SubOutputDTU)
            {
                SelectedTab = _modOutputTu3Vm;
            }

            if (model is ModInputDTS)
            {
                SelectedTab = _modInputTs3Vm;
            }

            if (model is InputTS_MP || model is InputTS_KPR)
            {
                SelectedTab = _kpInputTsVm;
            }

            if (model is InputDTS_KPR)
            {
                SelectedTab = _kpInputDtsVm;
            }

            if (model is OutputTU_MP || model is OutputTU_KPR)
            {
                SelectedTab = _kpInputTuVm;
            }

            if (model is SubOutputTU)
            {
                SelectedTab = _subOutputTuVm;
            }

            if (model is SubInputTS2)
            {
                SelectedTab = _subInputTs2Vm;
            }

            if (model is SubInputTS3)
            {
                SelectedTab = _subInputTs3Vm;
            }

            if (model is SubInputTIT)
            {
                SelectedTab = _subInputTitVm;
            }

            if (model is SubInputTII)
            {
                SelectedTab = _subInputTiiVm;
            }

            if (model is SubInputTI)
            {
                SelectedTab = _subInputTiVm;
            }

            if (model is IuAnalogInput)
            {
                SelectedTab = _iuAnalogInputVm;
            }

            if (model is IuEnergyOutput)
            {
                SelectedTab = _iuEnergyOutputVm;
            }

            if (model is IuDiscreteInput)
            {
                SelectedTab = _iuDiscreteInputVm;
            }

            if (model is IuOutputTU)
            {
                SelectedTab = _iuOutputTuVm;
            }

            if (model is IuOutputDTU)
            {
                SelectedTab = _iuOutputTu3Vm;
            }

            if (model is IuState)
            {
                SelectedTab = _iuStatVm;
            }


            if (model is InputTSTII_USPD)
            {
                SelectedTab = _uspdInputTsVm;
            }

            if (model is InputTS_CTS)
            {
                SelectedTab = _uspdInputTsCtsVm;
            }

            // No navigation is forwarded when no tab is selected.
            SelectedTab?.NavigateTo(@object, propertyType);
        }

        /// <summary>
        /// Handlers are detached before base cleanup, so the selected objects no longer hold
        /// references back to this page.
        /// </summary>
        public override void Cleanup()
        {
            CleanupSubscribes();
            base.Cleanup();
        }

        /// <summary>
        /// Hide cleared IsSelected on every tab, so the stored tab is marked again here; the
        /// current selection is then applied, which rebuilds tabs only when it differs from the
        /// stored one, and Refresh follows.
        /// </summary>
        public override void Show()
        {
            base.Show();
            if (SelectedTab != null)
            {
                SelectedTab.IsSelected = true;
            }
            SelectContentFor(Components.SelectedModules);
            Refresh();
        }

        public override void Hide()
        {
            DeselectAll();
            base.Hide();
        }

        /// <summary>
        /// Does nothing unless IsStarted(RunningOperationType.Nothing) returns true; otherwise it
        /// rebuilds the whole tab list on every call and then refreshes the tab that ends up
        /// selected.
        /// </summary>
        public override void Refresh()
        {
            if (!ViewModelLocator.Instance.IsStarted(RunningOperationType.Nothing))
                return;
            base.Refresh();
            SelectTab();
            _selectedTab?.Refresh();
        }

        /// <summary>
        /// Refreshes only the double discrete input tab, if it exists.
        /// </summary>
        public void RefreshInputs()
        {
            _iuDoubleDiscreteInputVm?.RefreshInput();
        }


        public IEnumerable<PageViewModel> Tabs
        {
            get { return _tabs; }
        }

        /// <summary>
        /// True only when the given tag equals Function, so the default argument matches only if it
        /// equals Function.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = 0)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.FunctionTM; }
        }

        /// <summary>
        /// Reads the state of the first metering center.
        /// </summary>
        public string State
        {
            get { return CurrentMetering.Centers.FirstOrDefault().State; }
        }

        /// <summary>
        /// Setting the same tab again only makes sure it is marked selected. A different tab
        /// deselects the old one, is stored, gets a type-specific refresh of its inputs or device
        /// IO, is then marked selected and raises the change.
        /// </summary>
        public PageViewModel SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                if (_selectedTab == value)
                {
                    if ((_selectedTab != null) && !_selectedTab.IsSelected)
                    {
                        _selectedTab.IsSelected = true;
                    }

                    return;
                }

                if (_selectedTab != null)
                {
                    _selectedTab.IsSelected = false;
                }

                // Storing every new choice here lets a later rebuild of the tab list keep the tab
                // the user last chose.
                _oldTab = value;
                _selectedTab = value;


                if (_selectedTab is TelemechanicsConfigViewModel)
                {
                    (_selectedTab as TelemechanicsConfigViewModel).RefreshDeviceIO();
                }

                if (_selectedTab is InputsTsKPViewModel)
                {
                    (_selectedTab as InputsTsKPViewModel).RefreshInputs();
                }

                if (_selectedTab is InputsTITKPViewModel)
                {
                    (_selectedTab as InputsTITKPViewModel).RefreshInputs();
                }

                if (_selectedTab is ModInputsTsViewModel)
                {
                    (_selectedTab as ModInputsTsViewModel).RefreshInputs();
                }


                if (_selectedTab is ModOutputsTuViewModel)
                {
                    (_selectedTab as ModOutputsTuViewModel).RefreshInputs();
                }

                if (_selectedTab != null)
                {
                    _selectedTab.IsSelected = true;
                }

                RaisePropertyChanged(() => SelectedTab);
            }
        }

        /// <summary>
        /// A selection sent while the page is not selected is ignored here; Show applies
        /// Components.SelectedModules when the page appears.
        /// </summary>
        private void OnSelectModule(SelectedModulesChangedMessage msg)
        {
            if (IsSelected)
            {
                SelectContentFor(msg.Selection);
            }
        }

        /// <summary>
        /// Detaches handlers from the manual data properties, meters and controllers of
        /// _selectedModules; it must run before _selectedModules is replaced or cleared, or
        /// handlers stay on objects that are no longer selected.
        /// </summary>
        private void CleanupSubscribes()
        {
            if (_selectedModules == null)
            {
                return;
            }

            // Modules are reached through AgentModule.Device; modules whose ManualDataProperty is
            // null are skipped.
            foreach (var module in _selectedModules.OfType<AgentModule>().Select(agentModule => agentModule.Device).OfType<ModuleBase>())
            {
                if (module.ManualDataProperty != null)
                {
                    module.ManualDataProperty.Changed -= ManualDataProperty_Changed;
                }
            }

            foreach (var meter in _selectedModules.OfType<AgentDevice>().Select(agentDevice => agentDevice.Device).OfType<Meter>())
            {
                meter.UseTelemechanicsProperty.Changed -= UseTelemechanicsOnChanged;
                meter.ChangedTypeTask -= Meter_ChangedTypeTask;
            }

            // A controller may be in the selection wrapped in an AgentController, reached through
            // Physical, or directly, so both forms are handled.
            foreach (var controller in _selectedModules.OfType<AgentController>().Select(agentController => agentController.Physical))
            {
                controller.ChangedOSType -= Controller_ChangedOSType;
            }
            foreach (var controller in _selectedModules.OfType<Controller>())
            {
                controller.ChangedOSType -= Controller_ChangedOSType;
            }
        }

        /// <summary>
        /// Attaches handlers that rebuild the tabs when a module's manual data, a meter's
        /// telemechanics use or task type, or a controller's OS type changes.
        /// </summary>
        private void InitSubscribes()
        {
            if (_selectedModules == null)
            {
                return;
            }

            foreach (var module in _selectedModules.OfType<AgentModule>().Select(agentModule => agentModule.Device).OfType<ModuleBase>())
            {
                if (module.ManualDataProperty != null)
                {
                    module.ManualDataProperty.Changed += ManualDataProperty_Changed;
                }
            }

            foreach (var meter in _selectedModules.OfType<AgentMeter>().Select(agentDevice => agentDevice.Device).OfType<Meter>())
            {
                meter.UseTelemechanicsProperty.Changed += UseTelemechanicsOnChanged;
                meter.ChangedTypeTask += Meter_ChangedTypeTask;
            }

            foreach (var controller in _selectedModules.OfType<AgentController>().Select(agentController => agentController.Physical))
            {
                controller.ChangedOSType += Controller_ChangedOSType;
            }
            foreach (var controller in _selectedModules.OfType<Controller>())
            {
                controller.ChangedOSType += Controller_ChangedOSType;
            }
        }


        /// <summary>
        /// A null or empty selection shows an EmptyPageViewModel, drops the handlers and clears the
        /// stored list. An identical sequence returns at once; the comparison is order-sensitive,
        /// so the same two modules in swapped order still cause a rebuild. Otherwise handlers move
        /// from the old objects to the new ones and the tabs are rebuilt.
        /// </summary>
        private void SelectContentFor(IEnumerable<Base> modules)
        {
            if(modules == null || modules.Any() == false)
            {
                // The empty page also becomes _oldTab, and since it is never in a rebuilt list the
                // next rebuild selects its first tab.
                SelectedTab = new EmptyPageViewModel();
                CleanupSubscribes();
                _selectedModules?.Clear();
                return;
            }

            if (_selectedModules != null && _selectedModules.SequenceEqual(modules))
                return;

            CleanupSubscribes();
            // A list copy keeps the stored selection fixed if the caller's sequence changes later.
            _selectedModules = modules.ToList();
            InitSubscribes();

            SelectTab();
        }

        /// <summary>
        /// Clears IsSelected on the old tabs first; if the operation check then fails, the method
        /// returns with those tabs deselected and the tab list unchanged.
        /// </summary>
        private void SelectTab()
        {
            DeselectAll();

            if (!ViewModelLocator.Instance.IsStarted(RunningOperationType.Nothing))
                return;

            var sw = new Stopwatch();
            sw.Start();
            // A new list instance each time, announced through the Tabs change below.
            _tabs = new List<PageViewModel>();

            // The configuration tab is built for the first selected item, or for null when nothing
            // is stored, and is listed only when it is not empty.
            var vmConfig = new TelemechanicsConfigViewModel(_selectedModules?.FirstOrDefault());
            if (vmConfig.IsEmpty == false)
            {
                _tabs.Add(vmConfig);
            }

            // Gathers the input/outputs of the distinct agent devices, then adds the InputOutput
            // items that GetModule returns directly.
            var inputOutputs = Melnoro.ViewModel.PageViewModels.InOutPutViewModels.LogicGetModule.GetModule(_selectedModules).OfType<AgentDevice>().Distinct()
                .SelectMany(agent => agent.InputOutputs()).ToList();

            // The controller's OS, judged by OnLinux for Components.SelectedController, decides
            // which MP/KPR tabs appear.
            var IsLinux = Melnoro.Model.KP.ExtensionsModel.OnLinux(Components.SelectedController);
            var moduleInputOutputs = Melnoro.ViewModel.PageViewModels.InOutPutViewModels.LogicGetModule.GetModule(_selectedModules).OfType<InputOutput>();
            inputOutputs.AddRange(moduleInputOutputs);

            var selectGetModule = LogicGetModule.GetModule(_selectedModules).Where(ag => ag is AgentDevice);
            // With no agent devices the meter set is null and both flags stay false. The first
            // flag is set by any ASCUE meter, the second by any ASDU or Unknown meter; both may be
            // true at once, which adds both analog input tabs below.
            var metersGetModule = selectGetModule.IsNullOrEmpty() ? null : selectGetModule.Where(ag => ag is AgentMeter);
            bool anyMetersCeeH = metersGetModule.IsNullOrEmpty() ? false : metersGetModule.Any(agMeter => agMeter.GetTypeStation() == TypeStation.ASCUE);
            bool anyMetersNpoHiuHirm = metersGetModule.IsNullOrEmpty() ? false : metersGetModule.Any(agMeter => agMeter.GetTypeStation() == TypeStation.ASDU || agMeter.GetTypeStation() == TypeStation.Unknown);

            // Controller-type tests read Components.SelectedModules, not the stored
            // _selectedModules.
            if (Components.SelectedModules.Any(dev => dev is ControllerUSPD))
            {
                _tabs.Add(_uspdInputTsVm);
                _tabs.Add(_uspdInputTsCtsVm);
                _tabs.Add(_uspdInputTiiVm);
            }

            // The order of these checks sets the order of tabs in the list.
            if (inputOutputs.Any(inp => inp is ModInputTIT))
            {
                _tabs.Add(_modInputTitVm);
            }

            if (inputOutputs.Any(inp => inp is ModInputTS))
            {
                _tabs.Add(_modInputTsVm);
            }

            if (inputOutputs.Any(inp => inp is ModOutputTU))
            {
                _tabs.Add(_modOutputTuVm);
            }

            if (inputOutputs.Any(inp => inp is ModOutputDTU))
            {
                _tabs.Add(_modOutputTu3Vm);
            }

            if (inputOutputs.Any(inp => inp is ModInputDTS))
            {
                _tabs.Add(_modInputTs3Vm);
            }


            // For example, an MP controller on Linux gets the TIT tab when its input list is not
            // empty, then TU and TS tabs, but no DTS tab because an MP is present; a KPR-only
            // selection on Linux also gets DTS; without Linux only the TS tab is added.
            if (Components.SelectedModules.Any(dev => dev.IsMPControllerType() || dev.IsKPRControllerType()))
            {
                if (IsLinux)
                {
                    if (_kpInputTitVm.Input.IsNullOrEmpty() == false)
                    {
                        _tabs.Add(_kpInputTitVm);
                    }
                    _tabs.Add(_kpInputTuVm);
                }
                
                _tabs.Add(_kpInputTsVm);
                
                if(IsLinux)
                {
                    if(!Components.SelectedModules.Any(dev => dev.IsMPControllerType()))
                    {
                        _tabs.Add(_kpInputDtsVm);
                    }
                }
            }

            if (inputOutputs.Any(inp => inp is SubInputTIT))
            {
                _tabs.Add(_subInputTitVm);
            }

            if (inputOutputs.Any(inp => inp is SubInputTII))
            {
                _tabs.Add(_subInputTiiVm);
            }

            if (inputOutputs.Any(inp => inp is SubInputTI))
            {
                _tabs.Add(_subInputTiVm);
            }

            if (inputOutputs.Any(inp => inp is SubInputTS2))
            {
                _tabs.Add(_subInputTs2Vm);
            }

            if (inputOutputs.Any(inp => inp is SubInputTS3))
            {
                _tabs.Add(_subInputTs3Vm);
            }

            if (inputOutputs.Any(inp => inp is SubOutputTU))
            {
                _tabs.Add(_subOutputTuVm);
            }

            #region IU
            // Analog and energy tabs for IU depend on the station type of the selected meters as
            // well as on which input/outputs exist.
            if (anyMetersCeeH)
            {
                if (inputOutputs.Any(inp => inp is IuAnalogInput))
                {
                    _tabs.Add(_ceeAnalogInputVm);
                }
            }

            if (anyMetersNpoHiuHirm)
            {
                if (inputOutputs.Any(inp => inp is IuAnalogInput))
                {
                    _tabs.Add(_iuAnalogInputVm);
                }
            }

            if (anyMetersCeeH)
            {
                // The CEE energy tab needs an ASCUE meter and an IuIODefCommon whose PinnumUchet
                // counts as an energy pin.
                if (inputOutputs.Any(inp => inp is IuIODefCommon && ((inp as IuIODefCommon).PinnumUchet.IsEnergyPinnumUchet())))
                {
                    _tabs.Add(_ceeEnergyOutputVm);
                }
            }

            if (inputOutputs.Any(inp => inp is IuEnergyOutput))
            {
                _tabs.Add(_iuEnergyOutputVm);
            }

            // Single and double discrete input tabs are always added together, as are the two TU
            // output tabs below.
            if (inputOutputs.Any(inp => inp is IuDiscreteInput))
            {
                _tabs.Add(_iuDiscreteInputVm);
                _tabs.Add(_iuDoubleDiscreteInputVm);
            }

            if (inputOutputs.Any(inp => inp is IuOutputTU))
            {
                _tabs.Add(_iuOutputTuVm);
                _tabs.Add(_iuOutputTu3Vm);
            }

            if (inputOutputs.Any(inp => inp is DevState))
            {
                _tabs.Add(_devStatVm);
            }


            if (inputOutputs.Any(inp => inp is IuState))
            {
                _tabs.Add(_iuStatVm);
            }
            #endregion            

            // A CP2 controller in the selection adds its own TS input tab.
            if (Components.SelectedModules.Any(dev => dev is ControllerCP2))
            {
                _tabs.Add(_inputTsCp2Vm);
            }


            // The first log measures building the tab set; after Restart the second measures
            // notifying and selecting.
            const string sFmt = "Набор вкладок определен за {0} мс";
            sw.Stop();
            LogManager.GetCurrentClassLogger().Info(sFmt, sw.ElapsedMilliseconds);
            sw.Restart();

            RaisePropertyChanged(() => Tabs);
            // Tab view models held in fields are the same objects across rebuilds and can match
            // _oldTab; the configuration tab is created anew each time and never does. Without a
            // match the first tab is chosen, or null for an empty list.
            SelectedTab = _tabs.Any(tab => tab == _oldTab) ? _oldTab : _tabs.FirstOrDefault();

            const string sFmt2 = "Вкладки отображены за {0} мс";
            sw.Stop();
            LogManager.GetCurrentClassLogger().Info(sFmt2, sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Each of these handlers rebuilds the whole tab set, since the change can add or remove
        /// tabs.
        /// </summary>
        private void ManualDataProperty_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            SelectTab();
        }

        private void Controller_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
        {
            SelectTab();
        }

        private void UseTelemechanicsOnChanged(object sender, PropertyBaseChangedEventArg e)
        {
            SelectTab();
        }

        private void Meter_ChangedTypeTask(object sender, EventArgs e)
        {
            SelectTab();
        }

        /// <summary>
        /// Clears IsSelected on every listed tab; SelectedTab itself is left as it is.
        /// </summary>
        private void DeselectAll()
        {
            foreach (var tab in _tabs)
            {
                tab.IsSelected = false;
            }
        }
    }
}
