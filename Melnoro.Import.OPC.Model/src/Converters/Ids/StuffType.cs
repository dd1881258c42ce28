namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Номера определений служебных объектов (OPCBase.ObjectType.Stuff) сервера OPC: as OPCBase.ObjectUserId names them
    /// (IUMeasureGroup, IuOscillogramsGroup, IUConfig, IUDeviceState, IuCommands).
    /// </summary>
    internal enum StuffType : short
    {
        GroupSignal = 25,
        OscillogramsType5 = 39,
        ConfigurationType5 = 44,
        ProcessCondition = 108,
        SmallObjects = 106,
    }
}
