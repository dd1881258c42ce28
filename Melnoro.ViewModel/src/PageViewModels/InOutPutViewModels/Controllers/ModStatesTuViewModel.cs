/*
 * Grid page listing the ModStateTU entries of the selected modules, titled with the shared TU
 * state string. Input filters the selected modules down to distinct AgentDevice ones, passes them
 * to GetInputs and wraps each result in a ModStateTuViewModel that shares the injected current
 * meterings. NavigateTo turns a workspace object into its model, finds the matching row and makes
 * it, with the column named by propertyType, the only selected cell.
 */
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public class ModStatesTuViewModel : BaseInputsViewModel<ModStateTU>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public ModStatesTuViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Resources.StateTU;

            // Shared by every row that Input creates.
            _currentMeterings = currentMeterings; 
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var mp = Service.GetInstance<Workspace>();

            var input = mp.ModelByObject(@object);

            // Rows are newly created each time Input is read, and the match is made by model
            // Equals; the result is null when nothing matches.
            var view = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>
                {
                    new KeyValuePair<BaseInputViewModel, string>(view, propertyType.ToString())
                };
            // Assigning a new list and raising the notification tells the bound grid to apply the
            // selection.
            RaisePropertyChanged(() => SelectedCells);
        }

        public ObservableCollection<ModStateTuViewModel> Input
        {
            get
            {
                var res = new ObservableCollection<ModStateTuViewModel>();
                // Distinct keeps a module that appears more than once from listing its states
                // twice.
                foreach (var input in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    res.Add(new ModStateTuViewModel(input, _currentMeterings));
                }
                return res;
            }
        }
    }

}
