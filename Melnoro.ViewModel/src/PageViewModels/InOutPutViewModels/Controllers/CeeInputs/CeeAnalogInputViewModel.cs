/*
 * Wraps one analog input for the CEE analog inputs grid. The constructor keeps the input cast to
 * IuAnalogInput, and the getters read the measurement ID, the object ID and the type and period
 * property objects from it.
 */
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using Grid;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.CeeInputs
{
    public sealed class CeeAnalogInputViewModel : BaseInputWithCenterAOIViewModel
    {
        #region Поля

        private readonly IuAnalogInput _input;

        #endregion


        public CeeAnalogInputViewModel(InputOutput input) : base(input, null)
        {
            // The as cast gives null for any other input type, and MeasurementID then falls back
            // to 0.
            _input = Input as IuAnalogInput;
        }

        #region свойства

        public int MeasurementID
        {
            get { return _input != null ? _input.MeasurementID : 0; }
        }

        /// <summary> OID </summary>
        public OID Oid
        {
            get { return Melnoro.IKPBasis.ObjId.OID.FromToi(Toi); }
        }

        /// <summary> OID Numeric </summary>
        public string OidNumeric
        {
            get { return Oid != null ? Oid.ToStringNumeric() : string.Empty; }
        }

        public IPropertyBase TypeValue { get { return Input.Properties.TypeParameter; } }
        public IPropertyBase PeriodMeasure { get { return _input.PeriodDelivery.SourceProperty; } }

        #endregion
    }
}
