namespace Melnoro.Model.Iec870.KPR {

    /// <summary>
    /// Коды некоторых файлов КПР и в ПК «Фотон», необходимые для работы ПК "Контроллер"
    /// </summary>
    public enum NOF_Kpr01m {
        /// <summary>
        /// File codes are shared with the device side, so an existing value must never be
        /// renumbered, only added.
        /// </summary>
        None = 0,
        Passwords = 29, // файл с паролями
        MaxtimeIni = 35, // тайм-ауты для опроса Контроллера опроса и РЗА
        UspdIni = 36, // файл с настройками необходимыми для регистрации
        CntCfg = 37, // файл с конфигурацией контроллера опроса
        EcontIvkeTbl = 38, // эхо-конроль ИВКЭ
        TdiffIvkeTbl = 39, // текущие расхождения со серверами времени
        RingXml = 40, // файл с пшшу для голосового информатора
        MelnoroCfg = 42, // файл с настройами ПК Фотон для КПР01М
        AddressingTableTarGz = 43, // таблица адресации в сжатом виде
        JournalTUTarGz = 44, // журнал ТУ в сжатом виде

        // вариантные файлы
        ConfigMain = 50, // Контроль выключателей
        /// <summary>
        /// The codes from 50 up to 62 are variant files, and the gaps at 54 are unassigned.
        /// </summary>
        ConfigMainJson = 51, //файл в формате json
        SettingsJsonGet = 52,//такой файл генерируется в ПК, но мы не используем
        SettingsJsonWrite = 53,//такой файл принимается по запросу mp02
        IuSetsTarGz = 55, //... tar.gz
        Cfg61850TarGz = 56, //...и tar.gz доступны для записи посредством IOA........... tar.gz
        SwitchCsv = 57,
        ModbusCsv = 58,
        SettingsOBB = 59, // настройки ОБР+ГБД для mp02
        SettingUchet = 60, // настройки для кпр02
        NetConf = 61, // сетевые настройки в json
        GSMModule = 62, // костыль для настроек gsm модуля
        // осциллограммы
        eOscList = 100, // файл с доступными к чтению данными из ЭНП
        /// <summary>
        /// Oscillogram codes occupy the range from 100 up to eOscMax. eOscMax is a bound and is not
        /// a file.
        /// </summary>
        eOscDataSMP = 101, // данные осциллограммы синусоидального типа
        eOscDataRMS = 102, // данные осциллограммы типа RMS
        // максимальный код журнала осциллограмм для ПК-Фотон/КПР/Контроллеру опроса
        eOscMax = 103, // предел для файлов осциллограмм
        // журнал аварий
        eJrnMin = 150, // минимальный код журнала аварий для ПК-Фотон/КПР/Контроллеру опроса
        /// <summary>
        /// eJrnMin and eJrnTimeCorr share the value 150, so Enum.ToString and parsing by value can
        /// return either name.
        /// </summary>
        eJrnTimeCorr = 150, // журнал коррекции часов
        eJrnEvents = 151, // журнал событий
        eJournalUchetEvents = 152, // журнал событий из Учет ( ЭНП )
        /// <summary>
        /// A new journal code must stay below eJrnMax, or eJrnMax must be raised with it.
        /// </summary>
        eJournalUchetTime = 153, // журнал времени из Учет (ЭНП)
        // максимальный код журнала аварий для ПК-Фотон/КПР/Контроллеру опроса
        eJrnMax = 154, // предел для файлов журнала аварий
        // коды периодических файлов
        ePkeFreq = 180, // отклонение частоты    i:[2,  6]
        /// <summary>
        /// In the i:[a, b] notation, the brackets give the range of the index used within each
        /// periodic file.
        /// </summary>
        ePkeDiff = 181, // коэффициент n-той гармоники напряжения обратной последовательности    i:[2,  40]
        ePkeSin = 182, // отклонение напряжения прямой последовательности    i:[2,  9]
        ePkeSymm = 183, // коэффициент n-той гармоники напряжения    i:[2,  40]
        ePkeRms = 184, // фаза с отклонением напряжения    i:[2,  15]
        ePkeShortFlicker = 185, // кратковременная фликер-опасность    i:[2,  18]
        ePkeLongFlicker = 186, // длительная фликер-опасность    i:[2,  12]
        ePkeProtocol = 187, // Вспомогательная информация по периодическим файлам    i:[2,  3]
        // прочие коды
        UpdateSoftware = 200,
        /// <summary>
        /// These command codes fall outside the variant, oscillogram, journal and periodic ranges
        /// above.
        /// </summary>
        LinuxKernelUpdate = 201,
        RunCommand = 250,
        AnswerCommand = 251,
        AnswerServiceCommand = 252,
    }
}
