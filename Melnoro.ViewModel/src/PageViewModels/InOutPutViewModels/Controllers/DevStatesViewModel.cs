/*
 * Grid page listing the IOState inputs of the selected modules. Input collects the AgentDevice
 * modules, runs them through GetInputs and wraps each result in an InputTsViewModel that shares
 * the injected current meterings. NavigateTo maps a workspace object back to its model, finds the
 * row that wraps it and publishes that row together with a column name as the single selected
 * cell.
 */
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public class DevStatesViewModel : BaseInputsViewModel<IOState>
    {
        /// <summary>
        /// Passed to every row this page creates, so all rows report against the same
        /// current-meterings view model.
        /// </summary>
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public DevStatesViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Resources.DevState;

            _currentMeterings = currentMeterings;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // The workspace turns the navigated object into its model, and the row is then matched
            // by Equals on that model.
            var mp = Service.GetInstance<Workspace>();

            var input = mp.ModelByObject(@object);

            // Input builds a fresh collection on every read, so this search runs over newly
            // created rows; when nothing matches, view is null.
            var view = Input.FirstOrDefault(x => x.Input.Equals(input));
            // The column key is the property type's name; a null propertyType gives an empty
            // string, because Nullable.ToString returns "" when there is no value.
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>
                {
                    new KeyValuePair<BaseInputViewModel, string>(view, propertyType.ToString())
                };
            // SelectedCells is replaced with a new list rather than changed in place, and the
            // explicit notification lets the grid pick up the selection.
            RaisePropertyChanged(() => SelectedCells);
        }

        public ObservableCollection<InputTsViewModel> Input
        {
            get
            {
                var res = new ObservableCollection<InputTsViewModel>();
                // Only AgentDevice modules are kept, and Distinct removes repeats, so a module
                // selected twice adds its inputs once.
                foreach (var input in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    res.Add(new InputTsViewModel(input, _currentMeterings));
                }
                return res;
            }
        }
    }
}
