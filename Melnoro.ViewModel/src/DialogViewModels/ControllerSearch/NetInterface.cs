/*
 * Wraps one IP parameter section for display, exposing its current IP and its MAC address in upper
 * case.
 */
using Melnoro.IKPBasis;

namespace Melnoro.ViewModel.DialogViewModels.ControllerSearch
{
    public class NetInterface
    {
        public readonly SectParamIP IPSection;
        public NetInterface(SectParamIP ipSection)
        {
            IPSection = ipSection;
        }
        public string CurrentIP { get { return IPSection.CurrentIP; } }
        public string MAC { get { return IPSection.MAC.ToUpper(); } }
    }
}
