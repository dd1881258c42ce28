/*
 * Wraps one subblock TU state input as a grid row and refreshes its columns once, when it is
 * constructed.
 */
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers
{
    public sealed class SubStateTuViewModel : BaseInputWithCenterAOIViewModel
    {
        public SubStateTuViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings) : base(input, currentMeterings)
        {
            UpdateColumn();
        }
    }
}
