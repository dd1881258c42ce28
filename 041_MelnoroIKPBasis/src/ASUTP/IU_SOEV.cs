namespace Melnoro.IKPBasis.ASUTP
{
    /// <summary>
    /// Поддержка записи/стирания ТС по IEC61850
    /// </summary>
    public enum IU_SOEV
    {
        Default = -1,

        Deny = 0,

        Correct = 1,

        Set = 2,
    }
}
