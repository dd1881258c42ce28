/*
 * Grid row for one module TU state; besides UpdateColumn at construction, it exposes the row's TOI
 * converted to an OIDNumeric.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public sealed class ModStateTuViewModel : BaseInputWithCenterAOIViewModel
    {
         
        public ModStateTuViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings) : base(input, currentMeterings)
        {
            UpdateColumn();
        }

        /// <summary>
        /// Calculated from Toi on each read, so it follows any change to the row's TOI.
        /// </summary>
        public OIDNumeric OidNumeric => OIDNumeric.FromToi(Toi);
    }
}
