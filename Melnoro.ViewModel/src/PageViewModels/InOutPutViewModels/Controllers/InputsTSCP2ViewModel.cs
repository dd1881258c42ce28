/*
 * Lists the discrete inputs of a CP2 controller as grid rows. GetInputs takes the inputs from
 * Component.SelectedController. It returns an empty list for any other controller type, and it
 * chooses between two input sets according to whether the input/output tab is active. Input wraps
 * each result in an InputTsCp2ViewModel on every read. NavigateTo finds the row for a model object
 * and selects one of its cells.
 */
using Grid;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public class InputsTsCp2ViewModel : BaseInputsViewModel<InputOutput>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public InputsTsCp2ViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Melnoro.Strings.Properties.Resources.InputTsCp2;
            _currentMeterings = currentMeterings;
        }

        /// <summary>
        /// The matching row is found by model equality on a freshly built row list; when none
        /// matches, the selection holds a null row.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            var vm = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(vm, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }


        /// <summary>
        /// The result depends only on the selected controller and the active tab, not on the
        /// modules passed in.
        /// </summary>
        protected override IEnumerable<InputOutput> GetInputs(IEnumerable<Model.KP.Base> device)
        {
            if (!(Component.SelectedController is ControllerCP2))
                return new List<InputOutput>();
            var isInOutPut = Service.GetInstance<ConfigViewModel>().SelectedTab is InOutPutViewModel;
            // The input/output tab shows InputsTS_CP2; every other tab shows InputsTS of the same
            // controller.
            return isInOutPut ? ((ControllerCP2)Component.SelectedController).InputsTS_CP2() : ((ControllerCP2)Component.SelectedController).InputsTS();
        }

        public ObservableCollection<InputTsCp2ViewModel> Input
        {
            get
            {
                var input = new ObservableCollection<InputTsCp2ViewModel>();
                // The module filter runs as in the other input lists, but its result does not
                // affect which inputs this override returns.
                foreach (var item in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    input.Add(new InputTsCp2ViewModel(item, _currentMeterings));
                }
                return input;
            }
        }
    }

    /// <summary>
    /// Row for one CP2 discrete input; apart from the UpdateColumn call it adds nothing to the base
    /// row.
    /// </summary>
    public sealed class InputTsCp2ViewModel : BaseInputWithCenterAOIViewModel
    {
        public InputTsCp2ViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            UpdateColumn();
        }
    }
}
