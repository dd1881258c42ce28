/*
 * States of a query, numbered 0 to 3, with Idle as the default.
 */
namespace Melnoro.IKPBasis.Journals.Pke
{
    public enum PKE_Query_State
    {
        Idle = 0,
        Working = 1,
        Ready = 2,
        Error = 3
    }
}
