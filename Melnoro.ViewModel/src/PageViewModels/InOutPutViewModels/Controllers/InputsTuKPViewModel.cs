/*
 * Grid page of telecontrol outputs for an MP or KPR controller, with each output wrapped in an
 * InputTuViewModel. GetInputs reads the outputs from the selected controller and ignores the
 * modules passed to it. The title depends on the controller kind and is rebuilt only when the
 * controller's type changes. OnLinux and OnQNX drive the visibility of the priority column.
 */
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Melnoro.Model.KP.Controllers.InternalMeasurements;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public class InputsTuKPViewModel : BaseInputsViewModel<InputOutput>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        /// <summary>
        /// Holds the controller type the current title was built for, so that same-type selections
        /// skip the refresh.
        /// </summary>
        private System.Type _controllerType;


        public InputsTuKPViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
                : base(component)
       {

            // Subscribing to the component means any later change of controller type updates the
            // title.
            if (Component != null)
            {
                Component.PropertyChanged += SelectedController_PropertyChanged;
            }

            RefreshTitle();

            _currentMeterings = currentMeterings; 

        }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var mp = Service.GetInstance<Workspace>();

            var input = mp.ModelByObject(@object);

            // Input creates fresh rows on each read, so the selected row comes from a newly built
            // collection and is null when no row matches.
            var view = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>
                {
                    new KeyValuePair<BaseInputViewModel, string>(view, propertyType.ToString())
                };
            RaisePropertyChanged(() => SelectedCells);
        }

        protected override IEnumerable<InputOutput> GetInputs(IEnumerable<Base> device)
        {
            // The out variable receives the typed MP controller; null-conditional calls let a null
            // controller or a null list pass through as null.
            if (Component.SelectedController.IsMPControllerType(out var controller))
            {
                return controller?.InputsTU()?.ToList();
            }

            // Controllers that are neither MP nor KPR get an empty list.
            return Component.SelectedController.IsKPRControllerType(out var controllerKpr)
                ? controllerKpr?.InputsTU()?.ToList() 
                : new List<InputOutput>();
        }

        public ObservableCollection<InputTuViewModel> Input
        {
            get
            {
                var res = new ObservableCollection<InputTuViewModel>();
                foreach (var input in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    res.Add(new InputTuViewModel(input, _currentMeterings));
                }
                return res;
            }
        }

        public bool ParameterPriorityIsHidden => !OnLinux;

        /// <summary>
        /// The on/off command column is always hidden on this page.
        /// </summary>
        public bool TurnOnOffCommandIsHidden => true;

        /// <summary>
        /// False when there is no component or no selected controller, so OnQNX is true in those
        /// cases.
        /// </summary>
        public bool OnLinux => Component?.SelectedController != null && Component.SelectedController.OnLinux();

        public bool OnQNX => !OnLinux;

        public void RefreshInputs()
        {
            // Makes the binding rebuild all rows from the current controller.
            RaisePropertyChanged(() => Input);
        }

        private void SelectedController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Only a change of SelectedController to a different type goes on to refresh the
            // title.
            if (e.PropertyName != nameof(Component.SelectedController)
                || _controllerType == Component.SelectedController?.GetType())
            {
                return;
            }

            RefreshTitle();
        }

        private void RefreshTitle()
        {
            if (Component.SelectedController.IsMPControllerType())
            {
                Title = Resources.InputTuMP;
                _controllerType = Component.SelectedController.GetType();
            }
            else if (Component.SelectedController.IsKPRControllerType())
            {
                Title = Resources.InputTuKPR;
                _controllerType = Component.SelectedController.GetType();
            }
            else
            {
                // The fallback caches the base Controller type, so a later MP or KPR selection
                // always has a different type and triggers a refresh.
                Title = string.Empty;
                _controllerType = typeof(Model.KP.Controller);
            }
        }
    }
}
