// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// Five consecutive addresses, 1400 to 1404; Group16 continues directly at 1405.
    /// </summary>
    public enum IoaAddressingKprGroup15
    {
        Ki = 1400,
        Ku = 1401,
        AccConstant = 1402,
        AccConstantTestMode = 1403,
        AccPanelRange = 1404,
    }
}
