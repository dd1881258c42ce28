namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Номера определений групповых объектов (OPCBase.ObjectType.GO) сервера OPC.
    /// </summary>
    internal enum GroupObjectConsts : short
    {
        GO_SOE = 1,
        GO_VKL_RIDG = 2,
        GO_MELNORO_GENERIC = 3,
        GO_GORQ_GENERIC = 4,
        GO_KEEPING_TIME_GENERIC = 5,
        GO_MNEMOSIGNALS = 6,
        GO_OUTPUT = 7,
        GO_SYSTOKEN = 8,
        GO_SYSTOKEN_DESCRIPTION = 9,
        GO_TEXT_SIGNALS = 10,
        GO_RESERV_SIGNALS = 11,
        GO_RESERV_SIGNALS_DESCRIPTION = 12,
        GO_STK = 13,
    }
}
