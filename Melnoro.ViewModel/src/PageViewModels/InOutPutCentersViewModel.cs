/*
 * Builds and manages the tab set of the setpoints-by-centers page, which shows one input/output
 * page view model per kind of point found in the currently selected modules. Selection-change and
 * read-completed messages feed SelectContentFor. SelectContentFor caches the selection, swaps the
 * event subscriptions on meters and controllers, and calls SelectTab. SelectTab rebuilds _tabs
 * from the point types, the controller kind and flags, and the meter station types, then restores
 * the previous tab if it is still present. NavigateTo maps a model object to its tab by runtime
 * type and forwards the navigation to that tab.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Grid;
using CommonServiceLocator;
using Melnoro.IKPBasis;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Messages;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.UspdInputs;
using Melnoro.ViewModel.Properties;
using HelpNavigator = System.Windows.Forms.HelpNavigator;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Path = System.IO.Path;

namespace Melnoro.ViewModel.PageViewModels
{
    public class InOutPutCentersViewModel : InOutPutBaseViewModel
    {
        // поля
        private List<PageViewModel> _tabs;
        private PageViewModel _selectedTab;
        private PageViewModel _oldTab;
        private List<Base> _selectedModules;

        private readonly HelpIndex _helpIndex;

        // инициализация
        public InOutPutCentersViewModel()
        {
            Title = Strings.Properties.Resources.SetpointsByCenters;
            _tabs = new List<PageViewModel>();
            
            MessengerInstance.Register<SelectedModulesChangedMessage>(this, OnSelectModule);
            MessengerInstance.Register<ReadCompletedMessage>(this, OnReadCompleted);

            _helpIndex = HelpIndex.SetpointsByCenters;
        }

        /// <summary>
        /// The type checks are independent ifs, so when several match, the last one wins. If
        /// nothing matches, SelectedTab keeps its current value, and the navigation is still
        /// forwarded to whatever tab is already selected.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // The workspace turns the view-level object into its model object, and the type tests
            // below run on that model object rather than on the argument.
            var obj = ServiceLocator.Current.GetInstance<Workspace>().ModelByObject(@object);
            if (obj is IuState)
                SelectedTab = _iuStatVm;
            if (obj is DevState)
                SelectedTab = _devStatVm;
            if (obj is SubStateTU)
                SelectedTab = _subStateTuVm;
            if (obj is ModStateTU)
                SelectedTab = _modStateTuVm;
            if (obj is ModInputTIT)
                SelectedTab = _modInputTitVm;
            if (obj is ModInputTS)
                SelectedTab = _modInputTsVm;
            if (obj is ModInputDTS)
                SelectedTab = _modInputTs3Vm;
            if (obj is ModOutputTU)
                SelectedTab = _modOutputTuVm;
            if (obj is ModOutputDTU)
                SelectedTab = _modOutputTu3Vm;
            // A SubOutputDTU maps to the same tab as ModOutputDTU, not to a separate subblock tab.
            if (obj is SubOutputDTU)
                SelectedTab = _modOutputTu3Vm;
            if (obj is SubOutputTU)
                SelectedTab = _subOutputTuVm;
            if (obj is SubInputTS2)
                SelectedTab = _subInputTs2Vm;
            if (obj is SubInputTS3)
                SelectedTab = _subInputTs3Vm;
            if (obj is SubInputTIT)
                SelectedTab = _subInputTitVm;
            if (obj is SubInputTII)
                SelectedTab = _subInputTiiVm;
            if (obj is SubInputTI)
                SelectedTab = _subInputTiVm;
            if (obj is InputTS_CTS)
                SelectedTab = _uspdInputTsCtsVm;
            if (obj is InputTSTII_USPD)
                SelectedTab = _uspdInputTsVm;
            if (obj is IuAnalogInput)
                SelectedTab = _iuAnalogInputVm;
            if (obj is IuEnergyOutput)
                SelectedTab = _iuEnergyOutputVm;
            if (obj is IuDiscreteInput)
                SelectedTab = _iuDiscreteInputVm;
            if (obj is IuInputDTS)
                SelectedTab = _iuDoubleDiscreteInputVm;
            if (obj is IuOutputTU)
                SelectedTab = _iuOutputTuVm;
            if (obj is IuOutputDTU)
                SelectedTab = _iuOutputTu3Vm;
            if (obj is DevState)
                SelectedTab = _devStatVm;
            if (obj is IuState)
                SelectedTab = _iuStatVm;
            // An Input_MeterTI opens the same state tab as IuState, which matches the IuStat tab
            // condition in SelectTab.
            if (obj is Input_MeterTI)
                SelectedTab = _iuStatVm;
            if (obj is InputTS_MP || obj is InputTS_KPR)
                SelectedTab = _kpInputTsVm;
            if (obj is InputDTS_KPR)
                SelectedTab = _kpInputDtsVm;
            if (obj is OutputTU_MP || obj is OutputTU_KPR)
                SelectedTab = _kpInputTuVm;
            if (obj is InputTS_CP2)
                SelectedTab = _inputTsCp2Vm;

            // For this input type the tab depends on the parent controller: CP2, then MP or KPR,
            // then USPD. Any other parent leaves whatever earlier check or previous selection
            // already set.
            if (obj is InputTS_Special)
            {
                var input = (InputTS_Special) obj;
                if (input.Parent is ControllerCP2)
                    SelectedTab = _inputTsCp2Vm;
                else if (input.Parent.IsMPControllerType() || input.Parent.IsKPRControllerType())
                    SelectedTab = _kpInputTsVm;
                else if (input.Parent is ControllerUSPD)
                   SelectedTab = _uspdInputTsCtsVm;
            }
      

            if (SelectedTab != null)
                SelectedTab.NavigateTo(@object, propertyType);
        }

        public void ShowHelp(object sender, KeyEventArgs e)
        {
            // On F1 the help file is found under the configured doc folder, and the topic is
            // opened by the integer value of _helpIndex.
            if (e.Key == Key.F1)
                System.Windows.Forms.Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName), HelpNavigator.TopicId, ((int)_helpIndex).ToString());
        }

        /// <summary>
        /// Прячет/показывает закладку.
        /// </summary>
        public bool IsNotEmpty()
        {
            // The page is rebuilt when there is no cached selection, when the current selection is
            // empty, or when any cached module is missing from the current selection. The check
            // runs one way only: adding modules while keeping all the old ones does not trigger
            // it.
            if (_selectedModules.IsNullOrEmpty() || Components.SelectedModules.IsNullOrEmpty() || _selectedModules.Any(m => !Components.SelectedModules.Any(sm => m == sm)))
            {
                SelectContentFor(Components.SelectedModules);
                Refresh();
            }

            // The result reflects _tabs only. An empty selection installs an EmptyPageViewModel as
            // SelectedTab but does not clear _tabs.
            return !_tabs.IsNullOrEmpty();
        }

        public override void Show()
        {
            base.Show();
            // The tab is re-marked as selected before the content is recomputed, because Hide
            // cleared its flag.
            if (SelectedTab != null) SelectedTab.IsSelected = true;
            SelectContentFor(Components.SelectedModules);
            Refresh();
        }

        /// <summary>
        /// Перед закрытием формы отписываемся.
        /// </summary>
        public override void Cleanup()
        {
            // Handlers on meters and controllers are detached before the base cleanup, so the
            // models stop holding references to this view model.
            CleanupSubscribes();
            base.Cleanup();
        }

        public override void Hide()
        {
            if (SelectedTab != null) SelectedTab.IsSelected = false;
            base.Hide();
        }

        // свойства
        public IEnumerable<PageViewModel> Tabs { get { return _tabs; } }

        #region IFunctionSupport
        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
            // Only TagID.InOutPut is supported, so the default TagID.None returns false.
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.InOutPut; }
        }
        #endregion IFunctionSupport

        public PageViewModel SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                // Assigning the same tab again only re-asserts its IsSelected flag. Nothing is
                // refreshed and no change notification is raised.
                if (_selectedTab == value)
                {
                    if (_selectedTab != null && !_selectedTab.IsSelected)
                        _selectedTab.IsSelected = true;
                    return;
                }

                if (_selectedTab != null)
                    _selectedTab.IsSelected = false;

                // _oldTab remembers the last explicit choice, so SelectTab can restore it after
                // rebuilding the list.
                _oldTab = value;
                _selectedTab = value;

                // Four page types reload their input lists whenever they become the selected tab,
                // so they show current data on each switch.
                var kpTs = _selectedTab as InputsTsKPViewModel;
                if (kpTs != null)
                    kpTs.RefreshInputs();

                var kpTit = _selectedTab as InputsTITKPViewModel;
                if (kpTit != null)
                    kpTit.RefreshInputs();

                var modTs = _selectedTab as ModInputsTsViewModel;
                if (modTs != null)
                    modTs.RefreshInputs();

                var modTu = _selectedTab as ModOutputsTuViewModel;
                if (modTu != null)
                    modTu.RefreshInputs();

                // A null value is accepted: the previous tab is deselected, and the property
                // becomes null.
                if (_selectedTab != null) _selectedTab.IsSelected = true;
                RaisePropertyChanged(() => SelectedTab);
            }
        }

        private void OnSelectModule(SelectedModulesChangedMessage msg)
        {
            // Messages are ignored while the page is not selected. Show recomputes from
            // Components.SelectedModules when the page is shown again.
            if (IsSelected)
                SelectContentFor(msg.Selection);
        }

        private void OnReadCompleted(ReadCompletedMessage obj)
        {
            // After a read, the content is re-evaluated, but SelectContentFor returns early when
            // the selection sequence is unchanged.
            if (IsSelected)
                SelectContentFor(Components.SelectedModules);
        }

        /// <summary>
        /// This mirrors InitSubscribes and must run before _selectedModules is replaced, or the
        /// handlers on the old modules stay attached and would fire alongside the new ones.
        /// </summary>
        private void CleanupSubscribes()
        {
            if (_selectedModules == null) return;

            foreach (var device in _selectedModules.OfType<AgentDevice>().Select(agentDevice => agentDevice.Device).OfType<Meter>())
                device.UseTelemechanicsProperty.Changed -= UseTelemechanicsOnChanged;

            foreach (var controller in _selectedModules.OfType<AgentController>().Select(agentController => agentController.Physical))
                controller.ChangedOSType -= Controller_ChangedOSType;

            foreach (var controller in _selectedModules.OfType<Controller>())
                controller.ChangedOSType -= Controller_ChangedOSType;
        }

        /// <summary>
        /// Three sources are covered: meters reached through agent meters, physical controllers
        /// behind agent controllers, and controllers selected directly. Changing UseTelemechanics
        /// rebuilds the IU view models, and changing the OS type rebuilds the tabs.
        /// </summary>
        private void InitSubscribes()
        {
            if (_selectedModules == null) return;

            foreach (var device in _selectedModules.OfType<AgentMeter>().Select(agentDevice => agentDevice.Device).OfType<Meter>())
                device.UseTelemechanicsProperty.Changed += UseTelemechanicsOnChanged;

            foreach (var controller in _selectedModules.OfType<AgentController>().Select(agentController => agentController.Physical))
                controller.ChangedOSType += Controller_ChangedOSType;

            foreach (var controller in _selectedModules.OfType<Controller>())
                controller.ChangedOSType += Controller_ChangedOSType;
        }

        // методы
        private void SelectContentFor(IEnumerable<Base> modules)
        {
            // A null or empty selection shows an EmptyPageViewModel, drops the subscriptions and
            // clears the cache, so the next non-empty selection always rebuilds.
            if (modules == null || !modules.Any())
            {
                SelectedTab = new EmptyPageViewModel();
                CleanupSubscribes();
                _selectedModules = null;
                return;
            }

            // SequenceEqual is order-sensitive: the same modules in a different order count as a
            // change and rebuild the tabs.
            if (_selectedModules != null && _selectedModules.SequenceEqual(modules))
                return;

            CleanupSubscribes();
            _selectedModules = modules.ToList();
            InitSubscribes();

            SelectTab();
        }

        private void SelectTab()
        {
            // The old tabs are deselected before _tabs is replaced, so no tab that is about to be
            // dropped keeps IsSelected set.
            DeselectAll();

            // When IsStarted(RunningOperationType.Nothing) is false, nothing is rebuilt. The cache
            // is cleared so the next SelectContentFor call cannot take the SequenceEqual shortcut,
            // and the existing tab list and selection stay as they were.
            if (!ViewModelLocator.Instance.IsStarted(RunningOperationType.Nothing))
            {
                CleanupSubscribes();
                _selectedModules = null;
                return;
            }

            _tabs = new List<PageViewModel>();

            // The points come from two sources: the InputOutputs of every distinct agent device
            // among the modules, and any InputOutput items that GetModule returns directly.
            List<InputOutput> listInputOutput = LogicGetModule.GetModule(Components.SelectedModules).OfType<AgentDevice>().Distinct().SelectMany(@base => @base.InputOutputs()).ToList();

            // When the selected controller supports addressing tables, the output, state,
            // double-input, MP/KPR, DevState and CEE analog tabs are all withheld below.
            bool isLocked = Components.SelectedController != null && Components.SelectedController.SupportAddressingTables();
            bool isLinux = Components.SelectedController.OnLinux();

            bool isMpController = Components?.SelectedController != null && Components.SelectedController.IsMPControllerType();
            var listInputOutput1 = LogicGetModule.GetModule(Components.SelectedModules).OfType<InputOutput>();
            listInputOutput.AddRange(listInputOutput1);


            // The meter station type decides which analog-input tab appears: ASCUE (accounting)
            // meters get the CEE view, ASDU or unset (IU) meters the IU view.
            IEnumerable<Base> agentDevices = LogicGetModule.GetModule(_selectedModules).Where(ag => ag is AgentDevice);
            IEnumerable<Base> agentMeters = agentDevices.IsNullOrEmpty() ? null : agentDevices.Where(ag => ag is AgentMeter);
            bool isCEE = !agentMeters.IsNullOrEmpty() && agentMeters.Any(agMeter => agMeter.GetTypeStation() == TypeStation.ASCUE);
            bool isIUCOM = !agentMeters.IsNullOrEmpty() && agentMeters.Any(agMeter => agMeter.GetTypeStation() == TypeStation.ASDU || agMeter.GetTypeStation() == TypeStation.Unknown);



            // Tabs are appended in the order of these checks, and that order is the order in which
            // they appear.
            if (listInputOutput.Any(inp => inp is ModInputTIT))
                _tabs.Add(_modInputTitVm);

            if (listInputOutput.Any(inp => inp is ModInputTS))
                _tabs.Add(_modInputTsVm);


            if (!isLocked)
            {
                if (listInputOutput.Any(inp => inp is ModOutputTU))
                    _tabs.Add(_modOutputTuVm);
            }



            if (!isLocked)
            {
                if (listInputOutput.Any(inp => inp is ModOutputDTU))
                    _tabs.Add(_modOutputTu3Vm);
            }



            if (!isLocked)
            {
                if (listInputOutput.Any(inp => inp is ModInputDTS))
                    _tabs.Add(_modInputTs3Vm);
            }



            if (!isLocked)
            {
                if (listInputOutput.Any(inp => inp is ModStateTU))
                    _tabs.Add(_modStateTuVm);
            }



            if (!isLocked)
            {
                // For an MP controller, the TU tab is added only on Linux and comes before the TS
                // tab. For example, an MP controller on Linux gives the TU tab followed by the TS
                // tab.
                if (Components.SelectedModules.Any(dev => dev.IsMPControllerType()))
                {
                    if (isLinux)
                    {
                        _tabs.Add(_kpInputTuVm);
                    }

                    _tabs.Add(_kpInputTsVm);
                }
            }

            if (!isLocked)
            {
                if (Components.SelectedModules.Any(dev => dev.IsKPRControllerType()))
                {
                    if (isLinux)
                    {
                        // On Linux, the KPR TIT tab appears only when that view model already
                        // holds inputs.
                        if (!_kpInputTitVm.Input.IsNullOrEmpty())
                            _tabs.Add(_kpInputTitVm);

                        _tabs.Add(_kpInputTuVm);
                    }

                    _tabs.Add(_kpInputTsVm);

                    if (isLinux)
                        _tabs.Add(_kpInputDtsVm);
                }
            }



            if (listInputOutput.Any(inp => inp is SubInputTIT))
                _tabs.Add(_subInputTitVm);

            if (listInputOutput.Any(inp => inp is SubInputTII))
                _tabs.Add(_subInputTiiVm);

            if (listInputOutput.Any(inp => inp is SubInputTI))
                _tabs.Add(_subInputTiVm);

            if (listInputOutput.Any(inp => inp is SubInputTS2))
                _tabs.Add(_subInputTs2Vm);

            if (listInputOutput.Any(inp => inp is SubInputTS3))
                _tabs.Add(_subInputTs3Vm);



            if (listInputOutput.Any(inp => inp is SubOutputTU))
                _tabs.Add(_subOutputTuVm);

            if (listInputOutput.Any(inp => inp is SubStateTU))
                _tabs.Add(_subStateTuVm);



            // A selection that mixes ASCUE meters with ASDU or unset meters sets both flags, so
            // both analog-input tabs can appear.
            if (isCEE)
            {
                if (listInputOutput.Any(inp => inp is IuAnalogInput) && !isLocked)
                    _tabs.Add(_ceeAnalogInputVm);
            }

            if (isIUCOM)
            {
                if (listInputOutput.Any(inp => inp is IuAnalogInput))
                    _tabs.Add(_iuAnalogInputVm);
            }



            if (listInputOutput.Any(inp => inp is IuEnergyOutput))
                _tabs.Add(_iuEnergyOutputVm);



            // The single and double discrete-input tabs are always shown together, and both are
            // triggered only by IuDiscreteInput points.
            if (listInputOutput.Any(inp => inp is IuDiscreteInput))
            {
                _tabs.Add(_iuDiscreteInputVm);
                _tabs.Add(_iuDoubleDiscreteInputVm);
            }



            if (listInputOutput.Any(inp => inp is IuOutputTU))
            {
                // The condition reduces to "not (MP controller and Linux)". For example, MP on
                // Linux hides these tabs, MP on another OS shows them, and a non-MP controller on
                // Linux shows them.
                if (!isMpController && isLinux || !isLinux)
                {
                     _tabs.Add(_iuOutputTuVm);
                     _tabs.Add(_iuOutputTu3Vm);
                }
            }



            // USPD
            if (Components.SelectedModules.Any(dev => dev is ControllerUSPD))
            {
               // Selecting a USPD controller adds all three USPD tabs whatever points are present.
               _tabs.Add(_uspdInputTsCtsVm);
               _tabs.Add(_uspdInputTsVm);
               _tabs.Add(_uspdInputTiiVm);
            }

            // DevState
            if (!isLocked)
            {
                if (listInputOutput.Any(inp => inp is DevState))
                    _tabs.Add(_devStatVm);
            }

            // IuStat
            if (listInputOutput.Any(inp => inp is IuState || inp is Input_MeterTI))
            {
                // This uses the same "not (MP controller and Linux)" rule as the IU output tabs.
                if (!isMpController && isLinux || !isLinux)
                {
                    _tabs.Add(_iuStatVm);
              }
            }

            // cp2
            if (Components.SelectedModules.Any(dev => dev is ControllerCP2))
            {
                _tabs.Add(_inputTsCp2Vm);
            }



            // Tabs is announced before SelectedTab changes, so the view has the new list before
            // the selection moves within it.
            RaisePropertyChanged(() => Tabs);

            // The previously chosen tab is kept if the rebuilt list still contains that instance.
            // Otherwise the first tab is selected, or null when the list is empty.
            SelectedTab = _tabs.Any(tab => tab == _oldTab) ? _oldTab : _tabs.FirstOrDefault();
        }
        /// <summary>
        /// событие изменения режима работы (СОТ /КП)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Controller_ChangedOSType(object sender, PropertyBaseChangedEventArg e)
        {
            // The controller's OS type feeds isLinux, and isLinux decides several tabs, so the
            // whole tab list is rebuilt.
            SelectTab();
        }

        private void UseTelemechanicsOnChanged(
            object sender,
            PropertyBaseChangedEventArg propertyBaseChangedEventArg)
        {
            // While IsStarted(RunningOperationType.Nothing) is false, the change is ignored and
            // the existing IU view models are kept.
            if (!ViewModelLocator.Instance.IsStarted(RunningOperationType.Nothing))
                return;

            ////обновляем viewmodel для аналоговых входов в связи с требованием не показывать некторые параметры для режима ТМ Ку
            _iuAnalogInputVm = new IuAnalogInputsViewModel(Components, CurrentMetering);
            ////обновляем viewmodel для ТИЭ в связи с требованием не показывать некторые параметры для режима ТМ Ку
            _iuEnergyOutputVm = new IuEnergyOutputsViewModel(Components, CurrentMetering);

            // New instances replace the old IU view models. If _oldTab held one of the old
            // instances, SelectTab cannot find it in the rebuilt list and falls back to the first
            // tab.
            _iuDiscreteInputVm = new IuDiscreteInputsViewModel(Components, CurrentMetering);
            _iuDoubleDiscreteInputVm = new IuDoubleDiscreteInputsViewModel(Components, CurrentMetering);
            _iuOutputTuVm = new IuOutputsTuViewModel(Components, CurrentMetering);
            SelectTab();
        }

        private void DeselectAll()
        {
            // Only the current list is walked. A tab selected outside _tabs, such as an
            // EmptyPageViewModel, keeps its flag.
            foreach (var tab in _tabs)
                tab.IsSelected = false;
        }
    }
}
