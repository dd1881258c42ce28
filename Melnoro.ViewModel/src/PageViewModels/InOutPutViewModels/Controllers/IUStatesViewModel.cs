/*
 * Builds the grid rows for indication-state inputs of the modules chosen in the component view.
 * Each read of Input rebuilds the rows. It resolves the selected modules through LogicGetModule,
 * keeps only AgentDevice modules, and passes them to the base GetInputs. Each result is wrapped in
 * an IuStateViewModel that shares the current-meterings view model. Outside the input/output tab,
 * when the first selected module is a Controller, the controller's first Input_MeterTI is added as
 * an extra row. NavigateTo maps a model object back to its row and selects one cell of it.
 */
using Grid;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public class IuStatesViewModel : BaseInputsViewModel<IuState>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        
        public IuStatesViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Melnoro.Strings.Properties.Resources.IuState;
            _currentMeterings = currentMeterings;
        }

        /// <summary>
        /// Resolves the workspace model behind the object and finds the row whose Input equals it.
        /// Reading Input rebuilds every row first. When no row matches, vm is null and the
        /// selection still holds that single pair. A null propertyType gives an empty string as the
        /// column key.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            var vm = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(vm, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }
        
        public ObservableCollection<IuStateViewModel> Input
        {
            get
            {
                var input = new ObservableCollection<IuStateViewModel>();
                // Distinct drops a module that LogicGetModule returns more than once, so its
                // inputs are not listed twice.
                var modules = LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct();
                foreach (var item in GetInputs(modules))
                {
                    input.Add(new IuStateViewModel(item, _currentMeterings));
                }
                // On the input/output tab, or with nothing selected, only the indication states
                // are shown. The empty check also keeps the First() call below from throwing.
                if (Service.GetInstance<ConfigViewModel>().SelectedTab is InOutPutViewModel || !Component.SelectedModules.Any())
                    return input;
                // Only the first selected module is examined; if it is not a Controller, no
                // metering row is added.
                var controller = Component.SelectedModules.First() as Controller;
                if (controller != null)
                {
                    var input_TIs = controller.InputOutputs<Input_MeterTI>().ToArray();
                    if (input_TIs.Any())
                    {
                        // Only one metering input is appended, even when the controller has
                        // several.
                        var input_TI = input_TIs.First();
                        input.Add(new IuStateViewModel(input_TI, _currentMeterings));
                    }
                }
                return input;
            }
        }
    }

    /// <summary>
    /// Row for one indication-state input. The two address strings go through the IuState model
    /// methods, and the remaining columns hand out the model's property objects directly.
    /// </summary>
    public sealed class IuStateViewModel : BaseInputWithCenterAOIViewModel
    {
        private readonly IuState _input;

        public IuStateViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            // Null when the row wraps an input that is not an indication state, such as the
            // appended metering input; the address properties then read as empty.
            _input = Input as IuState;
        }

        /// <summary>
        /// Основной адрес
        /// </summary>
        public string AddressMain
        {
            get
            {
                return _input?.AdrMain();
            }
            set
            {
                // The value is written straight to the model and no change notification is raised
                // here; a write on a non-IuState row is dropped.
                _input?.SetAdrMain(value);
            }
        }

        /// <summary>
        /// Расширенный адрес
        /// </summary>
        public string AddressExtended
        {
            get
            {
                return _input?.AdrExtended();
            }
            set
            {
                _input?.SetAdrExtended(value);
            }
        }

        /// <summary>
        /// Повышенный адрес
        /// </summary>
        public IPropertyBase AdrHiadr
        {
            get
            {
                // Unlike the address properties, this one is read from Input.Properties whatever
                // the input type.
                return Input.Properties.AdrHiadr;
            }
        }

        /// <summary>
        /// Тип вычисляемого параметра
        /// </summary>
        public IPropertyBase TypeValue
        {
            get
            {
                return Input.Properties.TypeParameter;
            }
        }

        /// <summary>
        /// Период измерений
        /// </summary>
        public IPropertyBase PeriodMeasure
        {
            get
            {
                return Input.Properties.PeriodMeasure;
            }
        }

        /// <summary>
        /// Период опроса
        /// </summary>
        public IPropertyBase PeriodPolling
        {
            get
            {
                return Input.Properties.PeriodPolling;
            }
        }

    }
}
