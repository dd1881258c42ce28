/*
 * Lists the IU DTS inputs of the selected agent devices as row view models and lets the user add
 * or delete one. Each change is written both to the controller configuration and to the device's
 * child list. The Input property rebuilds its rows from Component.SelectedModules on every read,
 * so each count, index and lookup takes a fresh snapshot. Adding is offered only when exactly one
 * selected agent device holds a Meter, and deleting works from SelectedIndex, which starts at -1
 * to mean no row. After each change, RaisePropertyChanged on Input makes the view read the rebuilt
 * list.
 */
namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Input;

    using Grid;

    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Task;
    using Melnoro.Model.KP.Task.IU;
    using Melnoro.Model.Services;
    using Melnoro.Strings.Properties;
    using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

    using NLog;
    #endregion
    public class IuDoubleDiscreteInputsViewModel : BaseInputsViewModel<IuInputDTS>
    {
        #region constructor

        public IuDoubleDiscreteInputsViewModel(ComponentsConfigViewModel component,
            CurrentMeteringsMainViewModel currentMeterings) : base(component)
        {
            Title = Resources.IuDoubleDiscreteInput;
            _currentMeterings = currentMeterings;
            SelectedIndex = -1;
        }
        #endregion

        #region override functions

        /// <summary>
        /// Resolves the object to its workspace model, finds the row whose Input equals it, and
        /// selects one cell: that row paired with the property type name. A null propertyType gives
        /// an empty column name, and when no row matches, the pair holds a null row.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var model = Service.GetInstance<Workspace>().ModelByObject(@object);
            var iuDiscretInput = Input.FirstOrDefault(x => x.Input.Equals(model));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(iuDiscretInput, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }
        #endregion


        #region Fields

        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        #endregion

        #region Properties
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Each get builds new row view models from the distinct agent devices among the selected
        /// modules, then logs the elapsed milliseconds and the row count.
        /// </summary>
        public IEnumerable<IuDoubleDiscreteInputViewModel> Input
        {
            get
            {
                var sw = new Stopwatch();
                sw.Start();
                var modules = Component.SelectedModules.GetModule().Where(ag => ag is AgentDevice).Distinct();
                var inputs = GetInputs(modules);
                var list = new List<IuDoubleDiscreteInputViewModel>();
                list.AddRange(inputs.Select(i => new IuDoubleDiscreteInputViewModel(i, _currentMeterings)));
                LogManager.GetCurrentClassLogger().Info("Входа ДТC ИУ обработаны за {0} мс, {1} шт", sw.ElapsedMilliseconds, list.Count);
                return list;
            }
        }

        #endregion

        #region Commands

        #region AddDTSItem
        private ICommand _addDTSItemCommand;

        public ICommand AddDTSItemCommand
        {
            get
            {
                return _addDTSItemCommand ??
                       (_addDTSItemCommand = new MelnoroCommand(AddDTSItem, CanAddInput));
            }
        }
        #endregion

        #region DeleteDTSItem
        private ICommand _deleteDTSItemCommand;
        
        public ICommand DeleteDTSItemCommand
        {
            get
            {
                return _deleteDTSItemCommand ??
                       (_deleteDTSItemCommand = new MelnoroCommand(DeleteDTSItem, CanDeleteInput));
            }
        }
        #endregion
        #endregion

        #region Methods

        public void RefreshInput()
        {
            RaisePropertyChanged(() => Input);
        }

        bool CanAddInput()
        {
            // True only when exactly one selected agent device holds a Meter, which is the device
            // AddDTSItem extends.
            return GetAgentDevices().Count() == 1;
        }
        bool CanDeleteInput()
        {
            // The index is checked against a freshly rebuilt list, so a selection past its end
            // disables deletion.
            return SelectedIndex >= 0 && Input.Count() > SelectedIndex;
        }
        void AddDTSItem()
        {
            // Any exception while adding is swallowed, and in that case Input is not re-raised.
            try
            {
                var current = GetAgentDevices().First();
                if (current == null) return;
                var agentDevice = current;
                var input = agentDevice.Controller.Config.AddIuDTSInput(agentDevice.Device);
                if (input == null) return;
                // The pin number is 30 plus the rows present before this input joins the device's
                // children; with 2 existing rows the new input starts at pin 32.
                input.Pinnum = 30 + Input.Count();
                agentDevice.Device.Children.Add(input);
                input.RePinnum();
                RaisePropertyChanged(() => Input);
            }
            catch (Exception)
            {

            }

        }

        void DeleteDTSItem()
        {
            if (SelectedIndex < 0 || Input.Count() <= SelectedIndex)
                return;
            try
            {
                var input = Input.ElementAt(SelectedIndex).Input;
                var inputDevice = input?.Parent as Device;
                if (inputDevice == null) return;
                // Matches the agent device by reference to the input's parent device, then removes
                // the input from the controller configuration before detaching it from the
                // device's children.
                var current = GetAgentDevices().Where(ag => ReferenceEquals(ag.Device, inputDevice)).First();
                if (current == null) return;
                var agentDevice = current;
                agentDevice.Controller.Config.DeleteIuInputDTS(input.Object, agentDevice.Device);
                agentDevice.Device.Children.Remove(input);
                RaisePropertyChanged(() => Input);
            }
            catch (Exception)
            {
            }

        }

        IEnumerable<AgentDevice> GetAgentDevices()
        {
            return
                Component.SelectedModules.GetModule()
                    .Where(ag => ag is AgentDevice)
                    .Where(ag => ((ag as AgentDevice)?.Device as Meter) != null).Select(ag => ag as AgentDevice);

        }
        #endregion
    }
}
