namespace Melnoro.Model.KP.Controllers
{
    /// <summary>
    /// Fault bits sit in the gaps of ControllerCommonStatusPos within the same status word;
    /// FaultControllerFunctioning is 19.
    /// </summary>
    enum ControllerCommonStatusFaultPos
    {
        FaultRadioClock = 5,
        FaultNTP = 7,
        CriticalFaultController = 9,
        FaultControllerFiles = 18,
        FaultControllerFunctioning,
        FaultNetworkSettings,
        FaultTopLevel = 24,
        FaultController = 26,
        FaultFieldLevel = 28
    }
}
