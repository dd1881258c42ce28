namespace Melnoro.Model.Services.Addressing.Interfaces
{
    /// <summary>
    /// Элемент адресации в сравнении двух блоков.
    /// </summary>
    public interface IUnitForComparison
    {
        bool IsUniq();

        bool IsEmptyData();
    }
}
