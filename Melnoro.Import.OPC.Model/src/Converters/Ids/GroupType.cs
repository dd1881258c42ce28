using Grid;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Подтипы агентов устройств: АСУТП - агент прибора ИУ (MeterAgent), через который КП связан с прибором.
    /// </summary>
    internal enum GroupType : short
    {
        Asutp = (short)ObjectSubtype.MeterAgent,
    }
}
