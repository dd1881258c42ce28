namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Тип данных измерения (свойство DataType устройства), по умолчанию Int16.
    /// </summary>
    internal enum DataType
    {
        Int16 = 0,
        Single = 1,
        Bit = 2,
        Byte = 3,
        Date = 4,
        Double = 5,
        Int32 = 6,
        UInt8 = 7,
        UInt16 = 8,
        Int64 = 9,
        UInt32 = 10,
    }
}
