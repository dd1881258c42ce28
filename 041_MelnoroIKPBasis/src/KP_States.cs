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
        Hard_state_time_set = 8,
        KP_NoInit = 16,
        RemoteControl = 32,
        Undef = 64,
    }
}
