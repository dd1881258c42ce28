/*
 * Season codes 0 to 3, with two unknown values before Winter and Summer.
 */
namespace Melnoro.CfgFiles.Common.TdiffTbl
{
    public enum ESeason
    {
        Unknown = 0,
        ElseUnknown = 1,
        Winter = 2,
        Summer = 3
    }
}
