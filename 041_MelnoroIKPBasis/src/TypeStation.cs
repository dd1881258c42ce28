namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Тип станции (АСДУ,АСКУЭ,СПАРК)
    /// </summary>
    public enum TypeStation
    {
        Unknown = -1,
        ASCUE,
        ASDU,
        SPARK,
        AIIS = 3,
        ASUTP_Only = 5,
        ActiveCanal = 6,
        CEE = 7,
        CET51_CeeHType = 8,
        CET51_NpoHiumType = 9,
        Cknspet_HIuSetupAfterMaintType = 10,
        DataSource = 11,
        Device = 12,
        GSM = 13,
        MASTER = 14,
        MTU = 15,
        Main = 16,
        Meter = 17,
        None = 18,
        Primary = 19,
        Reserv = 20,
        Reserve = 21,
        SEE = 22,
        SLAVE = 23,
        Standart = 25,
        Undefined = 27,
    }
}
