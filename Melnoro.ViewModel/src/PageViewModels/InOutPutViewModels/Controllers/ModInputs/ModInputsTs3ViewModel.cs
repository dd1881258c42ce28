/*
 * Page view model that lists the ModInputDTS inputs of the currently selected modules as
 * ModInputTs3ViewModel rows. Input builds a new row collection on every read. NavigateTo looks up
 * the model behind an object and selects the matching row's cell.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    public class ModInputsTs3ViewModel : BaseInputsViewModel<Melnoro.Model.KP.Task.TM.Modules.ModInputDTS>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public ModInputsTs3ViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Strings.Properties.Resources.ModInputTs3;
            _currentMeterings = currentMeterings;
        }

        /// <summary>
        /// Finds the row whose model equals the workspace model of the object, then makes it the
        /// only selected cell, keyed by the property type name. If no row matches, the pair holds
        /// null. A null propertyType gives an empty key, because Nullable.ToString returns "".
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var current = Service.GetInstance<Model.KP.Workspace>().ModelByObject(@object);
            // Reads Input, so a full new set of rows is built just for this lookup.
            var curr = Input.FirstOrDefault(x => x.Input.Equals(current));
            SelectedCells = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<BaseInputViewModel, string>>
            {
                new System.Collections.Generic.KeyValuePair<BaseInputViewModel, string>(curr, propertyType.ToString())
            };
            RaisePropertyChanged(() => SelectedCells);
        }

        public ObservableCollection<ModInputTs3ViewModel> Input
        {
            get
            {
                var collection = new ObservableCollection<ModInputTs3ViewModel>();

                // Only AgentDevice modules are kept, duplicates are removed, and the inputs are
                // sorted by Pinnum. Each read therefore produces fresh row objects in pin order.
                var allInputs = GetInputs(
                    LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()
                        .ToList()).OrderBy(ts3 => ts3.Pinnum);

                foreach (var input in allInputs)
                {
                    collection.Add(new ModInputTs3ViewModel(input, _currentMeterings));
                }

                return collection;
            }
        }
    }
}
