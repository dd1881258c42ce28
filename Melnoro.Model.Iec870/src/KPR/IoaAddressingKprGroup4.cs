// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// Two consecutive addresses, 932 and 933, between Group2's 900 and 950 blocks.
    /// </summary>
    public enum IoaAddressingKprGroup4
    {
        OperUTC = 932,
        SwitchPos = 933,
    }
}
