/*
 * Serial parity codes with explicit values: none 0, even 1, odd 2.
 */
using Melnoro.IKPBasis.Channels;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.IKPBasis.Centers
{
    /// <summary>
    /// Чётность КП
    /// </summary>
    public enum RS_Parity
    {
        None    = 0,
        Even    = 1,
        Odd     = 2
    }
}
