/*
 * Wraps one discrete input for grid editing and passes the current meterings view model to the
 * base. Inversion and the two address strings are read from and written to the input, and the
 * other getters hand the grid the input's property objects.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    public sealed class IuDiscreteInputViewModel : BaseInputWithCenterAOIViewModel
    {
        #region Поля

        private readonly IuDiscreteInput _input;

        #endregion


        public IuDiscreteInputViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings) : base(input, currentMeterings)
        {
            _input = Input as IuDiscreteInput;
        }

        #region свойства

        public bool Inversion
        {
            // Value is unboxed to bool, so it must hold a bool.
            get { return (bool)Input.Properties.Inversion.Value; }
            set
            {
                // The value is stored first, then the binding is notified, and OnUpdateProperties
                // runs last.
                Input.Properties.Inversion.Set(value);
                this.RaisePropertyChanged(() => Inversion);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// The address text is read and written through the input's address helpers, and nothing is
        /// stored in this view model.
        /// </summary>
        public string AddressMain
        {
            get { return _input.AdrMain(); }
            set { _input.SetAdrMain(value); }
        }

        public string AddressExtended
        {
            get { return _input.AdrExtended(); }
            set { _input.SetAdrExtended(value); }
        }

        public IPropertyBase AdrHiadr { get { return Input.Properties.AdrHiadr; } }
        public IPropertyBase TypeValue { get { return Input.Properties.TypeParameter; } }
        public IPropertyBase PeriodMeasure { get { return Input.Properties.PeriodMeasure; } }
        public IPropertyBase PeriodPolling { get { return Input.Properties.PeriodPolling; } }

        #endregion
    }
}
