/*
 * Protocol numbers start at 1 and jump from 9 to 20, so the default value 0 and the numbers 10 to
 * 19 match no member.
 */
namespace Melnoro.IKPBasis.ASUTP
{
    /// <summary>
    /// Протокол
    /// </summary>
    public enum IU_Protocol
    {
        Modbus = 1,

        Start = 2,

        TalusModbus = 3,

        ModbusTCP = 4,

        IEC103 = 5,

        ModbusRTU_UDP = 6,

        MirageTCP = 7,

        IEC870_5_1_95 = 8,

        ValneviaC = 9,

        ModbusSirius = 20,
        MT118 = 21,
        MT3000 = 22,
        MT3000IEK = 23,
        MT3000MDTr = 24,
        MT3000TcP05 = 25,
        MT3000svpb = 26,
        MT3000vip = 27,
    }
}
