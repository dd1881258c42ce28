namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Номера определений служебных объектов (OPCBase.ObjectType.Stuff) сервера OPC.
    /// </summary>
    internal enum StuffType : short
    {
        GroupSignal = 1,
        OscillogramsType5 = 2,
        ConfigurationType5 = 3,
        ProcessCondition = 4,
        SmallObjects = 5,
    }
}
