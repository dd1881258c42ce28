namespace Melnoro.Import.OPC.Model
{
    /// <summary>
    /// Свойства объектов сервера OPC, которых нет в OPCBase.PropertyType.
    /// </summary>
    internal static class PropDictionary
    {
        /// <summary>Индекс центра обмена КП (0...7: поле EC0...EC7).</summary>
        public const int OPROP_CENTER_INDEX = 9721;
    }
}
