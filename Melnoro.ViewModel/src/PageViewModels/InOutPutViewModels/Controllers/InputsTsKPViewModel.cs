/*
 * Grid page of telesignal inputs for the selected controller, which must be an MP04 or a KPR01M.
 * GetInputs ignores the modules it is given and reads the inputs straight from that controller.
 * Input wraps each one in an InputTsViewModel. The title depends on the controller kind, and a
 * PropertyChanged subscription on the component refreshes it only when a controller of another
 * type is selected. Several IsHidden flags let the view hide columns depending on OnLinux and on
 * whether the controller supports oscillograms.
 */
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public class InputsTsKPViewModel : BaseInputsViewModel<InputOutput>
    {
        private readonly CurrentMeteringsMainViewModel _currentMeterings;

        /// <summary>
        /// Type of the controller the current title was built for; it lets the handler skip
        /// refreshes when a controller of the same type is selected.
        /// </summary>
        private System.Type _controllerType;


        public InputsTsKPViewModel(ComponentsConfigViewModel component, CurrentMeteringsMainViewModel currentMeterings)
                : base(component)
       {

            // Without a component there is no subscription, and the title stays as set by the
            // first RefreshTitle.
            if (Component != null)
            {
                Component.PropertyChanged += SelectedController_PropertyChanged;
            }

            RefreshTitle();

            _currentMeterings = currentMeterings; 

        }
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            var mp = Service.GetInstance<Workspace>();

            var input = mp.ModelByObject(@object);

            // Rows are rebuilt by the Input getter on every read, so a match is looked up by model
            // equality; view is null when no row matches.
            var view = Input.FirstOrDefault(x => x.Input.Equals(input));
            SelectedCells = new List<KeyValuePair<BaseInputViewModel, string>>
                {
                    new KeyValuePair<BaseInputViewModel, string>(view, propertyType.ToString())
                };
            RaisePropertyChanged(() => SelectedCells);
        }

        protected override IEnumerable<InputOutput> GetInputs(IEnumerable<Base> device)
        {
            // The as-cast yields null unless the controller really is an MP04, and the same holds
            // for the KPR01M check below.
            var controller = Component.SelectedController.IsMPControllerType() 
                             ? Component.SelectedController as ControllerMP04 
                             : null;
                             
            var controllerKpr = Component.SelectedController.IsKPRControllerType()
                                ? Component.SelectedController as ControllerKPR01M
                                : null;

            if (controller == null && controllerKpr == null)
            {
                // Any other controller type yields an empty list instead of null.
                return new List<InputOutput>();
            }

            // On the InOutPutViewModel tab the KP subset comes from InputsTS_KP; on other tabs
            // InputsTS is used. The MP controller wins when it is present, otherwise the KPR one
            // is used.
            return Service.GetInstance<ConfigViewModel>().SelectedTab is InOutPutViewModel
                   ? (controller?.InputsTS_KP()?.ToList<InputOutput>()
                      ?? controllerKpr?.InputsTS_KP()?.ToList<InputOutput>())
                   : (controller?.InputsTS()
                      ?? controllerKpr?.InputsTS());
        }

        public ObservableCollection<InputTsViewModel> Input
        {
            get
            {
                var res = new ObservableCollection<InputTsViewModel>();
                // The module filter is built here, but this class's GetInputs does not read it.
                foreach (var input in GetInputs(LogicGetModule.GetModule(Component.SelectedModules).Where(ag => ag is AgentDevice).Distinct()))
                {
                    res.Add(new InputTsViewModel(input, _currentMeterings));
                }
                return res;
            }
        }


        /// <summary>
        /// Shown everywhere except on Linux controllers that are not of the MP type.
        /// </summary>
        public override bool PeriodMeasureIsHidden => OnLinux && !IsMPControllerType;

        public bool TypeEventIsHidden => OnLinux;

        public bool PrioritySignalIsHidden => OnLinux;

        /// <summary>
        /// The envelope and oscillogram columns are both shown only when the selected controller
        /// supports oscillograms.
        /// </summary>
        public bool EnvelopeRecordingIsHidden => !Component.SelectedController.SupportOscillograms();

        public bool OscillogrammRecordingIsHidden => !Component.SelectedController.SupportOscillograms();

        /// <summary>
        /// The reverse of the other Linux flags: priority is shown only on Linux.
        /// </summary>
        public bool ParameterPriorityIsHidden => !OnLinux;

        public bool IsMPControllerType => Component.SelectedController.IsMPControllerType();

        public void RefreshInputs()
        {
            // Raising Input makes the binding read the property again, which builds a completely
            // new set of rows.
            RaisePropertyChanged(() => Input);
        }

        private void SelectedController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Ignores changes to other properties, and ignores a newly selected controller whose
            // type equals the cached one.
            if (e.PropertyName != nameof(Component.SelectedController) 
                || _controllerType == Component.SelectedController?.GetType())
            {
                return;
            }

            RefreshTitle();
        }

        /// <summary>
        /// Sets the title and caches the controller type together, so the next change event
        /// compares against the type this title belongs to.
        /// </summary>
        private void RefreshTitle()
        {
            if (Component.SelectedController.IsMPControllerType())
            {
                Title = Resources.InputTsMP;
                _controllerType = Component.SelectedController.GetType();
            }
            else if (Component.SelectedController.IsKPRControllerType())
            {
                Title = Resources.InputTsKPR;
                _controllerType = Component.SelectedController.GetType();
            }
            else
            {
                Title = string.Empty;
                // Neither MP nor KPR: the title is cleared and the base Controller type is cached
                // instead of the real type.
                _controllerType = typeof(Model.KP.Controller);
            }
        }
    }
}
