/*
 * State flags; each member is its own bit, so values combine with bitwise OR and are tested with
 * HasFlag.
 */
using System;

namespace Melnoro.IKPBasis.ASUTP
{
    /// <summary>
    /// Флаги состояния оборудования (ИУ, КП, ЦКК)
    /// </summary>
    [Flags]
    public enum IU_States
    {
        None = 0,

        JustBeenCreated = 1,
        CurrentData = 2,
        STATE_NO_ERRORS = 4,
        Taken = 8,
        Virgin = 16,
    }
}
