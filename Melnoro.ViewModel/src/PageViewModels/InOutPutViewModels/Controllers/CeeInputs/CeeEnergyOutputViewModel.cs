/*
 * Wraps one CEE energy channel for grid display. It keeps the input cast to IuIODefCommon and
 * derives the Toi, the object ID and that ID's numeric text from it.
 */
using Grid;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.IU;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.CeeInputs
{
    public sealed class CeeEnergyOutputViewModel: BaseInputWithCenterAOIViewModel
    {
        #region Поля

        private readonly IuIODefCommon _input;

        #endregion


        public CeeEnergyOutputViewModel(InputOutput input) : base(input, null)
        {
            // This is null when the input is not an IuIODefCommon; MeasurementID then returns 0
            // and Toi returns null.
            _input = Input as IuIODefCommon;
        }

        #region свойства

        public int MeasurementID
        {
            get { return _input != null ? _input.MeasurementID : 0; }
        }

        /// <summary> TOI </summary>
        public TOI Toi
        {
            get { return _input != null ? _input.GetToi() : null;}
        }

        /// <summary> OID </summary>
        public OID Oid
        {
            // The object ID is derived from Toi again on each read and is not cached.
            get { return Melnoro.IKPBasis.ObjId.OID.FromToi(Toi); }
        }

        /// <summary> OID Numeric </summary>
        public string OidNumeric
        {
            get { return Oid.ToStringNumeric(); }
        }

        public IPropertyBase TypeValue { get { return Input.Properties.TypeParameter; } }
        #endregion
    }
}
