/*
 * Bit flags for excluding groups of settings; All is zero.
 */
using System;

namespace Melnoro.Logic.KP
{
    [Flags]
    public enum FilterConfigurationAddresses
    {
        All = 0,
        WithoutNetworkSettings = 1,
        WithoutCommonSettings = 2,

        OnlyHotStandbySettings = 4,
    }
}
