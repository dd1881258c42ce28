namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Номера определений объектов учета (OPCBase.ObjectType.IU) сервера OPC.
    /// </summary>
    internal enum CharType : short
    {
        UO_UCHET_CHANNEL = 1,
        IU_UCHET_CNL_ENERGY = 2,
    }
}
