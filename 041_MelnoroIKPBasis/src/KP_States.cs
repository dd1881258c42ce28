using System;

namespace Melnoro.IKPBasis
{
    [Flags]
    public enum KP_States
    {
        None = 0,

        JustBeenCreated = 1,

        NotInitialized = 2,

        NeedToUpdateSystemSettings = 4,
    }
}
