namespace Grid.Commands
{
    /// <summary>
    /// Команда, которую может выполнить объект
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Отменить выполнение команды
        /// </summary>
        Cancel = 700003,

        /// <summary>
        /// Первичный опрос устройства для получения необходимых для работы с ним параметров
        /// </summary>
        InitializeQuery = 700004,

        /// <summary>
        /// Опрос объекта (УСПД, координатора) для получения структуры сети
        /// </summary>
        QueryNetMap = 700005,

        /// <summary>
        /// Включить объект
        /// </summary>
        TurnItOn = 700007,

        /// <summary>
        /// Выключить объект
        /// </summary>
        TurnItOff = 700008,

        /// <summary>
        /// Опрос объекта (УСПД, координатора) для получения текущих значений показаний
        /// </summary>
        QueryCurrentData = 700010,

        /// <summary>
        /// Синхронизировать время устройства с временем на компьютере
        /// </summary>
        SyncTime = 700011,

        /// <summary>
        /// Опрос объекта (УСПД, координатора) для получения журнала событий
        /// </summary>
        QueryEventsLog = 700012,

        /// <summary>
        /// Опрос объекта (УСПД, координатора) для получения журнала событий по интервалу
        /// </summary>
        QueryEventsLogByInterval = 700013,

        /// <summary>
        /// Опрос объекта для получения данных за указанный интервал
        /// </summary>
        QueryByInterval	= 700015,

        /// <summary>
        /// Включить летнее время 
        /// </summary>
        TurnOnDaylightSaving = 700016,

        /// <summary>
        /// Выключить летнее время 
        /// </summary>
        TurnOffDaylightSaving = 700017,

        /// <summary>
        /// Опрос объекта дя получения данных по интервалу в RawData
        /// </summary>
        QueryRawDataByInterval = 700018,

        /// <summary>
        /// Сдвиг времени
        /// </summary>
        ShiftTime = 700020,

        /// <summary>
        /// Запрос времени устройства
        /// </summary>
        QueryTime = 700021,

        /// <summary>
        /// ExecuteCommandLineWithoutResult is 700026 but is declared before ExecuteCommandLine at
        /// 700025. Because values are explicit, reordering these members keeps their numbers.
        /// </summary>
        ExecuteCommandLineWithoutResult = 700026,

        ExecuteCommandLine = 700025,

        /// <summary>
        /// SendFile is 700023 and RecieveFile is 700024. RemoveFile jumps to 700029.
        /// </summary>
        SendFile = 700023,

        RecieveFile = 700024,

        RemoveFile = 700029,

        /// <summary>
        /// SwiftCommand is 700030 and StartConfigSession is 700032. The skipped numbers in this
        /// block are used by ResultType: 700002, 700006, 700009, 700019, 700028 and 700031.
        /// </summary>
        SwiftCommand = 700030,

        StartConfigSession = 700032,

        /// <summary>
        /// CommandSequence is 710007, outside the 7000xx block, and is adjacent to
        /// FakeChangeChannel at 710008.
        /// </summary>
        CommandSequence = 710007,

        /// <summary>
        /// WriteParameter is 700036 and ReadParameter is 700035, declared in reverse order.
        /// </summary>
        WriteParameter = 700036,

        ReadParameter = 700035,

        QueryCurrentDataRay = 700037,

        /// <summary>
        /// Команда отправки телеуправления ТУ
        /// </summary>
        SendCommandTu = 700038,

        /// <summary>
        /// FakeHolesKiller is 709999, just below the 710000 band.
        /// </summary>
        FakeHolesKiller = 709999,

        FakeChangeChannel = 710008
    }
}
