/*
 * Lists page identifiers without explicit values, so each member takes its declaration position
 * starting from EmptyPage = 0, which also makes EmptyPage the default(PageID). The enum has no
 * access modifier, so it is internal and visible only inside its own assembly.
 */
namespace Melnoro.ViewModel.PageViewModels
{
    /// <summary>
    /// идентификаторы страниц уникальны как для устройств,
    /// сделано так чтобы можно было строить карту переходов
    /// в модели без привязки к конкретному устройству
    /// для большей универсальности возможно лучше было бы
    /// использовать некоторую комбинацию 
    /// TypeDevice и PaigeIndex
    /// </summary>
    enum PageID
    {
        EmptyPage,
        /// <summary>
        /// Members are mostly in alphabetical order but not strictly. For example, Journals
        /// precedes Journal, and ConfigAccounting precedes Config.
        /// </summary>
        AddressingTablesConfig,
        AddressingTablesPage,
        AgentOperatorPanelConfig,
        AgentServesTemplateConfig,
        CANCommunicationConfig,
        CanIUCommunicationConfig,
        CenterDataMonitor,
        CentersDataExchangeLogDisabled,
        CentersDataMonitorList,
        CentersDataMonitor,
        CommonAccountingConfig,
        CommonCommunicationConfig,
        CommonConfig,
        CommonInformation,
        CommunicationChannelDLMSConfig,
        CommunicationConfig,
        ComponentsConfig,
        ConfigAccounting,
        /// <summary>
        /// Config is position 19 here. Inserting any member above it would change that number and
        /// every number after it.
        /// </summary>
        Config,
        ControllerAddressingTablesConfig,
        ControllerCommonConfig,
        ControllerDebugConfig,
        ControllerMeasurerConfig,
        ControllerStorageConfig,
        ControllerTelemechanicsConfig,
        ControllerTimeConfig,
        CP2TelemechanicsConfig,
        CurrentData,
        CurrentMeteringsGraph,
        DailyProfilePage,
        DataBroadcastMain,
        DataMonitor,
        DataRelayConfig,
        DebugConfig,
        DeviceTelemechanicsConfig,
        DiagnosticsPage,
        DirectConnect,
        ElectricityMeterCommunicationConfig,
        ElectricityMeterDebugConfig,
        EnvelopesConfig,
        EventLogs,
        Iec61850,
        InOutPutBase,
        InterfaceGSMConfig,
        IntervalProfilePage,
        IUReserveCommunicationConfig,
        Journals,
        Journal,
        KPR01TelemechanicsConfig,
        LanCommunicationConfig,
        LanIUCommunicationConfig,
        MainPage,
        MeasurerConfig,
        MeterAccountingConfig,
        MeterTelemechanicsConfig,
        MonthlyProfilePage,
        MP04TelemechanicsConfig,
        Nets,
        NetworkSettingsConfig,
        ObjectModelConfig,
        OpcConnect,
        OscillogramsConfig,
        Oscillograms,
        OscillographyCommonConfig,
        Oscillography,
        PropertyList,
        RadioClockDebugConfig,
        RadioClockTimeConfig,
        RS232CommunicationConfig,
        RS485CommunicationConfig,
        RSIUCommunicationConfig,
        ServerDebugConfig,
        ServerTrafficConfig,
        Service,
        StorageConfig,
        TelemechanicsConfig,
        TimeConfig,
        TrafficConfig,
        TransparentModeConfig,
        USPDTelemechanicsConfig,
        /// <summary>
        /// Appended last rather than placed alphabetically. New members added at the end keep every
        /// existing numeric value unchanged, which matters wherever these values are stored or
        /// compared as numbers.
        /// </summary>
        IEC60870ProtocolConfig
    }
}
