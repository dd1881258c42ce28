/*
 * Bit flags naming configuration items; each is its own power of two so several can be combined,
 * and None is zero.
 */
using System;

namespace Melnoro.Logic.KP.Commands
{
    [Flags]
    public enum QNXConfigurationActivity
    {
        None                        = 0x0,
        Config_IU                   = 0x1,
        Config_CEE                  = 0x2,
        Config_TM                   = 0x4,
        RducfgIni                   = 0x8,
        AddrconvIni                 = 0x10,
    }
}
