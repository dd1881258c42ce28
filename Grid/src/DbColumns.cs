namespace Grid
{
    /// <summary>
    /// Имена колонок в таблицах БД.
    /// </summary>
    public static class DbColumns
    {
        /// <summary>
        /// Порядковый номер строки (в результате выборки). Зарезервированные значения:
        /// 0 -- для событий, не имеющих связанных строк в Представлениях СВО и для событий, пришедших с терминалов
        /// (терминалы присылают события со значением колонки RowNumber=0).
        /// </summary>
        public const string RowNumber = "[RowNumber]";

        /// <summary>
        /// Время в терминале на момент возникновения события.
        /// </summary>
        public const string EventTime = "[TIME_EVENT]";

        /// <summary>
        /// Флаг подтверждения события.
        /// < 0 -- событие не подтверждено,
        /// 0 -- событие подтверждено возикновением события-завершения,
        /// > 0 -- событие подтверждено оператором (содержит значение ID оператора).
        /// </summary>
        public const string EventAck = "[ACK]";

        /// <summary>
        /// ID объекта, с которым связано событие.
        /// </summary>
        public const string EventObjectId = "[IDOBJECT]";

        /// <summary>
        /// ID типа события.
        /// </summary>
        public const string EventTypeId = "[IDOBJECT_CODE_EVENT]";
    }
}
