/*
 * Declares a [Flags] set of KP states in which None is zero and every other member is a distinct
 * power of two, so several states can be combined in one value.
 */
using System;

namespace Melnoro.IKPBasis.ASUTP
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
        Connect = 128,
        Manual = 256,
        RESET = 512,
        StateReservedClienSrv = 1024,
        StateSwitchOverSys = 2048,
    }
}
