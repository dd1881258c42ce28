namespace Grid
{
    /// <summary>
    /// Тэг. Полный список тэгов (TagID.*) см. в пространстве имен Grid.
    /// </summary>
    public enum TagID
    { 
        /// <summary>
        /// Любой тэг. Для вызова метода GetValue не будет выполняться проверка подхватывает ли значение тэг.
        /// </summary>
        AnyTag = -1,
        /// <summary>
        /// Нет тэга. Возвращается как ошибка при работе с тэгами.
        /// </summary>
        NoTag = 0,

        /// <summary>
        /// функция поддержки Телемеханики
        /// </summary>
        FunctionTM = 1,
        /// <summary>
        /// функция поддержки Телемеханики Центров
        /// </summary>
        FunctionCentersTM = 2,

        /// <summary>
        /// функция поддержки осциллографирования
        /// </summary>
        FunctionOscillography = 5,

        /// <summary>
        /// функция поддержки MTSS
        /// </summary>
        FunctionUniversalTimeSystem = 11,

        /// <summary>
        /// функция поддержки электроэнергетического учета
        /// </summary>
        FunctionElectricAccount = 12,

        /// <summary>
        /// функция поддержки ТУ
        /// </summary>
        FunctionTU = 15,

        /// <summary>
        /// функция поддержки накопений
        /// </summary>
        FunctionStorage = 18,

        /// <summary>
        /// функция поддержки Сети
        /// </summary>
        FunctionNet = 20,

        /// <summary>
        /// функция поддержки Провайдера
        /// </summary>
        FunctionCommunicationProvider = 23,

        /// <summary>
        /// функция поддержки Фазы
        /// </summary>
        FunctionPhaseAccount = 24,

        /// <summary>
        /// функция мониторинга
        /// </summary>
        FunctionMonitoring = 25,

        /// <summary>
        /// Постоянный перечень возможных скоростей [?]
        /// </summary>
        ConstantBaudRate = 26,

        /// <summary>
        /// Проверка ТС
        /// </summary>
        TS = 27,

        /// <summary>
        /// Смещение времени
        /// </summary>
        TimeShift = 28,

        /// <summary>
        /// функция поддержки трафика
        /// </summary>
        FunctionTraffic = 29,
        /// <summary>
        /// функция поддержки отладки
        /// </summary>
        FunctionDebug = 30,
        /// <summary>
        /// функция поддержки горячего резерва
        /// </summary>
        FunctionHotReserve = 31,

        /// <summary>
        /// функция поддержки объекта "Диагностика" [MM]
        /// </summary>
        FunctionDiagnostics = 32,

        /// <summary>
        /// функция поддержки текущих данных
        /// </summary>
        FunctionCurrentData = 33,
        /// <summary>
        /// история
        /// </summary>
        Historical = 34,

        /// <summary>
        /// Разделяемый объект
        /// </summary>
        SharedObject = 35,
        /// <summary>
        /// Default value is 2G
        /// </summary>
        BeginRangeGroup = 1000,
        /// <summary>
        /// Cos FI
        /// </summary>
        CosFi = 1012,
        /// <summary>
        /// Active power
        /// </summary>
        P = 1013,
        /// <summary>
        /// Apparent power
        /// </summary>
        S = 1014,
        /// <summary>
        /// Reverse power
        /// </summary>
        Q = 1015,
        /// <summary>
        /// Voltage
        /// </summary>
        U = 1016,
        /// <summary>
        /// Current
        /// </summary>
        I = 1017,
        /// <summary>
        /// Frequency
        /// </summary>
        F = 1018,
        /// <summary>
        /// Temperature
        /// </summary>
        T = 1019,
        /// <summary>
        /// Angle
        /// </summary>
        FiAngle = 1024,
        /// <summary>
        /// HarmonicCoeff is 1025, directly after FiAngle at 1024. The next explicit value,
        /// MagneticField, jumps to 1030.
        /// </summary>
        HarmonicCoeff = 1025,
        /// <summary>
        /// Магнитное поле
        /// </summary>
        MagneticField = 1030,
        /// <summary>
        /// Фаза сумм
        /// </summary>
        PhaseSum = 1090,

        /// <summary>
        /// Фаза А
        /// </summary>
        PhaseA,

        /// <summary>
        /// Фаза B
        /// </summary>
        PhaseB,

        /// <summary>
        /// Фаза С
        /// </summary>
        PhaseC,
        /// <summary>
        /// Гармоника
        /// </summary>
        Harmonics = 1098,
        /// <summary>
        /// Тариф
        /// </summary>
        Tariff = 1099,
        /// <summary>
        /// Суммарный
        /// </summary>
        TarifSum = 1031,
        /// <summary>
        /// Tarif1 is pinned at 1032, so the tariffs follow TarifSum at 1031. The members after it
        /// take implicit values: Tarif2 through Tarif8 are 1033 through 1039, ImbalancePercent is
        /// 1040 and Imbalance is 1041.
        /// </summary>
        Tarif1 = 1032,
        /// <summary>
        /// Tarif2 is 1033, implicitly Tarif1 plus one.
        /// </summary>
        Tarif2,
        /// <summary>
        /// Tarif3 is 1034.
        /// </summary>
        Tarif3,
        /// <summary>
        /// Tarif4 is 1035.
        /// </summary>
        Tarif4,
        /// <summary>
        /// Tarif5 is 1036.
        /// </summary>
        Tarif5,
        /// <summary>
        /// Tarif6 is 1037.
        /// </summary>
        Tarif6,
        /// <summary>
        /// Tarif7 is 1038.
        /// </summary>
        Tarif7,
        /// <summary>
        /// Tarif8 is 1039. Adding a member anywhere between Tarif1 and Imbalance moves Imbalance
        /// onto 1042, the value ExceptChannel uses.
        /// </summary>
        Tarif8,
        /// <summary>
        /// Имбаланс процентный
        /// </summary>
        ImbalancePercent,
        /// <summary>
        /// Имбаланс абсолютный
        /// </summary>
        Imbalance,
        /// <summary>
        /// Энергия
        /// </summary>
        Energy = 32006,
        /// <summary>
        /// ExceptChannel is explicitly 1042, one above the implicit Imbalance at 1041. It is
        /// declared after Energy (32006), so its position in the source does not decide its value.
        /// </summary>
        ExceptChannel = 1042,
        /// <summary>
        /// The input and output kinds below all have explicit values in the 1100 to 1115 band, with
        /// gaps, so reordering them keeps their numbers.
        /// </summary>
        AnalogInput = 1100,
        IntergalInput = 1101,
        CountedInput = 1102,
        IUDiscreteInput = 1104,
        IUAnalogInput = 1106,
        DiscreteInput = 1108,
        IUDiscreteOutput = 1109,
        DiscreteOutput = 1115,
        SoftwareAccounting = 1300,
        SoftwareIU = 1301,
        SoftwareDirectIU = 1302,
        /// <summary>
        /// MinerPknew is 1306, which sits in the 1300 band beside the Software entries.
        /// </summary>
        MinerPknew = 1306,
        /// <summary>
        /// ТАГ КОТОРЫЙ ДОЛЖЕН БЫТЬ В КОРНЕВОМ ЭЛЕМЕНТЕ ЗАГРУЖАЕМОГО ОПС
        /// 
        /// </summary>
        OPCMainObjectImport = 11000,
        /// <summary>
        /// ТАГ КОТОРЫЙ ДОЛЖЕН БЫТЬ В КОРНЕВОМ ЭЛЕМЕНТЕ ЗАГРУЖАЕМОГО ОПС
        /// </summary>
        LocateToRoot = 13000,
        /// <summary>
        /// Внешние устройства. Устарел с 05.03.2017
        /// </summary>
        ExternalDevices,
        /// <summary>
        /// ТАГ КОТОРЫЙ ДОЛЖЕН БЫТЬ В КОРНЕВОМ ЭЛЕМЕНТЕ ЗАГРУЖАЕМОГО ОПС
        /// </summary>
        LocateToComplectKP,
        /// <summary>
        /// ТАГ КОТОРЫЙ ДОЛЖЕН БЫТЬ У ИНТЕГРАЛЬНЫХ ТМ, В НИХ ЕСТЬ ТОПОЛОГИЯ АЛЬТОПРЫ ВМЕСТО Ё ТРЕБУЕТСЯ ТОПОЛОГИЯ MELNORO
        /// </summary>
        ExternalTM,

        /// <summary>
        /// Разрешает импорт ОС с совпадающими номерами
        /// </summary>
        AllowDublicateNumbers = 13004,
        /// <summary>
        /// Объект ожидаен агентами в ПО Альтополя
        /// </summary>
        ObjectWaitingAgents = 13009,
        /// <summary>
        /// Генерация параметров УСПД для ЛК 
        /// </summary>
        SetupProtocolLogicalChannel = 13010,
        /// <summary>
        /// Позволяет объекту сохранятся в репозитории при условии что типа объекта грузится с mdconfig.dat
        /// </summary>
        AllowRepository = 13017,
        /// <summary>
        /// Никогда не сохраняется в репозиторий
        /// </summary>
        DenyRepository = 13018,
        /// <summary>
        /// Невозможность 
        /// </summary>
        DenyChangeTypeTo = 13027,
        /// <summary>
        /// Невозможность перевести типа для текущой группы из указанной в атрибуте тега
        /// </summary>
        DenyChangeTypeFrom = 13028,
        /// <summary>
        /// PasswordInHex is 13109, just before DenyPropertyCopy at 13110 and
        /// DependAtReserveSettings at 13111.
        /// </summary>
        PasswordInHex = 13109,

        /// <summary>
        /// Запрет на перенос PROPERTY COPY
        /// </summary>
        DenyPropertyCopy = 13110,

        /// <summary>
        /// Тег используется для отключения необходимости указывать одинаковые настройки во время создания ПО.
        /// В основном используется для разделения свойств на разные категории.
        /// 
        /// </summary>
        DependAtReserveSettings = 13111,
        /// <summary>
        /// Тег для диапазона фабричных номеров
        /// Default value is 3G
        /// </summary>
        BeginRangeFactory = 19000,
        /// <summary>
        /// Предприятие. Устарело с 05.03.2017
        /// </summary>
        FactoryVALNEVIA = 19003,
        /// <summary>
        /// Предприятие. Устарело с 05.03.2017
        /// </summary>
        FactoryNorvidex = 19004,
        /// <summary>
        /// EndRangeFactory is 19999. Together with BeginRangeFactory at 19000 it bounds the factory
        /// range, and FactoryVALNEVIA (19003) and FactoryNorvidex (19004) fall inside it.
        /// </summary>
        EndRangeFactory = 19999,

        /// <summary>
        /// Признак надобности автоматического добавления объекта в АльтопоПлюс
        /// </summary>
        MelnoroAutoCreateObjects = 20000,
        /// <summary>
        /// Признак активного объекта в АльтопоПлюс
        /// </summary>
        MelnoroActiveObject,
        /// <summary>
        /// Признак источника списка шаблонов обработки и хранения в АльтопоПлюс
        /// </summary>
        MelnoroStorageTemplates = 20002,
        /// <summary>
        /// Признак источника списков пар измерений в АльтопоПлюс
        /// </summary>
        MelnoroIzmPairs = 20004,
        /// <summary>
        /// Признак источника списков конфигурации интерфейса АРМ Фельдмаршал
        /// </summary>
        MelnoroConfigInterfaceCAN = 20006,
        /// <summary>
        /// Признак источника списков конфигурации СОМ порта АРМ Фельдмаршал
        /// </summary>
        MelnoroConfigInterfaceRS,
        /// <summary>
        /// Признак необходимости выборки шаблонов в МК (устарело. Этот тег нужно повесить во всех БЕЙЗОВЫХ группах ТИПЫ УСТ->Цифровые->Режим выборки=По шаблонам (Групповой) либо у отдельного счетчика Режим выборки=По шаблонам (Индивидуальный)) [Устарело с марта 2010].
        /// </summary>
        MelnoroSelectTemplate = 20008,

        /// <summary>
        /// MelnoroSetAdrController is 20009. The Melnoro values that follow skip some numbers, such
        /// as 20010 and 20012, so each one is given explicitly.
        /// </summary>
        MelnoroSetAdrController = 20009,

        /// <summary>
        /// MelnoroNextAdrTypeIED is 20011.
        /// </summary>
        MelnoroNextAdrTypeIED = 20011,

        /// <summary>
        /// MelnoroTemplateProperty is 20013.
        /// </summary>
        MelnoroTemplateProperty = 20013,

        /// <summary>
        /// MelnoroNextAdrIED is 20014.
        /// </summary>
        MelnoroNextAdrIED = 20014,

        /// <summary>
        /// From 20015 up to 20020 the values run without gaps.
        /// </summary>
        MelnoroCalculatedAdrIEC = 20015,
        MelnoroSyncProperts = 20016,
        MelnoroTemplateIuXml = 20017,
        MelnoroGroupTemplatesIu = 20018,
        MelnoroMeasureIuXml = 20019,
        MelnoroMoveObjConfigDat = 20020,
        /// <summary>
        /// IECTypeSurveyStart and IECTypeSurveyRequest share 20021. An enum value with two names
        /// gives no fixed result from ToString, so callers should compare numeric values rather
        /// than names. Enum.Parse accepts either name.
        /// </summary>
        IECTypeSurveyStart = 20021,
        /// <summary>
        /// Request has the same value as Start, so a range check from Start to End includes it.
        /// </summary>
        IECTypeSurveyRequest = 20021,
        /// <summary>
        /// Station is 20022. GroupN equals 20022 + N, so Group1 is 20023 and Group16 is 20038.
        /// </summary>
        IECTypeSurveyStation = 20022,
        IECTypeSurveyGroup1 = 20023,
        IECTypeSurveyGroup2 = 20024,
        IECTypeSurveyGroup3 = 20025,
        IECTypeSurveyGroup4 = 20026,
        IECTypeSurveyGroup5 = 20027,
        IECTypeSurveyGroup6 = 20028,
        IECTypeSurveyGroup7 = 20029,
        IECTypeSurveyGroup8 = 20030,
        IECTypeSurveyGroup9 = 20031,
        IECTypeSurveyGroup10 = 20032,
        IECTypeSurveyGroup11 = 20033,
        IECTypeSurveyGroup12 = 20034,
        IECTypeSurveyGroup13 = 20035,
        IECTypeSurveyGroup14 = 20036,
        IECTypeSurveyGroup15 = 20037,
        IECTypeSurveyGroup16 = 20038,
        /// <summary>
        /// IECTypeSurveyEnd shares 20038 with Group16, so the range Start..End is inclusive. It
        /// covers 18 values: Request, Station and the 16 groups.
        /// </summary>
        IECTypeSurveyEnd = 20038,

        /// <summary>
        /// FunctionPowerProfiles continues at 20039, straight after the survey range ends.
        /// </summary>
        FunctionPowerProfiles = 20039,

        FunctionSurveyOfCurrentData = 20040,

        FunctionComputedProtocolSpecification = 20041,

        FunctionComputedValueProtocolSpecification = 20042,

        /// <summary>
        /// AddressingKPR is 20043 and AddressingUSPD is 20044, just before MelnoroTabOscillograms
        /// at 20045.
        /// </summary>
        AddressingKPR = 20043,

        AddressingUSPD = 20044,

        /// <summary>
        /// Вкладка редактирования осциллограмм ОД
        /// </summary>
        MelnoroTabOscillograms = 20045,

        /// <summary>
        /// Правило подстановки для АльтопоПлюс
        /// </summary>
        SubstitutionRule = 21000,

        /// <summary>
        /// DeviceRS232 is 21003. The next three members are implicit: DeviceRS485 is 21004,
        /// DeviceCAN is 21005 and DeviceLAN is 21006.
        /// </summary>
        DeviceRS232 = 21003,

        /// <summary>
        /// DeviceRS485 is 21004, implicit.
        /// </summary>
        DeviceRS485,

        /// <summary>
        /// DeviceCAN is 21005, implicit.
        /// </summary>
        DeviceCAN,

        /// <summary>
        /// DeviceLAN is 21006. Inserting a member among these four would change DeviceLAN and the
        /// ones after the insertion.
        /// </summary>
        DeviceLAN,
        /// <summary>
        /// Тег, актуальный для всего VELRENIA.
        /// </summary>
        VELRENIA = 32000,

        /// <summary>
        /// SaveName is 31931, declared after VELRENIA at 32000. The VELRENIA members are not in numeric
        /// order, so every one is given an explicit value.
        /// </summary>
        SaveName = 31931,

        /// <summary>
        /// Тэг для группы объектов - прибор учета.
        /// При наличии тэга необходимо добавить в контекстное меню ПО пункт - Обмен данными.
        /// </summary>
        DataExchange = 31932,

        /// <summary>
        /// Снятие ограничения в VELRENIA утилите для нагрузук. +увеличение тегов на + 32
        /// Этот тег и тег VELRENIAMonitoredObject обеспечивают связь для обмена
        /// по одному каналу связи между УСПД и Фельдмаршалом для стандарта 2.0
        /// </summary>
        VELRENIAAllowConfigByTemplate = 31936,

        /// <summary>
        /// Главный тэг для экрана работы VELRENIA. Используется в приборах на интерфейсе MB_02Compatible.
        /// Фильтруется по родительской группе - для получения данных без ограничений (даже на уровне проекта).
        /// </summary>
        VELRENIAMain = 31933,

        /// <summary>
        /// Тег который надо вешать на группу, в которой будет доступен конфигурационный график чтения показаний.
        /// </summary>
        VELRENIACommunicationConfig = 31997,

        /// <summary>
        /// закладка  "Настройки сетей"
        /// </summary>
        VELRENIANetworkSettings = 32003,

        /// <summary>
        /// закладка "Общие настройки"
        /// </summary>
        VELRENIACommonSettings = 32008,

        /// <summary>
        /// закладка "Измерения"
        /// </summary>
        VELRENIAMeasurer = 32009,

        /// <summary>
        /// закладка "Настройки трансляции данных"
        /// </summary>
        VELRENIADataBroadcast = 32010,

        /// <summary>
        /// Журнал связи
        /// </summary>
        MDCEPCLogs = 31930,
        /// <summary>
        /// Журнал конфигурации
        /// </summary>
        VELRENIAConfig = 31996,
        /// <summary>
        /// Журнал наладки
        /// </summary>
        VELRENIAAux = 31995,
        /// <summary>
        /// Журнал Энергонаборов
        /// </summary>
        VELRENIAEnergy = 31994,
        /// <summary>
        /// Журнал профилей
        /// </summary>
        VELRENIAProfile = 31993,
        /// <summary>
        /// Журнал событий
        /// </summary>
        VELRENIAEventLogs = 31992,
        /// <summary>
        /// Журнал ПКЭ
        /// </summary>
        MDCPKE = 31991,
        /// <summary>
        /// Сеть ZigBee
        /// </summary>
        VELRENIAZigBeeNet = 31990,
        /// <summary>
        /// Сеть PLC
        /// </summary>
        MDCPLCNet = 31989,
        /// <summary>
        /// Сеть RF
        /// </summary>
        MDCRF = 31955,
        /// <summary>
        /// Сеть RCD
        /// </summary>
        VELRENIA_RCD = 31956,
        /// <summary>
        /// Уровень доступа клиента (GUEST,USER, ADMIN)
        /// </summary>
        VELRENIALevel1 = 31988,
        /// <summary>
        /// Уровень доступа клиента  (ADMIN)
        /// </summary>
        VELRENIALevel2 = 31987,
        /// <summary>
        /// Уровень доступа клиента (GUEST,USER)
        /// </summary>
        VELRENIALevel3 = 31986,
        /// <summary>
        /// MDCMB_02Compatible is 31939, which sits between VELRENIAMonitoredObject at 31940 and
        /// VELRENIANotForAdd at 31938.
        /// </summary>
        MDCMB_02Compatible = 31939,

        /// <summary>
        /// Тег который надо вешать на группу, в которой есть объекты с параметрами для запуска тестов. (режимы работы DLC_100)
        /// </summary>
        VELRENIALoadControlObject = 31937,

        /// <summary>
        /// Этот тег и тег VELRENIAAllowConfigByTemplate обеспечивают связь для обмена
        /// по одному каналу связи между УСПД и Фельдмаршалом для стандарта 2.0
        /// </summary>
        VELRENIAMonitoredObject = 31940,

        /// <summary>
        /// Конфигурации канала связи
        /// </summary>
        VELRENIACommunicationConfigChannel = 31984,

        /// <summary>
        /// Конфигурации устройства связи
        /// </summary>
        VELRENIACommunicationConfigDevice = 31983,

        /// <summary>
        /// Интерфейс PLC
        /// </summary>
        VELRENIAConfigInterfacePLC = 31982,

        /// <summary>
        /// Интерфейс RS485
        /// </summary>
        VELRENIAConfigInterfaceRS485 = 31981,

        /// <summary>
        /// Интерфейс GSM
        /// </summary>
        VELRENIAConfigInterfaceGSM = 31980,

        /// <summary>
        /// Группы измерений
        /// </summary>
        VELRENIAConfigMeasurementGroup = 31970,

        /// <summary>
        /// Интерфейс Ethernet
        /// </summary>
        VELRENIAConfigInterfaceEthernet = 31974,

        /// <summary>
        /// Интерфейс ZIGBee
        /// </summary>
        VELRENIAConfigInterfaceZigBee = 31973,

        /// <summary>
        /// ПАРОЛИ
        /// </summary>
        VELRENIAConfigAuthorization = 31972,

        /// <summary>
        /// ВРЕМЯ
        /// </summary>
        VELRENIAConfigTime = 31979,

        /// <summary>
        /// VELRENIAConfigStateRelay is 31958. It is declared before VELRENIAConfigRelay but is numerically
        /// lower.
        /// </summary>
        VELRENIAConfigStateRelay = 31958,

        /// <summary>
        /// Реле
        /// </summary>
        VELRENIAConfigRelay = 31978,

        /// <summary>
        /// измерения
        /// </summary>
        VELRENIAConfigMeasurements = 31976,

        /// <summary>
        /// Расписание тарифов
        /// </summary>
        VELRENIAConfigTariffSchedule = 31975,

        /// <summary>
        /// Расписание тарифов активное
        /// </summary>
        VELRENIAConfigTariffScheduleActive = 31947,
        /// <summary>
        /// Расписание тарифов пассивное
        /// </summary>
        VELRENIAConfigTariffSchedulePassive = 31946,

        /// <summary>
        /// Профили тарифных дней
        /// </summary>
        VELRENIAConfigTariffScheduleDays = 31943,

        /// <summary>
        /// Профили тарифных недель
        /// </summary>
        VELRENIAConfigTariffScheduleWeeks = 31944,

        /// <summary>
        /// Профили тарифных сезонов
        /// </summary>
        VELRENIAConfigTariffScheduleSeasons = 31945,

        /// <summary>
        /// Управление нагрузкой
        /// </summary>
        VELRENIAAccount = 31977,

        /// <summary>
        /// Конфигурация прозрачных каналов
        /// </summary>
        VELRENIAConfigTransparentMode = 31967,

        /// <summary>
        /// Мониторинг интерфейса LCD счетчика электрической энергии
        /// </summary>
        VELRENIAConfigLCD = 31966,

        /// <summary>
        /// графиков
        /// </summary>
        VELRENIAConfigSchedule = 31961,

        /// <summary>
        /// Параметрирование расписаний
        /// </summary>
        VELRENIAService = 31959,

        /// <summary>
        /// Состояние устройства
        /// </summary>
        VELRENIAConfigDeviceState = 31957,

        /// <summary>
        /// регистрация
        /// </summary>
        VELRENIAConfigRegisterMonitors = 31960,

        /// <summary>
        /// VELRENIAConfigFunctionUSPD is 32001, right after VELRENIA at 32000.
        /// </summary>
        VELRENIAConfigFunctionUSPD = 32001,

        /// <summary>
        /// Конфигурация устройства
        /// </summary>
        VELRENIAConfigDeviceSettings = 31985,

        /// <summary>
        /// конфигурации интерфейсов
        /// </summary>
        VELRENIAConfigInterfaces = 31998,

        /// <summary>
        /// MDCLCDAutoLoop is 31964 and MDCLCDManualLoop is 31963.
        /// </summary>
        MDCLCDAutoLoop = 31964,

        MDCLCDManualLoop = 31963,

        /// <summary>
        /// The phase loops count down: PhaseA is 31952, PhaseB is 31951 and PhaseC is 31950.
        /// </summary>
        MDCLCDManualLoopPhaseA = 31952,

        MDCLCDManualLoopPhaseB = 31951,

        MDCLCDManualLoopPhaseC = 31950,

        /// <summary>
        /// MDCLCDRequired is 31954 and MDCLCDManualDefault is 31953.
        /// </summary>
        MDCLCDRequired = 31954,

        MDCLCDManualDefault = 31953,

        /// <summary>
        /// VELRENIAConfigExport is 31949 and VELRENIAConfigReport is 31948.
        /// </summary>
        VELRENIAConfigExport = 31949,

        VELRENIAConfigReport = 31948,

        /// <summary>
        /// VELRENIAConfigForTemplate is 31942 and VELRENIAConfigSkipTemplateItem is 31941. Between them,
        /// these VELRENIA entries take most of the numbers from 31941 to 32010.
        /// </summary>
        VELRENIAConfigForTemplate = 31942,

        VELRENIAConfigSkipTemplateItem = 31941,

        /// <summary>
        /// Тег, в том случае если его надо повесить на все группы в мини ПО - Типы
        /// </summary>
        GeConfigureProperty = 30000,

        /// <summary>
        /// Видимость группы в структуре ПКНЭ
        /// </summary>
        PropertyPknewVisible = 30001,

        /// <summary>
        /// Видимость группы в структуре ПКНЭ для Администратора
        /// </summary>
        PropertyPknewVisibleAdmin = 30004,
        /// <summary>
        /// На устройства, способные показывать текущие показания на ЖКИ без запуска программы 
        /// (отображение меню для этих устройств зависит от наличия/отсутствия данного тэга)
        /// </summary>
        MeteringInterpretationIndication = 30500,

        /// <summary>
        /// На что по умолчанию надо вешать при добавлении в ПО
        /// </summary>
        MeteringInterpretationConsumption = 30501,

        /// <summary>
        /// Признак интегрального измерения (тег вешается на группу, куда парсится ответ на запрос по тегу DateTimeBeginEnd)
        /// </summary>
        MeteringTypeIntegral = 30510,

        /// <summary>
        /// Признак аналогового интервального значения (тег вешается на группу, куда парсится ответ на запрос за интервал напр. U, I, P...)
        /// </summary>
        MeteringIntervalTypeAnalog = 30511,

        /// <summary>
        /// Признак Интервального измерения 1 типа - значение на дату (тег вешается на группу, куда парсится ответ на запрос напр. Tarif, Energy и т.д.)
        /// </summary>
        MeteringIntervalTypeMoment = 30521,

        /// <summary>
        /// Бетта. Признак Интервального измерения 1 типа - значение на дату (тег вешается на группу, куда парсится ответ на запрос напр. Tarif, Energy и т.д.)
        /// Тоже что и 30521
        /// </summary>
        MeteringTypeProfile = 30520,

        /// <summary>
        /// Признак Интервального измерения 2 типа - значение за интервал (тег вешается на группу, куда парсится ответ на запрос напр. DateTimeBeginEnd)
        /// </summary>
        MeteringTypeProfile1 = 30522,

        /// <summary>
        /// Данный тег можно вешать на групповы и групповые объекты, которые должны исключатся из рекурсивного импорта ОС
        /// </summary>
        ForRecursiveImport = 30766,

        /// <summary>
        /// Данный тег можно вешать на групповы и групповые объекты, которые должны исключатся из рекурсивного импорта ОС
        /// </summary>
        ForImport = 30767,

        /// <summary>
        /// Данный тег на объектах говорит, что они не долны попадать в выпадающий список при добавлении объектов конфигурации
        /// (в основном это like-ы на объектах со списками типов объектов как категорий и значений категорий)
        /// </summary>
        VELRENIANotForAdd = 31938,

        /// <summary>
        /// GraphicObject is 30002, between PropertyPknewVisible at 30001 and UserCommand at 30003.
        /// </summary>
        GraphicObject = 30002,
        
        /// <summary>
        /// TypeCategory is 23002 and ValueCategory is 23003.
        /// </summary>
        TypeCategory = 23002,

        ValueCategory = 23003,

        /// <summary>
        /// SwiftObject is 31001.
        /// </summary>
        SwiftObject = 31001,

        /// <summary>
        /// UserCommand is 30003.
        /// </summary>
        UserCommand = 30003,

		/// <summary>
		/// Object rules of the address-space logic (RightLogic): a definition with Obj_NoDelete
		/// cannot be removed, Obj_AvalabilityMultiple may stand several times under one parent, and
		/// the Obj_Init* tags say how a new object is numbered.
		/// </summary>
		Obj_NoDelete = 32240,
		Obj_AvalabilityMultiple = 32241,
		Obj_InitNumberUsed = 32242,
		Obj_InitIndex = 32243,
		Obj_InitNumber = 32244,
		/// <summary>
		/// Members the code uses that the list lacked. Their codes start at 32100, clear of the codes above,
		/// and are the ids the shipped dictionary (dictionary/MelnoroDic.sql) gives them.
		/// </summary>
		Address = 32100,
		AddressingTableConfig = 32101,
		AddressingTables = 32102,
		AFTerminal_DISK_INFO = 32103,
		Agent = 32104,
		AgentAsNewInDevice = 32105,
		AgentServesTemplateConfig = 32106,
		All = 32107,
		ALL_PHASE_TAG = 32108,
		AllTag = 32109,
		APPLY_SETTINGS = 32110,
		Available = 32111,
		CanMeterChannel = 32112,
		ChannelAccounting = 32113,
		ChannelGroupReference = 32114,
		ChannelOnlyActive = 32115,
		ChannelReference = 32116,
		Collection = 32117,
		CommonCfg = 32118,
		CommunicationModes = 32119,
		CONFIG_IEC61850 = 32120,
		CONFIG_MEASURER = 32121,
		ConfigCommonInformationView = 32122,
		ConfigHotStandbyView = 32123,
		ConfigurationTab = 32124,
		ControllerHasMultiplyExemplars = 32125,
		CORRTIM = 32126,
		cot_Establish = 32127,
		CurrentDataTab = 32129,
		DataBroadcastMain = 32130,
		DECC_PASSW_HEX_PARAM = 32131,
		DECC_TYPE_STATION = 32132,
		Default = 32133,
		DefaultBase = 32134,
		deltaN = 32135,
		DevCfg_CommunicationConfigVM_Function = 32136,
		Device = 32137,
		DEVICE_IU = 32138,
		DI_TYPE_SURVEY = 32139,
		DifJk = 32140,
		DisableCreateInSchema = 32141,
		Empty = 32142,
		File37 = 32144,
		GridMetering = 32146,
		GridProfile = 32147,
		HelpGroup = 32148,
		I_Cef_a = 32149,
		I_PHASE_CURRENT_TAG = 32150,
		ID_None = 32152,
		IEC104_FM_STAT = 32153,
		IecDevice = 32154,
		II_PHASE_CURRENT_TAG = 32155,
		III_PHASE_CURRENT_TAG = 32156,
		InOutPut = 32157,
		IS_ABSOLUTE_METER = 32158,
		IS_NAME_ENTIRE = 32159,
		IsScriptedType = 32160,
		IUAnalogInputProfile = 32161,
		IUDiscreteInputProfile = 32162,
		kp_atribute_struct_reserve = 32163,
		LAN = 32164,
		LEC_SUP = 32165,
		MainTab = 32167,
		mboAdapter_CP_EnergyProfile = 32168,
		mboAdapter_CP_XIP = 32169,
		mbR_Job_CP = 32170,
		MeterAccountingConfig = 32171,
		MP2 = 32172,
		MultiRef = 32173,
		NoCloneOnPaste = 32174,
		None = 32175,
		NotUniqueBranch = 32176,
		NULL = 32177,
		Only_CE = 32178,
		Only_USPD = 32179,
		OnlyPrimaryHide = 32180,
		OPCAccessRightsMask = 32181,
		OptimizeParam = 32182,
		PageMain = 32184,
		POLL_ANALYS = 32185,
		POLL_COMPAT = 32186,
		POLL_FFORM = 32187,
		POLL_FGISTB = 32188,
		POLL_FGISTI = 32189,
		POLL_FGISTID = 32190,
		POLL_FGISTIF3 = 32191,
		POLL_FGISTIM = 32192,
		POLL_IFACTOR = 32193,
		POLL_IND = 32194,
		POLL_RANGE = 32195,
		POLL_SIGTYPE = 32196,
		POLL_T = 32197,
		POLL_TF1 = 32198,
		POLL_TF2 = 32199,
		POLL_TF3 = 32200,
		POLL_TI = 32201,
		POLL_TIM = 32202,
		POLL_TIT = 32203,
		ProfileMeas = 32204,
		PropertiesTag = 32205,
		Pu = 32206,
		Q_IND_Alarm = 32207,
		RSMeterChannel = 32211,
		Setup = 32213,
		SubblocId = 32214,
		T_SHIU = 32215,
		T_Surv_CriticalData = 32216,
		T_Surv_Generation = 32217,
		T_Surv_SetsBin = 32218,
		Task_ConnectReserve = 32219,
		TCP__INVALID_TCP_CODE = 32220,
		Template = 32221,
		TemplateWithName = 32222,
		Time = 32223,
		TransparentModeConfig = 32224,
		TrpFndAccountingConfig = 32225,
		TrpFndCEEMetering = 32226,
		// the IEC read takes every tag from TSurvey104SetCommonData to TSurvey104SetValueCommonData (ConfigReaderWriter.GetTypeSurveyTags),
		// and a property it reads is eligible by its poll tag among them (POLL_IND..POLL_TI): the two bound the poll tags
		TSurvey104SetCommonData = 32183,
		TSurvey104SetValueCommonData = 32208,
		Undefined = 32229,
		UnitInput = 32230,
		Unknown = 32231,
		UPRG_DEV_STAT = 32232,
		UserConfigs = 32233,
		UTC_COMMON_VIEW = 32234,
		Work = 32235,
		Works = 32236,
		/// <summary> Одно устройство для учета (счетчик, связанный с устройством, не заводит отдельный объект) </summary>
		ONE_DEVICE_FOR_ACCOUNTING = 32300,
		/// <summary> Поддерживаемые интерфейсы устройства (шаблон): SCADA MD, последовательный, SCADA, TCP </summary>
		SUPPORTED_INTERFACE_SCADA_MD = 32301,
		SUPPORTED_INTERFACE_SERIAL = 32302,
		SUPPORTED_INTERFACE_SCADA = 32303,
		SUPPORTED_INTERFACE_TCP = 32304,
		/// <summary> Устройство поддерживает телемеханику (второй признак рядом с FunctionTM; код из свободного диапазона) </summary>
		GalaktikaUseTM = 32305,
		/// <summary> Журналы УСПД и ПКЭ (страница JournalsViewModel; код из свободного диапазона) </summary>
		UserJournal = 32306,
   }

}
