/*
 * Lists the USPD controller's discrete inputs as grid rows. On the input/output tab the CTS inputs
 * are shown; on other tabs the plain TS inputs are shown. Both come from
 * Component.SelectedController, and any controller other than ControllerUSPD gives an empty list.
 * Input wraps each result in a UspdInputTsCtsViewModel on every read. NavigateTo locates the row
 * for a model object and selects one cell of it. The rows' polling period is read from the parent
 * controller's configuration rather than from the input.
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
    public class UspdInputsTsCtsViewModel : BaseInputsViewModel<InputTS_CTS>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        public UspdInputsTsCtsViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
            : base(component)
        {
            Title = Melnoro.Strings.Properties.Resources.UspdInputTsCts;
            _currentMeterings = currentMeterings;
        }

        public override void NavigateTo(IObjectBase @object, Grid.PropertyType? propertyType = null)
        {
            var input = Service.GetInstance<Workspace>().ModelByObject(@object);
            // A model object that matches no row leaves a selection whose row is null.
            var vm = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>> { new KeyValuePair<BaseInputViewModel, string>(vm, propertyType.ToString()) };
            RaisePropertyChanged(() => SelectedCells);
        }

        /// <summary>
        /// The modules passed in do not influence the result; only the selected controller and the
        /// active tab decide it.
        /// </summary>
        protected override IEnumerable<Input> GetInputs(IEnumerable<Model.KP.Base> device)
        {
            if (!(Component.SelectedController is ControllerUSPD))
                return new List<InputTS_CTS>();
            var isInOutPut = Service.GetInstance<ConfigViewModel>().SelectedTab is InOutPutViewModel;
            // The tab check is made on every call, so a tab switch changes the list at the next
            // read of Input.
            return isInOutPut ? ((ControllerUSPD)Component.SelectedController).InputsTS_CTS() : ((ControllerUSPD)Component.SelectedController).InputsTS();
        }

        public ObservableCollection<UspdInputTsCtsViewModel> Input
        {
            get
            {
                var input = new ObservableCollection<UspdInputTsCtsViewModel>();
                foreach (var item in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    input.Add(new UspdInputTsCtsViewModel(item, _currentMeterings));
                }
                return input;
            }
        }
    }

    /// <summary>
    /// Row for one USPD CTS or TS input. Apart from the polling period it relies on the base row.
    /// </summary>
    public sealed class UspdInputTsCtsViewModel : BaseInputWithCenterAOIViewModel
    {
        public UspdInputTsCtsViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            UpdateColumn();
        }

        /// <summary>
        /// Период опроса
        /// </summary>
        public IPropertyBase PeriodPolling
        {
            get
            {
                // The period belongs to the parent controller's configuration, so every input of
                // the same controller shows the one controller-wide setting. When the parent is
                // not a Controller, the column is null.
                var controller = Input.Parent as Controller;
                return controller == null ? null : controller.Config.Properties.CTSTSPeriod;
            }
        }
    }
}
