/*
 * Internal enum of position numbers, several set explicitly with gaps between them.
 */
namespace Melnoro.Model.KP.Controllers
{
    enum ControllerCommonStatusPos
    {
        TimeSynchronization,
        TimeFromControllerPartner = 3,
        /// <summary>
        /// Follows the explicit 3 implicitly, so RadioClock is 4.
        /// </summary>
        RadioClock,
        NTP = 6,
        Controller = 8,
        TwoControllersWorkInPairs = 12,
        /// <summary>
        /// Counts on from 12: this is 13, EstablishedRole 14 and Role 15.
        /// </summary>
        ControllerWithSecondNumber,
        EstablishedRole,
        Role,
        DataTransferAllowed = 17,
        NeighboringController = 22,
        Server = 23,
    }
}
