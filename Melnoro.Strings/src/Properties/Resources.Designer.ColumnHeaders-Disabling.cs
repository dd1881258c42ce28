namespace Melnoro.Strings.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    public partial class Resources {

        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;Не использовать&gt;.
        /// </summary>
        public static string ColumnHeaderUseRelativeDeviation {
            get {
                return ResourceManager.GetString("ColumnHeaderUseRelativeDeviation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Использовать по порогу.
        /// </summary>
        public static string ColumnHeaderUseThreshold {
            get {
                return ResourceManager.GetString("ColumnHeaderUseThreshold", resourceCulture);
            }
        }

        public static string ColumnShortEnvelopeRecording {
            get {
                return ResourceManager.GetString("ColumnShortEnvelopeRecording", resourceCulture);
            }
        }

        public static string ColumnShortHeaderActivity {
            get {
                return ResourceManager.GetString("ColumnShortHeaderActivity", resourceCulture);
            }
        }

        public static string ColumnShortHeaderAdrExtended {
            get {
                return ResourceManager.GetString("ColumnShortHeaderAdrExtended", resourceCulture);
            }
        }

        public static string ColumnShortHeaderAdrHiadr {
            get {
                return ResourceManager.GetString("ColumnShortHeaderAdrHiadr", resourceCulture);
            }
        }

        public static string ColumnShortHeaderAdrMain {
            get {
                return ResourceManager.GetString("ColumnShortHeaderAdrMain", resourceCulture);
            }
        }

        public static string ColumnShortHeaderAlarmPriority {
            get {
                return ResourceManager.GetString("ColumnShortHeaderAlarmPriority", resourceCulture);
            }
        }

        public static string ColumnShortHeaderApertVal {
            get {
                return ResourceManager.GetString("ColumnShortHeaderApertVal", resourceCulture);
            }
        }

        public static string ColumnShortHeaderAverage {
            get {
                return ResourceManager.GetString("ColumnShortHeaderAverage", resourceCulture);
            }
        }

        public static string ColumnShortHeaderAveragingTime {
            get {
                return ResourceManager.GetString("ColumnShortHeaderAveragingTime", resourceCulture);
            }
        }

        public static string ColumnShortHeaderCoefficient {
            get {
                return ResourceManager.GetString("ColumnShortHeaderCoefficient", resourceCulture);
            }
        }

        public static string ColumnShortHeaderControlBreakLoop {
            get {
                return ResourceManager.GetString("ColumnShortHeaderControlBreakLoop", resourceCulture);
            }
        }

        public static string ColumnShortHeaderControlShortCircuitLoop {
            get {
                return ResourceManager.GetString("ColumnShortHeaderControlShortCircuitLoop", resourceCulture);
            }
        }

        public static string ColumnShortHeaderCountAttemptsInclude {
            get {
                return ResourceManager.GetString("ColumnShortHeaderCountAttemptsInclude", resourceCulture);
            }
        }

        public static string ColumnShortHeaderDeviation {
            get {
                return ResourceManager.GetString("ColumnShortHeaderDeviation", resourceCulture);
            }
        }

        public static string ColumnShortHeaderEnergy {
            get {
                return ResourceManager.GetString("ColumnShortHeaderEnergy", resourceCulture);
            }
        }

        public static string ColumnShortHeaderEnvelope {
            get {
                return ResourceManager.GetString("ColumnShortHeaderEnvelope", resourceCulture);
            }
        }

        public static string ColumnShortHeaderFilterTime {
            get {
                return ResourceManager.GetString("ColumnShortHeaderFilterTime", resourceCulture);
            }
        }

        public static string ColumnShortHeaderFixedImplied {
            get {
                return ResourceManager.GetString("ColumnShortHeaderFixedImplied", resourceCulture);
            }
        }

        public static string ColumnShortHeaderFixMaximum {
            get {
                return ResourceManager.GetString("ColumnShortHeaderFixMaximum", resourceCulture);
            }
        }

        public static string ColumnShortHeaderFixMaximumPeriod {
            get {
                return ResourceManager.GetString("ColumnShortHeaderFixMaximumPeriod", resourceCulture);
            }
        }

        public static string ColumnShortHeaderFixMinimum {
            get {
                return ResourceManager.GetString("ColumnShortHeaderFixMinimum", resourceCulture);
            }
        }

        public static string ColumnShortHeaderFixMinimumPeriod {
            get {
                return ResourceManager.GetString("ColumnShortHeaderFixMinimumPeriod", resourceCulture);
            }
        }

        public static string ColumnShortHeaderHighPriority {
            get {
                return ResourceManager.GetString("ColumnShortHeaderHighPriority", resourceCulture);
            }
        }

        public static string ColumnShortHeaderHoldTime {
            get {
                return ResourceManager.GetString("ColumnShortHeaderHoldTime", resourceCulture);
            }
        }

        public static string ColumnShortHeaderHysteresis {
            get {
                return ResourceManager.GetString("ColumnShortHeaderHysteresis", resourceCulture);
            }
        }

        public static string ColumnShortHeaderInaccuracy {
            get {
                return ResourceManager.GetString("ColumnShortHeaderInaccuracy", resourceCulture);
            }
        }

        public static string ColumnShortHeaderInversion {
            get {
                return ResourceManager.GetString("ColumnShortHeaderInversion", resourceCulture);
            }
        }

        public static string ColumnShortHeaderKoefCurrent {
            get {
                return ResourceManager.GetString("ColumnShortHeaderKoefCurrent", resourceCulture);
            }
        }

        public static string ColumnShortHeaderKoefVoltage {
            get {
                return ResourceManager.GetString("ColumnShortHeaderKoefVoltage", resourceCulture);
            }
        }

        public static string ColumnShortHeaderMaskGroups {
            get {
                return ResourceManager.GetString("ColumnShortHeaderMaskGroups", resourceCulture);
            }
        }

        public static string ColumnShortHeaderMax {
            get {
                return ResourceManager.GetString("ColumnShortHeaderMax", resourceCulture);
            }
        }

        public static string ColumnShortHeaderMeasureUnit {
            get {
                return ResourceManager.GetString("ColumnShortHeaderMeasureUnit", resourceCulture);
            }
        }

        public static string ColumnShortHeaderMechout {
            get {
                return ResourceManager.GetString("ColumnShortHeaderMechout", resourceCulture);
            }
        }

        public static string ColumnShortHeaderMin {
            get {
                return ResourceManager.GetString("ColumnShortHeaderMin", resourceCulture);
            }
        }

        public static string ColumnShortHeaderOnOff {
            get {
                return ResourceManager.GetString("ColumnShortHeaderOnOff", resourceCulture);
            }
        }

        public static string ColumnShortHeaderOriginalDataValue {
            get {
                return ResourceManager.GetString("ColumnShortHeaderOriginalDataValue", resourceCulture);
            }
        }

        public static string ColumnShortHeaderOscillogram {
            get {
                return ResourceManager.GetString("ColumnShortHeaderOscillogram", resourceCulture);
            }
        }

        public static string ColumnShortHeaderOutputRangeOfSensor {
            get {
                return ResourceManager.GetString("ColumnShortHeaderOutputRangeOfSensor", resourceCulture);
            }
        }

        public static string ColumnShortHeaderPauseBetweenAttempts {
            get {
                return ResourceManager.GetString("ColumnShortHeaderPauseBetweenAttempts", resourceCulture);
            }
        }

        public static string ColumnShortHeaderPeriodicEvents {
            get {
                return ResourceManager.GetString("ColumnShortHeaderPeriodicEvents", resourceCulture);
            }
        }

        public static string ColumnShortHeaderPeriodMeasure {
            get {
                return ResourceManager.GetString("ColumnShortHeaderPeriodMeasure", resourceCulture);
            }
        }

        public static string ColumnShortHeaderPeriodPolling {
            get {
                return ResourceManager.GetString("ColumnShortHeaderPeriodPolling", resourceCulture);
            }
        }

        public static string ColumnShortHeaderPriorityQueue {
            get {
                return ResourceManager.GetString("ColumnShortHeaderPriorityQueue", resourceCulture);
            }
        }

        public static string ColumnShortHeaderRelativeDeviation {
            get {
                return ResourceManager.GetString("ColumnShortHeaderRelativeDeviation", resourceCulture);
            }
        }

        public static string ColumnShortHeaderRelativeDeviationValue {
            get {
                return ResourceManager.GetString("ColumnShortHeaderRelativeDeviationValue", resourceCulture);
            }
        }

        public static string ColumnShortHeaderResetData {
            get {
                return ResourceManager.GetString("ColumnShortHeaderResetData", resourceCulture);
            }
        }

        public static string ColumnShortHeaderRu {
            get {
                return ResourceManager.GetString("ColumnShortHeaderRu", resourceCulture);
            }
        }

        public static string ColumnShortHeaderThreshold {
            get {
                return ResourceManager.GetString("ColumnShortHeaderThreshold", resourceCulture);
            }
        }

        public static string ColumnShortHeaderThresholdHigh {
            get {
                return ResourceManager.GetString("ColumnShortHeaderThresholdHigh", resourceCulture);
            }
        }

        public static string ColumnShortHeaderThresholdLow {
            get {
                return ResourceManager.GetString("ColumnShortHeaderThresholdLow", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeout {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeout", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeoutHigh {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeoutHigh", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeoutLow {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeoutLow", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeoutThreshold {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeoutThreshold", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeoutThresholdHigh {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeoutThresholdHigh", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeoutThresholdLow {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeoutThresholdLow", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeRetention {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeRetention", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimestamp {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimestamp", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeSuppressionOfRejection {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeSuppressionOfRejection", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeSuppressionThreshold {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeSuppressionThreshold", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTimeSwitching {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTimeSwitching", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTransformationEU {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTransformationEU", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTs3name {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTs3name", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTSOff {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTSOff", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTSOn {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTSOn", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTu3name {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTu3name", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTypeEvent {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTypeEvent", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTypeTII {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTypeTII", resourceCulture);
            }
        }

        public static string ColumnShortHeaderTypeValue {
            get {
                return ResourceManager.GetString("ColumnShortHeaderTypeValue", resourceCulture);
            }
        }

        public static string ColumnShortHeaderUsePeiodicEvents {
            get {
                return ResourceManager.GetString("ColumnShortHeaderUsePeiodicEvents", resourceCulture);
            }
        }

        public static string ColumnShortHeaderUseRelativeDeviation {
            get {
                return ResourceManager.GetString("ColumnShortHeaderUseRelativeDeviation", resourceCulture);
            }
        }

        public static string ColumnShortHeaderUseThreshold {
            get {
                return ResourceManager.GetString("ColumnShortHeaderUseThreshold", resourceCulture);
            }
        }

        public static string ColumnShortOscRecording {
            get {
                return ResourceManager.GetString("ColumnShortOscRecording", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Команда.
        /// </summary>
        public static string Command {
            get {
                return ResourceManager.GetString("Command", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнена.
        /// </summary>
        public static string CommandCompleted {
            get {
                return ResourceManager.GetString("CommandCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнена &quot;{0}&quot;.
        /// </summary>
        public static string CommandCompletedTemplate {
            get {
                return ResourceManager.GetString("CommandCompletedTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на При выполнении.
        /// </summary>
        public static string CommandFailed {
            get {
                return ResourceManager.GetString("CommandFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменена.
        /// </summary>
        public static string CommandIsCanceled {
            get {
                return ResourceManager.GetString("CommandIsCanceled", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнена команда.
        /// </summary>
        public static string CommandLineExecuted {
            get {
                return ResourceManager.GetString("CommandLineExecuted", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на При выполнении команды.
        /// </summary>
        public static string CommandLineFailed {
            get {
                return ResourceManager.GetString("CommandLineFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется команда.
        /// </summary>
        public static string CommandLineIsExecuting {
            get {
                return ResourceManager.GetString("CommandLineIsExecuting", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняются команды.
        /// </summary>
        public static string CommandsExecuting {
            get {
                return ResourceManager.GetString("CommandsExecuting", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется команда &quot;{0}&quot;.
        /// </summary>
        public static string CommandTemplate {
            get {
                return ResourceManager.GetString("CommandTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Коммерч.
        /// </summary>
        public static string CommercialProfile {
            get {
                return ResourceManager.GetString("CommercialProfile", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие.
        /// </summary>
        public static string Common {
            get {
                return ResourceManager.GetString("Common", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Общая информация.
        /// </summary>
        public static string CommonInformation {
            get {
                return ResourceManager.GetString("CommonInformation", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие параметры.
        /// </summary>
        public static string CommonParameters {
            get {
                return ResourceManager.GetString("CommonParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие параметры.
        /// </summary>
        public static string CommonSettings {
            get {
                return ResourceManager.GetString("CommonSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Канал связи.
        /// </summary>
        public static string CommunicationChannel {
            get {
                return ResourceManager.GetString("CommunicationChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Каналы связи.
        /// </summary>
        public static string CommunicationChannels {
            get {
                return ResourceManager.GetString("CommunicationChannels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Каналы связи в контроллерах с ИКК.
        /// </summary>
        public static string CommunicationChannelsICC {
            get {
                return ResourceManager.GetString("CommunicationChannelsICC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Период обнаружения отвалов, мс.
        /// </summary>
        public static string CommunicationLossDetectionPeriod {
            get {
                return ResourceManager.GetString("CommunicationLossDetectionPeriod", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на OFFLINE.
        /// </summary>
        public static string CommunicationStateOffline {
            get {
                return ResourceManager.GetString("CommunicationStateOffline", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на ONLINE.
        /// </summary>
        public static string CommunicationStateOnline {
            get {
                return ResourceManager.GetString("CommunicationStateOnline", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на ONLINE неактивен.
        /// </summary>
        public static string CommunicationStateOnlineNotActive {
            get {
                return ResourceManager.GetString("CommunicationStateOnlineNotActive", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на UNKNOWN.
        /// </summary>
        public static string CommunicationStateUnknown {
            get {
                return ResourceManager.GetString("CommunicationStateUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Связь.
        /// </summary>
        public static string CommunicationTest {
            get {
                return ResourceManager.GetString("CommunicationTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Связь по Ethernet.
        /// </summary>
        public static string CommunicationViaETH {
            get {
                return ResourceManager.GetString("CommunicationViaETH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Связь по RS-232.
        /// </summary>
        public static string CommunicationViaRS232 {
            get {
                return ResourceManager.GetString("CommunicationViaRS232", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку с названием компании.
        /// </summary>
        public static string CompanyName {
            get {
                return ResourceManager.GetString("CompanyName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полная.
        /// </summary>
        public static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось сгенерировать конфигурацию .....
        /// </summary>
        public static string ConfigGenerationFailed {
            get {
                return ResourceManager.GetString("ConfigGenerationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагностика Конфигурации.
        /// </summary>
        public static string ConfigurationDiagnostics {
            get {
                return ResourceManager.GetString("ConfigurationDiagnostics", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация записи.
        /// </summary>
        public static string ConfigurationRecording {
            get {
                return ResourceManager.GetString("ConfigurationRecording", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Приоритет конфигуратора.
        /// </summary>
        public static string ConfiguratorPriority {
            get {
                return ResourceManager.GetString("ConfiguratorPriority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка прав пользователей каналов связи для ИКК в контроллере.
        /// </summary>
        public static string ConfiguringRightsOfUsersOfCommunicationChannelsWithICCInController {
            get {
                return ResourceManager.GetString("ConfiguringRightsOfUsersOfCommunicationChannelsWithICCInController", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перезапуск после запуска сети.
        /// </summary>
        public static string ConfirmRestartAfterNetstart {
            get {
                return ResourceManager.GetString("ConfirmRestartAfterNetstart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправка команды запуска сети без чтения очереди событий.
        /// </summary>
        public static string ConfirmSendNetstartWithoutReading {
            get {
                return ResourceManager.GetString("ConfirmSendNetstartWithoutReading", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключен.
        /// </summary>
        public static string ConnectedToKP {
            get {
                return ResourceManager.GetString("ConnectedToKP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключите программу к контроллеру в горячий резерв и повторите попытку операции..
        /// </summary>
        public static string ConnectHotReserveControllerAndProceed {
            get {
                return ResourceManager.GetString("ConnectHotReserveControllerAndProceed", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверять соединение.
        /// </summary>
        public static string ConnectionCheckPeriod {
            get {
                return ResourceManager.GetString("ConnectionCheckPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Схема соединения.
        /// </summary>
        public static string ConnectionDiagram {
            get {
                return ResourceManager.GetString("ConnectionDiagram", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка соединения.
        /// </summary>
        public static string ConnectionError {
            get {
                return ResourceManager.GetString("ConnectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установка соединения.
        /// </summary>
        public static string ConnectionIdentification {
            get {
                return ResourceManager.GetString("ConnectionIdentification", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим подключения.
        /// </summary>
        public static string ConnectionMode {
            get {
                return ResourceManager.GetString("ConnectionMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры подключения.
        /// </summary>
        public static string ConnectionParameters {
            get {
                return ResourceManager.GetString("ConnectionParameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры соединения.
        /// </summary>
        public static string ConnectionSettings {
            get {
                return ResourceManager.GetString("ConnectionSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установка соединения.
        /// </summary>
        public static string ConnectionSetup {
            get {
                return ResourceManager.GetString("ConnectionSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключиться.
        /// </summary>
        public static string ConnectToKP {
            get {
                return ResourceManager.GetString("ConnectToKP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Потребление.
        /// </summary>
        public static string Consumption {
            get {
                return ResourceManager.GetString("Consumption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Импульсы потребления.
        /// </summary>
        public static string ConsumptionPulses {
            get {
                return ResourceManager.GetString("ConsumptionPulses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Группа управления.
        /// </summary>
        public static string ControlGroup {
            get {
                return ResourceManager.GetString("ControlGroup", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Таблица адресации (*.bin)|*.bin|Все файлы (*.*)|*.*.
        /// </summary>
        public static string ControllerAddressingFileFilter {
            get {
                return ResourceManager.GetString("ControllerAddressingFileFilter", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Журнал событий контроллера.
        /// </summary>
        public static string ControllerEventLog {
            get {
                return ResourceManager.GetString("ControllerEventLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контроллеры.
        /// </summary>
        public static string ControllerGroup {
            get {
                return ResourceManager.GetString("ControllerGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Интерфейс контроллера.
        /// </summary>
        public static string ControllerInterface {
            get {
                return ResourceManager.GetString("ControllerInterface", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}.
        /// </summary>
        public static string ControllerResetCommand {
            get {
                return ResourceManager.GetString("ControllerResetCommand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приоритет контроллеров в горячем резерве.
        /// </summary>
        public static string ControllersHotReservePriority {
            get {
                return ResourceManager.GetString("ControllersHotReservePriority", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление ПО контроллера.
        /// </summary>
        public static string ControllerSoftwareUpdate {
            get {
                return ResourceManager.GetString("ControllerSoftwareUpdate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Время в контроллере.
        /// </summary>
        public static string ControllerTime {
            get {
                return ResourceManager.GetString("ControllerTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление Сторожевым таймером.
        /// </summary>
        public static string ControllingSoftwareWDT {
            get {
                return ResourceManager.GetString("ControllingSoftwareWDT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить контрольную сумму для {0}..
        /// </summary>
        public static string CouldNotDetermineChecksumForFileTemplate {
            get {
                return ResourceManager.GetString("CouldNotDetermineChecksumForFileTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить контрольные суммы отправляемых файлов.
        /// </summary>
        public static string CouldNotDetermineChecksumOfFilesBeingSent {
            get {
                return ResourceManager.GetString("CouldNotDetermineChecksumOfFilesBeingSent", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создано компонентов: {0}.
        /// </summary>
        public static string CountCopiesCreatedTemplate {
            get {
                return ResourceManager.GetString("CountCopiesCreatedTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать архив кэш-данных.
        /// </summary>
        public static string CreateCacheDataArchive {
            get {
                return ResourceManager.GetString("CreateCacheDataArchive", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Мастер создания флешки контроллера.
        /// </summary>
        public static string CreateControllerFlashDiskWizardIntroPageHeader {
            get {
                return ResourceManager.GetString("CreateControllerFlashDiskWizardIntroPageHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать копии в.....
        /// </summary>
        public static string CreateCopiesIn {
            get {
                return ResourceManager.GetString("CreateCopiesIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать копию в ...
        /// </summary>
        public static string CreateCopyIn {
            get {
                return ResourceManager.GetString("CreateCopyIn", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создан  &quot;{0}&quot; из центра управления..
        /// </summary>
        public static string CreatedDataCollectorFromControllerCenterTemplate {
            get {
                return ResourceManager.GetString("CreatedDataCollectorFromControllerCenterTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать архив для отладки контроллера.
        /// </summary>
        public static string CreateDebugControllerReportArchive {
            get {
                return ResourceManager.GetString("CreateDebugControllerReportArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать архив для отладки.
        /// </summary>
        public static string CreateDebugReportArchive {
            get {
                return ResourceManager.GetString("CreateDebugReportArchive", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать архив диагностики.
        /// </summary>
        public static string CreateDiagnosticsArchive {
            get {
                return ResourceManager.GetString("CreateDiagnosticsArchive", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать сохранение прошивки.
        /// </summary>
        public static string CreateFirmwareBackup {
            get {
                return ResourceManager.GetString("CreateFirmwareBackup", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать флешку.
        /// </summary>
        public static string CreateFlashDisk {
            get {
                return ResourceManager.GetString("CreateFlashDisk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подготовка к созданию.
        /// </summary>
        public static string CreateFlashDiskPrepare {
            get {
                return ResourceManager.GetString("CreateFlashDiskPrepare", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создание разделов на контроллере.
        /// </summary>
        public static string CreatePartitionsOnController {
            get {
                return ResourceManager.GetString("CreatePartitionsOnController", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создание файлового архива.
        /// </summary>
        public static string CreatingFileArchive {
            get {
                return ResourceManager.GetString("CreatingFileArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создание первоначального списка чтения.
        /// </summary>
        public static string CreatingFirstReadingList {
            get {
                return ResourceManager.GetString("CreatingFirstReadingList", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Создание списка для чтения настроек учета ....
        /// </summary>
        public static string CreatingListForReadingMeteringSettings {
            get {
                return ResourceManager.GetString("CreatingListForReadingMeteringSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущие данные.
        /// </summary>
        public static string CurrentData {
            get {
                return ResourceManager.GetString("CurrentData", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущие данные по запросу.
        /// </summary>
        public static string CurrentDataByQuery {
            get {
                return ResourceManager.GetString("CurrentDataByQuery", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагностика {0}.
        /// </summary>
        public static string CurrentDataStateTemplate {
            get {
                return ResourceManager.GetString("CurrentDataStateTemplate", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущие данные {0}.
        /// </summary>
        public static string CurrentDataTemplate {
            get {
                return ResourceManager.GetString("CurrentDataTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Передача текущих данных.
        /// </summary>
        public static string CurrentDataTransfer {
            get {
                return ResourceManager.GetString("CurrentDataTransfer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий индекс.
        /// </summary>
        public static string CurrentIndex {
            get {
                return ResourceManager.GetString("CurrentIndex", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущая логика входов.
        /// </summary>
        public static string CurrentInputLogic {
            get {
                return ResourceManager.GetString("CurrentInputLogic", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущие профили входов.
        /// </summary>
        public static string CurrentInputProfiles {
            get {
                return ResourceManager.GetString("CurrentInputProfiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущее состояние входов ТИТ.
        /// </summary>
        public static string CurrentInputStateTIT {
            get {
                return ResourceManager.GetString("CurrentInputStateTIT", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущее состояние.
        /// </summary>
        public static string CurrentStatus {
            get {
                return ResourceManager.GetString("CurrentStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущее состояние ГС.
        /// </summary>
        public static string CurrentStatusHS {
            get {
                return ResourceManager.GetString("CurrentStatusHS", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущие трансформаторы.
        /// </summary>
        public static string CurrentTransformers {
            get {
                return ResourceManager.GetString("CurrentTransformers", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Тек.сост..
        /// </summary>
        public static string CurrStat {
            get {
                return ResourceManager.GetString("CurrStat", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользовательские таблицы адресации.
        /// </summary>
        public static string CustomAddressingTables {
            get {
                return ResourceManager.GetString("CustomAddressingTables", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль суточный.
        /// </summary>
        public static string DailyProfile {
            get {
                return ResourceManager.GetString("DailyProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль - суточные.
        /// </summary>
        public static string DailyProfile_Abbrv {
            get {
                return ResourceManager.GetString("DailyProfile_Abbrv", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим радиообмена (RL).
        /// </summary>
        public static string DataBroadcast {
            get {
                return ResourceManager.GetString("DataBroadcast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проблема преобразования данных.
        /// </summary>
        public static string DataConversionProblem {
            get {
                return ResourceManager.GetString("DataConversionProblem", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагностика обмена данными.
        /// </summary>
        public static string DataExchangeDiagnosticsTitle {
            get {
                return ResourceManager.GetString("DataExchangeDiagnosticsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не превышен порог протоколирования сообщений..
        /// </summary>
        public static string DataExchangeLogDisabledPrompt {
            get {
                return ResourceManager.GetString("DataExchangeLogDisabledPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ретранслятор данных.
        /// </summary>
        public static string DataRelay {
            get {
                return ResourceManager.GetString("DataRelay", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Данные для передачи.
        /// </summary>
        public static string DataToSend {
            get {
                return ResourceManager.GetString("DataToSend", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Объем данных.
        /// </summary>
        public static string DataVolume {
            get {
                return ResourceManager.GetString("DataVolume", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить в.
        /// </summary>
        public static string DeactivateFor {
            get {
                return ResourceManager.GetString("DeactivateFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Распаковка файлового архива.
        /// </summary>
        public static string DecompressingFileArchive {
            get {
                return ResourceManager.GetString("DecompressingFileArchive", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Продолжить операцию по контроллеру с адресом {0}?.
        /// </summary>
        public static string DefaultControllerConfirmation {
            get {
                return ResourceManager.GetString("DefaultControllerConfirmation", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Шлюз по умолчанию.
        /// </summary>
        public static string DefaultGateway {
            get {
                return ResourceManager.GetString("DefaultGateway", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шлюзы по умолчанию.
        /// </summary>
        public static string DefaultGateways {
            get {
                return ResourceManager.GetString("DefaultGateways", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация параметров устройства.
        /// </summary>
        public static string DefaultSettings {
            get {
                return ResourceManager.GetString("DefaultSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задержка T1, мс.
        /// </summary>
        public static string DelayTxRx {
            get {
                return ResourceManager.GetString("DelayTxRx", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Описание.
        /// </summary>
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обозначение.
        /// </summary>
        public static string Designation {
            get {
                return ResourceManager.GetString("Designation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уничтожен  &quot;{0}&quot; из центра управления..
        /// </summary>
        public static string DestroyingCollectorFromControllerCenterTemplate {
            get {
                return ResourceManager.GetString("DestroyingCollectorFromControllerCenterTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расширенный профиль конфигурации.
        /// </summary>
        public static string DetailedConfigurationProfile {
            get {
                return ResourceManager.GetString("DetailedConfigurationProfile", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Подробное представление.
        /// </summary>
        public static string DetailView {
            get {
                return ResourceManager.GetString("DetailView", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для прибора не включен учет..
        /// </summary>
        public static string DeviceDoesNotHaveAccountingEnabled {
            get {
                return ResourceManager.GetString("DeviceDoesNotHaveAccountingEnabled", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Прибор не поддерживает функции учета ..
        /// </summary>
        public static string DeviceDoesNotSupportAccountingFunctions {
            get {
                return ResourceManager.GetString("DeviceDoesNotSupportAccountingFunctions", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Прибор с адресом {0} не является счетчиком электроэнергии .
        /// </summary>
        public static string DeviceIsNotElectricityMeter {
            get {
                return ResourceManager.GetString("DeviceIsNotElectricityMeter", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Список приборов.
        /// </summary>
        public static string DeviceList {
            get {
                return ResourceManager.GetString("DeviceList", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Полное имя прибора.
        /// </summary>
        public static string DeviceLongName {
            get {
                return ResourceManager.GetString("DeviceLongName", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Краткое имя прибора.
        /// </summary>
        public static string DeviceShortName {
            get {
                return ResourceManager.GetString("DeviceShortName", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку с заголовком группы приборов собственного выпуска.
        /// </summary>
        public static string DevicesVALREVEL {
            get {
                return ResourceManager.GetString("DevicesVALREVEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаблон списка приборов.
        /// </summary>
        public static string DeviceTemplateCsv {
            get {
                return ResourceManager.GetString("DeviceTemplateCsv", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Время прибора.
        /// </summary>
        public static string DeviceTime {
            get {
                return ResourceManager.GetString("DeviceTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Состояние прибора.
        /// </summary>
        public static string DevState {
            get {
                return ResourceManager.GetString("DevState", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Активный клиент DHCP.
        /// </summary>
        public static string DHCPActive {
            get {
                return ResourceManager.GetString("DHCPActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Клиент DHCP.
        /// </summary>
        public static string DHCPClient {
            get {
                return ResourceManager.GetString("DHCPClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на DHCP-шлюз.
        /// </summary>
        public static string DhcpName {
            get {
                return ResourceManager.GetString("DhcpName", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагностические данные.
        /// </summary>
        public static string DiagData {
            get {
                return ResourceManager.GetString("DiagData", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер диагностического журнала.
        /// </summary>
        public static string DiagnosticLogSize {
            get {
                return ResourceManager.GetString("DiagnosticLogSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите файл ИУ КГС (формат файла XML) или ПУ ТС (формат файла XLS)
        ///для интеграции в данную конфигурацию.
        /// </summary>
        public static string DialogAddIuXml {
            get {
                return ResourceManager.GetString("DialogAddIuXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Согласно настройкам часового пояса и перехода на летнее/зимнее время.
        /// </summary>
        public static string DiffTimeCEE_ByLocal {
            get {
                return ResourceManager.GetString("DiffTimeCEE_ByLocal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Согласно настройкам перехода на зимнее время.
        /// </summary>
        public static string DiffTimeCEE_ByWinter {
            get {
                return ResourceManager.GetString("DiffTimeCEE_ByWinter", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Прямой включаемый устройство.
        /// </summary>
        public static string DirectInclusion {
            get {
                return ResourceManager.GetString("DirectInclusion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Канал прямой поверки.
        /// </summary>
        public static string DirectPollingChannel {
            get {
                return ResourceManager.GetString("DirectPollingChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить.
        /// </summary>
        public static string Disable {
            get {
                return ResourceManager.GetString("Disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить неработающий контроллер.
        /// </summary>
        public static string DisableHotStandby {
            get {
                return ResourceManager.GetString("DisableHotStandby", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить нераб-й.
        /// </summary>
        public static string DisableHotStandbyShort {
            get {
                return ResourceManager.GetString("DisableHotStandbyShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить обработку измерений.
        /// </summary>
        public static string DisableMeasurementProcessing {
            get {
                return ResourceManager.GetString("DisableMeasurementProcessing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запретить переход на горячий резерв.
        /// </summary>
        public static string DisableTransition {
            get {
                return ResourceManager.GetString("DisableTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выключение....
        /// </summary>
        public static string Disabling {
            get {
                return ResourceManager.GetString("Disabling", resourceCulture);
            }
        }
    }
}
