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
    }
}
