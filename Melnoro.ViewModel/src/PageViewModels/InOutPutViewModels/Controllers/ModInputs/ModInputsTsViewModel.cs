/*
 * Page view model listing the ModInputTS inputs of the currently selected modules as
 * ModInputTsViewModel rows. It follows the same pattern as the ModInputDTS page, but keeps the
 * inputs in the order GetInputs returns them. It also offers RefreshInputs so views can be told to
 * rebuild the list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    public class ModInputsTsViewModel : BaseInputsViewModel<Melnoro.Model.KP.Task.TM.Modules.ModInputTS>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public ModInputsTsViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Strings.Properties.Resources.ModInputTs;
            _currentMeterings = currentMeterings;
        }

        /// <summary>
        /// Makes the row whose model matches the object the single selected cell, keyed by the
        /// property type name. If nothing matches, the row is null. A null propertyType gives an
        /// empty key.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var current = Service.GetInstance<Model.KP.Workspace>().ModelByObject(@object);
            var curr = Input.FirstOrDefault(x => x.Input.Equals(current));
            SelectedCells = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<BaseInputViewModel, string>>
            {
                new System.Collections.Generic.KeyValuePair<BaseInputViewModel, string>
                    (curr, propertyType.ToString())
            };
            RaisePropertyChanged(() => SelectedCells);
        }

        /// <summary>
        /// Raising the notification for Input makes bound views read the getter again, and that
        /// read builds a fresh collection from the current module selection.
        /// </summary>
        public void RefreshInputs()
        {
            RaisePropertyChanged(() => Input);
        }

        /// <summary>
        /// Builds new rows on every read from the selected modules that are AgentDevice, with
        /// duplicates removed. No sorting is applied.
        /// </summary>
        public ObservableCollection<ModInputTsViewModel> Input
        {
            get
            {
                var collection = new ObservableCollection<ModInputTsViewModel>();

                var allInputs = GetInputs(
                    LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()
                        .ToList());

                foreach (var input in allInputs)
                {
                    collection.Add(new ModInputTsViewModel(input, _currentMeterings));
                }

                return collection;
            }
        }
    }
}
