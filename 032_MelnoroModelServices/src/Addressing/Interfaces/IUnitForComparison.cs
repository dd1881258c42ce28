namespace Melnoro.Model.Services.Addressing.Interfaces
{
    /// <summary>
    /// Элемент адресации в сравнении адресаций (конфигуратор - контроллер).
    /// </summary>
    public interface IUnitForComparison
    {
        /// <summary> Адрес есть только в одном из сравниваемых блоков </summary>
        bool IsUniq();

        /// <summary> Пустой элемент (адреса нет в этом блоке) </summary>
        bool IsEmptyData();
    }
}
