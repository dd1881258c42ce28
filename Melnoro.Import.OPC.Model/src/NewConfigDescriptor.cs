namespace Melnoro.Import.OPC.Model
{
    /// <summary>
    ///     Определяет уровень внесенныъ изменений.
    /// </summary>
    public enum ChangesLevel
    {
        /// <summary>
        ///     Изменений нет.
        /// </summary>
        NoChanges,

        /// <summary>
        ///     Произведено безопасное изменение конфигурации.
        /// </summary>
        /// <remarks>
        ///     К безопасным изменениям относятся добавление/удаление/модификация объектов конфигурации,
        ///     которые не затрагивают подключение к KpDeviceAgent-у / контроллеру.
        /// </remarks>
        SafeChanges,

        /// <summary>
        ///     Произведено изменение объектов конфигурации, затрагивающее подключение к KpDeviceAgent-у / контроллеру.
        /// </summary>
        UnsafeChanges,
    }

    /// <summary>
    ///     Действие, совершаемое при импорте конфигурации.
    /// </summary>
    public enum ImportAction
    {
        /// <summary>
        ///     Нет действий.
        /// </summary>
        None,
        /// <summary>
        ///     Добавление
        /// </summary>
        Add,

        /// <summary>
        ///     Замена
        /// </summary>
        Replace,

        /// <summary>
        ///     Удаление
        /// </summary>
        Remove,

        /// <summary>
        ///     Отключено: объект-шаблон сервера, его и его потомков импорт не трогает
        /// </summary>
        Disable,
    }
}
