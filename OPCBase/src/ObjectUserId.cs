namespace OPCBase
{
    /// <summary>
    /// Several names here share one value. A switch over these constants cannot list two names with
    /// the same value, because duplicate case labels do not compile.
    /// </summary>
    public static class ObjectUserId
    {
        /// <summary>
        /// Uses -1, the same value as LinkUserId.AllLinks.
        /// </summary>
        public const int AllTypes = -1;
        public const int IuInputTS = 45;       
        public const int IuInputBit = 105;       
        public const int IuInputElement = 769;       
        // Сигналы ТС субмодуля "Общестанционные параметры, сигналы и команды" (32) контроллера "МП02-2,4"
        public const int BuiltInCP2TSGroup = 162;
        public const int BuiltInCP2TS = 506;
        // Группа ТС субмодуля USPD (32) контроллера АРК-2 USPD и ТС объекта в группе
        public const int BuiltInUSPDTSCTSGroup = 508;
        public const int BuiltInUSPDTSCTS = 507;
        public const int BuiltInUSPDTS = 7;
        // БЭ ИУ контроллера КПИУ (27)
        public const int KPIUGroup = 157;
        public const int KPMelnoroGroup = 818;
        public const int KPSoevGroup = 256;
        public const int KPIUGroupCascade = 819;
        public const int KPIUGroupDic = 815;
        // Хитрый АИИС-овский счетчик
        public const int CounterV2 = 393;
        public const int CounterV2Group = 392;
        // Группа измерений энергонакопления канала АИИС КПУ
        public const int KPCounterEnergyChannel = 24;
        // Группа параметров - Порт ИУ
        public const int IuPort = 158;
        // Группа портов ИУ МЭК
        public const int GroupIEDCatalog = 815;
        /// <summary>
        /// Same value as KPIUGroup (157). GroupIEDCatalog above has the value of KPIUGroupDic
        /// (815).
        /// </summary>
        public const int GroupIED = 157;
        // Контроллер "Устройство ресурсов"
        public const int KPR = 43;
        public const int KPR_IEC104 = 128;
        public const int ValneviaC = 391;
        public const int ValneviaS03 = 634;
        public const int Set4Tm = 768;
        public const int Iec61850 = 817;
        // БЭ ТС (кращенный формат ТС) контроллера КПИУ (27)
        public const int IuTSGroup = 190;
        public const int IuShortTSGroup = 571;
        // Группа файлов журналов ПКЭ
        public const int IuJournalFilesGroup = 579;
        // БЭ Измерения контроллера КПИУ (27)
        public const int IUMeasureGroup = 25;
        public const int IUMeasureIecGroup = 111;
        public const int IUMeasure112Group = 112;
        // Аналоговые параметры контроллера КПИУ (38)
        public const int IUParamAnalog = 50;
        public const int IUParamAnalog113 = 113;
        // БЭ Дискретных параметров
        public const int IUParamDiscrete = 49;
        public const int IUParamDiscrete159 = 159;
        // Параметры телеуправления
        public const int IUParamTelecontrol = 47;
        // Состояние устройства
        public const int IUDeviceState = 108;
        // Конфигурационные данные
        public const int IUConfig = 44;
        // Параметры устройства
        public const int IUParam = 155;
        /// <summary>
        /// Same value as IuJournalFilesGroup (579).
        /// </summary>
        public const int IuPkeEventLogsInFiles = 579;
        public const int IuEventLog = 580;
        public const int IuHarmonic = 29;
        public const int IuCommands = 106;
        public const int IuSignalsNames = 51;
        public const int IuPeriodsJournals = 53;
        public const int IuKprConfig = 114;
        // Группа осциллограмм
        public const int IuOscillogramsGroup = 39;
        // Осциллограмма
        public const int IuOscillogram = 41;
        public const int IuValneviaSConfig = 578;
        public const int IuTiParam = 573;
        /// <summary>
        /// Same value as IuInputTS (45).
        /// </summary>
        public const int IuPeriodsSurveyGroups = 45; // Опросные группы параметров по периоду
        public const int IUArchiveParameter = 13;   // параметр архивации

        // для формул и констант
        public const int ConstantForFormula = 744;
        public const int ChannelElectric = 10;
        public const int DebugObject = 244;
        public const int ElectricGroup = 564;
        public const int HeatGroup = 476;
        // КП для загрузки параметров модема
        public const int ModemParams = 735;

        public const int Diagnostic = 824;

        /// <summary>
        /// Same value as DebugObject (244).
        /// </summary>
        public const int Debug = 244;

        // Группа параметров - Таблица перехода
        public const int YearTable = 139;

        public const int SystemParams = 736;

        // Группа параметров - Нештатная ситуация
        public const int Special = 722;

        public const int Expression = 825;

        public const int ArithmeticExpression = 740;

        public const int LogicalExpession = 741;

        public const int IECTsGroup = 245;

        public const int IECTitGroup = 246;

        public const int IECTiiGroup = 247;

        public const int IECTuGroup = 248;

        public const int IECTuSettings = 610;

        public const int IECSettingsGroup = 280;

        public const int IECTs = 249;

        public const int IECTit = 250;

        public const int IECTii = 251;

        public const int IECTs2 = 816;

        public const int IECTuSlave = 720;

        public const int IECTuSlaveGroup = 721;

        // Резерв
        public const int Reserve = 103;
        // Он же резервированный КП
        public const int HotReserveController = 770;

        // Туннелирующий КП
        public const int ValneviaSTunnel = 729;
        /// <summary>
        /// Same value as ChannelElectric (10).
        /// </summary>
        public const int ChannelIEC104 = 10;
        public const int IECTu = 252;
        public const int IECSettings = 281;
        // КП "Ключ удаленного управления реконфигурацией (ПО) устройства"
        public const int RemoteControlKey = 869;
    }
}
