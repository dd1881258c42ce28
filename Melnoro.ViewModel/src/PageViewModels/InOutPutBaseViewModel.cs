/*
 * Base page view model for the input/output pages. Its constructor fetches two shared objects:
 * CurrentMetering comes from the member named Service, and Components comes from
 * ServiceLocator.Current. The constructor then builds every controller-specific sub view model
 * from those two objects and stores each one in a protected field for derived pages to use. No sub
 * view model is created later or rebuilt, so the set a page works with is fixed once construction
 * ends. The page reports a fixed ID and answers FunctionSupported by comparing against Function.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Grid;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Controllers = Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers;
using System.Windows.Controls;

namespace Melnoro.ViewModel.PageViewModels
{
    /// <summary>
    /// Base for the input/output pages. Every page view model is created up front, whichever
    /// controller type is shown, and all of them share one Components and one CurrentMetering
    /// instance.
    /// </summary>
    public class InOutPutBaseViewModel : PageViewModel
    {
        #region Базовый класс для всех наследников

        /// <summary>
        /// There are 31 sub view model fields, grouped by controller family. Each one is protected
        /// and not readonly, so a derived page can read or reassign any of them. The constructor
        /// assigns every field, so none is left null unless that constructor returns null.
        /// </summary>
        protected Controllers.ModInputs.ModInputsTitViewModel _modInputTitVm;
        protected Controllers.ModInputs.ModInputsTsViewModel _modInputTsVm;
        protected Controllers.ModOutputsTuViewModel _modOutputTuVm;
        protected Controllers.ModInputs.ModOutputsTu3ViewModel _modOutputTu3Vm;
        protected Controllers.ModInputs.ModInputsTs3ViewModel _modInputTs3Vm;
        protected Controllers.ModStatesTuViewModel _modStateTuVm;

        protected Controllers.SubInputs.SubInputsTitViewModel _subInputTitVm;
        protected Controllers.SubInputs.SubInputsTiiViewModel _subInputTiiVm;
        protected Controllers.SubInputs.SubInputsTiViewModel _subInputTiVm;
        protected Controllers.SubInputs.SubInputsTs2ViewModel _subInputTs2Vm;
        protected Controllers.SubInputs.SubInputsTs3ViewModel _subInputTs3Vm;
        protected Controllers.SubInputs.SubOutputsTuViewModel _subOutputTuVm;
        protected Controllers.SubStatesTuViewModel _subStateTuVm;

        /// <summary>
        /// These two fields are the only ones whose models receive no CurrentMetering. Code that
        /// expects every sub model to report current meterings has to leave this pair out.
        /// </summary>
        protected Controllers.CeeInputs.CeeAnalogInputsViewModel _ceeAnalogInputVm;
        protected Controllers.CeeInputs.CeeEnergyOutputsViewModel _ceeEnergyOutputVm;

        protected Controllers.IuInputs.IuAnalogInputsViewModel _iuAnalogInputVm;
        protected Controllers.IuInputs.IuEnergyOutputsViewModel _iuEnergyOutputVm;
        protected Controllers.IuInputs.IuDiscreteInputsViewModel _iuDiscreteInputVm;
        protected Controllers.IuInputs.IuDoubleDiscreteInputsViewModel _iuDoubleDiscreteInputVm;
        protected Controllers.IuInputs.IuOutputsTuViewModel _iuOutputTuVm;
        protected Controllers.IuInputs.IuOutputsTu3ViewModel _iuOutputTu3Vm;

        protected Controllers.InputsTsKPViewModel _kpInputTsVm;
        protected Controllers.InputsDTSKPViewModel _kpInputDtsVm;
        protected Controllers.InputsTuKPViewModel _kpInputTuVm;
        protected Controllers.InputsTITKPViewModel _kpInputTitVm;

        protected Controllers.InputsTsCp2ViewModel _inputTsCp2Vm;

        protected Controllers.UspdInputs.UspdInputsTsCtsViewModel _uspdInputTsCtsVm;
        protected Controllers.UspdInputs.UspdInputsTsViewModel _uspdInputTsVm;
        protected Controllers.UspdInputs.UspdInputsTiiViewModel _uspdInputTiiVm;

        /// <summary>
        /// These two use the InOutPutViewModels.Controllers path, but the constructor builds them
        /// through the Controllers alias, which names the same namespace.
        /// </summary>
        protected InOutPutViewModels.Controllers.IuStatesViewModel _iuStatVm;
        protected InOutPutViewModels.Controllers.DevStatesViewModel _devStatVm;

        /// <summary>
        /// Both are resolved from the service locator once in the constructor; later
        /// re-registration in the container does not reach this page.
        /// </summary>
        protected readonly ComponentsConfigViewModel Components;
        protected readonly CurrentMeteringsMainViewModel CurrentMetering;

        /// <summary>
        /// Creating the page builds all 31 sub models at once, whichever controller the page ends
        /// up showing. If any single sub constructor throws, the whole page fails to construct.
        /// </summary>
        public InOutPutBaseViewModel()
        {
            // Has to run before any sub view model is built, because nearly all of them take
            // CurrentMetering as a constructor argument.
            CurrentMetering = Service.GetInstance<CurrentMeteringsMainViewModel>();

            // Has to be resolved before the sub view models that receive it are created; a null
            // here is passed on to every one of them.
            Components = ServiceLocator.Current.GetInstance<ComponentsConfigViewModel>();

            // From here on, each sub model depends only on Components and CurrentMetering and
            // never on another sub model. These assignments can therefore be reordered freely, as
            // long as the two lookups above still run first.
            _modInputTitVm = new Controllers.ModInputs.ModInputsTitViewModel(Components, CurrentMetering);
            _modInputTsVm = new Controllers.ModInputs.ModInputsTsViewModel(Components, CurrentMetering);

            _modOutputTuVm = new Controllers.ModOutputsTuViewModel(Components, CurrentMetering);

            _modInputTs3Vm = new Controllers.ModInputs.ModInputsTs3ViewModel(Components, CurrentMetering);

            _modOutputTu3Vm = new Controllers.ModInputs.ModOutputsTu3ViewModel(Components, CurrentMetering);

            _modStateTuVm = new Controllers.ModStatesTuViewModel(Components, CurrentMetering);

            _subInputTitVm = new Controllers.SubInputs.SubInputsTitViewModel(Components, CurrentMetering);
            _subInputTiiVm = new Controllers.SubInputs.SubInputsTiiViewModel(Components, CurrentMetering);

            _subInputTiVm = new Controllers.SubInputs.SubInputsTiViewModel(Components, CurrentMetering);

            _subInputTs2Vm = new Controllers.SubInputs.SubInputsTs2ViewModel(Components, CurrentMetering);
            _subInputTs3Vm = new Controllers.SubInputs.SubInputsTs3ViewModel(Components, CurrentMetering);

            _subOutputTuVm = new Controllers.SubInputs.SubOutputsTuViewModel(Components, CurrentMetering);

            _subStateTuVm = new Controllers.SubStatesTuViewModel(Components, CurrentMetering);

            // The Cee view models take only Components and get no current-metering source.
            _ceeAnalogInputVm = new Controllers.CeeInputs.CeeAnalogInputsViewModel(Components);

            _ceeEnergyOutputVm = new Controllers.CeeInputs.CeeEnergyOutputsViewModel(Components);

            _iuAnalogInputVm = new Controllers.IuInputs.IuAnalogInputsViewModel(Components, CurrentMetering);

            _iuEnergyOutputVm = new Controllers.IuInputs.IuEnergyOutputsViewModel(Components, CurrentMetering);

            _iuDiscreteInputVm = new Controllers.IuInputs.IuDiscreteInputsViewModel(Components, CurrentMetering);

            _iuDoubleDiscreteInputVm = new Controllers.IuInputs.IuDoubleDiscreteInputsViewModel(Components, CurrentMetering);

            _iuOutputTuVm = new Controllers.IuInputs.IuOutputsTuViewModel(Components, CurrentMetering);

            _iuOutputTu3Vm = new Controllers.IuInputs.IuOutputsTu3ViewModel(Components, CurrentMetering);

            // The KP models take the same two arguments as the other groups. A single
            // CurrentMetering instance is therefore passed to every model in this constructor
            // except the Cee pair.
            _kpInputTsVm = new Controllers.InputsTsKPViewModel(Components, CurrentMetering);

            _kpInputDtsVm = new Controllers.InputsDTSKPViewModel(Components, CurrentMetering);

            _kpInputTuVm = new Controllers.InputsTuKPViewModel(Components, CurrentMetering);

            _kpInputTitVm = new Controllers.InputsTITKPViewModel(Components, CurrentMetering);
            _inputTsCp2Vm = new Controllers.InputsTsCp2ViewModel(Components, CurrentMetering);

            // These three are built next to each other but are independent of one another, like
            // every other group here.
            _uspdInputTsCtsVm = new Controllers.UspdInputs.UspdInputsTsCtsViewModel(Components, CurrentMetering);
            _uspdInputTsVm = new Controllers.UspdInputs.UspdInputsTsViewModel(Components, CurrentMetering);
            _uspdInputTiiVm = new Controllers.UspdInputs.UspdInputsTiiViewModel(Components, CurrentMetering);

            _iuStatVm = new Controllers.IuStatesViewModel(Components, CurrentMetering);
            _devStatVm = new Controllers.DevStatesViewModel(Components, CurrentMetering);
        }

        /// <summary>
        /// The getter always returns InOutPutBase. A derived page reports this same ID unless it
        /// overrides ID itself.
        /// </summary>
        internal override PageID ID
        {
            get { return PageID.InOutPutBase; }
        }

        /// <summary>
        /// Matches only when the requested tag equals Function, so the default TagID.Undefined
        /// matches only if Function is also Undefined.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.Undefined)
        {
            // Plain equality is the only test, so a page supports exactly one tag. For example, a
            // page whose Function is some tag X returns false for every other tag, including
            // Undefined. A page that should answer for several tags needs its own override.
            return tagID == Function;
        }

        #endregion Базовый класс для всех наследников
    }
}
