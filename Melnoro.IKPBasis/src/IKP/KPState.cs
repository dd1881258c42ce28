/*
 * States a controller connection can report, with Ready = 0 as the default value.
 */
namespace Melnoro.IKPBasis.IKP
{
    /// <summary>
    /// Состояние КП.
    /// </summary>
    public enum KPState
    {
        Ready = 0,
        WaitingInQueue,
        Working,
        NotConnection,
        Closed,
        Error,
    }
}
