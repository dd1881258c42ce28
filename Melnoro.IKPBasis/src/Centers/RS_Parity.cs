/*
 * Parity options numbered implicitly, None 0, Even 1, Odd 2; reordering them changes the numbers.
 */
using System.ComponentModel;

namespace Melnoro.IKPBasis.Centers
{
    /// <summary>
    /// Варианты возможных проверок четности
    /// </summary>
    [Description("Симводы четности")]
    public enum RS_Parity
    {
        None,
        Even,
        Odd
    }
}
