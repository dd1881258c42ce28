/*
 * Builds time-source codes in a ushort as (group << 12) + number, so the hex digit from bit 12 up
 * is the group.
 */
namespace Melnoro.CfgFiles.Common.TdiffTbl
{
    public enum TimeSources : ushort
    {
        None = 0,
        /// <summary>
        /// 2 &lt;&lt; 12 is 0x2000, so SrcUnkn through SrcKKM run from 0x2000 to 0x2004.
        /// </summary>
        SrcUnkn = (2 << 12),
        SrcLCD = (2 << 12) + 1,
        SrcPwrOn = (2 << 12) + 2,
        SrcPwrOff = (2 << 12) + 3,
        SrcKKM = (2 << 12) + 4,
        SrcRCH = (3 << 12) + 1,
        /// <summary>
        /// Src4Ch1 is 0x4001 and Src4Ch8 is 0x4008; groups 5, 6 and 7 follow the same layout.
        /// </summary>
        Src4Ch1 = (4 << 12) + 1,
        Src4Ch2 = (4 << 12) + 2,
        Src4Ch3 = (4 << 12) + 3,
        Src4Ch4 = (4 << 12) + 4,
        Src4Ch5 = (4 << 12) + 5,
        Src4Ch6 = (4 << 12) + 6,
        Src4Ch7 = (4 << 12) + 7,
        Src4Ch8 = (4 << 12) + 8,
        Src5Ch1 = (5 << 12) + 1,
        Src5Ch2 = (5 << 12) + 2,
        Src5Ch3 = (5 << 12) + 3,
        Src5Ch4 = (5 << 12) + 4,
        Src5Ch5 = (5 << 12) + 5,
        Src5Ch6 = (5 << 12) + 6,
        Src5Ch7 = (5 << 12) + 7,
        Src5Ch8 = (5 << 12) + 8,
        Src56Ch1 = (6 << 12) + 1,
        Src56Ch2 = (6 << 12) + 2,
        Src56Ch3 = (6 << 12) + 3,
        Src56Ch4 = (6 << 12) + 4,
        Src56Ch5 = (6 << 12) + 5,
        Src56Ch6 = (6 << 12) + 6,
        Src56Ch7 = (6 << 12) + 7,
        Src56Ch8 = (6 << 12) + 8,
        SrcCorrCh1 = (7 << 12) + 1,
        SrcCorrCh2 = (7 << 12) + 2,
        SrcCorrCh3 = (7 << 12) + 3,
        SrcCorrCh4 = (7 << 12) + 4,
        SrcCorrCh5 = (7 << 12) + 5,
        SrcCorrCh6 = (7 << 12) + 6,
        SrcCorrCh7 = (7 << 12) + 7,
        SrcCorrCh8 = (7 << 12) + 8,
        /// <summary>
        /// (1 &lt;&lt; 15) + 1 is 0x8001, which still fits the ushort.
        /// </summary>
        SrcNTP = ((1 << 15) + 1),
        /// <summary>
        /// Equals SrcRCH, (3 &lt;&lt; 12) + 1, so a raw 0x3001 carries both names.
        /// </summary>
        ErrRCHNoCon = 0x3001,
        ErrRCHCon = 0x3002
    }
}
