namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Номера определений подблоков задачи CP2 (OPCBase.ObjectType.TASK_CP2_SUBBLOCK).
    /// </summary>
    internal enum GblclsNode : short
    {
        TuUser = 1,
        Ts2User = 2,
        Ts3User = 3,
        TitUser = 4,
        Tit2User = 5,
        TiiUser = 6,
    }
}
