/*
 * Lists remote control event codes with explicit values running without gaps from 0 to 13. The
 * enum has no access modifier, so it is internal to this assembly.
 */
using System;

namespace Melnoro.CfgFiles.TUCsv
{
    enum ERemoteControlEvents
    {
        kCommandSuccessful                 = 0,
        kCommandFailed                     = 1,
        kCommandFailedDueUnknownReason     = 2,
        kCommandFailedDueBadCmd            = 3,
        kActionPermit                      = 4,
        kCommandLockSuccessful             = 5,
        kCommandLockFailed                 = 6,
        kCommandUnlockSuccessful           = 7,
        kCommandUnlockFailed               = 8,
        kLostConnection                    = 9,
        kUnknownPinnum                     = 10,
        kChannelRoleChanged                = 11,
        kRemoteControlKeyEnabled           = 12,
        kRemoteControlKeyDisabled          = 13,
    };
}
