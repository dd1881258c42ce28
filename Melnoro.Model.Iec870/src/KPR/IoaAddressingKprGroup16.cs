/*
 * Addresses span 1405 to 1425, but declaration order differs from numeric order. 1421 and 1422 are
 * not used here; Group2 holds 1422.
 */
namespace Melnoro.Model.Iec870.KPR
{
    public enum IoaAddressingKprGroup16
    {
        TypeDevice = 1405,
        ManufacturerId = 1406,
        Modification = 1407,
        FactoryNumLo = 1408,

        /// <summary>
        /// FactoryNumHi sits at 1425, the highest value here, not next to FactoryNumLo at 1408.
        /// </summary>
        FactoryNumHi = 1425,
        FirmwareVersion = 1409,
        FirmwareDate = 1410,
        FirmwareBuild = 1411,
        SystemDate = 1412,
        FirmwareFunctions = 1413,

        TypeDeviceController = 1414,
        HardVer2 = 1415,
        HardVer3 = 1416,
        VerMetrology = 1417,
        VerDlms = 1418,
        VerIEC101 = 1419,
        VerIEC104 = 1420,

        IpAddress = 1423,

        TimeZoneMin = 1424,
    }
}
