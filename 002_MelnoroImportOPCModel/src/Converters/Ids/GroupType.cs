using Grid;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Групповые подтипы устройств: АСУТП - группа устройств ИУ.
    /// </summary>
    internal enum GroupType : short
    {
        Asutp = (short)ObjectSubtype.GRP_DeviceIU,
    }
}
