namespace Melnoro.ViewModel.PageViewModels
{
    /// <summary>
    /// Сортировать список КП в АРМе Диспетчера
    /// </summary>
    public enum SortDevicesType
    {
        /// <summary>
        /// по имени
        /// </summary>
        byName,

        /// <summary>
        /// по ID ИУ
        /// </summary>
        byIDIU,
        /// <summary>
        /// по ID ЭЭ
        /// </summary>
        byIDCEE
    }
}
