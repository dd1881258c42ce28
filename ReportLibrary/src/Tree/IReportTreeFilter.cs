using Grid;

namespace ReportLibrary.Tree
{
    /// <summary>
    /// Фильтр для дерева отчетов
    /// </summary>
    public interface IReportTreeFilter
    {
        /// <summary>
        /// Фильтр
        /// </summary>
        /// <param name="baseObject">объект фильтрации</param>
        bool Filter(IObjectBase baseObject);

        /// <summary>
        /// ObjectConsts
        /// </summary>
        ObjectConsts RootObjectType { get; }
    }
}
