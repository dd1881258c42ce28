/*
 * Lists the TU output modules of the selected component as grid rows and maps navigation onto a
 * grid cell. Every read of Input rebuilds the rows from the component's selected modules, keeping
 * only distinct AgentDevice entries. Each row receives the command manager and address space that
 * the constructor resolves once through the service locator. RefreshInputs only raises a change
 * notification so that bindings read Input again. The QNX and addressing flags read the selected
 * controller and are false when no component is set.
 */
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public class ModOutputsTuViewModel : BaseInputsViewModel<Melnoro.Model.KP.Task.TM.Modules.ModOutputTU>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;
        private readonly IAddressSpace _addressSpace;
        private readonly ICommandManager _commandManager;

        public ModOutputsTuViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Strings.Properties.Resources.ModOutputTu;
            _commandManager = ServiceLocator.Current.GetInstance<ICommandManager>();
            _addressSpace = ServiceLocator.Current.GetInstance<IAddressSpace>();
            _currentMeterings = currentMeterings;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            // The object is mapped to its model through the Workspace and then matched against a
            // freshly built Input collection; if nothing matches, the selected pair carries a null
            // row.
            var inputModel = Service.GetInstance<Workspace>().ModelByObject(@object);

            var inputVm = Input.FirstOrDefault(x => x.Input.Equals(inputModel));

            // A null propertyType yields an empty string for the column name, because that is what
            // Nullable ToString returns when there is no value.
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>()
            {
                new KeyValuePair<BaseInputViewModel, string>(inputVm, propertyType.ToString())
            };

            RaisePropertyChanged(() => SelectedCells);
        }

        public void RefreshInputs()
        {
            RaisePropertyChanged(() => Input);
        }

        public ObservableCollection<ModOutputTuViewModel> Input
        {
            get
            {
                // Each get builds new row view models, so references kept from an earlier read do
                // not belong to later collections.
                var outputTUViewModel = new ObservableCollection<ModOutputTuViewModel>();
                foreach (InputOutput d in GetInputs(LogicGetModule.GetModule(Component.SelectedModules)
                    .Where(ag => ag is AgentDevice)
                    .Distinct()))
                {
                    outputTUViewModel.Add(new ModOutputTuViewModel(d, _currentMeterings, _addressSpace, _commandManager));
                }
                return outputTUViewModel;
            }
        }

        public bool TurnOnOffCommandIsHidden
        {
            get { return !OnQNX; }
        }

        public bool OnQNX
        {
            get { return Component != null && Component.SelectedController.OnQNX(); }
        }

        public bool IsHiddenAddressCommandPu
        {
            get
            {
                return Component != null && Component.SelectedController.SupportAddressingTables();
            }
        }
    }
}
