namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Подтипы определений устройств.
    /// </summary>
    internal enum DeviceSubtype
    {
        ModeSetter = (int)Grid.ObjectSubtype.MeterAgent,
    }
}
