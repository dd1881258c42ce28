/*
 * Wraps one InputOutput as a grid row on BaseInputWithCenterAOIViewModel; the constructor calls
 * UpdateColumn once, after the base has stored the input and the current meterings.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public sealed class DevStateViewModel : BaseInputWithCenterAOIViewModel
    {
        public DevStateViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings) : base(input, currentMeterings)
        {
            UpdateColumn();
        }
    }
}
