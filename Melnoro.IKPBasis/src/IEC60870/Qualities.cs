/*
 * Quality bit flags: IV through CA and PRIO each own one bit, combined with | and tested with &. Z
 * is IV | NT | 0x0200 = 0x0203, and since Ok is 512 (0x0200), HasFlag(Ok) is true for Z.
 */
using System;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.IKPBasis.IEC60870
{
    [Flags]
    public enum Qualities
    {
        None = 0,
        IV =    0x0001,
        NT =    0x0002,
        BL =    0x0004,
        SB =    0x0008,
        RES =   0x0010,
        OV =    0x0020,
        EI =    0x0040,
        CY =    0x0080,
        CA =    0x0100,

        Z = IV | NT | 0x0200,

        PRIO = 0x0400,
        Ok = 512,
        Ok_Blocked = 2048,
        Ok_CounterOverflowed = 4096,
        Ok_InAccurate = 8192,
        Ok_Invalid = 16384,
        Ok_NotCurrent = 32768,
        Ok_PriorityClass2 = 65536,
        Ok_Reserved = 131072,
        Ok_SetPulseCounted = 262144,
        Ok_Substituted = 524288,
        Ok_TimeInvalid = 1048576,
        Ok_TimeZoneBegin = 2097152,
    };
}
