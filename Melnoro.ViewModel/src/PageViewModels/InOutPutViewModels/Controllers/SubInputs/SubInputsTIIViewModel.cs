/*
 * Lists the TII sub-inputs of the selected modules as grid rows. Input rebuilds its collection on
 * each read, passing the AgentDevice modules, with duplicates removed, to the base GetInputs. Each
 * result is wrapped in a SubInputTiiViewModel that shares the current-meterings view model.
 * NavigateTo resolves a model object through the workspace, finds the row whose Input equals it,
 * and makes the requested property of that row the only selected cell.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Grid;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Input = Melnoro.Model.KP.InputOutput;
using Melnoro.Model.KP.InternalMeasurements;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.SubInputs
{
    public class SubInputsTiiViewModel : BaseInputsViewModel<SubInputTII>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public SubInputsTiiViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Melnoro.Strings.Properties.Resources.SubInputTii;
            _currentMeterings = currentMeterings;
        }

        public override void NavigateTo(IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            // Reading Input here builds a new set of rows just for the lookup; a null propertyType
            // becomes an empty column key.
            var vm = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(vm, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }


        public ObservableCollection<SubInputTiiViewModel> Input
        {
            get
            {
                var input = new ObservableCollection<SubInputTiiViewModel>();
                // Distinct keeps a module that appears more than once from contributing its
                // sub-inputs twice.
                foreach (var item in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    input.Add(new SubInputTiiViewModel(item, _currentMeterings));
                }
                return input;
            }
        }
    }
}
