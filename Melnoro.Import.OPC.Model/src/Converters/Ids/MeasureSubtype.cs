using Grid;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Подтипы определений измерений устройств.
    /// </summary>
    internal enum MeasureSubtype
    {
        Calculated = 31100,
        Time = 31101,
    }
}
