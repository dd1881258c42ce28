using System.ComponentModel;

namespace Grid
{
    // Константы для типа объекта
    public enum ObjectConsts : int
    {
        // Модификаторы для ObjTypeChange
        /// <summary>
        /// Для ObjTypeChange будет считаться, что под тип объекта указанного родителя подходят объекты любого типа
        /// </summary>
        All = -100,

        #region Общее группы объектов, которых не должно быть в архиве объектов
        /// <summary>
        /// Корень метапространства и архива событий. Не должен храниться в архиве.
        /// </summary>
        SunriseRoot = -2,
        
        /// <summary>
        /// Не определённый тип объекта
        /// Используется для дерева событий/тревог...
        /// </summary>
        Unknown = -1,
        #endregion

        #region Корневые группы объектов (см. DB.Initialize)
        /// <summary>
        /// Группа "Физика"
        /// </summary>
        PhysicRoot = 0,

        /// <summary>
        /// Группа "Логика"
        /// </summary>
        LogicRoot = 1,

        /// <summary>
        /// Группа "Шаблоны"
        /// </summary>
        TemplateRoot = 2,

        /// <summary>
        /// Группа "Проект"
        /// </summary>
        ProjectRoot = 3,

        /// <summary>
        /// Тарифные календари
        /// </summary>
        TariffCalendarsRoot = 4,

        /// <summary>
        /// Показания на мониторах
        /// </summary>
        ConfigsDisplayRoot = 5,

        /// <summary>
        /// Доменные модели
        /// </summary>
        DomainModelRoot = 6,

        /// <summary>
        /// Точки ввода измерений
        /// </summary>
        MeasuresRoot = 7,

        /// <summary>
        /// Интерфейсные территории
        /// </summary>
        EnergyRoot = 8,

        /// <summary>
        /// Асу коммерческого учета
        /// </summary>
        CommunicationRoot = 9,

        /// <summary>
        /// Администрирование
        /// </summary>
        AdministrateRoot = 10,

        /// <summary>
        /// Терминальные устройства
        /// </summary>
        DirectControllers = 13,

        /// <summary>
        /// Группа "Конфигурации"
        /// </summary>
        SunriseConfigurations = 14,

        /// <summary>
        /// Групповое расписание реле
        /// </summary>
        YearRelayScheduleRoot = 15,

        /// <summary>
        /// Параметры системы
        /// </summary>
        SystemParametersRoot = 28,

        /// <summary>
        /// Параметры синхронизации по времени
        /// </summary>
        TimeSyncParamsGroup = 29,

        /// <summary>
        /// Параметры опроса
        /// </summary>
        QueryParamsGroup = 30,

        /// <summary>
        /// Parameters of the accounting system, placed after the time-sync group (29) and the query
        /// group (30) in the root range, which leaves 11 and 12 and 16 through 27 unused by root
        /// groups.
        /// </summary>
        AccountingSystemParams = 31,

        /// <summary>
        /// Объект конфигурации KCM
        /// </summary>
        ServerKCM = 470,

        /// <summary>
        /// Библиотека расписаний
        /// </summary>
        SchedulesGroup = 501000,

        /// <summary>
        /// Расписание для создания реле
        /// </summary>
        ScheduleRelay = 501001,

        /// <summary>
        /// Расписание для создания тарифного расписания
        /// </summary>
        ScheduleTariff = 501002,

        /// <summary>
        /// Библиотека шаблонов устройств
        /// </summary>
        DeviceTemplatesGroup = 502000,

        /// <summary>
        /// Шаблон устройства
        /// </summary>
        DeviceTemplate = 502001,

        #endregion

        #region Общее проект (600 000)
        /// <summary>
        /// Группа
        /// </summary>
        Group = 600033,

        /// <summary>
        /// Проект схемы
        /// </summary>
        Scheme = 600000,

        /// <summary>
        /// Проект графики
        /// </summary>
        Project = 600001,

        /// <summary>
        /// Состояние схемы
        /// </summary>
        GraphicStage = 600002,
        #endregion

        #region Графика проекта (600 000)
        /// <summary>
        /// Pусурс
        /// </summary>
        Resourse = 600004,

        /// <summary>
        /// Loss calculation object of the project graphics. Its value sits in the 6000xx block
        /// alongside the drawing elements.
        /// </summary>
        CalcLosses = 600016,

        /// <summary>
        /// Элемент графика - окружность
        /// </summary>
        GraphicCircle = 600017,

        /// <summary>
        /// Элемент графика - прямоугольник
        /// </summary>
        GraphicRectangle = 600018,

        /// <summary>
        /// Инвестпроект ТП
        /// </summary>
        GraphicTP = 600020,

        /// <summary>
        /// Инвестпроект ЛЭП
        /// </summary>
        GraphicLine = 600021,

        /// <summary>
        /// Фидер подстанции
        /// </summary>
        GraphicFeeder = 600022,

        /// <summary>
        /// Потребитель без линии
        /// </summary>
        GraphicConsumer = 600023,

        /// <summary>
        /// Точка учета НН потребителя
        /// </summary>
        GraphicAccPoint = 600024,

        /// <summary>
        /// Settlement element on the project graphics. It is paired with GraphicStreet as 600025
        /// and 600026, and both are distinct from ASSettlement and ASStreet in the 601xxx block.
        /// </summary>
        GraphicSettlement = 600025,

        /// <summary>
        /// Street element on the project graphics. Codes with the same name in the sales address
        /// hierarchy use the separate 601xxx block, so the two are never interchangeable.
        /// </summary>
        GraphicStreet = 600026,

        /// <summary>
        /// Ячейка распределительного устройства
        /// </summary>
        GraphicCell = 600036,

        /// <summary>
        /// Readings of a graphic accounting point. Keep it separate from GraphicAccPoint (600024),
        /// which is the point itself.
        /// </summary>
        GraphicAccPointValues = 600039,

        /// <summary>
        /// Инвестпроект ТМ ТП (тр-тор мощности)
        /// </summary>
        GraphicTMTN = 600040,

        /// <summary>
        /// Точка учета на инвестпроекте
        /// </summary>
        GraphicTMPoint = 600041,

        /// <summary>
        /// Типоконтейнер
        /// </summary>
        GraphicStdContainer = 600042,
        
        /// <summary>
        /// Типокоммутатор - Высоковольтный или низковольтный блок готовой комплектной ТП
        /// </summary>
        GraphicTMSwitch = 600043,
        
        /// <summary>
        /// Standard line element of the project graphics. It follows GraphicTMSwitch (600043) in
        /// the same block.
        /// </summary>
        GraphicStdLine = 600044,
        
        /// <summary>
        /// Balance values for an accounting point, a code next to GraphicAccPointValues (600039)
        /// but distinct from it.
        /// </summary>
        GraphicBalanseAccPointValues = 600045,
        #endregion

        #region Доменные модели
        /// <summary>
        /// Стадия проекта
        /// </summary>
        DmStage = 600019,
        
        /// <summary>
        /// Трансформаторные подстанции
        /// </summary>
        DmTP = 600027,
        
        /// <summary>
        /// Фидер
        /// </summary>
        DmFeeder = 600028,
        
        /// <summary>
        /// Линии электропередач
        /// </summary>
        DmLine = 600029,
        
        /// <summary>
        /// ТУ ВН потребителя у родителя аналог I41
        /// </summary>
        DmAccPoint = 600030,
        
        /// <summary>
        /// ТУ НН потребителя graphic acc 0.4kV
        /// </summary>
        Acc04kV = 600032,
        
        /// <summary>
        /// Точки присоединения
        /// </summary>
        DmPointConnection = 600035,
        
        /// <summary>
        /// Ячейка
        /// </summary>
        DmCell = 600037,

        /// <summary>
        /// Индивидуальный инвестпроект
        /// </summary>
        DmGroup = 1100005,
        #endregion

        #region ЭнергоРЭС
        /// <summary>
        /// Филиал
        /// </summary>
        ESRegion = 1100000,

        /// <summary>
        /// Район
        /// </summary>
        ESArea = 1100001,

        /// <summary>
        /// Участок
        /// </summary>
        ESCenter = 1100002,

        /// <summary>
        /// Энергофидеры
        /// </summary>
        ESFeeder = 1100003,

        /// <summary>
        /// Трансформаторные подстанции
        /// </summary>
        ESTP = 1100004,

        /// <summary>
        /// Balance group of the energy district. Its code follows DmGroup (1100005) inside the same
        /// 11000xx block, although DmGroup sits in the domain models region.
        /// </summary>
        ESBalanceGroup = 1100006,

        /// <summary>
        /// Plus side of a balance group, used together with ESBalanceMinus under ESBalanceGroup.
        /// </summary>
        ESBalancePlus = 1100007,

        /// <summary>
        /// Minus side of a balance group, the counterpart of ESBalancePlus.
        /// </summary>
        ESBalanceMinus = 1100008,
        #endregion

        #region Энергосбыт
        /// <summary>
        /// Регион
        /// </summary>
        [Description("Регион")]
        ASDistrict = 601000,

        /// <summary>
        /// Область
        /// </summary>
        [Description("Область")]
        ASArea = 601001,

        /// <summary>
        /// Район
        /// </summary>
        [Description("Район")]
        ASRegion = 601002,

        /// <summary>
        /// Населенный пункт
        /// </summary>
        [Description("Населенный пункт")]
        ASSettlement = 601003,

        /// <summary>
        /// Улица
        /// </summary>
        [Description("Улица")]
        ASStreet = 601004,

        /// <summary>
        /// Здание
        /// </summary>
        [Description("Здание")]
        ASBuilding = 601005,

        /// <summary>
        /// Квартира
        /// </summary>
        [Description("Квартира")]
        ASFlat = 601006,

        /// <summary>
        /// Declared in the sales region with a five-digit code, so it lies outside the 601xxx and
        /// 602xxx ranges used by its neighbours.
        /// </summary>
        Podstanovka = 30870,

        /// <summary>
        /// Subscriber object. Its own value is 602000, and the comment "Абонент" belongs to the
        /// next member, SubscriberContract (602001).
        /// </summary>
        Subscriber = 602000,

        /// <summary>
        /// Абонент
        /// </summary>
        SubscriberContract = 602001,
        #endregion

        #region измеренчики
        /// <summary>
        /// Measurement region with a five-digit code, outside the 6000xx values of the other
        /// measures members.
        /// </summary>
        MeasuresRegionER = 70027,

        /// <summary>
        /// Точка ввода измерений
        /// </summary>
        MeasuresGroup = 600033,
        
        /// <summary>
        /// Группа измерений
        /// </summary>
        MeasuresRegion = 600034,
        
        /// <summary>
        /// Входное измерение
        /// </summary>
        MeasuresPointER = 70008,
        #endregion

        #region OPC серверы и объекты терминальных устройств
        /// <summary>
        /// Подключение напрямую через СОМ
        /// </summary>
        ConnectDirectCOM = 1050001,

        /// <summary>
        /// Подключение ТСР/ИП
        /// </summary>
        ConnectDirectTcpIp = 1050002,

        /// <summary>
        /// Подключение через МБ02
        /// </summary>
        ConnectMb02 = 1050009,

        /// <summary>
        /// Объект конфигурации PknOpcServer
        /// </summary>
        PknOpcServerSettings = 1350000,

        /// <summary>
        /// Целевой конечный OPC сервер – объект PknOutsideDevices
        /// </summary>
        PknOutsideDevices = 1040101,

        /// <summary>
        /// КО - МИР-МК-01
        /// </summary>
        ValneviaMK01 = 1040001,

        /// <summary>
        /// КО - МИР -С-01 
        /// </summary>
        ValneviaC01 = 1040002,

        /// <summary>
        /// КО - Мир С-03
        /// </summary>
        ValneviaC03 = 1040003,

        /// <summary>
        /// КО - МИР-С-04
        /// </summary>
        ValneviaC04 = 1040004,

        /// <summary>
        /// КО - МИР-С-05
        /// </summary>
        ValneviaC05 = 1040005,

        /// <summary>
        /// КО - МИР-С-07 
        /// </summary>
        ValneviaC07 = 1040007,

        /// <summary>
        /// КО - МИР-МБ-02
        /// </summary>
        ValneviaMb02 = 500311,

        /// <summary>
        /// КО - МИР.М.СКАН
        /// </summary>
        ValneviaMobileScanner = 1040008,

        /// <summary>
        /// КО - СЭТ-4ТМ.03МC
        /// </summary>
        Mercury230 = 1040023,

        /// <summary>
        /// КО - СЭТ-3ТМ.03МВС 
        /// </summary>
        Mercury233 = 1040024,

        /// <summary>
        /// КО - СЭТ-4ТМ.03 
        /// </summary>
        SET_4TM_03 = 1040009,

        /// <summary>
        /// КО - МИР.С.Скан.TCP
        /// </summary>
        VALNEVIA_C_TCP_Scanner = 1040025,

        /// <summary>
        /// КО - МИР-МК-01-Agent
        /// </summary>
        ValneviaMK01Agent = 1041001,

        /// <summary>
        /// КО - МИР-С-01-Agent
        /// </summary>
        ValneviaC01Agent = 1041002,

        /// <summary>
        /// КО - Мир С-03-Agent
        /// </summary>
        ValneviaC03Agent = 1041003,

        /// <summary>
        /// КО - МИР-С-04-Agent 
        /// </summary>
        ValneviaC04Agent = 1041004,

        /// <summary>
        /// КО - МИР-С-05-Agent
        /// </summary>
        ValneviaC05Agent = 1041005,

        /// <summary>
        /// КО - МИР-С-07 Agent
        /// </summary>
        ValneviaC07Agent = 1041007,

        /// <summary>
        /// МИР-МБ-02  - Agent
        /// </summary>
        ValneviaMb02Agent = 500312,

        /// <summary>
        /// КО - МИР.М.СКАН-Agent
        /// </summary>
        ValneviaMobileScannerAgent = 1041008,

        /// <summary>
        /// КО - СЭТ-4ТМ.03МC-Agent
        /// </summary>
        Mercury230Agent = 1041023,

        /// <summary>
        /// КО - СЭТ-3ТМ.03МВС-Agent
        /// </summary>
        Mercury233Agent = 1041024,

        /// <summary>
        /// КО - СЭТ-4ТМ.03 - Agent
        /// </summary>
        SET_4TM_03Agent = 1041009,

        /// <summary>
        /// КО - МИР.С.Скан.TCP - Agent
        /// </summary>
        VALNEVIA_C_TCP_ScannerAgent = 1041025,

        OutsideDevices = 2000001,

        VELRENIAOutsideDevices = 500015,

        VELRENIAConfig = 500163,

        CommunicationConfig = 500068,
        #endregion

        #region Родительские связи
        /// <summary>
        /// Родительская.
        /// </summary>
        LinkParent = 1000010,

        /// <summary>
        /// Собственник.
        /// </summary>
        LinkOwner = 1000011,

        /// <summary>
        /// Тегированная.
        /// </summary>
        LinkTag = 1000012,

        /// <summary>
        /// Дополнительная.
        /// </summary>
        LinkCompanion = 1000013,

        /// <summary>
        /// Связь с источником данных.
        /// </summary>
        LinkDataSource = 1000014,

        /// <summary>
        /// На шаблон.
        /// </summary>
        LinkTemplate = 1000015,

        /// <summary>
        /// Debug code declared among the link kinds. Its value of 30100 is not in the 10000xx link
        /// range.
        /// </summary>
        Debug = 30100,
        #endregion

        #region События

        /// <summary>
        /// Начало диапазона событий
        /// </summary>
        EventStartId = 1300000,

        /// <summary>
        /// Событие синхронизации по времени
        /// </summary>
        EventTimeSync = 1300016,
        #endregion

        #region VELRENIA
        /// <summary>
        /// VELRENIA root object. VELRENIA codes share the 500xxx block with the journals and with the
        /// VALNEVIA MB-02 codes.
        /// </summary>
        VELRENIARoot = 500014,

        /// <summary>
        /// VELRENIA server object. Its code starts the 500xxx block.
        /// </summary>
        VELRENIAServerObjectID = 500000,

        /// <summary>
        /// Порт СПОДЭС TCP/IP 
        /// </summary>
        VELRENIATcpServerChan = 500306,
        #endregion

        #region МИР

        /// <summary>
        /// Группа Контроллер (старые объекты, должны полностью удовлетворять правилам проектирования на Интерфейсы\Grid)
        /// </summary>
        MelnoroServer = 500,

        /// <summary>
        /// Группа Контроллер
        /// </summary>
        MelnoroRoot = 200000,
        /// <summary>
        /// Connection kinds of the controller group: direct, OPC3 and OPC5.
        /// </summary>
        MelnoroDirectConnect = 200017,
        MelnoroOpc3Connect = 200018,
        MelnoroOpc5Connect = 200472,
        /// <summary>
        /// The IEC 60870-5 channel of the shipped dictionary: controllers with an IEC agent, exchanged with directly as on MelnoroDirectConnect.
        /// </summary>
        MelnoroIecConnect = 239850,

        /// <summary>
        /// Модуль GSM
        /// </summary>
        MelnoroGSMModule = 200474,

        /// <summary>
        /// SIM-карта 1
        /// </summary>
        MelnoroSIM1 = 200475,

        /// <summary>
        /// SIM-карта 2
        /// </summary>
        MelnoroSIM2 = 200476,

        /// <summary>
        /// Соединение 1
        /// </summary>
        MelnoroGSMServer = 200492,

        /// <summary>
        /// Соединение 2
        /// </summary>
        MelnoroGSMClient1 = 200493,

        /// <summary>
        /// Соединение 3
        /// </summary>
        MelnoroGSMClient2 = 200494,

        /// <summary>
        /// Соединение 4
        /// </summary>
        MelnoroGSMClient3 = 200495,

        /// <summary>
        /// Соединение 5
        /// </summary>
        MelnoroGSMClient4 = 200496,

        /// <summary>
        /// Параметры маршрутизации
        /// </summary>
        MelnoroRoutingParameters = 200497,

        /// <summary>
        /// Прозрачный канал 1
        /// </summary>
        MelnoroTransparentMode1 = 200498,

        /// <summary>
        /// Прозрачный канал 2
        /// </summary>
        MelnoroTransparentMode2 = 200499,
        /// <summary>
        /// Templates and controller models in the 200xxx range. Each model usually comes with
        /// DIRECT, OPC and Agent template codes.
        /// </summary>
        MelnoroTemplates = 200032,
        MelnoroControllerKPR = 200451,
        MelnoroControllerMP04_DIRECT = 200161,
        MelnoroControllerMP04 = 200020,
        MelnoroControllerMP04_Agent = 200023,
        MelnoroControllerCP201 = 200101,
        MelnoroControllerCP202 = 200102,
        MelnoroControllerCP203 = 200103,
        MelnoroControllerUSPD = 200123,
        MelnoroTemplateRAY_USPD_DIRECT = 200407,
        MelnoroTemplateRAY_USPD_OPC = 200406,
        MelnoroTemplateRAY_USPD_Agent = 200412,
        MelnoroTemplateKPR_DIRECT = 200449,
        MelnoroTemplateKPR_Agent = 200450,
        MelnoroTemplateKPR01M_DIRECT = 200486,
        MelnoroControllerKPR01M = 200487,
        MelnoroTemplateKPR01M_Agent = 200488,

        /// <summary>
        /// Конфигурация ИВК
        /// </summary>
        MelnoroDeviceKPR01 = 210101,

        /// <summary>
        /// Модуль телеизмерения (аналоговые)
        /// </summary>
        MelnoroModuleTIT = 200025,

        /// <summary>
        /// Модуль телесигнализации  
        /// </summary>
        MelnoroModuleTS = 200026,

        /// <summary>
        /// Модуль телеуправления  
        /// </summary>
        MelnoroModuleTU = 200027,

        /// <summary>
        /// Модуль важных сигналов
        /// </summary>
        MelnoroModuleUSO = 200028,

        /// <summary>
        /// Встроенный модуль ТС КП Райдер 
        /// </summary>
        MelnoroBuiltInKPRTS = 200715,

        /// <summary>
        /// Встроенный модуль ТС МП-04
        /// </summary>
        MelnoroBuiltInMP04DTS = 200716,

        /// <summary>
        /// Встроенный модуль ТС КПР-01м  
        /// </summary>
        MelnoroBuiltInKPRDTS = 200717,
        /// <summary>
        /// Built-in TS modules of the CP2 and USPD controllers. Their codes lie outside 200715
        /// through 200717, where the other built-in TS modules are placed.
        /// </summary>
        MelnoroBuiltInCP2TS = 200081,
        MelnoroBuiltInUSPDTSCTS = 200258,
        MelnoroBuiltInUSPDTS = 200127,
        /// <summary>
        /// OPC template of the MP02 controller.
        /// </summary>
        MelnoroOpcMP02Template = 200042,
        /// <summary>
        /// Accounting object of the controller.
        /// </summary>
        MelnoroAccounting = 200358,
        /// <summary>
        /// Data dictionary of the IU.
        /// </summary>
        MelnoroDictionaryDataIU = 200941,
        /// <summary>
        /// Period groups and journals under their older codes. New objects use MelnoroPeriodsGroups
        /// and MelnoroPeriodsJournals (200781, 200782) instead.
        /// </summary>
        ObsoleteMelnoroPeriodsGroups = 200440,
        ObsoleteMelnoroPeriodsJournals = 200441,

        /// <summary>
        /// Current codes for period groups and journals, which replace the Obsolete members above.
        /// </summary>
        MelnoroPeriodsGroups = 200781,
        MelnoroPeriodsJournals = 200782,
        /// <summary>
        /// Shares the value 200443 with MelnoroOutputDTU. A lookup by value cannot tell the two
        /// apart, and Enum.GetName returns only one of the names.
        /// </summary>
        MelnoroDTUIU = 200443,
        /// <summary>
        /// Telemetry meter of the controller.
        /// </summary>
        MelnoroMeterTI = 200444,
        /// <summary>
        /// SOEV control object.
        /// </summary>
        MelnoroControlSOEV = 200446,
        /// <summary>
        /// Healthy reserve object.
        /// </summary>
        MelnoroHealthyReserve = 200556,
        /// <summary>
        /// Objects for STARTDT, the connected meter and the power supply.
        /// </summary>
        MelnoroSTARTDT = 200365,
        MelnoroConnectedPU = 200364,
        MelnoroPowerSupply = 200317,
        /// <summary>
        /// Active hot-reserve indicators, one for each of the two KP units.
        /// </summary>
        MelnoroHotReserveActiveKP1 = 200447,
        MelnoroHotReserveActiveKP2 = 200448,
        /// <summary>
        /// LAN ports for each controller model. The CP20x port values 200203 through 200205 are
        /// shared with LAN_1_1 through LAN_1_3, and the MP04 values 210501 through 210503 are
        /// shared with LAN_1 through LAN_3.
        /// </summary>
        MelnoroLAN1_CP201 = 200203,
        MelnoroLAN1_CP202 = 200204,
        MelnoroLAN1_CP203 = 200205,
        MelnoroLAN1_USPD = 200206,
        MelnoroLAN1_MP04 = 210501,
        MelnoroLAN2_MP04 = 210502,
        MelnoroLAN3_MP04 = 210503,
        MelnoroLAN1_KPR01 = 200452,
        MelnoroLAN2_KPR01 = 200453,
        MelnoroLAN1_RAY_USPD = 200413,
        MelnoroLAN2_RAY_USPD = 200414,
        MelnoroLAN3_RAY_USPD = 200415,
        MelnoroLAN4_RAY_USPD = 200416,

        /// <summary>
        /// IP-адрес контроллера
        /// </summary>
        MelnoroIPAddress = 210500,
        /// <summary>
        /// Tables for addressing measurements and for addressing retransmitted measurements.
        /// </summary>
        MelnoroAddressingTable = 200507,
        MelnoroMeasurementAddressing = 200508,
        MelnoroRetransmissionMeasurementAddressing = 200509,
        /// <summary>
        /// Hot reserve group of the controller.
        /// </summary>
        MelnoroHotReserve = 200208,

        /// <summary>
        /// Информация о контроллере
        /// </summary>
        MelnoroReserveControllerMainInfo = 200776,

        /// <summary>
        /// Конфигурация горячего резерва
        /// </summary>
        MelnoroHotReserveMainConfigFirst = 200779,
        /// <summary>
        /// Second main configuration of the hot reserve, paired with
        /// MelnoroHotReserveMainConfigFirst.
        /// </summary>
        MelnoroHotReserveMainConfigSecond = 200780,
        /// <summary>
        /// Oscillography configuration. The oscillogram and envelope settings (200763, 200764)
        /// belong to it.
        /// </summary>
        MelnoroOscillographyConfiguration = 200759,

        /// <summary>
        /// Сигналограмма
        /// </summary>
        MelnoroOscillogrammConfiguration = 200763,

        /// <summary>
        /// Огибающая
        /// </summary>
        MelnoroEnvelopeConfiguration = 200764,

        /// <summary>
        /// Конфигурационная запись учета электроэнергии КП01
        /// </summary>
        MelnoroAccountingElectricityConfigKPR01 = 200769,

        /// <summary>
        /// Конфигурация объектной модели
        /// </summary>
        MelnoroObjectModelConfig = 200770,
        /// <summary>
        /// Control centre objects for MP/CP/USPD and for KPR.
        /// </summary>
        MelnoroCenterMP_CP_USPD = 200147,
        MelnoroCenterKPR = 200425,
        /// <summary>
        /// Task parameter groups for IU and for accounting.
        /// </summary>
        MelnoroParametersOfTaskIUGroup = 200895,
        MelnoroParametersOfTaskAccountingGroup = 200896,
        /// <summary>
        /// Each I/O block is marked by a _Start code equal to its first member and an _End code
        /// equal to its last member, and both bounds are inclusive. For example, the common KP
        /// block runs from 200783 to 200789, which is 7 codes.
        /// </summary>
        MelnoroIOCommonKP_Start = 200783,
        MelnoroRequestSettingsIVK = 200783,
        MelnoroDiskSize = 200784,
        MelnoroFreeSpace = 200785,
        MelnoroSubstationName = 200786,
        MelnoroTemperature = 200787,
        MelnoroCurrentCommunicationChannelNumber = 200788,
        MelnoroNumberCommunicationChannelsIVK = 200789,
        MelnoroIOCommonKP_End = 200789,
        /// <summary>
        /// Hot reserve I/O block, 200790 through 200793, both bounds inclusive.
        /// </summary>
        MelnoroIOHotReserveKP_Start = 200790,
        MelnoroHotReserveCurrentMPStatus = 200790,
        MelnoroHotReservePartnerMPStatus = 200791,
        MelnoroHotReserveGeneralConditions = 200792,
        MelnoroHotReserveMalfunctionsOfMPCommunicationChannels = 200793,
        MelnoroIOHotReserveKP_End = 200793,
        /// <summary>
        /// USPD I/O block, 200794 through 200798, both bounds inclusive.
        /// </summary>
        MelnoroIOUspdKP_Start = 200794,
        MelnoroUspdVersionAndSubversionSoftware = 200794,
        MelnoroUspdVersionSoftware = 200795,
        MelnoroUspdSubversionSoftware = 200796,
        MelnoroUspdEventLogIVKE = 200797,
        MelnoroUspdMACAddress = 200798,
        MelnoroIOUspdKP_End = 200798,
        /// <summary>
        /// SOEV I/O block, 200799 through 200802, both bounds inclusive.
        /// </summary>
        MelnoroIOSoevKP_Start = 200799,
        MelnoroSoevTimeSynchronizationSource = 200799,
        MelnoroSoevAdjustmentValueMs = 200800,
        MelnoroSoevTimeUntilCorrection = 200801,
        MelnoroSoevCurrentControllerTime = 200802,
        MelnoroIOSoevKP_End = 200802,
        /// <summary>
        /// Common I/O block, 200803 through 200813. It covers the product type, the current channel
        /// and the eight channel address tables.
        /// </summary>
        MelnoroIOCommon_Start = 200803,
        MelnoroCommonCurrentChannelAddressTableIVK = 200803,
        MelnoroCommonProductType = 200804,
        MelnoroCommonCurrentChannelIVK = 200805,
        MelnoroCommonChannelAddressTableIVK1 = 200806,
        MelnoroCommonChannelAddressTableIVK2 = 200807,
        MelnoroCommonChannelAddressTableIVK3 = 200808,
        MelnoroCommonChannelAddressTableIVK4 = 200809,
        MelnoroCommonChannelAddressTableIVK5 = 200810,
        MelnoroCommonChannelAddressTableIVK6 = 200811,
        MelnoroCommonChannelAddressTableIVK7 = 200812,
        MelnoroCommonChannelAddressTableIVK8 = 200813,
        MelnoroIOCommon_End = 200813,
        /// <summary>
        /// Channel statistics, 200814 through 200893, both bounds inclusive. There are 10 codes per
        /// IVK channel, so channel n starts at 200814 + 10*(n-1); for example, IVK3 starts at
        /// 200834. Adding a channel or a field shifts this arithmetic.
        /// </summary>
        MelnoroIOChannelStatistics_Start = 200814,
        MelnoroCommonIVK1_TimeLastMessageIssued = 200814,
        MelnoroCommonIVK1_NumberMessageIssued = 200815,
        MelnoroCommonIVK1_NumberMessageIssuedHDLC = 200816,
        MelnoroCommonIVK1_NumberMessageIssuedIEC = 200817,
        MelnoroCommonIVK1_NoConnectionOnChannel = 200818,
        MelnoroCommonIVK1_CounterUniqueIssuedIOAPerChannel = 200819,
        MelnoroCommonIVK1_NameChannel = 200820,
        MelnoroCommonIVK1_StatusAndNameConnectedClient = 200821,
        MelnoroCommonIVK1_NumberMeasurementsIssued = 200822,
        MelnoroCommonIVK1_NumberChannelStatisticsParameters = 200823,
        MelnoroCommonIVK2_TimeLastMessageIssued = 200824,
        MelnoroCommonIVK2_NumberMessageIssued = 200825,
        MelnoroCommonIVK2_NumberMessageIssuedHDLC = 200826,
        MelnoroCommonIVK2_NumberMessageIssuedIEC = 200827,
        MelnoroCommonIVK2_NoConnectionOnChannel = 200828,
        MelnoroCommonIVK2_CounterUniqueIssuedIOAPerChannel = 200829,
        MelnoroCommonIVK2_NameChannel = 200830,
        MelnoroCommonIVK2_StatusAndNameConnectedClient = 200831,
        MelnoroCommonIVK2_NumberMeasurementsIssued = 200832,
        MelnoroCommonIVK2_NumberChannelStatisticsParameters = 200833,
        MelnoroCommonIVK3_TimeLastMessageIssued = 200834,
        MelnoroCommonIVK3_NumberMessageIssued = 200835,
        MelnoroCommonIVK3_NumberMessageIssuedHDLC = 200836,
        MelnoroCommonIVK3_NumberMessageIssuedIEC = 200837,
        MelnoroCommonIVK3_NoConnectionOnChannel = 200838,
        MelnoroCommonIVK3_CounterUniqueIssuedIOAPerChannel = 200839,
        MelnoroCommonIVK3_NameChannel = 200840,
        MelnoroCommonIVK3_StatusAndNameConnectedClient = 200841,
        MelnoroCommonIVK3_NumberMeasurementsIssued = 200842,
        MelnoroCommonIVK3_NumberChannelStatisticsParameters = 200843,
        MelnoroCommonIVK4_TimeLastMessageIssued = 200844,
        MelnoroCommonIVK4_NumberMessageIssued = 200845,
        MelnoroCommonIVK4_NumberMessageIssuedHDLC = 200846,
        MelnoroCommonIVK4_NumberMessageIssuedIEC = 200847,
        MelnoroCommonIVK4_NoConnectionOnChannel = 200848,
        MelnoroCommonIVK4_CounterUniqueIssuedIOAPerChannel = 200849,
        MelnoroCommonIVK4_NameChannel = 200850,
        MelnoroCommonIVK4_StatusAndNameConnectedClient = 200851,
        MelnoroCommonIVK4_NumberMeasurementsIssued = 200852,
        MelnoroCommonIVK4_NumberChannelStatisticsParameters = 200853,
        MelnoroCommonIVK5_TimeLastMessageIssued = 200854,
        MelnoroCommonIVK5_NumberMessageIssued = 200855,
        MelnoroCommonIVK5_NumberMessageIssuedHDLC = 200856,
        MelnoroCommonIVK5_NumberMessageIssuedIEC = 200857,
        MelnoroCommonIVK5_NoConnectionOnChannel = 200858,
        MelnoroCommonIVK5_CounterUniqueIssuedIOAPerChannel = 200859,
        MelnoroCommonIVK5_NameChannel = 200860,
        MelnoroCommonIVK5_StatusAndNameConnectedClient = 200861,
        MelnoroCommonIVK5_NumberMeasurementsIssued = 200862,
        MelnoroCommonIVK5_NumberChannelStatisticsParameters = 200863,
        MelnoroCommonIVK6_TimeLastMessageIssued = 200864,
        MelnoroCommonIVK6_NumberMessageIssued = 200865,
        MelnoroCommonIVK6_NumberMessageIssuedHDLC = 200866,
        MelnoroCommonIVK6_NumberMessageIssuedIEC = 200867,
        MelnoroCommonIVK6_NoConnectionOnChannel = 200868,
        MelnoroCommonIVK6_CounterUniqueIssuedIOAPerChannel = 200869,
        MelnoroCommonIVK6_NameChannel = 200870,
        MelnoroCommonIVK6_StatusAndNameConnectedClient = 200871,
        MelnoroCommonIVK6_NumberMeasurementsIssued = 200872,
        MelnoroCommonIVK6_NumberChannelStatisticsParameters = 200873,
        MelnoroCommonIVK7_TimeLastMessageIssued = 200874,
        MelnoroCommonIVK7_NumberMessageIssued = 200875,
        MelnoroCommonIVK7_NumberMessageIssuedHDLC = 200876,
        MelnoroCommonIVK7_NumberMessageIssuedIEC = 200877,
        MelnoroCommonIVK7_NoConnectionOnChannel = 200878,
        MelnoroCommonIVK7_CounterUniqueIssuedIOAPerChannel = 200879,
        MelnoroCommonIVK7_NameChannel = 200880,
        MelnoroCommonIVK7_StatusAndNameConnectedClient = 200881,
        MelnoroCommonIVK7_NumberMeasurementsIssued = 200882,
        MelnoroCommonIVK7_NumberChannelStatisticsParameters = 200883,
        MelnoroCommonIVK8_TimeLastMessageIssued = 200884,
        MelnoroCommonIVK8_NumberMessageIssued = 200885,
        MelnoroCommonIVK8_NumberMessageIssuedHDLC = 200886,
        MelnoroCommonIVK8_NumberMessageIssuedIEC = 200887,
        MelnoroCommonIVK8_NoConnectionOnChannel = 200888,
        MelnoroCommonIVK8_CounterUniqueIssuedIOAPerChannel = 200889,
        MelnoroCommonIVK8_NameChannel = 200890,
        MelnoroCommonIVK8_StatusAndNameConnectedClient = 200891,
        MelnoroCommonIVK8_NumberMeasurementsIssued = 200892,
        MelnoroCommonIVK8_NumberChannelStatisticsParameters = 200893,
        MelnoroIOChannelStatistics_End = 200893,
        /// <summary>
        /// Input measurement sets. Each set has a _Group code followed by a _Start to _End range
        /// with inclusive bounds. For example, the instant current set has group 200510 and range
        /// 200511 to 200555, which is 45 codes.
        /// </summary>
        MelnoroInputMeasurementInstantCurrent_Group = 200510,
        MelnoroInputMeasurementInstantCurrent_Start = 200511,
        MelnoroInputMeasurementInstantCurrent_End = 200555,
        MelnoroInputMeasurementCurrentDataAverage_Group = 200557,
        MelnoroInputMeasurementCurrentDataAverage_Start = 200558,
        MelnoroInputMeasurementCurrentDataAverage_End = 200591,
        MelnoroInputMeasurementProductParameters_Group = 200608,
        MelnoroInputMeasurementProductParameters_Start = 200609,
        MelnoroInputMeasurementProductParameters_End = 200616,
        MelnoroInputMeasurementProductIdentificationParameters_Group = 200617,
        MelnoroInputMeasurementProductIdentificationParameters_Start = 200618,
        MelnoroInputMeasurementProductIdentificationParameters_End = 200636,
        MelnoroInputMeasurementObjectModel_Group = 200637,
        MelnoroInputMeasurementObjectModel_Start = 200638,
        MelnoroInputMeasurementObjectModel_End = 200639,
        MelnoroInputMeasurementCommunicationStatus_Group = 200640,
        MelnoroInputMeasurementCommunicationStatus_Start = 200641,
        MelnoroInputMeasurementCommunicationStatus_End = 200664,
        MelnoroInputMeasurementCurrentDataPKE_Group = 200665,
        MelnoroInputMeasurementCurrentDataPKE_Start = 200666,
        MelnoroInputMeasurementCurrentDataPKE_End = 200701,
        MelnoroInputMeasurementHarmonicCoefficients_Group = 200702,
        MelnoroInputMeasurementHarmonicCoefficients_Start = 200703,
        MelnoroInputMeasurementHarmonicCoefficients_End = 200714,
        /// <summary>
        /// The TIT range starts at 200719, and MelnoroInputMeasurementIa takes the same value as
        /// its first element.
        /// </summary>
        MelnoroInputMeasurementTIT_Group = 200718,
        MelnoroInputMeasurementTIT_Start = 200719,
        MelnoroInputMeasurementIa = 200719,
        MelnoroInputMeasurementTIT_End = 200753,
        /// <summary>
        /// TU input measurement for MP and for KPR.
        /// </summary>
        MelnoroMPInputMeasurementTU = 210506,
        MelnoroKPRInputMeasurementTU = 200765,
        /// <summary>
        /// RS channel codes for each meter type in the 2002xx block.
        /// </summary>
        ChannelRSSet_4TM02 = 200157,
        ChannelRSPSC_TA = 200267,
        ChannelRSPSC = 200269,
        ChannelRSMercury230 = 200266,
        ChannelRSGAMA300 = 200263,
        ChannelRSEPQS = 200255,
        ChannelRSCE102 = 200264,
        ChannelRSCE = 200265,
        ChannelRSABB = 200262,
        ChannelRSA1xx0 = 200260,
        ChannelRSA1800 = 200261,
        CANChannelValnevia01_02_03 = 200168,
        /// <summary>
        /// Channels and configurations of the IU and the controller. "Chanal" is the spelling used
        /// in these member names.
        /// </summary>
        MelnoroConfIU = 200158,
        MelnoroChanalRsIu = 200159,
        MelnoroChanalHelp = 200200,
        MelnoroChanalRSKPR = 200156,
        MelnoroChanalValnevia03 = 200036,
        MelnoroChanalValnevia0102 = 200155,
        MelnoroChanalRSSet = 200268,
        MelnoroChanalLANIu = 200167,
        MelnoroChanalLANMoxa = 200239,

        /// <summary>
        /// Каналы прохождения сygналов
        /// </summary>
        MelnoroRouteCfg = 200052,
        /// <summary>
        /// Accounting configuration.
        /// </summary>
        MelnoroConfAccount = 200250,

        /// <summary>
        /// "Счетчики базы"
        /// </summary>
        MelnoroCounterBase = 200252,
        /// <summary>
        /// MelnoroCAN1 shares the value 210101 with MelnoroDeviceKPR01, so lookups by value will
        /// confuse the two.
        /// </summary>
        MelnoroCAN1 = 210101,
        MelnoroCAN2 = 210102,
        /// <summary>
        /// External devices of the controller, in the 2000xxx block.
        /// </summary>
        MelnoroOutsideDevices = 2000500,
        /// <summary>
        /// KPR object.
        /// </summary>
        MelnoroKPR = 200144,
        /// <summary>
        /// IU I/O block, 200897 through 200902, both bounds inclusive. The Reserve members hold
        /// places in the block.
        /// </summary>
        MelnoroIU_IO_Start = 200897,
        MelnoroIU_IOReserve0 = 200897,
        MelnoroIU_IOCommunicationQualityIU = 200898,
        MelnoroIU_IOReserve8 = 200899,
        MelnoroIU_IOSoftwareVersion = 200900,
        MelnoroIU_IOSerialNumber = 200901,
        MelnoroIU_IOReserve16 = 200902,
        MelnoroIU_IO_End = 200902,
        /// <summary>
        /// Reset readings for A+, A-, R+ and R-, in that fixed order. The same order is used in
        /// every energy group.
        /// </summary>
        MelnoroCEE_Energy_ResetReadingAPlus = 200502,
        MelnoroCEE_Energy_ResetReadingAMinus = 200503,
        MelnoroCEE_Energy_ResetReadingRPlus = 200504,
        MelnoroCEE_Energy_ResetReadingRMinus = 200505,
        /// <summary>
        /// CEE I/O block. Its start code is 200903, yet the first member is 200904, and the block
        /// ends at 200936. Profile 2 jumps from 200907 to 200925, which leaves a gap in the values.
        /// </summary>
        MelnoroCEE_IO_Start = 200903,
        MelnoroCEE_Energy_Profile1APlus = 200904,
        MelnoroCEE_Energy_Profile1AMinus = 200905,
        MelnoroCEE_Energy_Profile1RPlus = 200906,
        MelnoroCEE_Energy_Profile1RMinus = 200907,
        MelnoroCEE_Energy_Profile2APlus = 200925,
        MelnoroCEE_Energy_Profile2AMinus = 200926,
        MelnoroCEE_Energy_Profile2RPlus = 200927,
        MelnoroCEE_Energy_Profile2RMinus = 200928,
        MelnoroCEE_Energy_MonthAPlus = 200929,
        MelnoroCEE_Energy_MonthAMinus = 200930,
        MelnoroCEE_Energy_MonthRPlus = 200931,
        MelnoroCEE_Energy_MonthRMinus = 200932,
        MelnoroCEE_Energy_DayAPlus = 200933,
        MelnoroCEE_Energy_DayAMinus = 200934,
        MelnoroCEE_Energy_DayRPlus = 200935,
        MelnoroCEE_Energy_DayRMinus = 200936,
        MelnoroCEE_IO_End = 200936,
        /// <summary>
        /// Telemetry and telecontrol signal kinds of the meters.
        /// </summary>
        MelnoroIU_PU_Analog = 200278,
        MelnoroTM_PU_TSTU = 200279,
        MelnoroIU_PU_TSTU = 200271,
        MelnoroTM_PU_TIT = 200033,
        MelnoroAnalog = 200354,
        MelnoroInputTS = 200352,
        MelnoroOutputTU = 200353,

        /// <summary>
        /// Special objects and register variants whose names carry numeric suffixes.
        /// </summary>
        MelnoroSpecial = 200357,
        MelnoroAnalog155 = 200403,
        MelnoroAnalog50 = 200401,
        MelnoroInputTS49 = 200402,
        MelnoroOutputTU47 = 200277,

        /// <summary>
        /// Дискретное ТУ регистра
        /// </summary>
        MelnoroOutputDTU = 200443,

        /// <summary>
        /// Регистр дискретных сигналов
        /// </summary>
        MelnoroDTSIU = 200483,

        /// <summary>
        /// Harmonics, archive and the DTS module.
        /// </summary>
        MelnoroHarmonic29 = 200259,
        MelnoroArhive13 = 200256,
        MelnoroDTSModule = 200201,

        /// <summary>
        /// Конфигурация канала связи DLMS/COSEM
        /// </summary>
        MelnoroDLMSCommunicationChannelConfiguration = 200758,

        /// <summary>
        /// Конфигурация протокола связи IEC 60870-5-104
        /// </summary>
        MelnoroProtocolIEC60870Configuration = 200937,

        /// <summary>
        /// Конфигурация прозрачного канала интерфейса
        /// </summary>
        MelnoroTransparentChannelInterfaceConfiguration = 200938,

        /// <summary>
        /// Relay monitor and device group in the 500xxx block.
        /// </summary>
        RelayMonitor = 500154,
        DeviceGroup = 500265,

        /// <summary>
        /// Группа объектов МИР MelnoroBeginRange до MelnoroEndRange
        /// </summary>
        MelnoroBeginRange = 200000,
        /// <summary>
        /// Start of measurements inside the 200000 to 299999 range. Every code in that range, both
        /// bounds inclusive, counts as a VALNEVIA object. A new code outside that range will not be
        /// treated as one.
        /// </summary>
        MelnoroBeginIzm = 211000,
        MelnoroEndRange = 299999,
        /// <summary>
        /// Additional devices and built-in modules inside the VALNEVIA range. Device codes use the
        /// 250xxx part of it.
        /// </summary>
        MelnoroBuiltInUSPDCaseTS = 200257,
        MelnoroBuiltInMPTS = 200080,
        MelnoroValneviaS01 = 200139,
        MelnoroValneviaS02 = 200140,
        MelnoroValneviaS03 = 200141,
        MelnoroValneviaS07 = 200053,
        MelnoroOwenTRM200 = 250267,
        MelnoroOwenTRM200Modbus = 250270,
        MelnoroUp2h = 250011,
        MelnoroIuXml = 200400,
        MelnoroGroupValnevia = 200248,
        MelnoroGroupCEE = 200171,
        MelnoroGroupIU = 200172,
        MelnoroOperatorPanel = 200182,
        MelnoroAET1xx = 250037,
        MelnoroAET3xx = 251554,
        MelnoroAET4xx = 251522,
        MelnoroMiCOMP139 = 252690,
        MelnoroMiCOMP435 = 251555,
        MelnoroMiCOMP63 = 250541,
        MelnoroBEMP = 250273,
        MelnoroPC6806_03 = 250266,
        MelnoroPC6806_03M = 250227,
        MelnoroSirius_PHM1 = 250217,
        MelnoroSet4TM = 200231,
        MelnoroTP101 = 250000,
        MelnoroEcra_Spa = 250403,
        MelnoroEcra_IEC = 250435,

        /// <summary>
        /// Информационно-вычислительный комплекс (ИВК)
        /// </summary>
        IU = 200153,

        /// <summary>
        /// Комплектация ПКО МП-04
        /// </summary>
        ComplectationMP04 = 2000008,

        /// <summary>
        /// Комплектация ПКО СР-02
        /// </summary>
        ComplectationCP02 = 2000004,

        /// <summary>
        /// Комплектация ПКО УСПд
        /// </summary>
        ComplectationUSPD = 2000009,

        /// <summary>
        /// Комплектация ПКО КП01м
        /// </summary>
        ComplectationKPR01M = 2000010,
        /// <summary>
        /// Aliases that repeat the LAN port values above: 210501 through 210503 and 200203 through
        /// 200205. RS232 here (210202) is separate from ObjectSubtype.RS232.
        /// </summary>
        LAN_1 = 210501,
        LAN_2 = 210502,
        LAN_3 = 210503,
        RS232 = 210202,
        LAN_1_1 = 200203,
        LAN_1_2 = 200204,
        LAN_1_3 = 200205,
        /// <summary>
        /// Station type and measures repository, both placed outside the VALNEVIA range.
        /// </summary>
        TypeStation = 12513,
        MeasuresRepository = 1100009,
        #endregion МИР
       
        #region Релейная защита
        /// <summary>
        /// Relay protection objects for each phase and for the line, codes 500266 through 500270.
        /// </summary>
        RelayABC = 500266,
        RelayA = 500267,
        RelayB = 500268,
        RelayC = 500269,
        RelayLine = 500270,
        #endregion

        #region Умный дом
        /// <summary>
        /// Configuration objects for users, graphs and measures, and events. The values are not in
        /// declaration order.
        /// </summary>
        UserConfigurations = 601016,
        GraphAndMeasuresConfigurations = 601015,
        GraphAndMeasuresConfig = 601018,
        EventsConfigurations = 601019,
        EventsConfiguration = 601020,
        #endregion

        #region Таймер
        /// <summary>
        /// Timer objects. Each one is the item type under its own root: TariffCalendarsRoot (4),
        /// ConfigsDisplayRoot (5) and YearRelayScheduleRoot (15).
        /// </summary>
        TariffCalendar = 1060000,
        DisplayConfig = 1060001,
        YearRelaySchedule = 1060002,
        #endregion

        /// <summary>
        /// Recommutation object and the VELRENIA codes for each meter model.
        /// </summary>
        Recommutation = 500346,
        VELRENIAValneviaC04 = 500006,
        VELRENIAValneviaC05 = 500156,
        VELRENIAValneviaC07 = 500221,
        VELRENIAValneviaMK01 = 500028,


        #region Журналы
        /// <summary>
        /// Journal of links. Its small value (24) lies in the root-group range, not in the 500xxx
        /// block of the other journals.
        /// </summary>
        JrnlLinks = 24,

        /// <summary>
        /// Общий Журнал регистраций.
        /// </summary>
        JrnlRegistrations = 500217,

        /// <summary>
        /// Monitoring journal. Its code follows JrnlRegistrations (500217).
        /// </summary>
        JrnlMonitorings = 500218,

        /// <summary>
        /// Configuration journal in the 500xxx block.
        /// </summary>
        JrnlConfigurations = 500274,

        /// <summary>
        /// Журнал НЕСТИРАЕМЫЕ ЗАПИСИ.
        /// </summary>
        JrnlNotErasable = 500344,

        /// <summary>
        /// Журнал исключений.
        /// </summary>
        JrnlExceptions = 500352,

        /// <summary>
        /// Profile codes in the 1500xxx block. Note the order: day is 1500050 and month is 1500040,
        /// so the values do not rise in declaration order.
        /// </summary>
        Profile = 1500010,
        ProfileDay = 1500050,
        ProfileMonth = 1500040,

        /// <summary>
        /// Each VELRENIA profile kind (profile, day, month) has a base code plus A, B and C variants.
        /// The variants are not base plus offset: for example, VELRENIAProfile is 500234 and VELRENIAProfileA
        /// is 500244.
        /// </summary>
        VELRENIAProfile = 500234,
        VELRENIAProfileA = 500244,
        VELRENIAProfileB = 500245,
        VELRENIAProfileC = 500246,

        VELRENIAProfileDay = 500235,
        VELRENIAProfileDayA = 500241,
        VELRENIAProfileDayB = 500242,
        VELRENIAProfileDayC = 500243,

        VELRENIAProfileMonth = 500236,
        VELRENIAProfileMonthA = 500238,
        VELRENIAProfileMonthB = 500239,
        VELRENIAProfileMonthC = 500240,
        #endregion

        #region ЭПК
        /// <summary>
        /// EPC journals take consecutive codes 500335 through 500338.
        /// </summary>
        JrnlEPCPositiveChanges = 500335,
        JrnlEPCRandomEvents = 500336,
        JrnlEPCStatisticsAboutALastingChange = 500337,
        JrnlEPCOfTheStatisticsOfRandomEvents = 500338,
        #endregion

        #region УСПД
        /// <summary>
        /// Журнал начислений за месяц.
        /// </summary>
        JrnlUSPDIndicationOfMonth = 500348,

        /// <summary>
        /// Журнал смены часового пояса
        /// </summary>
        JrnlUSPDTimeDifference = 500349,

        /// <summary>
        /// Журнал регистрации событий
        /// </summary>
        JrnlUSPDRegistrations = 500217,

        /// <summary>
        /// Coefficient change journal of the USPD. It sits between JrnlUSPDEventsMeters (500350)
        /// and the exceptions journal (500352).
        /// </summary>
        JrnlUSPDChangeKoef = 500351,

        /// <summary>
        /// Журнал событий счетчика
        /// </summary>
        JrnlUSPDEventsMeters = 500350,

        /// <summary>
        /// Журнал начислений за день.
        /// </summary>
        JrnlUSPDIndicationOfDay = 500347,
        #endregion

        /// <summary>
        /// Query and time-sync parameter objects use the small codes 26 and 27. These differ from
        /// the groups QueryParamsGroup (30) and TimeSyncParamsGroup (29).
        /// </summary>
        QueryParameters = 26,
        TimeSyncParameters = 27,

        /// <summary>
        /// Group of calculated channels.
        /// </summary>
        CalcChannelsGroup = 110121,
        /// <summary>
        /// Modem parameters, with a code that lies outside every named block.
        /// </summary>
        ModemParameters = 3186,

		/// <summary>
		/// Members the code uses that the list lacked. Their codes start at 3000000, clear of the codes above,
		/// and are the ids the shipped dictionary (dictionary/MelnoroDic.sql) gives them.
		/// </summary>
		ACCOUNTING_GROUP = 3000000,
		ASDU_Journal = 3000001,
		ASDU_Parameter = 3000002,
		BalancePoint = 3000003,
		CALC_PARAMS_GROUP = 3000004,
		CEE_FOR_ONE_DEVICE = 3000005,
		CH_Device = 3000006,
		CH_TS_GROUP = 3000007,
		ChannelIUAscue = 3000009,
		cn_abonents = 3000010,
		cn_archive_locations = 3000011,
		cn_areas = 3000012,
		cn_attributes = 3000013,
		cn_classes = 3000014,
		cn_docs_folders = 3000015,
		cn_groups = 3000016,
		cn_load_profile_channels = 3000017,
		cn_meters = 3000018,
		cn_methods = 3000019,
		cn_region = 3000020,
		cn_settlement = 3000021,
		cn_states = 3000022,
		cn_subscribers = 3000023,
		cn_supply_monitoring_object = 3000024,
		cn_users = 3000025,
		CONN = 3000027,
		ConnectionPoint = 3000028,
		Controller60870 = 3000029,
		ControllerSettings = 3000030,
		coTY = 3000031,
		CustomerBalanceGroup = 3000032,
		DeviceIU = 3000033,
		DeviceIUAnalogInput = 3000034,
		DeviceIUDiscreteInput = 3000035,
		ELECTRICITY_METER = 3000036,
		Envelope = 3000037,
		G200000 = 3000038,
		HistoryLogicalChannels = 3000039,
		House = 3000040,
		Integration_Params = 3000041,
		ITEM_TII = 30042,
		Kvartira = 3000046,
		LinesNode = 3000047,
		LODevice = 3000048,
		LogicalChannel = 3000049,
		LogicalChannelsBranch = 3000050,
		LSV = 3000051,
		mboController = 3000052,
		Meter = 3000055,
		MeterCommon = 3000056,
		MeterEmulated = 3000057,
		MeterMex2000 = 3000058,
		MeterPrototype = 3000059,
		MinusBalance = 3000060,
		Naming_KP_Kp = 3000061,
		Naming_KP_USPD_LINUX = 3000062,
		NamingCrate = 3000063,
		NamingGSM = 3000064,
		NamingPCBase = 3000065,
		NamingServer = 3000066,
		objIU_Templates = 3000067,
		OBJTYPE_OSCILLOGRAMS = 3000068,
		OBJTYPE_OSCILLOGRAMS_JOURNAL = 3000069,
		OBJTYPE_POWER_SUBGROUP_1 = 3000070,
		OBJTYPE_SOFTWARE_CONFIGURATION = 3000072,
		OPCServer = 3000075,
		Oscillogram = 3000076,
		Oscillography_Params = 3000077,
		pdPollOtm = 3000078,
		pdPollSpecific = 3000079,
		pdPollSpecificAsutp = 3000080,
		PetrusOPCServer = 3000081,
		PlusBalance = 3000082,
		prmKP_IEC870_5 = 3000084,
		prmMP = 3000085,
		prmMR_UPTZP_CP2 = 3000086,
		prmUSIAnalog = 3000087,
		prmUSISignal = 3000088,
		prmUSPD = 3000089,
		prmUSTDevice = 3000090,
		RcController = 3000091,
		Region = 3000092,
		SchemeNode = 3000093,
		Settlement = 3000094,
		Signal_Analog = 3000095,
		Signal_Discrete = 3000096,
		Signal_Journal = 3000097,
		Signal_Telecommand = 3000098,
		SIGNALIZATION_GROUP = 3000099,
		Street = 3000101,
		Subdivision = 3000102,
		TEMPLATE_RZA_AGAT_2000 = 3000103,
		TII_CC = 30104,
		TMIU_CP2 = 30105,
		TMIU_KPMR01 = 30106,
		TMIU_MP04 = 30107,
		TYPE_CONNECTION = 3000108,
		TYPE_CONNECTION_POINT = 3000109,
		TYPE_CONTROL_POINT_CHANNEL = 3000110,
		TYPE_DEVICE = 3000111,
		TYPE_INSTALLATION_POINT = 3000112,
		TYPE_INSTALLED = 3000113,
		TYPE_INSTALLED_COLLECTION = 3000114,
		UniSettings = 3000115,
		UniSettingsMKCP = 3000116,
		UniSettingsMKIO = 3000117,
		Unit103IED = 3000118,
		UserTemplateCustom = 3000119,
		UserTemplateGosts = 3000120,
		/// <summary> Группа шаблонов счетчиков (УСО) в библиотеке шаблонов; создается при отсутствии (код из свободного диапазона) </summary>
		GroupUso = 3000122,
    }
}
