// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// Addresses run without gaps from 1441 to 1463. ClientConnected1–8 take 1448–1455 and
    /// ClientIP1–8 take 1456–1463, so ClientIPn equals ClientConnectedn plus 8.
    /// </summary>
    public enum IoaAddressingKprGroup5
    {
        RingMaster = 1441,

        /// <summary>
        /// P1 and P2 members come in pairs with consecutive values, with P1 first.
        /// </summary>
        RingHardP1 = 1442,
        RingHardP2 = 1443,

        RingSoftP1 = 1444,
        RingSoftP2 = 1445,

        RingTimeoutP1 = 1446,
        RingTimeoutP2 = 1447,

        ClientConnected1 = 1448,
        ClientConnected2 = 1449,
        ClientConnected3 = 1450,
        ClientConnected4 = 1451,
        ClientConnected5 = 1452,
        ClientConnected6 = 1453,
        ClientConnected7 = 1454,
        ClientConnected8 = 1455,

        ClientIP1 = 1456,
        ClientIP2 = 1457,
        ClientIP3 = 1458,
        ClientIP4 = 1459,
        ClientIP5 = 1460,
        ClientIP6 = 1461,
        ClientIP7 = 1462,
        ClientIP8 = 1463,
    }
}
