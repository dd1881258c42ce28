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
    }
}
