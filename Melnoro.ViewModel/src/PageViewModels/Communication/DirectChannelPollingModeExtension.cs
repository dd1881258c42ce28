/*
 * Holds a fixed list of twelve KP interface kinds, grouped under the DirectChannel heading, and
 * hands it out through GetAllInterfaces.
 */
using Melnoro.IKPBasis.KP;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
    internal static class DirectChannelPollingModeExtension
    {
        /// <summary>
        /// Returns the shared array itself, so a caller writing into it changes what every later
        /// caller receives.
        /// </summary>
        internal static KP_Interface[] GetAllInterfaces() { return AllInterfaces; }

        private static readonly KP_Interface[] AllInterfaces =
        {
            /* DirectChannel */
            KP_Interface.CAN,
            KP_Interface.RS232,
            KP_Interface.COMBO_RS232_43,
            KP_Interface.COMBO_RS232_43_1,
            KP_Interface.B_RS485,
            KP_Interface.BINP,
            KP_Interface.GE,
            KP_Interface.COMBO_RS232_43_2,
            KP_Interface.RCOM_30220,
            KP_Interface.RCOM_SLAVE,
            KP_Interface.BINP_8CH,
            KP_Interface.BRELE_28CH,
        };
    }
}
