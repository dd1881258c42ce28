namespace Melnoro.Model.Services.IEC60870
{
    /// <summary>
    /// Приоритет запроса к устройству
    /// </summary>
    public enum CommandPriority
    {
        Normal,
        /// <summary>
        /// Запрос состояния связи
        /// </summary>
        SendLinkState
    }
}
