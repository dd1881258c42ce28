namespace Melnoro.Model.Iec870.USPD {

    /// <summary>
    /// Файлы, существующие в ПК «Фотон», для применения при проектировании в составе ИВКЭ
    /// </summary>
    public enum NOF_Mp04linux {
        /// <summary>
        /// Codes 29 to 61 match NOF_Kpr01m wherever the same names appear. Code 41 is used only
        /// here.
        /// </summary>
        None = 0,
        Passwords = 29, // файл с паролями
        MaxtimeIni = 35, // тайм-ауты для опроса Контроллера опроса и РЗА
        UspdIni = 36, // файл с настройками необходимыми для регистрации
        CntCfg = 37, // файл с конфигурацией контроллера опроса
        EcontIvkeTbl = 38, // эхо-конроль ИВКЭ
        TdiffIvkeTbl = 39, // текущие расхождения со серверами времени
        RingXml = 40, // файл с пшшу для голосового информатора
        SettingsTmBase = 41, // версии файлов таблицы уставок
        MelnoroCfg = 42, // файл с настройками ПК "Фотон" для MP02
                        // вариантные файлы
        ConfigMain = 50, // Контроль выключателей
        ConfigMainJson = 51, //файл в формате json
        Cfg61850TarGz = 56,
        SwitchCsv = 57,
        ModbusCsv = 58,
        SettingsOBB = 59, // настройки ОБР+ГБД для MP02
        SettingUchet = 60, // настройки для кпр02
        NetConf = 61, // сетевые настройки в json

        // журналы
        IstatHis = 105, // журнал сбоев измерений
        /// <summary>
        /// Codes 105 and 106 lie inside NOF_Kpr01m's oscillogram range, which runs from 100 to 103.
        /// A code therefore means different things depending on the device family.
        /// </summary>
        IstatBHis = 106, // журнал загрузок/остовов

        // periodic files codes
        TdiffTbl = 150, // Текущие расхождения со временем серверов
        EcontTbl = 151, // Эхо-контроль каналов

        // Файлы периодического опроса
        InfoController = 165, // сетевые настройки

        // прочие коды
        UpdateSoftware = 200, // Обновление ПО
        RunCommand = 250, // Команда к ПК-Фотон
        AnswerCommand = 251, // Ответ ПК-Фотон

        // согласованные коды
        Udmp2Uf = 806, // UDMP2.UF     Файл UF формата ПК ОИК
        UduiUf = 807, // UDUI.UF      ---"---
        Setsmp02Uf = 815, // SETSMP02.UF
    }
}
