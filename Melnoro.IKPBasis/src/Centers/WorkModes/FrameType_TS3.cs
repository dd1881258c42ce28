namespace Melnoro.IKPBasis.Centers.WorkModes
{
    /// <summary>
    /// Тип кадра ТС-3
    /// </summary>
    public enum FrameType_TS3
    {
        Extended    = 0,
        Logical    = 1,
        Telesignalling = 2,
    }
}
