using Grid;

namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Теги словаря, которые проверяет конвертер учета.
    /// </summary>
    internal static class TagHash
    {
        public const TagID Fkp = TagID.FunctionElectricAccount;
    }
}
