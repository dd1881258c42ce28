/*
 * Lists the USPD controller's combined TS/TII inputs whose TypeTII flag is clear, as
 * discrete-input rows. It is the complement of the TII list over the same InputsTSTII collection.
 * Switching TypeTii to true in a row moves the input into the TII list the next time that list
 * reads Input. Show raises Input so that membership is rebuilt from the current flags. The rows
 * expose the flag and otherwise rely on the base row.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Grid;
using Melnoro.Model;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Input = Melnoro.Model.KP.InputOutput;
using Melnoro.Model.KP.InternalMeasurements;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.UspdInputs
{
    public class UspdInputsTsViewModel : BaseInputsViewModel<InputTSTII_USPD>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public UspdInputsTsViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Melnoro.Strings.Properties.Resources.UspdInputTs;
            _currentMeterings = currentMeterings;
        }

        public override void NavigateTo(IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            // The lookup runs over a freshly rebuilt list, so an input whose flag is now set is
            // not found here.
            var vm = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(vm, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }

        /// <summary>
        /// The inputs come from the selected controller; any other controller type gives an empty
        /// list. Only inputs with TypeTII false are kept, and the TII list takes the rest.
        /// </summary>
        protected override IEnumerable<Input> GetInputs(IEnumerable<Model.KP.Base> device)
        {
            if (!(Component.SelectedController is ControllerUSPD))
                return new List<InputTSTII_USPD>();
            return ((ControllerUSPD)Component.SelectedController).InputsTSTII().Where(x => !x.TypeTII);
        }

        /// <summary>
        /// The rows depend on the current TypeTII flags, so showing the page re-raises Input to
        /// rebuild them.
        /// </summary>
        public override void Show()
        {
            RaisePropertyChanged(() => Input);
        }

        public ObservableCollection<UspdInputTsViewModel> Input
        {
            get
            {
                var input = new ObservableCollection<UspdInputTsViewModel>();
                // The filtered modules are passed to GetInputs, but this override reads only the
                // selected controller.
                foreach (var item in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    input.Add(new UspdInputTsViewModel(item, _currentMeterings));
                }
                return input;
            }
        }

    }

    /// <summary>
    /// Row for one USPD input in the TS list. UpdateColumn runs once at construction.
    /// </summary>
    public sealed class UspdInputTsViewModel : BaseInputWithCenterAOIViewModel
    {
        public UspdInputTsViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            UpdateColumn();
        }

        /// <summary>
        /// Тип технологической информации
        /// </summary>
        public bool TypeTii
        {
            get
            {
                var input = Input as InputTSTII_USPD;
                // An input that is not an InputTSTII_USPD reads as false.
                return input != null && input.TypeTII;
            }
            set
            {
                var input = Input as InputTSTII_USPD;
                // A write on a non-USPD input is dropped, but the notification and
                // OnUpdateProperties still run. The input stays in this list until Input is raised
                // again.
                if (input != null) input.TypeTII = value;
                RaisePropertyChanged(() => TypeTii);
                OnUpdateProperties();
            }
        }
    }

}
