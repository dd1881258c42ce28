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

        /// <summary>
        /// Z is 0x0203, so any value with Z set also has IV and NT set.
        /// </summary>
        Z = IV | NT | 0x0200,

        PRIO = 0x0400,
    };
}
