namespace Melnoro.Strings.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // в результате работы средства ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Melnoro.Strings.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AcceptFile {
            get {
                return ResourceManager.GetString("AcceptFile", resourceCulture);
            }
        }
        
        public static string Accounting {
            get {
                return ResourceManager.GetString("Accounting", resourceCulture);
            }
        }
        
        public static string AccountingCEE {
            get {
                return ResourceManager.GetString("AccountingCEE", resourceCulture);
            }
        }
        
        public static string AccountingEnabledTooltip {
            get {
                return ResourceManager.GetString("AccountingEnabledTooltip", resourceCulture);
            }
        }
        
        public static string AccountingKPR {
            get {
                return ResourceManager.GetString("AccountingKPR", resourceCulture);
            }
        }
        
        public static string Actions {
            get {
                return ResourceManager.GetString("Actions", resourceCulture);
            }
        }
        
        public static string ActivateFor {
            get {
                return ResourceManager.GetString("ActivateFor", resourceCulture);
            }
        }
        
        public static string ActiveChannelsPU {
            get {
                return ResourceManager.GetString("ActiveChannelsPU", resourceCulture);
            }
        }
        
        public static string AddDeviceIU {
            get {
                return ResourceManager.GetString("AddDeviceIU", resourceCulture);
            }
        }
        
        public static string AddedControllerTemplate {
            get {
                return ResourceManager.GetString("AddedControllerTemplate", resourceCulture);
            }
        }
        
        public static string AddedControllerWithExecutionModelTemplate {
            get {
                return ResourceManager.GetString("AddedControllerWithExecutionModelTemplate", resourceCulture);
            }
        }
        
        public static string AddedGroupTemplate {
            get {
                return ResourceManager.GetString("AddedGroupTemplate", resourceCulture);
            }
        }
        
        public static string AddGroup {
            get {
                return ResourceManager.GetString("AddGroup", resourceCulture);
            }
        }
        
        public static string AddHour {
            get {
                return ResourceManager.GetString("AddHour", resourceCulture);
            }
        }
        
        public static string AdditionallySaveInCOMTRADE {
            get {
                return ResourceManager.GetString("AdditionallySaveInCOMTRADE", resourceCulture);
            }
        }
        
        public static string AddModule {
            get {
                return ResourceManager.GetString("AddModule", resourceCulture);
            }
        }
        
        public static string AddModuleChannel {
            get {
                return ResourceManager.GetString("AddModuleChannel", resourceCulture);
            }
        }
        
        public static string AddressingComparison {
            get {
                return ResourceManager.GetString("AddressingComparison", resourceCulture);
            }
        }
        
        public static string AddressingTable {
            get {
                return ResourceManager.GetString("AddressingTable", resourceCulture);
            }
        }
        
        public static string AddressingTables {
            get {
                return ResourceManager.GetString("AddressingTables", resourceCulture);
            }
        }
        
        public static string AddressOI {
            get {
                return ResourceManager.GetString("AddressOI", resourceCulture);
            }
        }
        
        public static string Adjustment {
            get {
                return ResourceManager.GetString("Adjustment", resourceCulture);
            }
        }
        
        public static string AdjustmentMs {
            get {
                return ResourceManager.GetString("AdjustmentMs", resourceCulture);
            }
        }
        
        public static string AdminAccountWarningMessage {
            get {
                return ResourceManager.GetString("AdminAccountWarningMessage", resourceCulture);
            }
        }
        
        public static string AdministratorPassword {
            get {
                return ResourceManager.GetString("AdministratorPassword", resourceCulture);
            }
        }
        
        public static string AdvancedConnectionSettings {
            get {
                return ResourceManager.GetString("AdvancedConnectionSettings", resourceCulture);
            }
        }
        
        public static string AdvancedMode {
            get {
                return ResourceManager.GetString("AdvancedMode", resourceCulture);
            }
        }
        
        public static string AfterOptimizationFilesWillBeSentTemplate {
            get {
                return ResourceManager.GetString("AfterOptimizationFilesWillBeSentTemplate", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllCenters {
            get {
                return ResourceManager.GetString("AllCenters", resourceCulture);
            }
        }
        
        public static string AllowObjectRepresentation {
            get {
                return ResourceManager.GetString("AllowObjectRepresentation", resourceCulture);
            }
        }
        
        public static string AllowTimeSetting {
            get {
                return ResourceManager.GetString("AllowTimeSetting", resourceCulture);
            }
        }
        
        public static string AnArchiveIsGeneratedForSendingToDevice {
            get {
                return ResourceManager.GetString("AnArchiveIsGeneratedForSendingToDevice", resourceCulture);
            }
        }
        
        public static string AndArhiv {
            get {
                return ResourceManager.GetString("AndArhiv", resourceCulture);
            }
        }
        
        public static string AnErrorOccurredWhileReadingPreviouslySentFilesTemplate {
            get {
                return ResourceManager.GetString("AnErrorOccurredWhileReadingPreviouslySentFilesTemplate", resourceCulture);
            }
        }
        
        public static string AnswerHtmlError {
            get {
                return ResourceManager.GetString("AnswerHtmlError", resourceCulture);
            }
        }
        
        public static string AnswerTimeout {
            get {
                return ResourceManager.GetString("AnswerTimeout", resourceCulture);
            }
        }
        
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        public static string ApplyingSettingsSettingsAppliedTemplate {
            get {
                return ResourceManager.GetString("ApplyingSettingsSettingsAppliedTemplate", resourceCulture);
            }
        }
        
        public static string AppName {
            get {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }
        
        public static string ARKCompatibility {
            get {
                return ResourceManager.GetString("ARKCompatibility", resourceCulture);
            }
        }
        
        public static string AskDeviceTypePrompt {
            get {
                return ResourceManager.GetString("AskDeviceTypePrompt", resourceCulture);
            }
        }
        
        public static string AskDeviceTypeTitle {
            get {
                return ResourceManager.GetString("AskDeviceTypeTitle", resourceCulture);
            }
        }
        
        public static string AskSelectFileNumber {
            get {
                return ResourceManager.GetString("AskSelectFileNumber", resourceCulture);
            }
        }
        
        public static string AskSelectStartAddress {
            get {
                return ResourceManager.GetString("AskSelectStartAddress", resourceCulture);
            }
        }
        
        public static string AuthorizationParameters {
            get {
                return ResourceManager.GetString("AuthorizationParameters", resourceCulture);
            }
        }
        
        public static string Authorize120min {
            get {
                return ResourceManager.GetString("Authorize120min", resourceCulture);
            }
        }
        
        public static string Auto {
            get {
                return ResourceManager.GetString("Auto", resourceCulture);
            }
        }
        
        public static string AutoDetectControllerIpTitle {
            get {
                return ResourceManager.GetString("AutoDetectControllerIpTitle", resourceCulture);
            }
        }
        
        public static string AutoQuery {
            get {
                return ResourceManager.GetString("AutoQuery", resourceCulture);
            }
        }
        
        public static string Backup {
            get {
                return ResourceManager.GetString("Backup", resourceCulture);
            }
        }
        
        public static string BackupFirmwareWizardDescription {
            get {
                return ResourceManager.GetString("BackupFirmwareWizardDescription", resourceCulture);
            }
        }
        
        public static string BackupFirmwareWizardTitle {
            get {
                return ResourceManager.GetString("BackupFirmwareWizardTitle", resourceCulture);
            }
        }
        
        public static string BackupPower {
            get {
                return ResourceManager.GetString("BackupPower", resourceCulture);
            }
        }
        
        public static string BaseAddresses {
            get {
                return ResourceManager.GetString("BaseAddresses", resourceCulture);
            }
        }
        
        public static string BaseIECAddress {
            get {
                return ResourceManager.GetString("BaseIECAddress", resourceCulture);
            }
        }
        
        public static string BaseIECAddressStateTU {
            get {
                return ResourceManager.GetString("BaseIECAddressStateTU", resourceCulture);
            }
        }
        
        public static string BaseIECAddressTIT {
            get {
                return ResourceManager.GetString("BaseIECAddressTIT", resourceCulture);
            }
        }
        
        public static string BaseIECAddressTS {
            get {
                return ResourceManager.GetString("BaseIECAddressTS", resourceCulture);
            }
        }
        
        public static string BaseIECAddressTU {
            get {
                return ResourceManager.GetString("BaseIECAddressTU", resourceCulture);
            }
        }
        
        public static string Basic {
            get {
                return ResourceManager.GetString("Basic", resourceCulture);
            }
        }
        
        public static string BasicInformationOnController {
            get {
                return ResourceManager.GetString("BasicInformationOnController", resourceCulture);
            }
        }
        
        public static string BuiltInTS {
            get {
                return ResourceManager.GetString("BuiltInTS", resourceCulture);
            }
        }
        
        public static string CabinetDoor {
            get {
                return ResourceManager.GetString("CabinetDoor", resourceCulture);
            }
        }
        
        public static string CabinetType {
            get {
                return ResourceManager.GetString("CabinetType", resourceCulture);
            }
        }
        
        public static string CacheFolder {
            get {
                return ResourceManager.GetString("CacheFolder", resourceCulture);
            }
        }
        
        public static string CalculationCrcOfFiles {
            get {
                return ResourceManager.GetString("CalculationCrcOfFiles", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CanceledReadingControllerNetworkSettings {
            get {
                return ResourceManager.GetString("CanceledReadingControllerNetworkSettings", resourceCulture);
            }
        }
        
        public static string CancellationMayResultInEquipmentFailure {
            get {
                return ResourceManager.GetString("CancellationMayResultInEquipmentFailure", resourceCulture);
            }
        }
        
        public static string CancelLostDataAfterUpdateQuestion {
            get {
                return ResourceManager.GetString("CancelLostDataAfterUpdateQuestion", resourceCulture);
            }
        }
        
        public static string CancelThisOperationTemplate {
            get {
                return ResourceManager.GetString("CancelThisOperationTemplate", resourceCulture);
            }
        }
        
        public static string CanNotConectToKP {
            get {
                return ResourceManager.GetString("CanNotConectToKP", resourceCulture);
            }
        }
        
        public static string CANPriority {
            get {
                return ResourceManager.GetString("CANPriority", resourceCulture);
            }
        }
        
        public static string CANTemplateName {
            get {
                return ResourceManager.GetString("CANTemplateName", resourceCulture);
            }
        }
        
        public static string CeeAnalogInput {
            get {
                return ResourceManager.GetString("CeeAnalogInput", resourceCulture);
            }
        }
        
        public static string CeeEnergyOutput {
            get {
                return ResourceManager.GetString("CeeEnergyOutput", resourceCulture);
            }
        }
        
        public static string CEETimeSettings {
            get {
                return ResourceManager.GetString("CEETimeSettings", resourceCulture);
            }
        }
        
        public static string Center {
            get {
                return ResourceManager.GetString("Center", resourceCulture);
            }
        }
        
        public static string CenterMask {
            get {
                return ResourceManager.GetString("CenterMask", resourceCulture);
            }
        }
        
        public static string Centers {
            get {
                return ResourceManager.GetString("Centers", resourceCulture);
            }
        }
        
        public static string CentersDoesNotSelected {
            get {
                return ResourceManager.GetString("CentersDoesNotSelected", resourceCulture);
            }
        }
        
        public static string ChangeIP {
            get {
                return ResourceManager.GetString("ChangeIP", resourceCulture);
            }
        }
        
        public static string ChangeIPAddress {
            get {
                return ResourceManager.GetString("ChangeIPAddress", resourceCulture);
            }
        }
        
        public static string ChangeIpController {
            get {
                return ResourceManager.GetString("ChangeIpController", resourceCulture);
            }
        }
        
        public static string ChangeIpControllerConfirmation {
            get {
                return ResourceManager.GetString("ChangeIpControllerConfirmation", resourceCulture);
            }
        }
        
        public static string ChangeLocation {
            get {
                return ResourceManager.GetString("ChangeLocation", resourceCulture);
            }
        }
        
        public static string ChangePasswordChannel {
            get {
                return ResourceManager.GetString("ChangePasswordChannel", resourceCulture);
            }
        }
        
        public static string ChangePasswordCP {
            get {
                return ResourceManager.GetString("ChangePasswordCP", resourceCulture);
            }
        }
        
        public static string ChangingDeviceIPAddress {
            get {
                return ResourceManager.GetString("ChangingDeviceIPAddress", resourceCulture);
            }
        }
        
        public static string Channel1Priority {
            get {
                return ResourceManager.GetString("Channel1Priority", resourceCulture);
            }
        }
        
        public static string Channel2Priority {
            get {
                return ResourceManager.GetString("Channel2Priority", resourceCulture);
            }
        }
        
        public static string Channel3Priority {
            get {
                return ResourceManager.GetString("Channel3Priority", resourceCulture);
            }
        }
        
        public static string Channel4Priority {
            get {
                return ResourceManager.GetString("Channel4Priority", resourceCulture);
            }
        }
        
        public static string Channel5Priority {
            get {
                return ResourceManager.GetString("Channel5Priority", resourceCulture);
            }
        }
        
        public static string Channel6Priority {
            get {
                return ResourceManager.GetString("Channel6Priority", resourceCulture);
            }
        }
        
        public static string Channel7Priority {
            get {
                return ResourceManager.GetString("Channel7Priority", resourceCulture);
            }
        }
        
        public static string Channel8Priority {
            get {
                return ResourceManager.GetString("Channel8Priority", resourceCulture);
            }
        }
        
        public static string ChannelInterfaces1 {
            get {
                return ResourceManager.GetString("ChannelInterfaces1", resourceCulture);
            }
        }
        
        public static string ChannelInterfaces2 {
            get {
                return ResourceManager.GetString("ChannelInterfaces2", resourceCulture);
            }
        }
        
        public static string ChannelMain {
            get {
                return ResourceManager.GetString("ChannelMain", resourceCulture);
            }
        }
        
        public static string ChannelModeParameters {
            get {
                return ResourceManager.GetString("ChannelModeParameters", resourceCulture);
            }
        }
        
        public static string ChannelName {
            get {
                return ResourceManager.GetString("ChannelName", resourceCulture);
            }
        }
        
        public static string ChannelParameters {
            get {
                return ResourceManager.GetString("ChannelParameters", resourceCulture);
            }
        }
        
        public static string ChannelReserve {
            get {
                return ResourceManager.GetString("ChannelReserve", resourceCulture);
            }
        }
        
        public static string ChannelReserveTo {
            get {
                return ResourceManager.GetString("ChannelReserveTo", resourceCulture);
            }
        }
        
        public static string ChannelRights {
            get {
                return ResourceManager.GetString("ChannelRights", resourceCulture);
            }
        }
        
        public static string ChannelSpecType {
            get {
                return ResourceManager.GetString("ChannelSpecType", resourceCulture);
            }
        }
        
        public static string ChannelType {
            get {
                return ResourceManager.GetString("ChannelType", resourceCulture);
            }
        }
        
        public static string ChartsForControllerTitle {
            get {
                return ResourceManager.GetString("ChartsForControllerTitle", resourceCulture);
            }
        }
        
        public static string CheckBusyChannel {
            get {
                return ResourceManager.GetString("CheckBusyChannel", resourceCulture);
            }
        }
        
        public static string CheckingAvailabilityNetworkNames {
            get {
                return ResourceManager.GetString("CheckingAvailabilityNetworkNames", resourceCulture);
            }
        }
        
        public static string CheckingConnection {
            get {
                return ResourceManager.GetString("CheckingConnection", resourceCulture);
            }
        }
        
        public static string CheckingFirmware {
            get {
                return ResourceManager.GetString("CheckingFirmware", resourceCulture);
            }
        }
        
        public static string CheckStatus {
            get {
                return ResourceManager.GetString("CheckStatus", resourceCulture);
            }
        }
        
        public static string ChecksumForFileDidNotMatchChecksumOfSentFile {
            get {
                return ResourceManager.GetString("ChecksumForFileDidNotMatchChecksumOfSentFile", resourceCulture);
            }
        }
        
        public static string ChecksumForFileVerified {
            get {
                return ResourceManager.GetString("ChecksumForFileVerified", resourceCulture);
            }
        }
        
        public static string ChecksumVerificationForSentFiles {
            get {
                return ResourceManager.GetString("ChecksumVerificationForSentFiles", resourceCulture);
            }
        }
        
        public static string ChekingConnection {
            get {
                return ResourceManager.GetString("ChekingConnection", resourceCulture);
            }
        }
        
        public static string ChiefInRing {
            get {
                return ResourceManager.GetString("ChiefInRing", resourceCulture);
            }
        }
        
        public static string ChooseCenter {
            get {
                return ResourceManager.GetString("ChooseCenter", resourceCulture);
            }
        }
        
        public static string ChooseDiagnosticsType {
            get {
                return ResourceManager.GetString("ChooseDiagnosticsType", resourceCulture);
            }
        }
        
        public static string ChooseProfileResetDeep {
            get {
                return ResourceManager.GetString("ChooseProfileResetDeep", resourceCulture);
            }
        }
        
        public static string Client1 {
            get {
                return ResourceManager.GetString("Client1", resourceCulture);
            }
        }
        
        public static string Client1Parameters {
            get {
                return ResourceManager.GetString("Client1Parameters", resourceCulture);
            }
        }
        
        public static string Client2 {
            get {
                return ResourceManager.GetString("Client2", resourceCulture);
            }
        }
        
        public static string Client2Parameters {
            get {
                return ResourceManager.GetString("Client2Parameters", resourceCulture);
            }
        }
        
        public static string Client3 {
            get {
                return ResourceManager.GetString("Client3", resourceCulture);
            }
        }
        
        public static string Client3Parameters {
            get {
                return ResourceManager.GetString("Client3Parameters", resourceCulture);
            }
        }
        
        public static string Client4 {
            get {
                return ResourceManager.GetString("Client4", resourceCulture);
            }
        }
        
        public static string Client4Parameters {
            get {
                return ResourceManager.GetString("Client4Parameters", resourceCulture);
            }
        }
        
        public static string ClockRadioPriority {
            get {
                return ResourceManager.GetString("ClockRadioPriority", resourceCulture);
            }
        }
        
        public static string CoeffTransHeader {
            get {
                return ResourceManager.GetString("CoeffTransHeader", resourceCulture);
            }
        }
        
        public static string CoefTrans {
            get {
                return ResourceManager.GetString("CoefTrans", resourceCulture);
            }
        }
        
        public static string CollectDebugControllerReport {
            get {
                return ResourceManager.GetString("CollectDebugControllerReport", resourceCulture);
            }
        }
        
        public static string CollectingInfo {
            get {
                return ResourceManager.GetString("CollectingInfo", resourceCulture);
            }
        }
        
        public static string CollectionAndReleaseData {
            get {
                return ResourceManager.GetString("CollectionAndReleaseData", resourceCulture);
            }
        }
        
        public static string ColumnHeaderActivity {
            get {
                return ResourceManager.GetString("ColumnHeaderActivity", resourceCulture);
            }
        }
        
        public static string ColumnHeaderAdrExtended {
            get {
                return ResourceManager.GetString("ColumnHeaderAdrExtended", resourceCulture);
            }
        }
        
        public static string ColumnHeaderAdrHiadr {
            get {
                return ResourceManager.GetString("ColumnHeaderAdrHiadr", resourceCulture);
            }
        }
        
        public static string ColumnHeaderAdrMain {
            get {
                return ResourceManager.GetString("ColumnHeaderAdrMain", resourceCulture);
            }
        }
        
        public static string ColumnHeaderAlarmPriority {
            get {
                return ResourceManager.GetString("ColumnHeaderAlarmPriority", resourceCulture);
            }
        }
        
        public static string ColumnHeaderApertVal {
            get {
                return ResourceManager.GetString("ColumnHeaderApertVal", resourceCulture);
            }
        }
        
        public static string ColumnHeaderAverage {
            get {
                return ResourceManager.GetString("ColumnHeaderAverage", resourceCulture);
            }
        }
        
        public static string ColumnHeaderAveragingTime {
            get {
                return ResourceManager.GetString("ColumnHeaderAveragingTime", resourceCulture);
            }
        }
        
        public static string ColumnHeaderCEEStatus {
            get {
                return ResourceManager.GetString("ColumnHeaderCEEStatus", resourceCulture);
            }
        }
        
        public static string ColumnHeaderCEETimestamp {
            get {
                return ResourceManager.GetString("ColumnHeaderCEETimestamp", resourceCulture);
            }
        }
        
        public static string ColumnHeaderCoefficient {
            get {
                return ResourceManager.GetString("ColumnHeaderCoefficient", resourceCulture);
            }
        }
        
        public static string ColumnHeaderControlBreakLoop {
            get {
                return ResourceManager.GetString("ColumnHeaderControlBreakLoop", resourceCulture);
            }
        }
        
        public static string ColumnHeaderControlShortCircuitLoop {
            get {
                return ResourceManager.GetString("ColumnHeaderControlShortCircuitLoop", resourceCulture);
            }
        }
        
        public static string ColumnHeaderCountAttemptsInclude {
            get {
                return ResourceManager.GetString("ColumnHeaderCountAttemptsInclude", resourceCulture);
            }
        }
        
        public static string ColumnHeaderDeviation {
            get {
                return ResourceManager.GetString("ColumnHeaderDeviation", resourceCulture);
            }
        }
        
        public static string ColumnHeaderEnergy {
            get {
                return ResourceManager.GetString("ColumnHeaderEnergy", resourceCulture);
            }
        }
        
        public static string ColumnHeaderEnvelope {
            get {
                return ResourceManager.GetString("ColumnHeaderEnvelope", resourceCulture);
            }
        }
        
        public static string ColumnHeaderEnvelopeRecording {
            get {
                return ResourceManager.GetString("ColumnHeaderEnvelopeRecording", resourceCulture);
            }
        }
        
        public static string ColumnHeaderEventOrError {
            get {
                return ResourceManager.GetString("ColumnHeaderEventOrError", resourceCulture);
            }
        }
        
        public static string ColumnHeaderEventTimestamp {
            get {
                return ResourceManager.GetString("ColumnHeaderEventTimestamp", resourceCulture);
            }
        }
        
        public static string ColumnHeaderFilterTime {
            get {
                return ResourceManager.GetString("ColumnHeaderFilterTime", resourceCulture);
            }
        }
        
        public static string ColumnHeaderFixedImplied {
            get {
                return ResourceManager.GetString("ColumnHeaderFixedImplied", resourceCulture);
            }
        }
        
        public static string ColumnHeaderFixMaximum {
            get {
                return ResourceManager.GetString("ColumnHeaderFixMaximum", resourceCulture);
            }
        }
        
        public static string ColumnHeaderFixMaximumPeriod {
            get {
                return ResourceManager.GetString("ColumnHeaderFixMaximumPeriod", resourceCulture);
            }
        }
        
        public static string ColumnHeaderFixMinimum {
            get {
                return ResourceManager.GetString("ColumnHeaderFixMinimum", resourceCulture);
            }
        }
        
        public static string ColumnHeaderFixMinimumPeriod {
            get {
                return ResourceManager.GetString("ColumnHeaderFixMinimumPeriod", resourceCulture);
            }
        }
        
        public static string ColumnHeaderHighPriority {
            get {
                return ResourceManager.GetString("ColumnHeaderHighPriority", resourceCulture);
            }
        }
        
        public static string ColumnHeaderHoldTime {
            get {
                return ResourceManager.GetString("ColumnHeaderHoldTime", resourceCulture);
            }
        }
        
        public static string ColumnHeaderHysteresis {
            get {
                return ResourceManager.GetString("ColumnHeaderHysteresis", resourceCulture);
            }
        }
        
        public static string ColumnHeaderInaccuracy {
            get {
                return ResourceManager.GetString("ColumnHeaderInaccuracy", resourceCulture);
            }
        }
        
        public static string ColumnHeaderIndication {
            get {
                return ResourceManager.GetString("ColumnHeaderIndication", resourceCulture);
            }
        }
        
        public static string ColumnHeaderIndicationTimestamp {
            get {
                return ResourceManager.GetString("ColumnHeaderIndicationTimestamp", resourceCulture);
            }
        }
        
        public static string ColumnHeaderInversion {
            get {
                return ResourceManager.GetString("ColumnHeaderInversion", resourceCulture);
            }
        }
        
        public static string ColumnHeaderKoefCurrent {
            get {
                return ResourceManager.GetString("ColumnHeaderKoefCurrent", resourceCulture);
            }
        }
        
        public static string ColumnHeaderKoefVoltage {
            get {
                return ResourceManager.GetString("ColumnHeaderKoefVoltage", resourceCulture);
            }
        }
        
        public static string ColumnHeaderMaskGroups {
            get {
                return ResourceManager.GetString("ColumnHeaderMaskGroups", resourceCulture);
            }
        }
        
        public static string ColumnHeaderMax {
            get {
                return ResourceManager.GetString("ColumnHeaderMax", resourceCulture);
            }
        }
        
        public static string ColumnHeaderMeasureUnit {
            get {
                return ResourceManager.GetString("ColumnHeaderMeasureUnit", resourceCulture);
            }
        }
        
        public static string ColumnHeaderMechout {
            get {
                return ResourceManager.GetString("ColumnHeaderMechout", resourceCulture);
            }
        }
        
        public static string ColumnHeaderMeterName {
            get {
                return ResourceManager.GetString("ColumnHeaderMeterName", resourceCulture);
            }
        }
        
        public static string ColumnHeaderMin {
            get {
                return ResourceManager.GetString("ColumnHeaderMin", resourceCulture);
            }
        }
        
        public static string ColumnHeaderOnOff {
            get {
                return ResourceManager.GetString("ColumnHeaderOnOff", resourceCulture);
            }
        }
        
        public static string ColumnHeaderOscillogram {
            get {
                return ResourceManager.GetString("ColumnHeaderOscillogram", resourceCulture);
            }
        }
        
        public static string ColumnHeaderOscRecording {
            get {
                return ResourceManager.GetString("ColumnHeaderOscRecording", resourceCulture);
            }
        }
        
        public static string ColumnHeaderOutputRangeOfSensor {
            get {
                return ResourceManager.GetString("ColumnHeaderOutputRangeOfSensor", resourceCulture);
            }
        }
        
        public static string ColumnHeaderPauseBetweenAttempts {
            get {
                return ResourceManager.GetString("ColumnHeaderPauseBetweenAttempts", resourceCulture);
            }
        }
        
        public static string ColumnHeaderPeriodicEvents {
            get {
                return ResourceManager.GetString("ColumnHeaderPeriodicEvents", resourceCulture);
            }
        }
        
        public static string ColumnHeaderPeriodMeasure {
            get {
                return ResourceManager.GetString("ColumnHeaderPeriodMeasure", resourceCulture);
            }
        }
        
        public static string ColumnHeaderPeriodPolling {
            get {
                return ResourceManager.GetString("ColumnHeaderPeriodPolling", resourceCulture);
            }
        }
        
        public static string ColumnHeaderPriorityQueue {
            get {
                return ResourceManager.GetString("ColumnHeaderPriorityQueue", resourceCulture);
            }
        }
        
        public static string ColumnHeaderRelativeDeviation {
            get {
                return ResourceManager.GetString("ColumnHeaderRelativeDeviation", resourceCulture);
            }
        }
        
        public static string ColumnHeaderRelativeDeviationValue {
            get {
                return ResourceManager.GetString("ColumnHeaderRelativeDeviationValue", resourceCulture);
            }
        }
        
        public static string ColumnHeaderResetData {
            get {
                return ResourceManager.GetString("ColumnHeaderResetData", resourceCulture);
            }
        }
        
        public static string ColumnHeaderRu {
            get {
                return ResourceManager.GetString("ColumnHeaderRu", resourceCulture);
            }
        }
        
        public static string ColumnHeaderStatisticsTimestamp {
            get {
                return ResourceManager.GetString("ColumnHeaderStatisticsTimestamp", resourceCulture);
            }
        }
        
        public static string ColumnHeaderThreshold {
            get {
                return ResourceManager.GetString("ColumnHeaderThreshold", resourceCulture);
            }
        }
        
        public static string ColumnHeaderThresholdHigh {
            get {
                return ResourceManager.GetString("ColumnHeaderThresholdHigh", resourceCulture);
            }
        }
        
        public static string ColumnHeaderThresholdLow {
            get {
                return ResourceManager.GetString("ColumnHeaderThresholdLow", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeout {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeout", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeoutHigh {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeoutHigh", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeoutLow {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeoutLow", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeoutThreshold {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeoutThreshold", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeoutThresholdHigh {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeoutThresholdHigh", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeoutThresholdLow {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeoutThresholdLow", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeRetention {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeRetention", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimestamp {
            get {
                return ResourceManager.GetString("ColumnHeaderTimestamp", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeSuppressionOfRejection {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeSuppressionOfRejection", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeSuppressionThreshold {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeSuppressionThreshold", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTimeSwitching {
            get {
                return ResourceManager.GetString("ColumnHeaderTimeSwitching", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTransformationEU {
            get {
                return ResourceManager.GetString("ColumnHeaderTransformationEU", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTs3name {
            get {
                return ResourceManager.GetString("ColumnHeaderTs3name", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTSOff {
            get {
                return ResourceManager.GetString("ColumnHeaderTSOff", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTSOn {
            get {
                return ResourceManager.GetString("ColumnHeaderTSOn", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTu3name {
            get {
                return ResourceManager.GetString("ColumnHeaderTu3name", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTypeEvent {
            get {
                return ResourceManager.GetString("ColumnHeaderTypeEvent", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTypeTII {
            get {
                return ResourceManager.GetString("ColumnHeaderTypeTII", resourceCulture);
            }
        }
        
        public static string ColumnHeaderTypeValue {
            get {
                return ResourceManager.GetString("ColumnHeaderTypeValue", resourceCulture);
            }
        }
        
        public static string ColumnHeaderUsePeiodicEvents {
            get {
                return ResourceManager.GetString("ColumnHeaderUsePeiodicEvents", resourceCulture);
            }
        }
    }
}
