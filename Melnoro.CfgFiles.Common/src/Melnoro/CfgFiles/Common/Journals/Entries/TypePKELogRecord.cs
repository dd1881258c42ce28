/*
 * Two record kinds: Normal is 0, which is the default, and Break is 1.
 */
namespace Melnoro.CfgFiles.Common.Journals.Entries
{
    public enum TypePKELogRecord
    {
        Normal,
        Break,
    }
}
