/*
 * Gives three protocol kinds the fixed values 0, 1 and 2, with iec60870 as the default.
 */
namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    public enum proto
    {
        iec60870 = 0,
        modbus = 1,
        dlms = 2
    }
}
